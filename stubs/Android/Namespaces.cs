// Stands in for Android namespaces the app only names in using directives
// (Bluetooth, Graphics.Pdf, Provider, Database); each needs one type to exist.
namespace Android.Bluetooth { internal static class NamespaceMarker { } }
namespace Android.Graphics.Pdf { internal static class NamespaceMarker { } }
namespace Android.Provider { internal static class NamespaceMarker { } }
namespace Android.Database { internal static class NamespaceMarker { } }
