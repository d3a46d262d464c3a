/*
 * Owns one SqliteConnection to a database file given by path and hands out commands and
 * transactions bound to it. Every command and transaction created here shares that single
 * connection, so Open must run before any of them execute.
 */
using Mono.Data.Sqlite;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteConnectionAdapter : ISQLiteConnectionAdapter
    {
        private readonly SqliteConnection m_sqliteConnection;
        private readonly string m_sqliteDatabasePath;

        public SQLiteConnectionAdapter(string sqliteDatabasePath)
        {
            m_sqliteDatabasePath = sqliteDatabasePath;
            // The argument is a file path rather than a full connection string; it is wrapped here
            // as the Data Source value.
            m_sqliteConnection = new SqliteConnection($"Data Source={sqliteDatabasePath}");
        }

        public void Dispose()
        {
            m_sqliteConnection.Close();
            m_sqliteConnection.Dispose();
        }

        public bool Open()
        {
            m_sqliteConnection.Open();
            return true;
        }

        public bool Close()
        {
            m_sqliteConnection.Close();
            return true;
        }

        public ISQLiteTransactionAdapter BeginTransaction()
        {
            return new SQLiteTransactionAdapter(m_sqliteConnection.BeginTransaction());
        }

        public ISQLiteCommandAdapter CreateSQLiteCommand(string cmdText)
        {
            return new SQLiteCommandAdapter(cmdText, m_sqliteConnection);
        }

        public ISQLiteCommandAdapter CreateSQLiteCommand()
        {
            return new SQLiteCommandAdapter(m_sqliteConnection);
        }

        public bool IsSQLiteConnectionActive()
        {
            // Checks only that the connection object exists, not whether it has been opened.
            return m_sqliteConnection != null;
        }

        public string GetDatabasePath()
        {
            return m_sqliteDatabasePath;
        }
    }
}
