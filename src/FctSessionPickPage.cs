/*
 * Shows a web view page for picking one FCT. MobileHook dispatches named requests: "GetFCTS"
 * fetches the FCT list with the primary-parent flag and sends it to the page as JSON,
 * "FctSessionNew" parses the chosen id, closes this page and hands the id to the callback given at
 * construction, and "CloseModal" only closes.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class FctSessionPickPage : AttendContentPage
{
    public Action<Guid> _FctPickedAction { get; set; }

    public FctSessionPickPage(Action<Guid> FctPickedAction) : base(false)
    {
        _FctPickedAction = FctPickedAction; 
    }

    public override Task WebViewReady()
    {
        loadHtml("fctSessionPick", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetFCTS":
                await GetFCTS();
                break;
            case "FctSessionNew":
                // Guid.Parse throws if data does not hold a GUID string.
                Guid fctId = Guid.Parse(data.ToString());

                // Popping first means anything the callback pushes lands above the caller, not
                // above this picker.
                await Navigation.PopAsync();
                _FctPickedAction?.Invoke(fctId);
                break;
            case "CloseModal":
                await Navigation.PopAsync();
                break;
        }
    }

    private async Task GetFCTS()
    {
        var fctData = new FctData
        {
            isPrimary = AppState.IsPrimaryParent,
            fcts = await  App.Repo.FctsGet()
        };

        // Serialize your data object to a JSON string
        string jsonString = JsonUtil.SafeJson(JsonSerializer.Serialize(fctData));

        // Call the JavaScript function with the serialized JSON string
        var script = $"dataLoadedJson('{jsonString}');";
        ExecJS(script);
    }
}
