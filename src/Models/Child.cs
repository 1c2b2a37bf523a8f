/*
 * Child is a SQLite row keyed by an int id. It holds a child's profile, token and time-out
 * settings, program and setup state.
 */
using System;
using SQLite;
using System.Diagnostics.Contracts;
namespace AttendMobile.Models;

public class Child
{
    [PrimaryKey]
    public int id { get; set; }
    public int parentId { get; set; }
    public int childNumber { get; set; }   
    public string firstName { get; set; }
    public string lastName { get; set; }

    public DateTime dob { get; set; }
    public string gender { get; set; }

    public bool useToken { get; set; }
    /// <summary>
    /// This is nullable, so the type allows no token start date even when useToken is true.
    /// </summary>
    public DateTime? tokenStartDate { get; set; }

    public int programId { get; set; }
    public string? program { get; set; }
    public string? timeOutLocation { get; set; }
    public int timeOutMinutes { get; set; }

    public int communicationSkill { get; set; }

    public bool isSetup { get; set; }
    public int followUpRule { get; set; }
    public int syncStatus { get; set; }
}
