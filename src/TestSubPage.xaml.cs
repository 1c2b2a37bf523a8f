/*
 * A pushed test page that shares the aa_template view. test1 counts clicks and echoes the count
 * through addMessage, closemodal pops the page, and disappearing logs a message.
 */
using AttendMobile.Models;

namespace AttendMobile;

public partial class TestSubPage : AttendContentPage
{
    /// <summary>
    /// Kept per instance, so it starts at zero each time the page is created, and the first click
    /// shows 1.
    /// </summary>
    private int testCount;
    public TestSubPage() : base(false)
    {
        pgName = "Sub Page Test";
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "closemodal":
                Navigation.PopAsync();
                break;
            case "test1":
                testCount++;
                ExecJS($"addMessage('Test Clicked: {testCount}');");
                break;
        }
    }

    public override Task WebViewReady()
    {
        loadHtml("aa_template", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnDisappearing()
    {
        ExecJS($"addMessage('OnDisappearing');");
        base.OnDisappearing();
    }
}
