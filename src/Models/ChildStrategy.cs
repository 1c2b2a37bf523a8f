/*
 * ChildStrategy links a childId to a strategyId and declares no primary key.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildStrategy
{
    public int childId { get; set; }
    public int strategyId { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
