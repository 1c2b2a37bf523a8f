/*
 * Runs the notifications screen: it loads the "notifications" web UI, answers its calls in
 * MobileHook, and sends data back by running JavaScript. GetNotifications collects the selected
 * child's notification data and the push-permission state from the repository and passes them to
 * dataLoadedJson. Save stores each edited notification, then pops the page. Two flags carry state
 * between calls. _anyEntityDirty is set when the web page reports an edit and cleared on save, and
 * while set it makes Shell navigation ask for confirmation. returningFromSettings is set before
 * the system settings open and makes the next AppActivated reload the data.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class NotificationsPage : AttendContentPage
{
    bool _anyEntityDirty;

    bool returningFromSettings;

    public NotificationsPage() : base()
    {
	}

    public override Task WebViewReady()
    {
        loadHtml("notifications");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The handler is added here and removed in OnDisappearing, so it only runs while this page
        // is showing and each appearance adds just one subscription.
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
            // The deferral holds Shell navigation until the alert is answered. Complete is reached
            // on both answers, so navigation either goes on or is cancelled.
            var shellDefferal = e.GetDeferral();

            // Spanish text is used only when AppState.Lang is exactly "es", otherwise English. The
            // first button ("OK") means leave and returns true; only Cancel stops the navigation.
            var result = AppState.Lang == "es" ?
            await DisplayAlert("Cambios no guardados", "¿Estás seguro de que quieres salir sin guardar los cambios?", "OK", "Cancelar")
            : await DisplayAlert("Changes Not Saved", "Are you sure you want to leave without saving changes?", "OK", "Cancel");

            if (!result)
            {
                e.Cancel();
            }

            shellDefferal.Complete();
        }
    }

    public override void AppActivated()
    {
        if (returningFromSettings)
        {
            returningFromSettings = false;
            // The data is reloaded because the user may have changed notification permission in
            // the settings screen, and notificationsOn must show the new state.
            GetNotifications();
        }

    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "Settings":
                returningFromSettings = true;
                AppInfo.Current.ShowSettingsUI();
                break;
            case "GetNotifications":
                GetNotifications(); break;
            case "Save":
                var notificationsData = this.DeserializeMhData<NotificationsData4>(data);
                // If the page data cannot be read as NotificationsData4, nothing is saved and the
                // page stays open.
                if (notificationsData == null)
                    break;
                await SaveAndScheuldeNotifications(notificationsData);
                break;
            case "EntityDirty":
                _anyEntityDirty = true;
                break;
            case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()!));
                break;
        }
    }

    async Task GetNotifications()
    {
        var notificationsOn = await AppState.FirebaseNotificationGranted();
        var childId = AppState.SelectedChildId;

        // dayOfWeek shifts .NET's Sunday = 0 numbering to 1–7, so Sunday becomes 1 and Saturday
        // (6) becomes 7.
        NotificationsData4 notificationsData = new()
        {
            previewMode = AppState.PreviewMode,
            fcts = await App.Repo.AbEntityFctsGet(childId),
            tss = await App.Repo.AbEntityTssGet(childId),
            notifications = await App.Repo.NotificationsGet(childId),
            routines = await App.Repo.RoutinesGetActiveRoutines(childId),
            selectedChildBehaviors = await App.Repo.BehaviorsSelectedForChild(childId),
            techniquesActive = await App.Repo.ParentFeaturesGet(),
            dayOfWeek = (int)DateTime.Now.DayOfWeek + 1,
            setupReinforcersEnable = await App.Repo.SetupReinforcersInEnabled(),
            checkInActive = await App.Repo.CheckInActive(),
            isFullCheckIn = await App.Repo.FullCheckInEnabled(),
            useToken = await App.Repo.UseTokenGet(childId)

        };

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(notificationsData));
        // The bool becomes a bare JavaScript literal such as true. The JSON goes inside single
        // quotes, so it must pass through SafeJson first.
        var js = $"dataLoadedJson({notificationsOn.ToString().ToLower()}, '{dataJson}');";
        ExecJS(js);
    }

    async Task SaveAndScheuldeNotifications(NotificationsData4 notificationsData)
    {
        // The flag is cleared before PopAsync, so Current_Navigating does not ask the user to
        // confirm this page's own exit.
        _anyEntityDirty = false;
        App.Repo.NewDataForSync = true;
        foreach (var n in notificationsData.notifications)
        {
            await App.Repo.NotificationSave(n);
        }
        await Navigation.PopAsync();
    }
}
