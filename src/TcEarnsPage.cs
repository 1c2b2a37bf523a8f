/*
 * Lists the selected child's earn entries in a web view and opens TcEarnSetupPage for either a new
 * Guid or a chosen entry id. Unlike TcEarnTrackPage it offers no scoring. updateOnAppear reloads
 * the list once when the user returns from setup.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcEarnsPage : AttendContentPage
    {
        bool updateOnAppear;

        public TcEarnsPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcEarns");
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
                case "TcEarnSetupNew": 
                    updateOnAppear = true;
                    // The repository does not know this new Guid, so the setup page starts a new
                    // entry with it.
                    await Navigation.PushAsync(new TcEarnSetupPage(Guid.NewGuid())); 
                    break;
                case "TcEarnSetup":
                    updateOnAppear = true;
                    var eId = Guid.Parse(data.ToString());
                    // The chosen entry id arrives as text; Guid.Parse throws if it is malformed.
                    await Navigation.PushAsync(new TcEarnSetupPage(eId)); 
                    break;
            }
        }

        private async Task LoadData()
        {
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.TcEarnsGet(AppState.SelectedChildId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }
    }
}
