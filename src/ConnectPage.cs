/*
 * Drives the Connect tab in the same pattern as the other main tabs: it registers under
 * TAB_CONNECT, loads the "connect" HTML and dispatches page messages. GetConnectData sends the
 * primary-parent flag and three care-team lists to setConnectData. Clicks on a list entry open
 * that entry's page.
 */
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Connect tab: the care team (caregivers, pending invites, clinicians) and messages.
/// </summary>
public class ConnectPage : AttendContentPage
{
	public ConnectPage() : base(isTabPage: true)
	{
		AppState.attendContentPages[AppState.TAB_CONNECT] = this;
	}

	public override Task WebViewReady()
	{
		// Adds the menu just once, on a first load with an empty toolbar.
		if (mobileUiLoaded == 0 && ToolbarItems.Count == 0) { AddMenu(); }
		loadHtml("connect");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await MainTabAppearing(AppState.TAB_CONNECT);
	}

	public override void Reload() { WebViewReady(); }

	public override void UpdateData() { GetConnectData(); }

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetConnectData": await GetConnectData(); break;
			case "InviteCaregiver": await Navigation.PushAsync(new CaregiverInvitePage()); break;
			// In the three clicked cases, data must render through ToString as an integer id, e.g.
			// "42". int.Parse throws on anything else, and null data throws before the parse.
			case "PendingInviteClicked": await Navigation.PushAsync(new CaregiverInvitePendingPage(int.Parse(data.ToString()))); break;
			case "CaregiverClicked": await Navigation.PushAsync(new CaregiverViewPage(int.Parse(data.ToString()))); break;
			case "ClinicianClicked": await Navigation.PushAsync(new ClinicanViewPage(int.Parse(data.ToString()))); break;
			case "Messages": await Navigation.PushAsync(new MessagesPage()); break;
		}
	}

	private async Task GetConnectData()
	{
		// IsPrimaryParent comes straight from AppState, with no repository call, while the three
		// lists are fetched in turn.
		var connectData = new
		{
			isPrimaryParent = AppState.IsPrimaryParent,
			caregivers = await App.Repo.CaregiversForParentGet(),
			pendingCaregivers = await App.Repo.PendingCaregiversForParentGet(),
			clinicians = await App.Repo.ParentCliniciansGet()
		};
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(connectData));
		ExecJS($"setConnectData('{json}');");
	}
}
