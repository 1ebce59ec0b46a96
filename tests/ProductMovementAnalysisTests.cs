/*
 * Checks the Product Movement Analysis for product 10 in storage area 2, started from stock take
 * schedule 1 or 2 or from stock close 1. The result is read back as a worksheet or as ToReport
 * rows. Each movement section has a total row in the column of its direction, with detail rows
 * below it. A Movement Total and the closing positions follow. Product 11, area 1 and receipts
 * before the start date are in the data but absent from the expected figures.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using SdlReports.POS_And_Stock;
using Xunit;

namespace Tests
{
    public class ProductMovementAnalysisTests
    {
        // Product 10 in the Bar (2): 40 on hand now; since 1 March 30 received and 10 in from the
        // Main Store, 12 sold, 3 out to the Kitchen, a variance of -5, 1 issued and 2 lost.
        private static readonly string[] Stock =
        {
            "INSERT INTO SdlProducts (ProductID, Name) VALUES (10, 'Cola')",
            "INSERT INTO SdAccounts VALUES (2, 'Beverage Supplies')",
            "INSERT INTO SdlStorageAreas VALUES (1, 'Main Store'), (2, 'Bar'), (3, 'Kitchen')",
            "INSERT INTO SdStockTakeSchedules VALUES (1, '2024-03-01 08:00:00'), (2, NULL)",
            "INSERT INTO SdStockCloses VALUES (1, '2024-02-01 00:00:00')",
            "INSERT INTO SdGoodsOnHand VALUES (10, 2, 40), (10, 1, 500), (11, 2, 7)",
            "INSERT INTO SdStockReceived VALUES (10, 2, 2, 30, 6.5, '2024-03-02 09:00:00'), (10, 2, 2, 24, 6.2, '2024-02-10 09:00:00'), (10, 1, 2, 99, 6.5, '2024-03-02 09:00:00')",
            "INSERT INTO SdStockSales VALUES (10, 2, 12, 6.5, 15, '2024-03-03 20:00:00'), (11, 2, 50, 1, 2, '2024-03-03 20:00:00')",
            "INSERT INTO SdStockTransfers VALUES (10, 1, 2, 10, 6.5, '2024-03-04 10:00:00'), (10, 2, 3, 3, 6.5, '2024-03-04 11:00:00'), (10, 1, 3, 8, 6.5, '2024-03-04 12:00:00')",
            "INSERT INTO SdStockTakeVariances VALUES (1, 10, 2, -5, 6.5, 'Broken crate', '2024-03-05 08:00:00')",
            "INSERT INTO SdStockIssues VALUES (10, 2, 1, 6.5, 'Staff function', '2024-03-06 12:00:00')",
            "INSERT INTO SdStockLosses VALUES (10, 2, 2, 6.5, 'Expired', '2024-03-07 12:00:00')",
        };

        // The cells of the row labelled pLabel, or of the row pBelow rows under it.
        private static string[] Row(IXLWorksheet pSheet, string pLabel, int pBelow = 0)
        {
            // Single throws unless exactly one used row has pLabel in column 1, so each label
            // checked must be unique. pBelow reaches the detail rows under a section total.
            var row = pSheet.Row(pSheet.RowsUsed().Single(r => r.Cell(1).GetString() == pLabel).RowNumber() + pBelow);
            return Enumerable.Range(1, 9).Select(c => row.Cell(c).GetString()).ToArray();
        }

        [Fact]
        public void StockTakeWorkbookCountsEverySection()
        {
            TestDatabase.Create(Stock);
            var analysis = new ProductMovementAnalysis();
            // The arguments are stock close, schedule, product and area; schedule 1 starts at 1
            // March 08:00.
            analysis.GenerateExcel(0, 1, 10, 2);

            var sheet = new XLWorkbook(new MemoryStream(analysis.GetBytes())).Worksheet(1);

            Assert.Equal("Generated from stock take no. :1", sheet.Cell(2, 1).GetString());
            // The opening 23 is the current 40 less the net movement of 17 from the Movement Total
            // row.
            Assert.Equal(new[] { "From Date - On Hand Position", "03/01/2024 08:00:00", "", "", "", "", "", "Bar", "23" }, Row(sheet, "From Date - On Hand Position"));
            Assert.Equal(new[] { "GRVs", "", "", "", "30", "", "", "", "" }, Row(sheet, "GRVs"));
            // Only the 30 received on 2 March counts. The 24 from 10 February precedes the start,
            // and the 99 went to area 1.
            Assert.Equal(new[] { "", "03/02/2024 09:00:00", "Beverage Supplies", "", "30", "6.5", "", "", "" }, Row(sheet, "GRVs", 1));
            Assert.Equal("12", Row(sheet, "Sales")[3]);
            // Transfers in from another area are Stock In, those out to another area Stock Out.
            Assert.Equal(new[] { "Transfered From", "", "", "", "10", "", "", "", "" }, Row(sheet, "Transfered From"));
            Assert.Equal(new[] { "", "10", "6.5", "", "Main Store" }, Row(sheet, "Transfered From", 1).Skip(3).Take(5));
            Assert.Equal(new[] { "Transfered To", "", "", "3", "", "", "", "", "" }, Row(sheet, "Transfered To"));
            Assert.Equal(new[] { "3", "", "6.5", "", "Kitchen" }, Row(sheet, "Transfered To", 1).Skip(3).Take(5));
            Assert.Equal(new[] { "-5", "0" }, Row(sheet, "Stock Takes").Skip(3).Take(2));
            Assert.Equal("1", Row(sheet, "Issued Stock")[3]);
            Assert.Equal("2", Row(sheet, "Stock Loss")[3]);
            // Stock Out 23 = 12 sold + 3 to the Kitchen + 5 from the -5 variance + 1 issued + 2
            // lost. Stock In 40 = 30 received + 10 from the Main Store. The balance is 40 - 23 =
            // 17.
            Assert.Equal(new[] { "Movement Total", "", "", "23", "40", "", "", "", "17" }, Row(sheet, "Movement Total"));
            Assert.Equal("17", Row(sheet, "Stock Position")[8]);
            Assert.Equal("40", Row(sheet, "Stock On Hand (Current)")[8]);
        }

        [Fact]
        public void StockCloseStartsFromTheCloseDate()
        {
            TestDatabase.Create(Stock);
            var analysis = new ProductMovementAnalysis();
            // Close 1 starts on 1 February, so the 24 from 10 February joins the 30 for 54 GRVs.
            // The opening becomes 40 - (64 - 23) = -1.
            analysis.GenerateExcel(1, 0, 10, 2);

            var rows = analysis.ToReport().Rows;

            Assert.Equal("Generated from stock close no. :1", rows[1][0]);
            Assert.Equal("This report displays the stock movement from the selected stock close date to the present date.", rows[2][0]);
            // Where with the index keeps only cells 1 and 8, the date and Stock Balance.
            Assert.Equal(new[] { "01/02/2024", "-1" }, rows.Single(r => r[0] == "From Date - On Hand Position").Where((c, i) => i == 1 || i == 8));
            Assert.Equal("54", rows.Single(r => r[0] == "GRVs")[4]);
        }

        [Fact]
        public void ScheduleNeverUpdatedGivesTitleDescriptionAndHeadingsOnly()
        {
            TestDatabase.Create(Stock);
            var analysis = new ProductMovementAnalysis();
            // Schedule 2 has a NULL date, and the expected report then holds no movement rows.
            analysis.GenerateExcel(0, 2, 10, 2);

            var report = analysis.ToReport();

            Assert.Equal("Product Movement Analysis", report.Title);
            Assert.Equal(new[] { "This report displays the stock movement from the selected stock take date to the present date." }, report.Description);
            // The empty entry is the blank row before the column headings, and TrimEnd drops each
            // row's empty trailing cells.
            Assert.Equal(new[] { "Product Movement Analysis", "Generated from stock take no. :2", report.Description[0], "",
                "Product Name|Date|Supplier|Stock Out|Stock In|Cost Price (Excl.)|Selling Price (Excl.)|Storage Area|Stock Balance" },
                report.Rows.Select(r => string.Join("|", r).TrimEnd('|')));
        }
    }
}
