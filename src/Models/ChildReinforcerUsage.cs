/*
 * ChildReinforcerUsage is a Guid-keyed SQLite row for one use of a reinforcer, linked by
 * childReinforcerId. The behavior, routine and activity ids are nullable, so a usage may point at
 * any, all or none of them.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildReinforcerUsage
{
    [PrimaryKey]
    public Guid id { get; set; }
    public Guid childReinforcerId { get; set; }
    public string reminderText { get; set; }
    public string quantifiedReinforcer { get; set; }
    public int usageType { get; set; }
    public Guid? childBehaviorId { get; set; }
    public string usedFor { get; set; }
    public Guid? routineId { get; set; }
    public Guid? activityId { get; set; }
    public string usedWhen { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
