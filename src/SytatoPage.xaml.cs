/*
 * Runs a demo screen. It lists demo notifications from the web service, asks the service to send
 * one to this device's FCM token, opens follow-ups from the local repository in a modal, or
 * closes. Errors from the service calls appear as Server Error alerts.
 */
using System.Text.Json;
using Plugin.Firebase.CloudMessaging;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace AttendMobile;

public partial class SytatoPage : AttendContentPage
{
    public SytatoPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("sytato", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "ShowFollowUp":
                // The hook data must be an integer string; int.Parse throws otherwise, and the
                // exception leaves MobileHook.
                var fuId = int.Parse(data.ToString());
                await ShowFollowUp(fuId);
                break;
            case "GetDemoNotifs":
                await GetDemoNotifs();
                break;
            case "SendDemoNotif":
                var demoNotifId = int.Parse(data.ToString());
                // Fire-and-forget: the method is async void and shows its own errors.
                SendDemoNotifcation(demoNotifId);
                break;
            case "Close":
                await Navigation.PopAsync();
                break;
        }
    }

    private async Task ShowFollowUp(int fuId)
    {
        var followUp = await App.Repo.FollowUpGet(fuId);
        if (followUp != null)
        {
            // The follow-up page is wrapped in a NavigationPage so it has its own navigation stack
            // inside the modal.
            await Navigation.PushModalAsync(new NavigationPage(new FollowUpPage(fuId, followUp.followUpView)));
        }
        else
        {
            // A null follow-up means the id has no record in the local repository.
            DisplayAlert("No Folow Up", "This follow up is not available in this configuration", "OK");
        }
    }

    private async Task GetDemoNotifs()
    {
        try
        {
            var demoNotifs = await App.WebService.NotifctionForDemoGet();
            var json = JsonSerializer.Serialize(demoNotifs);
            // The whole list is serialized and passed to setDemoNotifs inside single quotes after
            // SafeJson.
            var js = $"setDemoNotifs('{JsonUtil.SafeJson(json)}');";
            ExecJS(js);
        }
        catch (Exception e)
        {
            DisplayAlert("Server Error", e.Message, "OK");
        }
    }

    /// <summary>
    /// Fetches the current token itself instead of using the StartPage cache, and returns to the
    /// root page after a successful send.
    /// </summary>
    private async void SendDemoNotifcation(int id)
    {
        try
        {
            var token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
            await App.WebService.SendDemoNotifcation(id, token);
            Navigation.PopToRootAsync();
        }
        catch (Exception e)
        {
            DisplayAlert("Server Error", e.Message, "OK");
        }
    }


    private async Task LoadProfile()
    {
        // Builds the version text the same way as ProfilePage does; for example, 2.1 (45) prod.
        var version = $"{AppInfo.VersionString} ({AppInfo.BuildString}) {AppState.env}";
        var profile = new ProfileModel
        {
            parent = await App.Repo.ParentGet(),
            children = await App.Repo.ChildrenGet(),
            email = AppState.UserEmail,
            appVersion = version,
            environment = AppState.env,
            language = AppState.Lang
        };

        var profileJ = JsonSerializer.Serialize(profile);
        var j = JsonUtil.SafeJson(profileJ);
        var js = $"renderProfileJson('{j}');";
        ExecJS(js);
    }
}
