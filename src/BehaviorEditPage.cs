/*
 * Edits one child behavior, new or existing, through a web view. WebViewReady loads the
 * behaviorEdit UI, and the GetBehaviorForEdit hook sends back the record wrapped with the child's
 * first name and a new flag. The SaveBehavior hook writes the result to App.Repo, marks data for
 * sync and pops the page. The id, category and new flag are fixed by the constructor and decide
 * which record is loaded and whether saving creates or updates.
 */
using AttendMobile.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AttendMobile;

public class BehaviorEditPage : AttendContentPage
{
    #region properties and fields
    /// <summary>
    /// For a new behavior this id is chosen by the caller and becomes the id of the blank record
    /// sent to the UI.
    /// </summary>
    private Guid _behaviorId { get; set; }
    private int _behaviorCategoryId { get; set; }
    private bool _isNew { get; set; }
    #endregion

    public BehaviorEditPage(Guid behaviorId, int behaviorCategoryId, bool isNew) : base(false)
	{
        _behaviorId = behaviorId;
        _behaviorCategoryId = behaviorCategoryId;
        _isNew = isNew;
    }

    public override Task WebViewReady()
    {
        loadHtml("behaviorEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetBehaviorForEdit":
                if (_isNew)
                {
                    NewBehaviorForEditGet();
                }
                else
                {
                    await BehaviorForEditGet();
                }
                break;
            case "SaveBehavior":
                // A null result skips the save and leaves the page open.
                var childBehavior = DeserializeMhData<ChildBehavior>(data);
                if (childBehavior != null)
                {
                    await SaveBehavior(childBehavior);
                }
                break;
            case "closemodal":
                await Navigation.PopAsync();
                break;
        }
    }

    private void NewBehaviorForEditGet()
    {
        var childBehavior = new ChildBehavior
            {
                id = _behaviorId,
                childId = AppState.SelectedChildId,
                behaviorCategoryId = _behaviorCategoryId,
                behavior = "",
                replacement = "",
                displayOrder = 0,
                isSelected = false,
                isActive = true,
                isDeleted = false
            };

        var childBehaviorEdit = new ChildBehaviorEdit
        {
            childFirstName = AppState.SelectedChildName,
            isNew = true,
            childBehavior = childBehavior
        };
        // The JSON is placed inside a single-quoted JavaScript string, so it passes through
        // JsonUtil.SafeJson before concatenation.
        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(childBehaviorEdit));

        var jsFunction = "dataLoadedJson('" + jsonData + "');";
        ExecJS(jsFunction);
    }

    private async Task BehaviorForEditGet()
    {
        // Get and Return data
        var childBehavior = await App.Repo.ChildBehaviorGet(_behaviorId);

        var childBehaviorEdit = new ChildBehaviorEdit
        {
            childFirstName = AppState.SelectedChildName,
            isNew = false,
            childBehavior = childBehavior
        };

		// Numbers are written as JSON strings here, so a displayOrder of 3 reaches the UI as "3";
		// the new-behavior path uses default options and sends plain numbers.
		var options = new JsonSerializerOptions
		{
			NumberHandling = JsonNumberHandling.WriteAsString
		};

		var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(childBehaviorEdit, options));
        var jsFunction = "dataLoadedJson('" + jsonData + "');";
        ExecJS(jsFunction);
    }

    private async Task SaveBehavior(ChildBehavior childBehavior)
    {
        if (_isNew)
        {
            await App.Repo.ChildBehaviorCreate(childBehavior);
        }
        else
        {
            // The stored record is reloaded and only behavior and replacement are copied from the
            // UI, so other fields the UI sends are ignored on update; the save is skipped when
            // both texts match, but the sync flag is still set and the page still pops.
            var b = await App.Repo.ChildBehaviorGet(childBehavior.id);
            if (b.behavior != childBehavior.behavior || b.replacement != childBehavior.replacement )
            {
                b.behavior = childBehavior.behavior;
                b.replacement = childBehavior.replacement;
                await App.Repo.ChildBehaviorSave(b);
            }
        }
        // Set New Data Dirty
        App.Repo.NewDataForSync = true;

        await Navigation.PopAsync();
    }
}
