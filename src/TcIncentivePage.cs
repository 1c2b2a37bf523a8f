/*
 * Lists the selected child's incentives in a web view. It opens TcIncentiveEditPage for a chosen
 * id, or TcIncentiveAddPage for a new incentive. Before each push it sets updateOnAppear, so
 * OnAppearing calls GetIncentives once when the user returns, picking up saves and deletes.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcIncentivePage : AttendContentPage
    {
        /// <summary>
        /// Cleared before reloading, so each return from an add or edit page triggers exactly one
        /// reload.
        /// </summary>
        bool updateOnAppear;

        public TcIncentivePage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcIncentive");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (updateOnAppear)
            {
                updateOnAppear = false;
                GetIncentives();
            }
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetIncentives": await GetIncentives(); break;
                case "TcIncentiveEdit":
                    updateOnAppear = true;
                    // data carries the incentive id as text; Guid.Parse throws if it is not a
                    // valid Guid.
                    var incentiveId = Guid.Parse(data.ToString()); 
                    await Navigation.PushAsync(new TcIncentiveEditPage(incentiveId)); 
                    break;
                case "TcIncentiveAdd":
                    updateOnAppear = true;
                    await Navigation.PushAsync(new TcIncentiveAddPage(Guid.NewGuid())); 
                    break;
            }
        }

        private async Task GetIncentives()
        {
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.ChildReinforcersGet(AppState.SelectedChildId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }
    }
}
