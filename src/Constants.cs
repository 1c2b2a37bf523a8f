/*
 * Holds fixed app-wide values: default environment and branding codes, photo size and JPEG quality
 * limits, and integer sync states.
 */
namespace AttendMobile
{
    public static class Constants
    {
        public static readonly string DEFAULT_ENVIRONMENT = "p";
        public static readonly string NONE_ENVIRONMANT = "NONE";

        public static readonly string DEFAULT_BRANDING = "m";
        public static readonly string DEFAULT_BRANDING_COLOR = "#ffa932";
        public const int CTS_SHORT = 15;

        public const int PHOTO_MAX_DIM = 600;
        public const int PHOTO_JPEG_QUALITY = 95;

        /// <summary>
        /// Sync states are distinct integers, 0 to 2.
        /// </summary>
        public const int SYNC_GOOD = 0;
        public const int SYNC_DIRTY = 1;
        public const int SYNC_SENDING = 2;
    }
}
