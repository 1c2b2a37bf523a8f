/*
 * Adds or edits one usage of a reinforcer through the "reinforcerUsage" web UI. _isEdit picks the
 * mode. In add mode GetUsage builds a new usage for _reinforcerId. In edit mode it loads the
 * stored usage with _usageId, then that usage's reinforcer. Either way the usage is sent to
 * dataLoadedJson as JSON, together with the selected child, its active routines and behaviours,
 * and the primary-parent flag. Save and delete then write through the repository, set
 * NewDataForSync and pop the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ReinforcerUsagePage : AttendContentPage
{
    /// <summary>
    /// Which id must be set depends on the mode. ReinforcersPage passes (reinforcerId, null, false)
    /// to add and (null, usageId, true) to edit. Giving the wrong one makes the .Value reads in
    /// GetUsage throw.
    /// </summary>
    Guid? _reinforcerId { get; set; }
    Guid? _usageId { get; set; }
    bool _isEdit { get; set; }

    public ReinforcerUsagePage(Guid? reinforcerId, Guid? usageId, bool isEdit) : base()
    {
        _reinforcerId = reinforcerId;
        _usageId = usageId;
        _isEdit = isEdit;
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcerUsage");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetUsage":
                await GetUsage();
                break;
            case "Save":
                var childReinforcerUsage = this.DeserializeMhData<ChildReinforcerUsage>(data);
                if (childReinforcerUsage == null)
                    break;
                await Save(childReinforcerUsage);
                break;
            case "DeleteUsage":
                var confrimAlert = this.DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert == null)
                    break;
                await DeleteUsage(confrimAlert);
                break;
            case "closemodal":
                await Navigation.PopAsync();
                break;
        }
    }

    async Task DeleteUsage(ConfrimAlert confrimAlert)
    {
        var confirm = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (confirm)
        {
            // In add mode _usageId is null, so no record is deleted. The sync flag is still set
            // and the page is still popped.
            if (_usageId != null)
            {
                await App.Repo.ChildReinforcerUsageDelete(_usageId ?? Guid.Empty);
            }
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }

    async Task GetUsage()
    {
        var c = await App.Repo.ChildGetSelected();
        ChildReinforcerUsage cru;
        ChildReinforcer cr;
        if (!_isEdit)
        {
            // In add mode the reinforcer is loaded first because its name seeds
            // quantifiedReinforcer.
            cr = await App.Repo.ChildReinforcerGet(_reinforcerId!.Value);

            // The new usage gets a fresh id, usageType 2 and no behaviour, routine or activity
            // link. Its quantifiedReinforcer is the reinforcer name with the first letter
            // lowercased, so "Ice cream" becomes "ice cream". An empty name makes the [0] index
            // throw.
            cru = new ChildReinforcerUsage
            {
                id = Guid.NewGuid(),
                childReinforcerId = _reinforcerId!.Value,
                usageType = 2,
                reminderText = "",
                quantifiedReinforcer = char.ToLower(cr.reinforcer[0]) + cr.reinforcer.Substring(1), //Lowercase first letter
                childBehaviorId = null,
                routineId = null,
                activityId = null,
                isActive = true,
                isDeleted = false,
            };
        }
        else
        {
            cru = await App.Repo.ChildReinforcerUsageGet(_usageId!.Value);

            // In edit mode the reinforcer is found through the usage's own childReinforcerId,
            // because _reinforcerId is null in this mode.
            cr = await App.Repo.ChildReinforcerGet(cru.childReinforcerId);
        }

        // Routines and behaviours are looked up by the id of the child returned by
        // ChildGetSelected.
        var reinforcerUsageData = new ReinforcerUsageData()
        {
            isEdit = _isEdit,
            child = c,
            childReinforcer = cr,
            childReinforcerUsage = cru,
            routines = await App.Repo.RoutinesGetActive(c.id, true),
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(c.id),
            isPrimary = AppState.IsPrimaryParent
        };

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reinforcerUsageData));
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);

    }

    async Task Save(ChildReinforcerUsage childReinforcerUsage)
    {
        await App.Repo.ChildReinforcerUsageSave(childReinforcerUsage);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
