/*
 * ChildTokenLedger is a Guid-keyed SQLite row for one entry of a child's ledger. It holds a type,
 * a value, a note, an optional incident id and a tokenBalance stored on the row itself.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class ChildTokenLedger
    {
        [PrimaryKey]
        public Guid id { get; set; }
        public int childId { get; set; }
        public DateTime date { get; set; }
        public int type { get; set; }
        public int value { get; set; }
        public string note { get; set; }
        public int tokenBalance { get; set; }
        public Guid? incidentId { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
