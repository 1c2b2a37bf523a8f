// Stands in for the push-messaging plug-in's core: the Firebase namespace (named in a using only)
// and the Android initialiser the app's lifecycle hook calls.
namespace Firebase { internal static class NamespaceMarker { } }

namespace Plugin.Firebase.Core.Platforms.Android
{
    public static class CrossFirebase
    {
        public static bool IsInitialized { get; private set; }
        public static global::Android.App.Activity Activity { get; private set; }

        public static void Initialize(global::Android.App.Activity activity)
        {
            Activity = activity ?? throw new ArgumentNullException(nameof(activity));
            IsInitialized = true;
        }
    }
}
