/*
 * A settings record with a timestamp and a server string that starts empty, not null.
 */
using System;

namespace BradaVio.MobileClasses
{
    public class AppSettings
    {
        public DateTime ts { get; set; }
        public string server { get; set; }

        public AppSettings()
        {
            server = "";
        }
    }

}
