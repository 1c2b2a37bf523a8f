/*
 * Runs the change-password web page. The page asks for its starting data, has candidate passwords
 * checked by the web service, and then submits the new password. Each step first checks
 * AppState.IsOnline and, when offline, reports this to the page through setOnline(false) instead
 * of calling out. Results go back as JSON strings embedded in JavaScript calls, and server
 * exceptions reach serverError as a JSON-encoded message.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;

namespace AttendMobile;

public class ChangePasswordPage : AttendContentPage
{

    /// <summary>
    /// Set to true when a load or validation is skipped because the device is offline.
    /// </summary>
    bool updatePageData = false;

    public ChangePasswordPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("changePassword");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "LoadPasswordData":
                await LoadPasswordData();
                break;

            case "ValidatePassword":
                await ValidatePassword(data.ToString());
                break;

            case "SetPassword":
                // SetPassword runs only when the hook data deserializes to a PasswordSet; a null
                // result drops the call silently.
                var passwordSet = DeserializeMhData<PasswordSet>(data);
                if (passwordSet != null)
                {
                    await SetPassword(passwordSet);
                }

                break;

            case "Cancel":
                await Navigation.PopAsync();
                break;
        }
    }

    /// <summary>
    /// Builds the starting data from AppState alone, with no server call, yet the online check
    /// still runs first and can stop it.
    /// </summary>
    private async Task LoadPasswordData()
    {
        if (!AppState.IsOnline)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }

        var passwordSet = new PasswordSet
        {
            userId = AppState.UserId,
            appDeviceId = AppState.AppDeviceId
        };

        // The serialized JSON goes through JsonUtil.SafeJson before it is placed inside the
        // single-quoted JavaScript string literal.
        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(passwordSet, new JsonSerializerOptions()));
        string script = "setDataJson('" + str + "');";
        ExecJS(script);
    }
    private async Task ValidatePassword(string password)
    {
        if (!AppState.IsOnline)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }
        try
        {
            var response = await App.WebService.ValidatePasswordForLang(password);
            string str = JsonUtil.SafeJson(JsonSerializer.Serialize(response, new JsonSerializerOptions()));
            string script = "passwordValidatedJson('" + str + "');";
            ExecJS(script);
        }
        catch (System.Exception ex)
        {
            // Serializing the message turns it into a quoted JavaScript string, so any quotes or
            // line breaks in it stay inside the argument.
            ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
        }
    }

    private async Task SetPassword(PasswordSet passwordSet)
    {
        if (!AppState.IsOnline)
        {
            ExecJS("setOnline(false);");
            return;
        }
        try
        {
            await App.WebService.SetPassword(passwordSet);
            ExecJS("passwordChanged()");
        }
        catch (System.Exception ex)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
        }

    }
}
