/*
 * Wraps a Mono SqliteCommand bound to a caller-supplied connection behind ISQLiteCommandAdapter,
 * forwarding text and execution calls to it. Parameters and readers are handed out as adapters
 * around the command's own parameter collection and reader, so values added through Parameters are
 * the ones sent when a later Execute call runs.
 */
using System;
using Mono.Data.Sqlite;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteCommandAdapter : ISQLiteCommandAdapter
    {
        private readonly SqliteCommand m_sqlCommand;

        public ISQLiteTransactionAdapter Transaction
        {
            // Only a SQLiteTransactionAdapter is accepted: any other implementation throws
            // InvalidCastException on the cast, and null throws when its SqliteTransaction is
            // read.
            set { m_sqlCommand.Transaction = ((SQLiteTransactionAdapter)value).SqliteTransaction; }
        }

        public ISQLiteParametersAdapter Parameters
        {
            get;
            private set;
        }

        public SQLiteCommandAdapter(string conamdText, SqliteConnection sqliteConnection)
        {
            m_sqlCommand = new SqliteCommand(conamdText, sqliteConnection);
            Parameters = new SQLiteParameterCollection(m_sqlCommand.Parameters);
        }

        public SQLiteCommandAdapter(SqliteConnection sqliteConnection)
        {
            m_sqlCommand = new SqliteCommand(sqliteConnection);
            Parameters = new SQLiteParameterCollection(m_sqlCommand.Parameters);
        }

        /// <summary>
        /// Releases only the command; the connection passed to the constructor is not touched here
        /// and stays with whoever owns it.
        /// </summary>
        public void Dispose()
        {
            m_sqlCommand.Dispose();
        }

        public int ExecuteNonQuery()
        {
            return m_sqlCommand.ExecuteNonQuery();
        }

        public ISQLiteDataReaderAdapter ExecuteReader()
        {
            return new SQLiteDataReaderAdapter(m_sqlCommand.ExecuteReader());
        }

        public string CommandText
        {
            get
            {
                return m_sqlCommand.CommandText;
            }
            set
            {
                m_sqlCommand.CommandText = value;
            }
        }

        public Object ExecuteScalar()
        {
            return m_sqlCommand.ExecuteScalar();
        }
    }
}
