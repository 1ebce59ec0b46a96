/*
 * Reads user accounts from the SdlUsers table into SdlUser objects, one per row, ordered by
 * UserID.
 */
using System.Collections.Generic;
using DatabaseHandlers;

namespace SdlUtils
{
    public class SdlUser
    {
        public int UserID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string LoginPassword { get; set; }
        public bool IsActive { get; set; }
        public int AuthApps { get; set; }
        public bool IsSuperUser { get; set; }
    }

    public static class SdlUsers
    {
        /// <summary>The users that pWhereClause (a WHERE clause over SdlUsers, or "") selects.</summary>
        public static List<SdlUser> LoadAll(string pWhereClause)
        {
            // pWhereClause is placed as-is between the table name and ORDER BY, so it must be
            // empty or start with WHERE. AuthApps goes through SQLGetDecimal and a cast, so NULL
            // gives 0 and a fractional value is cut toward zero.
            return DatabaseHandler.Read("SELECT UserID, Firstname, Lastname, LoginPassword, IsActive, AuthApps, IsSuperUser FROM SdlUsers " + pWhereClause + " ORDER BY UserID",
                r => new SdlUser
                {
                    UserID = DatabaseHandler.SQLGetId(r.GetValue(0)),
                    Firstname = DatabaseHandler.SQLGetString(r.GetValue(1)),
                    Lastname = DatabaseHandler.SQLGetString(r.GetValue(2)),
                    LoginPassword = DatabaseHandler.SQLGetString(r.GetValue(3)),
                    IsActive = DatabaseHandler.SQLGetBoolean(r.GetValue(4)),
                    AuthApps = (int)DatabaseHandler.SQLGetDecimal(r.GetValue(5)),
                    IsSuperUser = DatabaseHandler.SQLGetBoolean(r.GetValue(6))
                });
        }
    }
}
