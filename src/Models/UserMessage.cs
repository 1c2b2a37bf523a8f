/*
 * UserMessage is a Guid-keyed SQLite row for a message between two users, with a subject, body,
 * type and viewed flag. UserMessageMedia rows, keyed by fileName, attach files to it through
 * messageId.
 */
using System;
using SQLite;
using System.Collections.Generic;

namespace AttendMobile.Models;

public class UserMessageMedia
{
    [PrimaryKey]
	public string fileName { get; set; }
    public Guid messageId { get; set; }
    public string title { get; set; }
}

public class UserMessage
{
    [PrimaryKey]
    public Guid id { get; set; }
    public DateTime createdDateTime { get; set; }
    public Guid replyToMessageId { get; set; }
    public bool isViewed { get; set; }
    public bool isDeleted { get; set; }
    public int fromUserId { get; set; }
    public string fromUserName { get; set; }
    public string subject { get; set; }
    public string body { get; set; }
    public int messageType { get; set; }
    public int toUserId { get; set; }
    public string toUserName { get; set; }

    public int displayOrder { get; set; }
    public bool updateText { get; set; }

    public int syncStatus { get; set; }

    /// <summary>
    /// Neither userMessageMedias nor serverDown is a column, so both exist only on the object in
    /// memory.
    /// </summary>
    [Ignore]
    public List<UserMessageMedia> userMessageMedias { get; set; }
    [Ignore]
    public bool serverDown { get; set; }
}
