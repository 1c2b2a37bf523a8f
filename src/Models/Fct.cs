/*
 * Fct is a Guid-keyed SQLite row per child that holds a targeted behavior, a communication
 * strategy, a tbId and a communicationSkill number.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class Fct
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }

    public string targetedBehavior { get; set; }
    public string communicationStrategy { get; set; }

    public int tbId { get; set; }

    public int communicationSkill { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
