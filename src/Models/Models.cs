/*
 * Data shapes for check-ins, course content, follow-ups, strategies and workflow rules. Course,
 * Lesson, FollowUp, Strategy and WorkflowRule mark a key with the sqlite-net PrimaryKey attribute,
 * so those map to tables keyed on that column; the other classes carry no key attribute. The four
 * check-in classes share routineId, date, isDeleted and syncStatus, and FollowUpData bundles
 * child-related pieces into one object.
 */
using AttendMobile.Models;
using SQLite;
using System;
using System.Collections.Generic;

namespace AttendMobile.Models
{
    public class CheckInRoutine
    {
        public int childId { get; set; }
        public DateTime date { get; set; }
        public Guid routineId { get; set; }
        /// <summary>
        /// value is decimal here, while the strategy and technique check-ins use int.
        /// </summary>
        public decimal value { get; set; }
        public bool isFullCheckIn { get; set; }
        public bool isDeleted { get; set; }
        public DateTime lastSavedDate { get; set; }
        public int syncStatus { get; set; }
    }

    public class CheckInStrategy
    {
        public Guid routineId { get; set; }
        public DateTime date { get; set; }
        public int strategyId { get; set; }
        public int value { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }

    public class CheckInTechnique
    {
        public Guid routineId { get; set; }
        public DateTime date { get; set; }
        public int techniqueId { get; set; }
        public int value { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }

    public class CheckInTechniqueBehavior
    {
        public Guid routineId { get; set; }
        public DateTime date { get; set; }
        public int techniqueId { get; set; }
        public Guid childBehaviorId { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }

    public class Course
    {
        /// <summary>
        /// Without AutoIncrement the caller supplies the id, and a repeated id breaks the key's
        /// uniqueness on insert.
        /// </summary>
        [PrimaryKey]
        public int id { get; set; }
        public string title { get; set; }
        public string icon { get; set; }
        public int displayOrder { get; set; }
    }

    public class Lesson
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public string folder { get; set; }
        public int minutes { get; set; }
        /// <summary>
        /// courseId is an int like Course.id, so lessons can be matched to their course by this
        /// value.
        /// </summary>
        public int courseId { get; set; }
    }

    public class FollowUp
    {
        [PrimaryKey]
        public int id { get; set; }
        public int lessonId { get; set; }
        public bool forAddChild { get; set; }
        public string followUpView { get; set; }
        public string addChildFollowUpView { get; set; }
        /// <summary>
        /// doOrder has no uniqueness rule, so two follow-ups may share a position.
        /// </summary>
        public int doOrder { get; set; }
    }

    public class FollowUpAction
    {
        /// <summary>
        /// With no primary key, identical action rows are not rejected by the mapping.
        /// </summary>
        public int followUpId { get; set; }
        public int entityType { get; set; }
        public int entityId { get; set; }
    }

    /// <summary>
    /// The optional parts use nullable annotations but child, timeOutPlan and reinfocer do not;
    /// annotations only drive compiler warnings, so any reference here may still be null at run
    /// time.
    /// </summary>
    public class FollowUpData
    {
        public Child child { get; set; }
        public List<ChildBehavior>? childBehaviors { get; set; }
        public int moduleId { get; set; }
        public List<StrategyWithSelected>? strategiesWithSelected { get; set; }
        public Fct? fct { get; set; }
        public Ts? ts { get; set; }
        public List<Routine>? routines { get; set; }
        public List<ChildReinforcer>? childReinforcers { get; set; }
        public List<Notification>? notifications { get; set; }
        public TimeOutPlan timeOutPlan { get; set; }
        public bool hasCheckInToday { get; set; }
        public bool useToken { get; set; }
        public ChildReinforcerUsage? childReinforcerUsage { get; set; }
        public string reinfocer { get; set; }
        public int childId { get; set; }
        public TcEarn? tcEarn { get; set; }
        public TcBehaviorContract? tcBehaviorContract { get; set; }
    }

    public class Strategy
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }

        public int displayOrder { get; set; }
    }

    public class WorkflowRule
    {
        [PrimaryKey]
        public string pk { get; set; }
        public int ruleNumber { get; set; }
        public int rulePart { get; set; }
        public int entityType { get; set; }

        public int entityId { get; set; }
        public int actionType { get; set; }
        public string extra { get; set; }
        public int otherChildrenFollowUp { get; set; }
    }

}
