/*
 * Abstract data-access contract that concrete sources implement: login and logout, server sync and
 * reachability checks, cache clearing, and matching get and update calls for users, days, clients,
 * jobs, entries, items, client items and invoices. It also holds shared date bounds, the server
 * address and a MySQL connection string whose credentials come from environment variables.
 */
using DorsaRen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DorsaRen
{
    public abstract  class DataSrc
    {
        /// <summary>
        /// These bounds match the range of a signed 32-bit Unix timestamp, from the epoch to the
        /// last second before that counter overflows.
        /// </summary>
        public const string max_date = "2038-01-19 03:14:07";
        public const string min_date = "1970-01-01 00:00:00";
        public const string serverhost = "pegasus-server.example";
        public const string Url = "https://pegasus-server.example/Pegasus/pegasus.php";

        /// <summary>
        /// Zero MySQL dates are converted to DateTime.MinValue instead of throwing during reads.
        /// The account and its password come from PEGASUS_DB_USER and PEGASUS_DB_PASSWORD.
        /// </summary>
        public static readonly string strConnection =
            "Server=localhost;Database=pegasus;Uid=" + Environment.GetEnvironmentVariable("PEGASUS_DB_USER") + ";Pwd=" + Environment.GetEnvironmentVariable("PEGASUS_DB_PASSWORD") + ";Convert Zero Datetime=True";

        /// <summary>
        /// Parses userType as an index into Settings.UserTypes, e.g. "2" returns the third entry;
        /// non-numeric text makes int.Parse throw FormatException.
        /// </summary>
        public string GetUserType(string userType)
        {
            return Settings.UserTypes[int.Parse(userType)];
        }
        public abstract Task<bool> SynchWithServer();
        public abstract Task<bool> Login(string Username, string Password, string expectedType);
        public abstract void Logout();
        public abstract List<User> GetUsers(bool bInact = false);
        public abstract List<Day> GetDaysInRange(DateTime dtStart, DateTime dtEnd, string userID);
        public abstract List<Client> GetClients();
        public abstract List<Job> GetJobs(bool FilterFinalized = false);
        public abstract ObservableCollection<Entry> GetEntriesForDay(string Date, string UserID);
        public abstract List<Item> GetItems();
        public abstract List<ClientItem> GetClientItems();
        public abstract List<Invoice> GetInvoices();
        public abstract Task<bool> IsHostReachable();
        public abstract void ClearCache();
        /// <summary>
        /// Each update call takes a whole list and reports the outcome as a bool.
        /// </summary>
        public abstract bool UpdateUsers(List<User> users);
        public abstract bool UpdateClients(List<Client> clients);
        public abstract bool UpdateJobs(List<Job> jobs);
        public abstract bool UpdateItems(List<Item> items);
        public abstract bool UpdateClientItems(List<ClientItem> clientitems);
        public abstract bool UpdateInvoices(List<Invoice> invoices);
        public abstract bool UpdateEntries(List<Entry> entries);
    }
}
