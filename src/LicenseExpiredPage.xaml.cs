/*
 * Blocks the user: back presses are swallowed, no hook method is handled, and the licenseExpired
 * view loads once the web view is ready.
 */
using AttendMobile.Models;

namespace AttendMobile;

public partial class LicenseExpiredPage : AttendContentPage
{
    public LicenseExpiredPage() : base(false)
    {
    }

    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    public override async Task MobileHook(string method, object data)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("licenseExpired", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }
}
