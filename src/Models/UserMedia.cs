/*
 * UserMedia is a SQLite row keyed by fileName and owned by a userId, with the time it was added
 * and a media type id.
 */
using System;
using SQLite;
namespace AttendMobile.Models;

public class UserMedia
{
    [PrimaryKey]
    public string fileName { get; set; }
    public int userId { get; set; }
    public DateTime addedDateTime { get; set; }
    public int mediaTypeId { get; set; }

    public bool isDeleted { get; set; }
    public int syncStatus { get; set; }
}
