// Stands in for the PDF viewer vendor's licence provider and its core hosting extension.
using Microsoft.Maui.Hosting;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Takes a licence key; this stand-in holds no key as valid and so records nothing.</summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) =>
            builder ?? throw new ArgumentNullException(nameof(builder));
    }
}
