// Stand-in for Itenso.TimePeriod (TimePeriodLibrary.NET), which NuGet does not serve here:
// only the TimeRange members that the project calls.
using System;

namespace Itenso.TimePeriod
{
    public class TimeRange
    {
        readonly DateTime start, end;

        public TimeRange(DateTime start, DateTime end)
        {
            this.start = start <= end ? start : end;
            this.end = start <= end ? end : start;
        }

        // True when the two ranges share more than an end: touching ranges do not overlap.
        public bool OverlapsWith(TimeRange other)
        {
            return other.start < end && other.end > start;
        }
    }
}
