/*
 * Job is a SQLite-mapped record for one job, keyed by Name. It carries location, client, status
 * and lock fields, plus an in-memory list of Entry items. The default constructor sets most text
 * fields to empty and creates the list. The second constructor chains to it and then sets Id and
 * Name.
 */
using SQLite;
using System;
using System.Collections.Generic;

namespace DorsaRen
{
    /// <summary>
    /// Job is a bucket that is filled with Entries 
    /// </summary>
    public class Job
    {
        [PrimaryKey]
        public string Name { get; set; }
        public string Id { get; set; }
        public string LSD { get; set; } = "";
        public string SEC { get; set; } = "";
        public string TWP { get; set; } = "";
        public string RGE { get; set; } = "";
        public string W { get; set; } = "";
        public string Description { get; set; } = "";
        public bool Locked { get; set; } 
        public string Notes { get; set; } = "";
        public string RequestedBy { get; set; } = "";
        public string ClientID { get; set; }
        public string ClientName { get; set; } 
        public string Status { get; set; } = "";
        public string WellID { get; set; }
        public string PONo { get; set; } = "";
        /// <summary>
        /// Entries is a field, not a property, so PropertyCopier, which reads only properties,
        /// never copies it.
        /// </summary>
        public List<Entry> Entries;
        public DateTime LockedOn { get; set; }
        public DateTime AddedOn { get; set; }
        public int UpdateStatus { get; set; } 
        public string Type { get; set; } = "Field";
        
        public Job()
        {
            Entries = new List<Entry>();
            RequestedBy = Notes = Description = "";
            // WellID has no initializer, so this is what makes it empty; ClientID and ClientName
            // stay null.
            LSD = SEC = TWP = RGE = W = PONo = WellID = "";
            // LockedOn starts at the largest DateTime instead of the default minimum.
            LockedOn = DateTime.MaxValue;
        }

        public Job(string JobId, string JobNumber):this()
        {
            Id = JobId;
            Name = JobNumber;
        }
    }
}
