/*
 * Plain data holders with public get/set properties and no behavior. They group values for
 * app-side uses such as login state, messages, caregivers, lesson navigation, media results,
 * profile display, alerts and script error reports. No class validates its input. Until assigned,
 * ints default to 0, bools to false, Guids to Guid.Empty, and strings and lists to null.
 */
namespace AttendMobile.Models
{
    /// <summary>
    /// Keeps current and previous values side by side for user ID, language and branding, so a
    /// change can be detected by comparing each pair.
    /// </summary>
    public class LogedInData
    {
        public int previousUserId { get; set; }
        public int userId { get; set; }
        public string previousLang { get; set; }
        public string lang { get; set; }
        public string previousBranding { get; set; }
        public string branding { get; set; }
    }

    public class MessagesMainData
    {
        public bool isPrimaryParent { get; set; }
        public string childFirstName { get; set; }
        public List<MessageUser> messageUsers { get; set; }
    }
    
    /// <summary>
    /// Holds only two totals. Messages and viewed messages are counted separately, and neither
    /// count is checked against the other.
    /// </summary>
    public class MessageUserMessages
    {
        public int countMessages { get; set; }
        public int countViewed { get; set; }
    }

    public class NotificationSchedule
    {
        public int id { get; set; }
        public string title { get; set; }
    }
    
    
    public class SendDemoNotifcation
    {
        public int id { get; set; }
        public string fcmToken { get; set; }
    }

    /// <summary>
    /// Bundles one caregiver with two child lists: the parent's children, and the children linked
    /// to that caregiver.
    /// </summary>
    public class CaregiverData
    {
        public Caregiver caregiver { get; set; }
        public List<ParentChildHelper> parentChildren { get; set; }
        public List<CaregiverChild> caregiverChildren { get; set; }
    }
    
    /// <summary>
    /// Same shape as CaregiverData except that it holds a pending invite instead of an existing
    /// caregiver.
    /// </summary>
    public class CaregiverInviteData
    {
        public CaregiverInvite caregiverInvite { get; set; }
        public List<ParentChildHelper> parentChildren { get; set; }
        public List<CaregiverChild> caregiverChildren { get; set; }
    }
    
    
    public class ParentChildHelper
    {
        public int childId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
    }
    
    public class ContentNavModel
    {
        public int parentLessonId { get; set; }
        public string bookmarkId { get; set; }
    }

    /// <summary>
    /// Returned by MediaService.ShrinkToMp4Async. errorMessage holds the exception message and is
    /// set only when success is false.
    /// </summary>
    public class CompressResults
    {
        public bool success { get; set; }
        public string errorMessage { get; set; }
    }

    public class UploadMediaFileResponse
    {
        public bool success { get; set; }
        public string fileName { get; set; }
        public string errorMessage { get; set; }
    }
    
    
    public class ProfileModel
    {
        public Parent parent { get; set; }
        public List<Child> children { get; set; }
        public string email { get; set; }
        public string appVersion { get; set; }
        public string environment { get; set; }
        public string language { get; set; }
    }

    /// <summary>
    /// callback and idString are free-form strings, so whatever reads this model decides what they
    /// refer to.
    /// </summary>
    public class ConfrimAlert
    {
        public string title { get; set; }
        public string message { get; set; }
        public string accept { get; set; }
        public string cancel { get; set; }
        public string callback { get; set; }
        public string idString { get; set; }
    }

    public class InfoModal
    {
        public int toolId { get; set; }
        public string title { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Has the same single courses list as LearnTabData.
    /// </summary>
    public class LearnTab
    {
        public List<ParentCourse> courses  { get; set; }
    }

    public class TestData
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public int number { get; set; }
    }

    public class MauiHook
    {
        public string m { get; set; }
        public string d { get; set; }
    }

    /// <summary>
    /// appDeviceId is a Guid and appBuild is an int, matching the types used for the same values in
    /// the authentication and device registration models.
    /// </summary>
    public class ScriptError
    {
        public int userId { get; set; }
        public Guid appDeviceId { get; set; }
        public string errorMessage { get; set; }
        
        public int appBuild { get; set; }
        public int mobileUiVersion { get; set; }
    }
}
