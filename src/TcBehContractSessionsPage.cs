/*
 * Lists the scored sessions of one behavior contract in a web view. It opens
 * TcBehContractScorePage to score a new session or to view an existing one. Each push sets
 * updateOnAppear so the list reloads once when the user returns.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcBehContractSessionsPage : AttendContentPage
    {
        bool updateOnAppear;
        /// <summary>
        /// The contract whose sessions are listed; every score page this page opens receives it.
        /// </summary>
        private Guid _bcId;

        public TcBehContractSessionsPage(Guid BcId) : base(false)
        {
            _bcId = BcId;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcBehContractSessions");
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
                case "TcBehContractScore":
                    updateOnAppear = true;
                    var SessionId = Guid.Parse(data.ToString());
                    // Passing false marks an existing session, so the score page loads it by
                    // SessionId.
                    await Navigation.PushAsync(new TcBehContractScorePage(_bcId, SessionId, false)); 
                    break;
                case "TcBehContractScoreNew":
                    updateOnAppear = true;
                    // With IsNew true, the score page sends null for the session and gives the
                    // saved session a new Guid of its own.
                    var newSessionId = Guid.NewGuid();
                    await Navigation.PushAsync(new TcBehContractScorePage(_bcId, newSessionId, true)); 
                    break;
            }
        }

        private async Task LoadData()
        {
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(await App.Repo.TcBehaviorContractSessionsGet(_bcId)));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }
    }
}
