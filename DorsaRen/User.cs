/*
 * User holds a user's account and contact data. FirstName and LastName are read-only values worked
 * out from the single Name string. The int constructor stores the id as text.
 */
using System;

namespace DorsaRen
{
    /// <summary>
    /// This class saves user related data
    /// </summary>
    public class User
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; } = "";
        public string FirstName {
            get {
                if (!string.IsNullOrEmpty(Name))
                {
                    // Empty parts are kept, so a leading space gives an empty first name: " Ann
                    // Lee" splits to "", "Ann", "Lee" and returns "".
                    return Name.Split(' ')[0];
                }
                else
                {
                    return "";
                }
            }
        }
        public string LastName
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    var s = Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // The last word; "Ann Marie Lee" gives "Lee".
                    if (s.Length >= 2)
                    {
                        return s[s.Length - 1];
                    }
                    else if (s.Length == 1)
                    {
                        // A one-word name serves as both first and last name: "Ann" gives "Ann"
                        // for each.
                        return s[0];
                    }
                }
                return "";
            }
        }
        public string Department { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public bool InActive { get; set; }
        public string MobileNo { get; set; }
        public string UserType { get; set; }
        public int UpdateStatus { get; set; }
        public string st { get; set; }
        public int tktcounter { get; set; }
        public DateTime HireDate { get; set; }

        public User()
        {
            // The default UserType "User" is the first entry of Settings.UserTypes.
            UserType = "User";
        }

        public User(int userid):this()
        {
            // The numeric id is kept as its decimal text; 42 becomes "42".
            Id = (userid).ToString();
            UpdateStatus = 0;
        }
    }
}
