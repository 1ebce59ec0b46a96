/*
 * Checks StandalonePOS against a database seeded per test. Users.LoadAll should return only some
 * user rows, with their password and super-user flag. Transactions.GetTransactions should list a
 * tab's lines in time order, each POSComment line after its charge, then negated allocation lines
 * for charges posted to a reservation or account. On closed tabs, the tab's name and
 * ExternalAccountID change which allocations appear and how they are labelled.
 */
using System.Linq;
using StandalonePOS;
using Xunit;

namespace Tests
{
    public class StandalonePOSTests
    {
        [Fact]
        public void LoadAllKeepsActivePointOfSaleUsersOnly()
        {
            // Users 1 and 2 are expected back. User 3 has password 'CRS', user 4 a 0 in the fifth
            // column, and users 5 and 6 have 1024 and NULL in the sixth, where the kept users have
            // 2048 and 3072.
            TestDatabase.Create(
                "INSERT INTO SdlUsers VALUES (1, 'Anna', 'Botha', 'secret', 1, 2048, 1)",
                "INSERT INTO SdlUsers VALUES (2, 'Ben', 'Cele', 'crs', 1, 3072, 0)",
                "INSERT INTO SdlUsers VALUES (3, 'Carl', 'Dube', 'CRS', 1, 2048, 0)",
                "INSERT INTO SdlUsers VALUES (4, 'Dina', 'Els', 'old', 0, 2048, 0)",
                "INSERT INTO SdlUsers VALUES (5, 'Eve', 'Fick', 'desk', 1, 1024, 0)",
                "INSERT INTO SdlUsers VALUES (6, 'Fay', 'Gous', 'desk', 1, NULL, 0)");

            var users = Users.LoadAll();

            // users[0] is user 1, the one whose last column is 1.
            Assert.Equal(new[] { 1, 2 }, users.Select(u => u.UserID));
            Assert.Equal("secret", users[0].Password);
            Assert.True(users[0].IsSuperUser);
            Assert.False(users[1].IsSuperUser);
        }

        [Fact]
        public void LoadAllWithNoUsersIsEmpty()
        {
            TestDatabase.Create();

            Assert.Empty(Users.LoadAll());
        }

