/*
 * ChildBehavior is a Guid-keyed SQLite row that names one behavior of a child and its replacement.
 * It also holds a display order and the flags isSelected, isTimeOut, isActive and isDeleted.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildBehavior
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public int behaviorCategoryId { get; set; }
    public int behaviorId { get; set; }
    public string behavior { get; set; }
    public string replacement { get; set; }
    public int displayOrder { get; set; }
    public bool isSelected { get; set; }
    public bool isTimeOut { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
