using SQLite;
using System;

namespace DorsaRen
{
    /// <summary>
    /// One activity of a day, stored as a row of its own; ID is the SQLite primary key.
    /// </summary>
    public class Entry
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string mainType { get; set; }
        public string subType { get; set; }
        public string parentjobname { get; set; }
        public string parentjobid { get; set; }
        public string wellID { get; set; }
        public string userid { get; set; }
        public string Description { get; set; }
        public string LastModifiedAt { get; set; }
        public DateTime Date { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool DaySub { get; set; }
        public bool NightSub { get; set; }
        public bool ESPLayoutBonus { get; set; }
        public bool LunchBreak { get; set; }
        public bool deleted { get; set; }
        public int UpdateStatus { get; set; }
        public int SyncStatus { get; set; }

        /// <summary>
        /// "08:00-16:30 Billable J-100: Pipe work"; get-only, so SQLite and Mapper leave it alone.
        /// </summary>
        public string SummaryDescription
        {
            get
            {
                return StartTime.ToString("HH:mm") + "-" + EndTime.ToString("HH:mm") + " " + subType
                    + (string.IsNullOrEmpty(parentjobname) ? "" : " " + parentjobname) + ": " + Description;
            }
        }
    }
}
