/*
 * TcBehaviorContractSession is one Guid-keyed session of a contract, linked by
 * tcBehaviorContractId. It holds the session time, completedSteps packed into a single string and
 * whether the reward was given.
 */
using SQLite;

namespace AttendMobile.Models
{
    public class TcBehaviorContractSession
    {
        [PrimaryKey]
        public Guid id { get; set; }
        public Guid tcBehaviorContractId { get; set; }
        public DateTime sessionDateTime { get; set; }
        public string completedSteps {  get; set; }
        public Boolean rewardGiven {  get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
