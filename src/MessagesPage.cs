using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Conversations of the user: clinicians and caregivers for the primary parent, the primary parent
/// for anyone else. Opening one shows MessageUserPage.
/// </summary>
public class MessagesPage : AttendContentPage
{
	bool _openedUser = false;

	public MessagesPage() : base(false)
	{
	}

	public override Task WebViewReady()
	{
		loadHtml("messages");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Coming back from a conversation reloads the list, so its new-message counts are current.
	/// </summary>
	protected async override void OnAppearing()
	{
		base.OnAppearing();
		if (_openedUser)
		{
			_openedUser = false;
			await GetMessageUsers();
		}
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetMessageUsers":
				await GetMessageUsers();
				break;
			case "MessageUserClicked":
				_openedUser = true;
				await Navigation.PushAsync(new MessageUserPage(int.Parse(data.ToString())));
				break;
		}
	}

	private async Task GetMessageUsers()
	{
		List<MessageUser> users;
		if (AppState.IsPrimaryParent)
		{
			var parent = await App.Repo.ParentGet();
			users = await App.Repo.MessagesGetUsers(parent?.messageProviderDisabled ?? false);
		}
		else
		{
			users = await App.Repo.MessagesGetPrimaryParent();
		}
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(users));
		ExecJS($"setMessageUsers('{json}');");
	}
}
