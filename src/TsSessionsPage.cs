/*
 * Pages through the list of Ts sessions and opens them for editing or creation. Opening a session,
 * or picking a Ts for a new one, sets updatePageData, and from then on every OnAppearing reloads
 * the current list page, for example after the editor pops. The page number is zero-based, and
 * PrevPage stops at 0.
 */
namespace AttendMobile;

public class TsSessionsPage : AttendContentPage
{
	private bool updatePageData;
	private int _pageNumber = 0;

	public TsSessionsPage() : base(false)
	{
	}
	
	public override Task WebViewReady()
	{
		loadHtml("tsSessions");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		if( updatePageData ) {
			await TsSessionsGet();
		}
	}
	
	public override async Task MobileHook(string method, object data)
	{
		switch (method) {
			
			case "TsSessionsGet":
				await TsSessionsGet();
				break;
			case "TsSessionNew":
				// TsPickedAsync is invoked by the picker after the picker has popped, and it
				// pushes the editor for a new session.
				await Navigation.PushAsync(new TsSessionPickPage(TsPickedAsync));
				break;
			case "TsSession":
				updatePageData = true;
				var ssid = Guid.Parse(data.ToString());
				// A null tsId with isNew set to false makes the editor load the existing session
				// by its id.
				await Navigation.PushAsync(new TsSessionPage(null, ssid, false));
				break;
			case "NextPage":
				_pageNumber++;
				await TsSessionsGet();
				break;
			case "PrevPage":
				if( _pageNumber > 0) {
					_pageNumber--;
					await TsSessionsGet();
				}
				break;
		}
	}

	/// <summary>
	/// Declared async void to match Action&lt;Guid&gt;, so the picker cannot await it.
	/// </summary>
	public async void TsPickedAsync(Guid tsId) {

		updatePageData = true;
		await Navigation.PushAsync(new TsSessionPage(tsId, null, true));
	}
	private async Task TsSessionsGet() {
		var jsonRes = JsonUtil.SafeJson( System.Text.Json.JsonSerializer.Serialize(await App.Repo.TsSessionsLightForPage(_pageNumber)));
		var build = $"renderTsSessionsJson({_pageNumber}, '{jsonRes}');";
		ExecJS(build);
	}
}
