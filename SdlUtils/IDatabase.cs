using System;
using System.Data;
using System.Data.Common;

namespace DatabaseInterface
{
    /// <summary>
    /// One command on the application's database. The SQLGet helpers read a column of the
    /// current row and give "", 0, -1, DateTime.MinValue or false for NULL.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSql);
        void AddParameter(string pName, DbType pType, object pValue);
        DbDataReader ExecuteReader();
        string SQLGetString(DbDataReader pReader, int pOrdinal);
        decimal SQLGetDecimal(DbDataReader pReader, int pOrdinal);
        int SQLGetId(DbDataReader pReader, int pOrdinal);
        DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal);
        bool SQLGetBoolean(DbDataReader pReader, int pOrdinal);
    }
}
