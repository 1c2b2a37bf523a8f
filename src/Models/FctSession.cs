/*
 * FctSession is a Guid-keyed SQLite row for one session of an Fct, linked by fctId. It counts
 * unsuccessful attempts, successes with prompts and independent successes, and stores the id of
 * the user who created it.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class FctSession
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public Guid fctId { get; set; }

    public DateTime sessionDateTime { get; set; }

    public int situation { get; set; }

    public int unsuccessful { get; set; }
    public int successfulPrompts { get; set; }
    public int successfulIndependent { get; set; }

    public int createdByUserId { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
