/*
 * Opens database connections from the application's config file and runs one command at a time on
 * them, turning NULL column values into fixed defaults. GetDatabaseHandler returns an open
 * handler; the caller then calls CreateCommand, optionally AddParameter, then ExecuteReader or
 * ExecuteNonQuery, and disposes the handler to close the command and connection. Read<T> wraps
 * that whole sequence for a query with name/value parameters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using DatabaseInterface;

namespace DatabaseHandlers
{
    /// <summary>
    /// IDatabase on the connection string of the calling application's config file; its
    /// providerName picks the ADO.NET provider through DbProviderFactories.
    /// </summary>
    public class DatabaseHandler : IDatabase
    {
        // The connection string used when no name is given.
        private const string DefaultConnectionName = "SdlDatabase";

        private DbConnection mConnection;
        private DbCommand mCommand;

        public static DatabaseHandler GetDatabaseHandler(string pName)
        {
            // An empty or null name falls back to DefaultConnectionName; an unknown name throws
            // ConfigurationErrorsException instead of returning null.
            string name = string.IsNullOrEmpty(pName) ? DefaultConnectionName : pName;
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named " + name + " in the application's config file.");

            DatabaseHandler handler = new DatabaseHandler();
            // GetFactory throws when providerName names no registered provider; the connection is
            // opened here, so the caller owns it and must dispose the handler.
            handler.mConnection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            handler.mConnection.ConnectionString = settings.ConnectionString;
            handler.mConnection.Open();
            return handler;
        }

        public static string SQLBoolean(bool pValue)
        {
            // Gives the text 1 or 0 for writing a bit value straight into SQL.
            return pValue ? "1" : "0";
        }

        public void CreateCommand(string pSql)
        {
            // A handler holds one command; creating a new one disposes the previous command and
            // its parameters. AddParameter and the Execute methods need this to have been called
            // first.
            mCommand?.Dispose();
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSql;
        }

        public void AddParameter(string pName, DbType pType, object pValue)
        {
            DbParameter parameter = mCommand.CreateParameter();
            parameter.ParameterName = pName;
            parameter.DbType = pType;
            // A null value is sent as DBNull.Value, that is SQL NULL.
            parameter.Value = pValue ?? DBNull.Value;
            mCommand.Parameters.Add(parameter);
        }

        public DbDataReader ExecuteReader()
        {
            return mCommand.ExecuteReader();
        }

        public int ExecuteNonQuery()
        {
            return mCommand.ExecuteNonQuery();
        }

        /// <summary>Runs pSql with the named values as parameters and maps each row of its first result.</summary>
        public static List<T> Read<T>(string pSql, Func<DbDataReader, T> pMap, params object[] pNamesAndValues)
        {
            List<T> rows = new List<T>();
            using (DatabaseHandler d = GetDatabaseHandler(""))
            {
                d.CreateCommand(pSql);
                // pNamesAndValues must alternate name and value, as in "@ID", 5; a DateTime value
                // is typed DbType.DateTime and every other value DbType.Int32.
                for (int i = 0; i < pNamesAndValues.Length; i += 2)
                    d.AddParameter((string)pNamesAndValues[i], pNamesAndValues[i + 1] is DateTime ? DbType.DateTime : DbType.Int32, pNamesAndValues[i + 1]);
                using (DbDataReader reader = d.ExecuteReader())
                {
                    // pMap runs while the reader sits on each row, so it must read only the
                    // current row; all rows are collected before the connection closes, and no
                    // rows give an empty list.
                    while (reader.Read())
                        rows.Add(pMap(reader));
                }
            }
            return rows;
        }

        /// <summary>
        /// These implement IDatabase by reading the column at pOrdinal of the reader's current row
        /// and passing it to the static converter of the same name.
        /// </summary>
        public string SQLGetString(DbDataReader pReader, int pOrdinal) { return SQLGetString(pReader.GetValue(pOrdinal)); }
        public decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal) { return SQLGetDecimal(pReader.GetValue(pOrdinal)); }
        public int SQLGetId(DbDataReader pReader, int pOrdinal) { return SQLGetId(pReader.GetValue(pOrdinal)); }
        public DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal) { return SQLGetDateTime(pReader.GetValue(pOrdinal)); }
        public bool SQLGetBoolean(DbDataReader pReader, int pOrdinal) { return SQLGetBoolean(pReader.GetValue(pOrdinal)); }

        public static string SQLGetString(object pValue)
        {
            // Both a CLR null and DBNull count as NULL; conversion uses the invariant culture, so
            // a decimal prints with a dot whatever the machine's settings.
            return pValue == null || pValue is DBNull ? "" : Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }

        public static decimal SQLGetDecimal(object pValue)
        {
            return pValue == null || pValue is DBNull ? 0 : Convert.ToDecimal(pValue, CultureInfo.InvariantCulture);
        }

        public static int SQLGetId(object pValue)
        {
            // NULL gives -1; Convert.ToInt32 rounds a fractional number to the nearest even
            // integer, so 2.5 becomes 2, and throws on values outside Int32.
            return pValue == null || pValue is DBNull ? -1 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
        }

        public static DateTime SQLGetDateTime(object pValue)
        {
            return pValue == null || pValue is DBNull ? DateTime.MinValue : Convert.ToDateTime(pValue, CultureInfo.InvariantCulture);
        }

        public static bool SQLGetBoolean(object pValue)
        {
            return pValue != null && !(pValue is DBNull) && Convert.ToBoolean(pValue, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            // The command is disposed before its connection; the null checks let Dispose run on a
            // handler whose command was never created.
            mCommand?.Dispose();
            mConnection?.Dispose();
        }
    }
}
