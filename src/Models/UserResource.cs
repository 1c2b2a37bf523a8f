/*
 * UserResource is a Guid-keyed SQLite row for a titled resource with a url, a stored file name,
 * its original file name and a type.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class UserResource
{
    [PrimaryKey]
    public Guid id { get; set; }
    public string title { get; set; }
    public string url { get; set; }
    public string fileName { get; set; }
    public string origFileName { get; set; }
    public int type { get; set; }
    public bool isDeleted { get; set; }
}
