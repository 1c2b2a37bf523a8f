/*
 * Parent is an int-keyed SQLite row for a parent account. It holds the parent type and name, EULA
 * acceptance, demo and preview modes, whether the parent is primary along with the primary's name
 * and user id, and the chosen configuration.
 */
namespace AttendMobile.Models;

using SQLite;
public class Parent
{
    [PrimaryKey]
    public int id { get; set; }
    public int parentTypeId { get; set; }
    public string? parentType { get; set; }
    public string firstName { get; set; }
    public string lastName { get; set; }
    public bool eulaAccepted { get; set; }
    public int demoMode { get; set; }
    public bool isPrimary { get; set; }
	public string? primaryParentName { get; set; }
    public int primaryUserId { get; set; }
    public bool messageProviderDisabled { get; set; }

    public int syncStatus { get; set; }
    public bool previewMode { get; set; }

    public int configurationId { get; set; }
    public string? configurationName{ get; set; }
}
