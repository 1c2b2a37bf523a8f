// Stands in for the push-messaging plug-in's cloud messaging part: the shared messaging instance,
// notification events, the device token, and the Android hook that turns a tapped notification's
// intent into a NotificationTapped event.
using Plugin.Firebase.CloudMessaging.EventArgs;

namespace Plugin.Firebase.CloudMessaging
{
    public class FCMNotification
    {
        public FCMNotification(string title, string body, IDictionary<string, string> data = null)
        {
            Title = title;
            Body = body;
            Data = data ?? new Dictionary<string, string>();
        }

        public string Title { get; }
        public string Body { get; }
        public IDictionary<string, string> Data { get; }
    }

    public static class CrossFirebaseCloudMessaging
    {
        static readonly Lazy<FirebaseCloudMessagingImplementation> current = new(() => new FirebaseCloudMessagingImplementation());

        public static bool IsSupported => true;

        public static FirebaseCloudMessagingImplementation Current => current.Value;
    }

    public class FirebaseCloudMessagingImplementation
    {
        /// <summary>Intent extra holding the notification's title; every other extra goes to Data.</summary>
        public const string ExtraTitle = "title";
        /// <summary>Intent extra holding the notification's body.</summary>
        public const string ExtraBody = "body";

        const string TokenPreferenceKey = "stubs.fcm.token";

        readonly object gate = new();
        string token;

        internal FirebaseCloudMessagingImplementation() { }

        public static string ChannelId { get; set; }
        public static int SmallIconRef { get; set; }

        public event EventHandler<FCMNotificationReceivedEventArgs> NotificationReceived;
        public event EventHandler<FCMNotificationTappedEventArgs> NotificationTapped;

        public Task CheckIfValidAsync() => Task.CompletedTask;

        /// <summary>
        /// An opaque token made once per install (kept in the app's preferences when they can be
        /// used) and kept for the process.
        /// </summary>
        public Task<string> GetTokenAsync()
        {
            lock (gate)
            {
                if (token != null) return Task.FromResult(token);
                string stored = null;
                try { stored = Microsoft.Maui.Storage.Preferences.Default.Get<string>(TokenPreferenceKey, null); }
                catch (Exception) { }
                token = string.IsNullOrEmpty(stored) ? NewToken() : stored;
                if (stored != token)
                {
                    try { Microsoft.Maui.Storage.Preferences.Default.Set(TokenPreferenceKey, token); }
                    catch (Exception) { }
                }
                return Task.FromResult(token);
            }
        }

        /// <summary>Delivers a notification that arrived while the app runs.</summary>
        public void OnNotificationReceived(FCMNotification notification)
        {
            ArgumentNullException.ThrowIfNull(notification);
            NotificationReceived?.Invoke(this, new FCMNotificationReceivedEventArgs(notification));
        }

        /// <summary>Delivers a notification the user tapped.</summary>
        public void OnNotificationTapped(FCMNotification notification)
        {
            ArgumentNullException.ThrowIfNull(notification);
            NotificationTapped?.Invoke(this, new FCMNotificationTappedEventArgs(notification));
        }

        /// <summary>
        /// Raises NotificationTapped when the intent carries a notification (any string extras):
        /// "title" and "body" give Title and Body, all other extras (e.g. "clickAction") the Data.
        /// </summary>
        public static void OnNewIntent(global::Android.Content.Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null) return;
            var data = new Dictionary<string, string>();
            foreach (var key in extras.KeySet())
            {
                if (key != ExtraTitle && key != ExtraBody) data[key] = extras.GetString(key);
            }
            CrossFirebaseCloudMessaging.Current.OnNotificationTapped(
                new FCMNotification(extras.GetString(ExtraTitle), extras.GetString(ExtraBody), data));
        }

        static string NewToken()
        {
            Span<byte> bytes = stackalloc byte[24];
            System.Security.Cryptography.RandomNumberGenerator.Fill(bytes);
            return "fcm-" + Convert.ToHexString(bytes).ToLowerInvariant();
        }
    }
}

namespace Plugin.Firebase.CloudMessaging.EventArgs
{
    public class FCMNotificationReceivedEventArgs : System.EventArgs
    {
        public FCMNotificationReceivedEventArgs(FCMNotification notification) { Notification = notification; }
        public FCMNotification Notification { get; }
    }

    public class FCMNotificationTappedEventArgs : System.EventArgs
    {
        public FCMNotificationTappedEventArgs(FCMNotification notification) { Notification = notification; }
        public FCMNotification Notification { get; }
    }
}
