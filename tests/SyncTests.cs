/*
 * Tests the two-way sync between the simulated phone and the stub server. OtherDevice signs in to
 * the same account over HTTP and exchanges data through Sync5 as a second device. Local triggers
 * the phone's next sync and opens the phone's SQLite file to read rows and per-table syncStatus
 * counts. The tests cover the first sync's content, a server request to resend everything, and
 * changes plus a language switch made on another device. They also cover a device reset, and ends
 * of access that send the phone back to the start page or the licence page.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using AttendMobile.StubServer;
using Device;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using SQLite;
using Xunit;

namespace AttendMobile.Tests;

/// <summary>Another device of the same user, talking to the server as the app does.</summary>
sealed class OtherDevice
{
    /// <summary>
    /// The base address ends with a slash, so relative action names are appended to the API path.
    /// </summary>
    readonly HttpClient _http;
    /// <summary>
    /// A new id for each instance makes the server see a distinct device.
    /// </summary>
    public readonly Guid Id = Guid.NewGuid();
    public readonly int UserId;

    public OtherDevice(Backend backend, string email, string password = Backend.Password)
    {
        _http = new HttpClient { BaseAddress = new Uri(backend.Url + "/api/ApiMobile/") };
        // Signs in before any other call, and the token in the answer is then attached as a bearer
        // header to every later request.
        var auth = Post("AuthenticateUser5", new { userName = email, password, appDeviceId = Id, platform = "Android", appBuild = 560 });
        UserId = (int)auth["userId"];
        _http.DefaultRequestHeaders.Authorization = new("Bearer", (string)auth["token"]);
    }

    public JsonNode Post(string action, object body)
    {
        // Blocks on the async calls; a non-success status throws and fails the test, and the body
        // is parsed as JSON.
        var response = _http.PostAsJsonAsync(action, body).Result;
        response.EnsureSuccessStatusCode();
        return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
    }

    /// <summary>Sends the lists as this device's Sync5 and answers the server's data.</summary>
    public JsonNode Sync(JsonObject lists)
    {
        // Writes the user and device fields Sync5 needs into the caller's object, changing it in
        // place, and returns only the serverData part of the answer.
        lists["parentId"] = UserId;
        lists["appDeviceId"] = Id;
        lists["appBuild"] = 560;
        lists["lastSyncedDateTime"] = "2001-01-01T00:00:00";
        return Post("Sync5", lists)["serverData"];
    }
}

/// <summary>The phone's side: its sync and its local store.</summary>
static class Local
{
    /// <summary>
    /// The app goes to the background and comes back, which syncs 4 s later; the app's 5-second
    /// throttle is set back first, so that a test need not wait it out.
    /// </summary>
    public static void SyncAgain(Phone phone)
    {
        Backend.SyncPauseOver();
        phone.Command(":resume");
    }

    /// <summary>
    /// Opens the phone's database in the app data folder; each caller disposes its own connection.
    /// </summary>
    static SQLiteConnection Open() => new(Path.Combine(FileSystem.AppDataDirectory, "ab.db3"));

    public static T Scalar<T>(string sql) { using var db = Open(); return db.ExecuteScalar<T>(sql); }

    /// <summary>Row counts of the local store by "table:syncStatus".</summary>
    public static Dictionary<string, int> SyncStatusCounts()
    {
        using var db = Open();
        var counts = new Dictionary<string, int>();
        // Only tables that have a syncStatus column are counted.
        foreach (var table in db.QueryScalars<string>("select name from sqlite_master where type='table'"))
            if (db.GetTableInfo(table).Any(c => c.Name == "syncStatus"))
                foreach (var status in db.QueryScalars<int>($"select syncStatus from {table}"))
                    counts[$"{table}:{status}"] = counts.GetValueOrDefault($"{table}:{status}") + 1;
        return counts;
    }
}

[Collection("app")]
public class SyncTests
{
    readonly Backend _backend;
    readonly Store _store;
    /// <summary>
    /// The Store is taken from the stub server's service container, so tests can change device
    /// state and edit the seed data.
    /// </summary>
    public SyncTests(Backend backend) { _backend = backend; _store = backend.Server.Services.GetRequiredService<Store>(); }

    [Fact]
    public void FirstSyncBringsTheAccountCoreDataAndLessonContent()
    {
        _backend.SignedInPhone(code: "CLINIC-2024");

        Assert.Equal("Ann", App.Repo.ParentGet().Result.firstName);
        Assert.Equal("Sam", Assert.Single(App.Repo.ChildrenGet().Result).firstName);
        // The expected counts come from the server seed for this code: seven features, two
        // courses, three lessons and two follow-ups.
        Assert.Equal(7, App.Repo.ParentFeaturesGet().Result.Count);
        Assert.Equal("Dana", Assert.Single(App.Repo.ParentCliniciansGet().Result).firstName);
        Assert.Equal((2, 3, 2), (Local.Scalar<int>("select count(*) from Course"), Local.Scalar<int>("select count(*) from Lesson"), Local.Scalar<int>("select count(*) from FollowUp")));
        var courses = Path.Combine(FileSystem.AppDataDirectory, "courses");
        // Lesson files arrive in the background, so the test waits up to 10 s for the flag before
        // it lists the folders.
        Assert.True(SpinWait.SpinUntil(() => AppState.AllContentDownloaded, 10000));
        // The names are sorted, so the comparison does not depend on the order the file system
        // returns.
        Assert.Equal(new[] { "lesson1", "lesson2", "lesson3", "shared" }, Directory.GetDirectories(courses).Select(Path.GetFileName).Order());
        Assert.True(File.Exists(Path.Combine(courses, "shared", "lesson.css")));
    }

    [Fact]
    public void EveryTableGoesUpOnceWhenTheServerAsksForAllData()
    {
        var phone = _backend.SignedInPhone(code: "CLINIC-2024");
        // After a second sync, every row must be at status 0.
        Local.SyncAgain(phone);
        Assert.DoesNotContain(Local.SyncStatusCounts().Keys, k => !k.EndsWith(":0"));

        // The server now asks this device for a resend: the next sync should mark rows with status
        // 1, and the sync after it should send them.
        _store.SetDevice(AppState.AppDeviceId, resend: true);
        Local.SyncAgain(phone);
        var marked = Local.SyncStatusCounts();
        Local.SyncAgain(phone);
        var sent = Local.SyncStatusCounts();

        // Each listed table must have had rows at status 1 between the two syncs.
        Assert.All(new[] { "Parent", "Child", "ParentFeature", "ParentLesson", "ParentFollowUp", "ParentClinician" },
            t => Assert.True(marked.ContainsKey(t + ":1"), t + " was not marked for resend"));
        Assert.DoesNotContain(sent.Keys, k => !k.EndsWith(":0"));
    }

    [Fact]
    public void ChangesFromAnotherDeviceAndALanguageChangeComeDownAndSyncGoesOn()
    {
        // DefaultThreadCurrentCulture is shared across the process, so it is restored in finally.
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        // Syncing runs under ko-KR and the later restart under en-US, so the stored sync time is
        // written under one culture and read under another.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ko-KR");
        try
        {
            var email = $"s{Guid.NewGuid():N}@example.org";
            var phone = _backend.SignedInPhone(email: email);
            var other = new OtherDevice(_backend, email);
            var child = other.Sync(new JsonObject())["children"]![0]!.AsObject();

            child["firstName"] = "Max";
            // A deep clone is sent because a JsonNode can have only one parent; child stays free
            // for the next edits.
            other.Sync(new JsonObject { ["children"] = new JsonArray(child.DeepClone()) });
            Local.SyncAgain(phone);
            Assert.Contains("\"firstName\":\"Max\"", phone.Output.Last(l => l.StartsWith("JS setAttendData(")));

            // A language set on the server must reach the phone at its next sync and switch the
            // app language, the course titles and the tab titles.
            other.Post("SetUserLanguage", new { userId = other.UserId, language = "es" });
            Local.SyncAgain(phone);
            Assert.Equal("es", AppState.Lang);
            Assert.Equal("Primeros pasos", Local.Scalar<string>("select title from Course where id = 1"));

            child["firstName"] = "Maxi";
            other.Sync(new JsonObject { ["children"] = new JsonArray(child.DeepClone()) });
            Local.SyncAgain(phone);
            Assert.Contains("\"firstName\":\"Maxi\"", phone.Output.Last(l => l.StartsWith("JS setAttendData(")));
            Assert.Equal(("m_es", 1), (AppState.DownloadedUi, AppState.MobileUiVersion));
            Assert.Equal("Aprender", Shell.Current.Items[0].Items[0].Title);

            // The phone's region changes before the next run: the stored sync time still reads back,
            // and sync goes on.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            // Starting again on the parent of the data folder reopens the same data under the new
            // culture.
            phone = _backend.StartPhone(Path.GetDirectoryName(FileSystem.Current.AppDataDirectory));
            child["firstName"] = "Mia";
            other.Sync(new JsonObject { ["children"] = new JsonArray(child.DeepClone()) });
            Local.SyncAgain(phone);
            Assert.Contains("\"firstName\":\"Mia\"", phone.Output.Last(l => l.StartsWith("JS setAttendData(")));
        }
        finally { CultureInfo.DefaultThreadCurrentCulture = culture; }
    }

    [Fact]
    public void AResetDeviceWipesItsStoreAndTakesAllAgain()
    {
        var phone = _backend.SignedInPhone(childFirstName: "Sam");
        // This change exists only in the local store, and the reset must discard it.
        Local.Scalar<int>("update Child set firstName = 'Only here'");

        // After the reset, the next sync must bring back the server's child name and both courses.
        _store.SetDevice(AppState.AppDeviceId, reset: true);
        Local.SyncAgain(phone);

        Assert.Equal("Sam", Assert.Single(App.Repo.ChildrenGet().Result).firstName);
        Assert.Equal(2, Local.Scalar<int>("select count(*) from Course"));
        Assert.Equal("AttendPage", phone.Top.GetType().Name);
    }

    [Fact]
    public void ADeactivatedDeviceOrCaregiverOrAPastLicenceLeavesTheTabs()
    {
        var email = $"d{Guid.NewGuid():N}@example.org";
        var phone = _backend.SignedInPhone(email: email);
        // Deactivating the device on the server signs the phone out at the next sync, leaving the
        // start page and an empty token.
        _store.SetDevice(AppState.AppDeviceId, active: false);
        Local.SyncAgain(phone);
        Assert.Equal(("StartPage", ""), (phone.Top.GetType().Name, AppState.AuthToken));
        phone.Command(AccountTests.Login(email));
        Assert.Equal("AttendPage", phone.Top.GetType().Name);

        var other = new OtherDevice(_backend, email);
        var caregiver = $"c{Guid.NewGuid():N}@example.org";
        other.Post("CaregiverInviteSend", new { caregiverInvite = new { email = caregiver, firstName = "Cy", language = "en", participantTypeId = 4, password = Backend.Password } });
        phone = _backend.StartPhone();
        // The caregiver goes through the same start steps as any new user.
        foreach (var line in new[] { "GetStartStatus", AccountTests.Login(caregiver), "RequestNotifcation", "AcceptEula" }) phone.Command(line);
        Assert.Equal("AttendPage", phone.Top.GetType().Name);
        // The caregiver's id is the phone's current user id, and deactivating it returns the phone
        // to the start page.
        other.Post("SaveCaregiver", new { caregiver = new { caregiverId = AppState.UserId, isActive = false } });
        Local.SyncAgain(phone);
        Assert.Equal("StartPage", phone.Top.GetType().Name);

        // Copies the first seeded code under a new unique code, so this test's licence can end
        // without affecting other tests.
        var code = _store.Seed["codes"]![0]!.DeepClone().AsObject();
        code["code"] = $"TRIAL-{Guid.NewGuid():N}";
        // The seed is changed only while the store's Gate lock is held.
        lock (_store.Gate) _store.Seed["codes"]!.AsArray().Add(code);
        phone = _backend.SignedInPhone(code: (string)code["code"]);
        // Once the licence end is in the past, the next sync must show the licence-expired page
        // and clear the token.
        lock (_store.Gate) code["licenseEnd"] = "2020-01-01";
        Local.SyncAgain(phone);
        Assert.Equal(("LicenseExpiredPage", ""), (phone.Top.GetType().Name, AppState.AuthToken));
    }
}
