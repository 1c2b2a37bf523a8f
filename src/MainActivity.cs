/*
 * Android launcher activity that hands every incoming intent, both at first creation and when one
 * is re-delivered to the running instance, to the Firebase Cloud Messaging plugin. On API 26 and
 * later it also creates a notification channel with a bundled sound. It then gives that channel's
 * ID and a small icon to the plugin, which uses them for the notifications it posts.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.Firebase.CloudMessaging;

namespace AttendMobile
{
    /// <summary>
    /// SingleTop means that a relaunch while this activity is on top arrives through OnNewIntent
    /// instead of creating a new instance. The listed configuration changes are handled without
    /// recreating the activity.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.UiMode | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.SmallestScreenSize | Android.Content.PM.ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The intent that started the app may come from a tapped notification, so the plugin
            // sees it on first creation as well as later.
            HandleIntent(Intent);

            CreateNotificationChannelIfNeeded();
        }

        protected override void OnNewIntent(Android.Content.Intent? intent)
        {
            base.OnNewIntent(intent);

            HandleIntent(intent);
        }

        static void HandleIntent(Android.Content.Intent? intent)
        {
            FirebaseCloudMessagingImplementation.OnNewIntent(intent);
        }
        void CreateNotificationChannelIfNeeded()
        {
            // Notification channels exist only from API 26 (Android 8.0), so older versions skip
            // channel setup entirely.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                CreateNotificationChannel();
            }
        }

        void CreateNotificationChannel()
        {
            // The ID is the package name with ".general" appended, which keeps it distinct per
            // application package.
            string channelId = this.PackageName + ".general";
            var notificationManager = (NotificationManager?)GetSystemService(Android.Content.Context.NotificationService);

            var channel = new NotificationChannel(channelId,
                                                 "General",
                                                 NotificationImportance.Default);

            var attributes = new Android.Media.AudioAttributes.Builder()
                .SetContentType(Android.Media.AudioContentType.Music)
                .SetUsage(Android.Media.AudioUsageKind.Notification)
                .Build();

            var soundFileName = "notify2";
            // Builds an android.resource URI that points at the raw resource named notify2 inside
            // this package.
            var soundUri = Android.Net.Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{Android.App.Application.Context.PackageName}/raw/{soundFileName}");

            // Android keeps a channel's sound fixed once the channel has been created, so changing
            // the sound later needs a new channel ID or a reinstall.
            channel.SetSound(soundUri, attributes);

            notificationManager?.CreateNotificationChannel(channel);
            // These static plugin settings are assigned only on API 26 and later, after the
            // channel exists.
            FirebaseCloudMessagingImplementation.ChannelId = channelId;
            FirebaseCloudMessagingImplementation.SmallIconRef = Resource.Drawable.notification_icon_small;
        }
    }
}
