/*
 * Exercises the daily check-in, rewards, tokens and reminders against the shared backend. Several
 * tests set up data through App.Repo and then drive pages with phone commands, reading results
 * from the last JSON a page passed to JavaScript. Others call App.Repo alone, to check how reward
 * status and the token ledger are worked out. Three shared builders support the tests: Schedule
 * returns a routine with its activity ids, Reward stores a reward with one use, and Scored builds
 * the command that scores one activity of a routine.
 */
using AttendMobile.Models;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class DayToDayTests
{
    readonly Backend _backend;
    public DayToDayTests(Backend backend) { _backend = backend; }

    /// <summary>
    /// Confirmation payload for delete prompts; in this file it is sent without a preceding
    /// :decline, so the delete goes through.
    /// </summary>
    const string Confirm = "{\"title\":\"Delete\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\"}";

    /// <summary>
    /// Returns the routine's Guid and its activity ids in the order ActivitiesEditGet gives them;
    /// tests index them as acts[0] and acts[1].
    /// </summary>
    static async Task<(Guid Routine, Guid[] Activities)> Schedule()
    {
        var routine = await Js.Routine("Morning", "Breakfast", "Get dressed");
        return (routine, (await App.Repo.ActivitiesEditGet(routine)).Select(a => a.activityId).ToArray());
    }

    /// <summary>A reward with one use: for the routine (usage 2) or for one activity (usage 3).</summary>
    static async Task<Guid> Reward(string name, Guid? routine = null, Guid? activity = null, int tokens = 0)
    {
        var id = Guid.NewGuid();
        // isTokenActive follows tokens, so the reward is a token reward only when a positive count
        // is passed; the default of 0 makes a plain reward.
        await App.Repo.ChildReinforcerSave(new ChildReinforcer
        {
            id = id, childId = AppState.SelectedChildId, reinforcer = name, tokenValue = tokens, isTokenActive = tokens > 0, isActive = true,
        });
        await App.Repo.ChildReinforcerUsageSave(new ChildReinforcerUsage
        {
            id = Guid.NewGuid(), childReinforcerId = id, usageType = activity == null ? 2 : 3, routineId = routine, activityId = activity, isActive = true,
        });
        return id;
    }

    /// <summary>
    /// Doubled braces are literal braces in the interpolated string, so the result is CiScored
    /// followed by a JSON object with activityId, value and routineId.
    /// </summary>
    static string Scored(Guid routine, Guid activity, int value) =>
        $"CiScored {{\"activityId\":\"{activity}\",\"value\":{value},\"routineId\":\"{routine}\"}}";

    [Fact]
    public async Task TheDailyCheckInIsScoredAndShownInTheHistory()
    {
        var phone = _backend.SignedInPhone();
        var (routine, acts) = await Schedule();
        var behaviour = new ChildBehavior { id = Guid.NewGuid(), childId = AppState.SelectedChildId, behavior = "Hits" };
        await App.Repo.ChildBehaviorCreate(behaviour);
        await Reward("Sticker", activity: acts[0]);
        // Routine and date fields shared by the strategy, technique and technique-behavior score
        // commands below.
        var day = $"\"routineId\":\"{routine}\",\"date\":\"{DateTime.Today:yyyy-MM-dd}\"";

        phone.Command("CheckIn");
        phone.Command("GetCheckIn");
        // Scores 5 and 3 on the two activities. The history later counts one of each, and the
        // routine's value comes out as 4, the mean of 5 and 3.
        phone.Command(Scored(routine, acts[0], 5));
        phone.Command(Scored(routine, acts[1], 3));
        phone.Command($"CheckInTechnique {{\"routineId\":\"{routine}\"}}");
        phone.Command($"CiStratScored {{{day},\"strategyId\":5,\"value\":3}}");
        phone.Command($"CiTechScored {{{day},\"techniqueId\":703,\"value\":5}}");
        phone.Command("PickBehavior");
        phone.Command("BehaviorPicked " + behaviour.id);
        // Picking the behavior reports back to the page as tBehaviorAdded with the behavior's id,
        // which is the last JavaScript call made.
        Assert.Equal($"JS tBehaviorAdded('{behaviour.id}');", phone.Output.Last(l => l.StartsWith("JS ")));
        phone.Command($"CiTechBehScored {{{day},\"techniqueId\":703,\"childBehaviorId\":\"{behaviour.id}\"}}");
        phone.Command("GetCheckInTechnique");
        // Captured before closemodal, because later pages also call dataLoadedJson and Js.Last
        // would then return their data instead.
        var technique = Js.Last(phone, "dataLoadedJson");
        phone.Command("closemodal");
        phone.Command("GetRewards");
        phone.Command("ReinforcersGet");
        // The Sticker reward is tied to the first activity, which scored 5 above, so it shows as
        // got.
        Assert.True(Js.Last(phone, "dataLoadedJson")[0].GetProperty("got").GetBoolean());
        phone.Command(":back");
        // Save stores the check-in before the history is opened on tab 3.
        phone.Command("Save");
        phone.Command(":tab 3");
        phone.Command("CheckInHistory");
        phone.Command("GetCheckIns");
        var history = Js.Last(phone, "dataLoadedJson")[0];
        // Opens the first listed check-in by its checkInDate string, so the day just saved is
        // shown again.
        phone.Command("CheckInView " + history.GetProperty("checkInDate").GetString());
        phone.Command("GetCheckIn");

        Assert.Equal(1, technique.GetProperty("checkInStrategies").GetArrayLength());
        Assert.Equal(1, technique.GetProperty("checkInTechniques").GetArrayLength());
        Assert.Equal(behaviour.id.ToString(), technique.GetProperty("checkInTechniqueBehaviors")[0].Id("childBehaviorId"));
        Assert.Equal((1, 1), (history.GetProperty("value5Count").GetInt32(), history.GetProperty("value3Count").GetInt32()));
        var checkIn = Js.Last(phone, "dataLoadedJson");
        Assert.Equal(4, checkIn.GetProperty("todaysCheckInRoutines")[0].GetProperty("value").GetDecimal());
        Assert.Equal("Ann Lee", checkIn.GetProperty("childCheckIn").GetProperty("lastUpdatedByUserName").GetString());
    }

    [Fact]
    public async Task RewardsAndTheirUsesAreAddedEditedAndDeleted()
    {
        var phone = _backend.SignedInPhone();
        var (routine, _) = await Schedule();
        phone.Command(":tab 1");
        phone.Command("Reinforcers");
        phone.Command("GetChildReinforcers");
        var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
        phone.Command("Builder");
        // The reward ids are chosen here so later commands can address them: one reward without
        // tokens, and one worth 10 tokens.
        phone.Command($"Save {{\"id\":\"{ids[0]}\",\"type\":1,\"reinforcer\":\"Sticker\",\"isActive\":true}}");
        phone.Command("Builder");
        phone.Command($"Save {{\"id\":\"{ids[1]}\",\"type\":2,\"reinforcer\":\"Park trip\",\"tokenValue\":10,\"isTokenActive\":true,\"isActive\":true}}");
        phone.Command($"AddUsage {ids[0]}");
        phone.Command("GetUsage");
        // The new usage comes back in childReinforcerUsage; its quantified name is the reward name
        // in lower case, Sticker becoming sticker.
        var usage = Js.Last(phone, "dataLoadedJson").GetProperty("childReinforcerUsage");
        Assert.Equal("sticker", usage.GetProperty("quantifiedReinforcer").GetString());
        // Saves the usage against the Morning routine, which is why usedWhen reads Morning at the
        // end.
        phone.Command($"Save {{\"id\":\"{usage.Id()}\",\"childReinforcerId\":\"{ids[0]}\",\"usageType\":2,\"routineId\":\"{routine}\",\"isActive\":true}}");
        phone.Command($"EditUsage {usage.Id()}");
        phone.Command("closemodal");
        phone.Command($"ReinforcerEdit {ids[0]}");
        // Renames the first reward; this save payload also carries childId.
        phone.Command($"Save {{\"id\":\"{ids[0]}\",\"childId\":{AppState.SelectedChildId},\"type\":1,\"reinforcer\":\"Gold sticker\",\"isActive\":true}}");
        phone.Command($"TokenReinforcerEdit {ids[1]}");
        phone.Command("closemodal");
        // The token reward is opened again after closemodal and then deleted, leaving one reward
        // in the list.
        phone.Command($"TokenReinforcerEdit {ids[1]}");
        phone.Command($"DeleteReinforcerConfirm {Confirm}");
        phone.Command("Settings");
        phone.Command("RewardsSettingsGet");
        phone.Command("closemodal");

        // After settings are closed, the reinforcers page must be on top again; the list is read
        // from its last updateDataJson call.
        Assert.Equal("ReinforcersPage", phone.Top.GetType().Name);
        var list = Js.Last(phone, "updateDataJson").GetProperty("childReinforcers");
        Assert.Equal(1, list.GetArrayLength());
        Assert.Equal("Gold sticker", list[0].GetProperty("reinforcer").GetString());
        Assert.Equal("Morning", list[0].GetProperty("childReinforcerUsages")[0].GetProperty("usedWhen").GetString());
    }

    [Fact]
    public async Task TokensAreEarnedAdjustedByHandAndCashedIn()
    {
        var phone = _backend.SignedInPhone();
        // The first follow-up must run before the token settings and check-in below.
        await App.Repo.ImplementParentFollowUp(1);   // set-up reinforcers, as the first follow-up does
        var (routine, acts) = await Schedule();
        var trip = await Reward("Park trip", routine, tokens: 12);
        phone.Command(":tab 1");
        phone.Command("Reinforcers");
        phone.Command("Settings");
        phone.Command($"RewardsSettingsSave {{\"useToken\":true,\"rewardRemindersOn\":false}}");
        phone.Command(":tab 2");
        phone.Command("CheckIn");
        phone.Command("GetCheckIn");
        // With tokens turned on, the check-in reports rewardType 2.
        Assert.Equal(2, Js.Last(phone, "dataLoadedJson").GetProperty("rewardType").GetInt32());
        phone.Command(Scored(routine, acts[0], 5));
        phone.Command("Save");
        phone.Command("TokenEconomy");
        phone.Command("TokenReinforcersGet");
        phone.Command("TokensGetLedger");
        // The one activity scored 5 has earned a single token, so the balance is 1.
        Assert.Equal("JS setTokenBalance(1);", phone.Output.Last());
        phone.Command("AddAdjustment");
        // The first AddAdjustment opens the adjustment page; the second, carrying a payload, saves
        // +20 with a note.
        phone.Command("AddAdjustment {\"value\":20,\"note\":\"Good week\"}");
        phone.Command("CashInToken " + trip);

        Assert.Equal("Park trip", Js.Last(phone, "renderTokenReinforcersJson")[0].GetProperty("reinforcer").GetString());
        var ledger = Js.Last(phone, "tokenLedgerSetJson").EnumerateArray().Select(t => (t.GetProperty("value").GetInt32(), t.GetProperty("tokenBalance").GetInt32()));
        // The ledger lists the newest entry first. The 5 earns 1 (balance 1), the adjustment adds
        // 20 (1 + 20 = 21), and cashing in the 12-token trip takes 12 (21 − 12 = 9).
        Assert.Equal(new[] { (-12, 9), (20, 21), (1, 1) }, ledger);
        Assert.Equal("JS setTokenBalance(9);", phone.Output.Last());
    }

    [Fact]
    public async Task TodaysRemindersOpenTheirPages()
    {
        var phone = _backend.SignedInPhone();
        var (routine, _) = await Schedule();
        var fct = new Fct { id = Guid.NewGuid(), childId = AppState.SelectedChildId, targetedBehavior = "Grabbing" };
        await App.Repo.FctSave(fct);
        var ts = new Ts { id = Guid.NewGuid(), childId = AppState.SelectedChildId, tsName = "Wash hands" };
        await App.Repo.TsSave(ts);
        // Routine practice reminder; GoToReminder 103:1 below addresses it by this type and
        // number.
        await App.Repo.NotificationSave(new Notification { type = 103, number = 1, routineId = routine, isActive = true });
        await Reward("Sticker", routine);
        phone.Command("Reminders");
        phone.Command("RemindersGet");
        var data = Js.Last(phone, "dataLoadedJson");
        var opened = new List<string>();
        // Each pair is an opening command and the load command, if any, sent once the page is on
        // top. The page type is recorded before the load, and :back leaves the page before the
        // next pair.
        foreach (var (hook, load) in new[] { ("GoToFct " + fct.id, ""), ("GoToTs " + ts.id, ""), ("CheckInToday", ""),
                                             ("GoToReminder 103:1", "ReminderGet"), ("RewardReminders", "ReinforcersGet") })
        {
            phone.Command(hook);
            opened.Add(phone.Top.GetType().Name);
            phone.Command(load);
            phone.Command(":back");
        }

        // FCT and TS reminders carry the entity's id as entityId.
        Assert.Equal(new[] { fct.id.ToString(), ts.id.ToString() }, new[] { data.GetProperty("fcts")[0].Id("entityId"), data.GetProperty("tss")[0].Id("entityId") });
        Assert.Equal(new[] { "FctSessionPage", "TsSessionPage", "CheckInPage", "PracticeReminderPage", "ReinforcerViewPage" }, opened);
        // The practice reminder page's data names the Morning routine.
        Assert.Contains(phone.Output, l => l.StartsWith("JS dataLoadedJson(") && l.Contains("\"routineName\":\"Morning\""));
        // The last load, from the reward reminders page, lists the Sticker reward tied to the
        // routine.
        Assert.Equal("Sticker", Js.Last(phone, "dataLoadedJson")[0].GetProperty("reinforcer").GetString());
    }

    [Fact]
    public async Task ARewardNotificationShowsEveryRewardOfTodayOrOneRoutines()
    {
        var phone = _backend.SignedInPhone();
        var (morning, _) = await Schedule();
        var bedtime = await Js.Routine("Bedtime", "Bath");
        await Reward("Sticker", morning);
        await Reward("Story", bedtime);
        var shown = new List<int>();
        // reward:* shows the rewards of every routine today, two here; reward: followed by a
        // routine id shows only that routine's single reward.
        foreach (var action in new[] { "reward:*", "reward:" + bedtime })
        {
            phone.Command(":push " + action);
            phone.Command("ReinforcersGet");
            shown.Add(Js.Last(phone, "dataLoadedJson").GetArrayLength());
            phone.Command(":back");
        }

        Assert.Equal(new[] { 2, 1 }, shown);
    }

    [Fact]
    public async Task ARewardIsGotWhenItsActivityOrItsWholeRoutineScoresFive()
    {
        _backend.SignedInPhone();
        var child = AppState.SelectedChildId;
        var (routine, acts) = await Schedule();
        var today = DateTime.Today;
        await Reward("Sticker", activity: acts[0]);
        await Reward("Story", routine);
        // The Sticker reward depends on the first activity, which scores 5; the second activity
        // scores 3. The Story reward depends on the whole routine, so at this point one reward of
        // two is got.
        await App.Repo.CheckInSave(new CheckIn { childId = child, date = today, routineId = routine, activityId = acts[0], value = 5 }, "Ann", 1);
        await App.Repo.CheckInSave(new CheckIn { childId = child, date = today, routineId = routine, activityId = acts[1], value = 3 }, "Ann", 1);
        var full = await App.Repo.RewardStatusForDate(child, today);
        // Saving the routine itself as 5 makes the routine-level Story reward got as well, two of
        // two.
        await App.Repo.CheckInLightRoutineSave(new CheckInRoutine { childId = child, date = today, routineId = routine, value = 5 }, "Ann");

        Assert.Equal((2, 1), (full.reinforcers, full.got));
        var status = await App.Repo.RewardStatusForDate(child, today);
        Assert.Equal((2, 2), (status.reinforcers, status.got));
        // The previous day has no check-ins, so nothing is got.
        Assert.Equal(0, (await App.Repo.RewardStatusForDate(child, today.AddDays(-1))).got);
    }

    [Fact]
    public async Task RecountingADayReplacesItsTokensAndTurningTokensOffClearsThem()
    {
        _backend.SignedInPhone();
        var child = AppState.SelectedChildId;
        var (routine, acts) = await Schedule();
        var settings = new RewardsSettingsData { childId = child, useToken = true };
        await App.Repo.RewardsSettingsSave(settings);
        // First count: one activity at 5 gives the day an entry of 1 token; the +20 adjustment
        // then brings the balance to 21.
        await App.Repo.CheckInSave(new CheckIn { childId = child, date = DateTime.Today, routineId = routine, activityId = acts[0], value = 5 }, "Ann", 2);
        await App.Repo.CheckInTokenCalculate(child, DateTime.Today);
        await App.Repo.ChildTokenLedgerAddAdjustment(child, 20, "Good week");
        // Scoring the second activity and recounting replaces the day's entry with 2 rather than
        // adding a new one. The adjustment's balance is worked out from it again: 2 + 20 = 22.
        await App.Repo.CheckInSave(new CheckIn { childId = child, date = DateTime.Today, routineId = routine, activityId = acts[1], value = 5 }, "Ann", 2);
        await App.Repo.CheckInTokenCalculate(child, DateTime.Today);

        var ledger = (await App.Repo.GetTokenLedger(child)).Select(t => (t.value, t.tokenBalance));
        Assert.Equal(new[] { (20, 22), (2, 2) }, ledger);
        // Switching tokens off clears the balance and every ledger entry.
        settings.useToken = false;
        await App.Repo.RewardsSettingsSave(settings);
        Assert.Equal(0, await App.Repo.ChildTokenBalanceGet(child));
        Assert.Empty(await App.Repo.GetTokenLedger(child));
    }
}
