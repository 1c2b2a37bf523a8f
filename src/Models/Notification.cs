/*
 * ParentFollowUp and Notification are SQLite rows. ParentFollowUp is keyed by followUpId and has
 * required and completed flags. Notification is keyed by a string pk and holds a child, type,
 * number and entity id, plus a routine id with int day and time values for routine notifications.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class ParentFollowUp
{
    [PrimaryKey]
    public int followUpId { get; set; }
    public bool required { get; set; }
    public bool completed { get; set; }
    public int syncStatus { get; set; }
}

public class Notification
{
    [PrimaryKey]
    public string pk { get; set; }

    public int childId { get; set; }

    public int type { get; set; }
    public int number { get; set; }
    public Guid entityId { get; set; }

    public bool isActive { get; set; }

    public bool isRoutine { get; set; }
    public Guid routineId { get; set; }
    public int day { get; set; }
    public int time { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
