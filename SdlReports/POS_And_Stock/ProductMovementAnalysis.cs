/*
 * Builds an Excel worksheet that traces one product's stock movement in one storage area, from a
 * stock take or stock close date up to now, and can return it as bytes or as a Report.
 * GenerateExcel stores the IDs. setupExcel then writes the title, the description and a ten-column
 * header row. generateReport finds the start date, fetches the movement lists and the current
 * goods on hand, then writes an opening-balance row, one grouped section per movement kind and a
 * footer of totals. All writing methods share the mRow and mCol cursor: each section resets mCol
 * to 1 and leaves mRow on the next free row, so the sections must run in the order generateReport
 * calls them.
 */
using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Windows.Forms;

namespace SdlReports.POS_And_Stock
{
    /// <summary>
    /// Each instance holds one worksheet; GenerateExcel appends to mDescription and writes from the
    /// current cursor, so one instance serves one report.
    /// </summary>
    public class ProductMovementAnalysis
    {
        /// <summary>
        /// The worksheet every method writes to; it is created in the constructor and returned by
        /// GenerateExcel.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current sheet row; every pack method reads and advances it, so each section lands
        /// directly below the previous one.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Current sheet column, reset to 1 at the start of each row and stepped with mCol++ to
        /// skip cells, so a cell's column is set by how many increments precede it on that row.
        /// </summary>
        private int mCol;
        private string mHeader;
        private int mStockCloseID;
        /// <summary>
        /// When above zero, this takes precedence over mStockCloseID as the source of the start
        /// date in generateReport, although the sheet's labels prefer the close ID.
        /// </summary>
        private int mStockScheduleID;
        private int mProductID;
        private int mStorageAreaID;
        /// <summary>
        /// Lines written under the title and also passed to ToReport; the constructor replaces the
        /// initialized list with another empty one.
        /// </summary>
        private List<string> mDescription = new List<string>();

        public ProductMovementAnalysis()
        {
            mExcelView = new ClosedXML("Product Movement Analysis");
            mRow = 1;
            mCol = 1;
            mHeader = "Product Movement Analysis";
            mDescription = new List<string>();

        }

        /// <summary>
        /// Expects pStockCloseID or pStockScheduleID above zero; with neither, generateReport finds
        /// no start date and the sheet holds only the title, description and column headers.
        /// </summary>
        public ClosedXML GenerateExcel(int pStockCloseID, int pStockScheduleID, int pProductID, int pStorageAreaID)
        {
            mStockCloseID = pStockCloseID;
            mStockScheduleID = pStockScheduleID;
            mProductID = pProductID;
            mStorageAreaID = pStorageAreaID;

            // Wording depends on mStockCloseID alone: any positive close ID gives "close",
            // otherwise "take".
            mDescription.Add("This report displays the stock movement from the selected stock "
                + (mStockCloseID > 0 ? "close" : "take")
                + " date to the present date.");
            // setupExcel must run first, because it writes the headers and leaves mRow on the row
            // where generateReport starts.
            setupExcel();
            generateReport();

            return mExcelView;
        }

        private void setupExcel()
        {
            // setHeader returns a row number; the source line goes one row above it, and the
            // description starts on the returned row.
            mRow = mExcelView.setHeader(mHeader);
            mRow--;
            // Shows the close ID when it is positive, else the schedule ID; for example, close 0
            // and schedule 12 gives "Generated from stock take no. :12".
            mExcelView.setCellValue(mRow, mCol, "Generated from stock " + (mStockCloseID > 0 ? "close" : "take") + " no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID));
            mRow++;
            foreach (var desc in mDescription)
            {
                mExcelView.setCellValue(mRow++, mCol, desc);
            }
            // Leaves one empty row between the description and the column header row.
            mRow++;

            // This row fixes the layout every later row follows: 1 product, 2 date, 3 supplier, 4
            // stock out, 5 stock in, 6 cost, 7 selling price, 8 storage area, 9 balance, 10 an
            // untitled column for reasons.
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 75);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Name");
            mCol++;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 10);
            // Date cells in column 2 display as day/month/year through this column format.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Supplier");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Out");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock In");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Cost Price (Excl.)");
            // The currency format applies to the whole column, so every price cell below shows as
            // money.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Excl.)");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Balance");
            mCol++;

