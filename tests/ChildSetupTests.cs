/*
 * Exercises the child-setup pages: behaviours, reminders, routines and their activities, the
 * visual schedule, strategies and the time-out plan. Each test signs in a new parent and sends
 * page commands. It reads back the JSON the app passed to the page's script functions, the last
 * call of a given function each time. Where the app picks an id for a new item, the test reads it
 * from the page's data and writes it into a JSON template with Saved before saving. Js.Routine and
 * the last test bypass the pages and write through App.Repo, for setups the pages are not under
 * test for.
 */
using System.Text.Json;
using AttendMobile.Models;
using AttendMobile.StubServer;
using Device;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AttendMobile.Tests;

/// <summary>Reads back what the app's scripts handed to the page.</summary>
static class Js
{
    /// <summary>The JSON in quotes of the last script that called fn.</summary>
    public static JsonElement Last(Phone phone, string fn) => JsonSerializer.SerializeToElement(phone.Json(fn));

    /// <summary>
    /// Reads a string property, "id" unless another name is given; used for ids the app sends as
    /// strings.
    /// </summary>
    public static string Id(this JsonElement e, string name = "id") => e.GetProperty(name).GetString();

    /// <summary>A routine for every day with the given activities, as the schedule pages save them.</summary>
    public static async Task<Guid> Routine(string name, params string[] activities)
    {
        // The new routine's id is chosen here and returned so that activities and reminders can
        // point at it.
        var id = Guid.NewGuid();
        // The routine goes to AppState.SelectedChildId, so a phone must already be signed in.
        await App.Repo.RoutineSave(new RoutineEdit
        {
            routineId = id, childId = AppState.SelectedChildId, name = name, isWeekday = true, isWeekend = true,
            weekdayStartTime = 420, weekdayEndTime = 480, weekendStartTime = 480, weekendEndTime = 540, makeActive = true,
        });
        // Activities get display orders 1, 2, ... in argument order, e.g. ("Breakfast", "Get
        // dressed") gives 1 and 2.
        for (int i = 0; i < activities.Length; i++)
            await App.Repo.ActivitySave(new ActivityEdit
            {
                activityId = Guid.NewGuid(), routineId = id, name = activities[i], isWeekday = true, isWeekend = true,
                displayOrder = i + 1, makeActive = true,
            });
        return id;
    }
}

[Collection("app")]
public class ChildSetupTests
{
    readonly Backend _backend;
    public ChildSetupTests(Backend backend) { _backend = backend; }

    /// <summary>
    /// Swaps only the quoted placeholder "ID" for the id: Saved("{\"id\":\"ID\"}", "x") gives
    /// {"id":"x"}.
    /// </summary>
    static string Saved(string json, string id) => json.Replace("\"ID\"", "\"" + id + "\"");

    [Fact]
    public void BehavioursAreAddedEditedAndTargeted()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("Behaviors");
        var ids = new List<string>();
        foreach (var (cat, text) in new[] { (1, "Hits"), (2, "Yells") })
        {
            phone.Command("AddBehavior " + cat);
            phone.Command("GetBehaviorForEdit");
            // AddBehavior makes a blank behaviour whose app-chosen id the edit data reports; the
            // save below must reuse it.
            var id = Js.Last(phone, "dataLoadedJson").GetProperty("childBehavior").Id();
            phone.Command("SaveBehavior " + Saved($"{{\"id\":\"ID\",\"childId\":{AppState.SelectedChildId},\"behaviorCategoryId\":{cat},\"behavior\":\"{text}\",\"replacement\":\"Asks\"}}", id));
            // The page's list is told of each saved behaviour through updateBehaviorMobile.
            Assert.Equal(text, Js.Last(phone, "updateBehaviorMobile").GetProperty("behavior").GetString());
            ids.Add(id);
        }
        // Back from an info modal, the last added behaviour is not sent again.
        phone.Command("InfoModal {\"title\":\"Behaviours\"}");
        phone.Command("CloseModal");
        Assert.Equal(2, phone.Output.Count(l => l.StartsWith("JS updateBehaviorMobile(")));
        phone.Command("EditBehavior " + ids[0]);
        phone.Command("closemodal");
        // Closing the edit without saving returns to the behaviours list.
        Assert.Equal("BehaviorsPage", phone.Top.GetType().Name);
        phone.Command("EditBehavior " + ids[0]);
        // Sends only the fields the edit changes; the first behaviour keeps its category and
        // display order.
        phone.Command("SaveBehavior " + Saved("{\"id\":\"ID\",\"behavior\":\"Hits others\",\"replacement\":\"Uses words\"}", ids[0]));
        // The selection list names only the second behaviour, so the first ends up not selected.
        phone.Command("SaveBehaviors " + Saved("{\"behaviorsWithSelected\":[{\"id\":\"ID\",\"isSelected\":true}]}", ids[1]));
        phone.Command("Behaviors");
        phone.Command("GetChildBehaviors");

