/*
 * Shows the behaviors for the selected child and returns the user's choice through a callback.
 * "GetChildBehaviors" sends the repository's behaviors, together with the user and child ids, as
 * escaped JSON to mobleBehaviorsCallback. "BehaviorPicked" invokes the callback and then pops the
 * page.
 */
using AttendMobile.Models;

namespace AttendMobile;

public class BehaviorPickerPage : AttendContentPage
{
	private Action<Guid> _BehaviorPickedAction;
	public BehaviorPickerPage(Action<Guid> BehaviorPickedAction) : base (false)
	{
		_BehaviorPickedAction = BehaviorPickedAction;
	}
	
	public override Task WebViewReady()
	{
		loadHtml("behaviorPicker");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
	
	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetChildBehaviors":
				await GetChildBehaviors();
				break;
			
			case "BehaviorPicked":
				// Guid.Parse throws a FormatException if the page sends text that is not a GUID.
				var behaviorId = Guid.Parse(data.ToString());
				_BehaviorPickedAction(behaviorId);
				await Navigation.PopAsync();
				break;
			
			case "InfoModal":
				// The page's data string is passed unchanged as the info modal's JSON.
				await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
				break;
		}
	}

	private async Task GetChildBehaviors() {
		int childId = AppState.SelectedChildId;
		ChildBehaviorsWithSelected behaviors = new ChildBehaviorsWithSelected() {
			userId = AppState.UserId,
			childId = childId,
		};
		behaviors.behaviorsWithSelected = await App.Repo.BehaviorsWithSelectedForChild(childId);
		var json = JsonUtil.SafeJson(System.Text.Json.JsonSerializer.Serialize(behaviors));
		var build = "mobleBehaviorsCallback('" + json + "');";
		ExecJS(build);
	}
}
