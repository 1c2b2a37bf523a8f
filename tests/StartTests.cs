/*
 * Covers app start-up on the simulated phone. The tests check a first start that downloads the UI
 * and offers the start page, a sign-in with a registration code that lands on the tabs, and a
 * later start on the same data folder that reopens the last tab.
 */
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class StartTests
{
    readonly Backend _backend;
    public StartTests(Backend backend) { _backend = backend; }

    [Fact]
    public void FirstStartDownloadsTheUiAndShowsTheStartPage()
    {
        var phone = _backend.StartPhone();

        Assert.Contains("PAGE DownloadPage", phone.Output);
        Assert.Equal("StartPage", phone.Top.GetType().Name);
        Assert.EndsWith("/ui/start.html", phone.Output.Last(l => l.StartsWith("LOAD ")));
        // The downloaded UI is recorded as version 1.
        Assert.Equal(1, AppState.MobileUiVersion);

        phone.Command("GetStartStatus");
        // With no user yet, the start page is told to show the new-app view.
        Assert.Equal("JS showNewApp();", phone.Output.Last());
    }

    [Fact]
    public void RegisteringWithACodeEndsOnTheTabsAfterTheFirstSync()
    {
        var phone = _backend.SignedInPhone(childFirstName: "Robin");

        Assert.Equal("AttendPage", phone.Top.GetType().Name);
        Assert.Equal("Robin", AppState.SelectedChildName);
        Assert.True(AppState.DeviceRegistered);
        Assert.Contains(phone.Output, l => l.StartsWith("JS setAttendData(") && l.Contains("\"firstName\":\"Robin\""));
    }

    [Fact]
    public void ALaterStartWithASignedInUserOpensTheLastTab()
    {
        // A private data folder lets the second start read exactly this phone's data.
        var folder = Path.Combine(Path.GetTempPath(), "attend-tests", Guid.NewGuid().ToString("N"));
        var phone = _backend.SignedInPhone(dataFolder: folder);
        phone.Command(":tab 3");

        var later = _backend.StartPhone(folder);

        Assert.Equal("TrackPage", later.Top.GetType().Name);
        // The later start skips the start page and goes straight to the tab selected before.
        Assert.DoesNotContain("PAGE StartPage", later.Output);
        Assert.True(AppState.IsAppInitalized);
    }
}
