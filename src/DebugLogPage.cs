/*
 * Displays the stored debug log entries and lets the user clear them. "ClearLog" empties the
 * repository's log and then resends the list, so the page refreshes without reloading.
 */
using System.Threading.Tasks;

namespace AttendMobile;

public class DebugLogPage : AttendContentPage
{
	public DebugLogPage() : base (false)
	{
	}
	
	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetDebugLogs":
				await GetDebugLogs();
				break;
			case "ClearLog":
				await App.Repo.DebugLogsClear();
				await GetDebugLogs();
				break;
			case "Done":
				await Navigation.PopAsync();
				break;
		}
	}

	private async Task GetDebugLogs()
	{
		var debugLogs = await App.Repo.DebugLogs();
		var json = JsonUtil.SafeJson(System.Text.Json.JsonSerializer.Serialize(debugLogs));
		var build = "dataLoadedJson('" + json + "');";
		ExecJS(build);
	}
	
	public override Task WebViewReady()
	{
		loadHtml("debugLog");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
}
