/*
 * Adds or edits one activity of a schedule through the "scheduleActivityEdit" web UI. _isNew
 * decides whether "GetActivity" builds a fresh ActivityEdit or loads the stored one by
 * _scheduleItemId. Either result is wrapped in ActivityEditData with the schedule's name and sent
 * to dataLoadedJson. "SaveActivity" stores the activity the page returns. "DeleteActivityConfirm"
 * asks the user, then saves the stored activity again with its delete flag set. Both paths set
 * NewDataForSync and pop the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ScheduleActivitieEditPage : AttendContentPage
{
    Guid _scheduleId { get; set; }
    Guid _scheduleItemId { get; set; }
    bool _isNew { get; set; }

    public ScheduleActivitieEditPage(bool isNew, Guid scheduleId, Guid scheduleItemId) : base()
    {
        _isNew = isNew;
        _scheduleId = scheduleId;
        _scheduleItemId = scheduleItemId;
    }
    public override Task WebViewReady()
    {
        loadHtml("scheduleActivityEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetActivity":
                if (_isNew)
                {
                    await NewScheduleItemGet();
                    // Returning here has the same effect as break, because nothing follows the
                    // switch.
                    return;
                }
                await EditScheduleItemGet();
                break;
            case "SaveActivity":
                var sie = this.DeserializeMhData<ActivityEdit>(data);
                if (sie == null)
                    break;
                await SaveScheduleItem(sie);
                break;
            case "DeleteActivityConfirm":
                var confrimAlert = this.DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert == null)
                    break;
                await DeleteActivityConfrim(confrimAlert);
                break;
        }
    }

    async Task NewScheduleItemGet()
    {
        // A new page is opened with Guid.Empty, and this replaces it with a real id. Any later
        // delete on this page looks up the new id.
        _scheduleItemId = Guid.NewGuid();
        // A new activity starts active on both weekdays and weekends, with zero uses. Its
        // displayOrder is the next free position the repository gives for this schedule.
        var activitie = new ActivityEdit
        {
            routineId = _scheduleId,
            activityId = _scheduleItemId,
            delete = false,
            isWeekday = true,
            isWeekend = true,
            displayOrder = await App.Repo.NextActivityDisplayOrder(_scheduleId),
            deactivatedDate = DateTime.Parse("2200-01-01").Date,
            makeActive = true,
            name = "",
            usedCount = 0,
        };
        var result = new ActivityEditData()
        {
            isNew = true,
            routineName = await App.Repo.ScheduleName(_scheduleId),
            routineId = _scheduleId,
            activity = activitie
        };

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(result));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);

    }

    async Task EditScheduleItemGet()
    {
        var activitie = await App.Repo.ActivitiyEditGet(_scheduleItemId);
        var result = new ActivityEditData()
        {
            isNew = false,
            routineName = await App.Repo.ScheduleName(_scheduleId),
            routineId = _scheduleId,
            activity = activitie
        };

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(result));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);
    }

    async Task SaveScheduleItem(ActivityEdit scheduleItem)
    {
        await App.Repo.ActivitySave(scheduleItem);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    async Task DeleteActivityConfrim(ConfrimAlert confrimAlert)
    {
        var confirm = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (confirm)
        {
            // Deleting works by saving the stored activity with delete = true, so it goes through
            // ActivitySave. That means the sync flag is set and the page is popped the same way as
            // for a normal save.
            var activity = await App.Repo.ActivitiyEditGet(_scheduleItemId);
            activity.delete = true;
            await SaveScheduleItem(activity);
        }
    }
}
