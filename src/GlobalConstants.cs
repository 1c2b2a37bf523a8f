namespace AttendMobile
{
    /// <summary>
    /// Ids shared with the server (features, notification types, follow-up entity types, app
    /// configurations) and the main tab each landing page reloads.
    /// </summary>
    public static class GlobalConstants
    {
        public const int FEATURE_SET_UP_REINFORCERS = 701;
        public const int FEATURE_TOKEN_ECONOMY = 702;
        public const int FEATURE_TASK_SEQ_PROMPTS = 703;
        public const int FEATURE_FULL_CHECKIN = 704;
        public const int FEATURE_VISUAL_SCHEDULE = 705;
        public const int FEATURE_INCIDENTS = 706;
        public const int FEATURE_CHECK_IN = 707;

        public const int NOTFICATION_OWN_PERSONALIZED_ALERT = 10;
        public const int NOTIFICATION_IU_SCHEDULED_BEHAVIORS = 101;
        public const int NOTIFICATION_DT_NOTIFY_WHOLE_GROUP = 201;
        public const int NOTIFICATION_APPLIES_TO_ALL = -1;

        public const int ENTITY_TYPE_FEATURE = 1;
        public const int ENTITY_TYPE_LESSON = 2;

        public const int APP_CONFIG_DT = 2;

        /// <summary>
        /// Index into AppState.attendMainPagesNeedReload, one of the AppState.TAB_* tabs.
        /// </summary>
        public const int LANDING_PAGE_START_HERE = AppState.TAB_LEARN;
        public const int LANDING_PAGE_COURSES_LESSONS = AppState.TAB_LEARN;
        public const int LANDING_PAGE_SETTINGS = AppState.TAB_PLAN;
        public const int LANDING_PAGE_VISUAL_SCHEDULE = AppState.TAB_ATTEND;
        public const int LANDING_PAGE_VISUAL_SCHEDULE_CAREGIVER = AppState.TAB_ATTEND;
        public const int LANDING_PAGE_TOOLS = AppState.TAB_TRACK;
        public const int LANDING_PAGE_MESSAGES_CONTACTS = AppState.TAB_CONNECT;

        public const string DEFAULT_ACTIVITY_ICON = "default";
    }
}
