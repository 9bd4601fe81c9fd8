/*
 * Course record with expiry settings, plus a view model that adds a combined ID-and-name label and
 * converts ExpiryType to and from its text in Settings.ExpiryTypes.
 */
using SQLite;
using System;

namespace DorsaRen
{
    public class Course
    {
        public string Id { get; set; }
        public string CourseId { get; set; }
        public string CourseDescription { get; set; }
        public string CourseName { get; set; }
        public int ExpiryType { get; set; }
        public int ExpiryInDays { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int UpdateStatus { get; set; }
        public Course()
        { }
    }
    public class CourseVM : Course
    {
        /// <summary>
        /// Concatenates without spaces, e.g. CourseId "C1" and CourseName "Safety" give
        /// "C1(Safety)".
        /// </summary>
        public string IDAndName { get { return CourseId + "(" + CourseName + ")"; } }
        public string strExpiryType
        {
            get { return Settings.ExpiryTypes[ExpiryType]; }
            set
            {
                // Linear search that stops at the first entry equal to value and stores its index,
                // e.g. a value matching the second entry sets ExpiryType to 1.
                int idx = 0;
                for (idx = 0; idx < Settings.ExpiryTypes.Length; ++idx)
                {
                    if (value == Settings.ExpiryTypes[idx])
                    {
                        break;
                    }
                }
                ExpiryType = idx;
            }
        }
    }
}
