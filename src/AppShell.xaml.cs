/*
 * Hosts the app's main tabs and drives start-up, push-notification routing and the screens that
 * end a session. The constructor subscribes to Firebase Cloud Messaging received and tapped
 * events. It then runs InitApp, which applies the stored branding and language and opens the local
 * repository. After that it either shows the UI download page or selects the last tab and calls
 * StartApp. Notifications go from the event handlers to HandleNotifcation, which either stores
 * them for later or moves them to the main thread, and then to ShowNotifcation, which parses a
 * colon-separated clickAction and opens the matching page. State is shared through static
 * AppState, including the five tab content pages that a login change recreates.
 */
using AttendMobile.Downloader;
using AttendMobile.Models;
using Plugin.Firebase.CloudMessaging;
using Plugin.Firebase.CloudMessaging.EventArgs;
using System.Net.Http.Headers;
namespace AttendMobile;

public partial class AppShell : Shell
{
	/// <summary>
	/// The notification handlers are attached before InitApp starts. InitApp is async void, so the
	/// constructor returns before the repository is open, and InitApp's exceptions never reach the
	/// code that created the shell.
	/// </summary>
	public AppShell()
	{
		InitializeComponent();
        CrossFirebaseCloudMessaging.Current.NotificationReceived += Current_NotificationReceived;
        CrossFirebaseCloudMessaging.Current.NotificationTapped += Current_NotificationTapped;

        InitApp();
    }

	/// <summary>
	/// GetAppFreshOrUpdateStatus must run before IsFreshInsatll and IsUpdate are read, because the
	/// repository creates tables only on a fresh install or an update. When MobileUiVersion is 0,
	/// the download page is shown and StartApp runs later from the UIDownloaded callback instead of
	/// here.
	/// </summary>
	private async void InitApp()
	{
		SetBrandingColor(AppState.BrandingColor);
		SetTabLang(AppState.Lang);


        AppState.GetAppFreshOrUpdateStatus();
        bool createTables = false;
        if (AppState.IsFreshInsatll || AppState.IsUpdate)
        {
            createTables = true;
        }

        await App.Repo.InitRepo(createTables);

        if(AppState.MobileUiVersion == 0)
        {
            // The modal push is not awaited, so InitApp finishes while the download page is still
            // opening.
            Navigation.PushModalAsync(new DownloadPage(UIDownloaded, false));
        }
        else
        {
            SetMainTabSelected(AppState.LastSelectedTab);
            StartApp();
        }
    }

