using Android.App;

namespace AttendMobile
{
    /// <summary>
    /// The Android application class; it builds the MAUI app when the process starts.
    /// </summary>
    [Application]
    public class MainApplication : MauiApplication
    {
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
