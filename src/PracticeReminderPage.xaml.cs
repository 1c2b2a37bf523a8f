/*
 * Web-view page for a single practice reminder, opened with a token such as "103:1". The
 * constructor splits the token into a type and one or two numbers. When the page's HTML asks for
 * "ReminderGet", the code looks up behavior replacements and the routine name in the local repo.
 * It sends them, with the selected child, to the page's dataLoadedJson script.
 */
using System.Text.Json;
using AttendMobile.Models;

namespace AttendMobile;

public partial class PracticeReminderPage : AttendContentPage
{
  int _type;
  int _number1;
  int _number2;

  public PracticeReminderPage(string reminderToken) : base(false)
  {
    //reminderToken examples
    //101:1 behaviorReminder
    //103:1 follow routine reminder
    string[] pcs = reminderToken.Split(':');
    // A token with only one piece throws IndexOutOfRangeException, and a non-numeric piece throws
    // FormatException. A third piece is read only for the scheduled-behaviors type; otherwise
    // _number2 stays 0.
    _type = int.Parse(pcs[0]);
    _number1 = int.Parse(pcs[1]);
    if (_type == GlobalConstants.NOTIFICATION_IU_SCHEDULED_BEHAVIORS && pcs.Length > 2) {
      _number2 = int.Parse(pcs[2]);
    }

  }

  #region Base overrides
  public override Task WebViewReady()
  {
    loadHtml("practiceReminder");
    mobileUiLoaded = AppState.MobileUiVersion;
    return Task.CompletedTask;
  }

  public async override Task MobileHook(string method, object data)
  {
    if (method == "ReminderGet") {
      await ReminderGet();
    }
  }
  #endregion

  #region Data Fetching functions
  private async Task ReminderGet()
  {

    string routineName = "";
    string replacement1 = "";
    string replacement2 = "";
    // The numbers are behavior display orders. A missing behavior, or a _number2 of 0, leaves its
    // replacement empty.
    if (_type == GlobalConstants.NOTIFICATION_IU_SCHEDULED_BEHAVIORS) {
      ChildBehavior childBehavior = await App.Repo.ChildBehaviorGetByDisplayOrder(_number1);
      if (childBehavior != null) { replacement1 = childBehavior.replacement; }
      if (_number2 > 0) {
        childBehavior = await App.Repo.ChildBehaviorGetByDisplayOrder(_number2);
        if (childBehavior != null) { replacement2 = childBehavior.replacement; }
      }
    }
    if (_type == GlobalConstants.NOTIFICATION_IU_SCHEDULED_BEHAVIORS || _type == 103) {
      // A new Guid() is the all-zero Guid; with no matching notification row there is no routine.
      Notification notification = await App.Repo.NotificationGet(_type, _number1, AppState.SelectedChildId, new Guid());
      // The routine comes from the notification row that matches the type, first number and
      // selected child. If the row or its routine is missing, the name stays empty.
      RoutineEdit routine = notification == null ? null : await App.Repo.RoutineEditGet(notification.routineId);
      if (routine != null) routineName = routine.name;
    }

    PracticeReminderData data = new PracticeReminderData
    {
      type = _type,
      child = await App.Repo.ChildGetSelected(),
      replacement1 = replacement1,
      replacement2 = replacement2,
      routineName = routineName
    };

    // SafeJson is applied before the JSON is placed inside single quotes in the script call.
    string json = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
    string script = "dataLoadedJson('" + json + "');";
    this.ExecJS(script);
  }
    #endregion
}
