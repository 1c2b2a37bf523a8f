/*
 * Drives a signed-in phone through the Connect tab and its messaging against the shared backend of
 * the "app" collection. Phone commands stand in for page hooks and navigation, and assertions read
 * the JavaScript calls the app writes to phone.Output, found with LastJs. Caregivers are created
 * through the invite flow first, because messaging needs their user ids. Send posts a message
 * straight to the server API and returns the click action of the push the server recorded; the
 * test then replays it as a tapped or a received notification. The server's Store exposes the
 * pushes and outgoing mail it recorded.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using AttendMobile.StubServer;
using Device;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class ConnectTests
{
    readonly Backend _backend;
    public ConnectTests(Backend backend) { _backend = backend; }

    /// <summary>
    /// Resolved from the server's service container on each access, so it reflects the pushes and
    /// outbox at the time of the call.
    /// </summary>
    Store Store => _backend.Server.Services.GetRequiredService<Store>();

    /// <summary>
    /// Returns the last output line that calls the named JavaScript function; Last throws if the
    /// app never made that call, which fails the test.
    /// </summary>
    static string LastJs(Phone phone, string function) => phone.Output.Last(l => l.StartsWith("JS " + function + "("));

    /// <summary>Invites a caregiver who gets an account at once; the invite's sync brings them to the tab.</summary>
    static int InviteCaregiverWithAccount(Phone phone, string email)
    {
        // Tab 4 holds the Connect page, where caregivers are invited.
        phone.Command(":tab 4");
        phone.Command("InviteCaregiver");
        Backend.SyncPauseOver();
        phone.Command("SendParticipantInvite {\"caregiverInvite\":{\"email\":\"" + email + "\",\"firstName\":\"Dee\",\"lastName\":\"Cole\","
            + "\"language\":\"en\",\"participantTypeId\":2,\"password\":\"Care1234\"},\"caregiverChildren\":[{\"childId\":"
            + AppState.SelectedChildId + ",\"hasAccess\":true}]}");
        phone.Command("Done");
        // Pulls the new caregiver's id out of the Connect data. The regex takes the caregiverId
        // whose object continues, with no closing brace in between, to this email, so other
        // caregivers in the same call are skipped.
        return int.Parse(Regex.Match(LastJs(phone, "setConnectData"), "\"caregiverId\":(\\d+)[^}]*\"email\":\"" + email).Groups[1].Value);
    }

    /// <summary>
    /// Posts a message with a fresh message id to the server. It then returns the click action of
    /// the last recorded push with that body, which starts with newmessage: followed by an id.
    /// </summary>
    async Task<string> Send(int from, int to, string body)
    {
        using var http = new HttpClient();
        var answer = await http.PostAsJsonAsync(_backend.Url + "/api/ApiMobile/SendUserMessage",
            new { messageId = Guid.NewGuid(), fromUserId = from, toUserId = to, subject = "NEW MESSAGE", body });
        answer.EnsureSuccessStatusCode();
        return Store.Pushes.Last(p => p.ClickAction.StartsWith("newmessage:") && p.Body == body).ClickAction;
    }

    [Fact]
    public async Task MessagesComeByNotificationGoBackInOrderAndLeavingMarksThemViewed()
    {
        var phone = _backend.SignedInPhone();
        var parent = AppState.UserId;
        // Two caregivers are needed so that a message from the second can be checked to open its
        // own conversation.
        var caregiver = InviteCaregiverWithAccount(phone, $"cg{Guid.NewGuid():N}@example.org");
        var other = InviteCaregiverWithAccount(phone, $"cg{Guid.NewGuid():N}@example.org");

        // The caregiver writes; the parent taps the notification the server sent to this phone.
        var click = await Send(caregiver, parent, "Bedtime went well");
        // :push replays the click action as a tapped notification, which opens the conversation
        // page for the sender.
        phone.Command(":push " + click + " New_message Bedtime");
        Assert.IsType<MessageUserPage>(phone.Top);
        phone.Command("GetMessages");
        Assert.Contains("Bedtime went well", LastJs(phone, "setMessages"));
        phone.Command("SendMessage {\"body\":\"Thanks, Dee\"}");
        Assert.Contains("Thanks, Dee", LastJs(phone, "newMessagesJson"));

        // One that arrives while this conversation is open is fetched into it.
        void Received(string click)
        {
            // Raises the foreground notification event on the UI dispatcher, like a notification
            // arriving while the app is open. It then waits until the phone is idle, so the fetch
            // it starts has finished before the assertions run.
            Application.Current.Dispatcher.Dispatch(() => CrossFirebaseCloudMessaging.Current.OnNotificationReceived(
                new FCMNotification("New message", "", new Dictionary<string, string> { ["clickAction"] = click })));
            phone.WaitIdle();
        }
        var lightsOut = await Send(caregiver, parent, "Lights out at 8");
        // The message id is the part of the click action after the colon.
        var id = lightsOut.Split(':')[1];
        Received(lightsOut);
        Assert.Contains("Lights out at 8", LastJs(phone, "newMessagesJson"));

        // Leaving the conversation marks the received message as viewed; the server's copy is read
        // back to check isViewed.
        phone.Command(":back");
        using var http = new HttpClient();
        var seen = await http.GetFromJsonAsync<Models.UserMessage>($"{_backend.Url}/api/ApiMobile/UserMessageGet/{parent}/{id}");
        Assert.True(seen.isViewed);

        // Opened again from the message list, the conversation is in the order it was written.
        phone.Command(":toolbar message");
        phone.Command("GetMessageUsers");
        Assert.Contains("\"name\":\"Dee Cole\"", LastJs(phone, "setMessageUsers"));
        phone.Command("MessageUserClicked " + caregiver);
        phone.Command("GetMessages");
        var shown = LastJs(phone, "setMessages");
        // Checks the written order by position in the JSON: the caregiver's first message, then
        // the parent's reply, then the message that arrived while the page was open.
        Assert.True(shown.IndexOf("Bedtime went well") < shown.IndexOf("Thanks, Dee") && shown.IndexOf("Thanks, Dee") < shown.IndexOf("Lights out at 8"));

        // A message from the other caregiver, opened from its alert, shows a second conversation
        // over this one; back from there, this one gets what its caregiver sends next.
        Received(await Send(other, parent, "Hello from the other"));
        // The other caregiver's alert pushes a conversation page for that sender on top of the
        // open one.
        Assert.Equal(other, ((MessageUserPage)phone.Top).ForUserId);
        phone.Command(":back");
        // After going back, the first conversation is on top again and still takes in new messages
        // from its caregiver.
        Received(await Send(caregiver, parent, "Goodnight"));
        Assert.Contains("Goodnight", LastJs(phone, "newMessagesJson"));
    }

    [Fact]
    public void TheCareTeamIsInvitedChangedAndShownOnTheConnectTab()
    {
        var phone = _backend.SignedInPhone(code: "CLINIC-2024");
        var email = $"inv{Guid.NewGuid():N}@example.org";
        phone.Command(":tab 4");
        phone.Command("InviteCaregiver");
        phone.Command("GetParentChildren");
        Assert.Contains("\"firstName\":\"Sam\"", LastJs(phone, "dataLoadedJson"));
        phone.Command("ValidateEmail not-an-email");
        Assert.Contains("\"valid\":false", LastJs(phone, "emailValidatedJson"));
        Backend.SyncPauseOver();
        phone.Command("SendParticipantInvite {\"caregiverInvite\":{\"email\":\"" + email + "\",\"firstName\":\"Bo\",\"lastName\":\"Kim\","
            + "\"language\":\"en\",\"participantTypeId\":3},\"caregiverChildren\":[{\"childId\":" + AppState.SelectedChildId + ",\"hasAccess\":true}]}");
        // Unlike InviteCaregiverWithAccount, this invite carries no password, and it appears under
        // pendingCaregivers.
        Assert.Contains("JS inviteSent();", phone.Output);
        phone.Command("Done");
        // Takes the id of the first pending caregiver in the refreshed Connect data.
        var invite = int.Parse(Regex.Match(LastJs(phone, "setConnectData"), "\"pendingCaregivers\":\\[\\{\"id\":(\\d+)").Groups[1].Value);

        phone.Command("PendingInviteClicked " + invite);
        phone.Command("GetPendingCaregiver");
        Assert.Contains(email, LastJs(phone, "dataLoadedJson"));
        phone.Command("ResendInvite");
        Assert.Equal("JS inviteReSent();", phone.Output.Last());
        // Two mails went to this address: the original invite and the resend.
        Assert.Equal(2, Store.Outbox.Count(n => n.To == email));
        // :decline makes the next confirmation answer No, so the first delete leaves the pending
        // page open; the repeated command is accepted and empties the pending list.
        phone.Command(":decline");
        phone.Command("DeleteCaregiverInvite {\"title\":\"Delete\",\"message\":\"Delete the invite?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");
        Assert.IsType<CaregiverInvitePendingPage>(phone.Top);
        phone.Command("DeleteCaregiverInvite {\"title\":\"Delete\",\"message\":\"Delete the invite?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");
        Assert.Contains("\"pendingCaregivers\":[]", LastJs(phone, "setConnectData"));

        var caregiver = InviteCaregiverWithAccount(phone, $"cg{Guid.NewGuid():N}@example.org");
        phone.Command("CaregiverClicked " + caregiver);
        phone.Command("GetCaregiver");
        // Saving with isActive false keeps the caregiver in the list with the flag off; the
        // separate DeleteCaregiver step is what removes it.
        phone.Command("SaveCaregiver {\"caregiver\":{\"caregiverId\":" + caregiver + ",\"isActive\":false},\"caregiverChildren\":[]}");
        Assert.Contains("\"isActive\":false", LastJs(phone, "setConnectData"));
        phone.Command("CaregiverClicked " + caregiver);
        phone.Command("GetCaregiver");
        phone.Command("DeleteCaregiver {\"title\":\"Remove\",\"message\":\"Remove Dee?\",\"accept\":\"Yes\",\"cancel\":\"No\"}");
        Assert.Contains("\"caregivers\":[]", LastJs(phone, "setConnectData"));

        // The clinician's permission is changed from the clinician's own page, and the change
        // shows up in the Connect data.
        phone.Command("ClinicianClicked 501");
        phone.Command("GetParentClinician");
        phone.Command("SaveHasPermission false");
        Assert.Contains("\"hasPermission\":false", LastJs(phone, "setConnectData"));
    }
}
