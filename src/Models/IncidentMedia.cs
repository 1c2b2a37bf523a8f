/*
 * IncidentMedia is a SQLite row keyed by fileName, so a file name can appear only once and belongs
 * to a single incidentId.
 */
namespace AttendMobile.Models;

using SQLite;
public class IncidentMedia
{
    [PrimaryKey]
    public string fileName { get; set; }
    public Guid incidentId { get; set; }
    public string title { get; set; }

    public int type { get; set; }
    public int typeNumber { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
