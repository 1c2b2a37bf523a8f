/*
 * ParentFeature stores one status integer per featureId, which is its primary key.
 */
namespace AttendMobile.Models;

using SQLite;

public class ParentFeature
{
	[PrimaryKey]
	public int featureId { get; set; }
	public int status { get; set; }
    public int syncStatus { get; set; }
}
