/*
 * UserDays pairs a User with a list of Day records; the constructor leaves both fields null.
 */
using SQLite;
using System.Collections.Generic;
using Itenso.TimePeriod;

namespace DorsaRen
{
    public class UserDays
    {
        public User user;
        public List<Day> days;
        public UserDays()
        {                
        }
    }

}
