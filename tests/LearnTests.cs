/*
 * Drives a signed-in simulated phone through the Learn tab by sending text commands, then checks
 * its output log, its top page and the local repository. Each test gets its phone from
 * _backend.SignedInPhone and reads results back through the helpers. LastJs picks the newest call
 * to a named JavaScript function, LastLoad picks the newest page load, and Lessons opens tab 0 and
 * pulls the lesson ids from the learn data. The tests cover lesson progress, bookmarks and
 * follow-ups, a lesson whose content folder is gone, how resources open, and a required follow-up
 * that spreads to other children.
 */
using System.Text.RegularExpressions;
using AttendMobile.Models;
using Device;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class LearnTests
{
    /// <summary>
    /// Shared fixture of the "app" collection, injected by xUnit through the constructor.
    /// </summary>
    readonly Backend _backend;
    public LearnTests(Backend backend) { _backend = backend; }

    /// <summary>
    /// Because the prefix includes "(", a function whose name only begins with the given one does
    /// not match. Last throws when no line matches, so a missing call fails the test.
    /// </summary>
    static string LastJs(Phone phone, string function) => phone.Output.Last(l => l.StartsWith("JS " + function + "("));
    static string LastLoad(Phone phone) => phone.Output.Last(l => l.StartsWith("LOAD "));

    /// <summary>The parent's lessons in the Learn tab's order (Welcome, Understanding Behavior, Building Routines).</summary>
    static List<int> Lessons(Phone phone)
    {
        // Tab 0 is selected first so that the Learn page answers GetLearnData.
        phone.Command(":tab 0");
        phone.Command("GetLearnData");
        // Each "parentLessonId":<digits> match becomes one int, in payload order; a payload
        // holding ids 17 then 18 gives [17, 18].
        return Regex.Matches(LastJs(phone, "setLearnData"), "\"parentLessonId\":(\\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
    }

    [Fact]
    public async Task ALessonRecordsItsProgressAndBookmarksAndFinishingItActivatesTheNextAndItsFollowUp()
    {
        var phone = _backend.SignedInPhone();
        // The test later relies on lesson + 1 being the id of the lesson after this one.
        var lesson = Lessons(phone)[0];
        phone.Command("LessonClicked " + lesson);
        // The uc query parameter carries the parent lesson id, which ties the loaded course page
        // to the clicked lesson.
        Assert.EndsWith($"/courses/lesson1/index.html?lg=en&cp=mm&v=4&uc={lesson}", LastLoad(phone));
        // Wraps extra fields in the lesson id and language that each lesson message carries;
        // Data("\"progress\":60") gives {"parentLessonId":<lesson>,"lang":"en","progress":60}.
        string Data(string fields) => $"{{\"parentLessonId\":{lesson},\"lang\":\"en\",{fields}}}";
        // A bookmark-type state is what GetContentStates later reports as lastViewedPage.
        phone.Command("LessonStateSet " + Data("\"stateType\":\"bookmark\",\"state\":\"#/lessons/p3\""));
        phone.Command("LessonSetBookmark " + Data("\"pageId\":\"p2\",\"title\":\"Praise\""));
        // The p4 bookmark is sent twice, and the list below must still hold p2 but not p4, so a
        // repeated identical bookmark removes it instead of adding a copy.
        phone.Command("LessonSetBookmark " + Data("\"pageId\":\"p4\",\"title\":\"Ignore\""));
        phone.Command("LessonSetBookmark " + Data("\"pageId\":\"p4\",\"title\":\"Ignore\""));
        phone.Command("LessonProgressSet " + Data("\"progress\":60"));
        // A lower value after 60 is sent, and the repository must still hold 60, so progress never
        // moves down.
        phone.Command("LessonProgressSet " + Data("\"progress\":30"));
        phone.Command("QuizResultsSet " + Data("\"quizId\":\"q1\",\"score\":80"));
        phone.Command("GetContentStates");
        Assert.Contains("\"lastViewedPage\":\"#/lessons/p3\"", LastJs(phone, "mobleContentStateCallback"));
        Assert.Equal(60, (await App.Repo.ParentLessonGet(lesson)).progress);

        // Finishing it activates the next lesson and makes its follow-up required: back on the tab it opens.
        phone.Command("LessonProgressSet " + Data("\"progress\":100"));
        // Leaving the course after reaching 100 must open follow-up 1 instead of returning to the
        // list.
        phone.Command("CourseExit");
        Assert.IsType<FollowUpPage>(phone.Top);
        Assert.EndsWith("/ui/followUpBehaviors.html?fuid=1", LastLoad(phone));
        phone.Command("FuDone");
        // The regex takes the next lesson's object from its id up to its first closing brace, so
        // isActive is checked on that lesson alone.
        Assert.Contains("\"isActive\":true", Regex.Match(LastJs(phone, "setLearnData"), "\"parentLessonId\":" + (lesson + 1) + ",[^}]*").Value);

        phone.Command("Bookmarks");
        phone.Command("GetBookmarks");
        var bookmarks = LastJs(phone, "setBookmarks");
        Assert.Contains("\"pageId\":\"p2\"", bookmarks);
        Assert.DoesNotContain("\"pageId\":\"p4\"", bookmarks);
        // Opening a bookmark loads the lesson with that page's hash route appended after the
        // lesson id.
        phone.Command($"BookmarkClicked {{\"parentLessonId\":{lesson},\"bookmarkId\":\"p2\"}}");
        Assert.EndsWith($"uc={lesson}#/lessons/p2", LastLoad(phone));
    }

    [Fact]
    public void ALessonNotYetDownloadedSaysSoAndGoesBack()
    {
        var phone = _backend.SignedInPhone();
        var lesson = Lessons(phone)[0];
        // As while the first download still runs.
        Directory.Delete(Path.Combine(AppState.CourseFolder, "lesson1"), true);
        AppState.AllContentDownloaded = false;
        phone.Command("LessonClicked " + lesson);

        // The newest ALERT line is checked, and the Learn page must still be on top, so the lesson
        // was not opened.
        Assert.StartsWith("ALERT Course Not Downloaded", phone.Output.Last(l => l.StartsWith("ALERT ")));
        Assert.IsType<LearnPage>(phone.Top);
    }

    [Fact]
    public void ResourcesOpenAsLinkMediaOrAPdfDownloadedOnce()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 0");
        phone.Command("Resources");
        phone.Command("GetResources");
        // The resource list arrives through dataLoadedJson.
        Assert.Contains("\"title\":\"Routine guide\"", LastJs(phone, "dataLoadedJson"));
        phone.Command("ViewResourceLink 6f1c2b3a-0001-4a5b-8c9d-000000000001");
        // A link resource loads the server's ViewResourceMobile URL for its file directly.
        Assert.Equal($"LOAD {_backend.Url}/Media2/ViewResourceMobile/tips.html", LastLoad(phone));
        phone.Command(":back");
        phone.Command("ViewResourceMedia 6f1c2b3a-0002-4a5b-8c9d-000000000002");
        Assert.Equal($"LOAD {_backend.Url}/Media2/ViewResourceMobile/calm-down.png", LastLoad(phone));
        phone.Command(":back");

        // The same PDF is opened twice, and the Single check on the download overlay below proves
        // that only the first opening downloaded it.
        for (int i = 0; i < 2; i++)
        {
            phone.Command("OpenResource 6f1c2b3a-0003-4a5b-8c9d-000000000003");
            // The cast requires the PDF page to be on top, and the viewer is found by its XAML
            // name.
            var viewer = ((ResourceViewPdfPage)phone.Top).FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer");
            Assert.True(viewer.DocumentLoaded && viewer.PageCount > 0);
            phone.Command(":back");
        }
        Assert.Single(phone.Output, "JS showOverlay('Downloading File');");
        // Another PDF uploaded under the same original name is downloaded, not taken from the cache.
        phone.Command("OpenResource 6f1c2b3a-0004-4a5b-8c9d-000000000004");
        // The expected page count of 2 belongs to this other file.
        Assert.Equal(2, ((ResourceViewPdfPage)phone.Top).FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer").PageCount);
        phone.Command(":back");

        // A resource with nothing to download is refused on the list.
        phone.Command("OpenResource 6f1c2b3a-0002-4a5b-8c9d-000000000002");
        // Both the very last output and the top page are checked, so no viewer page was pushed.
        Assert.Equal("JS faildToDownloadResource();", phone.Output.Last());
        Assert.IsType<ResourcesPage>(phone.Top);
    }

    [Fact]
    public async Task ARequiredFollowUpIsImplementedAndTheOtherChildrenGetTheSetUpWizard()
    {
        var phone = _backend.SignedInPhone();
        // The other children get ids offset from this one so that they cannot clash with it.
        var sam = AppState.SelectedChildId;
        // Kim, set up already, comes from the server.
        await App.Repo.ChildSave(new Child { id = sam + 5000, parentId = AppState.UserId, firstName = "Kim", isSetup = true });
        // As finishing lesson 2 does: its follow-up (one for added children too) is required.
        await App.Repo.ParentFollowUpSetRequired(2);

        phone.Command(":tab 0");
        // Opening the Learn tab while a follow-up is required shows that follow-up first.
        Assert.EndsWith("/ui/followUpRewards.html?fuid=2", LastLoad(phone));
        // A fresh Guid gives each run a new reinforcer row. Saving implements the follow-up, so
        // afterwards no follow-up is required and feature 702 is active.
        phone.Command("FuReinforcersSave {\"childReinforcers\":[{\"id\":\"" + Guid.NewGuid() + "\",\"reinforcer\":\"Park trip\",\"type\":1,\"isActive\":true}]}");
        Assert.Null(await App.Repo.ParentFollowUpGetRequired());
        Assert.True(await App.Repo.FeatureActive(702));

        // Implementing it gives Kim its step; the wizard works on Kim and gives Sam back at the end.
        Assert.IsType<FollowUpMcPage>(phone.Top);
        Assert.EndsWith("/ui/followUpRewardsChild.html", LastLoad(phone));
        phone.Command("FuChildReinforcersGet");
        Assert.Contains("\"firstName\":\"Kim\"", LastJs(phone, "dataLoadedJson"));
        phone.Command("FuDone");
        // When the wizard ends, the child selected before it is selected again.
        Assert.Equal(sam, AppState.SelectedChildId);
        // The set-up child is expected to end with followUpRule 0 once its step is done.
        Assert.Equal(0, (await App.Repo.ChildGet(sam + 5000)).followUpRule);

        // Lou, not set up, is taken through every step the parent has done, then is set up.
        await App.Repo.ChildSave(new Child { id = sam + 5001, parentId = AppState.UserId, firstName = "Lou", followUpRule = -1 });
        // Switching to tab 1 is enough to start the wizard for the child that is not set up.
        phone.Command(":tab 1");
        Assert.IsType<FollowUpMcPage>(phone.Top);
        Assert.EndsWith("/ui/followUpRewardsChild.html", LastLoad(phone));
        phone.Command("FuDone");
        // The child is marked as set up only after the wizard's last step, and the plan page
        // follows.
        Assert.True((await App.Repo.ChildGet(sam + 5001)).isSetup);
        Assert.IsType<PlanPage>(phone.Top);
    }
}
