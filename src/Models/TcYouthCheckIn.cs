/*
 * TcYouthCheckIn holds three flags, cb1 to cb3, and a youthDeclined flag for a child on a date,
 * and declares no primary key.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class TcYouthCheckIn
    {
        public int childId { get; set; }
        public DateTime date { get; set; }
        /// <summary>
        /// This is not a column, so it has to be set after loading.
        /// </summary>
        [Ignore]
        public String dateStr { get; set; }
        public Boolean cb1 { get; set; }
        public Boolean cb2 { get; set; }  
        public Boolean cb3 { get; set; }
        public Boolean youthDeclined { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
