/*
 * Shows a paged history of caregiver check-ins in a web view. _pageNumber starts at 0, NextPage
 * and PrevPage move it and reload, and GetCheckInDays sends the page number with that page's
 * check-ins to dataLoadedJson. Opening a check-in, new or existing, sets updatePageData so the
 * current page reloads when the user returns.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcCaregiverCiHistoryPage : AttendContentPage
    {
        /// <summary>
        /// Zero-based page index sent to both the repository and the web view; PrevPage keeps it
        /// from going below 0.
        /// </summary>
        private int _pageNumber;
        /// <summary>
        /// Once set by opening a check-in, this stays true, so every later appearance reloads the
        /// current page.
        /// </summary>
        bool updatePageData;

        public TcCaregiverCiHistoryPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcCaregiverCiHistory");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (updatePageData)
            {
               await GetCheckInDays();
            }
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetCheckIns": await GetCheckInDays(); break;
                case "NextPage":
                    _pageNumber++;
                    await GetCheckInDays();
                    break;
                case "PrevPage":
                    // On page 0 a PrevPage request returns without reloading.
                    if (_pageNumber <= 0)
                        return;
                    _pageNumber--;
                    await GetCheckInDays();
                    break;
                case "CheckInView": 
                    updatePageData = true;
                    var editCiId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TcCaregiverCheckInPage(editCiId, false));
                    break;
                case "TcCaregiverCheckIn":
                    updatePageData = true;
                    var newCiId = Guid.NewGuid();
                    await Navigation.PushAsync(new TcCaregiverCheckInPage(newCiId, true));
                    break;
            }
        }

        private async Task GetCheckInDays()
        {
            var Cgcis = await App.Repo.TcCaregiverCheckInsGet(_pageNumber);

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(Cgcis));
            // The page number goes in as a bare number before the quoted JSON, e.g.
            // dataLoadedJson(2, '[...]').
            var js = $"dataLoadedJson({_pageNumber}, '{json}');";
            ExecJS(js);
        }
    }
}
