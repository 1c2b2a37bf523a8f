/*
 * Request and response shapes for registering with a code, looking up a code, validating
 * passwords, two-way data sync, device settings, core content, server-side sync checks, sending
 * visual schedules and messaging callbacks; none holds logic. SyncData5 carries device and parent
 * identity fields plus entity lists, while SyncDataResponse5 wraps a SyncData5Data with a similar
 * set of lists. No List property has an initializer, so in a new instance every list is null
 * whatever its annotation. Several responses pair an errorMessage with a separate serverDown flag.
 */
using System;
using System.Collections.Generic;

namespace AttendMobile.Models
{
    public class RegisterWithCodeResponse
    {
        /// <summary>
        /// registerValid and registerId come back together; the id holds a value even when the flag
        /// is false, since Int32 cannot be null.
        /// </summary>
        public Boolean registerValid { get; set; }
        public Int32 registerId { get; set; }
        public string errorMessage { get; set; }
        /// <summary>
        /// serverDown is kept apart from errorMessage, so callers can branch on it without parsing
        /// the error text.
        /// </summary>
        public bool serverDown { get; set; }
    }

    public class RegisterWithCodeActivate
    {
        public Int32 registerId { get; set; }
        public string? code { get; set; }
        public string? email { get; set; }
        public string? parentFirstName { get; set; }
        public string? parentLastName { get; set; }
        public Int32 timeZoneOffset { get; set; }
        public string? language { get; set; }
        public Int32 parentTypeId { get; set; }
        public string? childFirstName { get; set; }
        public string? childLastName { get; set; }
        /// <summary>
        /// childDOB travels as a nullable string, not a DateTime, so its format is set by whoever
        /// fills it.
        /// </summary>
        public string? childDOB { get; set; }
        public string? childGender { get; set; }
        public string? concerns { get; set; }
        public Int32 programId { get; set; }
        public string? password { get; set; }
        public Boolean optIn { get; set; }
        public Boolean clinicianAccess { get; set; }
        /// <summary>
        /// parentExternalId is a non-nullable Guid, so it always serializes with some value, unlike
        /// the nullable strings above it.
        /// </summary>
        public Guid parentExternalId { get; set; }
    }

    public class CodeInfoResponse
    {
        public Boolean codeValid { get; set; }
        public Boolean hasClinician { get; set; }
        public string? clinicianName { get; set; }
        /// <summary>
        /// Nests a full RegisterWithCodeActivate, the same shape activation sends, so a code lookup
        /// returns those same fields.
        /// </summary>
        public RegisterWithCodeActivate registerWithCode { get; set; }
        public int partnerId { get; set; }
        public bool isUsed { get; set; }
        public bool serverDown { get; set; }
        public String? errorMessage { get; set; }
        public string? branding { get; set; }
    }

    public class ValidatePasswordResponse
    {
        public bool valid { get; set; }
        /// <summary>
        /// errorMessages is a list, so one validation can report several messages at once.
        /// </summary>
        public List<string> errorMessages { get; set; }
        public bool serverDown { get; set; }
    }

    public class SyncDataResponse5
    {
        public bool isError { get; set; }
        public string? errorMessage { get; set; }
        public bool newDataFromServer { get; set; }
        /// <summary>
        /// Unlike its neighbours this property is PascalCase, which matters to any serializer that
        /// matches property names case-sensitively.
        /// </summary>
        public DateTime LastSyncedDateTime { get; set; }
        /// <summary>
        /// Both nested parts are nullable, so a response can leave out settings and data.
        /// </summary>
        public SystemSettings4? systemSettings { get; set; }
        public SyncData5Data? serverData { get; set; }
    }

    public class SyncDataCallbackResponse
    {
        /// <summary>
        /// participantActive and licenseExpired also appear in SyncData5Data, and
        /// newMobileAppNeeded in SystemSettings4, so the same states can arrive by either path.
        /// </summary>
        public bool newMessageData { get; set; }
        public bool newMobileAppNeeded { get; set; }
        public bool participantActive { get; set; }
        public bool licenseExpired { get; set; }
    }

