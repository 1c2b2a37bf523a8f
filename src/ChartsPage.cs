/*
 * Menu page for the chart screens: it sends the parent's feature settings to the charts page and
 * pushes a chart page for each menu request. GetChartsActive reads ParentFeaturesGet from App.Repo
 * and returns it through dataLoadedJson.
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
    /// Page displaying the e differnt chartst that are available
    /// </summary>
    public class ChartsPage : AttendContentPage
    {
        public ChartsPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("charts");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each navigation case builds a new page instance, so choosing the same chart twice opens
        /// two separate pages.
        /// </summary>
        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "GetChartsActive":
                    await GetChartsActive();
                    break;
                case "IncidentCharts":
                    await Navigation.PushAsync(new ChartIncidentsPage());
                    break;
                case "FctReport":
                    await Navigation.PushAsync(new ChartsFctsPage());
                    break;
                case "TsReport":
                    await Navigation.PushAsync(new ChartsTssPage());
                    break;
                case "CheckInCharts":
                    await Navigation.PushAsync(new ChartsCheckInPage());
                    break;
            }
        }

        private async Task GetChartsActive()
        {
            var parentFeatures = await App.Repo.ParentFeaturesGet();
            // SafeJson escapes the serialized text so it can sit inside the single-quoted script
            // argument.
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(parentFeatures));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }
    }
}
