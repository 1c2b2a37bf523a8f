/*
 * ChildList is a Guid-keyed SQLite row that ties a listId to a child.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildList
{
    [PrimaryKey]
    public Guid id { get; set; }
    public int childId { get; set; }
    public string listId { get; set; }
    public bool isDeleted { get; set; }
    /// <summary>
    /// This is not a column, so it must be filled from ChildListItem rows after loading.
    /// </summary>
    [Ignore]
    public List<ChildListItem> listItems { get; set; }
    public int syncStatus { get; set; }
}
