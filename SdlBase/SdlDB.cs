using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using SdlBase.SemperWCF.Structs;

namespace SdlBase
{
    /// <summary>
    /// The program's database calls, on the same database access as SdlUtils. The SQLGet helpers
    /// give "", 0, -1 or DateTime.MinValue for NULL.
    /// </summary>
    public static class SdlDB
    {
        public static class DBServer
        {
            /// <summary>The first result of pSql, run with the parameters, as the DataSet's only table.</summary>
            public static DataSet GetDataSet2(string pSql, List<DBParam> pParams)
            {
                using (DatabaseHandler d = DatabaseHandler.GetDatabaseHandler(""))
                {
                    d.CreateCommand(pSql);
                    foreach (DBParam param in pParams)
                        d.AddParameter(param.Name, param.DBType, param.Value);
                    DataSet dataSet = new DataSet();
                    using (DbDataReader reader = d.ExecuteReader())
                        dataSet.Load(reader, LoadOption.OverwriteChanges, "Table");
                    return dataSet;
                }
            }
        }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return pDataSet.Tables[0];
        }

        public static int SQLGetId(object pValue) { return DatabaseHandler.SQLGetId(pValue); }
        public static decimal SQLGetDecimal(object pValue) { return DatabaseHandler.SQLGetDecimal(pValue); }
        public static string SQLGetString(object pValue) { return DatabaseHandler.SQLGetString(pValue); }
        public static DateTime SQLGetDateTime(object pValue) { return DatabaseHandler.SQLGetDateTime(pValue); }
    }
}
