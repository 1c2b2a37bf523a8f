/*
 * Drives the first-run and sign-in flow in a web view. SetStartStatus picks the start, login or
 * V4-migration path, and login or register-with-code authenticates and stores the session in
 * AppState. After that, the device is registered with a Firebase token and the UI is downloaded if
 * needed. The EULA is then shown or skipped, and EulaAccepted syncs data, pops this modal and
 * passes a LogedInData holding before-and-after branding, user and language to the shell. Back
 * presses are swallowed so the flow cannot be skipped.
 */
using System.Text.Json;
using AttendMobile.Downloader;
using AttendMobile.MigrateV4;
using AttendMobile.Models;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;

namespace AttendMobile;

public partial class StartPage : AttendContentPage
{
    /// <summary>
    /// Static, so a token fetched once is reused by later StartPage instances; an empty value means
    /// no token has been fetched.
    /// </summary>
    private static string _firebaseToken = "";

    /// <summary>
    /// Set by ValidatePassword when offline, so the next AppActivated re-runs SetStartStatus once.
    /// </summary>
    private bool reloadOnActivate;

    /// <summary>
    /// Filled from the login result, the migrated AppState or the stored parent. It decides between
    /// showing the eula view and going straight to EulaAccepted.
    /// </summary>
    private bool _eulaAccepted;
    private string _branding;
    /// <summary>
    /// _langChanged and _brandingChanged are set at login when the server's values differ from
    /// those in AppState.
    /// </summary>
    private bool _langChanged;
    public bool _brandingChanged;
    /// <summary>
    /// Created once per page. SetStartStatus fills the previous* fields and EulaAccepted fills the
    /// current ones before the object is passed to the shell.
    /// </summary>
    private readonly LogedInData _logedInData;
    /// <summary>
    /// Kept from the register request so the follow-up Authenticate uses the same credentials.
    /// </summary>
    private string _email;
    private string _pwd;

    public StartPage() : base(false)
    {
        _logedInData = new LogedInData();
    }

    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    public override Task WebViewReady()
    {
        loadHtml("start", "");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
    }

