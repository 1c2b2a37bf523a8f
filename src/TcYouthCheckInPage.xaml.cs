/*
 * Shows and saves the selected child's youth check-in for one date in a web view. GetCheckIn sends
 * the stored entry for that date together with the date as yyyy-MM-dd. SaveYouthCheckIn stamps the
 * script's entry with the selected child and the page's date, stores it, flags new data for sync
 * and closes the page.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcYouthCheckInPage : AttendContentPage
{
    DateTime _date;

    public TcYouthCheckInPage(DateTime date) : base(false)
    {
        _date = date;
    }
    #region MOBILE_HOOKS

    public override Task WebViewReady()
    {
        loadHtml("tcYouthCheckIn");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetYouthCheckInForDate":
                await GetCheckIn();
                break;
            case "SaveYouthCheckIn":
                var yci = DeserializeMhData<TcYouthCheckIn>(data);
                if (yci == null) return;
                await SaveYouthCheckIn(yci);
                break;
            case "CloseView":
                await Navigation.PopAsync();
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE

    private async Task GetCheckIn()
    {
        var yci = await App.Repo.TcYouthCheckInInGet(AppState.SelectedChildId, _date);
        string yciJson = SafeJson(JsonSerializer.Serialize(yci));
        // Only the date part is formatted, so any time of day in _date does not reach the script.
        string js = $"dataLoadedJson('{yciJson}', '{_date.Date.ToString("yyyy-MM-dd")}');";

        ExecJS(js);
    }

    private async Task SaveYouthCheckIn(TcYouthCheckIn yci)
    {
        // The child and date come from the page rather than the payload, so the entry is stored
        // for the date that was opened.
        yci.childId = AppState.SelectedChildId;
        yci.date = _date;

        await App.Repo.TcYouthCheckInInSave(yci);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
    #endregion
}
