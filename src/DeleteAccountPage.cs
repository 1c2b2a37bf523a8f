/*
 * Drives the delete-account web page. It supplies the signed-in user's email and, on request,
 * sends a deletion request through the web service, stamped with the current user id. Offline
 * state and server errors are reported back to the page through JavaScript calls.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AttendMobile
{
    public class DeleteAccountPage : AttendContentPage
    {

        public DeleteAccountPage() : base(false)
        {
        }

        public override Task WebViewReady()
        {
            loadHtml("deleteAccount");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }


        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "GetAccountInfo":
                    {
                        // A null UserEmail is sent as an empty string, so setEmailAddress always
                        // receives a JSON string literal.
                        string script = "setEmailAddress(" + JsonSerializer.Serialize(AppState.UserEmail ?? "") + ");"; ;
                        ExecJS(script);
                        break;
                    }


                case "SendDeleteAccountEmail":
                    var message = DeserializeMhData<DeleteAccountRequest>(data);
                    if (message != null)
                    {
                        await SendDeleteAccountEmail(message);
                    }
                    break;

                case "Cancel":
                    await Navigation.PopAsync();
                    break;
            }
        }

        private async Task SendDeleteAccountEmail(DeleteAccountRequest message)
        {
            // The sender id comes from AppState and overwrites any value the page put in the
            // request; this happens even when the request is then stopped by the offline check.
            message.fromUserId = AppState.UserId;
            if (!AppState.IsOnline)
            {
                ExecJS("setOnline(false);");
                return;
            }
            try
            {
                await App.WebService.SendDeleteAccountRequest(message);
                // requestSent is called only when the web service call returns without throwing.
                ExecJS("requestSent();");
            }
            catch (System.Exception ex)
            {
                ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
            }
        }
    }
}
