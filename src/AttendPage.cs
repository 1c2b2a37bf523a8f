/*
 * Drives the Attend home tab. The constructor registers the page in AppState.attendContentPages
 * under TAB_ATTEND, and WebViewReady loads the "attend" HTML. MobileHook then answers messages
 * from that page. A "GetAttendData" message, UpdateData or AppActivated gathers the selected child
 * and three feature flags from App.Repo and hands them to setAttendData. Every other known message
 * pushes a tool page onto the navigation stack.
 */
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Attend tab, the home tab: today's tools for the selected child.
/// </summary>
public class AttendPage : AttendContentPage
{
	public AttendPage() : base(isTabPage: true)
	{
		// Storing the page by tab index in the constructor makes it reachable through AppState
		// before it has ever appeared.
		AppState.attendContentPages[AppState.TAB_ATTEND] = this;
	}

	public override Task WebViewReady()
	{
		// The menu is added only while mobileUiLoaded is still 0 and the toolbar is empty. The
		// Count check keeps a second call, such as from Reload, from adding it twice.
		if (mobileUiLoaded == 0 && ToolbarItems.Count == 0) { AddMenu(); }
		loadHtml("attend");
		// Records the UI version this page now shows.
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await MainTabAppearing(AppState.TAB_ATTEND);
	}

	public override void Reload() { WebViewReady(); }

	public override void UpdateData() { GetAttendData(); }

	/// <summary>
	/// Back in the app the day may have changed, so today's data is shown again.
	/// </summary>
	public override void AppActivated() { GetAttendData(); }

	public override async Task MobileHook(string method, object data)
	{
		// The method string must match a case exactly, letter case included; unknown names do
		// nothing.
		switch (method)
		{
			case "GetAttendData": await GetAttendData(); break;
			// Check-in opens for today's date, as does the youth check-in below.
			case "CheckIn": await Navigation.PushAsync(new CheckInPage(DateTime.Today)); break;
			case "VisualSchedule": await Navigation.PushAsync(new VisualSchedulePage()); break;
			case "Reminders": await Navigation.PushAsync(new RemindersPage()); break;
			case "TokenEconomy": await Navigation.PushAsync(new TokenEconomyPage()); break;
			case "TcBehContractTrack": await Navigation.PushAsync(new TcBehContractTrackPage()); break;
			case "TcEarnTrack": await Navigation.PushAsync(new TcEarnTrackPage()); break;
			case "TcYouthCheckIn": await Navigation.PushAsync(new TcYouthCheckInPage(DateTime.Today)); break;
			// Each tap gives the caregiver check-in and power-struggle pages a new Guid.
			case "TcCaregiverCheckIn": await Navigation.PushAsync(new TcCaregiverCheckInPage(Guid.NewGuid(), true)); break;
			case "TcPowerStruggle": await Navigation.PushAsync(new TcPowerStrugglePage(Guid.NewGuid())); break;
		}
	}

	private async Task GetAttendData()
	{
		// The four repository calls run one after another, and the anonymous type's property names
		// become the JSON keys.
		var attendData = new
		{
			child = await App.Repo.ChildGetSelected(),
			checkIn = await App.Repo.CheckInActive(),
			visualSchedule = await App.Repo.VisualScheduleEnabled(),
			tokenEconomy = await App.Repo.TokenEconomyEnabled()
		};
		// The serialized text passes through JsonUtil.SafeJson before it is placed inside single
		// quotes in the script call.
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(attendData));
		ExecJS($"setAttendData('{json}');");
	}
}
