/*
 * Scores one session of a behavior contract in a web view. The constructor fixes the contract id,
 * the session id and whether the session is new. LoadData sends the contract, plus either the
 * stored session or null, to dataLoadedJson. The web view answers with SaveBehContractScore or
 * DeleteBcs; both write through App.Repo, set NewDataForSync and pop back to the sessions list.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcBehContractScorePage : AttendContentPage
    {
        private Guid _bcId;
        private Guid _bcSessionId;
        /// <summary>
        /// True when the sessions list opened this page to score a new session. It decides both
        /// what LoadData sends and whether a save gets a fresh id.
        /// </summary>
        private bool _isNew;

        public TcBehContractScorePage(Guid BcId, Guid bcSessionId, bool IsNew) : base(false)
        {
            _bcId = BcId;
            _bcSessionId = bcSessionId;
            _isNew = IsNew;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcBehContractScore");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "SaveBehContractScore":
                   var  behCS = DeserializeMhData<TcBehaviorContractSession>(data);
                    if (behCS == null)
                        return;

                   await SaveBehContractScore(behCS);
                    break;
                case "DeleteBcs":
                    var deleteBehCs = DeserializeMhData<ConfrimAlert>(data);
                    if (deleteBehCs == null)
                        return;

                    await DeleteBcs(deleteBehCs);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task DeleteBcs(ConfrimAlert confrimAlert)
        {
            var response = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
            if (response)
            {
                // Deletes by the session id given to the constructor, not by anything in the alert
                // payload.
                await App.Repo.TcBehaviorContractSessionDelete(_bcSessionId);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
            }
        }

        private async Task LoadData()
        {
            TcBehaviorContractScore bcScore = new()
            {
               behaviorContract = await App.Repo.TcBehaviorContractGet(_bcId, AppState.SelectedChildId),
            };

            if (_isNew)
            {
                // A new session has nothing stored yet, so null is sent and the web view starts
                // from the contract alone.
                bcScore.behaviorContractSession = null!;
            }
            else
            {
               bcScore.behaviorContractSession = await App.Repo.TcBehaviorContractSessionGet(_bcSessionId);
            }

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(bcScore));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }

        private async Task SaveBehContractScore(TcBehaviorContractSession bcSession)
        {
            if (_isNew)
            {
                // A new session gets a Guid generated here, so the id it is stored under differs
                // from _bcSessionId.
                bcSession.id = Guid.NewGuid();
            }

            await App.Repo.TcBehaviorContractSessionSave(bcSession);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
