/*
 * Reads stock figures for one product from the stock tables: its movements in a storage area over
 * a date range, stock-take and stock-close dates, and the goods on hand. GetStockMovementDetails
 * runs six separate queries, one per movement kind, each through read<T>, which binds the same
 * four parameters, and most through filter, which builds the shared WHERE tail. The date, id and
 * number helpers convert columns with DatabaseHandler's NULL defaults and are shared with
 * StockTakeSchedule, StockClose and GoodsOnHand. GetDbBalanceAsUnits totals goods-on-hand rows
 * already loaded by getGoodsOnHandForProduct, without a query of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;

namespace SdlUtils
{
    /// <summary>
    /// The movements of one product in one storage area between two dates, read from the stock
    /// tables.
    /// </summary>
    public class StockMovement
    {
        public List<GoodsRecievedStruct> GoodsRecieved { get; set; }
        public List<SalesStruct> Sales { get; set; }
        public List<TransferedStruct> Transfers { get; set; }
        public List<VarianceStruct> Variances { get; set; }
        public List<IssuedStruct> Issues { get; set; }
        public List<LossStruct> Losses { get; set; }

        /// <summary>
        /// One row of received stock; NULL dates read as DateTime.MinValue, NULL IDs as -1 and NULL
        /// amounts as 0, as for every struct here.
        /// </summary>
        public struct GoodsRecievedStruct
        {
            public DateTime DateRecieved;
            public int SupplierID;
            public decimal Quantitiy;
            public decimal CostPrice;
        }

        /// <summary>
        /// ProductID always equals the product asked for, since the query filters on it; the same
        /// holds for IssuedStruct and LossStruct.
        /// </summary>
        public struct SalesStruct
        {
            public int ProductID;
            public DateTime DateCreated;
            public decimal Units;
            public decimal CostPrice;
            public decimal SalesPrice;
        }

        /// <summary>
        /// FromStorageAreaID is set when stock came in from that area, ToStorageAreaID when it
        /// went out to that area; the other is 0.
        /// </summary>
        public struct TransferedStruct
        {
            public DateTime TransferDate;
            /// <summary>
            /// Example: a transfer of 5 units from area 4 to area 9, read for area 9, gives
            /// FromStorageAreaID 4 and ToStorageAreaID 0; read for area 4 it gives 0 and 9. A
            /// transfer from an area to itself sets both.
            /// </summary>
            public int FromStorageAreaID;
            public int ToStorageAreaID;
            public decimal Quantitiy;
            public decimal CostPrice;
        }

        public struct VarianceStruct
        {
            public int ScheduleID;
            public DateTime DateCreated;
            public decimal Variance;
            public decimal CostPrice;
            public string Reason;
        }

        public struct IssuedStruct
        {
            public int ProductID;
            public DateTime DateIssued;
            public decimal Quantitiy;
            public decimal CostPrice;
            public string Reason;
        }

        public struct LossStruct
        {
            public int ProductID;
            public DateTime DateCreated;
            public decimal Quantitiy;
            public decimal CostPrice;
            public string Reason;
        }

        public static StockMovement GetStockMovementDetails(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate)
        {
            // Each list comes from its own query on its own connection with no shared transaction,
            // so rows written between queries can appear in some lists and not others. An unknown
            // product or area gives six empty lists, not null.
            return new StockMovement
            {
                GoodsRecieved = read("SELECT DateReceived, SupplierID, Quantity, CostPrice FROM SdStockReceived WHERE" + filter("DateReceived"),
                    r => new GoodsRecievedStruct { DateRecieved = date(r, 0), SupplierID = id(r, 1), Quantitiy = number(r, 2), CostPrice = number(r, 3) },
                    pProductID, pStorageAreaID, pFromDate, pToDate),
                Sales = read("SELECT ProductID, DateCreated, Units, CostPrice, SalesPrice FROM SdStockSales WHERE" + filter("DateCreated"),
                    r => new SalesStruct { ProductID = id(r, 0), DateCreated = date(r, 1), Units = number(r, 2), CostPrice = number(r, 3), SalesPrice = number(r, 4) },
                    pProductID, pStorageAreaID, pFromDate, pToDate),
                Transfers = read("SELECT DateTransferred, CASE WHEN ToStorageAreaID=@StorageAreaID THEN FromStorageAreaID ELSE 0 END, CASE WHEN FromStorageAreaID=@StorageAreaID THEN ToStorageAreaID ELSE 0 END, Quantity, CostPrice"
                    + " FROM SdStockTransfers WHERE ProductID=@ProductID AND (FromStorageAreaID=@StorageAreaID OR ToStorageAreaID=@StorageAreaID) AND DateTransferred>=@FromDate AND DateTransferred<=@ToDate ORDER BY DateTransferred",
                    r => new TransferedStruct { TransferDate = date(r, 0), FromStorageAreaID = id(r, 1), ToStorageAreaID = id(r, 2), Quantitiy = number(r, 3), CostPrice = number(r, 4) },
                    pProductID, pStorageAreaID, pFromDate, pToDate),
                Variances = read("SELECT ScheduleID, DateCreated, Variance, CostPrice, Reason FROM SdStockTakeVariances WHERE" + filter("DateCreated"),
                    r => new VarianceStruct { ScheduleID = id(r, 0), DateCreated = date(r, 1), Variance = number(r, 2), CostPrice = number(r, 3), Reason = DatabaseHandler.SQLGetString(r.GetValue(4)) },
                    pProductID, pStorageAreaID, pFromDate, pToDate),
                Issues = read("SELECT ProductID, DateIssued, Quantity, CostPrice, Reason FROM SdStockIssues WHERE" + filter("DateIssued"),
                    r => new IssuedStruct { ProductID = id(r, 0), DateIssued = date(r, 1), Quantitiy = number(r, 2), CostPrice = number(r, 3), Reason = DatabaseHandler.SQLGetString(r.GetValue(4)) },
                    pProductID, pStorageAreaID, pFromDate, pToDate),
                Losses = read("SELECT ProductID, DateCreated, Quantity, CostPrice, Reason FROM SdStockLosses WHERE" + filter("DateCreated"),
                    r => new LossStruct { ProductID = id(r, 0), DateCreated = date(r, 1), Quantitiy = number(r, 2), CostPrice = number(r, 3), Reason = DatabaseHandler.SQLGetString(r.GetValue(4)) },
                    pProductID, pStorageAreaID, pFromDate, pToDate)
            };
        }

        private static string filter(string pDateColumn)
        {
            // The string starts with a space because callers append it straight after WHERE. Both
            // date bounds are inclusive and compare full date-time values, so a pToDate at
            // midnight leaves out rows later that day; rows come sorted by the date column.
            return " ProductID=@ProductID AND StorageAreaID=@StorageAreaID AND " + pDateColumn + ">=@FromDate AND " + pDateColumn + "<=@ToDate ORDER BY " + pDateColumn;
        }

        private static List<T> read<T>(string pSql, Func<System.Data.Common.DbDataReader, T> pMap, int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate)
        {
            // Every query gets the same four parameters, even the transfers query, where
            // StorageAreaID appears several times; DatabaseHandler.Read binds the dates as
            // DbType.DateTime and the IDs as DbType.Int32.
            return DatabaseHandler.Read(pSql, pMap, "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID, "@FromDate", pFromDate, "@ToDate", pToDate);
        }

        /// <summary>
        /// Column converters shared by the other classes here: NULL gives DateTime.MinValue, -1 or
        /// 0.
        /// </summary>
        internal static DateTime date(System.Data.Common.DbDataReader pReader, int pOrdinal) { return DatabaseHandler.SQLGetDateTime(pReader.GetValue(pOrdinal)); }
        internal static int id(System.Data.Common.DbDataReader pReader, int pOrdinal) { return DatabaseHandler.SQLGetId(pReader.GetValue(pOrdinal)); }
        internal static decimal number(System.Data.Common.DbDataReader pReader, int pOrdinal) { return DatabaseHandler.SQLGetDecimal(pReader.GetValue(pOrdinal)); }
    }

    public class StockTakeSchedule
    {
        /// <summary>When the stock take's counts were written to the goods on hand; DateTime.MinValue when never.</summary>
        public DateTime DateStockUpdated { get; set; }

        public static List<StockTakeSchedule> LoadAll(int pScheduleID)
        {
            // An unknown ScheduleID gives an empty list; a schedule whose DateStockUpdated is NULL
            // gives DateTime.MinValue.
            return DatabaseHandler.Read("SELECT DateStockUpdated FROM SdStockTakeSchedules WHERE ScheduleID=@ScheduleID",
                r => new StockTakeSchedule { DateStockUpdated = StockMovement.date(r, 0) },
                "@ScheduleID", pScheduleID);
        }
    }

    public static class StockClose
    {
        /// <summary>The date of the stock close, or DateTime.MinValue when there is none.</summary>
        public static DateTime GetStockCloseDate(int pStockCloseID)
        {
            // FirstOrDefault on DateTime yields DateTime.MinValue when no row matches, the same
            // value a NULL DateClosed gives, so the two cases look alike.
            return DatabaseHandler.Read("SELECT DateClosed FROM SdStockCloses WHERE StockCloseID=@StockCloseID",
                r => StockMovement.date(r, 0), "@StockCloseID", pStockCloseID).FirstOrDefault();
        }
    }

    /// <summary>The quantity of a product held in a storage area now.</summary>
    public class GoodsOnHand
    {
        public int ProductID { get; set; }
        public decimal Quantity { get; set; }

        public static List<GoodsOnHand> getGoodsOnHandForProduct(int pProductID, int pStorageAreaID)
        {
            // Every matching row is returned, so a product can have several entries for one area;
            // GetDbBalanceAsUnits adds them up.
            return DatabaseHandler.Read("SELECT ProductID, Quantity FROM SdGoodsOnHand WHERE ProductID=@ProductID AND StorageAreaID=@StorageAreaID",
                r => new GoodsOnHand { ProductID = StockMovement.id(r, 0), Quantity = StockMovement.number(r, 1) },
                "@ProductID", pProductID, "@StorageAreaID", pStorageAreaID);
        }

        /// <summary>The units of the product held in the goods on hand; 0 when there is no product.</summary>
        public static decimal GetDbBalanceAsUnits(SdlProduct pProduct, List<GoodsOnHand> pGoodsOnHand)
        {
            // Only entries with the product's ID count, and an empty match sums to 0. Example:
            // entries of 5 and 2.5 for product 7 and 3 for product 8 give 7.5 for product 7.
            return pProduct == null ? 0 : pGoodsOnHand.Where(g => g.ProductID == pProduct.ProductID).Sum(g => g.Quantity);
        }
    }
}
