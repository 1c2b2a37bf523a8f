/*
 * Edits the signed-in parent's profile in a web view. GetProfile merges the stored parent fields
 * with the email and ids from AppState and pushes them to the page as JSON. ValidateEmail and
 * SaveProfile call the web service and report results or server errors back through ExecJS. When
 * offline, both set updatePageData so the profile is resent on a later AppActivated. A successful
 * save updates the local parent record, flags new data for sync and pops the page.
 */
using System.Text.Json;
using AttendMobile.Models;

namespace AttendMobile;

public partial class ProfileEditPage : AttendContentPage
{
    /// <summary>
    /// Set only on the offline paths and never cleared in this class, so every later activation
    /// refetches the profile.
    /// </summary>
    private bool updatePageData;

    public ProfileEditPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("profileEdit", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async void AppActivated()
    {
        if (updatePageData)
        {
            await GetProfile();
        }
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetProfile":
                await GetProfile();
                break;
            case "SaveProfile":
            {
                var profile = DeserializeMhData<Profile>(data);
                // Returning here skips the save when DeserializeMhData yields null.
                if (profile == null) return;
                await SaveProfile(profile);
                break;
            }
            case "ValidateEmail":
            {
                var email = data.ToString();
                await ValidateEmail(email);
                break;
            }
            case "Cancel":
                await Navigation.PopAsync();
                break;
        }
    }

    private async Task GetProfile()
    {
        var parent = await App.Repo.ParentGet();
        var profileJson = JsonSerializer.Serialize(new Profile()
        {
            userId = AppState.UserId,
            appDeviceId = AppState.AppDeviceId,
            email = AppState.UserEmail,
            firstName = parent.firstName,
            lastName = parent.lastName,
            parentTypeId = parent.parentTypeId,
        });
        var json = JsonUtil.SafeJson(profileJson);
        // The JSON is placed inside single quotes, so SafeJson is applied before it is embedded.
        var js = $"setDataJson('{json}');";
        ExecJS(js);
    }

    private async Task ValidateEmail(string email)
    {
        if (AppState.IsOnline == false)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }

        try
        {
            var response = await App.WebService.ValidateEmail(email);

            var resJ = JsonUtil.SafeJson(JsonSerializer.Serialize(response));
            var js = $"emailValidatedJson('{resJ}');";
            ExecJS(js);
        }
        catch (Exception e)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
        }
    }

    private async Task SaveProfile(Profile profile)
    {
        if (AppState.IsOnline == false)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }

        try
        {
            var profResult = await App.WebService.ProfileSave(profile);
            if (!profResult.valid)
            {
                // Only the first error message from an invalid result is shown.
                ExecJS("saveFaild(" + JsonSerializer.Serialize(profResult.errorMessages[0]) + ");");
                return;
            }

            // Local state changes only after the server accepts the save: first the parent name
            // and type fields, then the stored email.
            var updParent = await App.Repo.ParentGet();
            updParent.firstName = profile.firstName;
            updParent.lastName = profile.lastName;
            updParent.parentTypeId = profile.parentTypeId;
            AppState.UserEmail = profile.email;

            await App.Repo.ParentSave(updParent);
            // Set after ParentSave, so the flag follows the stored change.
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
        catch (Exception e)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
        }
    }
}
