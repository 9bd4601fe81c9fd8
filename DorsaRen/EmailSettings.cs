/*
 * Two plain holders of public string fields: a serializable one for database connection and email
 * account values, and one for sending email, with receivers kept as a single string and reminder
 * days as text.
 */
using System;

namespace DorsaRen
{
    [Serializable]
    public class ApplictionSettings
    {
        public string server;
        public string port;
        public string database;
        public string uid;
        public string pwd;
        public string emailserver;
        public string emailuid;
        public string emailpwd;
        public string emailport;
        public string emailaddress;
        public string reminderdays;

        public ApplictionSettings()  {}
    }
    public class EmailSettings
    {
        public string server;
        public string port;
        public string sender;
        public string pwd;
        public string receivers;
        public string reminderdays;

        public EmailSettings() { }
    }
}
