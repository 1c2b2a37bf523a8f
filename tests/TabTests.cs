/*
 * Drives a signed-in simulated phone through the tabs and the toolbar, and checks which page ends
 * up on top after each command. The checks read that page's runtime type name and the text lines
 * the phone emits. Each test takes its phone from the shared Backend fixture and then sends
 * harness commands (those starting with ':') or page hooks in order. The reload test also writes
 * the static AppState flags directly.
 */
using Xunit;

namespace AttendMobile.Tests;

/// <summary>
/// Putting the class in the "app" collection makes xUnit run it one test at a time with the other
/// classes in that collection, so tests that touch static AppState cannot run at once.
/// </summary>
[Collection("app")]
public class TabTests
{
    readonly Backend _backend;
    public TabTests(Backend backend) { _backend = backend; }

    [Fact]
    public void EachTabOpensEachOfItsTools()
    {
        var phone = _backend.SignedInPhone();
        // Each row gives a tab index, the hook sent on that tab, and the type name of the page the
        // hook must push. For example, hook "Fcts" on tab 1 must leave an FctsPage on top.
        var tools = new (int tab, string hook, string page)[]
        {
            (0, "Bookmarks", "BookmarksPage"), (0, "Resources", "ResourcesPage"), (0, "LessonClicked 1", "ViewCoursePage"),
            (1, "Behaviors", "BehaviorsPage"), (1, "Strategies", "StrategiesPage"), (1, "Techniques", "TechniquesPage"),
            (1, "Schedule", "SchedulePage"), (1, "Reinforcers", "ReinforcersPage"), (1, "Fcts", "FctsPage"), (1, "Tss", "TssPage"),
            (1, "Notifications", "NotificationsPage"), (1, "TcNotification", "TcNotificationPage"), (1, "TcBehContract", "TcBehContractPage"),
            (1, "TcEarns", "TcEarnsPage"), (1, "TcIncentive", "TcIncentivePage"), (1, "TcInvSuit", "TcInvSuitPage"),
            (2, "CheckIn", "CheckInPage"), (2, "VisualSchedule", "VisualSchedulePage"), (2, "Reminders", "RemindersPage"),
            (2, "TokenEconomy", "TokenEconomyPage"), (2, "TcBehContractTrack", "TcBehContractTrackPage"), (2, "TcEarnTrack", "TcEarnTrackPage"),
            (2, "TcYouthCheckIn", "TcYouthCheckInPage"), (2, "TcCaregiverCheckIn", "TcCaregiverCheckInPage"), (2, "TcPowerStruggle", "TcPowerStrugglePage"),
            (3, "Incidents", "IncidentsPage"), (3, "CheckInHistory", "CheckInHistoryPage"), (3, "Charts", "ChartsPage"),
            (3, "FctSessions", "FctSessionsPage"), (3, "TsSessions", "TsSessionsPage"), (3, "TcCaregiverCiHistory", "TcCaregiverCiHistoryPage"),
            (3, "TcYouthCiHistory", "TcYouthCiHistoryPage"), (3, "TcPowerStruggles", "TcPowerStrugglesTrackPage"),
            (4, "InviteCaregiver", "CaregiverInvitePage"), (4, "Messages", "MessagesPage"),
        };
        foreach (var (tab, hook, page) in tools)
        {
            // The tab is re-selected and the page popped with ":back" on every pass, so each hook
            // starts from its own tab's root rather than from the previous tool's page.
            phone.Command(":tab " + tab);
            phone.Command(hook);
            Assert.Equal(page, phone.Top.GetType().Name);
            phone.Command(":back");
        }
        // These checks run once after the whole sweep. No line anywhere in the run may begin with
        // ERROR, and no plan or track data pushed to the web view may carry a "child" key.
        Assert.DoesNotContain(phone.Output, l => l.StartsWith("ERROR"));
        Assert.DoesNotContain(phone.Output, l => (l.StartsWith("JS setPlanData(") || l.StartsWith("JS setTrackData(")) && l.Contains("\"child\""));
    }

    [Fact]
    public void TheToolbarOpensMessagesAndProfileAndOffersNoChildPickerForOneChild()
    {
        var phone = _backend.SignedInPhone();

        // The default sign-in has one child, so the top page must show no toolbar item whose file
        // icon is child.png.
        Assert.DoesNotContain(phone.Top.ToolbarItems, t => (t.IconImageSource as FileImageSource)?.File == "child.png");
        phone.Command(":toolbar message");
        Assert.Equal("MessagesPage", phone.Top.GetType().Name);
        phone.Command(":back");
        phone.Command(":toolbar profile");
        Assert.Equal("ProfilePage", phone.Top.GetType().Name);
    }

    [Fact]
    public void ATabFlaggedForReloadGetsItsDataAgainWhenItAppears()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":tab 3");
        var before = phone.Output.Count(l => l.StartsWith("JS setTrackData("));

        // Setting the track flag by hand and then leaving and re-entering tab 3 must trigger
        // another setTrackData push. After the reload the flag must be cleared, and the track tab
        // must be recorded as the last one selected.
        AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = true;
        phone.Command(":tab 2");
        phone.Command(":tab 3");

        Assert.True(phone.Output.Count(l => l.StartsWith("JS setTrackData(")) > before);
        Assert.False(AppState.attendMainPagesNeedReload[AppState.TAB_TRACK]);
        Assert.Equal(AppState.TAB_TRACK, AppState.LastSelectedTab);
    }

    [Fact]
    public void MessagesListsTheConversationsAndOpensOne()
    {
        // This phone signs in with a code argument, and the conversation list must then hold a
        // user with id 501.
        var phone = _backend.SignedInPhone(code: "CLINIC-2024");
        phone.Command(":toolbar message");
        phone.Command("GetMessageUsers");

        Assert.Contains(phone.Output, l => l.StartsWith("JS setMessageUsers(") && l.Contains("\"userId\":501") && l.Contains("Dana Reyes"));
        // Clicking that user must push a MessageUserPage whose ForUserId is the clicked id.
        phone.Command("MessageUserClicked 501");
        var page = Assert.IsType<MessageUserPage>(phone.Top);
        Assert.Equal(501, page.ForUserId);
    }
}
