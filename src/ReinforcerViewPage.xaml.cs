/*
 * Web-view page listing the selected child's rewards for today, optionally limited to one routine.
 * When the HTML asks for "ReinforcersGet", today's rewards are queried and passed as JSON to
 * dataLoadedJson.
 */
using System.Text.Json;
using AttendMobile.Models;

namespace AttendMobile;

public partial class ReinforcerViewPage : AttendContentPage
{
  private Guid? _routineId;

  public ReinforcerViewPage(Guid? routineId) : base(false)
  {
    this._routineId = routineId;
  }

#region Overrides
  public override Task WebViewReady()
  {
    loadHtml("reinforcerView");
    mobileUiLoaded = AppState.MobileUiVersion;
    return Task.CompletedTask;
  }

  public async override Task MobileHook(string method, object data)
  {
    if (method == "ReinforcersGet") {
      await ReinforcersGet();
    }
  }
#endregion 

  private async Task ReinforcersGet()
  {
    //do query
    List<Reward> rewards = await App.Repo.RewardsForDate(AppState.SelectedChildId, DateTime.Today);
    // A null routine id, as RemindersPage passes, sends every reward for today. Otherwise only
    // rewards whose routineId matches are sent.
    if (this._routineId.HasValue) {
      string json = JsonUtil.SafeJson(JsonSerializer.Serialize(
          rewards.FindAll(r => r.routineId == this._routineId.Value)
      ));
      string script = "dataLoadedJson('" + json + "');";
      this.ExecJS(script);
    }
    else {
      string json = JsonUtil.SafeJson(JsonSerializer.Serialize(rewards));
      string script = "dataLoadedJson('" + json + "');";
      this.ExecJS(script);
    }
  }
}
