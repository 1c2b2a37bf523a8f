/*
 * Sets up or edits one earn entry for the selected child in a web view. LoadData fetches the entry
 * by _eId, or creates a new one with default star targets. It bundles the entry with the child's
 * incentives and any notification into earnEdit and sends that to dataLoadedJson. SaveEarn
 * replaces earnEdit with what the web view returns, and SaveTcEarn stores the entry and its first
 * notification. DeleteEarn removes the entry after a native confirmation; each write sets
 * NewDataForSync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcEarnSetupPage : AttendContentPage
    {
        private Guid _eId;
        /// <summary>
        /// Set by LoadData and used only there, to build earnEdit.
        /// </summary>
        private TcEarn earn;
        /// <summary>
        /// Built by LoadData, then overwritten by the SaveEarn payload, so SaveTcEarn saves what
        /// the web view sent rather than what was loaded.
        /// </summary>
        private TcEarnEdit earnEdit;

        public TcEarnSetupPage(Guid eId) : base(false)
        {
            _eId = eId;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcEarnSetup");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "DeleteEarn":
                    var delEarn= DeserializeMhData<ConfrimAlert>(data);
                    if (delEarn == null)
                        return;
                    await DeleteEarn(delEarn);
                    break;
                case "SaveEarn":
                    earnEdit = DeserializeMhData<TcEarnEdit>(data);
                    if (earnEdit == null)
                        return;
                    await SaveTcEarn();
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task LoadData()
        {
            var childId = AppState.SelectedChildId;
            var notifications = new List<Notification>();

            earn = await App.Repo.TcEarnGet(_eId);

            if(earn is null)
            {
                // A missing entry becomes a new one with the page's id, star targets of 3, 5 and
                // 7, and isNew set for the web view.
                earn = new TcEarn
                {
                    id = _eId,
                    stars1 = 3,
                    stars2 = 5,
                    stars3 = 7,
                    childId = childId,
                    isNew = true,
                };
            }
            else
            {
                // Notifications are looked up only for a stored entry; a new entry starts with an
                // empty list.
                var notif = await App.Repo.NotificationGetForEntitiy(_eId);
                if(notif is not null)
                    notifications.Add(notif);
            }

            earnEdit = new TcEarnEdit
            {
                earn = earn,
                incentives = await App.Repo.ChildReinforcersGet(childId),
                notifications = notifications,
            };
            
            string data = JsonUtil.SafeJson(JsonSerializer.Serialize(earnEdit));
            var js = "dataLoadedJson('" + data + "');";
            ExecJS(js);
        }

        private async Task SaveTcEarn()
        {
            await App.Repo.TcEarnSave(earnEdit.earn);

            // Expects the web view to return at least one notification. The first one gets the
            // entry's childId and has isDeleted cleared before it is saved.
            earnEdit.notifications[0].childId = earnEdit.earn.childId;
            earnEdit.notifications[0].isDeleted = false;
            await App.Repo.NotificationDTSave(earnEdit.notifications[0]);


            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }

        private async Task DeleteEarn(ConfrimAlert confrimAlert)
        {
            var response = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
            if (response)
            {
                // Deletes by the id the page was opened with.
                await App.Repo.TcEarnDelete(_eId);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
            }
        }
    }
}
