using System;
using System.Data.OleDb;
using System.IO;
using Microsoft.Data.Sqlite;
using solrilor.storage.hardware;

namespace tests
{
    /// <summary>
    /// Makes a temporary SQLite database from src/schema.sql and the given rows, and runs a job on
    /// it through the OLE DB stand-in's connection and transaction.
    /// </summary>
    internal static class Database
    {
        public static DSPrinterHardware run(string rows, Func<OleDbConnection, OleDbTransaction, DSPrinterHardware> job)
        {
            string path = Path.GetTempFileName();
            string source = "Data Source=" + path + ";Pooling=False";
            try
            {
                using (SqliteConnection sqlite = new SqliteConnection(source))
                {
                    sqlite.Open();
                    SqliteCommand command = sqlite.CreateCommand();
                    command.CommandText = File.ReadAllText("schema.sql") + rows;
                    command.ExecuteNonQuery();
                }
                using (OleDbConnection connection = new OleDbConnection(source))
                {
                    connection.Open();
                    using (OleDbTransaction transaction = connection.BeginTransaction())
                    {
                        return job(connection, transaction);
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
