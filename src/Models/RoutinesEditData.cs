/*
 * Data shapes for editing a child's routines. RoutinesEditData carries the list of RoutineEdit
 * items along with state such as action, selectedId, addRoutineId and backFromAdd. RoutineEditData
 * wraps one RoutineEdit with an isNew flag, and each RoutineEdit nests its own list of
 * ActivityEdit items.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Dispatching;

namespace AttendMobile.Models;

public class RoutinesEditData
{
    public String action {  get; set; }
    public int childId { get; set; }
    public Boolean backFromAdd { get; set; }
    public Guid addRoutineId { get; set; }
    public Guid selectedId { get; set; }
    public bool visualScheduleEnabled { get; set; }
    /// <summary>
    /// This is a property, so System.Text.Json serializes it without JsonInclude, unlike the field
    /// lists in ActivitiesEditData.
    /// </summary>
    public List<RoutineEdit> routineEdits { get; set; }
    public bool isPrimary { get; set; }
}

public class RoutineEditData
{
    public bool isNew { get; set; }
    public RoutineEdit routineEdit { get; set; }
}

public class RoutineEdit
{
    public Guid routineId { get; set; }
    public int childId { get; set; }
    public String name { get; set; }
    public Boolean isWeekday { get; set; }
    public Boolean isWeekend { get; set; }
    public int weekdayStartTime { get; set; }
    public int weekdayEndTime { get; set; }
    public int weekendStartTime { get; set; }
    public int weekendEndTime { get; set; }
    public int displayOrder { get; set; }
    public DateTime deactivatedDate { get; set; }
    public Boolean isUsed { get; set; }
    public Boolean makeActive { get; set; }
    public Boolean delete { get; set; }
    public List<ActivityEdit> activities { get; set; }
}
