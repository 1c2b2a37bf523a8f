// Stands in for the resource-id base class the Android build generates for the app's resources.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Drawable
        {
            public const int notification_icon_small = 0x7f080001;
        }
    }
}
