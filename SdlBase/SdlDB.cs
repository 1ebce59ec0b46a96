/*
 * Runs the program's queries through DatabaseHandler and turns NULL columns into fixed defaults.
 * Each DBServer method opens its own connection on the default connection string and closes it
 * before returning, so calls share no connection. GetDataSet2 loads rows into a DataSet that
 * GetDataSetTable later reads back as its first table. LoadReservation1 maps one row through the
 * SQLGet helpers, whose NULL results differ from DatabaseHandler's only for IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using DatabaseHandlers;
using SdlBase.SemperWCF;
using SdlBase.SemperWCF.Structs;

namespace SdlBase
{
    /// <summary>
    /// The program's database calls, on the same database access as SdlUtils. The SQLGet helpers
    /// give "", 0, -2 or DateTime.MinValue for NULL.
    /// </summary>
    public static class SdlDB
    {
        public static class DBServer
        {
            /// <summary>The first result of pSql, run with the parameters, as the DataSet's only table.</summary>
            public static DataSet GetDataSet2(string pSql, List<DBParam> pParams)
            {
                // An empty name selects the default connection string, SdlDatabase; a missing
                // entry throws before any command is made.
                using (DatabaseHandler d = DatabaseHandler.GetDatabaseHandler(""))
                {
                    d.CreateCommand(pSql);
                    // Each DBParam carries its own DbType; a null Value is sent as DBNull.
                    foreach (DBParam param in pParams)
                        d.AddParameter(param.Name, param.DBType, param.Value);
                    DataSet dataSet = new DataSet();
                    using (DbDataReader reader = d.ExecuteReader())
                        dataSet.Load(reader, LoadOption.OverwriteChanges, "Table");
                    // The DataSet holds its own copy of the rows, so it stays readable after the
                    // connection is closed below.
                    return dataSet;
                }
            }

            /// <summary>The booking, or null when there is none with that ID.</summary>
            public static SdhReservation LoadReservation1(int pReservationID)
            {
                // A NULL ProductID comes back as -2 through SQLGetId, a NULL date as
                // DateTime.MinValue and a NULL KeyCardCreated as false.
                return DatabaseHandler.Read("SELECT ReservationID, ProductID, ETA, ETD, DateArrival, DateDepart, KeyCardCreated FROM SdReservations WHERE ReservationID=@ID",
                    r => new SdhReservation
                    {
                        ReservationID = SQLGetId(r.GetValue(0)),
                        ProductID = SQLGetId(r.GetValue(1)),
                        ETA = SQLGetString(r.GetValue(2)),
                        ETD = SQLGetString(r.GetValue(3)),
                        DateArrival = SQLGetDateTime(r.GetValue(4)),
                        DateDeparture = SQLGetDateTime(r.GetValue(5)),
                        KeyCardCreated = DatabaseHandler.SQLGetBoolean(r.GetValue(6))
                    }, "@ID", pReservationID).FirstOrDefault();
            }

            /// <summary>Runs a statement that returns no rows.</summary>
            public static void SetDataSet1(string pSql)
            {
                using (DatabaseHandler d = DatabaseHandler.GetDatabaseHandler(""))
                {
                    d.CreateCommand(pSql);
                    // No parameters are added, so any value must already be written into pSql; the
                    // count of changed rows is dropped.
                    d.ExecuteNonQuery();
                }
            }
        }

        public enum LogType
        {
            criticalerror
        }

        /// <summary>Adds a line to SdlBase.log in the program's folder.</summary>
        public static void WriteLog(string pText, LogType pLogType)
        {
            // Appends one line, creating the file when it is absent: local time stamp, a space,
            // the enum member's name such as criticalerror, a colon and the text.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SdlBase.log"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pLogType + ": " + pText + Environment.NewLine);
        }

        public static string SQLBoolean(bool pValue) { return DatabaseHandler.SQLBoolean(pValue); }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return pDataSet.Tables[0];
        }

        /// <summary>
        /// Gives -2 for null or DBNull, where DatabaseHandler.SQLGetId gives -1; every other value
        /// goes through DatabaseHandler.
        /// </summary>
        public static int SQLGetId(object pValue) { return pValue == null || pValue is DBNull ? -2 : DatabaseHandler.SQLGetId(pValue); }
        public static decimal SQLGetDecimal(object pValue) { return DatabaseHandler.SQLGetDecimal(pValue); }
        public static string SQLGetString(object pValue) { return DatabaseHandler.SQLGetString(pValue); }
        public static DateTime SQLGetDateTime(object pValue) { return DatabaseHandler.SQLGetDateTime(pValue); }
    }
}
