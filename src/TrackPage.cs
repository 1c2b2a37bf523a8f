/*
 * Drives the Track tab. The constructor registers the page under TAB_TRACK, and WebViewReady loads
 * the "track" HTML. MobileHook answers page messages. "GetTrackData" and UpdateData send two
 * App.Repo results to setTrackData. The other known messages open the history, chart and session
 * pages.
 */
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Track tab: the logs, histories and charts of the selected child.
/// </summary>
public class TrackPage : AttendContentPage
{
	public TrackPage() : base(isTabPage: true)
	{
		// The page becomes reachable by its tab index as soon as it is built.
		AppState.attendContentPages[AppState.TAB_TRACK] = this;
	}

	public override Task WebViewReady()
	{
		// The menu check lets only the first load add a menu, and only to an empty toolbar.
		if (mobileUiLoaded == 0 && ToolbarItems.Count == 0) { AddMenu(); }
		loadHtml("track");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await MainTabAppearing(AppState.TAB_TRACK);
	}

	public override void Reload() { WebViewReady(); }

	public override void UpdateData() { GetTrackData(); }

	public override async Task MobileHook(string method, object data)
	{
		// A method name matching no case is ignored.
		switch (method)
		{
			case "GetTrackData": await GetTrackData(); break;
			case "Incidents": await Navigation.PushAsync(new IncidentsPage()); break;
			case "CheckInHistory": await Navigation.PushAsync(new CheckInHistoryPage()); break;
			case "Charts": await Navigation.PushAsync(new ChartsPage()); break;
			case "FctSessions": await Navigation.PushAsync(new FctSessionsPage()); break;
			case "TsSessions": await Navigation.PushAsync(new TsSessionsPage()); break;
			case "TcCaregiverCiHistory": await Navigation.PushAsync(new TcCaregiverCiHistoryPage()); break;
			case "TcYouthCiHistory": await Navigation.PushAsync(new TcYouthCiHistoryPage()); break;
			case "TcPowerStruggles": await Navigation.PushAsync(new TcPowerStrugglesTrackPage()); break;
		}
	}

	private async Task GetTrackData()
	{
		// The incidents and check-in results are fetched one after another and serialized under
		// the keys incidents and checkIn.
		var trackData = new
		{
			incidents = await App.Repo.IncidentsActive(),
			checkIn = await App.Repo.CheckInActive()
		};
		// The text passes through JsonUtil.SafeJson before it is put between single quotes in
		// setTrackData.
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(trackData));
		ExecJS($"setTrackData('{json}');");
	}
}
