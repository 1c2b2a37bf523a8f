/*
 * TcBehaviorContract is a Guid-keyed SQLite row for a child's contract, holding a behavior, a
 * reward, a session count and weekly and active flags.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class TcBehaviorContract
    {
        [Ignore]
        public bool isNew {  get; set; }
        [PrimaryKey]
        public Guid id { get; set; }
        public int childId { get; set; }
        public int numSessions { get; set; }
        public DateTime date { get; set; }
        public string behavior { get; set; }
        public string reward { get; set; }
        public bool isWeekly { get; set; }
        public bool isActive { get; set; }
        public bool isDeleted { get; set; }
        /// <summary>
        /// This is not stored with the contract, since a ChildList is its own SQLite row.
        /// </summary>
        [Ignore]
        public ChildList steps { get; set; }
        public int syncStatus { get; set; }
    }
}
