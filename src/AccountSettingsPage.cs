/*
 * Shows the account settings web page and turns its hook calls into navigation: Cancel pops this
 * page, while DeleteAccount and ChangePassword push the matching pages onto the same navigation
 * stack.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Android.Content.ClipData;

namespace AttendMobile
{
    public class AccountSettingsPage : AttendContentPage
    {

        public AccountSettingsPage() : base(false)
        {
        }

        /// <summary>
        /// Loads the accountSettings HTML and stores the current AppState.MobileUiVersion in
        /// mobileUiLoaded as the version this page was built from.
        /// </summary>
        public override Task WebViewReady()
        {
            loadHtml("accountSettings");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }


        public override async Task MobileHook(string method, object data)
        {
            // Method names not matched by a case are ignored without error.
            switch (method)
            {
                case "Cancel":
                    await Navigation.PopAsync();
                    break;

                case "DeleteAccount":
                    await Navigation.PushAsync(new DeleteAccountPage());
                    break;

                case "ChangePassword":
                    await Navigation.PushAsync(new ChangePasswordPage());
                    break;
            }
        }
    }
}