	/// <summary>
	/// The push is posted to the main thread so this can be called from a background thread. It
	/// reuses the same callback as the first download.
	/// </summary>
	public async void DownloadUpdatedUi()
	{
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Navigation.PushModalAsync(new DownloadPage(UIDownloaded, false));
        });
    }

    /// <summary>
    /// Tab titles are re-applied from AppState.Lang. Branding is reset only when the downloaded
    /// tint differs from the stored one. StartApp then decides between the setup flow and sync.
    /// </summary>
    private async void UIDownloaded(DownloadRes res)
    {
        SetTabLang(AppState.Lang);
        if(res.brandingTintColor != AppState.BrandingColor) {
            SetBrandingColor(res.brandingTintColor);
        }
        StartApp();
    }

    /// <summary>
    /// Runs when the user taps a notification. Only notifications whose data carries a clickAction
    /// are handled, and only once a main page exists. appIsOpen is false, so HandleNotifcation
    /// either stores the action or pops to the root first.
    /// </summary>
    private void Current_NotificationTapped(object sender, FCMNotificationTappedEventArgs e)
    {
        IDictionary<string, string> data = e.Notification.Data;
        if (data.ContainsKey("clickAction"))
        {
            var clickAction = data["clickAction"];

            if (Application.Current != null && Application.Current.MainPage != null)
            {
                HandleNotifcation(false, e.Notification.Title, e.Notification.Body, clickAction);
            }
        }
    }

    /// <summary>
    /// Runs for notifications that arrive while the app is in the foreground. Only clickActions
    /// starting with "newmessage" are handled, and all others are ignored. appIsOpen is true, so
    /// the user is asked before the app navigates away.
    /// </summary>
    private void Current_NotificationReceived(object sender, FCMNotificationReceivedEventArgs e)
    {
        IDictionary<string, string> data = e.Notification.Data;
        if (data.ContainsKey("clickAction"))
        {
            var clickAction = data["clickAction"];
            if (clickAction.StartsWith("newmessage"))
            {
                HandleNotifcation(true, e.Notification.Title, e.Notification.Body, clickAction);
            }
        }     
    }

    private void SetNotifcationChild()
    {
    }

    /// <summary>
    /// Field 0 of clickAction picks the page and later fields carry its arguments. Field 4, when
    /// present, names the child: "x:a:b:c:7" targets child 7. A value of -1, or fewer than five
    /// fields, falls back to the selected child. A resolved child id of 0 shows nothing. A
    /// different child is made the selected child before any page opens.
    /// </summary>
    public async void ShowNotifcation(bool appIsOpen, string tilte, string body, string clickAction)
    {
        int childId = 0;
        var actions = clickAction.Split(':');
        if(actions.Length > 4)
        {
            childId = int.Parse(actions[4]);
            if(childId == -1)
            {
                childId = AppState.SelectedChildId;
            }
        } 
        else
        {
            childId = AppState.SelectedChildId;
        }
        
        if(childId == 0)
        {
            return;
        }

        if (childId != AppState.SelectedChildId)
        {
            await AppState.SetSelectedChildAndName(childId);
        }

        int reminderType = 0;
        int number2 = 0;
        int number1 = 0;
        string clickActionToPass = "";
        InfoModal infoModal;

        switch (actions[0])
        {
            // Each caregiver check-in opens with a new Guid.
            case "tftccaregivercheckin":
                await Navigation.PushAsync(new TcCaregiverCheckInPage(Guid.NewGuid(), true));
                break;
            case "invsuitscore":
                await Navigation.PushAsync(new TcInvSuitPage());
                break;
            // The body is wrapped in a div with white-space pre-line so its line breaks survive
            // HTML rendering. clinreminder builds the same modal with toolId 5, while unknown
            // actions use toolId 3.
            case "tftccatch":
                infoModal = new InfoModal()
                {
                    title = tilte,
                    message = "<div style='white-space: pre-line'>" + body + "</div>",
                    toolId = 5
                };
                await Navigation.PushModalAsync(new InfoModalPage(infoModal));
                break;
            case "tftcearnscore":
                var earnId = Guid.Parse(actions[1]);
                await Navigation.PushAsync(new TcEarnScorePage(earnId));
                break;
            case "tftcbcscore":
                var bcId = Guid.Parse(actions[1]);
                Guid bcSessionId = Guid.NewGuid();
                await Navigation.PushAsync(new TcBehContractScorePage(bcId, bcSessionId, true));
                break;
            case "tftcyouthcheckin":
                await Navigation.PushAsync(new TcYouthCheckInPage(DateTime.Today));
                break;

            // Field 1 is the message Guid and field 2 the other user's id. If a message page for
            // that user is already open, the message is handed to it without navigating. Otherwise
            // a foreground notification asks first, and a tapped one navigates directly.
            case "newmessage":
                int forUserId = int.Parse(actions[2]);
                Guid newMessageId = Guid.Parse(actions[1]);
                if (AppState.OpenMessageUserPage != null && AppState.OpenMessageUserPage.ForUserId == forUserId)
                {
                    await AppState.OpenMessageUserPage.NewMessageRecieved(newMessageId);
                }
                else
                {
                    if (appIsOpen)
                    {
                        if(await DisplayAlert("New Message", "You have a new message, would you like to view it now?", "Yes", "Later")){
                            await Navigation.PushAsync(new MessageUserPage(forUserId, newMessageId));
                        }
                    } else 
                    {
                        await Navigation.PushAsync(new MessageUserPage(forUserId, newMessageId));
                    }
                }
                break;
            case "fctscore":
                var fctId = Guid.Parse(actions[1]);
                await Navigation.PushAsync(new FctSessionPage(fctId, null, true));
                break;
            case "tsscore":
                var tsId = Guid.Parse(actions[1]);
                await Navigation.PushAsync(new TsSessionPage(tsId, null, true));
                break;
            case "reward":
                Guid? routineId;
                // "*" means no specific routine, passed on as null: every reward of today.
                if (actions[1] == "*")
                {
                    routineId = null;
                }
                else
                {
                    routineId = Guid.Parse(actions[1]);
                }
                await Navigation.PushAsync(new ReinforcerViewPage(routineId));
                break;
            case "reminder":
                reminderType = int.Parse(actions[1]);
                number1 = int.Parse(actions[2]);

                // Only type 101 carries a second number in field 3; for any other type it is
                // forced to 0, so e.g. "reminder:101:7:12" passes "101:7:12" and
                // "reminder:5:7" passes "5:7:0".
                if (reminderType == GlobalConstants.NOTIFICATION_IU_SCHEDULED_BEHAVIORS)
                {
                    number2 = int.Parse(actions[3]);
                }
                else
                {
                    number2 = 0;
                }
                clickActionToPass = $"{reminderType}:{number1}:{number2}";
                await Navigation.PushAsync(new PracticeReminderPage(clickActionToPass));
                break;
            case "checkin":
                await Navigation.PushAsync(new CheckInPage(DateTime.Today));
                break;
            case "clinreminder":
                infoModal = new InfoModal()
                {
                    title = tilte,
                    message = "<div style='white-space: pre-line'>" + body + "</div>",
                    toolId = 5
                };
                await Navigation.PushModalAsync(new InfoModalPage(infoModal));
                break;

            default:
                infoModal = new InfoModal()
                {
                    title = tilte,
                    message = "<div style='white-space: pre-line'>" + body + "</div>",
                    toolId = 3
                };
                await Navigation.PushModalAsync(new InfoModalPage(infoModal));
                break;
        }
    }
    
    /// <summary>
    /// A null clickAction is ignored. A tap that arrives before the app is initialised is deferred.
    /// The stored buildVersion preference (default "0") must equal AppInfo.BuildString, or the
    /// notification is dropped. When they match, the title, body and action are kept in AppState
    /// and WebService.DoNotifcationTimer is started to show them later.
    /// </summary>
    public async void HandleNotifcation(bool appIsOpen, string tilte, string body, string clickAction)
    {
        if (clickAction == null)
        {
            return;
        }

        if (appIsOpen == false && AppState.IsAppInitalized == false)
        {
            // this mean it was a push and the device is not set up
            
            // check correct app version is intalled and not the old app
            var inst = int.Parse(Preferences.Default.Get("buildVersion", "0"));
            var curr = int.Parse(AppInfo.BuildString);

            if(inst != curr)
            {
                return;
            }
            
            AppState.ClickActionForNotifcation = clickAction;
            AppState.TitleForNotifcation = tilte;
            AppState.BodyForNotifcation = body;
            App.WebService.DoNotifcationTimer();
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // For tapped notifications the stack is popped to the root first, so the new page sits
            // directly on the tab's root. In-app notifications keep the current page underneath.
            if(appIsOpen == false) { 
                await Navigation.PopToRootAsync();
            }
            // ShowNotifcation is async void and is not awaited, so its navigation finishes after
            // this lambda returns.
            ShowNotifcation(appIsOpen, tilte, body, clickAction);
        });
    }


    /// <summary>
    /// Errors are shown only after initialisation, so they stay hidden during setup. The alert is
    /// posted to the main thread because callers may be on a background thread.
    /// </summary>
    public void ShowWsError(string message)
    {
        if (AppState.IsAppInitalized)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert("Error", message, "OK");
            });
        }
    }

    /// <summary>
    /// Only "es" selects Spanish titles. Any other value, including null, gives English.
    /// </summary>
    public void SetTabLang(string lang)
    {
        if (lang == "es")
        {
            learnTab.Title = "Aprender";
            attendTab.Title = "Asistir";
            trackTab.Title = "Pista";
            connectTab.Title = "Conectar";
        }
        else
        {
            learnTab.Title = "Learn";
            attendTab.Title = "Attend";
            trackTab.Title = "Track";
            connectTab.Title = "Connect";

        }
    }

    /// <summary>
    /// The value is stored in AppState before it is parsed, and Color.FromArgb takes a hex string
    /// such as "#1E88E5". The same colour is used for the tab icons and the tab titles.
    /// </summary>
    public void SetBrandingColor(string brandingColor)
    {
        AppState.BrandingColor = brandingColor;
        var brandingColorVal = Color.FromArgb(brandingColor);
        AppShell.SetTabBarForegroundColor(this, brandingColorVal);
        AppShell.SetTabBarTitleColor(this, brandingColorVal);

    }

    /// <summary>
    /// IsDownloadingContent is set before the background task starts, so repeated calls return
    /// early while a download runs. On success the pending flag is cleared and AllContentDownloaded
    /// is set. On failure only the busy flag is cleared, so a later call can try again.
    /// </summary>
    public void DownloadContent()
    {
        if (AppState.IsDownloadingContent)
        {
            return;
        }
        AppState.IsDownloadingContent = true;

        // download new content in backgound
        Task.Run(async () =>
        {
            try
            {
                AbConsole.Log("SYNC", "DownloadAllContentInBackgroundAsync START");

                await BackgroundDownloader.DownloadAllContentInBackgroundAsync();

                AbConsole.Log("SYNC", "DownloadAllContentInBackgroundAsync DONE");

                AppState.IsDownloadingContent = false;
                AppState.DownLoadContent = false;
                AppState.AllContentDownloaded = true;
            }
            catch
            {
                AppState.IsDownloadingContent = false;
            }

        });
    }

    /// <summary>
    /// Setup is needed unless there is a non-empty auth token and the device is registered. Before
    /// StartPage is shown, a non-tab page whose direct base type is AttendContentPage is popped to
    /// the root. A page from a deeper subclass does not match that check. Without setup, the app is
    /// marked initialised and the sync timer starts. The child title is set in both cases.
    /// </summary>
    public void StartApp()
    {
        bool StartNew = true;
        if(AppState.AuthToken != "" && AppState.DeviceRegistered)
        {
            StartNew = false;
        }

        if (StartNew)
        {
            var cp = Shell.Current.CurrentPage;
            if(cp != null && cp.GetType().BaseType == typeof(AttendContentPage) && ((AttendContentPage)cp).isTabPage == false)
            {
                Navigation.PopToRootAsync();
            }
            Navigation.PushModalAsync(new StartPage());
        }
        else
        {
            AppState.IsAppInitalized=true;
            App.WebService.DoSyncTimer();
        }

        SelectedChildSetTitle();
    }

    /// <summary>
    /// The child record is read with Task.Run(...).Result, which blocks the calling thread until
    /// the repository returns. A selected id of 0 clears the title.
    /// </summary>
    public void SelectedChildSetTitle()
    {
        if (AppState.SelectedChildId != 0)
        {
            var child = Task.Run(async () =>
            {
                return await App.Repo.ChildGet(AppState.SelectedChildId);
            }).Result;
            setTitle(child.firstName);
        } 
        else
        {
            setTitle("");
        }
    }
    

    public void setTitle(string title)
    {
        myTitleView.Text = title;
    }

    public void testAppShell()
    {
        DisplayAlert("AppShell", "Testing app shell call", "OK");
    }

    /// <summary>
    /// Any number that matches none of the four cases, including TAB_ATTEND, selects the Attend
    /// tab. The switch itself is posted to the main thread.
    /// </summary>
    public void SetMainTabSelected(int TabNumber)
    {
        ShellItem shellItem = MTabAttend;
        switch (TabNumber)
        {
            case AppState.TAB_LEARN:
                shellItem = MTabLearn;
                break;
            case AppState.TAB_PLAN:
                shellItem = MTabPlan;
                break;
            case AppState.TAB_TRACK:
                shellItem = MTabTrack;
                break;
            case AppState.TAB_CONNECT:
                shellItem = MTabConnect;
                break;
        }
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Shell.Current.CurrentItem = shellItem;
        });
    }
    
    public void SetLearnTabSelected()
    {
        SetMainTabSelected(AppState.TAB_LEARN);
    }

    public void setColorEg()
    {

    }

    /// <summary>
    /// Only the token is cleared and DeviceRegistered stays as it is, so the next StartApp still
    /// goes to StartPage.
    /// </summary>
    public async Task LogoutAction()
    {
        AppState.AuthToken = "";
        MainThread.BeginInvokeOnMainThread(async () => {
            await Navigation.PushModalAsync(new StartPage());
        });
    }

    /// <summary>
    /// Pages are recreated when the user, branding or language changes. A previousUserId of 0
    /// counts as no previous user: going from 0 to user 12 triggers no reload by itself. The five
    /// needs-reload flags are cleared, then every existing tab page is rebuilt. ShowSetupUi is
    /// turned off in every case.
    /// </summary>
    public async Task HandleLogedInUser(LogedInData data)
    {
        bool reloadcontentpages = false;

        if (data.previousUserId != 0 && data.previousUserId != data.userId)
        {
            reloadcontentpages = true;
        }
        if (data.previousBranding != data.branding)
        {
            reloadcontentpages = true;
        }
        if (data.previousLang != data.lang)
        {
            reloadcontentpages = true;
        }

        if (reloadcontentpages)
        {
            for(int x=0; x<5; x++)
            {
                AppState.attendMainPagesNeedReload[x] = false;
            }
            for (int x = 0; x < 5; x++)
            {
                if(AppState.attendContentPages[x] != null)
                {
                    AppState.attendContentPages[x].ReCreatePage();
                }
            }
        }
        
        AppState.ShowSetupUi = false;

    }

    /// <summary>
    /// Both the token and the registration are cleared, so StartApp treats the next start as new.
    /// The stack is popped before StartPage opens modally.
    /// </summary>
    public async Task HandleDeviceNotActive()
    {
        AppState.AuthToken = "";
        AppState.DeviceRegistered = false;
        MainThread.BeginInvokeOnMainThread(async () => {
            await Navigation.PopToRootAsync();
            await Navigation.PushModalAsync(new StartPage());
        });
    }

    /// <summary>
    /// Resets the session the same way as an inactive device, but shows NewAppNeededPage instead of
    /// StartPage.
    /// </summary>
    public async Task HandleNewAppNeeded()
    {
        AppState.AuthToken = "";
        AppState.DeviceRegistered = false;
        MainThread.BeginInvokeOnMainThread(async () => {
            await Navigation.PopToRootAsync();
            await Navigation.PushModalAsync(new NewAppNeededPage());
        });
    }

    /// <summary>
    /// Only the token is cleared, and the device stays registered.
    /// </summary>
    public async Task HandleLicenseExpired()
    {
        AppState.AuthToken = "";
        MainThread.BeginInvokeOnMainThread(async () => {
            await Navigation.PopToRootAsync();
            await Navigation.PushModalAsync(new LicenseExpiredPage());
        });
    }

    /// <summary>
    /// Walks all five tab slots and skips the ones whose page has not been created.
    /// </summary>
    public void UpdateMainTabsData()
    {
        for(int x=0; x<5; x++)
        {
            if (AppState.attendContentPages[x] != null)
            {
                AppState.attendContentPages[x].UpdateData();
            }
        }
    }

    /// <summary>
    /// Nothing happens unless the count changed. Then every existing tab page rebuilds its menu on
    /// the main thread. After that the selected child is reset: the first child when none is
    /// selected, otherwise the same child fetched again so its name is refreshed.
    /// </summary>
    public async void UpdateChildrenCountAsync()
    {
        var newCount = await App.Repo.ChildrenCount();
        if(newCount != AppState.ChildrenCount)
        {
            AppState.ChildrenCount = newCount;
            MainThread.BeginInvokeOnMainThread(async () => {
                for (int x = 0; x < 5; x++)
                {
                    if (AppState.attendContentPages[x] != null)
                    {
                        AppState.attendContentPages[x].AddMenu();
                    }
                }
                if (AppState.SelectedChildId == 0)
                {
                    var fc = await App.Repo.ChildGetFirst();
                    AppState.SetSelectedChild(fc.id, fc.firstName);
                } 
                else
                {
                    var fc = await App.Repo.ChildGet(AppState.SelectedChildId);
                    AppState.SetSelectedChild(fc.id, fc.firstName);
                }
            });
        }
    }

    /// <summary>
    /// Makes the given child the selected one and logs the id under "FU".
    /// </summary>
    public async void ReturnFromFollowUpMc(int currentChildId)
    {
        AbConsole.Log("FU", $"Return and set child id {currentChildId}");
        await AppState.SetSelectedChildAndName(currentChildId);
    }
}
