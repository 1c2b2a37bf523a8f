/*
 * Data-transfer classes made of public auto-properties with no logic except one computed flag.
 * They cover authentication, device registration, profiles, the Fct and Ts session screens,
 * incidents, behaviors, strategies, reinforcers and tokens, notifications, lessons and courses,
 * check-ins and messages. Many of them nest the shared Child, ChildBehavior, Routine, Notification
 * and ParentFeature types, or lists of them. Property names mix PascalCase and camelCase. If a
 * name-based serializer binds these classes, renaming a property changes the member it reads or
 * writes. Unset ints are 0, bools false, Guids Guid.Empty and references null.
 */
namespace AttendMobile.Models
{
    public class AuthUser
    {
        public int UserId { get; set; }
        public string Token { get; set; }
    }
    
    /// <summary>
    /// Sends credentials together with the device Guid and the numeric app build. platform is the
    /// only camelCase property in this class.
    /// </summary>
    public class AuthUserRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public Guid AppDeviceId { get; set; }
        public string platform { get; set; }
        public int appBuild { get; set; }
    }
    
        /// <summary>
        /// IsAuthenticated is independent of the locked, active, EULA, license and server-state
        /// flags. A caller has to check each flag it cares about, because no combined status is
        /// computed.
        /// </summary>
        public class AuthResults
    {
        public bool IsAuthenticated { get; set; }
        public bool EulaAccepted { get; set; }
        public int UserId { get; set; }
        public string Token { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsLocked { get; set; }
        public bool IsActive { get; set; }
        public bool IsClinician { get; set; }
        public string Branding { get; set; }
        public string Language { get; set; }
        public bool serverOffline { get; set; }
        public bool newMobileAppNeeded { get; set; }
        public bool participantActive { get; set; }
        public bool licenseExpired { get; set; }
    }
    /// <summary>
    /// serverDown is stored separately from success. When a call returns no ID, intId stays at its
    /// default of 0.
    /// </summary>
    public class WebApiResponse
    {
        public bool success { get; set; }
        public string errorMessage { get; set; }
        public int intId { get; set; }
        public bool serverDown { get; set; }
    }
    
    /// <summary>
    /// emailSent is kept apart from success, so one result can report success while no email went
    /// out.
    /// </summary>
    public class CaregiverInviteResponse
    {
        public bool success { get; set; }
        public string errorMessage { get; set; }
        public bool emailSent { get; set; }
    }

    /// <summary>
    /// Eleven device and app properties. RegisterDevice5 repeats all of them and adds FcmToken.
    /// </summary>
    public class RegisterDeviceModel
    {
        public Guid AppDeviceId { get; set; }
        public string Device { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string AppVersion { get; set; }
        public int AppBuild { get; set; }
        public int UserId { get; set; }
    }

    /// <summary>
    /// This class does not inherit from RegisterDeviceModel, so any field added to one must be
    /// copied to the other by hand.
    /// </summary>
    public class RegisterDevice5
    {
        public Guid AppDeviceId { get; set; }
        public string Device { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Idiom { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string AppVersion { get; set; }
        public int AppBuild { get; set; }
        public int UserId { get; set; }
        public string FcmToken { get; set; }
    }

    /// <summary>
    /// Pairs the user ID with the device Guid. parentTypeId is a plain int, and no set of allowed
    /// values is defined here.
    /// </summary>
    public class Profile
    {
        public int userId { get; set; }
        public Guid appDeviceId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public int parentTypeId { get; set; }
        public string email { get; set; }
    }
    
    /// <summary>
    /// isPrimary is one flag for the whole list, not a flag per Fct.
    /// </summary>
    public class FctData
    {
        public bool isPrimary { get; set; }
        public List<Fct> fcts { get; set; }
    }
    
    /// <summary>
    /// Holds one session with its parent Fct and all of that session's detail rows.
    /// </summary>
    public class FctSessionData
    {
        public Fct fct { get; set; }
        public FctSession fctSession { get; set; }
        public List<FctSessionDetail> fctSessionDetails { get; set; }

    }     
    
    /// <summary>
    /// Three separate outcome counts for one session. No total is stored, so any total has to be
    /// summed from them.
    /// </summary>
    public class FctSessionDisplay
    {
        public Guid id { get; set; }
        public DateTime sessionDateTime { get; set; }
        public int unsuccessful { get; set; }
        public int successfulPrompts { get; set; }
        public int successfulIndependent { get; set; }
        public string targetedBehavior { get; set; }
        public string communicationStrategy { get; set; }
    }
    
    /// <summary>
    /// Carries isPrimary, whereas the Ts editing counterpart carries isNew instead.
    /// </summary>
    public class FctEditData
    {
        public bool isPrimary { get; set; }
        public Child child { get; set; }
        public Fct fct { get; set; }
    }
    
    public class TsEditData
    {
        public bool isNew { get; set; }
        public Child child { get; set; }
        public Ts ts { get; set; }
    }
    
    public class TsData
    {
        public bool isPrimary { get; set; }
        public List<Ts> tss { get; set; }
    }

    /// <summary>
    /// Three per-status step counts for one session, labelled with tsName.
    /// </summary>
    public class TsSessionDisplay
    {
        public Guid id { get; set; }
        public DateTime sessionDateTime { get; set; }
        public int completedIndependently { get; set; }
        public int inProgress { get; set; }
        public int notIntroduced { get; set; }
        public string tsName { get; set; }
    }
    
    /// <summary>
    /// promptsEnabled applies to the whole session, and steps lists every TsSessionStep that
    /// belongs to it.
    /// </summary>
    public class TsSessionData
    {
        public bool promptsEnabled { get; set; }
        public Ts ts { get; set; }
        public TsSession tsSession { get; set; }
        public List<TsSessionStep> steps { get; set; }
    }
    
    public class UserResourceData
    {
        public List<UserResource> resources { get; set; }
    }

    /// <summary>
    /// intensityId is an int code with no range defined here.
    /// </summary>
    public class IncidentDisplay
    {
        public Guid id { get; set; }
        public string behavior { get; set; }
        public DateTime startDateTime { get; set; }
        public int intensityId { get; set; }
    }

    /// <summary>
    /// The two lists hold every candidate item together with its selection state, not only the
    /// items that were chosen.
    /// </summary>
    public class IncidentAndChild
    {
        public Incident incident { get; set; }
        public Child child { get; set; }
        public List<ChildBehavior> behaviorsWithSelected { get; set; }
        public List<StrategyWithSelected> strategiesWithSelected { get; set; }
    }
    
    public class ChildBehaviorEdit
    {
        public string childFirstName { get; set; }
        public bool isNew { get; set; }
        public ChildBehavior childBehavior { get; set; }
    
    }
    
    /// <summary>
    /// workflowRule is an int whose values are not defined in these models.
    /// </summary>
    public class ChildBehaviorsWithSelected
    {
        public int userId { get; set; }
        public int childId { get; set; }
        public string childFirstName { get; set; }
        public int workflowRule { get; set; }
        public List<ChildBehavior> behaviorsWithSelected { get; set; }
        public bool isPrimary { get; set; }
    }
    
    /// <summary>
    /// Gathers several reinforcer feature switches alongside the child's reinforcer list.
    /// </summary>
    public class ChildReinforcerData
    {
        public bool setupReinforcersEnable { get; set; }
        public bool tokenEconomyEnabled { get; set; }
        public bool rewardRemindersOn { get; set; }
        public bool useToken { get; set; }
        public List<ChildReinforcer> childReinforcers { get; set; }
        public bool isPrimary { get; set; }
    }
    
    /// <summary>
    /// isEdit distinguishes editing an existing usage from creating one. routines and
    /// childBehaviors supply the options available for the usage.
    /// </summary>
    public class ReinforcerUsageData
    {
        public bool isEdit { get; set; }
        public Child child { get; set; }
        public ChildReinforcer childReinforcer { get; set; }
        public ChildReinforcerUsage childReinforcerUsage { get; set; }
        public List<Routine> routines { get; set; }
        public List<ChildBehavior> childBehaviors { get; set; }
        public bool isPrimary { get; set; }
    }
    
    /// <summary>
    /// tokenBalance is a plain int with no lower bound enforced here.
    /// </summary>
    public class RewardsSettingsData
    {
        public int childId { get; set; }
        public bool useToken { get; set; }
        public bool tokenEconomyEnabled { get; set; }
        public int tokenBalance { get; set; }
        public bool rewardRemindersOn { get; set; }
    }
    
    /// <summary>
    /// tokenActivities lists the Guids of the token activities that go with this usage.
    /// </summary>
    public class ChildReinforcerUsageTokenHelper
    {
        public int childId { get; set; }
        public ChildReinforcerUsage childReinforcerUsage { get; set; }
        public List<Guid> tokenActivities { get; set; }
    }
    
    /// <summary>
    /// tokenValue is a whole-number cost, so fractional token values cannot be represented.
    /// </summary>
    public class ChildTokenReinforcer
    {
        public Guid id { get; set; }
        public string reinforcer { get; set; }
        public int tokenValue { get; set; }
    }
    
    
    /// <summary>
    /// The isSelected flag lets lists of this type carry unselected strategies as well.
    /// </summary>
    public class StrategyWithSelected
    {
        public int strategyId { get; set; }
        public bool isSelected { get; set; }
    }
    
    public class ChildStrategiesWithSelected
    {
        public int userId { get; set; }
        public int childId { get; set; }
        public bool isPrimary { get; set; }

        public List<StrategyWithSelected> strategiesWithSelected { get; set; }

    }

    /// <summary>
    /// dayOfWeek is an int whose numbering is not fixed by this class. earns and behaviorContracts
    /// are reduced to AbEntity summaries.
    /// </summary>
    public class TcNotificationsData
    {
        public List<Notification> notifications { get; set; }
        public List<ChildBehavior> selectedChildBehaviors { get; set; }
        public List<ParentFeature> parentFeatures { get; set; }
        public int dayOfWeek { get; set; }
        
        public bool previewMode { get; set; }
        public List<AbEntity> earns { get; set; }
        public List<AbEntity> behaviorContracts { get; set; }
    }
    
    
  
    
    /// <summary>
    /// Identifies the target list by a string listId, not by a number.
    /// </summary>
    public class ChildListItemEdit
    {
        public string listId { get; set; }
        public ChildListItem childListItem { get; set; }
    }
     
    /// <summary>
    /// When prepend is true the value is meant to go at the front of the list.
    /// </summary>
    public class ChildListItemAdd
    {
        public int childId { get; set; }
        public string listId { get; set; }
        public string itemValue { get; set; }
        public bool prepend { get; set; }
    }
    
    public class TcBehaviorContractScore
    {
        public TcBehaviorContract behaviorContract { get; set; }
        public TcBehaviorContractSession behaviorContractSession { get; set; }
    }
    
    /// <summary>
    /// scoredCount is stored alongside the contract and is not computed from it here.
    /// </summary>
    public class TcBehaviorContractEdit
    {
        public TcBehaviorContract behaviorContract { get; set; }
        public List<ChildReinforcer> incentives { get; set; }
        public List<Notification> notifications { get; set; }
        public int scoredCount { get; set; }
    }
    
    
    public class TcEarnEdit
    {
        public TcEarn earn { get; set; }
        public List<ChildReinforcer> incentives { get; set; }
        public List<Notification> notifications { get; set; }
    }
    
    /// <summary>
    /// cumulativeTime and bookmarks are strings, so any numeric or structured meaning has to be
    /// parsed by whoever reads them.
    /// </summary>
    public class LessonStates
    {
        public string lastViewedPage { get; set; }
        public string cumulativeTime { get; set; }
        public string state { get; set; }
        public int userId { get; set; }
        public string bookmarks { get; set; }
    }
    
    public class LessonProgress
    {
        public int parentLessonId { get; set; }
        public int progress { get; set; }
    }
    
    /// <summary>
    /// All page IDs travel as a single string.
    /// </summary>
    public class LessonBookmarkPageId
    {
        public string pageIds { get; set; }
    }

    /// <summary>
    /// timeOutPlan is a single object and may be null when none is set.
    /// </summary>
    public class TechniquesData4
    {
        public bool isPrimary { get; set; }
        public Child child { get; set; }
        public List<ParentFeature> parentFeatures { get; set; }
        public TimeOutPlan timeOutPlan { get; set; }
    }

    public class PracticeReminderData
    {
        public int type { get; set; }
        public Child child { get; set; }
        public string routineName { get; set; }
        public string replacement1 { get; set; }
        public string replacement2 { get; set; }
    }

    public class NotificationEntity
    {
        public int type { get; set; }
        public Guid entityId { get; set; }
    }

    /// <summary>
    /// Like TcNotificationsData, but also carries routines, reward settings and Fct and Ts
    /// summaries as AbEntity lists.
    /// </summary>
    public class NotificationsData4
    {
        public List<Notification> notifications { get; set; }
        public List<Routine> routines { get; set; }
        public List<ChildBehavior> selectedChildBehaviors { get; set; }
        public List<ParentFeature> techniquesActive { get; set; }
        public int dayOfWeek { get; set; }
        public bool setupReinforcersEnable { get; set; }
        public bool checkInActive { get; set; }
        public bool isFullCheckIn { get; set; }
        public bool useToken { get; set; }
        public List<Reward> rewards { get; set; }
        public bool previewMode { get; set; }
        public List<AbEntity> fcts { get; set; }
        public List<AbEntity> tss { get; set; }
    }
    
    /// <summary>
    /// A lightweight reference made of an entity's Guid, display name and weekly flag.
    /// </summary>
    public class AbEntity
    {
        public Guid entityId { get; set; }
        public string entityName { get; set; }
        public bool isWeekly { get; set; }
    }
    
    
    public class AttendTab
    {
        public ParentLessonStatus parentLessonStatus { get; set; }
        public bool tokenEconomyOn { get; set; }
        public List<ParentFeature> parentFeatures { get; set; }
        public bool previewMode { get; set; }
    }

    public class ConnectTab
    {
        public bool isPrimaryParent { get; set; }
        public List<ParentClinician> parentClinicians { get; set; }
        public List<Caregiver> caregivers { get; set; }
        public List<CaregiverInvite> pendingCaregivers { get; set; }
        public string primaryParentName { get; set; }
        public int primaryParentUserId { get; set; }
        public string childFirstName { get; set; }
        public bool messageProviderDisabled { get; set; }
    }
    
    public class LearnTabData
    {
        public List<ParentCourse> courses  { get; set; }
    }
    
    /// <summary>
    /// Three independent counters. The model does not require started or completed to stay within
    /// total.
    /// </summary>
    public class ParentLessonStatus
    {
        public int total { get; set; }
        public int started { get; set; }
        public int completed { get; set; }
    }
    
    /// <summary>
    /// displayOrder is stored, but these models never sort by it.
    /// </summary>
    public class ParentCourse
    {
        public int courseId { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
        public int displayOrder { get; set; }
        public List<ParentLessonUI> lessons { get; set; }
        public List<ParentLessonBookmarkUI> bookmarks { get; set; }

    }
    
    public class ParentLessonUI
    {
        public int parentLessonId { get; set; }
        public int lessonId { get; set; }
        public bool isActive { get; set; }
        public int progress { get; set; }
        public DateTime? startedDate { get; set; }

        /// <summary>
        /// Derived and read-only: a null startedDate gives false and any date gives true, so
        /// setting startedDate is the only way to change it.
        /// </summary>
        public bool started
        {
            get
            {
                return this.startedDate != null;
            }
        }
        /// <summary>
        /// Unlike started, complete is stored independently of completedDate, so the two values can
        /// disagree.
        /// </summary>
        public bool complete { get; set; }
        public DateTime? completedDate { get; set; }
        public int followUpId { get; set; }
        public string name { get; set; }
        public string folder { get; set; }
        public int minutes { get; set; }

        public int courseId { get; set; }
    }
    
    public class ParentLessonBookmarkUI
    {
        public int parentLessonId { get; set; }
        public string pageId { get; set; }
        public string title { get; set; }
        public string lessonName { get; set; }
        public string folder { get; set; }
        public int courseId { get; set; }
    }
    
    /// <summary>
    /// today is a string, not a DateTime. The day's check-in routines and the individual check-ins
    /// are held in separate lists.
    /// </summary>
    public class CheckInData
    {
        public int childId { get; set; }
        public int rewardType { get; set; }
        public bool fullCheckIn { get; set; }
        public string today { get; set; }
        public RewardStatus rewardStatus { get; set; }
        public List<Routine> routines { get; set; }
        
        public List<CheckInRoutine> todaysCheckInRoutines { get; set; }
        public List<CheckInTime> todaysCheckIns { get; set; }
        public ChildCheckIn childCheckIn { get; set; }
         
    }

    /// <summary>
    /// showMessageId defaults to Guid.Empty when no specific message is targeted.
    /// </summary>
    public class MessagesData
    {
        public bool showFirstUnread { get; set; }
        public Guid showMessageId { get; set; }
        public List<UserMessage> messages { get; set; }
    }
    
    /// <summary>
    /// avgValue is a decimal, so fractional averages are kept exactly.
    /// </summary>
    public class CheckInDay
    {
        public DateTime checkInDate { get; set; }
        public int activitesScored { get; set; }
        public decimal avgValue { get; set; }
        public bool isFullCheckIn { get; set; }
        public int value1Count { get; set; }
        public int value3Count { get; set; }
        public int value5Count { get; set; }
    }
    
    public class CheckInTime
    {
        public Guid activityId { get; set; }
        public int value { get; set; }
    }
    
 
    public class CheckInTechniqueHelper
    {
        public Guid routineId { get; set; }
        public string dateStr { get; set; }
    }
    
    /// <summary>
    /// Carries the date as a string together with child, activity, routine, value and reward-type
    /// fields.
    /// </summary>
    public class CheckInHelper
    {
        public int childId { get; set; }
        public string dateStr { get; set; }
        public Guid activityId { get; set; }
        public int value { get; set; }
        public int rewardType { get; set; }
        public Guid routineId { get; set; }
        public bool isFullCheckIn { get; set; }
    }

    /// <summary>
    /// Two int counters with no relation between them enforced here.
    /// </summary>
    public class RewardStatus
    {
        public int reinforcers { get; set; }
        public int got { get; set; }
    }

}
