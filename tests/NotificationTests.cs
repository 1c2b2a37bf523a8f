/*
 * Checks how the simulated phone reacts to push notifications delivered with the ":push" command,
 * whose action comes first, followed by a title and a body written with underscores in place of
 * spaces. The tests cover which page each click action opens, and how a child id inside an action
 * switches the selected child. They also cover how a notification that arrives at start-up is held
 * until the app is ready, and how the demo page makes the stub server push to this phone's
 * Firebase token, which is read back from the server's Store.
 */
using AttendMobile.Models;
using AttendMobile.StubServer;
using Device;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Plugin.Firebase.CloudMessaging;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class NotificationTests
{
    readonly Backend _backend;
    public NotificationTests(Backend backend) { _backend = backend; }

    static string LastJs(Phone phone, string function) => phone.Output.Last(l => l.StartsWith("JS " + function + "("));

    [Fact]
    public void ATappedNotificationOpensThePageItsActionNames()
    {
        var phone = _backend.SignedInPhone();
        var id = Guid.NewGuid();
        // Each pair maps a click action to the page it must put on top; some actions carry a Guid
        // or numbers after colons, and several actions share InfoModalPage.
        foreach (var (action, page) in new (string, Type)[]
        {
            ("tftccaregivercheckin", typeof(TcCaregiverCheckInPage)), ("invsuitscore", typeof(TcInvSuitPage)),
            ("tftccatch", typeof(InfoModalPage)), ("clinreminder", typeof(InfoModalPage)), ($"tftcearnscore:{id}", typeof(TcEarnScorePage)),
            ($"tftcbcscore:{id}", typeof(TcBehContractScorePage)), ("tftcyouthcheckin", typeof(TcYouthCheckInPage)),
            ($"fctscore:{id}", typeof(FctSessionPage)), ($"tsscore:{id}", typeof(TsSessionPage)), ("reward:*", typeof(ReinforcerViewPage)),
            ("reminder:101:1:2", typeof(PracticeReminderPage)), ("checkin", typeof(CheckInPage)), ("weeklynews", typeof(InfoModalPage)),
        })
        {
            phone.Command($":push {action} Note Body_of_{action}");
            Assert.IsType(page, phone.Top);
            // Only info modals show the body, so only they are checked and closed with :back; each
            // other page is left in place, and the next push opens over it.
            if (page != typeof(InfoModalPage)) continue;
            phone.Command("ShowInfoModal");
            Assert.Contains("Body_of_" + action, LastJs(phone, "dataLoadedJson"));
            phone.Command(":back");
        }
        // No push may log an ERROR line, including the pushes that only open a page.
        Assert.DoesNotContain(phone.Output, l => l.StartsWith("ERROR"));
    }

    [Fact]
    public async Task ANotificationForAnotherChildSwitchesToItAndOneForAnUnknownChildKeepsTheChild()
    {
        var phone = _backend.SignedInPhone();
        var kim = AppState.SelectedChildId + 7000;
        await App.Repo.ChildSave(new Child { id = kim, parentId = AppState.UserId, firstName = "Kim", isSetup = true });

        // The child id is the fifth colon-separated field of a checkin action.
        phone.Command($":push checkin:0:0:0:{kim}");
        Assert.Equal(kim, AppState.SelectedChildId);
        // No child with the id kim + 1 is saved, so the selection stays on the previous child
        // while the check-in page still opens.
        phone.Command($":push checkin:0:0:0:{kim + 1}");
        Assert.Equal(kim, AppState.SelectedChildId);
        Assert.IsType<CheckInPage>(phone.Top);
    }

    [Fact]
    public void ANotificationThatStartsTheAppIsShownOnceTheAppIsReady()
    {
        // Signing in first leaves a user in the app folder, and the phone is then started again on
        // that folder's parent with a push waiting.
        _backend.SignedInPhone();
        var phone = _backend.StartPhone(Path.GetDirectoryName(FileSystem.Current.AppDataDirectory), push: "tftccatch Catch Caught_being_kind");

        // The modal must appear only once the app is initialized, which is why both are checked.
        Assert.True(AppState.IsAppInitalized);
        Assert.IsType<InfoModalPage>(phone.Top);
        phone.Command("ShowInfoModal");
        Assert.Contains("Caught_being_kind", LastJs(phone, "dataLoadedJson"));
    }

    [Fact]
    public async Task TheDemoPageSendsADemoNotificationToThisPhoneAndOpensFollowUps()
    {
        var phone = _backend.SignedInPhone();
        phone.Command(":toolbar profile");
        // Sytato is opened from the profile toolbar, and GetDemoNotifs lists the demo
        // notifications the server offers.
        phone.Command("Sytato");
        phone.Command("GetDemoNotifs");
        Assert.Contains("{\"id\":2,\"title\":\"Reward reminder\"", LastJs(phone, "setDemoNotifs"));
        // One the server no longer has is answered with an alert, and the page stays.
        phone.Command("SendDemoNotif 99");
        Assert.StartsWith("ALERT Server Error", phone.Output.Last());
        Assert.IsType<SytatoPage>(phone.Top);
        phone.Command("SendDemoNotif 2");
        // The stub Store records each push it sends, and the newest one for this phone's token
        // must be demo 2 with its click action.
        var token = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
        var push = _backend.Server.Services.GetRequiredService<Store>().Pushes.Last(p => p.Token == token);
        Assert.Equal((2, "reward:*"), (push.Id, push.ClickAction));
        // Sending does not open anything on the phone, so the test delivers the push by hand with
        // the recorded action and title.
        Assert.IsType<AttendPage>(phone.Top);
        phone.Command($":push {push.ClickAction} {push.Title.Replace(' ', '_')}");
        Assert.IsType<ReinforcerViewPage>(phone.Top);

        phone.Command(":back");
        phone.Command(":toolbar profile");
        phone.Command("Sytato");
        // An unknown follow-up id raises an alert, while id 1 opens the same behaviors page that
        // finishing a lesson opens.
        phone.Command("ShowFollowUp 99");
        Assert.StartsWith("ALERT No Folow Up", phone.Output.Last());
        phone.Command("ShowFollowUp 1");
        Assert.IsType<FollowUpPage>(phone.Top);
        Assert.EndsWith("/ui/followUpBehaviors.html?fuid=1", phone.Output.Last(l => l.StartsWith("LOAD ")));
    }
}
