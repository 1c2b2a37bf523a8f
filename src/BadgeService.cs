/*
 * Holds a static, parameterless badge-count call whose body takes no action.
 */
namespace AttendMobile
{
    public static class BadgeService
    {
        public static void ClearBadgeCount()
        {
        }
    }
}