    /// <summary>
    /// Compared with SyncData5, it adds language, participantActive and licenseExpired, plus lists
    /// for child check-ins, message media, caregivers, caregiver children, caregiver invites,
    /// invite children and user resources. It lacks the device identity fields.
    /// </summary>
    public class SyncData5Data
    {
        public string? language { get; set; }
        public bool participantActive { get; set; }
        public bool licenseExpired { get; set; }
        public Parent parent { get; set; }
        public List<Child> children { get; set; }
        public List<ChildBehavior> childBehaviors { get; set; }
        public List<ChildReinforcer> childReinforcers { get; set; }
        public List<ChildReinforcerUsage> childReinforcerUsages { get; set; }
        public List<ChildStrategy> childStrategies { get; set; }
        public List<Incident> incidents { get; set; }
        public List<IncidentMedia> incidentMedias { get; set; }
        public List<ChildCheckIn> childCheckIns { get; set; }
        public List<CheckIn> checkIns { get; set; }
        public List<CheckInRoutine> checkInRoutines { get; set; }
        public List<CheckInStrategy> checkInStrategies { get; set; }
        public List<CheckInTechnique> checkInTechniques { get; set; }
        public List<CheckInTechniqueBehavior> checkInTechniqueBehaviors { get; set; }
        public List<ChildTokenLedger> childTokenLedgers { get; set; }
        public List<Routine> routines { get; set; }
        public List<Activity> activities { get; set; }
        public List<ParentLesson> parentLessons { get; set; }
        public List<ParentLessonBookmark> parentLessonBookmarks { get; set; }
        public List<ParentLessonState> parentLessonStates { get; set; }
        public List<ParentLessonQuizResult> parentLessonQuizResults { get; set; }
        public List<ParentLessonQuizQuestion> parentLessonQuizQuestions { get; set; }
        public List<ParentFeature> parentFeatures { get; set; }
        public List<UserMedia> userMedias { get; set; }
        public List<ParentFollowUp> parentFollowUps { get; set; }
        public List<Notification> notifications { get; set; }
        public List<UserMessage> userMessages { get; set; }
        public List<UserMessageMedia> userMessageMedias { get; set; }
        public List<ParentClinician> parentClinicians { get; set; }
        public List<Caregiver> caregivers { get; set; }
        public List<CaregiverChild> caregiverChildren { get; set; }
        public List<CaregiverInvite> caregiverInvites { get; set; }
        public List<CaregiverInviteChild> caregiverInviteChildren { get; set; }
        public List<Fct> fcts { get; set; }
        public List<FctSession> fctSessions { get; set; }
        public List<FctSessionDetail> fctSessionDetails { get; set; }
        public List<Ts> tss { get; set; }
        public List<TsStep> tsSteps { get; set; }
        public List<TsSession> tsSessions { get; set; }
        public List<TsSessionStep> tsSessionSteps { get; set; }
        public List<UserResource> userResources { get; set; }
        public List<ChildList> childLists { get; set; }
        public List<ChildListItem> childListItems { get; set; }
        public List<TcBehaviorContract> tcBehaviorContracts { get; set; }
        public List<TcBehaviorContractSession> tcBehaviorContractSessions { get; set; }
        public List<TcCaregiverCheckIn> tcCaregiverCheckIns { get; set; }
        public List<TcEarn> tcEarns { get; set; }
        public List<TcPowerStruggle> tcPowerStruggles { get; set; }
        public List<TcYouthCheckIn> tcYouthCheckIns { get; set; }
    }

