/*
 * Shows check-in charts using two requests from the web page. GetCheckInChartData sends the
 * routine list, and whether any activity check-ins exist, through dataLoadedJson.
 * GetCheckInRoutineChartData sends one routine's check-in activities through a separate script
 * function, renderRoutineChartJson. Unknown method names are ignored.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class ChartsCheckInPage : AttendContentPage
    {
        public ChartsCheckInPage() : base(false) { }

        public override Task WebViewReady()
        {
            loadHtml("chartsCheckIn");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetCheckInChartData":
                    await GetCheckInChartData();
                    break;
                case "GetCheckInRoutineChartData":
                    // data must parse as a GUID; otherwise Guid.Parse throws, and the failure is
                    // shown as an alert.
                    await GetCheckInRoutineChartData(Guid.Parse(data.ToString()));
                    break;
            }
        }

        private async Task GetCheckInChartData()
        {
            var ccid = new ChartDataCheckIns();
            ccid.routines = await App.Repo.CDRoutinesGet();
            // Only whether the count is positive is sent: any count above zero becomes true, and
            // zero becomes false.
            ccid.anyActivityCheckIns = (await App.Repo.CDCheckInActivityCount()) > 0;
            var ccidjson = JsonUtil.SafeJson(JsonSerializer.Serialize(ccid));
            var js = "dataLoadedJson('" + ccidjson + "');";
            ExecJS(js);
        }
        private async Task GetCheckInRoutineChartData(Guid routineId)
        {
            var ccrd = new ChartDataCheckInRoutine();
            ccrd.routineId = routineId;
            ccrd.checkInActivities = await App.Repo.CDCheckInActivitiesGet(routineId);
            var ccrdjson = JsonUtil.SafeJson(JsonSerializer.Serialize(ccrd));
            var js = "renderRoutineChartJson('" + ccrdjson + "');";
            ExecJS(js);
        }


    }


}
