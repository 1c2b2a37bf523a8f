/*
 * Runs end-to-end scenarios for the tools whose hooks start with Tc, plus the red and green list
 * tool, on a signed-in simulated phone. Each scenario sends hooks in the order a page expects,
 * usually an open hook, then LoadData, then a save. It reads back the JSON the page pushed through
 * calls such as dataLoadedJson. Some scenarios also check the outcome through App.Repo, or through
 * a second OtherDevice that syncs the same account from the backend.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class TcToolTests
{
    readonly Backend _backend;
    public TcToolTests(Backend backend) { _backend = backend; }

    [Fact]
    public async Task ABehaviourContractIsSetUpScoredAndDeletedWithItsReminder()
    {
        // A fresh random email per run gives this account no earlier data, so the second device's
        // sync sees only what this test saved.
        var email = $"c{Guid.NewGuid():N}@example.org";
        var phone = _backend.SignedInPhone(email: email);
        phone.Command(":tab 1");
        phone.Command("TcBehContract");
        phone.Command("LoadData");
        phone.Command("TcBehContractAdd");
        phone.Command("LoadData");
        // The contract comes from the second LoadData after TcBehContractAdd, and its id ties the
        // reminder and every later command to this contract.
        var bc = phone.Json("dataLoadedJson")["behaviorContract"].AsObject();
        var id = (Guid)bc["id"];
        // Save replaces the step list and numbers the steps from 1. For example, Save(true,
        // "Start", "Plan", "Check", "Finish") gives sortOrders 1 to 4. It then builds a
        // SaveBehContract command that carries the contract and a single reminder, whose entityId
        // is the contract id and whose isActive follows remind.
        string Save(bool remind, params string[] steps)
        {
            bc["steps"]["listItems"] = new JsonArray(steps.Select((s, i) => (JsonNode)new JsonObject { ["itemValue"] = s, ["sortOrder"] = i + 1 }).ToArray());
            return $"SaveBehContract {{\"behaviorContract\":{bc.ToJsonString()},\"notifications\":[{{\"type\":30,\"entityId\":\"{id}\",\"isActive\":{(remind ? "true" : "false")},\"time\":480}}]}}";
        }
        bc["behavior"] = "Homework"; bc["reward"] = "Park";
        phone.Command(Save(true, "Start", "Plan", "Check", "Finish"));
        // Local.SyncAgain is called after each save so the backend holds the change before the
        // next step reads it.
        Local.SyncAgain(phone);
        phone.Command("BehContractEdit " + id);
        phone.Command("LoadData");
        Assert.True((bool)phone.Json("dataLoadedJson")["notifications"][0]["isActive"]);
        // The contract is re-read after reopening it, so the second save edits the stored steps
        // (now carrying their ids) instead of the unsaved copy.
        bc = phone.Json("dataLoadedJson")["behaviorContract"].AsObject();
        phone.Command(Save(true, "Start", "Check", "Finish"));
        Local.SyncAgain(phone);
        // A second device syncing the same account must see only Start, Check and Finish under the
        // steps list id, ordered by sortOrder. This shows the removed "Plan" step did not survive
        // on the server.
        var items = new OtherDevice(_backend, email).Sync(new JsonObject())["childListItems"].AsArray();
        Assert.Equal(new[] { "Start", "Check", "Finish" }, items.Where(i => (string)i["childListId"] == (string)bc["steps"]["id"])
            .OrderBy(i => (int)i["sortOrder"]).Select(i => (string)i["itemValue"]));

        phone.Command(":tab 2");
        phone.Command("TcBehContractTrack");
        phone.Command("TcBehContractSessions " + id);
        foreach (var steps in new[] { "1,2", "1,2,3" })
        {
            phone.Command("TcBehContractScoreNew");
            phone.Command("LoadData");
            // Every new score form must load the three remaining steps, not the four from the
            // first save.
            Assert.Equal(3, phone.Json("dataLoadedJson")["behaviorContract"]["steps"]["listItems"].AsArray().Count);
            // The date's day comes from the step string's length, so "1,2" (length 3) is scored on
            // day 03 with no reward. "1,2,3" (length 5) is scored on day 05 with the reward given.
            phone.Command($"SaveBehContractScore {{\"tcBehaviorContractId\":\"{id}\",\"sessionDateTime\":\"2026-03-0{steps.Length}T18:00:00\",\"completedSteps\":\"{steps}\",\"rewardGiven\":{(steps.Length > 3 ? "true" : "false")}}}");
        }
        var sessions = phone.Json("dataLoadedJson").AsArray();
        // Sessions come back newest first, so the day-05 session "1,2,3" comes before "1,2".
        Assert.Equal(new[] { "1,2,3", "1,2" }, sessions.Select(s => (string)s["completedSteps"]));
        // Opening sessions[1] loads "1,2", deleting it and going back must leave the contract's
        // numSessions at 1.
        phone.Command("TcBehContractScore " + sessions[1]["id"]);
        phone.Command("LoadData");
        Assert.Equal("1,2", (string)phone.Json("dataLoadedJson")["behaviorContractSession"]["completedSteps"]);
        phone.Command("DeleteBcs " + Sent.Confirm);
        phone.Command(":back");
        Assert.Equal(1, (int)phone.Json("dataLoadedJson")[0]["numSessions"]);

        phone.Command(":tab 1");
        phone.Command("BehContractEdit " + id);
        // ":decline" is queued before the two deletes. The first DeleteBc therefore meets a
        // refused prompt, and only the second removes the contract, which the empty list pushed
        // afterwards confirms.
        phone.Command(":decline");
        phone.Command("DeleteBc " + Sent.Confirm);
        phone.Command("DeleteBc " + Sent.Confirm);
        Assert.Equal("JS dataLoadedJson('[]');", phone.Output.Last(l => l.StartsWith("JS ")));
        // Deleting the contract must also mark the reminder stored for its id as deleted.
        Assert.True((await App.Repo.NotificationGetForEntitiy(id)).isDeleted);
    }

    [Fact]
    public async Task AnEarnChartsReminderGoesOffWhenAllThreeRewardsAreGiven()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("TcEarns");
        phone.Command("TcEarnSetupNew");
        phone.Command("LoadData");
        var earn = phone.Json("dataLoadedJson")["earn"].AsObject();
        // A new earn chart starts with star targets 3, 5 and 7.
        Assert.Equal(new[] { 3, 5, 7 }, new[] { "stars1", "stars2", "stars3" }.Select(s => (int)earn[s]));
        var id = (Guid)earn["id"];
        earn["behavior"] = "Bedtime"; earn["reward1"] = "Sticker"; earn["reward2"] = "Story"; earn["reward3"] = "Zoo"; earn["isActive"] = true;
        phone.Command($"SaveEarn {{\"earn\":{earn.ToJsonString()},\"notifications\":[{{\"type\":40,\"number\":1,\"entityId\":\"{id}\",\"isActive\":true,\"time\":1200}}]}}");

        phone.Command(":tab 2");
        phone.Command("TcEarnTrack");
        // The chart is scored twice. After the first score, with only rewardGiven1 set, the
        // reminder stays active. After the second, with rewards 1 to 3 set, it must have turned
        // off.
        foreach (var given in new[] { 1, 3 })
        {
            phone.Command("TcEarnScore " + id);
            phone.Command("LoadData");
            earn = phone.Json("dataLoadedJson").AsObject();
            for (var r = 1; r <= given; r++) earn["rewardGiven" + r] = true;
            phone.Command("SaveEarnScore " + earn.ToJsonString());
            Assert.Equal(given == 1, (await App.Repo.NotificationGetForEntitiy(id)).isActive);
        }
        // The list refreshed after the last score must show the third reward as given.
        Assert.True((bool)phone.Json("dataLoadedJson")[0]["rewardGiven3"]);
        phone.Command("TcEarnSetup " + id);
        phone.Command(":decline");
        phone.Command("DeleteEarn " + Sent.Confirm);
        phone.Command("DeleteEarn " + Sent.Confirm);
        Assert.Equal("JS dataLoadedJson('[]');", phone.Output.Last(l => l.StartsWith("JS ")));
    }

    [Fact]
    public void IncentivesAreAddedEditedAndDeleted()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("TcIncentive");
        phone.Command("GetIncentives");
        // Incentive builds the JSON for one incentive. Its digit n supplies both the last
        // character of a fixed id and the type, so each n maps to one stable id the edit and
        // delete hooks can name.
        string Incentive(int n, string name) => $"{{\"id\":\"dddddddd-0000-0000-0000-00000000000{n}\",\"childId\":{AppState.SelectedChildId},\"type\":{n},\"reinforcer\":\"{name}\",\"isActive\":true}}";
        phone.Command("TcIncentiveAdd");
        phone.Command("Save " + Incentive(1, "Extra story"));
        phone.Command("TcIncentiveAdd");
        phone.Command("Save " + Incentive(2, "Park trip"));
        // Editing incentive 1 must load its saved name before the renamed copy is saved over it.
        phone.Command("TcIncentiveEdit dddddddd-0000-0000-0000-000000000001");
        phone.Command("GetIncentive");
        Assert.Equal("Extra story", (string)phone.Json("dataLoadedJson")["reinforcer"]);
        phone.Command("Save " + Incentive(1, "Two stories"));
        phone.Command("TcIncentiveEdit dddddddd-0000-0000-0000-000000000002");
        // The first delete of incentive 2 is declined, and the second removes it. That leaves only
        // the renamed incentive 1 in the list.
        phone.Command(":decline");
        phone.Command("TcDeleteIncentive " + Sent.Confirm);
        phone.Command("TcDeleteIncentive " + Sent.Confirm);

        var incentive = Assert.Single(phone.Json("dataLoadedJson").AsArray());
        Assert.Equal("Two stories", (string)incentive["reinforcer"]);
    }

    [Fact]
    public void CaregiverCheckInsAreRecordedAndListedNewestFirst()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 2");
        phone.Command("TcCaregiverCheckIn");
        phone.Command("LoadData");
        var first = phone.Json("dataLoadedJson").AsObject();
        // The first check-in is dated 08:00 with stress level 4, so it must sort after the second
        // one, which is dated 20:00.
        first["dateAndTime"] = "2026-03-04T08:00:00"; first["stressLevel"] = 4;
        phone.Command("SaveCaregiverCheckIn " + first.ToJsonString());
        phone.Command(":tab 3");
        phone.Command("TcCaregiverCiHistory");
        phone.Command("GetCheckIns");
        phone.Command("TcCaregiverCheckIn");
        phone.Command("LoadData");
        // When the check-in form is loaded a second time, the first argument pushed to
        // dataLoadedJson must be true.
        Assert.StartsWith("JS dataLoadedJson(true,", phone.Output.Last());
        var second = phone.Json("dataLoadedJson").AsObject();
        // A text stressLevel cannot be read as the expected type. The save must fail with an
        // alert, and the same check-in then succeeds once the value is the number 2.
        second["dateAndTime"] = "2026-03-04T20:00:00"; second["stressLevel"] = "high";
        phone.Command("SaveCaregiverCheckIn " + second.ToJsonString());
        Assert.StartsWith("ALERT Error In DeserializeMhData", phone.Output.Last());
        second["stressLevel"] = 2;
        phone.Command("SaveCaregiverCheckIn " + second.ToJsonString());

        // The history pushed after saving lists newest first, so stress levels read 2 and then 4.
        Assert.Equal(new[] { 2, 4 }, phone.Json("dataLoadedJson").AsArray().Select(c => (int)c["stressLevel"]));
        phone.Command("CheckInView " + first["id"]);
        phone.Command("LoadData");
        Assert.Equal(4, (int)phone.Json("dataLoadedJson")["stressLevel"]);
        phone.Command("CloseView");
        // Asking for the next page of history returns page 1 with an empty array.
        phone.Command("NextPage");
        Assert.Equal("JS dataLoadedJson(1, '[]');", phone.Output.Last());
    }

    [Fact]
    public void YouthCheckInsAreRecordedForADayAndOpenedFromTheHistory()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 2");
        phone.Command("TcYouthCheckIn");
        phone.Command("GetYouthCheckInForDate");
        // A day with no youth check-in loads 'null' alongside today's date.
        Assert.Equal($"JS dataLoadedJson('null', '{DateTime.Today:yyyy-MM-dd}');", phone.Output.Last());
        phone.Command("SaveYouthCheckIn {\"cb1\":true,\"cb3\":true}");
        phone.Command(":tab 3");
        phone.Command("TcYouthCiHistory");
        // A check-in for a past date can be opened and saved from the history page.
        phone.Command("CheckInView 2020-03-02");
        phone.Command("SaveYouthCheckIn {\"youthDeclined\":true}");

        var days = phone.Json("dataLoadedJson").AsArray();
        // The history lists days newest first: today, then the past date.
        Assert.Equal(new[] { DateTime.Today, new DateTime(2020, 3, 2) }, days.Select(d => (DateTime)d["date"]));
        phone.Command("CheckInView " + days[0]["date"]);
        phone.Command("GetYouthCheckInForDate");
        Assert.True((bool)phone.Json("dataLoadedJson")["cb3"]);
        phone.Command("CloseView");
        Assert.Equal("TcYouthCiHistoryPage", phone.Top.GetType().Name);
    }

    [Fact]
    public void PowerStrugglesLoggedFromTheAttendTabAreKeptApart()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 2");
        foreach (var behavior in new[] { "Homework fight", "Screen time fight" })
        {
            phone.Command("TcPowerStruggle");
            phone.Command("LoadData");
            var ps = phone.Json("dataLoadedJson").AsObject();
            Assert.True((bool)ps["isNew"]);
            // The hour is built from the behavior text's length modulo 10. "Homework fight" (14)
            // gives 14:00, and "Screen time fight" (17) gives 17:00, so the two records get
            // distinct start times.
            ps["behavior"] = behavior; ps["startDateTime"] = $"2026-03-04T1{behavior.Length % 10}:00:00"; ps["rebuild"] = "hug";
            phone.Command("SaveTcPowerStruggle " + ps.ToJsonString());
        }
        phone.Command(":tab 3");
        phone.Command("TcPowerStruggles");
        phone.Command("LoadData");

        var list = phone.Json("dataLoadedJson").AsArray();
        // Both struggles logged from the Attend tab must show up as separate entries. The first
        // one opened must keep its rebuild text, and closing the view returns to the list page.
        Assert.Equal(2, list.Count);
        phone.Command("TcPowerStruggleView " + list[0]["id"]);
        phone.Command("LoadData");
        Assert.Equal("hug", (string)phone.Json("dataLoadedJson")["rebuild"]);
        phone.Command("CloseView");
        Assert.Equal("TcPowerStrugglesTrackPage", phone.Top.GetType().Name);
    }

    [Fact]
    public void InvSuitItemsAreAddedToTheRedAndGreenListsEditedAndDeleted()
    {
        var email = $"i{Guid.NewGuid():N}@example.org";
        var phone = _backend.SignedInPhone(email: email);
        phone.Command(":tab 1");
        phone.Command("TcInvSuit");
        phone.Command("GetChildInvSuit");
        // Before anything is added, the red list is pushed as 'null'.
        Assert.Equal("JS redBallsJson('null');", phone.Output.First(l => l.StartsWith("JS redBallsJson(")));
        var ids = new List<string>();
        foreach (var (list, value) in new[] { ("Red", "Yelling"), ("Red", "Slamming doors"), ("Green", "Shared toys") })
        {
            phone.Command($"Add{list}Ball");
            phone.Command("LoadChildListItem");
            var item = phone.Json("dataLoadedJson")["childListItem"].AsObject();
            item["itemValue"] = value;
            ids.Add((string)item["id"]);
            phone.Command("ChildListItemSave " + item.ToJsonString());
        }
        // The two red items get sortOrders 9999 and 10000, and the green item is kept on the other
        // list.
        Assert.Equal(new[] { 9999, 10000 }, phone.Json("redBallsJson")["listItems"].AsArray().Select(i => (int)i["sortOrder"]));
        Local.SyncAgain(phone);
        phone.Command("EditRedBall " + ids[0]);
        phone.Command("LoadChildListItem");
        var edited = phone.Json("dataLoadedJson")["childListItem"].AsObject();
        edited["itemValue"] = "Yelling loud";
        phone.Command("ChildListItemSave " + edited.ToJsonString());
        phone.Command("EditRedBall " + ids[1]);
        phone.Command("LoadChildListItem");
        phone.Command(":decline");
        // The declined prompt blocks the first delete, and the second removes the second red item.
        // That leaves the edited red item and the untouched green item, one on each list.
        phone.Command("DeleteBall " + Sent.Confirm);
        phone.Command("DeleteBall " + Sent.Confirm);

        Assert.Equal("Yelling loud", (string)Assert.Single(phone.Json("redBallsJson")["listItems"].AsArray())["itemValue"]);
        Assert.Equal("Shared toys", (string)Assert.Single(phone.Json("greenBallsJson")["listItems"].AsArray())["itemValue"]);
        Local.SyncAgain(phone);
        // A second device syncing the account must get exactly the two surviving item values. They
        // are sorted here, so the check does not depend on the order the server returns.
        var items = new OtherDevice(_backend, email).Sync(new JsonObject())["childListItems"].AsArray();
        Assert.Equal(new[] { "Shared toys", "Yelling loud" }, items.Select(i => (string)i["itemValue"]).Order());
    }
}
