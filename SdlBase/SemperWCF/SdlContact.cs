/*
 * Holds a contact's first and last name as read from the database.
 */
namespace SdlBase.SemperWCF
{
    public class SdlContact
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }
}
