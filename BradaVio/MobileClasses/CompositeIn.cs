/*
 * Data shapes for syncing: one carries an error code, a message and lists of jobs, notifications
 * and entries, and the other carries st, ts and a list of entry logs.
 */
using System.Collections.Generic;
using DorsaRen;

namespace BradaVio.MobileClasses
{
    public class CompositeIn
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public List<Job> jobs { get; set; }
        public List<Notification> notifications { get; set; }
        public List<Entry> Entries { get; set; }
    }
    public class SyncPayload
    {
        public string st { get; set; }
        public string ts { get; set; }
        public List<EntryLog> entrylogs { get; set; }
    }
}
