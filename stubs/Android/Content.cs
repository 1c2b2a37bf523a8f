// Stands in for Android.Content and Android.Content.PM: contexts, intents with string extras,
// the resource URI scheme and the activity config-change flags.
namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        readonly Dictionary<string, Java.Lang.Object> services = new();

        public string PackageName { get; set; } = "attendmobile.app";

        /// <summary>One service object per name and context, made on first request; null for unknown names.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name, out var service)) return service;
                service = name switch
                {
                    NotificationService => new global::Android.App.NotificationManager(),
                    _ => null,
                };
                if (service != null) services[name] = service;
                return service;
            }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";
    }

    /// <summary>Named only through a using static directive.</summary>
    public class ClipData : Java.Lang.Object { }

    /// <summary>An intent carrying string extras (e.g. a tapped notification's data, title and body).</summary>
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new();

        public Intent() { }
        public Intent(string action) { Action = action; }

        public string Action { get; set; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

        public bool HasExtra(string name) => extras.ContainsKey(name);

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public global::Android.OS.Bundle Extras
        {
            get
            {
                if (extras.Count == 0) return null;
                var bundle = new global::Android.OS.Bundle();
                foreach (var pair in extras) bundle.PutString(pair.Key, pair.Value);
                return bundle;
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}
