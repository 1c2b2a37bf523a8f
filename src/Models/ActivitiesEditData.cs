/*
 * Data shapes for editing a routine's activities. ActivitiesEditData holds one routine with its
 * list of ActivityEdit items, and ActivityEditData holds a single ActivityEdit with an isNew flag.
 * None of them carry SQLite attributes.
 */
using System;
using System.Collections.Generic;
namespace AttendMobile.Models;

public class ActivitiesEditData
{
    public String routineName { get; set; }
    public Guid routineId { get; set; }
    public Boolean isPrimary { get; set; }
    /// <summary>
    /// The list is a public field, and System.Text.Json skips public fields unless they are marked
    /// with JsonInclude.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public List<ActivityEdit> activities;
}

public class ActivityEditData
{
    /// <summary>
    /// This is also a field, so it needs JsonInclude to be serialized.
    /// </summary>
    [System.Text.Json.Serialization.JsonInclude]
    public ActivityEdit activity;
    public Boolean isNew { get; set; }
    public String routineName { get; set; }
    public Guid routineId { get; set; }
}

public class ActivityEdit
{
    public Guid activityId { get; set; }
    public Guid routineId { get; set; }
    public String name { get; set; }
    public Boolean isWeekday { get; set; }
    public Boolean isWeekend { get; set; }
    public int displayOrder { get; set; }
    public DateTime deactivatedDate { get; set; }
    public int usedCount { get; set; }
    public Boolean makeActive { get; set; }
    public bool delete { get; set; }
}
