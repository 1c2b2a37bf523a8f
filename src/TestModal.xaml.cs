/*
 * A test modal that loads the aa_template view, closes on the closemodal hook and, when
 * disappearing, calls addMessage in the page before the base handling runs.
 */
using Microsoft.Maui.Controls.Internals;

namespace AttendMobile;

public partial class TestModal : AttendContentPage
{
    public TestModal() : base(false)
    {
        pgName = "Modal Test";
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "closemodal":
                await Navigation.PopModalAsync();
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