        Assert.Equal("BehaviorsPage", phone.Top.GetType().Name);
        var rows = Js.Last(phone, "mobleBehaviorsCallback").GetProperty("behaviorsWithSelected").EnumerateArray()
            .Select(b => (b.GetProperty("behavior").GetString(), b.GetProperty("displayOrder").GetInt32(), b.GetProperty("isSelected").GetBoolean()));
        // Display orders follow the order of adding, and the rename and selection both persist.
        Assert.Equal(new[] { ("Hits others", 1, false), ("Yells", 2, true) }, rows);
    }

    [Fact]
    public void RemindersAreSavedAndLeavingUnsavedAsksFirst()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("Notifications");
        phone.Command("GetNotifications");
        phone.Command("EntityDirty");
        // Given before :back, so the alert that leaving raises is answered no.
        phone.Command(":decline");
        phone.Command(":back");
        Assert.StartsWith("ALERT Changes Not Saved", phone.Output.Last());
        Assert.Equal("NotificationsPage", phone.Top.GetType().Name);
        // Three reminders, the last one inactive.
        phone.Command("Save {\"notifications\":[{\"childId\":1,\"type\":103,\"number\":1,\"isActive\":true,\"time\":480},"
            + "{\"childId\":-1,\"type\":10,\"number\":1,\"isActive\":true,\"time\":900},{\"type\":101,\"number\":4,\"isActive\":false}]}");
        phone.Command("TcNotification");
        phone.Command("EntityDirty");
        var alerts = phone.Output.Count(l => l.StartsWith("ALERT"));
        phone.Command("Save {\"notifications\":[{\"type\":201,\"entityId\":\"3f1c2b3a-0001-4a5b-8c9d-000000000001\",\"isActive\":true,\"time\":1000}]}");
        // Saving a dirty page raises no new alert, and this save ends on PlanPage.
        Assert.Equal(alerts, phone.Output.Count(l => l.StartsWith("ALERT")));
        Assert.Equal("PlanPage", phone.Top.GetType().Name);
        phone.Command("Notifications");
        phone.Command("GetNotifications");

        var pks = Js.Last(phone, "dataLoadedJson").GetProperty("notifications").EnumerateArray().Select(n => n.Id("pk"));
        var child = AppState.SelectedChildId;
        // Each key is type×1000+number, then the child id, then the entity GUID in "N" form
        // (Guid.Empty if none): type 103, number 1 gives 103001_{child}_000…0. Active reminders
        // from both saves are listed, the type-103 one under the selected child; the inactive 101
        // is absent.
        Assert.Equal(new[] { "201000_-1_3f1c2b3a00014a5b8c9d000000000001", $"103001_{child}_{Guid.Empty:N}", $"10001_-1_{Guid.Empty:N}" }, pks);
    }

    [Fact]
    public void RoutinesAndTheirActivitiesAreAddedEditedReorderedAndDeleted()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("Schedule");
        var routines = new List<string>();
        foreach (var name in new[] { "Bedtime", "Morning" })
        {
            phone.Command("AddRoutine");
            phone.Command("GetSchedule");
            // The new routine's id is chosen by the app and read from the edit data.
            var id = Js.Last(phone, "dataLoadedJson").GetProperty("routineEdit").Id("routineId");
            phone.Command("SaveSchedule " + Saved($"{{\"routineId\":\"ID\",\"childId\":{AppState.SelectedChildId},\"name\":\"{name}\",\"isWeekday\":true,\"isWeekend\":true,"
                + $"\"weekdayStartTime\":{(name == "Morning" ? 420 : 1140)},\"weekdayEndTime\":1200,\"makeActive\":true}}", id));
            routines.Add(id);
        }
        // After an add, the schedule list's data is flagged as a return from adding.
        Assert.True(Js.Last(phone, "dataLoadedJson").GetProperty("backFromAdd").GetBoolean());
        phone.Command("EditSchedule " + routines[0]);
        // Confirming the delete removes the first routine, Bedtime, leaving only Morning listed.
        phone.Command("DeleteScheduleConfirm {\"title\":\"Delete\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");
        Assert.Equal(new[] { "Morning" }, Js.Last(phone, "dataLoadedJson").GetProperty("routineEdits").EnumerateArray().Select(r => r.GetProperty("name").GetString()));

        phone.Command("Activities " + routines[1]);
        var acts = new List<string>();
        foreach (var name in new[] { "Brush teeth", "Get dressed", "Breakfast" })
        {
            phone.Command("AddActivity");
            phone.Command("GetActivity");
            var a = Js.Last(phone, "dataLoadedJson").GetProperty("activity");
            phone.Command("SaveActivity " + Saved($"{{\"activityId\":\"ID\",\"routineId\":\"{routines[1]}\",\"name\":\"{name}\",\"isWeekday\":true,\"isWeekend\":true,"
                + $"\"displayOrder\":{a.GetProperty("displayOrder")},\"makeActive\":true}}", a.Id("activityId")));
            acts.Add(a.Id("activityId"));
        }
        // Moves Breakfast (acts[2]) to 1, Brush teeth to 2 and Get dressed to 3.
        phone.Command("SaveActivitiesSortOrder " + Saved($"[{{\"activityId\":\"ID\",\"displayOrder\":1}},{{\"activityId\":\"{acts[0]}\",\"displayOrder\":2}},{{\"activityId\":\"{acts[1]}\",\"displayOrder\":3}}]", acts[2]));
        phone.Command("EditActivity " + acts[1]);
        // Leaving isWeekend out saves it as false, which the final list shows.
        phone.Command("SaveActivity " + Saved($"{{\"activityId\":\"ID\",\"routineId\":\"{routines[1]}\",\"name\":\"Get dressed for school\",\"isWeekday\":true,\"displayOrder\":3,\"makeActive\":true}}", acts[1]));
        phone.Command("EditActivity " + acts[0]);
        // Declines the first delete confirmation, so the phone stays on the edit page until the
        // second is accepted.
        phone.Command(":decline");
        phone.Command("DeleteActivityConfirm {\"title\":\"Delete\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");
        Assert.Equal("ScheduleActivitieEditPage", phone.Top.GetType().Name);
        phone.Command("DeleteActivityConfirm {\"title\":\"Delete\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");

        Assert.Equal("ScheduleActivitiesPage", phone.Top.GetType().Name);
        var list = Js.Last(phone, "dataLoadedJson").GetProperty("activities").EnumerateArray()
            .Select(a => (a.GetProperty("name").GetString(), a.GetProperty("displayOrder").GetInt32(), a.GetProperty("isWeekend").GetBoolean()));
        // Deleting Brush teeth does not renumber the rest: the renamed activity keeps order 3.
        Assert.Equal(new[] { ("Breakfast", 1, true), ("Get dressed for school", 3, false) }, list);
    }

    [Fact]
    public async Task TheVisualScheduleShowsAChangedIconAndIsEmailed()
    {
        var phone = _backend.SignedInPhone();
        // The routine is written straight to the repository, so it is active before the schedule
        // page loads.
        await Js.Routine("Morning", "Breakfast", "Get dressed");
        phone.Command("VisualSchedule");
        phone.Command("GetActiveSchedule");
        var activity = Js.Last(phone, "dataLoadedJson")[0].GetProperty("activities")[0].Id();
        phone.Command("PickIcon " + activity);
        phone.Command("GetSelectedIcon");
        // Sends back the page's own selection data with only the icon changed from "default" to
        // "bowl".
        var picked = Js.Last(phone, "dataLoadedJson").GetRawText().Replace("\"icon\":\"default\"", "\"icon\":\"bowl\"");
        phone.Command("SelectIcon " + picked);

        Assert.Equal("VisualSchedulePage", phone.Top.GetType().Name);
        Assert.Equal("bowl", Js.Last(phone, "dataLoadedJson")[0].GetProperty("activities")[0].GetProperty("icon").GetString());
        phone.Command("EmailVisualSchedule");
        // Emailing reports sent, and the outbox holds a visual-schedule notification to the user's
        // address.
        Assert.True(Js.Last(phone, "visualScheduleSentJson").GetProperty("sent").GetBoolean());
        var store = _backend.Server.Services.GetRequiredService<Store>();
        lock (store.Gate) Assert.Contains(store.Outbox, n => n.Kind == "visual-schedule" && n.To == AppState.UserEmail);
    }

    [Fact]
    public void StrategiesTickedAndClearedAreKept()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        foreach (var ticks in new[] { "{\"strategyId\":3,\"isSelected\":true},{\"strategyId\":5,\"isSelected\":true}",
                                      "{\"strategyId\":3,\"isSelected\":false},{\"strategyId\":8,\"isSelected\":true}" })
        {
            phone.Command("Strategies");
            phone.Command($"SaveStrategies {{\"childId\":{AppState.SelectedChildId},\"strategiesWithSelected\":[{ticks}]}}");
        }
        phone.Command("Strategies");
        phone.Command("GetChildStrategies");

        var ids = Js.Last(phone, "mobleDataCallback").GetProperty("strategiesWithSelected").EnumerateArray().Select(s => s.GetProperty("strategyId").GetInt32());
        // Sorted, as the returned order is not what the test checks.
        Assert.Equal(new[] { 5, 8 }, ids.Order());
    }

    [Fact]
    public void TheTimeOutPlanIsSavedFromTheTechniquesPage()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 1");
        phone.Command("Techniques");
        phone.Command("TimeOutPlan");
        phone.Command("SaveTimeOutPlan {\"location\":\"Hall chair\",\"minutes\":\"five\"}");
        // A non-numeric minutes value fails to deserialize and is reported in an alert.
        Assert.StartsWith("ALERT Error In DeserializeMhData", phone.Output.Last());
        phone.Command("SaveTimeOutPlan {\"location\":\"Hall chair\",\"minutes\":5}");
        phone.Command("GetTechniques");

        Assert.Equal("TechniquesPage", phone.Top.GetType().Name);
        var data = Js.Last(phone, "dataLoadedJson");
        // The saved plan comes back with the location, the numeric minutes and a parent id of 0.
        Assert.Equal("{\"parentId\":0,\"location\":\"Hall chair\",\"minutes\":5}", data.GetProperty("timeOutPlan").GetRawText());
        Assert.Contains(data.GetProperty("parentFeatures").EnumerateArray(), f => f.GetProperty("featureId").GetInt32() == 703 && f.GetProperty("status").GetInt32() == 3);
    }

    [Fact]
    public async Task SwitchingARoutineOffOrDeselectingABehaviourEndsTheirReminders()
    {
        _backend.SignedInPhone();
        var child = AppState.SelectedChildId;
        var routine = await Js.Routine("Morning", "Breakfast");
        var kept = await Js.Routine("Bedtime", "Bath");
        var behaviours = new List<ChildBehavior>();
        foreach (var text in new[] { "Hits", "Yells" })
        {
            var b = new ChildBehavior { id = Guid.NewGuid(), childId = child, behavior = text };
            await App.Repo.ChildBehaviorCreate(b);
            await App.Repo.ChildBehaviorSetSelected(b.id, true);
            behaviours.Add(b);
        }
        // Type-103 reminders point at the two routines; the two type-101 reminders carry no
        // entity.
        foreach (var n in new[] { new Notification { type = 103, number = 1, routineId = routine, isActive = true },
                                  new Notification { type = 103, number = 2, routineId = kept, isActive = true },
                                  new Notification { type = 101, number = 1, isActive = true },
                                  new Notification { type = 101, number = 2, isActive = true } })
            await App.Repo.NotificationSave(n);

        var edit = await App.Repo.RoutineEditGet(routine);
        edit.makeActive = false;
        Assert.True(await App.Repo.RoutineSave(edit));
        // Both repository writes report success before the effects are checked.
        Assert.True(await App.Repo.ChildBehaviorSetSelected(behaviours[0].id, false));

        Assert.Equal(new[] { "Bedtime" }, (await App.Repo.RoutinesGetActive(child)).Select(r => r.name));
        var off = await App.Repo.ActivityGet((await App.Repo.ActivitiesEditGet(routine))[0].activityId);
        Assert.False(off.isWeekday || off.isWeekend);
        // Only Bedtime stays active, the switched-off routine's activity runs on no days, and the
        // reminders numbered 1 of both types are gone.
        Assert.Equal(new[] { (103, 2), (101, 2) }, (await App.Repo.NotificationsGet(child)).Select(n => (n.type, n.number)));
    }
}
