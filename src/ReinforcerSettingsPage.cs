/*
 * Edits the selected child's reward settings through the "reinforcerSettings" web UI.
 * "RewardsSettingsGet" loads the settings and sends them to dataLoadedJson as JSON.
 * "RewardsSettingsSave" stores the settings the page sends back, marks the Attend tab for reload,
 * flags new data for sync and pops back. "closemodal" leaves without saving.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ReinforcerSettingsPage : AttendContentPage
{
    public ReinforcerSettingsPage() : base()
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcerSettings");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "RewardsSettingsGet":
                await RewardsSettingsGet();
                break;
            case "RewardsSettingsSave":
                var rewardsSettingsData = this.DeserializeMhData<RewardsSettingsData>(data);
                if (rewardsSettingsData == null)
                    break;
                await Save(rewardsSettingsData);
                break;
            case "closemodal":
                await Navigation.PopAsync();
                break;
        }
    }

    async Task RewardsSettingsGet()
    {

        var rewardsSettingsData = await App.Repo.RewardsSettingsGet(AppState.SelectedChildId);

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(rewardsSettingsData));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);

    }

    async Task Save(RewardsSettingsData rsd)

    {
        // This flag is set before saving, so the Attend tab rebuilds with the new reward settings
        // the next time it is shown.
        AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = true;
        // The child id comes from AppState, not from the page, so the settings are always saved
        // for the child currently selected.
        rsd.childId = AppState.SelectedChildId;
        await App.Repo.RewardsSettingsSave(rsd);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
