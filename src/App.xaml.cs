/*
 * Wires the injected repository and web service into static properties, then uses window events to
 * remember the current page when the app stops and to reload or notify it, and trigger a sync,
 * when the window is activated again.
 */
namespace AttendMobile;

public partial class App : Application
{
    public static AttendRepo Repo { get; private set; }
    public static WebService WebService { get; private set; }

    public App(AttendRepo repo, WebService webService)
    {
        Repo = repo;
        WebService = webService;
        
        Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        
        InitializeComponent();

        MainPage = new AppShell();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        var window = base.CreateWindow(activationState);

        window.Activated += (sender, eventArgs) =>
        {
            // Activations before initialization is flagged are ignored.
            if (AppState.IsAppInitalized)
            {
                if (AppState.ReloadOnActivate)
                {
                    // The flag is cleared first, so the next activation takes the notify-and-sync
                    // branch instead of reloading again.
                    AppState.ReloadOnActivate = false;
                    AppState.CurrentPage?.Reload();
                }
                else
                {
                    AppState.CurrentPage?.AppActivated();
                    // Cleared so a later activation notifies no page unless a new stop records
                    // one.
                    AppState.CurrentPage = null;

                    WebService.DoSyncTimer();
                }
            }
        };

        window.Stopped += (sender, eventArgs) =>
        {
            var currentPage = Shell.Current.CurrentPage;
            
            // Only pages whose direct base type is AttendContentPage are recorded; deeper
            // subclasses fail this check.
            if (currentPage != null && currentPage.GetType().BaseType == typeof(AttendContentPage))
            {
                AppState.CurrentPage = (AttendContentPage)currentPage;
            }
        };

        return window;
    }
}
