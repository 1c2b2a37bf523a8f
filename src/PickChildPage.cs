/*
 * Modal page for choosing which child is selected. "GetChildren" sends every child as escaped
 * JSON, together with the currently selected id, to setChildren. "SelectChild" stores the chosen
 * id through AppState and closes the modal.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace AttendMobile;

public class PickChildPage : AttendContentPage
{
	public PickChildPage() : base(false)
	{
	}
	
	public override Task WebViewReady()
	{
		loadHtml("pickChild");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
	
	public override async Task MobileHook(string method, object data)
	{
		switch(method) {
			case "GetChildren":
				await GetChildren();
				break;
			case "SelectChild":
				// int.Parse throws a FormatException if the data is not an integer string.
				await AppState.SetSelectedChildAndName(int.Parse(data.ToString()));
				await Navigation.PopModalAsync();
				break;
			case "Cancel":
				await Navigation.PopModalAsync();
				break;
		}
	}

	private async Task GetChildren() {
		var jsonChildren = JsonUtil.SafeJson( System.Text.Json.JsonSerializer.Serialize(await App.Repo.ChildrenGet()));
		var build = $"setChildren('{jsonChildren}', {AppState.SelectedChildId});";
		ExecJS(build);
	}
	
}
