/*
 * TimeOutPlan is a plain shape with a parent id, a location and a number of minutes.
 */
namespace AttendMobile.Models;

public class TimeOutPlan
{
	public int parentId { get; set; }
	public string location { get; set; }
	public int minutes { get; set; }
}
