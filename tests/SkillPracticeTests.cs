/*
 * Exercises the skill-practice screens of the simulated phone: FCT goals and their sessions, and
 * task sequences with their steps and sessions. Each test signs in, opens a tab and sends the
 * commands the web page would send. It then reads the answers back through phone.Json, which gives
 * the JSON passed to a named JavaScript callback. Results are checked in what the pages render,
 * directly in App.Repo, and once on the server through a second device of the same account.
 * Sent.Confirm answers delete confirmations, and ":decline" makes the next confirmation answer no.
 */
using System.Text.Json.Nodes;
using AttendMobile.Models;
using Device;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class SkillPracticeTests
{
    readonly Backend _backend;
    public SkillPracticeTests(Backend backend) { _backend = backend; }

    [Fact]
    public async Task FctGoalsAreAddedWithTheirSkillEditedAndDeleted()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("Fcts");
        // AddFCT opens an empty goal whose app-generated id is read back with GetFCT.
        phone.Command("AddFCT");
        phone.Command("GetFCT");
        var id = (string)phone.Json("fctLoadedJson")["fct"]["id"];
        // This JSON has no closing brace, so a DeserializeMhData alert is expected and nothing is
        // saved, as the single goal left at the end shows.
        phone.Command("SaveFCT {\"targetedBehavior\":\"Hitting\"");
        Assert.Contains(phone.Output, l => l.StartsWith("ALERT Error In DeserializeMhData"));
        // communicationSkill is saved with the goal, and the end of the test expects the value 2
        // on the selected child too.
        phone.Command($"SaveFCT {{\"id\":\"{id}\",\"childId\":{AppState.SelectedChildId},\"targetedBehavior\":\"Hitting\",\"communicationStrategy\":\"Say help\",\"communicationSkill\":2}}");
        phone.Command("AddFCT");
        // The second goal has a fixed id so that it can be opened and deleted later.
        phone.Command($"SaveFCT {{\"id\":\"aaaaaaaa-0000-0000-0000-000000000002\",\"childId\":{AppState.SelectedChildId},\"targetedBehavior\":\"Yelling\",\"communicationSkill\":2}}");
        phone.Command("EditFCT " + id);
        phone.Command("GetFCT");
        Assert.Equal("Say help", (string)phone.Json("fctLoadedJson")["fct"]["communicationStrategy"]);
        phone.Command($"SaveFCT {{\"id\":\"{id}\",\"childId\":{AppState.SelectedChildId},\"targetedBehavior\":\"Hitting others\",\"communicationStrategy\":\"Say help please\",\"communicationSkill\":2}}");
        phone.Command("EditFCT aaaaaaaa-0000-0000-0000-000000000002");
        // After the decline, the first delete leaves the goal and the edit page in place, as the
        // check below shows; the repeated delete then goes through.
        phone.Command(":decline");
        phone.Command("DeleteFCTConfirm " + Sent.Confirm);
        Assert.Equal("FctEditPage", phone.Top.GetType().Name);
        phone.Command("DeleteFCTConfirm " + Sent.Confirm);
        phone.Command("GetFCTS");

        // Only the first goal remains, carrying its edited behavior text.
        var fct = Assert.Single(phone.Json("dataLoadedJson")["fcts"].AsArray());
        Assert.Equal("Hitting others", (string)fct["targetedBehavior"]);
        Assert.Equal(2, (await App.Repo.ChildGetSelected()).communicationSkill);
    }

    [Fact]
    public async Task FctSessionsAreRecordedWithTrialsEditedPagedAndDeleted()
    {
        var phone = _backend.SignedInPhone();
        // The goal is saved straight into the repository so that the session pages have one to
        // pick.
        await App.Repo.FctSave(new Fct { id = Guid.NewGuid(), childId = AppState.SelectedChildId, targetedBehavior = "Hitting" });
        phone.Command(":tab 3");
        phone.Command("FctSessions");
        // Without an id, FctSessionNew leads to the goal list; with the goal's id it starts a
        // session.
        phone.Command("FctSessionNew");
        phone.Command("GetFCTS");
        phone.Command("FctSessionNew " + phone.Json("dataLoadedJson")["fcts"][0]["id"]);
        phone.Command("GetFctSession");
        var session = phone.Json("fctSessionDataSetJson")["fctSession"].AsObject();
        // The counts match the details below: one unsuccessful ("u") attempt and two independent
        // ("i") attempts.
        session["unsuccessful"] = 1; session["successfulIndependent"] = 2;
        phone.Command($"SaveFCT {{\"fctSession\":{session.ToJsonString()},\"fctSessionDetails\":[{{\"attemptNumber\":1,\"value\":\"u\"}},{{\"attemptNumber\":2,\"value\":\"i\"}},{{\"attemptNumber\":3,\"value\":\"i\"}}]}}");
        phone.Command("FctSession " + session["id"]);
        phone.Command("GetFctSession");
        Assert.Equal(3, phone.Json("fctSessionDataSetJson")["fctSessionDetails"].AsArray().Count);
        session["unsuccessful"] = 0;
        // The edit sends two independent attempts and no unsuccessful one. The repository must
        // then hold exactly two details, so the stored details are replaced instead of added to.
        phone.Command($"SaveFCT {{\"fctSession\":{session.ToJsonString()},\"fctSessionDetails\":[{{\"attemptNumber\":1,\"value\":\"i\"}},{{\"attemptNumber\":2,\"value\":\"i\"}}]}}");

        var row = Assert.Single(phone.Json("renderFctSessionsJson").AsArray());
        Assert.Equal(0, (int)row["unsuccessful"]);
        Assert.Equal(2, (await App.Repo.FctSessionDetailsGet((Guid)session["id"])).Count);
        // The single session sits on page 0, so page 1 renders empty; PrevPage goes back before
        // the delete.
        phone.Command("NextPage");
        Assert.Equal("JS renderFctSessionsJson(1, '[]');", phone.Output.Last());
        phone.Command("PrevPage");
        phone.Command("FctSession " + session["id"]);
        phone.Command("DeleteSession " + Sent.Confirm);
        // Only JS lines are searched, and after the delete page 0 must render empty.
        Assert.Equal("JS renderFctSessionsJson(0, '[]');", phone.Output.Last(l => l.StartsWith("JS ")));
    }

    [Fact]
    public void TaskSequencesAreAddedWithStepsEditedAndDeleted()
    {
        // A fresh email gives this test its own account, which a second device can then sign in
        // to.
        var email = $"t{Guid.NewGuid():N}@example.org";
        var phone = _backend.SignedInPhone(email: email);
        phone.Command(":tab 1");
        phone.Command("Tss");
        phone.Command("GetTSS");
        phone.Command("AddTS");
        phone.Command("GetTS");
        var id = (string)phone.Json("tsLoadedJson")["ts"]["id"];
        phone.Command($"SaveTS {{\"id\":\"{id}\",\"childId\":{AppState.SelectedChildId},\"tsName\":\"Brush teeth\",\"steps\":[{{\"number\":1,\"text\":\"Wet brush\"}},{{\"number\":2,\"text\":\"Brush\"}}]}}");
        phone.Command("AddTS");
        phone.Command($"SaveTS {{\"id\":\"bbbbbbbb-0000-0000-0000-000000000002\",\"childId\":{AppState.SelectedChildId},\"tsName\":\"Get dressed\",\"steps\":[{{\"number\":1,\"text\":\"Shirt\"}}]}}");
        // SyncAgain sends both new sequences to the server before the edit.
        Local.SyncAgain(phone);
        phone.Command("EditTS " + id);
        phone.Command("GetTS");
        Assert.Equal(2, phone.Json("tsLoadedJson")["ts"]["steps"].AsArray().Count);
        phone.Command($"SaveTS {{\"id\":\"{id}\",\"childId\":{AppState.SelectedChildId},\"tsName\":\"Brush teeth\",\"steps\":[{{\"number\":1,\"text\":\"Wet brush\"}},{{\"number\":2,\"text\":\"Rinse\"}}]}}");
        Local.SyncAgain(phone);
        phone.Command("EditTS " + id);
        phone.Command("GetTS");
        Assert.Equal("Rinse", (string)phone.Json("tsLoadedJson")["ts"]["steps"][1]["text"]);
        // A second device of the same account pulls the data, and this sequence's steps, sorted by
        // number, must be exactly the two edited ones with no older copy of the second step.
        var steps = new OtherDevice(_backend, email).Sync(new JsonObject())["tsSteps"].AsArray().Where(s => (string)s["tsId"] == id);
        Assert.Equal(new[] { "Wet brush", "Rinse" }, steps.OrderBy(s => (int)s["number"]).Select(s => (string)s["text"]));
        // Deleting from the edit page returns to the list, whose newest data holds only the second
        // sequence.
        phone.Command("DeleteTSConfirm " + Sent.Confirm);

        var ts = Assert.Single(phone.Json("dataLoadedJson")["tss"].AsArray());
        Assert.Equal("Get dressed", (string)ts["tsName"]);
    }

    [Fact]
    public async Task TaskSequenceSessionsKeepOneValuePerStepWhenEdited()
    {
        var phone = _backend.SignedInPhone();
        var tsId = Guid.NewGuid();
        await App.Repo.TsSave(new Ts { id = tsId, childId = AppState.SelectedChildId, tsName = "Brush teeth" });
        // Three numbered steps are stored directly for the new sequence.
        for (var n = 1; n <= 3; n++) await App.Repo.TsStepSave(new TsStep { id = Guid.NewGuid(), tsId = tsId, number = n, text = "step " + n });
        phone.Command(":tab 3");
        phone.Command("TsSessions");
        phone.Command("TsSessionNew");
        phone.Command("GetTSS");
        phone.Command("TsSessionNew " + tsId);
        phone.Command("GetTsSession");
        var data = phone.Json("tsSessionDataSetJson");
        Assert.True((bool)data["promptsEnabled"]);
        var session = data["tsSession"].AsObject();
        // Builds the steps array for a save. Each value gets its 1-based number, and only "inp"
        // gets the prompt "verbal"; Steps("i", "inp") gives step 1 "i" with no prompt and step 2
        // "inp" with "verbal".
        string Steps(params string[] values) => "[" + string.Join(",", values.Select((v, i) =>
            $"{{\"tsSessionId\":\"{session["id"]}\",\"number\":{i + 1},\"value\":\"{v}\",\"prompts\":\"{(v == "inp" ? "verbal" : "")}\"}}")) + "]";
        phone.Command($"SaveTS {{\"tsSession\":{session.ToJsonString()},\"steps\":{Steps("i", "inp", "ni")}}}");
        phone.Command("TsSession " + session["id"]);
        phone.Command("GetTsSession");
        // The edit rewrites all three steps, and the checks below expect one stored value per
        // step, not six rows.
        phone.Command($"SaveTS {{\"tsSession\":{session.ToJsonString()},\"steps\":{Steps("i", "i", "inp")}}}");

        Assert.Single(phone.Json("renderTsSessionsJson").AsArray());
        Assert.Equal(new[] { "i", "i", "inp" }, (await App.Repo.TsSessionStepsGet((Guid)session["id"])).Select(s => s.value));
        var perStep = await App.Repo.CD_TsSessionsStepsGet(tsId);
        // Completion counts follow the edited values only: steps 1 and 2 are "i" and step 3 is
        // "inp", giving 1, 1, 0.
        Assert.Equal(new[] { 1, 1, 0 }, perStep.Select(s => s.completedIndependently));
        // A single "verbal" entry means the prompt from the first save, on step 2, did not survive
        // the edit.
        Assert.Equal(new[] { "verbal" }, (await App.Repo.CD_TsPromptsGet(tsId)).Select(p => p.prompts));
        phone.Command("TsSession " + session["id"]);
        phone.Command("DeleteSession " + Sent.Confirm);
        Assert.Equal("JS renderTsSessionsJson(0, '[]');", phone.Output.Last(l => l.StartsWith("JS ")));
    }
}
