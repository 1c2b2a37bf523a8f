/*
 * Lists the selected child's behaviors in a web view and lets the user choose which are selected,
 * add new ones or edit existing ones. Add and edit push BehaviorEditPage and record the behavior
 * id and mode in fields. When this page appears again, OnAppearing uses those fields to fetch that
 * single behavior and push it into the UI instead of reloading the whole list. SaveBehaviors
 * writes each selection flag to App.Repo, marks data for sync and pops.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class BehaviorsPage : AttendContentPage
{
	#region properties and fields

	/// <summary>
	/// Set by AddBehavior and EditBehavior and cleared on the next OnAppearing, so the
	/// single-behavior refresh runs once per trip to the edit page.
	/// </summary>
	bool updateBehaviors = false;
    bool isAddBehavior = false;
    Guid addingBehaviorId;
	#endregion 

	public BehaviorsPage() : base(false)
    {
    }

	public override async Task MobileHook(string method, object data)
    {
		switch (method)
		{
			case "GetChildBehaviors":
				await GetChildBehaviors();
				break;
			case "SaveBehaviors":
				var childBehaviorsWithSelected = DeserializeMhData<ChildBehaviorsWithSelected>(data);
				if (childBehaviorsWithSelected != null)
				{
					await SaveBehaviors(childBehaviorsWithSelected);
				}
				break;
			case "AddBehavior":
				updateBehaviors = true;
				isAddBehavior = true;
                addingBehaviorId = Guid.NewGuid();
                // The hook data must be the category id as text; int.Parse throws on anything
                // else.
                var behaviorCategoryId = int.Parse(data.ToString());
				await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, behaviorCategoryId, (true)));
				break;
			case "EditBehavior":
				updateBehaviors = true;
				isAddBehavior = false;
 				addingBehaviorId = Guid.Parse(data.ToString());
				await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, 0, false));
				break;
			case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                break;
		}
    }

    private async Task SaveBehaviors(ChildBehaviorsWithSelected childBehaviorsWithSelected)
    {
        var anyChanged = false;
        foreach (var behavior in childBehaviorsWithSelected.behaviorsWithSelected)
        {
            // Each behavior in the payload is written through ChildBehaviorSetSelected one at a
            // time, in list order.
            var changed = await App.Repo.ChildBehaviorSetSelected(behavior.id, behavior.isSelected);
            if (!anyChanged && changed)
            {
                anyChanged = true;
            }
        }

        AbConsole.Log("Behaviors", "Setting Data Dirty in Behaviors");

        // Set New Data Dirty
        App.Repo.NewDataForSync = true;

        await Navigation.PopAsync();
    }

	private async Task GetChildBehaviors()
	{
		// Get and Return data
		var child = await App.Repo.ChildGetSelected();

        var childBehaviorsWithSelected = new ChildBehaviorsWithSelected
        {
            userId = AppState.UserId,
            childId = child.id,
            childFirstName = child.firstName,
            behaviorsWithSelected = await App.Repo.BehaviorsWithSelectedForChild(child.id),
            isPrimary = AppState.IsPrimaryParent

        };

        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(childBehaviorsWithSelected));
		var jsFunction = "mobleBehaviorsCallback('" + jsonData + "');";
        ExecJS(jsFunction);
	}

    private async Task UpdateChildBehaviors()
    {
		// Get and Return data
		var childId = AppState.SelectedChildId;
        ChildBehavior? behavior = null; 
		var childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(childId);
        // On add the record exists only if the edit page saved it; if the user left without
        // saving, FirstOrDefault finds nothing and the UI is not updated.
        if (isAddBehavior)
        {
            behavior = childBehaviors.FirstOrDefault(b => b.id == addingBehaviorId);
            if (behavior == null)
            {
                return;
            }
        }
        else
        {
            // An edited behavior is expected to be in the list; First throws
            // InvalidOperationException if it is not.
            behavior = childBehaviors.First(b => b.id == addingBehaviorId);
        }
        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(behavior));
        // The bool becomes a lowercase JavaScript literal, so an add yields
        // updateBehaviorMobile(true, '...').
        var jsFunction = $"updateBehaviorMobile({isAddBehavior.ToString().ToLower()}, '{jsonData}');";
        ExecJS(jsFunction);
    }

	public override Task WebViewReady()
	{
		loadHtml("behaviors");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		if (updateBehaviors)
		{
            // Cleared before the await, so another appearance while the update runs does not start
            // a second one.
            updateBehaviors = false;
            await UpdateChildBehaviors();
		}
	}
}
