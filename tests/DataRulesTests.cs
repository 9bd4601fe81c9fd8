/*
 * These xUnit checks test DataSrcApp's entry rules on one fixed day. They cover refusing a batch
 * that overlaps stored work, editing and deleting an entry sent together with its EntryLog, and
 * building a Day's total, breakdown, flag symbols and summary. Each test starts from Empty(),
 * which clears the cache, and reads back with user argument "1".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradaVio;
using BradaVio.MobileClasses;
using DorsaRen;
using Xunit;

public class DataRulesTests
{
    static readonly DateTime Day = new DateTime(2026, 12, 10);

    /// <summary>
    /// Builds an Entry or EntryLog on the fixed day, with from and to as whole hours and the job
    /// name "J-" plus the id. Status defaults to 1; the tests pass 2 for edits and 3 for deletions.
    /// </summary>
    static T Make<T>(string id, string main, string sub, int from, int to, int status = 1) where T : Entry, new()
    {
        return new T
        {
            ID = id, mainType = main, subType = sub, parentjobname = "J-" + id, Description = "work " + id,
            Date = Day, StartTime = Day.AddHours(from), EndTime = Day.AddHours(to), UpdateStatus = status
        };
    }

    static DataSrcApp Empty()
    {
        var data = new DataSrcApp();
        data.ClearCache();
        return data;
    }

    static List<Entry> Stored(DataSrcApp data)
    {
        return data.GetEntriesForDay(Day.ToString("yyyy-MM-dd"), "1").ToList();
    }

    [Fact]
    public void ABatchThatOverlapsAStoredEntryIsRefusedWholeAndOneThatTouchesItIsTaken()
    {
        var data = Empty();
        Assert.True(data.UpdateEntries(new List<Entry> { Make<Entry>("a", "Field", "Billable", 8, 12) }));
        // b (14:00-15:00) is clear of a, but c (11:00-13:00) overlaps a's 08:00-12:00, so the
        // whole batch fails and b is not kept either.
        var batch = new List<Entry> { Make<Entry>("b", "Shop", "Normal Work", 14, 15), Make<Entry>("c", "Shop", "Normal Work", 11, 13) };
        Assert.False(data.UpdateEntries(batch));
        Assert.Equal(new[] { "a" }, Stored(data).Select(e => e.ID));
        // 12:00-13:00 only touches a at 12:00, so it is accepted.
        Assert.True(data.UpdateEntries(new List<Entry> { Make<Entry>("d", "Shop", "Normal Work", 12, 13) }));
    }

    [Fact]
    public void AnEntryCanBeEditedAgainAndDeletedBeforeItIsSynced()
    {
        var data = Empty();
        // Each change is passed twice, as an Entry and as an EntryLog with the same ID and status.
        Assert.True(data.UpdateEntries(new List<Entry> { Make<Entry>("a", "Field", "Billable", 8, 12), Make<EntryLog>("a", "Field", "Billable", 8, 12) }));
        Assert.True(data.UpdateEntries(new List<Entry> { Make<Entry>("a", "Field", "Billable", 9, 13, 2), Make<EntryLog>("a", "Field", "Billable", 9, 13, 2) }));
        Assert.Equal(Day.AddHours(13), Stored(data).Single().EndTime);
        var gone = Make<Entry>("a", "Field", "Billable", 9, 13, 3);
        var goneLog = Make<EntryLog>("a", "Field", "Billable", 9, 13, 3);
        gone.deleted = goneLog.deleted = true;
        Assert.True(data.UpdateEntries(new List<Entry> { gone, goneLog }));
        Assert.Empty(Stored(data));
    }

    [Fact]
    public void ADayTotalsItsHoursByKindAndMarksItsSubsistence()
    {
        var data = Empty();
        var field = Make<Entry>("f", "Field", "Billable", 6, 8);
        field.DaySub = true;
        var pump = Make<Entry>("p", "Pump Jack", "Unbillable", 9, 10);
        pump.NightSub = true;
        data.UpdateEntries(new List<Entry> { field, pump, Make<Entry>("s", "Shop", "Normal Work", 11, 12), Make<Entry>("k", "Field", "Sick", 13, 20) });

        var day = data.GetDaysInRange(Day.AddDays(-1), Day, "1").First();
        Assert.Equal(Day, day.Date);
        // f's 2 hours, p's 1 hour and s's 1 hour make 04:00; k's seven Sick hours are left out of
        // the total.
        Assert.Equal("04:00", day.strTotalHours);
        Assert.Contains("Bill:" + Environment.NewLine + "Field:02:00", day.HoursBreakDown);
        // Pump Jack appears without its space, and Field is listed under Unbill at 00:00.
        Assert.Contains("Unbill:" + Environment.NewLine + "Field:00:00" + Environment.NewLine + "PumpJack:01:00", day.HoursBreakDown);
        Assert.Contains("Shop:01:00", day.HoursBreakDown);
        Assert.Equal(("✓", "✓", "✗"), (day.DaySubSym, day.NightSubSym, day.ESPLayoutBonusSym));
        Assert.StartsWith("06:00-08:00 Billable J-f: work f", day.DaySummary);
        Assert.Contains("13:00-20:00 Sick", day.DaySummary);
    }
}
