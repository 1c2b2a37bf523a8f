/*
 * Web-view page for the selected child's reminders, driven by calls from its HTML through
 * MobileHook. "RemindersGet" gathers sessions, notifications, routines, behaviors, settings and
 * today's rewards into one object sent to dataLoadedJson. The other methods push a session,
 * check-in, reminder or rewards page.
 */
using System.Text.Json;
using AttendMobile.Models;

namespace AttendMobile;

public partial class RemindersPage : AttendContentPage
{

  public RemindersPage() : base(false)
  {
  }

#region Overrides
  public override Task WebViewReady()
  {
    loadHtml("reminders");
    mobileUiLoaded = AppState.MobileUiVersion;
    return Task.CompletedTask;
  }

  public async override Task MobileHook(string method, object data)
  {
    switch (method) {
      case "RemindersGet":
        await RemindersGet();
        break;
      case "GoToFct":
        // Here data carries the session's Guid as text; Guid.Parse throws if it is not one.
        await Navigation.PushAsync(new FctSessionPage(Guid.Parse(data.ToString()), null, true));
        break;
      case "GoToTs":
        await Navigation.PushAsync(new TsSessionPage(Guid.Parse(data.ToString()), null, true));
        break;
      case "CheckInToday":
        await Navigation.PushAsync(new CheckInPage(DateTime.Today));
            break;
      case "GoToReminder": {
          // The token, such as "101:1", is split and parsed by PracticeReminderPage's constructor.
          string reminderToken = data.ToString();
          await Navigation.PushAsync(new PracticeReminderPage(reminderToken));
          break;
        }
      case "RewardReminders":
        // A null routine id makes the rewards page show every reward for today.
        await Navigation.PushAsync(new ReinforcerViewPage(null));
        break;
        }
    }


    #endregion

    #region Data Fetching functions
    private async Task RemindersGet()
  { 
        int childId = AppState.SelectedChildId;
        // Each repo query is awaited in turn, so they run one after another. DayOfWeek counts
        // Sunday as 0, so adding 1 gives 1 for Sunday through 7 for Saturday; Wednesday (3)
        // becomes 4.
        NotificationsData4 data = new NotificationsData4
        {
            fcts = await App.Repo.AbEntityFctsGet(childId),
            tss = await App.Repo.AbEntityTssGet(childId),
            notifications = await App.Repo.NotificationsGet(childId),
            routines = await App.Repo.RoutinesGetActiveRoutines(childId),
            selectedChildBehaviors = await App.Repo.BehaviorsSelectedForChild(childId),
            dayOfWeek = (int)DateTime.Now.DayOfWeek + 1,
            setupReinforcersEnable = await App.Repo.SetupReinforcersInEnabled(),
            isFullCheckIn = await App.Repo.FullCheckInEnabled(),
            useToken = await App.Repo.UseTokenGet(childId),
            rewards = await App.Repo.RewardsForDate(childId, DateTime.Today)
        };

        string json = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
    string script = "dataLoadedJson('" + json + "');";
    this.ExecJS(script);
  }
    #endregion
}
