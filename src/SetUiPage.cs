namespace AttendMobile;

/// <summary>
/// Short-lived page that shows the setup UI once, then closes itself.
/// </summary>
public class SetUiPage : AttendContentPage
{
	public SetUiPage() : base(false)
	{
		// Clears the flag at construction so the setup page is not shown again.
		AppState.ShowSetupUi = false;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
	}

	public override async Task WebViewReady()
	{
		loadHtml("setUi");
		mobileUiLoaded = AppState.MobileUiVersion;
		// Keeps the page visible for 1.5 seconds before popping it, unless Cancel closed it first.
		await Task.Delay(1500);
		if (Navigation.NavigationStack.LastOrDefault() == this) await Navigation.PopAsync();
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method) {
			case "Cancel":
				await Navigation.PopAsync();
				break;
		}
	}
}
