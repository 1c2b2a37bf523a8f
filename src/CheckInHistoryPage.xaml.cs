/*
 * Pages through the selected child's check-in days in a web view and opens the check-in page for a
 * single day. The NextPage and PrevPage hooks and GetCheckInDays share _pageNumber. GetCheckInDays
 * returns that number with the data so the script knows which page it received. After a day has
 * been viewed, each later appearance reloads the current page.
 */
using AttendMobile.Models;
using System;
using System.Threading.Tasks;
using System.Text.Json;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class CheckInHistoryPage : AttendContentPage
{
    int _pageNumber = 0;
    bool updatePageData = false;

    public CheckInHistoryPage() : base(false)
    {
    }
    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("checkInHistory");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        if (updatePageData)
        {
            await GetCheckInDays();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetCheckIns":
                await GetCheckInDays();
                break;
            case "NextPage":
                _pageNumber++;
                await GetCheckInDays();
                break;
            case "PrevPage":
                // Pages start at 0, and a PrevPage on the first page returns without reloading, so
                // the index never goes below 0. NextPage has no upper bound here.
                if (_pageNumber <= 0) return;
                _pageNumber--;
                await GetCheckInDays();
                break;
            case "CheckInView":
                updatePageData = true;
                // The script sends the day as text, and DateTime.Parse reads it using the current
                // culture before CheckInPage is built.
                var dateString = data.ToString();
                await Navigation.PushAsync(new CheckInPage(DateTime.Parse(dateString)));
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task GetCheckInDays()
    {
        var c = AppState.SelectedChildId;
        var cis = await App.Repo.CheckInDays(c, _pageNumber);
        var cisJson = SafeJson(JsonSerializer.Serialize(cis));
        var js = $"dataLoadedJson({_pageNumber}, '{cisJson}');";

        ExecJS(js);
    }
    #endregion
}
