/*
 * Shows the selected child's active routines as a visual schedule and can email it through the web
 * service. Primary parents can tap an activity to pick its icon. Coming back from the icon page,
 * or an earlier offline email attempt, makes the schedule reload the next time the page appears.
 */
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Licensing;
using Syncfusion.Maui.PdfViewer;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace AttendMobile;

public class VisualSchedulePage : AttendContentPage
{

    /// <summary>
    /// Set after an offline attempt or an icon pick, so the page reloads when it appears again.
    /// </summary>
    bool updatePageData = false;

    public VisualSchedulePage() : base(false)
    { }

    public override Task WebViewReady()
    {
        loadHtml("visualSchedule");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The flag is never cleared in this class, so once set, every later appearance reloads.
        if (updatePageData)
            await GetActiveSchedule();

    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "Cancel":
                await Navigation.PopAsync();
                break;

            case "GetActiveSchedule":
                await GetActiveSchedule();
                break;

            case "PickIcon":
                // For a user who is not the primary parent, the hook is ignored and the icon
                // picker never opens.
                if (!AppState.IsPrimaryParent)
                    break;
                var activityId = Guid.Parse(data.ToString());
                // Set before the push so that the reload runs when this page reappears after the
                // icon pick.
                updatePageData = true;
                await Navigation.PushAsync(new VisualScheduleIconPage(activityId));
                break;

            case "EmailVisualSchedule":
                await EmailVisualSchedule();
                break;

            case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                break;
        }
    }

    private async Task GetActiveSchedule()
    {
        var childId = AppState.SelectedChildId;
        // Reads the active routines for the child selected at the time of the call.
        var routines = await App.Repo.RoutinesGetActive(childId, true);
        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(routines, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }

    private async Task EmailVisualSchedule()
    {
        // When offline, the email is not sent; the page is told it is offline and is marked to
        // reload on its next appearance.
        if (!AppState.IsOnline)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }
        try
        {
            var response = await App.WebService.SendVisualSchedule();
            string str = JsonUtil.SafeJson(JsonSerializer.Serialize(response, new JsonSerializerOptions()));
            string script = "visualScheduleSentJson('" + str + "');";
            ExecJS(script);
        }
        catch (System.Exception ex)
        {
            // Server failures reach the page as a JSON-encoded message string passed to
            // serverError.
            ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
        }

    }
}
