/*
 * ChildCheckIn pairs a child and a date with the name of the user who last updated it.
 */
namespace AttendMobile.Models;

public class ChildCheckIn
{
    public int childId { get; set; }
    public DateTime date { get; set; }
    public string lastUpdatedByUserName { get; set; }
}
