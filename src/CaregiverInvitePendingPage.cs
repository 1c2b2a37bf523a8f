/*
 * Shows one pending caregiver invite, chosen by the id passed to the constructor, and lets the
 * user resend or delete it. GetPendingCaregiver loads the invite, its children and the parent's
 * children from App.Repo. It keeps the invite in _caregiverInvite and sends all three to the page
 * as one JSON object. Deletion reuses that cached invite, so it depends on the load having run
 * first. Offline handlers set updatePageData, which makes OnAppearing reload the data when the
 * page shows again.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    public class CaregiverInvitePendingPage : AttendContentPage
    {
        bool updatePageData;

        /// <summary>
        /// Id of the invite this page works on; every server and repository call here uses it.
        /// </summary>
        int _caregiverInviteId;

        /// <summary>
        /// Filled by GetPendingCaregiver, and marked deleted after a successful server delete.
        /// </summary>
        CaregiverInvite? _caregiverInvite;

        public CaregiverInvitePendingPage(int CaregiverInviteId) : base(false)
        {
            _caregiverInviteId = CaregiverInviteId;
        }

        public override Task WebViewReady()
        {
            loadHtml("caregiverInvitePending");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (updatePageData)
                await GetPendingCaregiver();
        }

        public async override Task MobileHook(string method, Object data)
        {
            switch (method)
            {
                case "Cancel":
                    await Navigation.PopAsync();
                    break;
                case "Done":
                    await Navigation.PopAsync();
                    break;
                case "ResendInvite":
                    await ResendInvite();
                    break;
                case "GetPendingCaregiver":
                    await GetPendingCaregiver();
                    break;
                case "DeleteCaregiverInvite":
                    var confrimAlert = DeserializeMhData<ConfrimAlert>(data);
                    // A payload that deserializes to null skips the confirmation entirely.
                    if (confrimAlert != null)
                        await DeleteCaregiverInviteConfirm(confrimAlert);
                    break;
            }
        }

        private async Task ResendInvite()
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }

            try
            {
                var rc = await App.WebService.ParticipantInviteReSend(_caregiverInviteId);
                // A failed resend passes the server's errorMessage to inviteError, while a thrown
                // exception goes to serverError instead.
                if (!rc.success)
                {
                    // The server error text is escaped before it is placed inside quotes in the script.
                    ExecJS($"inviteError('{JsonUtil.SafeJson(rc.errorMessage)}');");
                    return;
                }
                ExecJS("inviteReSent();");
            }
            catch (Exception ex)
            {
                ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
            }
        }

        private async Task GetPendingCaregiver()
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }

            _caregiverInvite = await App.Repo.CaregiverInviteGet(_caregiverInviteId);

            var caregiverInviteData = new CaregiverInviteData()
            { 
                caregiverInvite = _caregiverInvite,
                caregiverChildren = await App.Repo.CaregiverInviteChildrenGet(_caregiverInviteId),
                parentChildren = await App.Repo.GetChildrenAsParentChild()
            };

            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(caregiverInviteData));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }

        /// <summary>
        /// The native alert's title, message and button texts all come from the page; the online
        /// check runs only after the user accepts.
        /// </summary>
        private async Task DeleteCaregiverInviteConfirm(ConfrimAlert confrimAlert)
        {
            var userPress = await DisplayAlert(confrimAlert.title,
                confrimAlert.message,
                confrimAlert.accept,
                confrimAlert.cancel);

            if (userPress)
            {
                if (!AppState.IsOnline)
                {
                    updatePageData = true;
                    ExecJS("setOnline(false);");
                    return;
                }

                try
                {
                    // The server delete comes first; if it throws, the local invite keeps
                    // isDeleted unchanged and the page stays open showing serverError.
                    await App.WebService.DeleteCaregiverInvite(_caregiverInviteId);
                    _caregiverInvite!.isDeleted = true;
                    await App.Repo.CaregiverInviteSave(_caregiverInvite);
                    // Flags the Connect tab for reload, since its stored data has just changed.
                    AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = true;
                    await Navigation.PopAsync();
                }
                catch (Exception ex)
                {
                    ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
                }
            }
        }

    }
}
