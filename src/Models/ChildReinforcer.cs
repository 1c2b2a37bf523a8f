/*
 * ChildReinforcer is a Guid-keyed SQLite row for one reinforcer of a child, with its token value
 * and its flags.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildReinforcer
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public int type { get; set; }
    public bool isSpecial { get; set; }
    public string reinforcer { get; set; }
    public int tokenValue { get; set; }
    public bool isTokenActive { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }

    /// <summary>
    /// This is not stored, because usages are separate ChildReinforcerUsage rows that must be
    /// attached to the object after loading.
    /// </summary>
    [Ignore]
    public List<ChildReinforcerUsage> childReinforcerUsages { get; set; }
}
