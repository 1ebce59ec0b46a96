using System.Linq;
using DatabaseHandlers;

namespace SdlUtils
{
    /// <summary>
    /// Look-ups of shared names and products, read from the application's database.
    /// </summary>
    public static class SdlCache
    {
        /// <summary>
        /// The name under which a shared table is reached; all tables lie in the application's
        /// database, so it is the table's own name.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            return pTableName;
        }

        /// <summary>The product, or null when there is none with that ID.</summary>
        public static SdlProduct GetProduct(int pProductID)
        {
            return DatabaseHandler.Read("SELECT ProductID FROM SdlProducts WHERE ProductID=@ProductID",
                r => new SdlProduct { ProductID = DatabaseHandler.SQLGetId(r.GetValue(0)) },
                "@ProductID", pProductID).FirstOrDefault();
        }

        public static string GetStorageAreaName(int pStorageAreaID)
        {
            return ReadName("SELECT Name FROM SdlStorageAreas WHERE StorageAreaID=@ID", pStorageAreaID);
        }

        public static string GetAccountName(int pAccountID)
        {
            return ReadName("SELECT Name FROM " + GetSharedTableName("SdAccounts") + " WHERE AccountID=@ID", pAccountID);
        }

        /// <summary>The text of the first column of the first row, or "" when there is none.</summary>
        public static string ReadName(string pSql, int pID)
        {
            return DatabaseHandler.Read(pSql, r => DatabaseHandler.SQLGetString(r.GetValue(0)), "@ID", pID).FirstOrDefault() ?? "";
        }
    }

    public class SdlProduct
    {
        public int ProductID { get; set; }
    }

    public static class SdhProducts
    {
        public static string GetProductName(int pProductID)
        {
            return SdlCache.ReadName("SELECT Name FROM SdlProducts WHERE ProductID=@ID", pProductID);
        }
    }

    public static class SdhReservation
    {
        /// <summary>The first and last name of the reservation's contact, or "" when there is none.</summary>
        public static string GetGuestName(int pReservationID)
        {
            return DatabaseHandler.Read("SELECT C.Firstname, C.Lastname FROM SdReservations R INNER JOIN SdContacts C ON C.ContactID=R.ContactID WHERE R.ReservationID=@ID",
                r => (DatabaseHandler.SQLGetString(r.GetValue(0)) + " " + DatabaseHandler.SQLGetString(r.GetValue(1))).Trim(),
                "@ID", pReservationID).FirstOrDefault() ?? "";
        }
    }
}
