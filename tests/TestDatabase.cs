using System;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

// The tests share one database file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Makes the database that App.config names anew from schema.sql, with the given rows.</summary>
    public static class TestDatabase
    {
        public static void Create(params string[] pInserts)
        {
            File.Delete("hotel-tests.db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=hotel-tests.db"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + string.Join(";\n", pInserts);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
