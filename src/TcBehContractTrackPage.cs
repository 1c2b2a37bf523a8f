/*
 * Lists the selected child's behavior contracts for tracking in a web view. Choosing one opens
 * TcBehContractSessionsPage for that contract id, and updateOnAppear makes OnAppearing reload the
 * list once after the user returns.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcBehContractTrackPage : AttendContentPage
    {
        /// <summary>
        /// Set before pushing the sessions page and cleared on reappearing, giving one reload per
        /// visit.
        /// </summary>
        bool updateOnAppear;

        public TcBehContractTrackPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcBehContractTrack");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (updateOnAppear)
            {
                updateOnAppear = false;
                LoadData();
            }
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "TcBehContractSessions":
                    updateOnAppear = true;
                    // data holds the chosen contract id as text; Guid.Parse throws on anything
                    // that is not a Guid.
                    var bcId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TcBehContractSessionsPage(bcId)); break;
            }
        }

        private async Task LoadData()
        {
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.TcBehaviorContractsGet(AppState.SelectedChildId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }
    }
}
