/*
 * Loads active users who are allowed into this application from the shared user store and maps
 * them to lightweight User objects; Sync does nothing and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;

namespace StandalonePOS
{
    public class Users : ISync
    {

        public static List<User> LoadAll()
        {
            List<User> users = new List<User>();

            try
            {
                List<SdlUser> _sdlUsers = SdlUsers.LoadAll("WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true));

                if (_sdlUsers == null || _sdlUsers.Count <= 0)
                    return users;

                // Keeps users still marked active whose password isn't exactly "CRS" (a
                // case-sensitive compare) and who have bit 2048 set in AuthApps.
                _sdlUsers = _sdlUsers
                            .Where(U => (U.IsActive == true) && (string.Compare(U.LoginPassword, "CRS", false) != 0) && ((U.AuthApps & 2048) != 0))
                            .ToList();

                users = _sdlUsers.Select(U => mapToClass(U)).ToList();
            }
            catch (Exception exc)
            {
                // Any failure, including a filter or mapping error, is rethrown in a new exception
                // that keeps the original as its inner exception.
                throw new Exception("Could not Load User Info", exc);
            }
            return users;
        }

        public bool Sync()
        {
            return false;
        }

        private static User mapToClass(SdlUser pUser)
        {
            return new User()
            {
                UserID = pUser.UserID,
                Firstname = pUser.Firstname,
                Lastname = pUser.Lastname,
                Password = pUser.LoginPassword,
                IsSuperUser = pUser.IsSuperUser
            };
        }
    }
}
