/*
 * Notification holds one user-facing message with creation and dismissal times and a status code.
 */
using System;
using SQLite;

namespace DorsaRen
{
    public class Notification
    {
        /// <summary>
        /// ID has no setter, so only a constructor can set it; the parameterless constructor leaves
        /// it 0.
        /// </summary>
        public int ID { get; }
        public int UserID { get; set; }
        public string Text { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime DismissedOn { get; set; }
        public int Status { get; set; }
        public Notification()
        {
        }

        public Notification(int NotificationID):this()
        {
            ID = NotificationID;
        }


    }
}
