/*
 * Shows the rewards recorded for the selected child on the date passed in; the ReinforcersGet hook
 * fetches them from App.Repo and sends them as JSON to dataLoadedJson.
 */
using System.Text.Json;

namespace AttendMobile;

public class CheckInRewardsViewPage : AttendContentPage
{
	#region properties and fields

	/// <summary>
	/// Fixed at construction; every fetch uses this date.
	/// </summary>
	DateTime _date;

	#endregion

	public CheckInRewardsViewPage(DateTime ForDate) : base(false)
    {
		_date = ForDate;
    }

    public override Task WebViewReady()
    {
		loadHtml("reinforcerView");
		mobileUiLoaded = AppState.MobileUiVersion;

        return Task.CompletedTask;
    }

	public override async Task MobileHook(string method, object data)
    {
		switch (method)
		{
			case "ReinforcersGet":
				await ReinforcersGet();
				break;
		}
    }

	private async Task ReinforcersGet()
	{
		// Get and Return data
		var selectedRewards = await App.Repo.RewardsForDate(AppState.SelectedChildId, _date);
		var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(selectedRewards));
		var jsFunction = "dataLoadedJson('" + jsonData + "');";
		ExecJS(jsFunction);
	}
}
