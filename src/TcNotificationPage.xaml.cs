/*
 * Loads and saves the selected child's notification settings in a web view, and guards against
 * leaving with unsaved edits. GetNotifications gathers feature flags, earn and behavior-contract
 * entities, notifications and selected behaviors into one object for the script. The page listens
 * to Shell navigation only while visible. If an edit has been reported, a leaving navigation waits
 * for confirmation and is cancelled when the user declines. Saving clears the dirty flag first, so
 * the pop after writing does not ask.
 */
using AttendMobile.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class TcNotificationPage : AttendContentPage
{
    /// <summary>
    /// Set by the web view on any edit and cleared by a save, so leaving with unsaved edits asks for
    /// confirmation.
    /// </summary>
    bool _anyEntityDirty = false;

    public TcNotificationPage() : base(false)
    {
    }

    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("tcNotification");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Added on appearing and removed on disappearing, so only a visible page handles
        // navigation and repeated appearances do not stack handlers.
        Shell.Current.Navigating += Current_Navigating;
    }

    protected override void OnDisappearing()
    {
        Shell.Current.Navigating -= Current_Navigating;
        base.OnDisappearing();
    }

    private async void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        if (_anyEntityDirty)
        {
            // The deferral holds the navigation while the alert is awaited. Complete runs after
            // either answer; otherwise the navigation would stay pending.
            var deferral = e.GetDeferral();
            bool answer;

            // Only the language code es gets Spanish texts; any other value falls back to English.
            if (AppState.Lang == "es")
            {
                answer = await DisplayAlert("Cambios no guardados", "¿Estás seguro de que quieres salir sin guardar los cambios?", "OK","Cancelar");
            }
            else
            {
                answer = await DisplayAlert("Changes Not Saved", "Are you sure you want to leave without saving changes?", "OK", "Cancel");
            }
            if (!answer)
            {
                e.Cancel();
            }
            deferral.Complete();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetNotifications":
                await GetNotifications();
                break;
            case "Save":
                var notificationsData = DeserializeMhData<TcNotificationsData>(data);
                if (notificationsData == null) return;
                await SaveAndScheuldeNotifications(notificationsData);
                break;
            case "EntityDirty":
                _anyEntityDirty = true;
                break;
        }
    }
    #endregion

    #region MOBILE_CALLABLE
    private async Task GetNotifications()
    {
        var childId = AppState.SelectedChildId;
        var notificationData = new TcNotificationsData();

        notificationData.previewMode = AppState.PreviewMode;
        notificationData.parentFeatures = await App.Repo.ParentFeaturesGet();
        notificationData.earns = await App.Repo.AbEntityTcEarnsGet(childId);
        notificationData.behaviorContracts = await App.Repo.AbEntityTcBehaviorContractGet(childId);
        notificationData.notifications = await App.Repo.NotificationsGet(childId);
        notificationData.selectedChildBehaviors = await App.Repo.BehaviorsSelectedForChild(childId);
        // DayOfWeek counts Sunday as 0, so the script gets 1 for Sunday through 7 for Saturday.
        notificationData.dayOfWeek = ((int)DateTime.Now.DayOfWeek) + 1;

        string dataJson = SafeJson(JsonSerializer.Serialize(notificationData));
        string js = $"dataLoadedJson('{dataJson}');";

        ExecJS(js);
    }

    private async Task SaveAndScheuldeNotifications(TcNotificationsData notificationsData)
    {
        _anyEntityDirty = false;
        foreach (var n in notificationsData.notifications)
        {
            await App.Repo.NotificationDTSave(n);
        }

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
    #endregion
}
