/*
 * CheckIn records one int value for a child, an activity and a routine on a date, and no column is
 * marked as its primary key.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class CheckIn
{
    public int childId { get; set; }
    public DateTime date { get; set; }
    public Guid activityId { get; set; }
    public int value { get; set; }
    public Guid routineId { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
