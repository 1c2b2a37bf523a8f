/*
 * Shows the techniques page for the selected child. It bundles the child, the parent features, the
 * child's time-out settings and the primary-parent flag into one JSON payload. Hook calls open the
 * time-out plan page or an info modal, or close this page.
 */
using Android.Bluetooth;
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;
using System.Text.Json;

namespace AttendMobile;

public class TechniquesPage : AttendContentPage
{

    public TechniquesPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("techniques");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }


    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetTechniques":
                await GetTechniques();
                break;

            case "TimeOutPlan":
                await Navigation.PushAsync(new TimeOutPlanPage());
                break;

            case "Cancel":
                await Navigation.PopAsync();
                break;


            case "InfoModal":
                // The hook data reaches InfoModalPage through its ToString value.
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                break;
        }
    }
    private async Task GetTechniques()
    {
        Child child = await App.Repo.ChildGetSelected();
        // The time-out plan is copied from the child's timeOutLocation and timeOutMinutes;
        // parentId is left unset here.
        TimeOutPlan timeOutPlan = new TimeOutPlan
        {
            location = child.timeOutLocation,
            minutes = child.timeOutMinutes
        };
        var techniquesData = new TechniquesData4
        {
            child = child,
            parentFeatures = await App.Repo.ParentFeaturesGet(),
            timeOutPlan = timeOutPlan,
            isPrimary = AppState.IsPrimaryParent
        };


        // The whole TechniquesData4 object, including the full child record, is serialized into
        // the single-quoted argument to dataLoadedJson.
        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(techniquesData, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }

}
