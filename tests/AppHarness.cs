using System.Reflection;
using System.Text.Json.Nodes;
using AttendMobile;
using AttendMobile.StubServer;
using Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AttendMobile.Tests;

/// <summary>The backend stand-in, started in-process once for all tests.</summary>
public sealed class Backend : IAsyncLifetime
{
    static readonly List<(FieldInfo, object)> InitialAppState = typeof(AppState)
        .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .Select(f => (f, f.GetValue(null) is Array a ? a.Clone() : f.GetValue(null))).ToList();

    public WebApplication Server;
    public string Url;

    public async Task InitializeAsync()
    {
        Server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await Server.StartAsync();
        Url = Server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
    }

    public Task DisposeAsync() => Server.StopAsync();

    /// <summary>
    /// Starts the app on the phone with its own data folder, as a new process would: the app's
    /// static state is set back to its start values first. A push starts it from that tapped
    /// notification.
    /// </summary>
    public Phone StartPhone(string dataFolder = null, string build = "560", string push = null)
    {
        Environment.SetEnvironmentVariable("SERVER_URL", Url);
        Phone.End();
        foreach (var (field, value) in InitialAppState)
            field.SetValue(null, value is Array array ? array.Clone() : value);
        // So is the messaging plug-in's: no handlers of an earlier app, no token of an earlier phone.
        var messaging = Plugin.Firebase.CloudMessaging.CrossFirebaseCloudMessaging.Current;
        foreach (var f in messaging.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => !f.IsInitOnly))
            f.SetValue(messaging, null);
        dataFolder ??= Path.Combine(Path.GetTempPath(), "attend-tests", Guid.NewGuid().ToString("N"));
        return Phone.Start(dataFolder, null, build, push);
    }

    /// <summary>
    /// Starts the app and registers a new parent with a code, as a user does on StartPage; the
    /// phone is left on the tabs after the first sync.
    /// </summary>
    public Phone SignedInPhone(string email = null, string code = "FAMILY-2024", string childFirstName = "Sam", string dataFolder = null)
    {
        var phone = StartPhone(dataFolder);
        email ??= $"parent{Guid.NewGuid():N}@example.org";
        phone.Command("GetStartStatus");
        phone.Command("RegisterWithCode " + System.Text.Json.JsonSerializer.Serialize(new
        {
            registerId = 0, code, email, password = Password, parentFirstName = "Ann", parentLastName = "Lee",
            timeZoneOffset = -300, language = "en", parentTypeId = 1, childFirstName, childLastName = "Lee",
            childDOB = "2018-04-02", childGender = "M", concerns = "tantrums",
        }));
        phone.Command("RequestNotifcation");
        phone.Command("AcceptEula");
        if (!phone.Top.GetType().Name.EndsWith("Page") || phone.Top is StartPage or DownloadPage)
            throw new InvalidOperationException("Not signed in:\n" + string.Join("\n", phone.Output));
        return phone;
    }

    public const string Password = "Secret123";

    /// <summary>Lets the app's next sync start at once, as when its 5-second pause is over.</summary>
    public static void SyncPauseOver() => typeof(WebService).GetField("_localLastSync", BindingFlags.NonPublic | BindingFlags.Instance)
        .SetValue(App.WebService, DateTime.MinValue);
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Backend> { }

/// <summary>Reads what the app sent to its page.</summary>
static class Sent
{
    public const string Confirm = "{\"title\":\"Delete\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\"}";

    /// <summary>The first quoted argument of the last call of the page's function fn, as JSON.</summary>
    public static JsonNode Json(this Phone phone, string fn)
    {
        var line = phone.Output.Last(l => l.StartsWith($"JS {fn}("));
        int start = line.IndexOf('\'') + 1, end = start;
        while (line[end] != '\'' || line[end - 1] == '\\') end++;
        return JsonNode.Parse(line[start..end].Replace("\\'", "'").Replace("\\\\", "\\"));
    }
}
