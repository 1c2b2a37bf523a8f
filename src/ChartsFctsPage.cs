/*
 * Lists FCT report data and opens the chart for one entry. The GetFctReport message sends the
 * repository's report to dataLoadedJson as JSON, unchanged. FCTChart parses the id in data and
 * pushes a ChartsFctChartPage for it.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class ChartsFctsPage : AttendContentPage
    {
        public ChartsFctsPage() : base(false) { }

        public override Task WebViewReady()
        {
            loadHtml("chartsFcts");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }
        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetFctReport":
                    await GetFctReportData();
                    break;

                case "FCTChart":
                    var fctId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new ChartsFctChartPage(fctId));
                    break;
            }
        }

        private async Task GetFctReportData()
        {

            var reportData = await App.Repo.FctReportGet();

            var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reportData));
            var js = "dataLoadedJson('" + dataJson + "');";
            ExecJS(js);
        }


    }
}
