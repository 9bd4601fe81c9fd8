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

        // True when the two ranges share any moment, their ends included.
        public bool IntersectsWith(TimeRange other)
        {
            return other.start <= end && other.end >= start;
        }
    }
}
