/*
 * Shows the parent profile, children and app version in a web view and routes hook methods to
 * sub-pages. Before pushing a page whose changes it must reflect, it sets updatePageData; for
 * language picking it also sets reloadPage. OnAppearing then either reloads the whole view or only
 * re-renders the profile, and clears both flags. Logout pops to the root before handing off to the
 * shell.
 */
using System.Text.Json;
using AttendMobile.Models;

namespace AttendMobile;

public partial class ProfilePage : AttendContentPage
{
    private bool updatePageData;
    /// <summary>
    /// Set only for PickLanguage, so returning from that page reloads the view instead of
    /// re-rendering the data.
    /// </summary>
    private bool reloadPage;

    public ProfilePage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        // Any positive DemoMode adds dm=y to the load parameters.
        if (AppState.DemoMode > 0)
        {
            loadHtml("profile", "dm=y");
        }
        else
        {
            loadHtml("profile", "");
        }

        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (updatePageData)
        {
            if (reloadPage)
            {
                if (AppState.DemoMode > 0)
                {
                    loadHtml("profile", "dm=y");
                }
                else
                {
                    loadHtml("profile", "");
                }
            }
            else
            {
                LoadProfile();
            }
        }

        // Both flags are cleared on every appearance, so each push triggers at most one refresh.
        updatePageData = false;
        reloadPage = false;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "Close":
                await Navigation.PopAsync();
                break;
            case "LoadProfile":
                await LoadProfile();
                break;
            case "PickLanguage":
                updatePageData = true;
                reloadPage = true;
                await Navigation.PushAsync(new PickLanguagePage());
                break;
            case "Sytato":
                await Navigation.PushAsync(new SytatoPage());
                break;
            case "EditChild":
                updatePageData = true;
                var childXrefIdStr = data.ToString();
                // The hook data must be an integer id string; int.Parse throws on anything else.
                var childXrefId = int.Parse(childXrefIdStr);
                await Navigation.PushAsync(new ChildEditPage(childXrefId));
                break;
            case "EditProfile":
                updatePageData = true;
                await Navigation.PushAsync(new ProfileEditPage());
                break;
            case "AccountSettings":
                await Navigation.PushAsync(new AccountSettingsPage());
                break;
            case "Logout":
                await Navigation.PopToRootAsync();
                // The cast assumes Shell.Current is an AppShell.
                var shell = (AppShell)Shell.Current;
                await shell.LogoutAction();
                break;
            case "TestStuff":
                DisplayAlert("REMOVED", "TestStuff is removed", "OK");
                break;
        }
    }

    private async Task LoadProfile()
    {
        // The version text joins app version, build and environment; for example, 2.1 (45) prod.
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
