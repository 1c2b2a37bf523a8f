/*
 * Hosts the caregiverInvite HTML page and answers its requests: it feeds the page the parent's
 * children, checks an email with the web service, and sends a caregiver invite. Each handler
 * answers by running a named script function through ExecJS. JSON or error text is first escaped
 * by JsonUtil.SafeJson so it fits inside single quotes. When AppState.IsOnline is false, the
 * handlers stop early, call setOnline(false) and set updatePageData, so the children list is
 * fetched again when the app is next activated.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;

namespace AttendMobile
{
    /// <summary>
    /// A Page that will allow the user to send an Caregiver Invite
    /// </summary>
    public class CaregiverInvitePage : AttendContentPage
    {
        /// <summary>
        /// Set by any handler that found the device offline; AppActivated reads it to refetch the
        /// children list.
        /// </summary>
        bool updatePageData;

        public CaregiverInvitePage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("caregiverInvite");

            mobileUiLoaded = AppState.MobileUiVersion;

            return Task.CompletedTask;
        }

        /// <summary>
        /// On activation, only the children list is reloaded, whichever handler raised the flag.
        /// </summary>
        public async override void AppActivated()
        {
            if (updatePageData)
                await GetParentChildren();
        }

        /// <summary>
        /// Routes each request name from the page to its handler; names not listed are ignored.
        /// Cancel and Done both just leave the page.
        /// </summary>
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
                case "GetParentChildren":
                    await GetParentChildren();
                    break;
                case "ValidateEmail":
                    // For this request the payload is taken as the email text itself.
                    string email = data.ToString()!;
                    await ValidateEmail(email);
                    break;
                case "SendParticipantInvite":
                    var caregiverInvite = DeserializeMhData<CaregiverInviteData>(data);
                    await SaveParticipantInvite(caregiverInvite!);
                    break;
            }
        }

        private async Task SaveParticipantInvite(CaregiverInviteData caregiverInvite)
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }

            // The invite is attributed to the signed-in user, overriding any primaryParentUserId
            // the page sent.
            caregiverInvite.caregiverInvite.primaryParentUserId = AppState.UserId;

            try
            {
                var rc = await App.WebService.CaregiverInviteSend(caregiverInvite);
                // A reply without success gets a plain inviteError() carrying no server text.
                if (!rc.success)
                {
                    ExecJS("inviteError();");
                    return;
                }

                // A data sync is started after a successful send, before the page is told the
                // invite went out.
                App.WebService.SyncData(true);

                ExecJS("inviteSent();");
            }
            catch (Exception ex)
            {
                // The exception message is escaped for the single-quoted JS string.
                ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
            }
        }

        private async Task ValidateEmail(string email)
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }

            try
            {
                var validEmailResponse = await App.WebService.ValidateEmail(email);

                var json = JsonUtil.SafeJson(JsonSerializer.Serialize(validEmailResponse));

                var js = $"emailValidatedJson('{json}');";
                ExecJS(js);
            }
            catch (Exception ex)
            {
                ExecJS($"serverError('{JsonUtil.SafeJson(ex.Message)}')");
            }
        }

        private async Task GetParentChildren()
        {
            if (!AppState.IsOnline)
            {
                updatePageData = true;
                ExecJS("setOnline(false);");
                return;
            }
            var children = await App.Repo.GetChildrenAsParentChild();
            var json = JsonUtil.SafeJson(JsonSerializer.Serialize(children));
            var js = $"dataLoadedJson('{json}');";
            ExecJS(js);
        }
    }
}
