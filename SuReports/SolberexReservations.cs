/*
 * Builds a spreadsheet report of meal-product charges for a chosen date range, grouped into one
 * banded section per meal category. MealPlanCustomLayout first sets the column widths, formats and
 * headers, then runs one grouped SQL query. It walks the rows in category order and writes one
 * detail line per row, putting each row's summed amount into a single age-group column. It writes
 * a totals row whenever the category changes, and a final totals row and a grand total at the end.
 * All output goes through mExcelView at the shared mRow cursor, which the method advances as it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data;

using SdlBase;
using SdlBase.SemperWCF.Structs;

namespace SuReports
{
    public partial class SolberexReservations : FormTemplate
    {
        private void MealPlanCustomLayout()
        {
            // Per-row values are overwritten on each pass of the loop. The mTotal* values hold
            // running sums: mTotalAmount0 to mTotalAmount4 and mTotalQuantity cover the current
            // category section, and the other mTotal* amounts and mGrandTotalQuantity cover the
            // whole report.
            System.DateTime mDateEffective = System.DateTime.Today;
            int mProductId = -1;
            int mMealCategoryId = -1;
            int mFolio = -1;
            int mContactId = -1;
            string mRoom = "";
            decimal mAmount;
            decimal mBaseAmount;
            decimal mAdultsAmount = 0;
            decimal mChild1Amount = 0;
            decimal mChild2Amount = 0;
            decimal mChild3Amount = 0;
            decimal mTotalBaseAmount = 0;
            decimal mTotalAmount1 = 0;
            decimal mTotalAmount2 = 0;
            decimal mTotalAmount3 = 0;
            decimal mTotalAmount4 = 0;
            decimal mTotalAmount0 = 0;
            int mQuantity;
            int mAdults;
            int mChild1;
            int mChild2;
            int mChild3;
            int mTotalQuantity = 0;
            int mGrandTotalQuantity = 0;
            string mRateName = "";
            System.DateTime mArrivalDate;
            System.DateTime mDepartDate;
            int iAdults = 0;
            int iChild1 = 0;
            int iChild2 = 0;
            int iChild3 = 0;
            // mMealCategoryIdSwap holds the category of the section now open, and -1 means none is
            // open yet. The query keeps only categories above zero, so the first row's category
            // always differs from -1 and opens the first section. bFirstTime separates that first
            // banner, which has no earlier section to close, from later banners.
            int mMealCategoryIdSwap = -1;
            bool bFirstTime = true;
            decimal mTotalAdultsAmount = 0;
            decimal mTotalChild1Amount = 0;
            decimal mTotalChild2Amount = 0;
            decimal mTotalChild3Amount = 0;

            mExcelView.setPageOrientation(false);

            // Each line sets mCol explicitly, so the trailing mCol++ has no effect on the next
            // line. Columns 14 to 18 get a currency format because they receive the decimal
            // amounts written further down.
            mCol = 1; mExcelView.setColWidth(mCol, 15); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 2; mExcelView.setColWidth(mCol, 10); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 3; mExcelView.setColWidth(mCol, 25); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 4; mExcelView.setColWidth(mCol, 25); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 5; mExcelView.setColWidth(mCol, 12); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 6; mExcelView.setColWidth(mCol, 12); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 7; mExcelView.setColWidth(mCol, 5); mExcelView.setCellFormatText(mRow, mCol); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
            mCol = 8; mExcelView.setColWidth(mCol, 15); mExcelView.setCellFormatText(mRow, mCol); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
            mCol = 9; mExcelView.setColWidth(mCol, 15); mExcelView.setCellFormatText(mRow, mCol); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
            mCol = 10; mExcelView.setColWidth(mCol, 15); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
            mCol = 11; mExcelView.setColWidth(mCol, 20); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 12; mExcelView.setColWidth(mCol, 20); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mCol = 13; mExcelView.setColWidth(mCol, 15); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
            mCol = 14; mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
            mCol = 15; mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
            mCol = 16; mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
            mCol = 17; mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
            mCol = 18; mExcelView.setColWidth(mCol, 15); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
            mCol = 19; mExcelView.setColWidth(mCol, 12); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            // The header row is written one row below where mRow stood on entry. Its nineteen
            // labels match, in order, the nineteen cells written for each detail row at the end of
            // the loop.
            mRow++; mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Room Number");
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setCellValue(mRow, mCol++, "First Name");
            mExcelView.setCellValue(mRow, mCol++, "Last Name");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setCellValue(mRow, mCol++, "Adults");
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild1Text);
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild2Text);
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild3Text);
            mExcelView.setCellValue(mRow, mCol++, "Rate Name");
            mExcelView.setCellValue(mRow, mCol++, "Product Description");
            mExcelView.setCellValue(mRow, mCol++, "Quantity");
            mExcelView.setCellValue(mRow, mCol++, "Adults Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild1Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild2Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "'" + SdlBase.SdlCache.ActiveVenueChild3Text + " Amount");
            mExcelView.setCellValue(mRow, mCol++, "Per Unit Amount");
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            // mRow now points at the first free row under the headers, where the first category
            // banner goes.
            mRow++;
            // Any exception in the query or the writing is caught below and rethrown with the same
            // message, keeping the original as the inner exception.
            try
            {
                int i;
                string Sql;
                // The start is taken as midnight of the picked day. The end is pushed to the last
                // second of its day, so charges dated at any time on the final day are included.
                // For example, an end pick of the 5th becomes 23:59:59 on the 5th.
                mStartDate = StartDateTimePicker.Value.Date;
                mEndDate = EndDateTimePicker.Value.Date.AddDays(1).AddSeconds(-1);
                // One row comes back for each distinct combination of effective date, reservation,
                // room, product, tab and both sets of occupancy counts, with Amount and Quantity
                // summed across that combination. Rows that are cancelled, have no product, or
                // belong to a product whose meal category is not above zero are left out. Ordering
                // by mealCategory first keeps each category's rows together, which the section
                // logic in the loop depends on.
                Sql = @"SELECT  SdTransactions.ProductID, " +
                         "(SELECT MealCategoryID FROM SdlProducts (NOLOCK) WHERE SdTransactions.ProductID = SdlProducts.ProductID) AS mealCategory, " +
                         "SUM(SdTransactions.Amount) as Amount, " +
                         "SUM(SdTransactions.Quantity) as Quantity, " +
                         "(SELECT RM.Name FROM SdlProducts RM WHERE RM.ProductID=SdReservations.ProductID) as RoomNumber, " +
                         "SdTransactions.ReservationID as Folio, " +
                         "SdTransactions.DateEffective as DateEffective," +
                         "(SELECT ContactID FROM SdReservations (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID) as ContactID," +
                         "SdReservations.Adults as Adults," +
                         "SdReservations.Child1 as Child1," +
                         "SdReservations.Child2 as Child2," +
                         "SdReservations.Child3 as Child3," +
                         "(SELECT SdlRateNames.Name FROM SdlRateNames WHERE SdlRateNames.RateNameID=SdReservations.RateNameID) as RateName," +
                         "(SdTransactions.PosTabID)," +
                         "SdReservations.DateArrival," +
                         "SdReservations.DateDepart," +
                         "SdTransactions.Adults," +
                         "SdTransactions.Child1," +
                         "SdTransactions.Child2," +
                         "SdTransactions.Child3 " +
                         "FROM SdTransactions (NOLOCK) " +
                         "INNER JOIN SdlProducts (NOLOCK) ON (SdTransactions.ProductID = SdlProducts.ProductID) " +
                         "INNER JOIN SdReservations (NOLOCK) ON SdReservations.ReservationID = SdTransactions.ReservationID " +
                         "WHERE " +
                         "SdTransactions.DateEffective>=@DateArrival AND " +
                         "SdTransactions.DateEffective<=@DateDepart " +
                         "AND SdTransactions.ProductID IS NOT NULL " +
                         "AND SdTransactions.Cancel_TransactionID IS NULL " +
                         "AND SdlProducts.MealCategoryID > 0 " +
                         "GROUP BY SdTransactions.DateEffective, SdReservations.ProductID, SdTransactions.ProductID,SdTransactions.ReservationID,SdTransactions.PosTabID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID,SdReservations.DateArrival,SdReservations.DateDepart,SdTransactions.Adults,SdTransactions.Child1,SdTransactions.Child2,SdTransactions.Child3 " +
                         "ORDER BY mealCategory, SdTransactions.DateEffective";
                
            
                List<DBParam> mDBParams = new List<DBParam>();
                DBParam mDBParam = new DBParam();

                mDBParam.Name = "@DateArrival";
                mDBParam.DBType = System.Data.DbType.DateTime;
                mDBParam.Value = mStartDate;
                mDBParams.Add(mDBParam);

                mDBParam.Name = "@DateDepart";
                mDBParam.DBType = System.Data.DbType.DateTime;
                mDBParam.Value = mEndDate;
                mDBParams.Add(mDBParam);

                // The result is read as a single table, and each column is taken by position. The
                // order of the SELECT list and the order of the reads in the loop must therefore
                // change together.
                var mDataSet = SdlBase.SdlDB.DBServer.GetDataSet2(Sql, mDBParams);
                var dataTable = SdlBase.SdlDB.GetDataSetTable(mDataSet);

                // Each row produces exactly one detail line. Before that line, the row may also
                // trigger a section close and a new banner.
                foreach (System.Data.DataRow xRow in dataTable.Rows)
                {

                    // Values are read by position. Reads from index 16 onward (iAdults to iChild3)
                    // take the transaction's Adults, Child1, Child2 and Child3 columns, which are
                    // distinct from the reservation's occupancy read earlier.
                    i = 0;
                    // mBaseAmount is the summed Amount and mQuantity the summed Quantity of the
                    // grouped row, not a per-unit price or a single transaction's count.
                    mProductId = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mMealCategoryId = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mBaseAmount = SdlBase.SdlDB.SQLGetDecimal(xRow[i++]);
                    mQuantity = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    // The fifth selected column (the room product name) lands in mRoom and fills
                    // the first spreadsheet column. The sixth lands in mFolio and fills the
                    // second.
                    mRoom = SdlBase.SdlDB.SQLGetString(xRow[i++]);
                    mFolio = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mDateEffective = SdlBase.SdlDB.SQLGetDateTime(xRow[i++]);
                    mContactId = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    // These four counts are the reservation's occupancy. They are only displayed
                    // in columns 7 to 10 and play no part in deciding where the amount goes.
                    mAdults = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mChild1 = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mChild2 = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mChild3 = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mRateName = SdlBase.SdlDB.SQLGetString(xRow[i++]);
                    // This reads the PosTabID column and discards it. It is still needed to move
                    // the index past that column to the arrival date.
                    SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    mArrivalDate = SdlBase.SdlDB.SQLGetDateTime(xRow[i++]);
                    mDepartDate = SdlBase.SdlDB.SQLGetDateTime(xRow[i++]);
                    iAdults = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    iChild1 = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    iChild2 = SdlBase.SdlDB.SQLGetId(xRow[i++]);
                    iChild3 = SdlBase.SdlDB.SQLGetId(xRow[i++]);

                    // The five per-row amounts are cleared on every row, so a column the
                    // precedence below does not pick shows zero instead of a value left over from
                    // an earlier row.
                    mAdultsAmount = 0;
                    mChild1Amount = 0;
                    mChild2Amount = 0;
                    mChild3Amount = 0;
                    mAmount = 0;
                    // The whole summed amount goes to exactly one age-group column. The first
                    // positive count in the order iAdults, iChild1, iChild2, iChild3 wins. For
                    // example, counts of (0, 2, 1, 0) put the full amount under the second column,
                    // not a split.
                    if (iAdults > 0)
                    {
                        mAdultsAmount = mBaseAmount;
                    }
                    else if (iChild1 > 0)
                    {
                        mChild1Amount = mBaseAmount;
                    }
                    else if (iChild2 > 0)
                    {
                        mChild2Amount = mBaseAmount;
                    }
                    else if (iChild3 > 0)
                    {
                        mChild3Amount = mBaseAmount;
                    }
                    else if (iAdults == -2 || iAdults == 0 && iChild1 == 0 && iChild2 == 0 && iChild3 == 0)
                    {
                        // This branch is reached when iAdults is -2 and no child count is
                        // positive, or when all four counts are zero; && binds tighter than ||.
                        // The amount then goes to the Per Unit Amount column. A row that matches
                        // none of these branches, such as iAdults of -1 with every child count at
                        // zero, puts its amount in no column.
                        mAmount = mBaseAmount;
                    }

                    // A change of category means the previous section has ended, because rows
                    // arrive sorted by category. For categories 3, 3, 5, the method writes a
                    // banner for 3, two detail lines, totals for 3, a banner for 5, one detail
                    // line, and after the loop the totals for 5.
                    if (mMealCategoryId != mMealCategoryIdSwap)
                    {
                        if (bFirstTime)
                        {
                            bFirstTime = false;
                            // The first banner has nothing to close, so it only writes the bold,
                            // blue, merged row across all nineteen columns with the category
                            // description, then records the category as open.
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.mergeAndCenter(mRow, 1, mRow, 19);
                            mExcelView.setCellColor(mRow, 1, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 2, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 3, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 4, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 5, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 6, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 7, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 8, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 9, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 10, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 11, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 12, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 13, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 14, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 15, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 16, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 17, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 18, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 19, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellValue(mRow, 1, SdlBase.SdlCache.GetMealDescription(mMealCategoryId));
                            mRow++;
                            mMealCategoryIdSwap = mMealCategoryId;
                        }
                        else
                        {
                            // This closes the previous section. Its totals go under the Product
                            // Description, Quantity and five amount columns, and those totals are
                            // then added into the grand totals.
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 12, "Totals");
                            mExcelView.setCellValue(mRow, 13, mTotalQuantity);
                            mExcelView.setCellValue(mRow, 14, mTotalAmount1);
                            mExcelView.setCellValue(mRow, 15, mTotalAmount2);
                            mExcelView.setCellValue(mRow, 16, mTotalAmount3);
                            mExcelView.setCellValue(mRow, 17, mTotalAmount4);
                            mExcelView.setCellValue(mRow, 18, mTotalAmount0);
                            mExcelView.setRowFontBold(mRow);
                            mTotalBaseAmount += mTotalAmount0;
                            mTotalAdultsAmount += mTotalAmount1;
                            mTotalChild1Amount += mTotalAmount2;
                            mTotalChild2Amount += mTotalAmount3;
                            mTotalChild3Amount += mTotalAmount4;
                            mGrandTotalQuantity += mTotalQuantity;

                            mRow++;
                            // The section sums are cleared before the new banner, so the next
                            // section starts from zero. The current row's amount is added only
                            // after this, by the precedence block below, so it counts toward the
                            // new section.
                            mTotalQuantity = 0;
                            mTotalAmount0 = 0;
                            mTotalAmount1 = 0;
                            mTotalAmount2 = 0;
                            mTotalAmount3 = 0;
                            mTotalAmount4 = 0;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellColor(mRow, 1, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 2, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 3, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 4, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 5, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 6, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 7, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 8, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 9, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 10, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 11, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 12, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 13, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 14, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 15, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 16, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 17, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 18, System.Drawing.Color.DodgerBlue);
                            mExcelView.setCellColor(mRow, 19, System.Drawing.Color.DodgerBlue);
                            // This banner is built the same way as the first one, except that the
                            // merge comes after the description is set.
                            mExcelView.setCellValue(mRow, 1, SdlBase.SdlCache.GetMealDescription(mMealCategoryId));
                            mExcelView.mergeAndCenter(mRow, 1, mRow, 19);
                            mRow++;
                            mMealCategoryIdSwap = mMealCategoryId;
                        }
                    }

                    // The section sums use the same precedence as the per-row columns above. Each
                    // section total therefore equals the sum of the detail cells shown under it.
                    // Quantity, by contrast, is added for every row whatever branch is taken.
                    if (iAdults > 0)
                    {
                        mTotalAmount1 += mBaseAmount;
                    }
                    else if (iChild1 > 0)
                    {
                        mTotalAmount2 += mBaseAmount;
                    }
                    else if (iChild2 > 0)
                    {
                        mTotalAmount3 += mBaseAmount;
                    }
                    else if (iChild3 > 0)
                    {
                        mTotalAmount4 += mBaseAmount;
                    }
                    else if (iAdults == -2 || iAdults == 0 && iChild1 == 0 && iChild2 == 0 && iChild3 == 0)
                    {
                        mTotalAmount0 += mBaseAmount;
                    }

                    mTotalQuantity += mQuantity;
                    // This writes the nineteen detail cells in header order, with wrap text turned
                    // on for the row.
                    mCol = 1;
                    mExcelView.setRowWrapText(mRow);
                    mExcelView.setCellValue(mRow, mCol++, mRoom.Trim());
                    // A folio of -1 is written as an empty cell instead of the number.
                    mExcelView.setCellValue(mRow, mCol++, mFolio == -1 ? "" : mFolio.ToString());
                    // The contact is looked up twice by the same id, once for the first name and
                    // once for the last name.
                    mExcelView.setCellValue(mRow, mCol++, SdlBase.SdlCache.GetContact(mContactId).Firstname);
                    mExcelView.setCellValue(mRow, mCol++, SdlBase.SdlCache.GetContact(mContactId).Lastname);
                    // Dates are written as day/month/year strings, not as date values.
                    mExcelView.setCellValue(mRow, mCol++, mArrivalDate.ToString("dd/MM/yyyy"));
                    mExcelView.setCellValue(mRow, mCol++, mDepartDate.ToString("dd/MM/yyyy"));
                    // An adult count of -2 is shown blank, but the child counts are written as
                    // they are.
                    mExcelView.setCellValue(mRow, mCol++, mAdults == -2 ? "" : mAdults.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mChild1.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mChild2.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mChild3.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mRateName);
                    mExcelView.setCellValue(mRow, mCol++, SdlBase.SdlCache.GetProductDescription(mProductId));
                    mExcelView.setCellValue(mRow, mCol++, mQuantity.ToString());
                    mExcelView.setCellValue(mRow, mCol++, mAdultsAmount);
                    mExcelView.setCellValue(mRow, mCol++, mChild1Amount);
                    mExcelView.setCellValue(mRow, mCol++, mChild2Amount);
                    mExcelView.setCellValue(mRow, mCol++, mChild3Amount);
                    // This cell receives the amount only for rows that took the no-positive-count
                    // branch; for all other rows it stays zero.
                    mExcelView.setCellValue(mRow, mCol++, mAmount);
                    mExcelView.setCellValue(mRow, mCol++, mDateEffective.ToString("dd/MM/yyyy"));
                    mRow++;
                }

                // The loop closes a section only when the category changes, so the last section is
                // closed here. If the query returns no rows, this still writes a totals row of
                // zeros, with no banner above it.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 12, "Totals");
                mExcelView.setCellValue(mRow, 13, mTotalQuantity);
                mExcelView.setCellValue(mRow, 14, mTotalAmount1);
                mExcelView.setCellValue(mRow, 15, mTotalAmount2);
                mExcelView.setCellValue(mRow, 16, mTotalAmount3);
                mExcelView.setCellValue(mRow, 17, mTotalAmount4);
                mExcelView.setCellValue(mRow, 18, mTotalAmount0);
                mRow++;
                // This adds the last section into the grand totals, so each grand total is the sum
                // of every section's totals row.
                mTotalBaseAmount += mTotalAmount0;
                mTotalAdultsAmount += mTotalAmount1;
                mTotalChild1Amount += mTotalAmount2;
                mTotalChild2Amount += mTotalAmount3;
                mTotalChild3Amount += mTotalAmount4;
                mGrandTotalQuantity += mTotalQuantity;

                mExcelView.setRowFontBold(mRow);
                // The Grand Total row uses the same columns as the section totals rows. mRow is
                // left on the row below it for any later output.
                mExcelView.setCellValue(mRow, 12, "Grand Total");
                mExcelView.setCellValue(mRow, 13, mGrandTotalQuantity);
                mExcelView.setCellValue(mRow, 14, mTotalAdultsAmount);
                mExcelView.setCellValue(mRow, 15, mTotalChild1Amount);
                mExcelView.setCellValue(mRow, 16, mTotalChild2Amount);
                mExcelView.setCellValue(mRow, 17, mTotalChild3Amount);
                mExcelView.setCellValue(mRow, 18, mTotalBaseAmount);
                mRow++;
            }
            catch (System.Exception ex)
            {
                // The new exception carries the same message and wraps the original, so the caller
                // sees the first failure as the inner exception.
                throw new System.Exception(ex.Message, ex);
            }
        }
    }
}
