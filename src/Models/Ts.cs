/*
 * Ts is a Guid-keyed SQLite row with a name and a reverseChaining flag, and TsStep rows link to it
 * through tsId, each with a number and text.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class Ts
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public string tsName { get; set; }
    public bool reverseChaining { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }

    /// <summary>
    /// Neither steps nor sessionCount is a column, so both must be filled in after loading.
    /// </summary>
    [Ignore]
    public List<TsStep> steps { get; set; }
    [Ignore]
    public int sessionCount { get; set; }
}

public class TsStep
{
    [PrimaryKey]
    public Guid id { get; set; }
    public Guid tsId { get; set; }
    public int number { get; set; }
    public string text { get; set; }

    public int syncStatus { get; set; }
}
