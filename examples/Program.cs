/*
 * Runs one library demonstration chosen by the first command-line argument and fed by the rest: a
 * point-of-sale tab listing, a stock movement workbook, a guest key card, or the meal-plan form.
 * Main reads the arguments by position with int.Parse and bool.Parse, so a missing or malformed
 * argument throws instead of printing usage. Only an absent or unknown first argument reaches the
 * usage text. The key-card and meal-plan cases write static SdlBase.SdlCache settings before
 * calling into their library, which reads them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BelsaTro;
using SdlReports.POS_And_Stock;
using StandalonePOS;
using SuReports;

namespace Examples
{
    /// <summary>One short case per part, chosen by the first argument.</summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs a form, as Meals
        /// does through Application.Run.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments the switch gets an empty string and falls to usage; matching is
            // case-sensitive, so "POS" is unknown too.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "pos":
                    return Pos(int.Parse(args[1]), bool.Parse(args[2]));
                case "stock":
                    // The order is close, schedule, product, storage area, path; for example
                    // "stock 0 1 10 2 out.xlsx" uses the IDs of the stock take test.
                    return Stock(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), args[5]);
                case "keycard":
                    return KeyCard(int.Parse(args[1]), args[2], int.Parse(args[3]));
                case "meals":
                    return Meals();
                default:
                    Console.Error.WriteLine("usage: Examples.exe pos <posTabID> <closedTable: true|false>");
                    Console.Error.WriteLine("       Examples.exe meals");
                    Console.Error.WriteLine("       Examples.exe keycard <reservationID> <encoderHost> <encoderPort>");
                    Console.Error.WriteLine("       Examples.exe stock <stockCloseID> <stockScheduleID> <productID> <storageAreaID> <out.xlsx>");
                    return 2;
            }
        }

        // StandalonePOS: the point-of-sale users and the lines of one table tab.
        private static int Pos(int pPosTabID, bool pClosedTable)
        {
            Console.WriteLine("Users:");
            foreach (User user in Users.LoadAll())
                Console.WriteLine("  {0} {1} {2}{3}", user.UserID, user.Firstname, user.Lastname, user.IsSuperUser ? " (super user)" : "");

            Console.WriteLine("Tab {0} ({1}):", pPosTabID, pClosedTable ? "closed" : "open");
            Console.WriteLine("  {0,6} {1,-40} {2,4} {3,10} {4,10}", "ID", "Description", "Qty", "Price", "Total");
            // Besides charges, the list can hold comment lines with ID -2 and negative allocation
            // lines with ID -1, as the StandalonePOS tests show.
            foreach (Transactions.Transaction line in Transactions.GetTransactions(pPosTabID, pClosedTable))
                Console.WriteLine("  {0,6} {1,-40} {2,4} {3,10:0.00} {4,10:0.00}", line.TransactionID, line.Description, line.Quantity, line.UnitPrice, line.Total);
            return 0;
        }

        // BelsaTro: a guest key card for the booking; the calling application names the encoder and
        // the operator. Messages are shown as dialogs.
        private static int KeyCard(int pReservationID, string pHost, int pPort)
        {
            SdlBase.SdlCache.Interfaces.KeyCardHostName = pHost;
            SdlBase.SdlCache.Interfaces.KeyCardPortNumber = pPort;
            // The operator's first and last names go into the encode frame; the key-card test
            // expects "Front Desk" there.
            SdlBase.SdlCache.ActiveUser = new SdlBase.SemperWCF.SdlUser { Firstname = "Front", Lastname = "Desk" };
            SolberexSaltoCardInterface.CheckInGuest(pReservationID, new SdlBase.SemperWCF.SdlVenueInfo());
            // The null-conditional keeps an unknown reservation from throwing, and the line then
            // ends at the colon.
            Console.WriteLine("Key card created: " + SdlBase.SdlDB.DBServer.LoadReservation1(pReservationID)?.KeyCardCreated);
            return 0;
        }

        // SuReports: the meal-plan report form; the calling application names the venue's age groups.
        private static int Meals()
        {
            SdlBase.SdlCache.ActiveVenueChild1Text = "Children 6-12";
            SdlBase.SdlCache.ActiveVenueChild2Text = "Children 3-5";
            SdlBase.SdlCache.ActiveVenueChild3Text = "Infants";
            Application.Run(new SolberexReservations());
            return 0;
        }

        // SdlReports: the product movement workbook, saved to a file and printed as a report.
        private static int Stock(int pStockCloseID, int pStockScheduleID, int pProductID, int pStorageAreaID, string pPath)
        {
            ProductMovementAnalysis analysis = new ProductMovementAnalysis();
            // GenerateExcel runs before GetBytes and ToReport, the order the tests use as well.
            analysis.GenerateExcel(pStockCloseID, pStockScheduleID, pProductID, pStorageAreaID);
            File.WriteAllBytes(pPath, analysis.GetBytes());

            Report report = analysis.ToReport();
            Console.WriteLine(report.Title);
            foreach (string line in report.Description)
                Console.WriteLine(line);
            foreach (var row in report.Rows)
                Console.WriteLine(string.Join(" | ", row).TrimEnd(' ', '|'));
            Console.WriteLine("Saved to " + pPath);
            return 0;
        }
    }
}
