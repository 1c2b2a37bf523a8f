#if FIREBASE
using Firebase;
using Plugin.Firebase.Core.Platforms.Android;
#endif

using Microsoft.Maui.LifecycleEvents;
using Syncfusion.Maui.Core.Hosting;
using AttendMobile.Controls;
namespace AttendMobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder(useDefaults: true);
            builder.UseMauiApp<App>()
                    .RegisterFirebaseServices()
                    .ConfigureFonts(fonts =>
                    {
                        fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                        fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    })
                    .ConfigureMauiHandlers(handlers =>
                    {
                        handlers.AddHandler<GsHybridWebView, GsHybridWebViewHandler>();
                    })
                    ;

      //This is the db file creation
      string dbPath = AppState.GetLocalFilePath("ab.db3");
      //after this runs the db is created 
            builder.Services.AddSingleton<AttendRepo>(s => ActivatorUtilities.CreateInstance<AttendRepo>(s, dbPath));
      builder.Services.AddSingleton<WebService>(w => ActivatorUtilities.CreateInstance<WebService>(w));
      builder.ConfigureSyncfusionCore();
            return builder.Build();

        }

#if FIREBASE
  private static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
  {
    builder.ConfigureLifecycleEvents(events =>
    {
      // https://github.com/dotnet/maui/blob/main/src/Essentials/src/Permissions/Permissions.android.cs#L160
      events.AddAndroid(android => android.OnCreate((activity, _) =>
        CrossFirebase.Initialize(activity)));
    });

    return builder;
  }
#endif
}
