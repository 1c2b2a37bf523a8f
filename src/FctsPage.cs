/*
 * Lists the FCT records in a web view and opens FctEditPage to add or edit one.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class FctsPage : AttendContentPage
{
	/// <summary>
	/// Stays false until the first list load, so the first appearance sends nothing; after that
	/// every return to this page, such as after FctEditPage pops, reloads the list.
	/// </summary>
	bool updateOnAppear = false;

    public FctsPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
		loadHtml("fcts");
		mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (updateOnAppear)
        {
            GetFcts();
        }
    }

    public override async Task MobileHook(string method, object data)
    {
		switch (method)
		{
			case "GetFCTS":
				await GetFcts();
				break;
			case "EditFCT":
                var fctId = Guid.Parse(data.ToString());
				await Navigation.PushAsync(new FctEditPage(false, fctId));
				break;
			case "AddFCT":
				// A new id is created here and passed to the edit page, which uses it for the
				// blank record.
				await Navigation.PushAsync(new FctEditPage(true, Guid.NewGuid()));
				break;
		}
    }

    private async Task GetFcts()
    {
        var fctData = new FctData
        {
            fcts = await App.Repo.FctsGet(),
            isPrimary = AppState.IsPrimaryParent
        };

        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(fctData));

        var jsFunction = "dataLoadedJson('" + jsonData + "');";
	    ExecJS(jsFunction);
        updateOnAppear = true;
    }

}
