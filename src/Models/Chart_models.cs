/*
 * Plain data shapes for chart payloads covering incidents by behavior, check-ins by routine, Fct
 * sessions and Ts sessions; no class holds logic. Summary types pair with detail types that repeat
 * the identifying fields and add per-date or per-step lists. Dates travel as strings, so their
 * format is set by whatever fills them.
 */
using System;
using System.Collections.Generic;

namespace AttendMobile.Models
{
    public class CDBehavior
    {
        public Guid behaviorId { get; set; }
        public String behavior { get; set; }
    }

    public class CDIncident
    {
        /// <summary>
        /// Shares the Guid type with CDBehavior.behaviorId, so incidents in ChartDataIncidents can
        /// be grouped under behaviors by matching this value.
        /// </summary>
        public Guid behaviorId { get; set; }        
        public String dateString { get; set; }
        /// <summary>
        /// No range is enforced on hour or weekday; they are plain ints.
        /// </summary>
        public int hour { get; set; }
        public int weekday { get; set; }
    }

    public class ChartDataIncidents
    {
        public List<CDBehavior> behaviors { get; set; }
        public List<CDIncident> incidentData { get; set; }
    }

    /// <summary>
    /// Per-incident detail for one behavior's charts; its four id fields are ints, unlike the Guid
    /// behavior and routine ids.
    /// </summary>
    public class CDIncidentBehavior
    {
        public int settingId { get; set; }
        public int functionId { get; set; }
        public int activityId { get; set; }
        public int intensityId { get; set; }
        public string involved { get; set; }
        public string strategies { get; set; }
        public String dateString { get; set; }
        public int hour { get; set; }
        public int weekday { get; set; }
    }

    public class DataForBehaviorCharts
    {
        public Guid behaviorId { get; set; }
        public string behaviorName { get; set; }
        public List<CDIncidentBehavior> incidentData { get; set; }
    }
    public class CDRoutine
    {
        public Guid routineId { get; set; }
        public String name { get; set; }
    }

    public class CDCheckIn
    {
        public String dateString { get; set; }
        /// <summary>
        /// A decimal average, so a value such as 2.5 is held exactly rather than as a binary
        /// fraction.
        /// </summary>
        public decimal avgValue { get; set; }
    }

    public class ChartDataCheckIns
    {
        public Boolean anyActivityCheckIns { get; set; }
        public List<CDRoutine> routines { get; set; }
        public List<CDCheckIn> checkInData { get; set; }
    }

    public class CDCheckInActivity
    {
        public String activityName { get; set; }
        /// <summary>
        /// Only these three counters exist, value1Count, value3Count and value5Count, so any other
        /// tally has no place in this shape.
        /// </summary>
        public int value1Count { get; set; }
        public int value3Count { get; set; }
        public int value5Count { get; set; }

    }

    public class ChartDataCheckInRoutine
    {
        public Guid routineId { get; set; }
        public List<CDCheckInActivity> checkInActivities { get; set; }
    }

    public class FctReport
    {
        public Guid fctId { get; set; }
        public String targetedBehavior { get; set; }
        public String communicationStrategy { get; set; }
        public int numSessions { get; set; }
    }

    /// <summary>
    /// Repeats FctReport's id, behavior and strategy fields but swaps the numSessions count for the
    /// per-date session list.
    /// </summary>
    public class DataForFctChart
    {
        public Guid fctId { get; set; }
        public String targetedBehavior { get; set; }
        public String communicationStrategy { get; set; }
        public List<CDFctSessions> fctSessions { get; set; }
    }

    public class CDFctSessions
    {
        public String dateString { get; set; }
        public int successfulIndependent { get; set; }
        public int successfulPrompts { get; set; }
        public int unsuccessful { get; set; }
    }


    public class TsReport
    {
        public Guid tsId { get; set; }
        public String tsName { get; set; }
        public int numSessions { get; set; }
    }

    public class DataForTsChart
    {
        public Guid tsId { get; set; }
        /// <summary>
        /// Holds the whole Ts object next to tsId, plus per-date, per-step and prompt lists.
        /// </summary>
        public Ts ts { get; set; }
        public List<CDTsSessions> tsSessions { get; set; }
        public List<CDTsSessionsSteps> tsSessionsSteps { get; set; }
        public List<CDTsPrompt> tsPrompts { get; set; }
    }

    public class CDTsPrompt
    {
        /// <summary>
        /// All prompts arrive as one string, not as a list.
        /// </summary>
        public string prompts { get; set; }
    }

    public class CDTsSessions
    {
        public String dateString { get; set; }
        public int completedIndependently { get; set; }
        public int inProgress { get; set; }
        public int notIntroduced { get; set; }
    }

    public class CDTsSessionsSteps
    {
        /// <summary>
        /// Has the same three counters as CDTsSessions, but keyed by step number instead of date.
        /// </summary>
        public int stepNumber { get; set; }
        public int completedIndependently { get; set; }
        public int inProgress { get; set; }
        public int notIntroduced { get; set; }
    }
}
