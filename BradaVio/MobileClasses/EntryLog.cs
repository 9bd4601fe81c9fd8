/*
 * An Entry that also records a parent entry id, which is empty by default.
 */
using System;

namespace BradaVio.MobileClasses
{
    public class EntryLog : DorsaRen.Entry
    {
        public String ParentEntryId { get; set; }
        public EntryLog()
        {
            ParentEntryId = String.Empty;
        }
    }

}
