using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Chat screen with one other user. While open, the page registers itself in AppState so incoming
/// message notifications can be pushed into its web view.
/// </summary>
public class MessageUserPage : AttendContentPage
{
	#region properties and fields

	private int _forUserId;
	private Guid? _newMessageId;
	private MediaFileList _mediaFileList = null;

	// State If the send message should be a reply 
	Guid newMessageToGet = Guid.Empty;
	int _beforeDisplayOrder = -1;

	#endregion

	public MessageUserPage(int ForUserId, Guid? newMessageId = null) : base(false)
    {
		_forUserId = ForUserId;
		_newMessageId = newMessageId;
    }

    public int ForUserId { get { return _forUserId; } }

	// Only the page on screen is tracked: each appearance registers it, and OnDisappearing
	// clears it.
	protected override void OnAppearing()
	{
		base.OnAppearing();
		AppState.OpenMessageUserPage = this;
	}

	protected override void OnDisappearing()
	{
		AppState.OpenMessageUserPage = null;

		// Marks the thread viewed both locally and on the server whenever the page leaves the
		// screen, not only when it is closed.
		App.Repo.MessagesForUserMarkViewed(_forUserId);
		App.WebService.UserMessagesMarkViewed(AppState.UserId, _forUserId);
		base.OnDisappearing();
	}

	public override Task WebViewReady()
	{
		loadHtml("messageUser");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	// HELPERS

	public async Task NewMessageRecieved(Guid messageId) // used externally
	{
		// Called from outside this page when a notification arrives; the single message is wrapped
		// in a list because newMessagesJson takes an array.
		try
		{
			var userMessage = await App.WebService.UserMessageGet(AppState.UserId, messageId);
			var messageList = new List<UserMessage> { userMessage };
			// SafeJson is applied before the JSON is embedded between single quotes in the script
			// string.
			var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(messageList));
			var jsFunction = "newMessagesJson('" + jsonData + "');";
			ExecJS(jsFunction);
		}
		catch (Exception pe)
		{
			ExecJS("serverError('" + JsonUtil.SafeJson(pe.Message) + "')");
		}
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetMessages":
				AbConsole.Log("MESSAGE", "MobileHook, GetMessage()");
				await GetMessages();
				break;
			case "SendMessage":
				var message = DeserializeMhData<MessageCreate2>(data);
				await SendUserMessage(message);
				break;
			case "Cancel":
				await Navigation.PopAsync();
				break;
		}
	}

	// Get Messages from the Local Database. Note that this does not sync with the server
	// This only happens when the client taps the sync button. 
	private async Task GetMessages()
	{
		// Make sets the online flag if we are offline
		if (!AppState.IsOnline)
		{
			ExecJS("setOnline(false);");
		}

		// Store the new message
		if (_newMessageId != null)
		{
			// This should result in a notification recieved event inside this class
			// to update the message stream on this page.
			try
			{
				// The result is ignored here; fetching unread messages is expected to raise a
				// notification that reaches NewMessageRecieved.
				await App.WebService.UserMessagesGetUnread(_forUserId);
			}
			catch (Exception pe)
			{
				ExecJS("serverError('" + JsonUtil.SafeJson(pe.Message) + "')");
			}
		}            

        // Get the list of all the userDontification messages for the clicked binder
        var messages = await App.Repo.MessagesForUserBeforeDisplayOrder(_forUserId, -1);
		var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(messages));
		var messageUser = await App.Repo.MessageUserGet(_forUserId);
		var name = JsonSerializer.Serialize(messageUser.name ?? "");
		var canSendMessage = messageUser.canSendMessage;

		// The name is serialized on its own so it arrives as a quoted JS string; the bool is
		// lowercased because C# prints True/False.
		var jsFunction = $"setMessages({name}, {(canSendMessage.ToString().ToLower())}, '{jsonData}');";

		if (messages.Count > 0)
		{
			// The first message's display order is kept as the paging point for older messages.
			_beforeDisplayOrder = messages[0].displayOrder;
		}

		ExecJS(jsFunction); 
	}

	private async Task SendUserMessage(MessageCreate2 message)
	{
		// Id, sender, recipient and reply target are set here so nothing the web view supplies for
		// them is used.
		message.messageId = Guid.NewGuid();
		message.fromUserId = AppState.UserId;
		message.toUserId = _forUserId;
		message.subject = "NEW MESSAGE";
		message.replyToMessageId = Guid.Empty;

		try
		{
			var serverResult = await App.WebService.SendUserMessage(message);

			var messageList = new List<UserMessage> { serverResult.userMessage };
			var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(messageList));
			var jsFunction = "newMessagesJson('" + jsonData + "');";
			ExecJS(jsFunction);

			// We need to re-set the selected media files so native picker clears any pending files
			if (_mediaFileList != null)
			{
				// The media list is cleared only after a successful send, so files stay attached
				// if the send throws.
				_mediaFileList.mediaFiles.Clear();
			}
			// Set New Data Dirty
			App.Repo.NewDataForSync = true;

		}
		catch (Exception pe)
		{
			ExecJS("serverError('" + JsonUtil.SafeJson(pe.Message) + "')");
		}
	}

}
