using System.Linq;
using DatabaseHandlers;
using SdlBase.SemperWCF;

namespace SdlBase
{
    /// <summary>
    /// The session's settings, set by the calling application, and look-ups read from the
    /// database.
    /// </summary>
    public static class SdlCache
    {
        public static int ActiveVenueID { get; set; }
        public static SdlUser ActiveUser { get; set; }
        public static SdlInterfaces Interfaces { get; set; } = new SdlInterfaces();

        /// <summary>The venue's names for its three child age groups.</summary>
        public static string ActiveVenueChild1Text { get; set; }
        public static string ActiveVenueChild2Text { get; set; }
        public static string ActiveVenueChild3Text { get; set; }

        public static string GetMealDescription(int pMealCategoryID)
        {
            return SdlUtils.SdlCache.ReadName("SELECT Description FROM SdlMealCategories WHERE MealCategoryID=@ID", pMealCategoryID);
        }

        public static string GetProductName(int pProductID)
        {
            return SdlUtils.SdhProducts.GetProductName(pProductID);
        }

        public static string GetProductDescription(int pProductID)
        {
            return SdlUtils.SdlCache.ReadName("SELECT Description FROM SdlProducts WHERE ProductID=@ID", pProductID);
        }

        /// <summary>The contact, or one with empty names when there is none with that ID.</summary>
        public static SdlContact GetContact(int pContactID)
        {
            return DatabaseHandler.Read("SELECT Firstname, Lastname FROM SdContacts WHERE ContactID=@ID",
                r => new SdlContact { Firstname = SdlDB.SQLGetString(r.GetValue(0)), Lastname = SdlDB.SQLGetString(r.GetValue(1)) },
                "@ID", pContactID).FirstOrDefault() ?? new SdlContact { Firstname = "", Lastname = "" };
        }
    }
}
