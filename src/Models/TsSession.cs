/*
 * TsSession is a Guid-keyed row for one session of a Ts, holding counts for
 * completedIndependently, inProgress and notIntroduced. TsSessionStep has no key and stores the
 * value and prompts for one numbered step, linked to both the session and its TsStep.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class TsSession
{
    [PrimaryKey]
    public Guid id { get; set; }
    public Guid tsId { get; set; }

    public DateTime sessionDateTime { get; set; }
    public int completedIndependently { get; set; }
    public int inProgress { get; set; }
    public int notIntroduced { get; set; }
    public int situation { get; set; }
    public int createdByUserId { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}

public class TsSessionStep
{
    public Guid tsSessionId { get; set; }
    public int number { get; set; }
    public string value { get; set; }
    public string prompts { get; set; }
    public Guid tsStepId { get; set; }

    public int syncStatus { get; set; }
}
