// Stands in for Android.App: the activity and application classes, the activity attribute,
// and notification channels and their manager.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public global::Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        static readonly object gate = new();
        static Context current;

        public Application() { lock (gate) current = this; }

        /// <summary>The application's context: the last application object made, else a plain context.</summary>
        public static Context Context
        {
            get
            {
                lock (gate) return current ??= new Context();
            }
        }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>What the system does to start the activity; the device stand-in calls it.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>What the system does when a new intent reaches a running single-top activity.</summary>
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public global::Android.Net.Uri Sound { get; private set; }
        public global::Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void SetSound(global::Android.Net.Uri sound, global::Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new();

        /// <summary>Records the channel; a channel whose id exists already keeps its first settings.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            ArgumentNullException.ThrowIfNull(channel);
            lock (channels) channels.TryAdd(channel.Id, channel);
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels) return channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public IList<NotificationChannel> NotificationChannels
        {
            get { lock (channels) return channels.Values.ToList(); }
        }
    }
}
