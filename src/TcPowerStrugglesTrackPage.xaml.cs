/*
 * Pages through the selected child's power struggle records in a web view and opens
 * TcPowerStrugglePage to view or add one. The paging hooks and LoadData share _pageNumber, and
 * LoadData passes it to the script with the data. After either kind of navigation, each later
 * appearance reloads the current page.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcPowerStrugglesTrackPage : AttendContentPage
{
	int _pageNumber = 0;
    bool updatePageData = false;

    public TcPowerStrugglesTrackPage() : base(false)
    {
    }

    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("tcPowerStruggles");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        if (updatePageData)
        {
            await LoadData();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "LoadData":
                await LoadData();
                break;
            case "NextPage":
                _pageNumber++;
                await LoadData();
                break;
            case "PrevPage":
                // The index starts at 0, and a PrevPage on the first page returns without
                // reloading, so it never goes below 0.
                if (_pageNumber <= 0) return;
                _pageNumber--;
                await LoadData();
                break;
            case "TcPowerStruggleNew":
                updatePageData = true;
                // The new record's id is chosen here, so TcPowerStrugglePage finds nothing stored
                // and builds an empty record under it.
                await Navigation.PushAsync(new TcPowerStrugglePage(Guid.NewGuid()));
                break;
            case "TcPowerStruggleView":
                Guid powerStruggleId = Guid.Parse(data.ToString());
                updatePageData = true;
                await Navigation.PushAsync(new TcPowerStrugglePage(powerStruggleId));
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task LoadData()
    {
        var childId = AppState.SelectedChildId;
        var powerStruggles = await App.Repo.TcPowerStrugglesGet(childId, _pageNumber);
        string powerStrugglesJson = SafeJson(JsonSerializer.Serialize(powerStruggles));
        string js = $"dataLoadedJson({_pageNumber}, '{powerStrugglesJson}');";

        ExecJS(js);
    }
    #endregion
}
