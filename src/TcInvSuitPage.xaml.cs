/*
 * Shows the selected child's red and green ball lists in a web view and opens TcInvSuitEditPage to
 * edit or add an item. GetChildInvSuit reads each list with its items and sends them to the script
 * in two separate calls. Every edit or add hook sets updateOnAppear, so the lists reload once when
 * this page appears again.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcInvSuitPage : AttendContentPage
{
    bool updateOnAppear = false;

    public TcInvSuitPage() : base(false)
    {
    }
    #region MOBILE_HOOKS

    public override Task WebViewReady()
    {
        loadHtml("tcInvSuit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (updateOnAppear)
        {
            // Cleared before reloading, so a later appearance without a new edit does not fetch
            // again.
            updateOnAppear = false;
            GetChildInvSuit();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetChildInvSuit":
                await GetChildInvSuit();
                break;
            case "EditRedBall":
                updateOnAppear = true;
                Guid redCliId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new TcInvSuitEditPage(redCliId, "redballs"));
                break;
            case "EditGreenBall":
                updateOnAppear = true;
                Guid greenCliId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new TcInvSuitEditPage(greenCliId, "greenballs"));
                break;
            case "AddRedBall":
                updateOnAppear = true;
                // A fresh id matches no stored item, so the edit page builds a new blank item for
                // the chosen list.
                await Navigation.PushAsync(new TcInvSuitEditPage(Guid.NewGuid(), "redballs"));
                break;
            case "AddGreenBall":
                updateOnAppear = true;
                await Navigation.PushAsync(new TcInvSuitEditPage(Guid.NewGuid(), "greenballs"));
                break;
        }

    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task GetChildInvSuit()
    {
        var childId = AppState.SelectedChildId;
        var clr = await App.Repo.ChildListGet("redballs", childId);
        // A list that does not exist yet stays null and is serialized as the JSON literal null.
        if (clr != null) {
            clr.listItems = await App.Repo.ChildListItemsGet(clr.id);
        }
        
        var clg = await App.Repo.ChildListGet("greenballs", childId);
        if (clg != null) {
            clg.listItems = await App.Repo.ChildListItemsGet(clg.id);
        }
        
        string rjson = SafeJson(JsonSerializer.Serialize(clr));
        string rjs = $"redBallsJson('{rjson}');";

        ExecJS(rjs);

        string gjson = SafeJson(JsonSerializer.Serialize(clg));
        string gjs = $"greenBallsJson('{gjson}');";

        ExecJS(gjs);
    }
    #endregion
}
