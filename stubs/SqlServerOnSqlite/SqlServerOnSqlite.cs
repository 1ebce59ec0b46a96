// Stand-in for the SQL Server database server: an ADO.NET provider that runs the program's
// SQL Server SQL on an SQLite file through Mono.Data.Sqlite. It drops the (NOLOCK) table hints
// and splits a batch of SELECTs into statements, which come back through NextResult.
// Registered in an App.config under <system.data><DbProviderFactories> and named there as the
// connection's providerName; the program's own code never names it.
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServerOnSqlite
{
    public sealed class SqlServerOnSqliteFactory : DbProviderFactory
    {
        public static readonly SqlServerOnSqliteFactory Instance = new SqlServerOnSqliteFactory();

        public override DbConnection CreateConnection() { return new SqlServerOnSqliteConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerOnSqliteCommand(new SqliteCommand()); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
    }

    public sealed class SqlServerOnSqliteConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new SqlServerOnSqliteCommand(Inner.CreateCommand()); }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class SqlServerOnSqliteCommand : DbCommand
    {
        private readonly SqliteCommand mInner;
        private string mCommandText;

        internal SqlServerOnSqliteCommand(SqliteCommand pInner) { mInner = pInner; }

        public override string CommandText { get { return mCommandText; } set { mCommandText = value; mInner.CommandText = Translate(value); } }
        public override int CommandTimeout { get { return mInner.CommandTimeout; } set { mInner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return mInner.CommandType; } set { mInner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return mInner.UpdatedRowSource; } set { mInner.UpdatedRowSource = value; } }
        protected override DbConnection DbConnection
        {
            get { return mConnection; }
            set { mConnection = (SqlServerOnSqliteConnection)value; mInner.Connection = mConnection?.Inner; }
        }
        private SqlServerOnSqliteConnection mConnection;
        protected override DbParameterCollection DbParameterCollection { get { return mInner.Parameters; } }
        protected override DbTransaction DbTransaction { get { return mInner.Transaction; } set { mInner.Transaction = (SqliteTransaction)value; } }

        public override void Cancel() { mInner.Cancel(); }
        public override int ExecuteNonQuery() { return mInner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return mInner.ExecuteScalar(); }
        public override void Prepare() { mInner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return mInner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return mInner.ExecuteReader(behavior); }
        protected override void Dispose(bool disposing) { if (disposing) mInner.Dispose(); base.Dispose(disposing); }

        /// <summary>
        /// Drops the table hints and ends a SELECT statement where another SELECT starts outside
        /// brackets and quotes.
        /// </summary>
        public static string Translate(string pSql)
        {
            string sql = Regex.Replace(pSql ?? "", @"\(\s*NOLOCK\s*\)", " ", RegexOptions.IgnoreCase);
            StringBuilder result = new StringBuilder();
            int statementStart = 0;
            int depth = 0;
            bool inQuotes = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                    inQuotes = !inQuotes;
                else if (!inQuotes && c == '(')
                    depth++;
                else if (!inQuotes && c == ')')
                    depth--;
                else if (!inQuotes && depth == 0 && IsSelectAt(sql, i))
                {
                    string statement = result.ToString(statementStart, result.Length - statementStart).Trim();
                    // SQL Server runs a batch with no separators between its statements. Here only
                    // a SELECT that follows a statement beginning with SELECT gets a ';'. Other
                    // adjacent statements, such as an UPDATE followed by a SELECT, stay joined as
                    // written.
                    if (statement.StartsWith("SELECT", System.StringComparison.OrdinalIgnoreCase))
                    {
                        result.Append(';');
                        statementStart = result.Length;
                    }
                }
                result.Append(c);
            }
            return result.ToString();
        }

        private static bool IsSelectAt(string pSql, int pIndex)
        {
            return string.Compare(pSql, pIndex, "SELECT", 0, 6, System.StringComparison.OrdinalIgnoreCase) == 0
                && (pIndex == 0 || !char.IsLetterOrDigit(pSql[pIndex - 1]) && pSql[pIndex - 1] != '_')
                && (pIndex + 6 == pSql.Length || !char.IsLetterOrDigit(pSql[pIndex + 6]) && pSql[pIndex + 6] != '_');
        }
    }
}
