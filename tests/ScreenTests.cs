/*
 * Tests drive a simulated phone through PhoneSession and check the text it renders or the entries
 * it stored. Each test starts a session, with the saved user ann unless savedUser is false and
 * with any seeded entries, then feeds it scripted steps such as tap, type, pick, time, select,
 * refresh and show. Entry takes an ID, kind, type, job, days before today, and start and end
 * hours. The same days-before-today number indexes both the day list and Stored, so listView 1 and
 * Stored(1) both mean yesterday.
 */
using System.Diagnostics;
using System.Linq;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void StartShowsTheSplashThenTheLoginOrTheDayList()
    {
        // Start returns only after the splash has run, so at least 1900 ms must pass before the
        // login screen can be read.
        var clock = Stopwatch.StartNew();
        var phone = PhoneSession.Start(savedUser: false);
        Assert.True(clock.ElapsedMilliseconds >= 1900);
        Assert.Contains("Button: Login", phone.Screen());
        // With the default saved user, Start skips the login and opens ann's day list.
        Assert.Contains("== Logged in as ann [LogOut]", PhoneSession.Start().Screen());
    }

    [Fact]
    public void ServerSettingsAreSavedAndABlankAddressKeepsThem()
    {
        var phone = PhoneSession.Start(savedUser: false);
        phone.Do("tap Server Settings", "type txtServer timesheets.local", "tap Save Settings");
        // Restart reopens the app from what was saved, so the address typed before must survive
        // it.
        phone = PhoneSession.Restart();
        // Typing txtServer with no text saves a blank address, and the reopened settings must
        // still hold the earlier one.
        phone.Do("tap Server Settings", "type txtServer", "tap Save Settings", "tap Server Settings");
        Assert.Contains("Entry txtServer: \"timesheets.local\"", phone.Screen());
    }

    [Fact]
    public void TheDayListShowsEachDayWithItsHoursMarksAndSummaries()
    {
        var field = PhoneSession.Entry("a", "Field", "Billable", "J-100", 1, 8, 12);
        // Only this entry sets DaySub, so Day shows ✓ and Night and ESP stay ✗.
        field.DaySub = true;
        var screen = PhoneSession.Start(true, field, PhoneSession.Entry("b", "Shop", "Normal Work", null, 1, 13, 14)).Screen();
        // Day rows are the lines indented as "  [n]"; row 0 is today and row 1 is yesterday, where
        // both seeded entries sit.
        var rows = screen.Split('\n').Where(l => l.StartsWith("  [")).ToList();
        Assert.StartsWith("  [0] " + PhoneSession.Today.ToString("MMM dd"), rows[0]);
        // The hours 8–12 and 13–14 add up to the day's 05:00, of which Field holds 04:00.
        Assert.Contains("| 05:00 | Bill: / Field:04:00", rows[1]);
        Assert.Contains("Shop:01:00 / Office:00:00 / Maint:00:00 | Day: | ✓ | Night: | ✗ | ESP: | ✗ | 08:00-12:00 Billable J-100: work a / 13:00-14:00 Normal Work: work b", rows[1]);
    }

    [Fact]
    public void PullingTheDayListDownShowsWhatWasStoredSince()
    {
        var phone = PhoneSession.Start();
        // A separate DataSrcApp writes to the store behind the open session, so the shown list
        // stays stale until it is refreshed.
        new BradaVio.DataSrcApp().UpdateEntries(new() { PhoneSession.Entry("a", "Field", "Billable", "J-100", 0, 8, 9) });
        Assert.DoesNotContain("work a", phone.Screen());
        phone.Do("refresh listView");
        Assert.Contains("08:00-09:00 Billable J-100: work a", phone.Screen());
    }

    [Fact]
    public void SearchKeepsTheDaysWithAMatchingJob()
    {
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", "Field", "Billable", "J-100", 1, 8, 9), PhoneSession.Entry("b", "Field", "Billable", "J-200", 2, 8, 9));
        // The lower-case "j-2" still matches J-200, so the search ignores case and leaves one day.
        var screen = phone.Do("type SearchBar j-2", "show");
        Assert.Contains("ListView listView: 1 rows", screen);
        Assert.Contains("J-200: work b", screen);
    }

    [Fact]
    public void LogoutClearsTheUserAndShowsTheLogin()
    {
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", "Field", "Billable", "J-100", 1, 8, 9));
        phone.Do("tap LogOut");
        Assert.Contains("Button: Login", phone.Screen());
        // Logout also empties the stored entries, and a restart must not bring ann back.
        Assert.Empty(PhoneSession.Stored(1));
        Assert.Contains("Button: Login", PhoneSession.Restart().Screen());
    }

    [Fact]
    public void ADayListsItsEntriesAndOpensOneInItsEditor()
    {
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", "Pump Jack", "Billable", "J-100", 1, 8, 9));
        // Selecting row 1 opens yesterday's day, and selecting row 0 there opens its only entry.
        var day = phone.Do("select listView 1", "show");
        Assert.Contains("== " + PhoneSession.Today.AddDays(-1).ToString("yyyy-MM-dd"), day);
        Assert.Contains("[0] Pump Jack | 08:00-09:00 Billable J-100: work a", day);
        var editor = phone.Do("select listView 0", "show");
        Assert.Contains("== Editing Existing Activity", editor);
        // The job picker is disabled for an existing entry, so its job can't be changed.
        Assert.Contains("Picker pJobNumber: Job Number [J-100, J-200, J-300] = J-100 (disabled)", editor);
        Assert.Contains("Editor editorDescription: \"work a\"", editor);
    }

    [Fact]
    public void AddingAnActivityOpensTheEditorOfTheKindPicked()
    {
        var phone = PhoneSession.Start();
        var screen = phone.Do("select listView 0", "tap Add New Activity", "pick entrytype Coil Build", "show");
        Assert.Contains("== New Coil Activity", screen);
    }

    [Theory]
    [InlineData("Field", "FieldType", "Billable")]
    [InlineData("Pump Jack", "FieldType", "Billable")]
    [InlineData("Coil Build", "CoilType", "Coil Build")]
    [InlineData("Shop", "ShopType", "Normal Work")]
    [InlineData("Office", "OfficeType", "Normal Work")]
    [InlineData("Maintenance", "MaintenanceType", "Normal Work")]
    public void AnEditorCreatesEditsAndDeletesItsActivity(string kind, string typePicker, string type)
    {
        // The seeded entry x covers 06:00–07:00 today, which gives the overlap check below
        // something to catch.
        var phone = PhoneSession.Start(true, PhoneSession.Entry("x", "Shop", "Normal Work", null, 0, 6, 7));
        phone.Do("select listView 0", "tap Add New Activity", "pick entrytype " + kind, "pick " + typePicker + " " + type, "pick pJobNumber J-200");
        // Office is left out of the blank-description assertion; every other kind must refuse the
        // save.
        if (kind != "Office")
            Assert.Contains("alert: Error: Please enter valid description", phone.Do("tap Save"));
        // A 06:30 start falls inside x's 06:00–07:00, so the save is refused.
        Assert.Contains("alert: Error: Possible overlapping", phone.Do("type editorDescription new work", "time tpStartTime 06:30", "tap Save"));
        Assert.Contains("alert: Confirmation: Saved", phone.Do("time tpStartTime 09:00", "tap Save"));
        var created = Assert.Single(PhoneSession.Stored(0), e => e.ID != "x");
        // The script never sets an end time, so the expected end hour of 16 comes from the editor
        // itself.
        Assert.Equal((kind, type, "new work", 9, 16), (created.mainType, created.subType, created.Description, created.StartTime.Hour, created.EndTime.Hour));

        // Today's row 1 is the new entry and row 0 is x, so this reopens the created entry for an
        // edit and then a delete.
        phone.Do("select listView 1", "type editorDescription changed", "tap Save");
        Assert.Equal("changed", PhoneSession.Stored(0).Single(e => e.ID == created.ID).Description);
        Assert.Contains("alert: Confirmation: Entry Deleted", phone.Do("select listView 1", "tap Delete"));
        Assert.Equal(new[] { "x" }, PhoneSession.Stored(0).Select(e => e.ID));
    }

    [Fact]
    public void TwoNewEntriesWhoseTimesShareTheirDigitsAreBothSaved()
    {
        var phone = PhoneSession.Start();
        phone.Do("select listView 0");
        // 01:11–02:22 and 11:01–22:02 use the same digits but don't overlap in time, so each save
        // must succeed.
        foreach (var (from, to) in new[] { ("01:11", "02:22"), ("11:01", "22:02") })
            Assert.Contains("alert: Confirmation: Saved", phone.Do("tap Add New Activity", "pick entrytype Maintenance", "pick MaintenanceType Normal Work",
                "type editorDescription work", "time tpStartTime " + from, "time tpEndTime " + to, "tap Save"));
    }

    [Fact]
    public void ARefusedEditLeavesTheEntryAsItWas()
    {
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", "Field", "Billable", "J-100", 1, 8, 9), PhoneSession.Entry("b", "Shop", "Normal Work", null, 1, 10, 11));
        // Changing the stop time to 10:30 runs into b's 10:00–11:00, so the changed type and time
        // are refused together.
        Assert.Contains("alert: Error: Possible overlapping", phone.Do("select listView 1", "select listView 0", "pick FieldType Unbillable", "time tpStopTime 10:30", "tap Save"));
        phone.Do("pick FieldType Billable", "time tpStopTime 09:30", "tap Save");
        // After reverting to Billable with a valid 09:30 stop, the job must still be J-100,
        // showing the refused Unbillable edit left nothing behind.
        Assert.Equal("J-100", PhoneSession.Stored(1).Single(e => e.ID == "a").parentjobname);
    }

    [Fact]
    public void AFieldActivityKeepsItsSubsistenceWhenALeaveTypeTurnsUnbillable()
    {
        // Going through Sick before Unbillable must not switch SubDay on.
        var screen = PhoneSession.Start().Do("select listView 0", "tap Add New Activity", "pick entrytype Field", "pick FieldType Sick", "pick FieldType Unbillable", "show");
        Assert.Contains("Switch SubDay: off", screen.Split('\n'));
    }

    [Theory]
    [InlineData("Field", "Billable")]
    [InlineData("Pump Jack", "Billable")]
    [InlineData("Shop", "Normal Work")]
    [InlineData("Office", "Normal Work")]
    [InlineData("Maintenance", "Normal Work")]
    public void DeletingASyncedEntryMarksItForTheSync(string kind, string type)
    {
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", kind, type, "J-100", 1, 8, 9));
        phone.Do("select listView 1", "select listView 0", "tap Delete");
        // Deleting an entry seeded as synced writes exactly one log record, with SyncStatus 2.
        Assert.Equal(2, PhoneSession.Logs().Single().SyncStatus);
    }

    [Fact]
    public void AnEntryOfALockedJobOpensReadOnly()
    {
        // J-300 is the locked job here, so its entry opens with saving disabled and a tap only
        // reports it.
        var phone = PhoneSession.Start(true, PhoneSession.Entry("a", "Field", "Billable", "J-300", 1, 8, 9));
        var screen = phone.Do("select listView 1", "select listView 0", "show");
        Assert.Contains("Button btnFieldSave: Save (disabled)", screen);
        Assert.Contains("is disabled", phone.Do("tap Save"));
    }
}
