/*
 * Lists the selected child's reinforcers and their usages in the "reinforcers" web UI, and opens
 * the pages that add or edit them. The first data load happens when the page sends
 * "GetChildReinforcers", which calls dataLoadedJson. Every hook that pushes a sub-page sets
 * updateReinforcers first. When this page appears again, OnAppearing then calls updateDataJson to
 * refresh the list in place and clears the flag. "InfoModal" does not set the flag, so closing it
 * causes no reload.
 */
using AttendMobile.Models;
using System.Text.Json;


namespace AttendMobile;

public class ReinforcersPage : AttendContentPage
{
    bool updateReinforcers;
    public ReinforcersPage() : base()
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcers");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // On first appearance the flag is false, so nothing is sent here and the initial data
        // waits for the page's own "GetChildReinforcers" call.
        if (updateReinforcers)
        {
            await UpdateChildReinforcers();
        }
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetChildReinforcers":
                await GetChildReinforcers();
                break;
            case "Builder":
                updateReinforcers = true;
                await Navigation.PushAsync(new ReinforcerAddPage());
                break;
            case "AddUsage":
                updateReinforcers = true;
                // The id arrives as the string form of the hook data. Guid.Parse throws
                // FormatException if the string is not a valid GUID, and the same applies to the
                // other edit cases.
                var reinforcerId = Guid.Parse(data.ToString()!);
                await Navigation.PushAsync(new ReinforcerUsagePage(reinforcerId, null, false));
                break;
            case "EditUsage":
                updateReinforcers = true;
                var usageId = Guid.Parse(data.ToString()!);
                await Navigation.PushAsync(new ReinforcerUsagePage(null, usageId, true));
                break;
            case "ReinforcerEdit":
                updateReinforcers = true;
                var reinforcerEditId = Guid.Parse(data.ToString()!);
                await Navigation.PushAsync(new ReinforcerEditPage(reinforcerEditId));
                break;
            case "TokenReinforcerEdit":
                updateReinforcers = true;
                var tokenReinforcerEditId = Guid.Parse(data.ToString()!);
                await Navigation.PushAsync(new ReinforcerTokenEditPage(tokenReinforcerEditId));
                break;
            case "Settings":
                updateReinforcers = true;
                await Navigation.PushAsync(new ReinforcerSettingsPage());
                break;
            case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()!));
                break;
        }
    }

    async Task GetChildReinforcers()
    {
        var childId = AppState.SelectedChildId;
        var reinforcers = await App.Repo.ChildReinforcersGetWithUsages(childId);
        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reinforcers));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);

    }

    async Task UpdateChildReinforcers()
    {
        var childId = AppState.SelectedChildId;
        var reinforcers = await App.Repo.ChildReinforcersGetWithUsages(childId);
        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reinforcers));
        // This differs from GetChildReinforcers only in the JavaScript function it calls:
        // updateDataJson refreshes data that is already shown instead of doing a first load.
        string js = "updateDataJson('" + dataJson + "');";
        ExecJS(js);
        updateReinforcers = false;
    }
}
