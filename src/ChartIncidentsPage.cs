/*
 * Shows incident charts across all behaviors and opens the page for a single behavior.
 * GetIncidentChartData sends the behavior list and incident data to the web page through
 * dataLoadedJson. ChartsForBehavior pushes a ChartIncidentBehaviorPage for the chosen behavior.
 */
using System;
using System.Threading.Tasks;

using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class ChartIncidentsPage : AttendContentPage
    {
        public ChartIncidentsPage() : base(false) { }

        public override Task WebViewReady()
        {
            loadHtml("chartIncidents");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetIncidentChartData":
                    await GetIncidentChartData();
                    break;
                case "ChartsForBehavior":
                    // data must be a GUID string; otherwise Guid.Parse throws, and ShowFailure
                    // shows that as an alert.
                    var bId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new ChartIncidentBehaviorPage(bId));
                    break;
            }
        }

        private async Task GetIncidentChartData()
        {
            var icd = new ChartDataIncidents();
            icd.behaviors = await App.Repo.CDBehaviorsGet();
            icd.incidentData = await App.Repo.CDIncidentsGet();

            var icdjson = JsonUtil.SafeJson(JsonSerializer.Serialize(icd));
            var js = "dataLoadedJson('" + icdjson + "');";
            ExecJS(js);
        }


    }
}
