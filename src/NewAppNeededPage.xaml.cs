/*
 * Tells the user a newer app is required and offers store links. Back presses are ignored, so the
 * page closes only through the CloseModal hook. The store hooks open the App Store page for the
 * device's region or the Play Store listing, and show an alert if the launcher cannot open them.
 */
using System.Globalization;
using AttendMobile.Downloader;
using AttendMobile.Models;

namespace AttendMobile;

public partial class NewAppNeededPage : AttendContentPage
{
    public NewAppNeededPage() : base(false)
    {
    }

    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "CloseModal":
                await this.Navigation.PopModalAsync();
                break;
            case "AppStore":
            {
                // The lowercased region name becomes the country path segment; for example, region
                // US gives us.
                var country = RegionInfo.CurrentRegion.Name.ToLower();
                var uri = "https://apps.apple.com/" + country + "/app/melrolio/id1511416887";
                var result = await Launcher.TryOpenAsync(uri);

                if (!result) DisplayAlert("Error", "Could not open the AppStore", "OK");
                break;
            }
            case "PlayStore":
                var url = "https://play.google.com/store/apps/details?id=com.melrolio.attendpc";
                var opened = await Launcher.TryOpenAsync(url);
                if (!opened) DisplayAlert("Error", "Could not open the PlayStore", "OK");
                break;
        }
    }

    public override Task WebViewReady()
    {
        loadHtml("newAppNeeded", "pf=android");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }
}
