/*
 * Day pairs a date with a list of Entry objects that starts empty, plus totals and texts set from
 * outside. It derives read-only display text from these: the date as abbreviated month and day,
 * the weekday name, and a tick or cross for each of its three bool flags.
 */
using System;
using System.Collections.ObjectModel;

namespace DorsaRen
{
    /// <summary>
    /// One calendar day of the day list, with its entries and the totals worked out for them.
    /// </summary>
    public class Day
    {
        public DateTime Date { get; set; }
        public ObservableCollection<Entry> Entries { get; set; }
        public bool DaySub { get; set; }
        public bool NightSub { get; set; }
        public bool ESPLayoutBonus { get; set; }
        public string Jobs { get; set; }
        public string strTotalHours { get; set; }
        public string HoursBreakDown { get; set; }
        public string DaySummary { get; set; }
        public double TotalHours { get; set; }

        /// <summary>
        /// This depends on the culture; in English, 10 December 2026 gives "Dec 10" here and "Thu"
        /// from DateDOW.
        /// </summary>
        public string DateDay { get { return Date.ToString("MMM dd"); } }
        public string DateDOW { get { return Date.ToString("ddd"); } }
        public string DaySubSym { get { return Sym(DaySub); } }
        public string NightSubSym { get { return Sym(NightSub); } }
        public string ESPLayoutBonusSym { get { return Sym(ESPLayoutBonus); } }

        public Day(DateTime date)
        {
            Date = date;
            Entries = new ObservableCollection<Entry>();
        }

        static string Sym(bool flag)
        {
            return flag ? "✓" : "✗";
        }
    }
}
