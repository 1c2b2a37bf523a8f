/*
 * Routine is a SQLite row keyed by routineId for a child. It holds int start and end times kept
 * separately for weekdays and weekends, along with activation dates.
 */
using System;
using SQLite;

namespace AttendMobile.Models;

public class Routine
{
    [PrimaryKey]
    public Guid routineId { get; set; }
    public int childId { get; set; }
    public string name { get; set; }
    public bool isWeekday { get; set; }
    public bool isWeekend { get; set; }
    public int weekdayStartTime { get; set; }
    public int weekdayEndTime { get; set; }
    public int weekendStartTime { get; set; }
    public int weekendEndTime { get; set; }
    public int displayOrder { get; set; }
    public DateTime activatedDate { get; set; }
    public DateTime deactivatedDate { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }

    /// <summary>
    /// This is not a column, because Activity rows link back through routineId and must be loaded
    /// into this list separately.
    /// </summary>
    [Ignore]
    public List<Activity> activities { get; set; }
}
