/*
 * Wraps a SqliteDataReader so callers read rows through ISQLiteDataReaderAdapter, forwarding each
 * call to it; GetValueOrDefault adds a by-name lookup that maps a database NULL to a caller-chosen
 * default.
 */
using System;
using Mono.Data.Sqlite;
using Ralsanex.TestFlow.JobManager.Definitions;
using System.Data.Common;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteDataReaderAdapter : ISQLiteDataReaderAdapter
    {
        private readonly SqliteDataReader m_sqliteDataReader;

        public SQLiteDataReaderAdapter(SqliteDataReader sqliteDataReader)
        {
            m_sqliteDataReader = sqliteDataReader;
        }

        public void Dispose()
        {
            m_sqliteDataReader.Dispose();
        }

        object ISQLiteDataReaderAdapter.this[int i]
        {
            get
            {
                return m_sqliteDataReader[i];
            }
        }

        object ISQLiteDataReaderAdapter.this[string name]
        {
            get
            {
                return m_sqliteDataReader[name];
            }
        }

        public bool Read()
        {
            return m_sqliteDataReader.Read();
        }

        public void Close()
        {
            m_sqliteDataReader.Close();
        }

        public int GetOrdinal(string name)
        {
            return m_sqliteDataReader.GetOrdinal(name);
        }

        public string GetString(int ordinal)
        {
            return m_sqliteDataReader.GetString(ordinal);
        }

        public T GetValueOrDefault<T>(string name, T defaultValue)
        {
            // The cast to the interface is needed because the name indexer is implemented
            // explicitly and is not reachable through this otherwise.
            object value = ((ISQLiteDataReaderAdapter)this)[name];

            if (value.Equals(DBNull.Value))
            {
                return defaultValue;
            }

            // For value types this is an unbox, so T must match the stored runtime type exactly; a
            // boxed long read with T as int throws InvalidCastException.
            return (T)value;
        }
    }
}
