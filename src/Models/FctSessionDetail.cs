/*
 * FctSessionDetail holds the value of one numbered attempt within an FctSession and declares no
 * key.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class FctSessionDetail
{
    public Guid fctSessionId { get; set; }
    public int attemptNumber { get; set; }
    public string value { get; set; }

    public int syncStatus { get; set; }
}
