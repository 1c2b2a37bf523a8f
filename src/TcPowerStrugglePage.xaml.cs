/*
 * Edits one power struggle record in a web view. The record is created in memory when the caller's
 * id is not stored yet. LoadData sends the record to the script, and SaveTcPowerStruggle stores
 * what the script returns, flags new data for sync and closes the page.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcPowerStrugglePage : AttendContentPage
{
    private Guid _psId { get; set; }

    public TcPowerStrugglePage(Guid PsId) : base(false)
    {
        _psId = PsId;
    }
    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("tcPowerStruggle");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "LoadData":
                await LoadData();
                break;
            case "SaveTcPowerStruggle":
                var ps = DeserializeMhData<TcPowerStruggle>(data);
                // A payload that does not deserialize saves nothing and leaves the page open.
                if (ps == null) return;
                await SaveTcPowerStruggle(ps);
                break;
            case "CloseView":
                await Navigation.PopAsync();
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task LoadData()
    {
        var powerStruggle = await App.Repo.TcPowerStruggleGet(_psId);
        // Nothing is stored under _psId, so the new record keeps that id and the selected child
        // and is marked isNew for the script.
        if (powerStruggle == null)
        {
            powerStruggle = new TcPowerStruggle()
            {
                id = _psId,
                childId = AppState.SelectedChildId,
                isNew = true
            };
        }
        string json = SafeJson(JsonSerializer.Serialize(powerStruggle));
        string js = $"dataLoadedJson('{json}');";

        ExecJS(js);
    }

    private async Task SaveTcPowerStruggle(TcPowerStruggle ps)
    {
        await App.Repo.TcPowerStruggleSave(ps);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
    #endregion
}
