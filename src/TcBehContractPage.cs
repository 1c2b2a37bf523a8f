/*
 * Lists the selected child's behavior contracts in a web view. It opens TcBehContractEditPage with
 * either an existing contract id or a new Guid. Before each push it sets updateOnAppear, so
 * OnAppearing reloads the list once when the user comes back.
 */
using System.Text.Json;

namespace AttendMobile
{
    public class TcBehContractPage : AttendContentPage
    {
        /// <summary>
        /// Set before pushing an edit page and cleared on the next appearance, so the list reloads
        /// only after returning from an edit.
        /// </summary>
        bool updateOnAppear;

        public TcBehContractPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("tcBehContract");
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
                case "BehContractEdit":
                    updateOnAppear = true;
                    // The web view passes the contract id as text in data; Guid.Parse throws if it
                    // is not a valid Guid.
                    var editBehId = Guid.Parse(data.ToString());
                    await Navigation.PushAsync(new TcBehContractEditPage(editBehId)); 
                    break;
                case "TcBehContractAdd":
                    updateOnAppear = true;
                    await Navigation.PushAsync(new TcBehContractEditPage(Guid.NewGuid())); 
                    break;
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
