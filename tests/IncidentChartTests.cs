/*
 * Checks incident media handling and the chart pages on a signed-in phone against the shared
 * backend. The media test makes real files on disk: a JPEG drawn with SkiaSharp and a short MP4
 * made by the ffmpeg tool. It picks them through the phone and follows them through saving,
 * serving, viewing and removal, using ffprobe to read back the bit rate of the converted video.
 * The charts test enters incidents, FCT and TS sessions and a routine through App.Repo, scores a
 * check-in on the phone, and reads what each chart page passes to JavaScript via phone.Json. The
 * last test checks that navigation on one tab leaves another tab's page intact.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using AttendMobile.Models;
using SkiaSharp;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class IncidentChartTests
{
    readonly Backend _backend;
    public IncidentChartTests(Backend backend) { _backend = backend; }

    /// <summary>
    /// Created once in the temp folder; the generated and damaged files are written here,
    /// overwriting earlier copies.
    /// </summary>
    static readonly string Media = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "attend-tests", "media")).FullName;

    static string Photo()
    {
        var file = Path.Combine(Media, "photo.jpg");
        // At 1600 by 1200, the source is wider than the 600-pixel width the saved copy is checked
        // for, so the resize can be seen.
        using var bitmap = new SKBitmap(1600, 1200);
        bitmap.Erase(SKColors.Orange);
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90);
        File.WriteAllBytes(file, data.ToArray());
        return file;
    }

    static string Video()
    {
        var file = Path.Combine(Media, "clip.mp4");
        // Makes a two-second 640x360 test-pattern clip at 30 frames per second. -y overwrites an
        // earlier clip, and the call waits so the file is complete before it is picked.
        Process.Start("ffmpeg", $"-y -loglevel error -f lavfi -i testsrc=duration=2:size=640x360:rate=30 -pix_fmt yuv420p {file}")!.WaitForExit();
        return file;
    }

    static int VideoBitRate(string file)
    {
        var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -select_streams v:0 -show_entries stream=bit_rate -of csv=p=0 {file}") { RedirectStandardOutput = true })!;
        // ffprobe prints the first video stream's bit rate as a bare number; int.Parse throws if
        // none is printed.
        return int.Parse(probe.StandardOutput.ReadToEnd());
    }

    [Fact]
    public async Task AnIncidentKeepsItsUploadedPhotoAndDropsTheRemovedVideo()
    {
        var phone = _backend.SignedInPhone();
        var hitting = Guid.NewGuid();
        await App.Repo.ChildBehaviorCreate(new ChildBehavior { id = hitting, childId = AppState.SelectedChildId, behavior = "Hitting" });
        phone.Command(":tab 3");
        phone.Command("Incidents");
        phone.Command("IncidentNew");
        phone.Command("GetIncident");
        // The new incident's JSON is kept and filled in below, so the saved incident keeps the id
        // the page gave it.
        var incident = phone.Json("mobleIncidentsCallback")["incident"].AsObject();
        phone.Command(":pick " + Photo());
        phone.Command("AddImage");
        phone.Command("GetTitleAndDoPick");
        var damaged = Path.Combine(Media, "damaged.mp4");
        // A file with a video extension but text content, so the conversion fails.
        File.WriteAllText(damaged, "not a video");
        phone.Command(":pick " + damaged);
        phone.Command("AddVideo");
        phone.Command("GetTitleAndDoPick");
        var alert = phone.Output.Last(l => l.StartsWith("ALERT "));
        Assert.StartsWith("ALERT ERROR | The conver faild: ", alert);
        // The alert must report the failed conversion, not a missing file.
        Assert.DoesNotContain("Could not find file", alert);
        phone.Command("Cancel");
        phone.Command(":pick " + Video());
        phone.Command("AddVideo");
        phone.Command("GetTitleAndDoPick");
        // Each file name is the text between the first pair of single quotes; the photo was added
        // first and the clip second.
        var added = phone.Output.Where(l => l.StartsWith("JS mediaAdded(")).Select(l => l.Split('\'')[1]).ToList();
        string jpg = added[0], mp4 = added[1];
        Assert.Equal("JS mediaAdded(2, '" + mp4 + "');", phone.Output.Last(l => l.StartsWith("JS mediaAdded(")));
        // The converted clip in the app's UI folder must keep a bit rate above 100,000.
        Assert.True(VideoBitRate(Path.Combine(AppState.UiFolder, mp4)) > 100_000);
        incident["childId"] = AppState.SelectedChildId; incident["childBehaviorId"] = hitting.ToString(); incident["intensityId"] = 4;
        // Builds the medias array the save expects, with each entry typed by
        // FileUtils.MediaTypeForFile from its file name.
        JsonNode Medias(params string[] files) => new JsonArray(files.Select(f => (JsonNode)new JsonObject { ["fileName"] = f, ["type"] = FileUtils.MediaTypeForFile(f) }).ToArray());
        incident["medias"] = Medias(jpg, mp4);
        phone.Command("SaveIncident " + incident.ToJsonString());

        Assert.Equal("Hitting", (string)phone.Json("setIncidents")[0]["behavior"]);
        var photo = Path.Combine(AppState.UiFolder, jpg);
        // The stored photo has been scaled down to 600 pixels wide.
        using (var codec = SKCodec.Create(photo)) Assert.Equal(600, codec.Info.Width);
        var served = await new HttpClient().GetByteArrayAsync($"{_backend.Url}/Media2/ViewMediaMobile/{AppState.UserId}/{jpg}");
        // The server returns the same bytes as the phone's copy, which shows the photo was
        // uploaded.
        Assert.Equal(File.ReadAllBytes(photo), served);

        phone.Command("IncidentView " + incident["id"]);
        phone.Command("GetIncident");
        Assert.Equal(2, phone.Json("mobleIncidentsCallback")["incident"]["medias"].AsArray().Count);
        phone.Command("ViewMedia " + mp4);
        // While the clip is still on the phone, ViewMedia opens the local viewer page.
        Assert.EndsWith("/ui/viewMediaLocal.html", phone.Output.Last(l => l.StartsWith("LOAD ")));
        phone.Command("GetMediaFile");
        Assert.Equal($"JS showMedia(2, '{mp4}',  true);", phone.Output.Last());
        phone.Command(":back");
        var removeVideo = $"DeleteMedia {{\"title\":\"Remove\",\"message\":\"Sure?\",\"accept\":\"Yes\",\"cancel\":\"No\",\"idString\":\"{mp4}\"}}";
        // :decline answers the first removal prompt No, so nothing is deleted until the command is
        // repeated.
        phone.Command(":decline");
        phone.Command(removeVideo);
        Assert.DoesNotContain(phone.Output, l => l.StartsWith("JS mediaDeleted("));
        phone.Command(removeVideo);
        Assert.Equal($"JS mediaDeleted('{mp4}');", phone.Output.Last());
        incident["medias"] = Medias(jpg);
        // Saving without the clip deletes its file from the phone and leaves only the photo stored
        // for the incident.
        phone.Command("SaveIncident " + incident.ToJsonString());

        Assert.False(File.Exists(Path.Combine(AppState.UiFolder, mp4)));
        Assert.Equal(jpg, Assert.Single(await App.Repo.IncidentMediaGetForIncident((Guid)incident["id"])).fileName);
        // Once the local photo is gone, viewing it loads the server's copy instead.
        File.Delete(photo);
        phone.Command("IncidentView " + incident["id"]);
        phone.Command("ViewMedia " + jpg);
        Assert.Equal($"LOAD {_backend.Url}/Media2/ViewMediaMobile/{AppState.UserId}/{jpg}", phone.Output.Last(l => l.StartsWith("LOAD ")));
        phone.Command(":back");
        // Deleting the incident leaves an empty incident list.
        phone.Command("DeleteIncident " + Sent.Confirm);
        Assert.Equal("JS setIncidents(0, '[]');", phone.Output.Last(l => l.StartsWith("JS ")));
    }

    [Fact]
    public async Task ChartsReportWhatTheOtherJobsEntered()
    {
        var phone = _backend.SignedInPhone();
        var child = AppState.SelectedChildId;
        var hitting = Guid.NewGuid();
        await App.Repo.ChildBehaviorCreate(new ChildBehavior { id = hitting, childId = child, behavior = "Hitting" });
        // Two incidents at 9 and 17 o'clock, which the incident chart returns as its hours in that
        // order.
        foreach (var hour in new[] { 9, 17 })
            await App.Repo.IncidentSave(new Incident { id = Guid.NewGuid(), childId = child, childBehaviorId = hitting, startDateTime = new DateTime(2026, 3, 4, hour, 0, 0), intensityId = 3, medias = [] }, true);
        var fct = new Fct { id = Guid.NewGuid(), childId = child, targetedBehavior = "Hitting", communicationStrategy = "Say help" };
        await App.Repo.FctSave(fct);
        await App.Repo.FctSessionSave(new FctSession { id = Guid.NewGuid(), childId = child, fctId = fct.id, sessionDateTime = new DateTime(2026, 3, 4), successfulIndependent = 2 });
        var ts = new Ts { id = Guid.NewGuid(), childId = child, tsName = "Brush teeth" };
        await App.Repo.TsSave(ts);
        var tsSession = new TsSession { id = Guid.NewGuid(), tsId = ts.id, sessionDateTime = new DateTime(2026, 3, 4), completedIndependently = 1 };
        await App.Repo.TsSessionSave(tsSession);
        await App.Repo.TsSessionStepSave(new TsSessionStep { tsSessionId = tsSession.id, number = 1, value = "i", prompts = "" });
        var routine = Guid.NewGuid();
        var activity = Guid.NewGuid();
        await App.Repo.RoutineSave(new RoutineEdit { routineId = routine, childId = child, name = "Morning", isWeekday = true, isWeekend = true, makeActive = true });
        await App.Repo.ActivitySave(new ActivityEdit { activityId = activity, routineId = routine, name = "Get up", isWeekday = true, isWeekend = true, makeActive = true });
        phone.Command(":tab 2");
        phone.Command("CheckIn");
        phone.Command("GetCheckIn");
        // The check-in is scored through the phone, so the check-in charts have an activity with
        // one 5.
        phone.Command($"CiScored {{\"activityId\":\"{activity}\",\"routineId\":\"{routine}\",\"value\":5}}");

        phone.Command(":tab 3");
        phone.Command("Charts");
        phone.Command("GetChartsActive");
        Assert.Equal(7, phone.Json("dataLoadedJson").AsArray().Count);
        phone.Command("IncidentCharts");
        phone.Command("GetIncidentChartData");
        Assert.Equal(new[] { 9, 17 }, phone.Json("dataLoadedJson")["incidentData"].AsArray().Select(i => (int)i["hour"]));
        phone.Command("ChartsForBehavior " + hitting);
        phone.Command("GetIncidentBehaviorChartsData");
        Assert.Equal("Hitting", (string)phone.Json("dataLoadedJson")["behaviorName"]);
        Assert.Equal(2, phone.Json("dataLoadedJson")["incidentData"].AsArray().Count);
        // Each report page and its chart page are left with two :back steps before the next report
        // is opened from Charts.
        phone.Command(":back");
        phone.Command(":back");
        phone.Command("FctReport");
        phone.Command("GetFctReport");
        Assert.Equal(1, (int)phone.Json("dataLoadedJson")[0]["numSessions"]);
        phone.Command("FCTChart " + fct.id);
        phone.Command("GetFctChartsData");
        Assert.Equal(2, (int)phone.Json("dataLoadedJson")["fctSessions"][0]["successfulIndependent"]);
        phone.Command(":back");
        phone.Command(":back");
        phone.Command("TsReport");
        phone.Command("GetTSReport");
        Assert.Equal("Brush teeth", (string)phone.Json("dataLoadedJson")[0]["tsName"]);
        phone.Command("TSChart " + ts.id);
        phone.Command("GetTsChartsData");
        Assert.Equal(1, (int)phone.Json("dataLoadedJson")["tsSessionsSteps"][0]["completedIndependently"]);
        phone.Command(":back");
        phone.Command(":back");
        phone.Command("CheckInCharts");
        phone.Command("GetCheckInChartData");
        Assert.True((bool)phone.Json("dataLoadedJson")["anyActivityCheckIns"]);
        phone.Command("GetCheckInRoutineChartData " + routine);
        Assert.Equal(1, (int)phone.Json("renderRoutineChartJson")["checkInActivities"][0]["value5Count"]);
    }

    [Fact]
    public void APageLeftOnAnotherTabStillShowsAfterPopsThere()
    {
        // Charts is left open on tab 3 while a page is pushed and popped on tab 1. Opening and
        // closing a report on tab 3 must then return to Charts, which still loads its data without
        // errors.
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 3");
        phone.Command("Charts");
        phone.Command(":tab 1");
        phone.Command("Fcts");
        phone.Command(":back");
        phone.Command(":tab 3");
        phone.Command("FctReport");
        phone.Command(":back");
        phone.Command("GetChartsActive");

        Assert.Equal("ChartsPage", phone.Top.GetType().Name);
        Assert.DoesNotContain(phone.Output, l => l.StartsWith("ERROR"));
        Assert.StartsWith("JS dataLoadedJson(", phone.Output.Last());
    }
}
