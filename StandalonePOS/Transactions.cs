/*
 * Builds the display list of a POS tab's line items by sending one SQL batch of three SELECT
 * statements and reading its result sets in order. The first set yields the tab's uncancelled
 * transactions, each followed by one extra entry per non-empty line of its POS comment. The second
 * and third sets yield grouped allocation totals, to reservations or accounts and to accounts
 * only, which become negated summary entries. Comment entries carry TransactionID -2 and
 * allocation entries -1, so callers can tell them apart from real transactions.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using DatabaseHandlers;

namespace StandalonePOS
{
    public class Transactions
    {
        /// <summary>
        /// pClosedTable switches the second query to one that also counts the tab's external
        /// reservation and account, and it makes rows whose tab name ends in "(CN)" be skipped. The
        /// returned list keeps result-set order: transactions by DateCreated, then reservation
        /// allocations, then account allocations.
        /// </summary>
        public static List<Transaction> GetTransactions(Int32 pPosTabID, bool pClosedTable)
        {
            List<Transaction> _transaction = new List<Transaction>();
            // The accounts table name is looked up at run time and pasted into the SQL text,
            // because a table name can't be passed as a parameter.
            string accountTableName = SdlCache.GetSharedTableName("SdAccounts");

            // Columns are read by index below, so adding or reordering columns means updating
            // every index; for instance, Quantity is column 2 and POSComment is column 7.
            string select = @" SELECT Comments  ,(SELECT ProductID FROM SdReservations (NOLOCK) WHERE ReservationId = Room_ProductID) AS ProductID ,Quantity ,UnitPrice ,Amount ,TransactionID ,IsPOSPrinted ,POSComment ,DateCreated ,(SELECT SellingOptions FROM SdlProducts P (NOLOCK) WHERE P.ProductID=SdTransactions.ProductID)  AS SellingOptions ,ReservationID ,LevyID ,CategoryID ,HasBeenPlated ,Modifier_TransactionID ,(SELECT PT.PlateControl FROM SdlProductTypes PT (NOLOCK) WHERE PT.ProductTypeID=SdTransactions.CategoryID) AS PlateControlled ,PosRateRuleID ,ProcessMessage ,PaymentTypeID FROM SdTransactions (NOLOCK) WHERE PosTabID=@PosTabID AND Cancel_TransactionID IS NULL ORDER BY DateCreated";

            // Closed mode adds a sixth column, PosTabName, which the reader uses at index 5; the
            // open query returns only five columns.
            if (pClosedTable)
                select += @" SELECT AccountID ,ReservationID ,SUM(UnitPrice) ,SUM(Amount) ,(CASE WHEN SdTransactions.AccountID IS NOT NULL OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) THEN (SELECT A.Name FROM " + accountTableName +
                            @" A (NOLOCK) WHERE A.AccountID=COALESCE(SdTransactions.AccountID, (SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID))) END) AS AccountName ,(SELECT Name FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID)  AS PosTabName FROM SdTransactions (NOLOCK) WHERE (ReservationID IS NOT NULL OR ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND Cancel_TransactionID IS NULL GROUP BY ReservationID,AccountID";
            else
                select += " SELECT AccountID ,ReservationID ,SUM(UnitPrice) ,SUM(Amount) ,(CASE WHEN SdTransactions.AccountID IS NOT NULL THEN (SELECT A.Name FROM " + accountTableName +
                      @" A (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) END) AS AccountName FROM SdTransactions (NOLOCK) WHERE ReservationID IS NOT NULL AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + @" AND Cancel_TransactionID IS NULL GROUP BY ReservationID,AccountID";

            // The third set holds account-only allocations on tabs with no reservation on the row
            // or the tab, an account on the row or an external account on the tab, and no
            // CNOrigPosTabID, grouped by AccountID.
            select += " SELECT (SELECT A.Name FROM " + accountTableName + " A (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) ,SUM(UnitPrice) ,SUM(Amount) ,(SELECT Name FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID)  AS PosTabName ,(SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) FROM SdTransactions (NOLOCK) WHERE (ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL)) AND (AccountID IS NOT NULL OR ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + @" AND Cancel_TransactionID IS NULL AND ((SELECT SdPosTabs.CNOrigPosTabID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL) GROUP BY AccountID";

            using (DatabaseInterface.IDatabase d = DatabaseHandler.GetDatabaseHandler(""))
            {
                d.CreateCommand(select);
                // The single @PosTabID parameter serves every statement in the batch.
                d.AddParameter("@PosTabID", global::System.Data.DbType.Int32, pPosTabID);

                using (global::System.Data.Common.DbDataReader _reader = d.ExecuteReader())
                {

                    while (_reader.Read())
                    {
                        Transaction _tableTransaction = new Transaction();

                        _tableTransaction.Description = d.SQLGetString(_reader, 0);
                        // Quantity is read directly as a 16-bit integer, not through the handler's
                        // helpers used for the other columns.
                        _tableTransaction.Quantity = _reader.GetInt16(2);
                        _tableTransaction.UnitPrice = d.SQLGetDecimal(_reader, 3);
                        _tableTransaction.Total = d.SQLGetDecimal(_reader, 4);
                        _tableTransaction.TransactionID = d.SQLGetId(_reader, 5);
                        _tableTransaction.DateCreated = d.SQLGetDateTime(_reader, 8);
                        _tableTransaction.IsPOSPrinted = d.SQLGetBoolean(_reader, 6);
                        _tableTransaction.Modifier_TransactionID = d.SQLGetId(_reader, 14);
                        _tableTransaction.PlateControlled = d.SQLGetBoolean(_reader, 15);
                        _tableTransaction.HasBeenPlated = d.SQLGetBoolean(_reader, 13);
                        _tableTransaction.PaymentTypeID = d.SQLGetId(_reader, 18);
                        
                        _transaction.Add(_tableTransaction);

                        //Transaction Comments.
                        string[] strArr = d.SQLGetString(_reader, 7).Split('\n');

                        // Each non-empty line of POSComment becomes its own entry after its parent
                        // row; for example, "No ice\nExtra lime\n" gives two entries, and the
                        // empty piece after the trailing newline is dropped.
                        foreach (string logLine in strArr)
                        {
                            if (!string.IsNullOrEmpty(logLine))
                            {
                                Transaction _transactionComment = new Transaction();
                                // -2 marks a comment entry; it carries only a description, so its
                                // price and quantity stay 0.
                                _transactionComment.TransactionID = -2;
                                _transactionComment.Description = logLine;

                                _transaction.Add(_transactionComment);
                            }
                        }
                    }

                    // NextResult moves to the second SELECT, so the statement order in the batch
                    // must match this reading order.
                    if (_reader.NextResult())
                    {
                        while (_reader.Read())
                        {
                            Int32 AccountID = d.SQLGetId(_reader, 0);
                            Int32 ResID = d.SQLGetId(_reader, 1);

                            // The && short-circuit means column 5 is read only in closed mode,
                            // where the query returns it.
                            if ((pClosedTable) && (d.SQLGetString(_reader, 5).EndsWith("(CN)")))
                            {
                                continue;
                            }

                            string _description = "Allocated To : ";

                            // The label prefers the account name, then the reservation's guest
                            // name, then the tab name.
                            if (AccountID > 0)
                            {
                                _description += d.SQLGetString(_reader, 4);
                            }
                            else if (ResID > 0)
                                _description += SdhReservation.GetGuestName(ResID);
                            else
                                _description += d.SQLGetString(_reader, 5); //PosTabName.
                            
                            Transaction _tableTransaction = new Transaction();
                            // -1 marks an allocation summary; sums are negated, so a SUM(Amount)
                            // of 45.50 shows as -45.50 against the tab's items.
                            _tableTransaction.TransactionID = -1;
                            _tableTransaction.Description = _description;
                            _tableTransaction.Quantity = 1;
                            _tableTransaction.UnitPrice = d.SQLGetDecimal(_reader, 2) * -1;
                            _tableTransaction.Total = d.SQLGetDecimal(_reader, 3) * -1;

                            _transaction.Add(_tableTransaction);
                        }
                    }

                    if (_reader.NextResult())
                    {
                        while (_reader.Read())
                        {
                            // Column 4 is the tab's ExternalAccountID read as text; any non-empty
                            // value means a remote account, and that label replaces the whole
                            // description.
                            bool hasExtAccount = !string.IsNullOrEmpty(d.SQLGetString(_reader, 4));
                            // Column 0 holds the account name from the shared accounts table, not
                            // the tab name.
                            String exPosTabName = d.SQLGetString(_reader, 0);
                            string _description = "Allocated To : ";

                            if (hasExtAccount)
                            {
                                _description = "Allocated To Remote Account";
                            }
                            else
                            {
                                // Only local-account rows are checked for the "(CN)" suffix;
                                // remote-account rows are always kept.
                                if (exPosTabName.EndsWith("(CN)"))
                                {
                                    continue;
                                }

                                _description += exPosTabName; //PosTabName.
                            }

                            Transaction _tableTransaction = new Transaction();
                            _tableTransaction.TransactionID = -1;
                            _tableTransaction.Description = _description;
                            _tableTransaction.Quantity = 1;
                            _tableTransaction.UnitPrice = d.SQLGetDecimal(_reader, 1) * -1;
                            _tableTransaction.Total = d.SQLGetDecimal(_reader, 2) * -1;

                            _transaction.Add(_tableTransaction);
                        }
                    }
                }
            }

            return _transaction;
        }

        /// <summary>
        /// Holds one display row: a real transaction, a comment line (TransactionID -2) or an
        /// allocation summary (-1); only real transactions fill the date, print, plate and payment
        /// fields.
        /// </summary>
        public class Transaction
        {
            public Int32 TransactionID { get; set; }
            public string Description { get; set; }
            public Int32 Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal Total { get; set; }
            public DateTime DateCreated { get; set; }
            public bool IsPOSPrinted { get; set; }
            public Int32 Modifier_TransactionID { get; set; }
            public bool PlateControlled { get; set; }
            public bool HasBeenPlated { get; set; }
            public Int32 PaymentTypeID { get; set; }
        }
    }
}
