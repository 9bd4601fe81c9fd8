/*
 * Keeps timesheet data in a local SQLite database and exchanges it with a remote PHP endpoint over
 * HTTP. The constructor opens the database file and makes sure the tables exist. UpdateEntries
 * checks edits against stored entries through IsOverlapping before writing them, and
 * GetDaysInRange builds per-day totals from GetEntriesForDay. IsDestinationReachable sets strHOST
 * and strURL from the AppSettings held in Application properties, so Login and SynchWithServer
 * call it before posting. Login state is shared between the User table and the Application
 * properties "username", "userid" and "st", which Logout blanks.
 */
using DorsaRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BradaVio.MobileClasses;
using System.Collections.ObjectModel;
using System.IO;
using SQLite;
using Xamarin.Forms;
using System.Net;
using Plugin.Connectivity;
using Itenso.TimePeriod;
using Entry = DorsaRen.Entry;

namespace BradaVio
{
    /// <summary>
    /// Every method of an instance shares one SQLite connection and one HttpClient; the client,
    /// item and invoice overrides near the end touch neither.
    /// </summary>
    public class DataSrcApp : DataSrc
    {
        SQLiteConnection _db;
        HttpClient _client;

        /// <summary>
        /// Both stay null until IsDestinationReachable runs, so any post to strURL must come after
        /// a successful call to it.
        /// </summary>
        string strURL;
        string strHOST;

        /// <summary>
        /// GetDaysInRange matches mainType and subType against these strings exactly, so a value
        /// with other spelling or casing falls into no branch and adds no hours.
        /// </summary>
        private const string UNBILLABLE = "Unbillable";
        private const string BILLABLE = "Billable";
        private const string SICK = "Sick";
        private const string VACATION = "Vacation";
        private const string FIELD = "Field";
        private const string PUMP_JACK = "Pump Jack";
        private const string SHOP = "Shop";
        private const string STAT = "STAT";
        private const string COIL_BUILD = "Coil Build";
        private const string OFFICE = "Office";
        private const string MAINTENANCE = "Maintenance";

