/*
 * Lists the activities of one schedule, chosen by the constructor's id, in the
 * "scheduleActivities" web UI. GetScheduleItems sends the schedule's name, its activities and the
 * primary-parent flag to dataLoadedJson. This runs when the page asks with "GetActivities" and
 * again each time the page reappears. Adding or editing pushes ScheduleActivitieEditPage for the
 * same schedule. Sort-order changes are saved in place without leaving the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ScheduleActivitiesPage : AttendContentPage
{
    Guid _scheduleId { get; set; }
    public ScheduleActivitiesPage(Guid scheduleId) : base()
    {
        _scheduleId = scheduleId;
    }
    public override Task WebViewReady()
    {
        loadHtml("scheduleActivities");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The refresh runs only once WebViewReady has recorded the current UI version. Before that
        // there is no loaded page to receive dataLoadedJson.
        if (mobileUiLoaded == AppState.MobileUiVersion)
        {
            AbConsole.Log("SCHEDULE", "Updating Activites");
            await GetScheduleItems();
        }
        else
            AbConsole.Log("SCHEDULE", "NOT Updating Activites");
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetActivities":
                await GetScheduleItems();
                break;
            case "AddActivity":
                // Guid.Empty is only a placeholder here; the edit page creates the activity's real
                // id when it builds the new item.
                await Navigation.PushAsync(new ScheduleActivitieEditPage(true, _scheduleId, Guid.Empty));
                break;
            case "SaveActivitiesSortOrder":
                var activitieSortOrder = this.DeserializeMhData<List<ActivityEdit>>(data);
                if (activitieSortOrder == null)
                    break;
                await SaveScheduleItemsSortOrder(activitieSortOrder);
                break;
            case "EditActivity":
                var scheduleItemId = Guid.Parse(data.ToString()!);
                await Navigation.PushAsync(new ScheduleActivitieEditPage(false, _scheduleId, scheduleItemId));
                break;
        }
    }

    private async Task GetScheduleItems()
    {
        var activitieData = new ActivitiesEditData()
        {
            routineName = await App.Repo.ScheduleName(_scheduleId),
            routineId = _scheduleId,
            activities = await App.Repo.ActivitiesEditGet(_scheduleId),
            isPrimary = AppState.IsPrimaryParent
        };

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(activitieData));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Each activity's order is saved with its own repository call. Unlike the other saves, the
    /// page is not popped afterwards.
    /// </summary>
    async Task SaveScheduleItemsSortOrder(List<ActivityEdit> scheduleItems)
    {
        foreach (var si in scheduleItems)
        {
            await App.Repo.ActivitySortOrderSave(si);
        }

        App.Repo.NewDataForSync = true;
    }

}
