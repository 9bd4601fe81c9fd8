using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradaVio;
using BradaVio.MobileClasses;
using DorsaRen;
using PhoneHost;
using SQLite;

/// <summary>Seeds the app's SQLite file, then drives the app through the phone stand-in.</summary>
class PhoneSession
{
    public static readonly DateTime Today = DateTime.Now.Date;
    static string Db => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Pegasus.db3");

    readonly StringWriter output = new StringWriter();
    readonly Phone Phone;

    PhoneSession()
    {
        Phone = new Phone(output);
        Phone.Start();
    }

    /// <summary>A new app file: with a saved user ann, the jobs J-100, J-200 and a locked J-300,
    /// and the given entries; then the app starts.</summary>
    public static PhoneSession Start(bool savedUser = true, params Entry[] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Db));
        // Each Start begins from an empty file; Restart skips this step, so whatever the app saved
        // stays.
        File.Delete(Db);
        var data = new DataSrcApp();
        if (savedUser)
            using (var db = new SQLiteConnection(Db, true))
            {
                db.Insert(new User { Id = "1", UserName = "ann", st = "none" });
                db.InsertAll(new[] { Job("1", "J-100", false), Job("2", "J-200", false), Job("3", "J-300", true) });
            }
        data.UpdateEntries(new List<Entry>(entries));
        return new PhoneSession();
    }

    public static PhoneSession Restart() => new PhoneSession();

    static Job Job(string id, string name, bool locked) => new Job(id, name) { ClientName = "Acme", WellID = "W" + id, Locked = locked };

    /// <summary>
    /// Hours are whole offsets from midnight: daysAgo 1, from 8, to 16 gives yesterday 08:00 to
    /// 16:00. Any job but J-300 gets parentjobid 1.
    /// </summary>
    public static Entry Entry(string id, string main, string sub, string job, int daysAgo, int from, int to) => new Entry
    {
        ID = id, mainType = main, subType = sub, parentjobname = job, parentjobid = job == "J-300" ? "3" : "1",
        Description = "work " + id, userid = "1", Date = Today.AddDays(-daysAgo),
        StartTime = Today.AddDays(-daysAgo).AddHours(from), EndTime = Today.AddDays(-daysAgo).AddHours(to), UpdateStatus = 1
    };

    /// <summary>
    /// Reads the day by its yyyy-MM-dd date string, for user 1.
    /// </summary>
    public static List<Entry> Stored(int daysAgo) =>
        new List<Entry>(new DataSrcApp().GetEntriesForDay(Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"), "1"));

    public static List<EntryLog> Logs()
    {
        using (var db = new SQLiteConnection(Db, true))
            return db.Table<EntryLog>().ToList();
    }

    /// <summary>Runs the commands and gives what the phone printed for them.</summary>
    public string Do(params string[] commands)
    {
        // Clearing first makes each Do return only what its own commands printed.
        output.GetStringBuilder().Clear();
        foreach (var command in commands)
            Phone.Run(command);
        return output.ToString();
    }

    public string Screen() => Do("show");
}
