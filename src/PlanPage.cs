/*
 * Drives the Plan tab. The constructor registers the page under TAB_PLAN, and WebViewReady loads
 * the "plan" HTML. MobileHook reacts to page messages. "GetPlanData" and UpdateData send three
 * feature flags from App.Repo to setPlanData. Every other known message pushes the matching setup
 * page, and unknown messages are ignored.
 */
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Plan tab: the tools that set up the selected child's plan.
/// </summary>
public class PlanPage : AttendContentPage
{
	public PlanPage() : base(isTabPage: true)
	{
		// The tab index places this page in the shared array that the main tabs use.
		AppState.attendContentPages[AppState.TAB_PLAN] = this;
	}

	public override Task WebViewReady()
	{
		// On the first load only, and only with an empty toolbar, the menu is added; this keeps
		// Reload from adding a second menu.
		if (mobileUiLoaded == 0 && ToolbarItems.Count == 0) { AddMenu(); }
		loadHtml("plan");
		// Marks which UI version is loaded on this tab.
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await MainTabAppearing(AppState.TAB_PLAN);
	}

	/// <summary>
	/// Reloading reruns WebViewReady, which loads the "plan" HTML again.
	/// </summary>
	public override void Reload() { WebViewReady(); }

	public override void UpdateData() { GetPlanData(); }

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			// Letter case must match exactly, as in each case below.
			case "GetPlanData": await GetPlanData(); break;
			case "Behaviors": await Navigation.PushAsync(new BehaviorsPage()); break;
			case "Strategies": await Navigation.PushAsync(new StrategiesPage()); break;
			case "Techniques": await Navigation.PushAsync(new TechniquesPage()); break;
			case "Schedule": await Navigation.PushAsync(new SchedulePage()); break;
			case "Reinforcers": await Navigation.PushAsync(new ReinforcersPage()); break;
			case "Fcts": await Navigation.PushAsync(new FctsPage()); break;
			case "Tss": await Navigation.PushAsync(new TssPage()); break;
			case "Notifications": await Navigation.PushAsync(new NotificationsPage()); break;
			case "TcNotification": await Navigation.PushAsync(new TcNotificationPage()); break;
			case "TcBehContract": await Navigation.PushAsync(new TcBehContractPage()); break;
			case "TcEarns": await Navigation.PushAsync(new TcEarnsPage()); break;
			case "TcIncentive": await Navigation.PushAsync(new TcIncentivePage()); break;
			case "TcInvSuit": await Navigation.PushAsync(new TcInvSuitPage()); break;
		}
	}

	private async Task GetPlanData()
	{
		// The three flags are awaited in turn and serialized under the keys setupReinforcers,
		// visualSchedule and tokenEconomy.
		var planData = new
		{
			setupReinforcers = await App.Repo.SetupReinforcersInEnabled(),
			visualSchedule = await App.Repo.VisualScheduleEnabled(),
			tokenEconomy = await App.Repo.TokenEconomyEnabled()
		};
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(planData));
		// The JSON sits inside single quotes in the script call, after passing through
		// JsonUtil.SafeJson.
		ExecJS($"setPlanData('{json}');");
	}
}