        /// <summary>
        /// Charges 9 and 10 are a sale and its reversal, linked both ways by Cancel_TransactionID,
        /// and appear in no expected listing. Charge 13 is marked IsTransferred.
        /// </summary>
        private static readonly string[] Tab =
        {
            "INSERT INTO SdContacts VALUES (1, 'Grace', 'Hope')",
            "INSERT INTO SdAccounts VALUES (1, 'City Tours')",
            "INSERT INTO SdlProducts (ProductID, Name) VALUES (1, 'Room 101')",
            "INSERT INTO SdReservations (ReservationID, ProductID, ContactID) VALUES (1, 1, 1)",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, Comments, POSComment, Quantity, UnitPrice, Amount, DateCreated) VALUES (7, 1, 'Steak', 'rare' || char(10) || char(10) || 'no salt' || char(10), 1, 150, 150, '2024-03-05 12:30:00')",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, Comments, Quantity, UnitPrice, Amount, DateCreated) VALUES (8, 1, 'Burger', 2, 85, 170, '2024-03-05 12:00:00')",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, Comments, Quantity, UnitPrice, Amount, DateCreated, Cancel_TransactionID) VALUES (9, 1, 'Wine', 1, 60, 60, '2024-03-05 12:10:00', 10)",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, Comments, Quantity, UnitPrice, Amount, DateCreated, Cancel_TransactionID) VALUES (10, 1, 'Wine', -1, -60, -60, '2024-03-05 12:11:00', 9)",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, ReservationID, Comments, Quantity, UnitPrice, Amount, DateCreated) VALUES (11, 1, 1, 'To room', 1, 100, 100, '2024-03-05 13:00:00')",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, AccountID, Comments, Quantity, UnitPrice, Amount, DateCreated) VALUES (12, 1, 1, 'To account', 1, 70, 70, '2024-03-05 13:05:00')",
            "INSERT INTO SdTransactions (TransactionID, PosTabID, AccountID, Comments, Quantity, UnitPrice, Amount, DateCreated, IsTransferred) VALUES (13, 1, 1, 'Moved', 1, 40, 40, '2024-03-05 13:06:00', 1)",
        };

        [Fact]
        public void OpenTabListsChargesWithCommentsThenNegatedAllocations()
        {
            TestDatabase.Create(Tab.Concat(new[] { "INSERT INTO SdPosTabs (PosTabID, Name) VALUES (1, 'Table 4')" }).ToArray());

            var lines = Transactions.GetTransactions(1, false);

            // Lines follow DateCreated, so the 12:00 Burger precedes the 12:30 Steak. The Steak's
            // POSComment becomes "rare" and "no salt" with ID -2 and zero amounts, its blank lines
            // dropped. Allocations follow with ID -1: reservation 1's contact for -100 and account
            // 1 for -70, with none for the transferred charge 13.
            Assert.Equal(new[] { "8 Burger 2 85 170", "7 Steak 1 150 150", "-2 rare 0 0 0", "-2 no salt 0 0 0",
                "11 To room 1 100 100", "12 To account 1 70 70", "13 Moved 1 40 40",
                "-1 Allocated To : Grace Hope 1 -100 -100", "-1 Allocated To : City Tours 1 -70 -70" },
                lines.Select(l => l.TransactionID + " " + l.Description + " " + l.Quantity + " " + l.UnitPrice.ToString("0.##") + " " + l.Total.ToString("0.##")));
        }

        [Fact]
        public void ClosedCreditNoteTabSkipsItsReservationAllocation()
        {
            TestDatabase.Create(Tab.Concat(new[] { "INSERT INTO SdPosTabs (PosTabID, Name) VALUES (1, 'Table 4 (CN)')" }).ToArray());

            var allocations = Transactions.GetTransactions(1, true).Where(l => l.TransactionID == -1);

            // With "(CN)" ending the tab's name, charge 11's reservation allocation is left out
            // and only account 1's remains.
            Assert.Equal(new[] { "Allocated To : City Tours -70" }, allocations.Select(l => l.Description + " " + l.Total.ToString("0.##")));
        }

        [Fact]
        public void ClosedTabWithRemoteAccountNamesTheAllocationsOwnAccount()
        {
            TestDatabase.Create(Tab.Concat(new[] {
                "INSERT INTO SdPosTabs (PosTabID, Name, ExternalAccountID) VALUES (1, 'Table 4', 9)",
                "INSERT INTO SdAccounts VALUES (2, 'Sun Travel')",
                "INSERT INTO SdTransactions (TransactionID, PosTabID, ReservationID, AccountID, Comments, Quantity, UnitPrice, Amount, DateCreated) VALUES (14, 1, 1, 2, 'Tour', 1, 55, 55, '2024-03-05 13:10:00')" }).ToArray());

            var allocations = Transactions.GetTransactions(1, true).Where(l => l.TransactionID == -1);

            // Charge 14 has both a reservation and account 2, and its line names the account. -320
            // is 170 + 150, the Burger and Steak, which have neither, and -70 is charge 12.
            Assert.Equal(new[] { "Allocated To : Grace Hope -100", "Allocated To : Sun Travel -55", "Allocated To Remote Account -320", "Allocated To Remote Account -70" },
                allocations.Select(l => l.Description + " " + l.Total.ToString("0.##")));
        }

        [Fact]
        public void UnknownTabIsEmpty()
        {
            TestDatabase.Create(Tab);

            // Tab 2 has no rows in the seeded data.
            Assert.Empty(Transactions.GetTransactions(2, true));
        }
    }
}
