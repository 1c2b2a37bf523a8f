/*
 * Edits the selected child's time-out plan. The location and minutes are read from the child
 * record and sent along with the current user id. Saving writes them back through TimeOutSet,
 * flags new sync data and closes the page.
 */
using AttendMobile.Models;
using Android.Bluetooth;
using Plugin.Firebase.CloudMessaging;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AttendMobile;

public class TimeOutPlanPage : AttendContentPage
{

    public TimeOutPlanPage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("timeOutPlan");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {

            case "GetTimeOutPlan":
                await GetTimeOutPlan();
                break;

            case "SaveTimeOutPlan":
                var timeOutPlan = DeserializeMhData<TimeOutPlan>(data);
                if (timeOutPlan != null)
                {
                    await SaveTimeOutPlan(timeOutPlan);
                }
                break;

            case "Cancel":
                await Navigation.PopAsync();
                break;
        }
    }

    private async Task GetTimeOutPlan()
    {
        var child = await App.Repo.ChildGetSelected();
        // parentId is filled from AppState.UserId for the page, but saving ignores it and uses
        // only location and minutes.
        var timeOutPlan = new TimeOutPlan
        {
            parentId = AppState.UserId,
            location = child.timeOutLocation,
            minutes = child.timeOutMinutes

        };

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(timeOutPlan, new JsonSerializerOptions()));
        string script = "dataLoadedJson('" + str + "');";
        ExecJS(script);
    }
    private async Task SaveTimeOutPlan(TimeOutPlan timeOutPlan)
    {
        // The child comes from AppState at save time, not from the submitted plan.
        int childId = AppState.SelectedChildId;
        await App.Repo.TimeOutSet(childId, timeOutPlan.location, timeOutPlan.minutes);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