    public override void AppActivated()
    {
        // The flag is cleared before the call, so a second activation does not repeat it.
        if (reloadOnActivate) { reloadOnActivate = false; SetStartStatus(); }
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "ShowStart":
                ExecJS("showDiv('start');");
                break;
            case "ShowLogin":
                // The email is serialized so it arrives as a quoted, escaped JS string literal.
                ExecJS("showLogin(" + JsonSerializer.Serialize(AppState.UserEmail) + ");");
                break;
            case "ShowPermission":
                ExecJS("showDiv('permissions');");
                break;
            case "ShowRegister":
                ExecJS("showDiv('register');");
                break;
            case "ShowAlert":
            {
                var alert = DeserializeMhData<ConfrimAlert>(data);
                if (alert == null) return;
                ShowAlert(alert);
                break;
            }
            case "resetapp":
                Preferences.Default.Clear();
                DisplayAlert("RESET", "The Preferences are cleard.  Restart to do fresh", "OK");
                break;
            case "GetStartStatus":
                await this.SetStartStatus();
                break;
            case "RequestNotifcation":
                await RequestNotifcations();
                break;
            case "ForgotPassword":
                await Navigation.PushModalAsync(new ForgotLoginPage());
                break;
            case "Login":
                var loginRequest = DeserializeMhData<AuthUserRequest>(data);
                if (loginRequest == null) return;
                await LoginUser(loginRequest);
                break;
            case "AcceptEula":
                await EulaAccepted();
                break;
            case "ValidatePassword":
            {
                await this.ValidatePassword(data.ToString());
                break;
            }
            case "RegisterWithCode":
            {  
                var registerWithCode = DeserializeMhData<RegisterWithCodeActivate>(data);
                if (registerWithCode == null) return;
                await RegisterWithCodeAndActivate(registerWithCode);
                break;
            }
            case "GetCodeInfo":
                await this.GetCodeInfo(data.ToString());
                break;
        }
    }
    /// <summary>
    /// Registers with a code, then authenticates with the same email and password before storing
    /// the session. If either step fails, a fixed serverError message is sent; exceptions send
    /// their own message.
    /// </summary>
    private async Task RegisterWithCodeAndActivate(RegisterWithCodeActivate registerWithCode)
    {
        try
        {
            _email = registerWithCode.email;
            _pwd = registerWithCode.password;
            var response = await App.WebService.RegisterWithCodeAndActivate(registerWithCode);
            if (!response.registerValid)
            {
                ExecJS("serverError('Register Failed.  Please try to restart the applicaion.')");
                return;
            }

            var ar = await App.WebService.Authenticate(_email, _pwd);
            if (!ar.IsAuthenticated)
            {
                ExecJS("serverError('Authenticate Failed.  Please try to restart the applicaion.')");
                return;
            }

            // An expired license pushes its blocking page and stops here; a new-app requirement
            // pushes its page but setup continues below.
            if (ar.licenseExpired) {
                Navigation.PushModalAsync(new LicenseExpiredPage());
                return;
            }
            if (ar.newMobileAppNeeded) {
                Navigation.PushModalAsync(new NewAppNeededPage());
            }

            // Session values go into AppState only after both calls succeed, and the next step is
            // the permissions view.
            AppState.Lang = ar.Language;
            AppState.Branding = ar.Branding;
            AppState.AuthToken = ar.Token;
            AppState.UserEmail = _email;
            AppState.UserId = ar.UserId;
            ExecJS("showDiv('permissions');");
        }
        catch (Exception e)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
        }
    }

    /// <summary>
    /// When offline, sets reloadOnActivate so the start status is recomputed at the next
    /// activation.
    /// </summary>
    private async Task ValidatePassword(string password)
    {
        if (AppState.IsOnline == false)
        {
            reloadOnActivate = true;
            ExecJS("setOnline(false);");
            return;
        }

        try
        {
            var response = await App.WebService.ValidatePasswordForLang(password);
            var resJ = JsonUtil.SafeJson(JsonSerializer.Serialize(response));
            var js = $"passwordValidatedJson('{resJ}');";
            ExecJS(js);
        }
        catch (Exception e)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
        }
    }

    private async Task GetCodeInfo(string code)
    {
        if (AppState.IsOnline == false)
        {
            DisplayAlert("Not Online", "Please be sure you have an internet connection and try again.", "OK");
            return;
        }

        try
        {
            var response = await App.WebService.GetCodeInfo(code);

            // Numbers are written as JSON strings in the code info sent to the page; for example,
            // 42 becomes "42".
            var options = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.WriteAsString };
            var resJ = JsonUtil.SafeJson(JsonSerializer.Serialize(response, options));
            var js = $"gotCodeInfoJson('{resJ}');";
            ExecJS(js);
        }
        catch (Exception)
        {
            DisplayAlert("Not Online", "Please be sure you have an internet connection and try again.", "OK");
        }
    }

    /// <summary>
    /// Chooses the first view. Previous branding, user and language are recorded first for the
    /// shell hand-off. Fresh installs get the new-app view. Updates either migrate from V4,
    /// register directly when a token exists, or show login. Otherwise, UserId 0 means new app and
    /// any other id means login.
    /// </summary>
    private async Task SetStartStatus()
    {
        _logedInData.previousBranding = AppState.Branding;
        _logedInData.previousUserId = AppState.UserId;
        _logedInData.previousLang = AppState.Lang;
        if (AppState.IsFreshInsatll)
        {
            ExecJS("showNewApp();");
            return;
        }

        if (AppState.IsUpdate)
        {
            if (AppState.IsV4Update)
            {
                // If migration fails, the new-app view is shown. If it succeeds, the migrated EULA
                // flag is used, and a stored token skips the login.
                var updated = await this.MigrateFromV4Async();
                if (updated)
                {
                    _eulaAccepted = AppState.EulaAccepted;
                    if (AppState.AuthToken != "")
                        await RegisterDeviceAndPop();
                    else
                        ExecJS("showLogin(" + JsonSerializer.Serialize(AppState.UserEmail) + ");");
                }
                else
                {
                    ExecJS("showNewApp();");
                }
            }
            else if (AppState.AuthToken != "")
            {
                await RegisterDeviceAndPop();
            }
            else
            {
                ExecJS("showLogin(" + JsonSerializer.Serialize(AppState.UserEmail) + ");");
            }
        
            // Update handling ends here, so the UserId check below applies only to starts that are
            // not updates.
            return;
        }

        if (AppState.UserId == 0)
            ExecJS("showNewApp();");
        else
            ExecJS("showLogin(" + JsonSerializer.Serialize(AppState.UserEmail) + ");");
    }

    /// <summary>
    /// Requests notification permission if it is not granted, fetches the FCM token into the static
    /// field and registers the device. An empty token is turned into an exception so the alert
    /// reports it.
    /// </summary>
    private async Task RequestNotifcations()
    {
        try
        {
            if (!CrossFirebaseCloudMessaging.IsSupported)
            {
                DisplayAlert("Not Supported", "Firebase messaging not supported on this device", "OK");
                return;
            }

            var rc = await Permissions.CheckStatusAsync<NotificationPermission>();
            if (rc != PermissionStatus.Granted)
                await Permissions.RequestAsync<NotificationPermission>();

            await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
            _firebaseToken = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
            if (!string.IsNullOrEmpty(_firebaseToken))
            {
                Console.WriteLine("FCM token received");
                await RegisterDeviceAndPop();
            }
            else
            {
                throw new InvalidOperationException("Firebase token could not be retrieved");
            }
        }
        catch (Exception e)
        {
            DisplayAlert("Exception", e.Message, "OK");
        }
    }

    /// <summary>
    /// Runs the same permission and token steps as RequestNotifcations but does not register. It is
    /// used by RegisterDeviceAndPop when no token is cached. Errors are shown as alerts and not
    /// rethrown, so the caller goes on to the registration call.
    /// </summary>
    private async Task GetFireBaseToken()
    {
        try
        {
            if (!CrossFirebaseCloudMessaging.IsSupported)
            {
                DisplayAlert("Not Supported", "Firebase messaging not supported on this device", "OK");
                return;
            }
            
            var rc = await Permissions.CheckStatusAsync<NotificationPermission>();
            if (rc != PermissionStatus.Granted)
                await Permissions.RequestAsync<NotificationPermission>();

            await CrossFirebaseCloudMessaging.Current.CheckIfValidAsync();
            _firebaseToken = await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
            if (string.IsNullOrEmpty(_firebaseToken))
            {
                throw new InvalidOperationException("Firebase token could not be retrieved");
            }
        }
        catch (Exception e)
        {
            DisplayAlert("Exception", e.Message, "OK");
        }
    }

    /// <summary>
    /// Only when AppState.DeviceRegistered is false does it ensure a token, show an overlay and
    /// call RegisterDevice before the EULA step; otherwise it goes straight to that step. A
    /// registration exception ends the flow with serverError.
    /// </summary>
    private async Task RegisterDeviceAndPop()
    {
        if (AppState.DeviceRegistered == false)
        {
            if (_firebaseToken == "")
            {
                await this.GetFireBaseToken();
            }

            try
            {
                // Only es gets the Spanish overlay; every other language gets English.
                if (AppState.Lang == "es")
                    ExecJS("showOverlay('Registrar Dispositivo');");
                else
                    ExecJS("showOverlay('Registering Device');");

                await App.WebService.RegisterDevice(_firebaseToken);
                ShowEulaAndPop();
            }
            catch (Exception e)
            {
                ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
            }
        }
        else
        {
            ShowEulaAndPop();
        }
    }

    /// <summary>
    /// Callback from DownloadPage: applies the tab language and, when the downloaded tint differs,
    /// sets ShowSetupUi and the branding color, then calls ShowEulaAndPop again.
    /// </summary>
    private async void UIDownloaded(DownloadRes res)
    {
        var shell = (AppShell)Shell.Current;
        shell.SetTabLang(AppState.Lang);
        if (res.brandingTintColor != AppState.BrandingColor)
        {
            AppState.ShowSetupUi = true;
            shell.SetBrandingColor(res.brandingTintColor);
        }

        ShowEulaAndPop();
    }

    /// <summary>
    /// Pushes DownloadPage and returns when the UI needs downloading; UIDownloaded later calls back
    /// into this method.
    /// </summary>
    private async void ShowEulaAndPop()
    {
        if (AppState.NeedsDownloadUi())
        {
            await Navigation.PushModalAsync(new DownloadPage(UIDownloaded, false));
            return;
        }

        // For a known user whose login did not report acceptance, the stored parent record can
        // still mark the EULA as accepted.
        if (AppState.UserId > 0 && !_eulaAccepted)
        {
            var parent = await App.Repo.ParentGet();
            if (parent != null) _eulaAccepted = parent.eulaAccepted;
        }

        if (!_eulaAccepted)
        {
            loadHtml("eula", "");
        }
        else
        {
            await EulaAccepted();
        }
    }

    /// <summary>
    /// Also the target of the AcceptEula hook. Runs the full sync and parent state init, stores the
    /// EULA acceptance if needed, and clears the install and update flags. It then pops the modal
    /// and gives the shell the before-and-after data.
    /// </summary>
    private async Task EulaAccepted()
    {
        if (AppState.Lang == "es")
            ExecJS("showOverlay('Obtención de datos...<br>Esto puede tardar unos minutos en completarse.');");
        else
            ExecJS("showOverlay('Getting Data...<br>This may take a few minutes to complete.');");

        AppState.IsAppInitalized = true;
        await App.WebService.SyncData(true);
        await AppState.InitParentAppState();
        // Reached with _eulaAccepted false only from the AcceptEula hook, so the acceptance is
        // saved and marked for sync.
        if (!_eulaAccepted)
        {
            await App.Repo.ParentSetEulaAccepted();
            App.Repo.NewDataForSync = true;
        }

        AppState.IsFreshInsatll = false;
        AppState.IsUpdate = false;

        _logedInData.branding = AppState.Branding;
        _logedInData.userId = AppState.UserId;
        _logedInData.lang = AppState.Lang;
        await Navigation.PopModalAsync();
        var shell = (AppShell)Shell.Current;
        await shell.HandleLogedInUser(_logedInData);
    }

    private async Task LoginUser(AuthUserRequest loginRequest)
    {
        // A user name starting with "set " switches the server environment instead of logging in.
        // This requires that no user is stored and that a fixed password is given. It then clears
        // preferences, resets the repository and asks for a restart.
        if (loginRequest.UserName.StartsWith("set "))
        {
            if (AppState.UserId != 0)
            {
                DisplayAlert("Can not set server",
                    "Please unistall and reinstall the app first to change the server.",
                    "OK");
                ExecJS("loginFailed();");
                return;
            }

            if (loginRequest.Password != "ab")
            {
                DisplayAlert("Invalid Passowrd",
                    "Not a valid password to change server.",
                    "OK");
                ExecJS("loginFailed();");
                return;
            }

            // The new environment is derived from the user name before Preferences are cleared,
            // then written back.
            var newEnv = AppState.SetEnvGet(loginRequest.UserName);
            Preferences.Default.Clear();
            AppState.env = newEnv;
            await App.Repo.ResetRepo();
            ExecJS("showOverlay('Kill the App and restart to use new environment.')");
            return;
        }

        try
        {
            var ar = await App.WebService.Authenticate(loginRequest.UserName, loginRequest.Password);
            if (ar.licenseExpired) {
                Navigation.PushModalAsync(new LicenseExpiredPage());
                return;
            }
            if (ar.newMobileAppNeeded) {
                Navigation.PushModalAsync(new NewAppNeededPage());
            }
            // An authenticated but inactive participant gets loginFailed and goes no further.
            if (ar.IsAuthenticated && !ar.participantActive)
            {
                ExecJS("loginFailed();");
                return;
            }

            // Failure messages go by priority: clinician, then locked, then inactive, else a
            // generic failure.
            if (ar.IsAuthenticated == false)
            {
                if (ar.IsClinician)
                    ExecJS("loginClinician();");
                else if (ar.IsLocked)
                    ExecJS("loginLocked();");
                else if (ar.IsActive == false)
                    ExecJS("loginNotActive();");
                else
                    ExecJS("loginFailed();");

                return;
            }

            _eulaAccepted = ar.EulaAccepted;
            var currentUserId = AppState.UserId;
            // Logging in as a user other than the stored one wipes the local repository and resets
            // device registration, init state and children count; the same user keeps the local
            // data.
            if (currentUserId != 0)
            {
                if (currentUserId != ar.UserId)
                {
                    await App.Repo.ResetRepo();
                    AppState.DeviceRegistered = false;
                    AppState.IsAppInitalized = false;
                    AppState.ChildrenCount = 0;
                }
            }

            // The change flags compare against AppState before it is overwritten; for example,
            // stored en and server es sets _langChanged.
            if (ar.Language != AppState.Lang)
            {
                _langChanged = true;
            }

            AppState.Lang = ar.Language;
            if (ar.Branding != AppState.Branding)
            {
                _brandingChanged = true;
            }

            AppState.Branding = ar.Branding;
            AppState.AuthToken = ar.Token;
            AppState.UserEmail = loginRequest.UserName;
            AppState.UserId = ar.UserId;

            AbConsole.Log("LOGIN", "Authenticated, now start sync and go to main tab.");

            // We need to let the user opperate the permissions.
            // Then return here.
            if (AppState.IsFreshInsatll || currentUserId == 0)
            {
                // Fresh installs and first logins go to the permissions view, whose
                // RequestNotifcation hook later registers the device; returning users register
                // directly.
                ExecJS("showDiv('permissions');");
            }
            else
            {
                await RegisterDeviceAndPop();
            }
        }
        catch (Exception e)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(e.Message) + ")");
        }
    }

    /// <summary>
    /// Runs the V4 app-user migration and returns its success flag, which SetStartStatus uses to
    /// choose between login, registration and the new-app view.
    /// </summary>
    private async Task<bool> MigrateFromV4Async()
    {
        var migrate = new MigrateV4.MigrateV4();
        var isMigrateOk = await migrate.MigrateAppUser();
        AbConsole.Log($"MigrateFromV4Async {isMigrateOk}");

        return isMigrateOk;
    }
}
