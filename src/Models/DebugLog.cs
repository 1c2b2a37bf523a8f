/*
 * DebugLog stores timestamped messages; because of AutoIncrement, SQLite assigns the id on insert.
 */
using SQLite;
namespace AttendMobile.Models;

public class DebugLog
{
    [PrimaryKey][AutoIncrement]
    public int id { get; set; }
    public DateTime logDate { get; set; }
    public string message { get; set; }
}
