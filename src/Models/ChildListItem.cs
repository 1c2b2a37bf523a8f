/*
 * ChildListItem is one Guid-keyed value of a list, linked by childListId and ordered by sortOrder.
 */
using SQLite;
namespace AttendMobile.Models;

public class ChildListItem
{
    [PrimaryKey]
    public Guid id { get; set; }
    public Guid childListId { get; set; }
    public string itemValue { get; set; }
    public int sortOrder { get; set; }
    public int syncStatus { get; set; }
}
