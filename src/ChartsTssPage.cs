/*
 * Lists the available chart items: GetTSReport sends the result of TsReportGet from App.Repo to
 * the page as JSON, and TSChart opens ChartsTsChartPage for the id the page picked.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    /// <summary>
    /// Page showing the available charts
    /// </summary>
    public class ChartsTssPage : AttendContentPage
    {
        public ChartsTssPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("chartsTss");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "GetTSReport":
                    await GetTsReportData();
                    break;
                case "TSChart":
                    // The payload must be Guid text: Guid.Parse throws a FormatException
                    // otherwise, and a null payload fails at ToString.
                    Guid id = Guid.Parse(data.ToString()!);
                    await Navigation.PushAsync(new ChartsTsChartPage(id));
                    break;
            }
        }

        private async Task GetTsReportData()
        {
            // Whatever TsReportGet returns is serialized as is, with no filtering here.
            var tsReport = await App.Repo.TsReportGet();
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(tsReport));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }
    }
}
