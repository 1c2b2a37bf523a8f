/*
 * Incident is a Guid-keyed SQLite row for one recorded incident of a child's behavior. It holds
 * timing, setting, antecedent, function, consequence and intensity, and records who created it and
 * when it was last saved.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace AttendMobile.Models;

public class Incident
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public int createdByUserId { get; set; }
    public Guid childBehaviorId { get; set; }
    public DateTime startDateTime { get; set; }
    public int durationInMinutes { get; set; }
    public int settingId { get; set; }
    public string involved { get; set; }
    public string antecedent { get; set; }
    public int functionId { get; set; }
    public string consequence { get; set; }
    public int incidentActivityId { get; set; }
    public int intensityId { get; set; }
    public string strategies { get; set; }
    public bool isDeleted { get; set; }
    public string createdByUserName { get; set; }
    public DateTime lastSavedDate { get; set; }
    public int syncStatus { get; set; }

    /// <summary>
    /// Ignore keeps medias out of the Incident table, but as a public property it is still written
    /// to JSON. Its items are IncidentMedia rows that are stored separately.
    /// </summary>
    [JsonInclude]
    [Ignore]
    public List<IncidentMedia> medias { get; set; }
}