            // Untitled wide column; the stock take, issue and loss detail rows put their Reason
            // text here.
            mExcelView.setColWidth(mCol, 60);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            // The two increments leave a blank row under the headers; mCol is left at 11, and each
            // pack method resets it.
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Fetches every movement list for the product and storage area between the two dates in
        /// one call.
        /// </summary>
        private StockMovement getData(DateTime pFromDate, DateTime pToDate)
        {
            return StockMovement.GetStockMovementDetails(mProductID, mStorageAreaID, pFromDate, pToDate);
        }

        /// <summary>
        /// The start date comes from the stock take schedule when mStockScheduleID is positive,
        /// otherwise from the stock close.
        /// </summary>
        private void generateReport()
        {
            DateTime dateStockUpdated = DateTime.MinValue;
            DateTime generatedToDate = DateTime.Now;
            if(mStockScheduleID > 0)
            {
                var schedule = StockTakeSchedule.LoadAll(mStockScheduleID).FirstOrDefault();
                // A schedule date at or below SqlDateTime.MinValue counts as never updated, so
                // dateStockUpdated stays at DateTime.MinValue.
                if(schedule.DateStockUpdated > SqlDateTime.MinValue.Value)
                    dateStockUpdated = schedule.DateStockUpdated;
            }
            else if(mStockCloseID > 0)
            {
                DateTime closeDate = StockClose.GetStockCloseDate(mStockCloseID);
                // This accepts any date above DateTime.MinValue, but the check below still drops a
                // close date at or before SqlDateTime.MinValue.
                if (closeDate > DateTime.MinValue)
                    dateStockUpdated = closeDate;
            }

            // Without a usable start date the method stops, leaving the sheet with only its header
            // rows.
            if (dateStockUpdated <= SqlDateTime.MinValue.Value)
                return;

            var gohOut = GoodsOnHand.getGoodsOnHandForProduct(mProductID, mStorageAreaID);
            // The current on-hand quantity, in units, serves as the closing figure and as the base
            // for the opening balance.
            var gohBalance = GoodsOnHand.GetDbBalanceAsUnits(SdlCache.GetProduct(mProductID), gohOut);
            var movement = getData(dateStockUpdated, generatedToDate);
            var total = getMovementTotal(movement);
            // The opening balance is worked back from the current balance: 50 on hand now, with 30
            // in and 12 out since the start date, gives 50 - (30 - 12) = 32.
            packReportHeadder(dateStockUpdated, gohBalance - (total.TotalStockIn - total.TotalStockOut)); 
            // The section order sets the row order on the sheet; each call starts at the mRow the
            // previous one left.
            packGRVData(movement.GoodsRecieved);
            packSalesData(movement.Sales);
            packTransferData(movement.Transfers);
            packStockTakeData(movement.Variances);
            packIssuedStockData(movement.Issues);
            packStockLossData(movement.Losses);
            packReportFooter(gohBalance, total.TotalStockIn, total.TotalStockOut);
        }

