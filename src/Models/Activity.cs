/*
 * Activity is a SQLite row keyed by a Guid id. It is tied to a routine through routineId, which
 * has the same Guid type as Routine.routineId.
 */
using System;
using SQLite;

namespace AttendMobile.Models;

public class Activity
{
    [PrimaryKey]
    public Guid id { get; set; }
    public Guid routineId { get; set; }
    public string name { get; set; }
    public bool isWeekday { get; set; }
    public bool isWeekend { get; set; }
    public int displayOrder { get; set; }
    public bool userImage {  get; set; }
    public string icon { get; set; }
    public DateTime activatedDate { get; set; }
    public DateTime deactivatedDate { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
