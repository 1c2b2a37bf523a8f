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

        Assert.True(phone.Output.Contains("PAGE DownloadPage"), string.Join("\n", phone.Output));
        Assert.Equal("StartPage", phone.Top.GetType().Name);
        Assert.EndsWith("/ui/start.html", phone.Output.Last(l => l.StartsWith("LOAD ")));
        Assert.Equal(1, AppState.MobileUiVersion);

        phone.Command("GetStartStatus");
        Assert.Equal("JS showNewApp();", phone.Output.Last());
    }
}
