/*
 * TcPowerStruggle is a Guid-keyed SQLite row for one recorded power struggle with a child. Besides
 * the behavior, it keeps the caregiver and youth buttons, the prevent and escape lists with their
 * other text, and the rebuild and reenergize entries, each as a single string.
 */
using System;
using SQLite;

namespace AttendMobile.Models
{
    public class TcPowerStruggle
    {
        [PrimaryKey]
        public Guid id { get; set; }
        public int childId { get; set; }
        public DateTime startDateTime { get; set; }
        public string behavior { get; set; }
        public string caregiverButtons { get; set; }
        public string youthButtons { get; set; }
        public string preventList { get; set; }
        public string preventOther { get; set; }
        public string escapeList { get; set; }
        public string escapeOther { get; set; }
        public string rebuild { get; set; }
        public string reenergize { get; set; }
        /// <summary>
        /// This is not stored and reads back as false.
        /// </summary>
        [Ignore]
        public bool isNew { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
