/*
 * TcEarn is a Guid-keyed SQLite row for a child's behavior with a count of stars awarded. Its
 * numbered fields form three parallel groups, each made of a star count, a reward and a
 * rewardGiven flag.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class TcEarn
    {
        [PrimaryKey]
        public Guid id { get; set; }
        public int childId { get; set; }
        public string behavior { get; set; }
        public int stars1 { get; set; }
        public int stars2 { get; set; }
        public int stars3 { get; set; }
        public string reward1 { get; set; }
        public string reward2 { get; set; }
        public string reward3 { get; set; }
        public bool isWeekly { get; set; }
        public bool isActive { get; set; }
        public bool rewardGiven1 { get; set; }
        public bool rewardGiven2 { get; set; }
        public bool rewardGiven3 { get; set; }
        public int starsAwarded {  get; set; }
        /// <summary>
        /// This is not stored, so it is false on every object read back from the table.
        /// </summary>
        [Ignore]
        public bool isNew { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
