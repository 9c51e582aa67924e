/*
 * Stand-in for System.Data.OleDb, which needs a Windows host with an installed OLE DB provider.
 * It hands each command's SQL on to SQLite through Microsoft.Data.Sqlite, binding the "?" markers
 * by position in the order the parameters were added. Only the members the project calls are here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer,
        Date
    }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            sqlite = new SqliteConnection(connectionString);
        }

        public void Open()
        {
            sqlite.Open();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(sqlite.BeginTransaction());
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public class OleDbTransaction : IDisposable
    {
        internal SqliteTransaction sqlite;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            sqlite = transaction;
        }

        public void Commit()
        {
            sqlite.Commit();
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public class OleDbParameter
    {
        internal string name;

        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        internal List<OleDbParameter> list = new List<OleDbParameter>();

        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            parameter.name = name;
            list.Add(parameter);
            return parameter;
        }

        public OleDbParameter this[string name]
        {
            get { return list.Find(p => p.name == name); }
        }
    }

    public class OleDbCommand
    {
        private string text;
        private OleDbConnection connection;
        private OleDbTransaction transaction;

        public OleDbCommand(string text, OleDbConnection connection, OleDbTransaction transaction)
        {
            this.text = text;
            this.connection = connection;
            this.transaction = transaction;
        }

        public int CommandTimeout { get; set; } = 30;

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        /// <summary>
        /// SQLite has no positional binding for a bare "?", so each marker outside quoted text
        /// becomes "?N", numbered in order, and the N-th parameter added is bound to it.
        /// </summary>
        private SqliteCommand create_command()
        {
            int position = 0;
            SqliteCommand command = connection.sqlite.CreateCommand();
            command.CommandText = Regex.Replace(text, @"'[^']*'|\?", m => m.Value == "?" ? "?" + (++position) : m.Value);
            command.Transaction = transaction.sqlite;
            command.CommandTimeout = CommandTimeout;
            for (int i = 0; i < Parameters.list.Count; i++)
            {
                command.Parameters.AddWithValue("?" + (i + 1), Parameters.list[i].Value ?? DBNull.Value);
            }
            return command;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(create_command().ExecuteReader());
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = create_command())
            {
                return command.ExecuteScalar();
            }
        }
    }

    public class OleDbDataReader : IDisposable
    {
        internal SqliteDataReader sqlite;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            sqlite = reader;
        }

        public bool Read()
        {
            return sqlite.Read();
        }

        public object this[string name]
        {
            get { return sqlite[name]; }
        }

        public object this[int i]
        {
            get { return sqlite[i]; }
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand { get; set; }

        /// <summary>
        /// Copies the rows by column name into the named table. SQLite reports a column whose
        /// first value is NULL as byte[], which DataAdapter's own schema mapping rejects for typed
        /// columns.
        /// </summary>
        public void Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = dataSet.Tables[srcTable];
            using (OleDbDataReader reader = SelectCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.sqlite.FieldCount; i++)
                    {
                        row[reader.sqlite.GetName(i)] = reader[i];
                    }
                    table.Rows.Add(row);
                }
            }
        }
    }
}
