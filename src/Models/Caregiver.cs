/*
 * Caregiver and CaregiverInvite map to SQLite tables with int primary keys. CaregiverChild and
 * CaregiverInviteChild each pair a caregiver or invite id with one childId and declare no key, so
 * a caregiver with several children needs several rows.
 */
namespace AttendMobile.Models;

using SQLite;
using System.Diagnostics.Contracts;
public class Caregiver
{
    [PrimaryKey]
    public int caregiverId { get; set; }
    public int parentId { get; set; }
    public string email { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public int participantTypeId { get; set; }
    public string language { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
}

public class CaregiverChild
{
    public int caregiverId { get; set; }
    public int childId { get; set; }
    public bool hasAccess { get; set; }
}

public class CaregiverInviteChild
{
    /// <summary>
    /// This has the same int type as CaregiverInvite.id.
    /// </summary>
    public int caregiverInviteId { get; set; }
    public int childId { get; set; }
}

public class CaregiverInvite
{
    [PrimaryKey]
    public int id {  get; set; }
    public int primaryParentUserId {  get; set; }
    public string email { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public string language { get; set; }
    public int participantTypeId { get; set; }
    public bool isDeleted { get; set; }
    public bool accountCreated { get; set; }
    public bool optIn { get; set; }
    public string password { get; set; }
}