        public DataSrcApp()
        {
            var sqliteFilename = "Pegasus.db3";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string path = Path.Combine(documentsPath, sqliteFilename);
            // The true argument makes sqlite-net store DateTime columns as ticks, which is why
            // every date query below passes .Ticks values.
            _db = new SQLiteConnection(path,true);
            _client = new HttpClient();
            // CreateTable runs on every construction; it creates a missing table and keeps the
            // rows of one that already exists.
            _db.CreateTable<Entry>();
            _db.CreateTable<EntryLog>();
            _db.CreateTable<Job>();
            _db.CreateTable<User>();
            _db.CreateTable<AppSettings>();
        }
        /// <summary>
        /// AppSettings is left alone, so the chosen server survives ClearCache and Logout.
        /// </summary>
        public override void ClearCache()
        {
            _db.DeleteAll<EntryLog>();
            _db.DeleteAll<Entry>();
            _db.DeleteAll<Job>();
            _db.DeleteAll<User>();
            return;
        }
        /// <summary>
        /// Tests each non-deleted stored entry against each entry in the batch. Batch entries with
        /// status 3 are skipped, and so are pairs with the same ID, so an edited entry is not
        /// tested against its own stored copy. Example: stored 08:00–10:00 and a new entry
        /// 09:30–11:00 with another ID gives true. An empty batch or an empty table gives false.
        /// </summary>
        public Boolean IsOverlapping(List<Entry> entries) {
            List<Entry> EntriesCache = this._db.Query<Entry>("SELECT * FROM [Entry] where [deleted]=?", false);
            for (int i = 0; i < EntriesCache.Count; i++)
            {
                TimeRange stored, candidate;
                stored = new TimeRange(EntriesCache[i].StartTime, EntriesCache[i].EndTime);
                for (int j = 0; j < entries.Count; j++) {
                    if (entries[j].UpdateStatus == 3)
                        continue;

                    if (entries[j].ID == EntriesCache[i].ID)
                        continue;
                    candidate = new TimeRange(entries[j].StartTime, entries[j].EndTime);
                    // A single overlap anywhere rejects the whole batch; nothing is written. Ranges
                    // that only touch, one ending when the other starts, do not overlap.
                    if (stored.OverlapsWith(candidate))
                        return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Returns false when the batch overlaps stored entries or when any write throws. Writes
        /// are made one at a time, so rows written before an exception stay in the database.
        /// </summary>
        public override bool UpdateEntries(List<Entry> entries)
        {
            try {
                // On an empty list TrueForAll is true, so no overlap check runs and the method
                // returns true without writing anything.
                if (!entries.TrueForAll(e => e.UpdateStatus == 3))
                {
                    if (IsOverlapping(entries))
                        return false;
                }  
                foreach (Entry entry in entries) {
                  
                    // A status other than 1, 2 or 3 matches no case, and that entry is skipped
                    // without error.
                    switch(entry.UpdateStatus) {
                        // Status 1 inserts a new row; status 2 or 3 updates the row in place,
                        // except an EntryLog, which replaces the entry's log row not yet synced.
                        case 1:
                            _db.Insert(entry);
                            break;
                        case 2:
                        case 3: if (entry is EntryLog)
                                _db.InsertOrReplace(entry);
                            else
                                _db.Update(entry);
                            break;
                  
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Also sets strHOST and strURL as a side effect. A missing "AppSettings" property, a
        /// timeout or a failing HEAD request is caught and gives false.
        /// </summary>
        public async Task<bool> IsDestinationReachable()
        {
            try {
                AppSettings appSet = (AppSettings)Xamarin.Forms.Application.Current.Properties["AppSettings"];
                // An empty server setting falls back to the built-in host, and that host is then
                // replaced in the URL template below.
                this.strHOST = String.IsNullOrEmpty(appSet.server) ? "timesheets.example" : appSet.server;
                this.strURL = "https://timesheets.example/Pegasus/pegasus.php".Replace("timesheets.example", strHOST);
                // The TCP check on port 80 gives up after 5000 ms; only after it succeeds is the
                // HEAD request sent to the full URL.
                if (await CrossConnectivity.Current.IsRemoteReachable(strHOST, 80, 5000)) {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                    request.Method = "HEAD";
                    (await request.GetResponseAsync()).Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the sync path, an unreachable host here throws HttpRequestException instead of
        /// returning false.
        /// </summary>
        public override async Task<bool> Login(string Username, string Password, string expectedType)
        {
            User u = new User() { UserName = Username, Password = Password };

            CompositeOut o = new CompositeOut() { f = "login", payload = u };
            var out1 = JsonConvert.SerializeObject(o);

            if (!await IsDestinationReachable())
                throw new HttpRequestException("Please ensure you're connected to the internet");

            HttpResponseMessage response = await _client.PostAsync(this.strURL, new StringContent(out1));
            if (response.Content != null)
            {
                User loggedinUser = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                // The server's reply to a failed login is a User whose Id is "-1".
                if (loggedinUser.Id != "-1")
                {
                    // Deleting first leaves exactly one User row, the user who logged in last.
                    _db.DeleteAll<User>();
                    _db.Insert(new User() { Id = loggedinUser.Id, UserName = Username, st = loggedinUser.st });//use this in case fo future application usage to mark as current successfully logged in user
                    Application.Current.Properties["username"] = Username;
                    Application.Current.Properties["userid"] = loggedinUser.Id;
                    Application.Current.Properties["st"] = loggedinUser.st;
                    // Saving persists the properties, so "userid" and "st" are still there after
                    // the app restarts.
                    await Application.Current.SavePropertiesAsync();
                    return true;
                }
                else return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the first row, or null when the table is empty; SaveAppSettings keeps at most
        /// one row.
        /// </summary>
        public AppSettings LoadAppSettings()
        {
            List<AppSettings> result = _db.Query<AppSettings>("select * from [AppSettings]");
            if (result != null && result.Count > 0)
                return result[0];

            return null;

        }

        public void SaveAppSettings(AppSettings appSet)
        {
            // Deleting before inserting keeps a single AppSettings row even when the primary key
            // changes.
            _db.DeleteAll<AppSettings>();
            _db.InsertOrReplace(appSet);
            // Only ts is copied into Application properties, and SavePropertiesAsync is not called
            // here.
            Application.Current.Properties["ts"] = appSet.ts;
        }

        public List<User> LoadUser()
        {
            return _db.Query<User>("select * from [User]");
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. The three keys stay present with empty
        /// values rather than being removed.
        /// </summary>
        public override async void Logout()
        {
            this.ClearCache();
            Application.Current.Properties["userid"] = "";
            Application.Current.Properties["username"] = "";
            Application.Current.Properties["st"] = "";
            await Application.Current.SavePropertiesAsync();
            return;
            
        }

        /// <summary>
        /// Builds one Day per date from dtStart to dtEnd. The loop compares full DateTime values,
        /// so a dtStart later in the day than dtEnd's time drops the last date. Example: 1st 00:00
        /// to 3rd 00:00 gives three days.
        /// </summary>
        public override List<Day> GetDaysInRange(DateTime dtStart, DateTime dtEnd, string userID)
        {
            List<Day> days = new List<Day>();
              

            //fetch records
            for (DateTime dtCur = dtStart; dtCur.CompareTo(dtEnd) <= 0; dtCur = dtCur.AddDays(1))
            {
                StringBuilder jobs = new StringBuilder();
                StringBuilder daysum= new StringBuilder();
                // All nine hour buckets and three flags start again at zero for each day.
                double bill = 0, unBill = 0, pumpBill = 0, pumpUnbill = 0, coilbill = 0, coilUnbill = 0, shop = 0, other = 0, maint = 0;
                bool bIsField = false, bIsESP = false, bNight = false;

                Day d = new Day(dtCur);

                // Sorting by StartTime keeps DaySummary in chronological order.
                d.Entries = new ObservableCollection<Entry>(GetEntriesForDay(d.Date.ToString("yyyy-MM-dd"), userID).OrderBy(ent => ent.StartTime));
                foreach (Entry e in d.Entries)
                {
                    daysum.Append(e.SummaryDescription + System.Environment.NewLine);
                    if (e.subType != SICK && e.subType != VACATION && e.subType != STAT ) // do not count towards total hours (billable or not)
                    {
                        // AppendLine plus an explicit NewLine leaves a blank line after each job
                        // name.
                        jobs.AppendLine(e.parentjobname + System.Environment.NewLine);

                        switch (e.mainType)
                        {
                            case FIELD:
                                // The flags OR across entries, so one field entry with DaySub set
                                // marks the whole day.
                                bIsField = bIsField || e.DaySub;
                                bNight = bNight || e.NightSub;
                                bIsESP = bIsESP || e.ESPLayoutBonus;
                                if (e.subType != UNBILLABLE)
                                {
                                    // Hours come from the span; 07:30 to 12:15 adds 4.75.
                                    bill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                }
                                else
                                    unBill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                            case PUMP_JACK:
                                bIsField = bIsField || e.DaySub;
                                bNight = bNight || e.NightSub;
                                bIsESP = bIsESP || e.ESPLayoutBonus;
                                if (e.subType != UNBILLABLE)
                                {
                                    pumpBill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                }
                                else
                                    pumpUnbill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                            case COIL_BUILD:
                                if (e.subType != UNBILLABLE)
                                {
                                    coilbill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                }
                                else
                                    coilUnbill += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                            // Shop, maintenance and office have no billable split, and a mainType
                            // outside these cases adds nothing to the total.
                            case SHOP:
                                shop += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                            case MAINTENANCE:
                                maint += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                            case OFFICE:
                                other += e.EndTime.Subtract(e.StartTime).TotalHours;
                                break;
                        }
                        
                    }
                }

                d.DaySub = bIsField;
                d.NightSub = bNight;
                d.ESPLayoutBonus = bIsESP;
                d.Jobs = jobs.ToString();
                // The total counts all nine buckets; sick, vacation and STAT entries were already
                // left out above.
                d.TotalHours += (bill + unBill + pumpBill + pumpUnbill + coilbill + coilUnbill + shop + maint + other);
                d.strTotalHours = GetHourFormatFromDouble(d.TotalHours);
                d.HoursBreakDown = "Bill:" + Environment.NewLine +
                                   "Field:" + GetHourFormatFromDouble(bill) + Environment.NewLine +
                                   "PumpJack:" + GetHourFormatFromDouble(pumpBill) + Environment.NewLine +
                                   "Coil:" + GetHourFormatFromDouble(coilbill) + Environment.NewLine +
                                    "--"  + Environment.NewLine +
                                   "Unbill:" + Environment.NewLine +
                                   "Field:" + GetHourFormatFromDouble(unBill) + Environment.NewLine +
                                   "PumpJack:" + GetHourFormatFromDouble(pumpUnbill) + Environment.NewLine +
                                   "Coil:" + GetHourFormatFromDouble(coilUnbill) + Environment.NewLine +
                                   "Shop:" + GetHourFormatFromDouble(shop) + Environment.NewLine +
                                   "Office:" + GetHourFormatFromDouble(other) + Environment.NewLine +
                                   "Maint:" + GetHourFormatFromDouble(maint);
                d.DaySummary = daysum.ToString();
                days.Add(d);
            }

            days.Reverse();// for reverse chronological order 
            return days;
        }
        /// <summary>
        /// The hours part is the truncated TotalHours and is not capped at 24, so 4.75 gives
        /// "04:45" and 26.5 gives "26:30".
        /// </summary>
        string GetHourFormatFromDouble(double hours) {
            TimeSpan t = TimeSpan.FromHours(hours);
            return string.Format("{0:00}:{1:00}", (int)t.TotalHours, t.Minutes);
        }
        
        /// <summary>
        /// Needs a "userid" property and a reachable host, since that check sets strURL. Any
        /// failure, including a server error code, is logged and returns false.
        /// </summary>
        public override async Task<bool> SynchWithServer()
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey("userid"))
                    return false;

                if (!await IsDestinationReachable())
                    return false;

                // Send entry updates to server and overwrite local records after synch.
                DateTime start = DateTime.MinValue;
                DateTime end = DateTime.Now;
                // With start at DateTime.MinValue, this selects every EntryLog row modified up to
                // now.
                List<EntryLog> entryLogsForServerUpdate = _db.Query<EntryLog>("SELECT * FROM [EntryLog] where [LastModifiedAt] between ? AND  ?", start.Ticks, end.Ticks);

                CompositeOut o = new CompositeOut()
                {
                    f = "syncwithapp",
                    payload = new SyncPayload() { st = (string)Application.Current.Properties["st"], ts = start.ToString("yyyy-MM-dd HH:mm:ss"), entrylogs = entryLogsForServerUpdate }
                };

                var out1 = JsonConvert.SerializeObject(o);
                HttpResponseMessage response = await _client.PostAsync(this.strURL, new StringContent(out1));
                CompositeIn o1;
                if (response.Content != null)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    o1 = JsonConvert.DeserializeObject<CompositeIn>(jsonResponse);
                }
                else
                    return false;

                // A nonzero code stores the server message in the "ErrorMessage" property before
                // the throw, which the catch below turns into false.
                if (o1.ErrorCode != 0)
                {
                    Application.Current.Properties["ErrorMessage"] = o1.ErrorMessage;
                    throw new Exception(o1.ErrorMessage);
                }
                foreach (Job j in o1.jobs)
                {
                    // A job with Id "-1" is skipped; every other job is inserted or replaced by
                    // its key.
                    if (j.Id != "-1")
                        _db.InsertOrReplace(j);
                }
                // Local entries and logs are wiped once the server has accepted the upload, and
                // the server's copy then becomes the local data.
                _db.DeleteAll<EntryLog>();
                _db.DeleteAll<Entry>();

                // When the first returned entry has ID "-1", the server sent no entries and the
                // Entry table stays empty.
                if (o1.Entries[0].ID != "-1")
                {
                    _db.InsertAll(o1.Entries, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex:---------" + ex.Message);
                return false;
            }
        }

        public override List<Job> GetJobs(bool FilterFinalized = false)
        {
           return _db.Query<Job>("select * from [JOB]");
        }

        /// <summary>
        /// The day runs from midnight to 23:59:59 in ticks, so an entry belongs to the day it
        /// starts on even when it ends after midnight. Deleted entries are left out.
        /// </summary>
        public override ObservableCollection<Entry> GetEntriesForDay(string Date , string UserID)
        {
            DateTime day = DateTime.Parse(Date).Date;
            DateTime dayEnd = day.AddDays(1).AddSeconds(-1);
            return new ObservableCollection<Entry>(_db.Query<Entry>("SELECT * FROM [Entry] where [deleted]=? and [StartTime] between ? and ? ", false, day.Ticks, dayEnd.Ticks));
            
        }

        /// <summary>
        /// This update override and the others below it return true without storing anything.
        /// </summary>
        public override bool UpdateClients(List<Client> clients)
        {
            return true;
        }

        public override bool UpdateJobs(List<Job> jobs)
        {
            return true;
        }

        /// <summary>
        /// The three items are built in code and are not read from the database.
        /// </summary>
        public override List<Item> GetItems()
        {
            return new List<Item>() {
                new Item() { ID = "1", ItemID = "1-1",ItemName = "1st item", Description = "1st desc", DefaultPrice = 10 },
                new Item() { ID = "1", ItemID = "2-2",ItemName= "2nd item", Description = "2nd desc", DefaultPrice = 20 },
                new Item() { ID = "1", ItemID = "3-3",ItemName = "3rd item", Description = "3rd desc", DefaultPrice = 30 }
            };
        }

        public override bool UpdateItems(List<Item> items)
        {
            return true;
        }

        public override List<User> GetUsers(bool bInact = false)
        {
            return LoadUser();
        }

        /// <summary>
        /// Delegates to IsDestinationReachable, so it also refreshes strHOST and strURL.
        /// </summary>
        public override Task<bool> IsHostReachable()
        {
            return IsDestinationReachable();
        }

        /// <summary>
        /// Returns a new empty list on each call, as the client item and invoice getters below do.
        /// </summary>
        public override List<Client> GetClients()
        {
            return new List<Client>();
        }

        public override List<ClientItem> GetClientItems()
        {
            return new List<ClientItem>();
        }

        public override List<Invoice> GetInvoices()
        {
            return new List<Invoice>();
        }

        public override bool UpdateUsers(List<User> users)
        {
            return true;
        }

        public override bool UpdateClientItems(List<ClientItem> clientitems)
        {
            return true;
        }

        public override bool UpdateInvoices(List<Invoice> invoices)
        {
            return true;
        }
    }
}
