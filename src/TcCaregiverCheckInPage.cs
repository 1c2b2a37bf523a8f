/*
 * Shows or creates one caregiver check-in in a web view. LoadData fetches the check-in by _ciId,
 * or builds a blank one for the current user when none is stored. It then calls dataLoadedJson
 * with the isNew flag and the JSON. SaveCaregiverCheckIn stores what the web view returns, sets
 * NewDataForSync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile
{
    public class TcCaregiverCheckInPage : AttendContentPage
    {
        private Guid _ciId;
        private bool _isNew;

        public TcCaregiverCheckInPage(Guid CiId, bool IsNew) : base(false)
        {
            _ciId = CiId;
            _isNew = IsNew;
        }

        public override Task WebViewReady()
        {
            loadHtml("tcCaregiverCheckIn");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "LoadData": await LoadData(); break;
                case "SaveCaregiverCheckIn":
                    var cgci = DeserializeMhData<TcCaregiverCheckIn>(data);
                    if(cgci is null)
                        return;

                    await SaveCaregiverCheckIn(cgci);
                    break;
                case "CloseView": await Navigation.PopAsync(); break;
            }
        }

        private async Task LoadData()
        {
            var cg = await App.Repo.TcCaregiverCheckInGet(_ciId);

            if (cg is null)
            {
                // A blank check-in takes the page's id and the logged-in user, with stressLevel
                // left at its type's default.
                cg = new TcCaregiverCheckIn
                {
                    id = _ciId,
                    parentUserId = AppState.UserId,
                    stressLevel = default,
                };
            }

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(cg));
            // bool.ToString gives "True" or "False"; lowering it yields a JavaScript boolean
            // literal, e.g. dataLoadedJson(true,'{...}').
            var js =  $"dataLoadedJson({_isNew.ToString().ToLower()},'{json}');";
            ExecJS(js);
        }

        private async Task SaveCaregiverCheckIn(TcCaregiverCheckIn cgci)
        {      
            // The check-in is stored exactly as the web view sent it; nothing from LoadData is
            // merged in.
            await App.Repo.TcCaregiverCheckInSave(cgci);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
