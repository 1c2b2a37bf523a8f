/*
 * Lets the user pick an icon for one activity. The stored activity is sent to the page as JSON.
 * The activity the page sends back is saved as a whole, then sync data is flagged and the page
 * closes.
 */
using AttendMobile.Downloader;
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

public class VisualScheduleIconPage : AttendContentPage
{
    public Guid _activityId { get; set; }

    public VisualScheduleIconPage(Guid ActivityId) : base(false)
    {
        _activityId = ActivityId;
    }

    public override Task WebViewReady()
    {
        loadHtml("visualScheduleIcon");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetSelectedIcon":
                await GetSelectedIcon();
                break;
            case "SelectIcon":
                // Only a non-null deserialized activity is saved; otherwise the page stays open.
                var activity = DeserializeMhData<Activity>(data);
                if (activity != null)
                    await SaveActivity(activity);

                break;
        }
    }

    private async Task GetSelectedIcon()
    {
        var activity = await App.Repo.ActivityGet(_activityId);

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(activity, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }

    private async Task SaveActivity(Activity activity)
    {
        // The whole activity from the page is passed to ActivitySaveActivity, not only its icon
        // field.
        await App.Repo.ActivitySaveActivity(activity);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
