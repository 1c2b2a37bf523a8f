/*
 * Shows incident charts for one behavior, whose id the constructor stores. Once the web view is
 * ready, it loads the chartIncidentBehavior page. When that page sends
 * GetIncidentBehaviorChartsData, the behavior's name and incident data are read from the
 * repository, serialized into one object and handed back through dataLoadedJson. Other method
 * names are ignored.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class ChartIncidentBehaviorPage : AttendContentPage
    {
        private Guid _behaviorId;
        public ChartIncidentBehaviorPage(Guid behaviorId) : base(false)
        {
            _behaviorId = behaviorId;

        }

        public override Task WebViewReady()
        {
            loadHtml("chartIncidentBehavior");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetIncidentBehaviorChartsData":
                    await GetIncidentBehaviorChartsData();
                    break;

            }
        }

        private async Task GetIncidentBehaviorChartsData()
        {
            var idc = new DataForBehaviorCharts();
            idc.behaviorId = _behaviorId;
            idc.behaviorName = await App.Repo.BehaviorNameGet(_behaviorId);
            idc.incidentData = await App.Repo.CDIncidentBehaviorGet(_behaviorId);

            var idjson = JsonUtil.SafeJson(JsonSerializer.Serialize(idc));
            var js = "dataLoadedJson('" + idjson + "');";
            // ExecJS is not awaited; it only posts the script to the main thread.
            ExecJS(js);
        }


    }
}
