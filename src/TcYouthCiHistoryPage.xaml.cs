/*
 * Pages through the selected child's youth check-ins in a web view and opens TcYouthCheckInPage
 * for a chosen day. GetCheckInDays sends the current _pageNumber along with that page's data. Once
 * a day has been opened, each later appearance reloads the current page.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcYouthCiHistoryPage : AttendContentPage
{
    int _pageNumber = 0;
    bool updatePageData = false;

    public TcYouthCiHistoryPage() : base(false)
	{
	}

    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("tcYouthCiHistory");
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
                // A PrevPage on page 0 returns without reloading, keeping the index at 0 or above.
                if (_pageNumber <= 0) return;
                _pageNumber--;
                await GetCheckInDays();
                break;
            case "CheckInView":
                updatePageData = true;
                // The day arrives as text and is read by DateTime.Parse, which throws on text it
                // cannot parse before the check-in page is pushed.
                var dateString = data.ToString();
                await Navigation.PushAsync(new TcYouthCheckInPage(DateTime.Parse(dateString)));
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task GetCheckInDays()
    {
        var childId = AppState.SelectedChildId;
        var cis = await App.Repo.TcYouthCheckInsGet(childId, _pageNumber);
        var cisJson = SafeJson(JsonSerializer.Serialize(cis));
        var js = $"dataLoadedJson({_pageNumber}, '{cisJson}');";

        ExecJS(js);
    }
    #endregion
}
