/*
 * Lets the user create or edit one behavior contract for the selected child in a web view, then
 * save or delete it. The web view asks for data through MobileHook with "LoadData". LoadData
 * fetches the contract by _bcId, or builds a fresh one marked isNew when none is stored. It
 * bundles the contract with the child's incentives, its scored session count and any notification,
 * and sends that as JSON to dataLoadedJson. Saves and deletes come back through MobileHook; each
 * writes through App.Repo, sets NewDataForSync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcBehContractEditPage : AttendContentPage
    {
        private Guid _bcId;
        /// <summary>
        /// Holds the edit bundle the web view returned with "SaveBehContract". SaveBC reads it, so
        /// it must be set before SaveBC runs.
        /// </summary>
        private TcBehaviorContractEdit _bcEdit;

        /// <summary>
        /// bcId is either an existing contract id or a fresh Guid from the list page. LoadData
        /// tells them apart by whether the repository finds a contract for it.
        /// </summary>
        public TcBehContractEditPage(Guid bcId) : base(false)
        {
            _bcId = bcId;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcBehContractEdit");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispatches web view calls by method name and ignores unknown names. A payload that
        /// deserializes to null ends the call with nothing saved or deleted.
        /// </summary>
        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "SaveBehContract":
                    _bcEdit = DeserializeMhData<TcBehaviorContractEdit>(data);
                    if (_bcEdit == null)
                        return;
                    await SaveBC();
                    break;
                case "DeleteBc":
                    var delBehc = DeserializeMhData<ConfrimAlert>(data);
                    if (delBehc == null)
                        return;

                    await DeleteBc(delBehc);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task LoadData()
        {
            var childId = AppState.SelectedChildId;
            var notifications = new List<Notification>();

            var bc = await App.Repo.TcBehaviorContractGet(_bcId, childId);

            // When no contract is stored for this id, a new one is built: the contract and its
            // empty step list both reuse _bcId as their ids, and isNew tells the web view it is
            // being created.
            if(bc is null)
            {
                bc = new TcBehaviorContract
                {
                    id = _bcId,
                    childId= childId,
                    isActive=true,
                    isWeekly=false,
                    steps = new ChildList
                    {
                        childId = childId,
                        id = _bcId,
                        listId = _bcId.ToString(),
                        listItems = new(),
                    },
                    isNew = true,
                };
            }
            else
            {
                // The notification lookup runs only for a stored contract, so a new contract
                // starts with an empty notifications list.
                var notif = await App.Repo.NotificationGetForEntitiy(_bcId);
                if (notif is not null)
                    notifications.Add(notif);
            }
      
            TcBehaviorContractEdit bcEdit = new()
            {
                incentives = await App.Repo.ChildReinforcersGet(childId),
                scoredCount = await App.Repo.TcBehaviorContractSessionCountGet(_bcId),
                notifications = notifications,
                behaviorContract = bc,
            };


            // The serialized bundle goes through JsonUtil.SafeJson before it is placed between
            // single quotes in the dataLoadedJson call.
            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(bcEdit));
            var js = "dataLoadedJson('" + json + "');";
            ExecJS(js);
        }

        private async Task SaveBC()
        {
           await App.Repo.TcBehaviorContractSave(_bcEdit.behaviorContract);

            // Takes the first notification from the returned bundle, gives it the contract's
            // childId and clears isDeleted before saving it. This expects the web view to send
            // back at least one notification.
            _bcEdit.notifications[0].childId = _bcEdit.behaviorContract.childId;
            _bcEdit.notifications[0].isDeleted = false;
           await App.Repo.NotificationDTSave(_bcEdit.notifications[0]);

            // NewDataForSync is set only after both writes. The pop then returns to the list page,
            // which reloads when it reappears.
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }

        private async Task DeleteBc(ConfrimAlert confrimAlert)
        {
            var response = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
            // The delete happens only if the user taps the accept button of the native alert built
            // from the web view's texts.
            if (response)
            {
                await App.Repo.TcBehaviorContractDelete(_bcId);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
            }
        }
    }
}
