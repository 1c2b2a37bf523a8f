/*
 * TcCaregiverCheckIn stores one stress level for a parent user at a date and time, and is keyed by
 * a Guid.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class TcCaregiverCheckIn
    {
        [PrimaryKey]
        public Guid id { get; set; }
        public int parentUserId { get; set; }
        public DateTime dateAndTime { get; set; }
        public int stressLevel { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
