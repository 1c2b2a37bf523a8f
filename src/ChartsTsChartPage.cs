/*
 * Chart page for one item identified by a Guid. When the page asks for GetTsChartsData, it gathers
 * the item, its sessions, session steps and prompts from App.Repo into one DataForTsChart and
 * hands it back as JSON.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    public class ChartsTsChartPage : AttendContentPage
    {
        private Guid _tsId;

        public ChartsTsChartPage(Guid TsId) : base(false)
        {
            _tsId = TsId;
        }

        public override Task WebViewReady()
        {
            loadHtml("chartsTsChart");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        public async override Task MobileHook(string method, Object data)
        {
            // Any other request name is ignored.
            if (method == "GetTsChartsData")
                await GetTsChartsData();
        }

        private async Task GetTsChartsData()
        {
            // The id is copied into the result as well, so the page receives it alongside the
            // loaded data.
            var rc = new DataForTsChart();
            rc.tsId = _tsId;

            rc.ts = await App.Repo.TsGet(_tsId);
            rc.tsSessions = await App.Repo.CD_TsSessionsGet(_tsId);
            rc.tsSessionsSteps = await App.Repo.CD_TsSessionsStepsGet(_tsId);
            rc.tsPrompts = await App.Repo.CD_TsPromptsGet(_tsId);

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(rc));

            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }
    }
}
