/*
 * CheckInTechniqueData4 gathers everything for one routine on one date into lists: the child's
 * behaviors, strategies with their selection, check-in strategies, techniques and technique
 * behaviors, and the ParentFeature rows given as techniquesActive.
 */
namespace AttendMobile.Models;

public class CheckInTechniqueData4
{
    public Guid routineId { get; set; }
    public DateTime date { get; set; }
    public List<ChildBehavior> childBehaviors { get; set; }
    public List<StrategyWithSelected> strategiesWithSelected { get; set; }
    public List<CheckInStrategy> checkInStrategies { get; set; }
    public List<CheckInTechnique> checkInTechniques { get; set; }
    public List<CheckInTechniqueBehavior> checkInTechniqueBehaviors { get; set; }
    public List<ParentFeature> techniquesActive { get; set; }
}
