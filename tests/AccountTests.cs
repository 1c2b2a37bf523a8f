/*
 * Drives the app through its account flows (registration, login and logout, expired licences and
 * old builds, password reset, profile and child edits, language, password change and account
 * deletion). Each test sends page commands to a phone started against the in-process stub server,
 * then checks the phone's output, its top page, AppState and the server's outbox. Every StartPhone
 * call resets the app's static state, so a later phone in a test replaces the earlier app;
 * SignedInPhone can therefore seed another account first. Emails come from GUIDs so accounts never
 * collide on the shared server.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using AttendMobile.StubServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;

namespace AttendMobile.Tests;

/// <summary>
/// The "app" collection hands every test class the one Backend fixture, which the constructor
/// receives.
/// </summary>
[Collection("app")]
public class AccountTests
{
    readonly Backend _backend;
    readonly Store _store;
    /// <summary>
    /// The Store is resolved from the running stub server's services, so assertions read the outbox
    /// the server fills.
    /// </summary>
    public AccountTests(Backend backend) { _backend = backend; _store = backend.Server.Services.GetRequiredService<Store>(); }

    internal static string Login(string email, string password = Backend.Password) =>
        "Login " + JsonSerializer.Serialize(new { userName = email, password });

    /// <summary>
    /// Only the code, email and password vary; the parent and child details are fixed and differ
    /// from those SignedInPhone sends.
    /// </summary>
    static string Register(string code, string email, string password = Backend.Password) =>
        "RegisterWithCode " + JsonSerializer.Serialize(new
        {
            registerId = 0, code, email, password, parentFirstName = "Kim", parentLastName = "Ray", timeZoneOffset = 0,
            language = "en", parentTypeId = 2, childFirstName = "Jo", childLastName = "Ray", childDOB = "2019-05-06", childGender = "F",
        });

    /// <summary>
    /// The GUID's "N" format is 32 hex digits without hyphens, giving an address no earlier test
    /// has registered.
    /// </summary>
    static string NewEmail() => $"a{Guid.NewGuid():N}@example.org";

    [Fact]
    public void RegisteringAnswersAnUnknownCodeAndAWeakPasswordOnThePage()
    {
        var phone = _backend.StartPhone();
        // As in SignedInPhone, the start page asks for its status before any other command.
        phone.Command("GetStartStatus");

        phone.Command("GetCodeInfo NO-SUCH-CODE");
        Assert.Contains("\"codeValid\":false", phone.Output.Last());
        phone.Command("GetCodeInfo CLINIC-2024");
        Assert.Contains("\"codeValid\":true,\"hasClinician\":true,\"clinicianName\":\"Dana Reyes\"", phone.Output.Last());
        phone.Command("ValidatePassword short");
        Assert.Contains("\"valid\":false", phone.Output.Last());
        // The server refuses a letters-only password, which the page gets as serverError; the
        // phone stays on StartPage and no user id is set.
        phone.Command(Register("FAMILY-2024", NewEmail(), password: "lettersonly"));

        Assert.StartsWith("JS serverError(", phone.Output.Last());
        Assert.Equal(("StartPage", 0), (phone.Top.GetType().Name, AppState.UserId));
    }

    [Fact]
    public void LoggingOutAndInAsAnotherUserStartsFromACleanStore()
    {
        var other = NewEmail();
        // Robin's account is made on a phone of its own; the next SignedInPhone restarts the app
        // with a new data folder for Sam.
        _backend.SignedInPhone(email: other, childFirstName: "Robin");
        var phone = _backend.SignedInPhone(childFirstName: "Sam");

        phone.Command(":toolbar profile");
        phone.Command("Logout");
        Assert.Equal("StartPage", phone.Top.GetType().Name);
        phone.Command("GetStartStatus");
        phone.Command(Login(other, "Wrong1234"));
        Assert.Equal("JS loginFailed();", phone.Output.Last());
        // Clears WebService's last-sync time so the next login's sync runs at once instead of
        // waiting out the pause after the failed attempt.
        Backend.SyncPauseOver();
        phone.Command(Login(other));
        phone.Command("AcceptEula");

        Assert.Equal("AttendPage", phone.Top.GetType().Name);
        // Only Robin is in the local repository, so nothing of Sam's account survived the logout.
        Assert.Equal("Robin", Assert.Single(App.Repo.ChildrenGet().Result).firstName);
    }

    [Fact]
    public void APastLicenceAndAnOldBuildOpenTheirPages()
    {
        var phone = _backend.StartPhone();
        phone.Command("GetStartStatus");
        var expired = NewEmail();
        // An expired code still registers but opens LicenseExpiredPage and leaves the auth token
        // empty.
        phone.Command(Register("EXPIRED-2020", expired));
        Assert.Equal(("LicenseExpiredPage", ""), (phone.Top.GetType().Name, AppState.AuthToken));

        phone = _backend.StartPhone();
        phone.Command("GetStartStatus");
        phone.Command(Login(expired));
        Assert.Equal("LicenseExpiredPage", phone.Top.GetType().Name);

        var email = NewEmail();
        _backend.SignedInPhone(email: email);
        // The default build is "560"; starting as "550" makes a valid login open NewAppNeededPage.
        phone = _backend.StartPhone(build: "550");
        phone.Command("GetStartStatus");
        phone.Command(Login(email));
        Assert.Equal("NewAppNeededPage", phone.Top.GetType().Name);
        phone.Command("PlayStore");
        phone.Command("AppStore");
        // Each store button opens one https link, so the two presses give two OPEN lines.
        Assert.Equal(2, phone.Output.Count(l => l.StartsWith("OPEN https://")));
    }

    [Fact]
    public void ForgotPasswordSendsAResetOnlyForAKnownEmail()
    {
        var email = NewEmail();
        // The account must exist on the server before a reset can be sent to it.
        _backend.SignedInPhone(email: email);
        var phone = _backend.StartPhone();
        phone.Command("GetStartStatus");
        phone.Command("ForgotPassword");

        phone.Command("SendPasswordReset nobody@example.org");
        Assert.Contains("\"valid\":false", phone.Output.Last());
        phone.Command("SendPasswordReset " + email);
        Assert.Contains("\"valid\":true", phone.Output.Last());
        // The outbox is read under the store's Gate lock so a request cannot change the list
        // mid-check.
        lock (_store.Gate) Assert.Contains(_store.Outbox, n => n.Kind == "password-reset" && n.To == email);
        phone.Command("Cancel");
        Assert.Equal("StartPage", phone.Top.GetType().Name);
    }

    [Fact]
    public void ProfileAndChildEditsReachTheServer()
    {
        var taken = NewEmail();
        // Registered on another phone so that a profile save using this address collides with it.
        _backend.SignedInPhone(email: taken);
        var phone = _backend.SignedInPhone();
        // The data folder of this phone, kept so StartPhone can later reopen the app on the same
        // data.
        var folder = Path.GetDirectoryName(FileSystem.AppDataDirectory);
        phone.Command(":toolbar profile");
        phone.Command("EditProfile");
        // Sends the current user's ids with fixed names and the given email, as the profile page
        // would.
        string Profile(string email) => JsonSerializer.Serialize(new
        {
            userId = AppState.UserId, appDeviceId = AppState.AppDeviceId, firstName = "Annie", lastName = "Lee", parentTypeId = 3, email,
        });

        phone.Command("ValidateEmail not-an-email");
        Assert.Contains("\"valid\":false", phone.Output.Last());
        phone.Command("SaveProfile " + Profile(taken));
        // The taken address is refused with the server's message, and the phone stays on the edit
        // page.
        Assert.Equal("JS saveFaild(\"An account with this email already exists.\");", phone.Output.Last());
        var email = NewEmail();
        phone.Command("SaveProfile " + Profile(email));
        Assert.Equal(("ProfilePage", email), (phone.Top.GetType().Name, AppState.UserEmail));
        // The signed-in parent has exactly one child, read back from the local repository.
        var child = App.Repo.ChildrenGet().Result.Single();
        phone.Command("EditChild " + child.id);
        child.firstName = "Sammy";
        phone.Command("SaveChild " + JsonSerializer.Serialize(child));
        Assert.Equal("ProfilePage", phone.Top.GetType().Name);

        // Restarting on the same folder ends this phone's app before another device signs in as
        // the new address.
        _backend.StartPhone(folder);
        // A second device signing in with the new email and syncing an empty change set gets the
        // server's copy, which must hold both edits.
        var server = new OtherDevice(_backend, email).Sync(new JsonObject());
        Assert.Equal("Sammy", (string)server["children"]![0]!["firstName"]);
        Assert.Equal("Annie", (string)server["parent"]!["firstName"]);
    }

    [Fact]
    public void LanguagePasswordAndDeleteRequestFromTheProfile()
    {
        var email = NewEmail();
        var phone = _backend.SignedInPhone(email: email);
        phone.Command(":toolbar profile");

        phone.Command("PickLanguage");
        phone.Command("SetLanguage es");
        // Choosing Spanish sets the language and the downloaded UI name, and the tabs are retitled
        // without a restart, as the next check shows.
        Assert.Equal(("ProfilePage", "es", "m_es"), (phone.Top.GetType().Name, AppState.Lang, AppState.DownloadedUi));
        Assert.Equal("Aprender", Shell.Current.Items[0].Items[0].Title);

        phone.Command("AccountSettings");
        phone.Command("ChangePassword");
        phone.Command("ValidatePassword abc");
        // Validation messages now come back in Spanish too.
        Assert.Contains("al menos 8 caracteres", phone.Output.Last());
        phone.Command("SetPassword " + JsonSerializer.Serialize(new { userId = AppState.UserId, appDeviceId = AppState.AppDeviceId, password = "Nueva2024" }));
        Assert.Equal("JS passwordChanged()", phone.Output.Last());
        // A second device is opened as the user with the new password.
        new OtherDevice(_backend, email, "Nueva2024");
        phone.Command("Cancel");

        phone.Command("DeleteAccount");
        phone.Command("GetAccountInfo");
        Assert.Equal($"JS setEmailAddress(\"{email}\");", phone.Output.Last());
        phone.Command("SendDeleteAccountEmail " + JsonSerializer.Serialize(new { expungeData = true, body = "Please delete" }));
        Assert.Equal("JS requestSent();", phone.Output.Last());
        // The request also puts a delete-account notification addressed to the user in the outbox.
        lock (_store.Gate) Assert.Contains(_store.Outbox, n => n.Kind == "delete-account" && n.To == email);
    }

    [Fact]
    public void AnUpdateFromABuildBelow558KeepsTheSignedInUserOrOffersANewStart()
    {
        _backend.SignedInPhone(childFirstName: "Kai");
        var userId = AppState.UserId;
        var folder = Path.GetDirectoryName(FileSystem.AppDataDirectory);
        // Rewrites the saved build number to 557 so the next start looks like an update from an
        // older build.
        OldBuild(folder);
        var phone = _backend.StartPhone(folder);
        Assert.Equal("StartPage", phone.Top.GetType().Name);
        phone.Command("GetStartStatus");
        // The first start stays on StartPage; the status request then keeps the same user and
        // child and moves on to AttendPage.
        Assert.Equal(("AttendPage", userId, "Kai"), (phone.Top.GetType().Name, AppState.UserId, AppState.SelectedChildName));

        folder = Path.Combine(Path.GetTempPath(), "attend-tests", Guid.NewGuid().ToString("N"));
        // A first start that never signs in gives OldBuild a preferences.json to rewrite.
        _backend.StartPhone(folder);
        OldBuild(folder);
        phone = _backend.StartPhone(folder);
        phone.Command("GetStartStatus");
        // With no user to keep, the old build's data makes the page offer a new start.
        Assert.Equal("JS showNewApp();", phone.Output.Last());
    }

    /// <summary>Makes the data folder look as a build below 558 left it.</summary>
    static void OldBuild(string folder)
    {
        var file = Path.Combine(folder, "preferences.json");
        var prefs = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        // Values in the file are stored as serialized JSON text, so the string is serialized
        // first: the file ends up holding "\"557\"".
        prefs["buildVersion"] = JsonSerializer.Serialize("557");
        File.WriteAllText(file, prefs.ToJsonString());
    }
}
