/*
 * Shows a paged list of FCT sessions in a web view and answers its requests: load the current
 * page, step the page forward or back, open an existing session, or pick an FCT through
 * FctSessionPickPage, whose callback FctPicked opens a new session page. Before either session
 * page is pushed, updatePageData is set, so OnAppearing reloads the list on return; nothing clears
 * the flag, so each later appearance reloads too.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class FctSessionsPage : AttendContentPage
{
    /// <summary>
    /// Zero-based page index sent both to the repository and to the script.
    /// </summary>
    int _pageNumber = 0;
    bool updatePageData = false;

    public FctSessionsPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("fctSessions", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (updatePageData)
            await FctSessionsGet();
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "FctSessionsGet":
                await FctSessionsGet();
                break;
            case "FctSessionNew":
                await Navigation.PushAsync(new FctSessionPickPage(FctPicked));
                break;
            case "FctSession":
                updatePageData = true;
                Guid thisSesId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new FctSessionPage(null, thisSesId, false));
                break;
            case "NextPage":
                _pageNumber++;
                await FctSessionsGet();
                break;
            case "PrevPage":
                // At page 0 nothing changes and nothing reloads.
                if (_pageNumber > 0)
                {
                    _pageNumber--;
                    await FctSessionsGet();
                }

                break;

        }
    }

    /// <summary>
    /// Passed as an Action&lt;Guid&gt;, hence async void rather than Task.
    /// </summary>
    public async void FctPicked(Guid fctId)
    {
        updatePageData = true;
        await Navigation.PushAsync(new FctSessionPage(fctId, null, true));
    }

    async Task  FctSessionsGet()
    {
        var SessionDataToPage = await App.Repo.FctSessionsLightForPage(_pageNumber);

        string jsonString = JsonUtil.SafeJson(JsonSerializer.Serialize(SessionDataToPage));

        // Call the JavaScript function with the serialized JSON string
        var script = $"renderFctSessionsJson({_pageNumber}, '{jsonString}');";
        ExecJS(script);
    }
}
