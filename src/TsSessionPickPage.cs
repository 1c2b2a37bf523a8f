/*
 * Lists the Ts items for starting a new session and hands the chosen id back through a callback.
 * "GetTSS" sends the items, along with whether the user is the primary parent, to dataLoadedJson.
 */
using AttendMobile.Models;

namespace AttendMobile;

public class TsSessionPickPage : AttendContentPage
{
	public Action<Guid> _TsPickedAction { get; set;}
	public TsSessionPickPage(Action<Guid> TsPickedAction) : base (false)
	{
		_TsPickedAction = TsPickedAction;
	}
	
	public override Task WebViewReady()
	{
		loadHtml("tsSessionPick");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
	
	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetTSS":
				await GetTSS();
				break;
			case "TsSessionNew":
				var tsId = Guid.Parse(data.ToString());
				// The picker pops before invoking the callback, so any page the callback pushes
				// lands on the page below rather than on top of this picker.
				await Navigation.PopAsync();
				_TsPickedAction?.Invoke(tsId);
				break;
			case "CloseModal":
				await Navigation.PopAsync();
				break;
		}
	}
	
	private async Task GetTSS() {
		TsData tsData = new TsData() {
			isPrimary = AppState.IsPrimaryParent
		};
		tsData.tss = await App.Repo.TssGet();
		var json = JsonUtil.SafeJson(System.Text.Json.JsonSerializer.Serialize(tsData));
		var build = "dataLoadedJson('" + json + "');";
		ExecJS(build);
	}
}