        /// <summary>
        /// Writes the opening row: label in column 1, start date in column 2, storage area name in
        /// column 8 and the derived opening balance in column 9, then skips a blank row.
        /// </summary>
        private void packReportHeadder(DateTime pGeneratedFromDate, decimal pGoodsOnHandBalance)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "From Date - On Hand Position");
            mExcelView.setCellValue(mRow, mCol++, pGeneratedFromDate);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(mStorageAreaID));
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// After a blank row, writes the movement totals (out in column 4, in in column 5, net in
        /// column 9), then a Stock Position row repeating the net in column 9, then, after another
        /// blank row, the current balance with today's date.
        /// </summary>
        private void packReportFooter(decimal pGoodsOnHandBalance, decimal pTotalStockIn, decimal pTotalStockOut)
        {
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Movement Total");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pTotalStockOut);
            mExcelView.setCellValue(mRow, mCol++, pTotalStockIn);
            mCol++;
            mCol++;
            mCol++;
            // Net movement; for example, 16 in and 11 out writes 5.
            mExcelView.setCellValue(mRow, mCol++, pTotalStockIn - pTotalStockOut);

            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Stock Position");
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, (pTotalStockIn - pTotalStockOut));

            mRow++;
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Stock On Hand (Current)");
            mExcelView.setCellValue(mRow, mCol++, DateTime.Now);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);
            mRow++;
        }

        /// <summary>
        /// Writes a bold summary row with the total received under Stock In (column 5). Then it
        /// writes one row per GRV with date, supplier name, quantity and cost, and groups those
        /// rows beneath the summary.
        /// </summary>
        private void packGRVData(List<StockMovement.GoodsRecievedStruct> pGRVs)
        {
            int rowStart = mRow;
            decimal totalQty = pGRVs.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "GRVs");
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, totalQty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);

            mRow++;
            foreach (var grv in pGRVs.ToList())
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, grv.DateRecieved);
                mExcelView.setCellValue(mRow, mCol++, getSupplierName(grv.SupplierID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, grv.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, grv.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);

                mRow++;
            }

            // Groups only the detail rows: rowStart is the summary row, and mRow - 1 is the last
            // detail row written.
            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }

        /// <summary>
        /// Sales count as stock out, so the summary total and each sale's units go in column 4;
        /// detail rows also carry product name, cost and selling price.
        /// </summary>
        private void packSalesData(List<StockMovement.SalesStruct> pSales)
        {
            int rowStart = mRow;
            decimal totalUnits = pSales.Sum(x => x.Units);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Sales");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, totalUnits);

            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var sales in pSales.ToList())
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, getProductName(sales.ProductID));
                mExcelView.setCellValue(mRow, mCol++, sales.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, sales.Units);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, sales.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, sales.SalesPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }
        /// <summary>
        /// A transfer with FromStorageAreaID above zero is listed as stock in, and one with
        /// ToStorageAreaID above zero as stock out, matching getMovementTotal; a transfer with both
        /// IDs set appears in both sections, and one with neither appears in none.
        /// </summary>
        private void packTransferData(List<StockMovement.TransferedStruct> pTransfers)
        {
            int rowStart = mRow;
            var transfersFrom = pTransfers.Where(T => T.FromStorageAreaID > 0).ToList();
            var transfersTo = pTransfers.Where(T => T.ToStorageAreaID > 0).ToList();
            decimal totalFromQty = transfersFrom.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Transfered From");
            mCol++;
            mCol++;
            mCol++;
            // Transfers in from another area are stock in, as getMovementTotal counts them.
            mExcelView.setCellValue(mRow, mCol++, totalFromQty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var transferedFrom in transfersFrom)
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transferedFrom.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transferedFrom.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, transferedFrom.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Column 8 names the area the stock came from.
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(transferedFrom.FromStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;

            // The second section starts at the current row, with its own summary row and group.
            rowStart = mRow;
            decimal totalToQty = transfersTo.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Transfered To");
            mCol++;
            mCol++;
            // Transfers out to another area are stock out, as getMovementTotal counts them.
            mExcelView.setCellValue(mRow, mCol++, totalToQty);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var transferedTo in transfersTo)
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transferedTo.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transferedTo.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, transferedTo.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Column 8 names the area the stock went to.
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(transferedTo.ToStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }

        /// <summary>
        /// Positive variances count as stock in and negative ones as stock out, matching
        /// getMovementTotal.
        /// </summary>
        private void packStockTakeData(List<StockMovement.VarianceStruct> pStockTakeVariances)
        {
            int rowStart = mRow;

            decimal outVariance = pStockTakeVariances.Where(x => x.Variance > 0).Sum(x => x.Variance);
            // inVariance sums negative values, so it is zero or negative; for example, variances
            // -3, -2 and 4 give inVariance -5 and outVariance 4.
            decimal inVariance = pStockTakeVariances.Where(x => x.Variance < 0).Sum(x => x.Variance);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Stock Takes");
            mCol++;
            mCol++;
            // The negative sum goes under Stock Out (column 4) and the positive sum under Stock In
            // (column 5), so this summary shows -5 where getMovementTotal adds 5 to stock out.
            mExcelView.setCellValue(mRow, mCol++, inVariance);
            mExcelView.setCellValue(mRow, mCol++, outVariance);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);

            mRow++;
            foreach (var variance in pStockTakeVariances.ToList())
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, "Stock Take ID " + variance.ScheduleID);
                mExcelView.setCellValue(mRow, mCol++, variance.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Detail values are written as text: a negative variance appears only in column 4,
                // a positive one only in column 5, and zero writes "0" in both; for example, -3
                // gives "-3" here and an empty column 5.
                mExcelView.setCellValue(mRow, mCol++, variance.Variance < 0 ? variance.Variance.ToString() : (variance.Variance == 0 ? "0" : string.Empty));
                mExcelView.setCellValue(mRow, mCol++, variance.Variance > 0 ? variance.Variance.ToString() : (variance.Variance == 0 ? "0" : string.Empty));
                mExcelView.setCellValue(mRow, mCol++, variance.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, variance.Reason);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }

        /// <summary>
        /// Issued stock counts as stock out: the summary total and each issue's quantity go in
        /// column 4, with product name, date, cost and reason on the detail rows.
        /// </summary>
        private void packIssuedStockData(List<StockMovement.IssuedStruct> pIssuedStock)
        {
            int rowStart = mRow;
            decimal totalQty = pIssuedStock.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Issued Stock");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, totalQty);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var issued in pIssuedStock.ToList())
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, getProductName(issued.ProductID));
                mExcelView.setCellValue(mRow, mCol++, issued.DateIssued);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, issued.Reason);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }

        /// <summary>
        /// Laid out like issued stock: losses count as stock out in column 4, with the reason in
        /// column 10.
        /// </summary>
        private void packStockLossData(List<StockMovement.LossStruct> pStockLoss)
        {
            int rowStart = mRow;
            decimal totalQty = pStockLoss.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Stock Loss");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, totalQty);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var loss in pStockLoss.ToList())
            {
                mCol = 1;

                mExcelView.setCellValue(mRow, mCol++, getProductName(loss.ProductID));
                mExcelView.setCellValue(mRow, mCol++, loss.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, loss.Reason);

                mRow++;
            }

            mExcelView.group(rowStart + 1, mRow - 1);
            mRow++;
        }

        /// <summary>
        /// Returns an anonymous object typed as dynamic, so generateReport's reads of TotalStockIn
        /// and TotalStockOut bind at run time and would fail only then if a member name changed.
        /// </summary>
        private dynamic getMovementTotal(StockMovement pMovement)
        {
            decimal totalStockIn = 0;
            decimal totalStockOut = 0;

            // Stock in adds received goods, transfers with a source area and positive variances;
            // for example, GRV 10, a transfer of 4 and a variance of +2 give 16.
            totalStockIn += pMovement.GoodsRecieved.Sum(x => x.Quantitiy);
            totalStockIn += pMovement.Transfers.Where(x => x.FromStorageAreaID > 0).Sum(x => x.Quantitiy);
            totalStockIn += pMovement.Variances.Where(x => x.Variance > 0).Sum(x => x.Variance);

            // Stock out adds sales units, transfers with a destination area, the size of negative
            // variances, issues and losses.
            totalStockOut += pMovement.Sales.Sum(x => x.Units);
            totalStockOut += pMovement.Transfers.Where(x => x.ToStorageAreaID > 0).Sum(x => x.Quantitiy);
            // Negative variances are summed as negative numbers, so subtracting them raises stock
            // out. Example: variances of -3 and -2 add 5 to stock out.
            totalStockOut -= pMovement.Variances.Where(x => x.Variance < 0).Sum(x => x.Variance);
            totalStockOut += pMovement.Issues.Sum(x => x.Quantitiy);
            totalStockOut += pMovement.Losses.Sum(x => x.Quantitiy);

            return new { TotalStockIn = totalStockIn, TotalStockOut = totalStockOut };
        }

        /// <summary>
        /// Name lookups for the detail rows; this one reads SdhProducts, while the storage area and
        /// supplier lookups below read SdlCache.
        /// </summary>
        private string getProductName(int pProductID)
        {
            return SdhProducts.GetProductName(pProductID);
        }

        private string getStorageAreaName(int pStorageAreaID)
        {
            return SdlCache.GetStorageAreaName(pStorageAreaID);
        }

        private string getSupplierName(int pAccountID)
        {
            return SdlCache.GetAccountName(pAccountID);
        }

        /// <summary>
        /// Serializes the workbook as it stands, so it holds report rows only after GenerateExcel
        /// has run.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// Converts the same sheet, passing the title and description lines separately.
        /// </summary>
        public Report ToReport()
        {
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mHeader, mDescription);
        }
    }
}
