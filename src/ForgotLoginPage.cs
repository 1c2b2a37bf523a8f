/*
 * Handles the forgot-login web page. It sends a password reset for the email the page supplies and
 * hands the web service response back as JSON; otherwise it reports offline state or the server's
 * error message.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace AttendMobile;

public class ForgotLoginPage : AttendContentPage
{
    public ForgotLoginPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("forgotLogin");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "SendPasswordReset":
                // The hook data is used as the email address through its ToString value.
                await SendPasswordReset(data.ToString());
                break;

            case "Cancel":
                // Closes through the modal stack, unlike the pushed pages in this document that
                // close with PopAsync.
                await Navigation.PopModalAsync();
                break;
        }
    }

    private async Task SendPasswordReset(string email)
    {
        if (!AppState.IsOnline)
        {
            ExecJS("setOnline(false);");
            return;
        }
        try
        {
            var response = await App.WebService.SendPasswordReset(email);
            // The response is serialized, passed through JsonUtil.SafeJson, then embedded in a
            // single-quoted argument to resetPasswordSentJson.
            string str = JsonUtil.SafeJson(JsonSerializer.Serialize(response, new JsonSerializerOptions()));
            string script = "resetPasswordSentJson('" + str + "');";
            ExecJS(script);
        }
        catch (System.Exception ex)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
        }

    }


}
