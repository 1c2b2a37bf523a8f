/*
 * Creates or edits one session of an item identified by fctId, depending on the isNew flag.
 * GetFctSession either builds a new session in memory or loads an existing one. It then sends the
 * session with its parent item and detail rows to the page. SaveFCT takes the page's edited copy
 * back and writes the session and its details to App.Repo, so a new session is stored only once
 * SaveFCT arrives. Both save and delete set NewDataForSync and then leave the page.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    public class FctSessionPage : AttendContentPage
    {
        /// <summary>
        /// Must be set when isNew is true; for an existing session it is replaced by the loaded
        /// session's fctId.
        /// </summary>
        private Guid? _fctId;

        private Guid? _fctSessionId;

        private FctSessionData? _fctSessionData;

        private bool _isNew { get; set; }

        public FctSessionPage(Guid? fctId, Guid? fctSessionId, bool isNew) : base(false)
        {
            _fctId = fctId;
            _fctSessionId = fctSessionId;
            _isNew = isNew; 
        }

        public override Task WebViewReady()
        {
            loadHtml("fctSession");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "GetFctSession":
                    await GetFctSession();
                    break;
                case "SaveFCT":
                    // The page's payload replaces the loaded data wholesale.
                    _fctSessionData = DeserializeMhData<FctSessionData>(data);
                    await SaveFctSession();
                    break;
                case "DeleteSession":
                    var confrimAlert = DeserializeMhData<ConfrimAlert>(data);
                    if (confrimAlert != null)
                        await DeleteSessionConfrim(confrimAlert);
                    break;
            }
        }

        private async Task GetFctSession()
        {

            FctSession fctSession;

            // A new session gets a fresh Guid, the selected child and current user, situation 1,
            // all three counters at 0 and syncStatus New; _fctId.Value throws if no fctId was
            // given.
            if (_isNew)
            {
                var userId = AppState.UserId;
                _fctSessionId = Guid.NewGuid();
                fctSession = new FctSession
                {
                    id = _fctSessionId.Value,
                    childId = AppState.SelectedChildId,
                    createdByUserId = userId,
                    isDeleted = false,
                    sessionDateTime = DateTime.Now,
                    situation = 1,
                    fctId = _fctId.Value,
                    unsuccessful = 0,
                    successfulPrompts = 0,
                    successfulIndependent = 0,
                    syncStatus = SyncStatus.New
                };
            }
            else
            {
                fctSession = await App.Repo.FctSessionGet(_fctSessionId!.Value);
                _fctId = fctSession.fctId;
            }

            _fctSessionData = new FctSessionData()
            {
                fct = await App.Repo.FctGet(fctSession.fctId),
                fctSession = fctSession,
                fctSessionDetails = await App.Repo.FctSessionDetailsGet(_fctSessionId!.Value)
            };

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(_fctSessionData));
            // The flag becomes a script literal: true.ToString() gives "True", which is lowered to
            // "true".
            var js = $"fctSessionDataSetJson({_isNew.ToString().ToLower()}, '{json}');";
            ExecJS(js);
        }

        private async Task SaveFctSession()
        {
            await App.Repo.FctSessionSave(_fctSessionData!.fctSession);

            foreach (var d in _fctSessionData.fctSessionDetails)
            {
                // Each detail is stamped with the session id before saving, so the rows sent back
                // by the page are tied to this session whatever id they carried.
                d.fctSessionId = _fctSessionData.fctSession.id;
                await App.Repo.FctSessionDetailSave(d);
            }

            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }

        private async Task DeleteSessionConfrim(ConfrimAlert confrimAlert)
        {
            var userPress = await DisplayAlert(confrimAlert.title,
                confrimAlert.message,
                confrimAlert.accept,
                confrimAlert.cancel);

            if (userPress)
            {
                await App.Repo.FctSessionDelete(_fctSessionId!.Value);
                App.Repo.NewDataForSync = true;
                await Navigation.PopAsync();
            }
        }
    }
}
