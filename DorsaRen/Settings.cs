/*
 * Settings is a static store shared across the whole process. It holds pay rates, hour limits, the
 * fixed entry-type names and string arrays of choices for lists. ComboboxItem pairs display text
 * with a value. Its equality methods and hash code all compare the Value's text and the Text, so
 * different objects with the same content count as equal.
 */
using Itenso.TimePeriod;
using SQLite;
using System.Net.Mail;
using System.Security.Cryptography;

namespace DorsaRen
{
    public static class Settings 
    {
        /// <summary>
        /// ComboboxItem is an item for a selection list that shows Text and carries any object as
        /// Value.
        /// </summary>
        public class ComboboxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// List controls that display items through ToString show Text here, not Value.
            /// </summary>
            public override string ToString()
            {
                return Text;
            }

            /// <summary>
            /// Hashes the Value text and Text that Equals compares, so equal items hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return (Value?.ToString(), Text).GetHashCode();
            }

            public static bool operator==(ComboboxItem cbi1, ComboboxItem cbi2)
            {
              // A null item equals only null; a null Value compares as no text.
              if (ReferenceEquals(cbi1, cbi2)) { return true; }
              if (cbi1 is null || cbi2 is null) { return false; }
              return ((cbi1.Value?.ToString() == cbi2.Value?.ToString()) && (cbi1.Text == cbi2.Text));
            }

            public static bool operator !=(ComboboxItem cbi1, ComboboxItem cbi2)
            {
                return !(cbi1 == cbi2);
            }

            /// <summary>
            /// Value is compared by its ToString text, so an item with Value 5 (an int) equals one
            /// with Value "5" (a string), as long as Text also matches.
            /// </summary>
            public bool Equals(ComboboxItem cbi2)
            {
                if(ReferenceEquals(this, cbi2)) { return true; }
                if (cbi2 is null) { return false; }
                return ((this.Value?.ToString() == cbi2.Value?.ToString()) && (this.Text == cbi2.Text));
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj)) { return true; }
                // The is test fails on null, so Equals(null) returns false.
                if (!(obj is ComboboxItem)) { return false; }
                return ((this.Value?.ToString() == ((ComboboxItem)obj).Value?.ToString()) && (this.Text == ((ComboboxItem)obj).Text));
            }
        }

        #region Entry types, Department, Usertype, Expiry types

        /// <summary>
        /// Rates and hour limits are settable static properties, so a change made anywhere is seen
        /// by all code in the process.
        /// </summary>
        public static double DaySubRate { get; set; } = 52;

        public static double NightSubRate { get; set; } = 138;

        public static double ESPLayoutBonusRate { get; set; } = 150;

        /// <summary>
        /// The daily cap is 12 for field coil work and 8 otherwise; the weekly cap is 44.
        /// </summary>
        public static double FieldCoilDailyMaxHours { get; set; } = 12;

        public static double NonFieldCoilDailyMaxHours { get; set; } = 8;

        public static double WeeklyMaxHours { get; set; } = 44;

        public const string SICK = "Sick";
        public const string VACATION = "Vacation";
        public const string STAT = "STAT";
        public const string FIELD = "Field";
        public const string PUMP_JACK = "Pump Jack";
        public const string COIL_BUILD = "Coil Build";
        public const string COIL = "Coil";
        public const string SHOP = "Shop";
        public const string OFFICE = "Office";
        public const string MAINTENANCE = "Maintenance";
        public const string UNBILLABLE = "Unbillable";
        public const string BILLABLE = "BILLABLE";
        public const string NORMAL_WORK = "Normal Work";

        /// <summary>
        /// Each entry here matches a constant above (FIELD, PUMP_JACK, SHOP, COIL_BUILD, OFFICE,
        /// MAINTENANCE). COIL, SICK, VACATION and STAT are not in this list.
        /// </summary>
        public static string[] EntryTypes =
           { "Field", "Pump Jack", "Shop", "Coil Build",  "Office", "Maintenance" };

        public static string[] ExpiryTypes { get; set; } = { "Expires at date", "Expires after number of days", "Never Expires" };

        /// <summary>
        /// These department names differ from the entry types: "Pump" and "Coil" here, against
        /// "Pump Jack" and "Coil Build" there.
        /// </summary>
        public static string[] Departments { get; set; } = { "Field", "Pump", "Coil",  "Shop", "Office", "Maintenance" };

        public static string[] UserTypes { get; set; } = { "User", "Admin", "Operator", "HR" };

        public static string[] Provinces { get; set; } = { "Alberta", "British Columbia"};

        public static string[] InvoiceStatuses { get; set; } = { "Draft" , "Submitted For Review", "Rejected With Comments", "Approved", "Submitted To Client", "Paid", "Cancelled" };

        /// <summary>
        /// EquipmentTypes and EquipmentCertificateTypes have no initializer, so they start as null.
        /// </summary>
        public static string[] EquipmentTypes { get; set; }

        public static string[] EquipmentCertificateTypes { get; set; }

        /// <summary>
        /// Stages are listed in order from Draft to Completed. This is a plain public field, not a
        /// property.
        /// </summary>
        public static string[] HSETicketStages = { "Draft", "Saved, Ready for submittal", "Submitted For Review", "Reviewed by Management", "Reviewed by HSE", "Corrective actions determined", "Completed" };

        #endregion 

    }


    
}
