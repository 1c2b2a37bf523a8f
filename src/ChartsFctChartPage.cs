/*
 * Shows the chart for one FCT record, whose id the constructor stores. On GetFctChartsData, the
 * record is read for its targeted behavior and communication strategy. Its sessions are then
 * added, and the combined object goes to the page through dataLoadedJson.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class ChartsFctChartPage : AttendContentPage
    {
        private Guid _fctId;
        public ChartsFctChartPage(Guid FctId) : base(false)
        {
            _fctId = FctId;
        }
        public override Task WebViewReady()
        {
            loadHtml("chartsFctChart");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetFctChartsData":
                    await GetFctChartsData();
                    break;
            }
        }

        private async Task GetFctChartsData()
        {
            // If this returns null, the next lines throw, and ShowFailure shows the error.
            var fct = await App.Repo.FctGet(_fctId);


            var fctd = new DataForFctChart();
            fctd.fctId = _fctId;
            fctd.targetedBehavior = fct.targetedBehavior;
            fctd.communicationStrategy = fct.communicationStrategy;
            fctd.fctSessions = await App.Repo.CD_FctSessionsGet(_fctId);

            var fctdjson = JsonUtil.SafeJson(JsonSerializer.Serialize(fctd));

            var js = "dataLoadedJson('" + fctdjson + "');";
            ExecJS(js);
        }


    }
}
