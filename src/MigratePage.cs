/*
 * Loads the migratev4 page and pops itself when the page sends "close".
 */
using System.Text.Json;

namespace AttendMobile;

public class MigratePage : AttendContentPage
{
	public MigratePage() : base(false)
	{
	}

	public override async Task MobileHook(string method, object data)
	{
		switch (method) {
			case "getdata":
				break;
			case "close":
				Navigation.PopAsync();
				break;
		}
	}
	
	private void GetData() {
	}
	
	public override Task WebViewReady()
	{
		loadHtml("migratev4");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}
	
}
