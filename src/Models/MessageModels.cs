/*
 * Request and response shapes for creating messages, deleting an account, setting and validating
 * passwords, listing message users and setting a user's language; none holds logic.
 */
using System;
using System.Collections.Generic;

namespace AttendMobile.Models
{
    public class MessageCreateMedia
    {
        public string fileName { get; set; }
        public string title { get; set; }
    }
    public class MessageCreate2
    {
        public Guid messageId { get; set; }
        public int fromUserId { get; set; }
        public int toUserId { get; set; }
        public int messageType { get; set; }
        public string subject { get; set; }
        public string body { get; set; }
        /// <summary>
        /// A non-nullable Guid, so every message carries a value here even when it replies to
        /// nothing.
        /// </summary>
        public Guid replyToMessageId { get; set; }
        /// <summary>
        /// Each attachment is named by its fileName and carries a title.
        /// </summary>
        public List<MessageCreateMedia> medias { get; set; }
    }

    public class DeleteAccountRequest
    {
        public int fromUserId { get; set; }
        public string fromUserEmail { get; set; }
        public bool expungeData { get; set; }
        public string body { get; set; }
    }

    public class PasswordSet
    {
        public int userId { get; set; }
        public Guid appDeviceId { get; set; }
        public string password { get; set; }
    }

    public class ValidatePassword
    {
        public string password { get; set; }

        public string lang { get; set; }
    }

    public class MessageUser
    {
        public int messageUserType { get; set; }
        public int userId { get; set; }
        public string name { get; set; }
        public bool canSendMessage { get; set; }
        /// <summary>
        /// newMessageCount and messageCount are independent ints; nothing here keeps the first at
        /// or below the second.
        /// </summary>
        public int newMessageCount { get; set; }
        public int messageCount { get; set; }
    }

    public class SetUserLanguage
    {
        public int userId { get; set; }

        public string language { get; set; }
    }
}
