/*
 * Lists the selected child's earn entries for tracking in a web view. From it the user opens
 * TcEarnScorePage to score an entry, or TcEarnSetupPage to set up a new entry or edit an existing
 * one. Each push sets updateOnAppear, so OnAppearing reloads the list once after the user returns.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcEarnTrackPage : AttendContentPage
    {
        bool updateOnAppear;

        public TcEarnTrackPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcEarnTrack");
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
                case "TcEarnScore":
                    updateOnAppear = true;
                    // TcEarnScore and TcEarnSetup both receive the entry id as text in data;
                    // Guid.Parse throws if it is not a Guid.
                    var eId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TcEarnScorePage(eId)); 
                    break;
                case "TcEarnSetupNew":
                    updateOnAppear = true;
                    // A fresh Guid makes TcEarnSetupPage find no stored entry, so it builds a new
                    // one with the default stars.
                    await Navigation.PushAsync(new TcEarnSetupPage(Guid.NewGuid())); 
                    break;
                case "TcEarnSetup":
                    updateOnAppear = true;
                    var earnId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TcEarnSetupPage(earnId)); 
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
