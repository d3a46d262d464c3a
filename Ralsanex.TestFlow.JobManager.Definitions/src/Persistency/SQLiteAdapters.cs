using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Creates connections to SQLite database files.
    /// </summary>
    public interface ISQLiteFactory
    {
        ISQLiteConnectionAdapter CreateConnection(string dbFilePath);

        ISQLiteFactory Copy();
    }

    /// <summary>
    /// One connection to one SQLite database file.
    /// </summary>
    public interface ISQLiteConnectionAdapter : IDisposable
    {
        bool Open();

        bool Close();

        ISQLiteTransactionAdapter BeginTransaction();

        ISQLiteCommandAdapter CreateSQLiteCommand(string cmdText);

        ISQLiteCommandAdapter CreateSQLiteCommand();

        bool IsSQLiteConnectionActive();

        string GetDatabasePath();
    }

    /// <summary>
    /// A SQL command on a connection.
    /// </summary>
    public interface ISQLiteCommandAdapter : IDisposable
    {
        ISQLiteTransactionAdapter Transaction { set; }

        ISQLiteParametersAdapter Parameters { get; }

        string CommandText { get; set; }

        int ExecuteNonQuery();

        ISQLiteDataReaderAdapter ExecuteReader();

        object ExecuteScalar();
    }

    /// <summary>
    /// The parameters of a command.
    /// </summary>
    public interface ISQLiteParametersAdapter
    {
        void AddWithValue<T>(string parameterName, T value);
    }

    /// <summary>
    /// Reads the rows a command returns.
    /// </summary>
    public interface ISQLiteDataReaderAdapter : IDisposable
    {
        object this[int i] { get; }

        object this[string name] { get; }

        bool Read();

        void Close();

        int GetOrdinal(string name);

        string GetString(int ordinal);

        T GetValueOrDefault<T>(string name, T defaultValue);
    }

    /// <summary>
    /// A transaction on a connection.
    /// </summary>
    public interface ISQLiteTransactionAdapter : IDisposable
    {
        void Commit();

        void Rollback();
    }
}
