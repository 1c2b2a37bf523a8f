// Stands in for Android.App.ApplicationAttribute, which marks the app's Application class.
namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }
}
