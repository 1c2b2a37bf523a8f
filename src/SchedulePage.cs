/*
 * Manages a child's routines, which this code calls schedules. SchedulePage lists the routine
 * edits for the selected child and opens ScheduleRoutinesPage to add or edit one; it also opens
 * the activities and visual schedule pages. ScheduleRoutinesPage builds a blank routine or loads a
 * stored one, then saves it, or marks it deleted after a confirm dialog; in either case it flags
 * new sync data and pops back. When SchedulePage appears again it reloads the list and tells the
 * page whether a new routine was really saved and which routine was opened last.
 */
using AttendMobile.Downloader;
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Licensing;
using Syncfusion.Maui.PdfViewer;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace AttendMobile;

public class SchedulePage : AttendContentPage
{
    /// <summary>
    /// True between starting an add and the next list reload; addingScheduleId holds the id given
    /// to the new routine.
    /// </summary>
    private bool isAddingSchedule = false;
    private Guid addingScheduleId;
    /// <summary>
    /// Sent to the page as selectedId; it is Guid.Empty when the last action was an add.
    /// </summary>
    private Guid lastViewedScheduleId;

    public SchedulePage() : base(false)
    { }

    public override Task WebViewReady()
    {
        loadHtml("schedule");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reloads only when mobileUiLoaded matches the current AppState.MobileUiVersion, a value
        // that WebViewReady sets after loading the HTML.
        if (mobileUiLoaded == AppState.MobileUiVersion)
            await GetScheduleForEdit();

    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetSchedule":
                await GetScheduleForEdit();
                break;

            case "ShowVisualSchedule":
                await Navigation.PushAsync(new VisualSchedulePage());
                break;

            case "AddRoutine":
                // The new id is generated here and given to the new routine, so the next list
                // reload can look for it among the saved edits.
                addingScheduleId = Guid.NewGuid();
                isAddingSchedule = true;
                lastViewedScheduleId = Guid.Empty;
                await Navigation.PushAsync(new ScheduleRoutinesPage(true, addingScheduleId));
                break;

            case "EditSchedule":
                // Guid.Parse throws if the hook data is not a valid Guid string.
                lastViewedScheduleId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new ScheduleRoutinesPage(false, lastViewedScheduleId));
                break;

            case "Activities":
                lastViewedScheduleId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new ScheduleActivitiesPage(lastViewedScheduleId));
                break;
        }
    }

    private async Task GetScheduleForEdit()
    {
        var childId = AppState.SelectedChildId;
        var routineEdits = await App.Repo.RoutinesEditsGet(childId);

        //verify add happened
        if (isAddingSchedule && !routineEdits.Any(r => r.routineId == addingScheduleId))
        {
            // No routine edit carries addingScheduleId, so the add was not saved and backFromAdd
            // is sent as false.
            isAddingSchedule = false;
        }


        var ScheduleEditData = new RoutinesEditData
        {
            childId = childId,
            routineEdits = routineEdits,
            backFromAdd = isAddingSchedule,
            addRoutineId = addingScheduleId,
            selectedId = lastViewedScheduleId,
            visualScheduleEnabled = await App.Repo.VisualScheduleEnabled(),
            isPrimary = AppState.IsPrimaryParent

        };

        // Cleared after the data is built, so backFromAdd is true for at most one reload after an
        // add.
        isAddingSchedule = false;

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(ScheduleEditData, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }
}

/// <summary>
/// Edits a single routine identified by the id given at construction; _isNew chooses between a
/// blank routine and one loaded from the repository.
/// </summary>
public class ScheduleRoutinesPage : AttendContentPage
{
    private Guid _scheduleId { get; set; }
    private bool _isNew { get; set; }

    public ScheduleRoutinesPage(bool isNew, Guid scheduleId) : base(false)
    {
        _isNew = isNew;
        _scheduleId = scheduleId;
    }

    public override Task WebViewReady()
    {
        loadHtml("scheduleRoutines");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetSchedule":
                if (_isNew)
                    NewScheduleGet();
                else
                    await EditScheduleGet();
                break;

            case "SaveSchedule":
                var routineEditForSave = DeserializeMhData<RoutineEdit>(data);
                if (routineEditForSave != null)
                    await SaveSchedule(routineEditForSave);
                break;

            case "DeleteScheduleConfirm":
                var confrimAlert = DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert != null)
                    await DeleteScheduleConfrim(confrimAlert);
                break;
        }
    }

    private void NewScheduleGet()
    {
        // Times are written as hours times 60, so both the weekday and the weekend window run from
        // 480 to 600. The deactivation date is far in the future, and the new routine is marked
        // active and unused.
        var emptyRoutineEdit = new RoutineEdit
        {
            routineId = _scheduleId,
            childId = AppState.SelectedChildId,
            makeActive = true,
            name = "",
            isWeekday = true,
            isWeekend = true,
            weekdayStartTime = 8 * 60,
            weekdayEndTime = 10 * 60,
            weekendStartTime = 8 * 60,
            weekendEndTime = 10 * 60,
            deactivatedDate = DateTime.Parse("2200-01-01").Date,
            isUsed = false,
            delete = false
        };

        var routineEditData = new RoutineEditData
        {
            isNew = true,
            routineEdit = emptyRoutineEdit

        };

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(routineEditData, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }

    private async Task EditScheduleGet()
    {
        var routineEdit = await App.Repo.RoutineEditGet(_scheduleId);

        var routineEditData = new RoutineEditData
        {
            isNew = false,
            routineEdit = routineEdit

        };

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(routineEditData, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }

    /// <summary>
    /// Shared by normal saves and confirmed deletes: a delete is a save of the routine with delete
    /// set to true.
    /// </summary>
    private async Task SaveSchedule(RoutineEdit scheduleEdit)
    {
        await App.Repo.RoutineSave(scheduleEdit);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    private async Task DeleteScheduleConfrim(ConfrimAlert confrimAlert)
    {
        // The alert's title, message and both button labels all come from the page's data.
        var yes = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (yes)
        {
            // Reloads the stored routine instead of using page data, so the delete flag is the
            // only change saved.
            var routineEdit = await App.Repo.RoutineEditGet(_scheduleId);
            routineEdit.delete = true;
            await SaveSchedule(routineEdit);
        }
    }
}
