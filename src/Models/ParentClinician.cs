/*
 * ParentClinician is a SQLite row keyed by clinicianId, so each clinician appears once, with
 * names, an email and a hasPermission flag.
 */
namespace AttendMobile.Models;
using SQLite;
public class ParentClinician
{
    [PrimaryKey]
    public int clinicianId { get; set; }
    public string email { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public bool hasPermission { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
