/*
 * Checks the meal-plan workbook of SolberexReservations. Each test seeds postings, sets the start
 * and end pickers, and reads the first worksheet back through ClosedXML. The expected layout is a
 * heading with the child age-group text, then for each meal category a merged banner row, its
 * posting rows and a Totals row, then one Grand Total row with nothing below. Columns 12 to 18
 * hold description, quantity, amounts by age group, and Per Unit Amount.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using SuReports;
using Xunit;

namespace Tests
{
    public class MealPlanTests
    {
        /// <summary>
        /// For 5 to 6 March the expected rows use only postings 1 to 4 and 9. Posting 5 has a
        /// Cancel_TransactionID, 7 is dated 7 March, and 8 is the Snack with meal category 0.
        /// Posting 4, at 23:00 on 6 March, still counts.
        /// </summary>
        private static readonly string[] Postings =
        {
            "INSERT INTO SdlMealCategories VALUES (1, 'Breakfast'), (2, 'Dinner')",
            "INSERT INTO SdlProducts (ProductID, Name, Description, MealCategoryID) VALUES (1, 'Room 101', 'Double room', 0), (20, 'Breakfast', 'Full breakfast', 1), (21, 'Dinner', 'Set dinner', 2), (22, 'Snack', 'Bar snack', 0)",
            "INSERT INTO SdlRateNames VALUES (1, 'Bed and breakfast')",
            "INSERT INTO SdContacts VALUES (5, 'Grace', 'Hope')",
            "INSERT INTO SdReservations (ReservationID, ProductID, ContactID, RateNameID, DateArrival, DateDepart, Adults, Child1, Child2, Child3) VALUES (1, 1, 5, 1, '2024-03-04 14:00:00', '2024-03-07 10:00:00', 2, 1, 0, 0)",
            "INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Quantity, Amount, DateEffective, Adults, Child1, Child2, Child3, Cancel_TransactionID) VALUES " +
            "(1, 1, 20, 2, 300, '2024-03-05 00:00:00', 2, 0, 0, 0, NULL), " +
            "(2, 1, 20, 1, 80, '2024-03-06 00:00:00', 0, 0, 1, 0, NULL), " +
            "(3, 1, 21, 3, 450, '2024-03-05 00:00:00', 0, 2, 1, 0, NULL), " +
            "(4, 1, 21, 1, 100, '2024-03-06 23:00:00', 0, 0, 0, 0, NULL), " +
            "(5, 1, 21, 1, 999, '2024-03-05 00:00:00', 1, 0, 0, 0, 6), " +
            "(7, 1, 20, 1, 999, '2024-03-07 00:00:00', 1, 0, 0, 0, NULL), " +
            "(8, 1, 22, 1, 999, '2024-03-05 00:00:00', 1, 0, 0, 0, NULL), " +
            "(9, 1, 21, 1, 99, '2024-03-06 00:00:00', NULL, NULL, NULL, NULL, NULL)",
        };

        private static IXLWorksheet MealPlan(DateTime pStart, DateTime pEnd)
        {
            SdlBase.SdlCache.ActiveVenueChild1Text = "Under 12";
            using (SolberexReservations form = new SolberexReservations())
            {
                form.StartDateTimePicker.Value = pStart;
                form.EndDateTimePicker.Value = pEnd;
                // The workbook comes back as bytes and is reopened from memory, so the sheet does
                // not depend on the disposed form.
                return new XLWorkbook(new MemoryStream(form.CreateMealPlanWorkbook())).Worksheet(1);
            }
        }

        private static string Cells(IXLWorksheet pSheet, int pRow, int pFrom, int pTo)
        {
            // Takes columns pFrom to pTo inclusive, so 12 to 18 joins seven cells.
            return string.Join("|", Enumerable.Range(pFrom, pTo - pFrom + 1).Select(c => pSheet.Cell(pRow, c).GetString()));
        }

        [Fact]
        public void EachMealCategoryHasBannerRowsAndTotalsAndTheGrandTotalAddsThem()
        {
            TestDatabase.Create(Postings);

            var sheet = MealPlan(new DateTime(2024, 3, 5), new DateTime(2024, 3, 6));

            Assert.Equal("Under 12", sheet.Cell(4, 8).GetString());
            Assert.Equal("Breakfast", sheet.Cell(5, 1).GetString());
            Assert.True(sheet.Cell(5, 1).IsMerged());
            // The dd/MM/yyyy texts of columns 5, 6 and 19 are read as dates in the current culture.
            Assert.Equal("Room 101|1|Grace|Hope", Cells(sheet, 6, 1, 4));
            Assert.Equal("2|1|0|0|Bed and breakfast|Full breakfast|2|300|0|0|0|0", Cells(sheet, 6, 7, 18));
            Assert.Equal("Full breakfast|1|0|0|80|0|0", Cells(sheet, 7, 12, 18));
            // Breakfast: 2 + 1 = 3 portions, with 300 from posting 1 and 80 from posting 2 each in
            // its own age-group column.
            Assert.Equal("Totals|3|300|0|80|0|0", Cells(sheet, 8, 12, 18));
            Assert.Equal("Dinner", sheet.Cell(9, 1).GetString());
            Assert.Equal("Set dinner|3|0|450|0|0|0", Cells(sheet, 10, 12, 18));
            // A posting with NULL age counts goes under Per Unit Amount.
            Assert.Equal("Set dinner|1|0|0|0|0|99", Cells(sheet, 11, 12, 18));
            Assert.Equal("Set dinner|1|0|0|0|0|100", Cells(sheet, 12, 12, 18));
            // Dinner: 3 + 1 + 1 = 5 portions, and 99 + 100 = 199 under Per Unit Amount.
            Assert.Equal("Totals|5|0|450|0|0|199", Cells(sheet, 13, 12, 18));
            // The Grand Total adds the category totals: 3 + 5 = 8 portions, with 300, 450, 80 and
            // 199.
            Assert.Equal("Grand Total|8|300|450|80|0|199", Cells(sheet, 14, 12, 18));
            Assert.True(sheet.Cell(15, 12).IsEmpty());
        }

        [Fact]
        public void NoPostingsGiveZeroTotals()
        {
            TestDatabase.Create(Postings);

            var sheet = MealPlan(new DateTime(2024, 4, 1), new DateTime(2024, 4, 2));

            // With no postings in range there is no banner row: one Totals row follows the heading
            // at row 5, then the Grand Total.
            Assert.Equal("Totals|0|0|0|0|0|0", Cells(sheet, 5, 12, 18));
            Assert.Equal("Grand Total|0|0|0|0|0|0", Cells(sheet, 6, 12, 18));
            Assert.True(sheet.Cell(7, 12).IsEmpty());
        }
    }
}
