/*
 * Lesson progress for a parent is stored in SQLite here. ParentLesson is the int-keyed main row,
 * and the state, bookmark, quiz result and quiz question rows refer back to it through an indexed
 * parentLessonId. Each of those child rows also carries a lang string.
 */
using System;
using SQLite;

namespace AttendMobile.Models
{
    
    /// <summary>
    /// No primary key is declared, and the index is not unique, so many rows can share one
    /// parentLessonId while lookups by it use the index.
    /// </summary>
    public class ParentLessonState
    {
        [Indexed]
        public int parentLessonId { get; set; }
        public string stateType { get; set; }
        public string state { get; set; }
        public string lang { get; set; }
        public int syncStatus { get; set; }
    }

    public class ParentLesson
    {
        [PrimaryKey]
        public int parentLessonId { get; set; }
        public int lessonId { get; set; }
        public bool isActive { get; set; }
        public int progress { get; set; }
        public DateTime? startedDate { get; set; }
        /// <summary>
        /// This value is derived and cannot be set: started is true only when startedDate has a
        /// value, so setting startedDate to null makes it false.
        /// </summary>
        public bool started => startedDate.HasValue;
        public bool complete { get; set; }
        public DateTime? completedDate { get; set; }
        public int displayOrder { get; set; }
        public int followUpId { get; set; }

        public int syncStatus { get; set; }
    }

    public class ParentLessonBookmark
    {
        [PrimaryKey]
        public string pk { get; set; }
        [Indexed]
        public int parentLessonId { get; set; }
        public string pageId { get; set; }
        public string title { get; set; }
        public string lang { get; set; }
        public int pageIndex { get; set; }
        /// <summary>
        /// isAdd is not a column, so it is false again after a save and reload.
        /// </summary>
        [Ignore]
        public bool isAdd { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }

    public class ParentLessonQuizResult
    {
        [PrimaryKey]
        public string pk { get; set; }
        [Indexed]
        public int parentLessonId { get; set; }
        /// <summary>
        /// Each unnamed Indexed attribute creates its own single-column index, so lookups by
        /// parentLessonId alone or by quizId alone can each use one.
        /// </summary>
        [Indexed]
        public string quizId { get; set; }
        public string quizTitle { get; set; }
        public string lang { get; set; }
        public int score { get; set; }
        public bool passed { get; set; }
        public int scoredCount { get; set; }
        public DateTime scoredDate { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }

    public class ParentLessonQuizQuestion
    {
        [PrimaryKey]
        public string pk { get; set; }
        [Indexed]
        public int parentLessonId { get; set; }
        [Indexed]
        public string quizId { get; set; }
        public string questionId { get; set; }
        public string questionTitle { get; set; }
        public bool isCorrect { get; set; }
        public string response { get; set; }
        public string lang { get; set; }
        public DateTime savedDate { get; set; }
        public bool isDeleted { get; set; }
        public int syncStatus { get; set; }
    }
}