    /// <summary>
    /// newDataFromDevice is a plain bool set by the sender; nothing here ties it to whether the
    /// lists hold any items.
    /// </summary>
    public class SyncData5
    {
        public int parentId { get; set; }
        public string language { get; set; }
        public int configId { get; set; }
        public int utcOffset { get; set; }
        public Guid appDeviceId { get; set; }
        public int appBuild { get; set; }
        public bool newDataFromDevice { get; set; }
        public DateTime LastSyncedDateTime { get; set; }
        public Parent parent { get; set; }
        public List<Child> children { get; set; }
        public List<ChildBehavior> childBehaviors { get; set; }
        public List<ChildReinforcer> childReinforcers { get; set; }
        public List<ChildReinforcerUsage> childReinforcerUsages { get; set; }
        public List<ChildStrategy> childStrategies { get; set; }
        public List<Incident> incidents { get; set; }
        public List<IncidentMedia> incidentMedias { get; set; }
        public List<CheckIn> checkIns { get; set; }
        public List<CheckInRoutine> checkInRoutines { get; set; }
        public List<CheckInStrategy> checkInStrategies { get; set; }
        public List<CheckInTechnique> checkInTechniques { get; set; }
        public List<CheckInTechniqueBehavior> checkInTechniqueBehaviors { get; set; }
        public List<ChildTokenLedger> childTokenLedgers { get; set; }
        public List<Routine> routines { get; set; }
        public List<Activity> activities { get; set; }
        public List<ParentLesson> parentLessons { get; set; }
        public List<ParentLessonBookmark> parentLessonBookmarks { get; set; }
        public List<ParentLessonState> parentLessonStates { get; set; }
        public List<ParentLessonQuizResult> parentLessonQuizResults { get; set; }
        public List<ParentLessonQuizQuestion> parentLessonQuizQuestions { get; set; }
        public List<ParentFeature> parentFeatures { get; set; }
        public List<ParentFollowUp> parentFollowUps { get; set; }
        public List<Notification> notifications { get; set; }
        public List<UserMessage> userMessages { get; set; }
        public List<ParentClinician> parentClinicians { get; set; }
        public List<UserMedia> userMedias { get; set; }
        public List<Fct> fcts { get; set; }
        public List<FctSession> fctSessions { get; set; }
        public List<FctSessionDetail> fctSessionDetails { get; set; }
        public List<Ts> tss { get; set; }
        public List<TsStep> tsSteps { get; set; }
        public List<TsSession> tsSessions { get; set; }
        public List<TsSessionStep> tsSessionSteps { get; set; }
        public List<ChildList> childLists { get; set; }
        public List<ChildListItem> childListItems { get; set; }
        public List<TcBehaviorContract> tcBehaviorContracts { get; set; }
        public List<TcBehaviorContractSession> tcBehaviorContractSessions { get; set; }
        public List<TcCaregiverCheckIn> tcCaregiverCheckIns { get; set; }
        public List<TcEarn> tcEarns { get; set; }
        public List<TcPowerStruggle> tcPowerStruggles { get; set; }
        public List<TcYouthCheckIn> tcYouthCheckIns { get; set; }
    }

    public class SystemSettings4
    {
        /// <summary>
        /// Seven independent flags and one int; no combination is ruled out, so deviceActive false
        /// with deviceIsReset true can be represented.
        /// </summary>
        public Boolean deviceActive { get; set; }
        public Boolean deviceIsReset { get; set; }
        public Boolean newCore { get; set; }
        public Boolean newMobileAppNeeded { get; set; }
        public int mobileUiVersion { get; set; }
        public bool utcOffsetChanged { get; set; }
        public bool resendAllData { get; set; }
    }

    public class CoreDataResponse4
    {
        /// <summary>
        /// Each list is nullable, so a consumer must check every one before use; an absent list and
        /// an empty one are different states.
        /// </summary>
        public List<Course>? courses { get; set; }
        public List<Lesson>? lessons { get; set; }
        public List<FollowUp>? followUps { get; set; }
        public List<FollowUpAction>? followUpActions { get; set; }
    }

    /// <summary>
    /// Only the device id and utcOffset are sent, and the reply is a single dataAvailable flag.
    /// </summary>
    public class SyncDataOnServer
    {
        public Guid appDeviceId { get; set; }
        public int utcOffset { get; set; }
    }
    public class SyncDataOnServerResponse
    {
        public bool dataAvailable { get; set; }
    }

    /// <summary>
    /// A generic outcome with no payload beyond the success flag and the error text.
    /// </summary>
    public class WsResponse
    {
        public bool success { get; set; }
        public string errorMessage { get; set; }
    }
    public class SendVisualScheduleResponse
    {
        /// <summary>
        /// sent, errorMessage and serverDown follow the same pattern as the registration responses.
        /// </summary>
        public bool sent { get; set; }
        public string? errorMessage { get; set; }
        public bool serverDown { get; set; }
    }

    public class SendVisualSchedule
    {
        public int userId { get; set; }
        public int childId { get; set; }
        /// <summary>
        /// email is nullable, while userId and childId are ints that always hold a value.
        /// </summary>
        public string? email { get; set; }
    }

    public class SendMessageCallbackRes
    {
        public bool sent { get; set; }
        public string errorMessage { get; set; }
        /// <summary>
        /// userMessage is nullable, so a failed send can return sent as false with no message
        /// object.
        /// </summary>
        public UserMessage? userMessage { get; set; }
    }

    public class MediaFileList
    {
        /// <summary>
        /// Wraps a list of file name strings in an object rather than sending a bare array.
        /// </summary>
        public List<string> mediaFiles { get; set; }
    }

    public class MessagesSinceRequest
    {
        /// <summary>
        /// Two distinct user ids travel together; nothing here requires them to differ.
        /// </summary>
        public int userId { get; set; }
        public int forUserId { get; set; }
    }
}
