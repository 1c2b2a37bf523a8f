/*
 * Lists incidents a page at a time in a web view and opens one for editing or starts a new one.
 * LoadIncidentsData fetches the page given by _pageNumber and passes it, with that number, to the
 * script's setIncidents. Each appearance after the HTML has loaded reloads the list, so changes
 * saved on IncidentPage show on return.
 */
using AttendMobile.Models;
using System;
using System.Threading.Tasks;
using System.Text.Json;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class IncidentsPage : AttendContentPage
{
    int _pageNumber = 0;

    public IncidentsPage() : base(false)
    {
    }
    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("incidents");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // WebViewReady sets mobileUiLoaded to AppState.MobileUiVersion, so this reload runs only
        // after that has happened.
        if (mobileUiLoaded == AppState.MobileUiVersion)
        {
            await LoadIncidentsData();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "LoadIncidentsData":
                await LoadIncidentsData();
                break;
            case "NextPage":
                _pageNumber++;
                await LoadIncidentsData();
                break;
            case "PrevPage":
                // A PrevPage on page 0 returns without reloading, so the index stays at 0 or
                // above.
                if (_pageNumber <= 0) return;
                _pageNumber--;
                await LoadIncidentsData();
                break;
            case "IncidentView":
                Guid incidentId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new IncidentPage(incidentId, false));
                break;
            case "IncidentNew":
                // The new incident's id is chosen here, before anything is stored, and
                // IncidentPage builds the blank incident under it.
                await Navigation.PushAsync(new IncidentPage(Guid.NewGuid(), true));
                break;
        }
    }
    #endregion
    #region MOBILE_CALLABLE
    private async Task LoadIncidentsData()
    {
        var incidentsData = await App.Repo.IncidentDisplaysGet(_pageNumber);     
        string incidentsJson = SafeJson(JsonSerializer.Serialize(incidentsData));
        string js = $"setIncidents({_pageNumber}, '{incidentsJson}');";

        ExecJS(js);
    }
    #endregion
}
