// Stand-in for Mono.Data.Sqlite.SqliteConnection (Xamarin.Android's SQLite provider), handing on
// to Microsoft.Data.Sqlite. Keeps what the callers rely on: BeginTransaction may be called again
// while a transaction is open (only the outermost level commits), and commands run inside the
// open transaction without being given it. Connections are not pooled, so a closed connection
// releases its file.
using System;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : IDisposable
    {
        internal Ms.SqliteConnection Inner { get; }

        /// <summary>The real transaction while one is open, else null.</summary>
        internal Ms.SqliteTransaction OpenTransaction { get; private set; }

        private int transactionLevel;

        public SqliteConnection(string connectionString)
        {
            var builder = new Ms.SqliteConnectionStringBuilder(connectionString) { Pooling = false };
            Inner = new Ms.SqliteConnection(builder.ToString());
        }

        public void Open()
        {
            if (Inner.State != System.Data.ConnectionState.Open)
                Inner.Open();
        }

        public void Close()
        {
            EndTransaction(false);
            Inner.Close();
        }

        public SqliteTransaction BeginTransaction()
        {
            if (transactionLevel == 0)
                OpenTransaction = Inner.BeginTransaction();
            transactionLevel++;
            return new SqliteTransaction(this);
        }

        /// <summary>
        /// Commit of an inner level only leaves that level; a rollback at any level ends the whole
        /// transaction.
        /// </summary>
        internal void EndTransactionLevel(bool commit)
        {
            if (transactionLevel == 0)
                return;
            if (!commit)
            {
                EndTransaction(false);
                return;
            }
            transactionLevel--;
            if (transactionLevel == 0)
                EndTransaction(true);
        }

        private void EndTransaction(bool commit)
        {
            var transaction = OpenTransaction;
            OpenTransaction = null;
            transactionLevel = 0;
            if (transaction == null)
                return;
            try
            {
                if (commit)
                    transaction.Commit();
                else
                    transaction.Rollback();
            }
            finally
            {
                transaction.Dispose();
            }
        }

        public void Dispose()
        {
            Close();
            Inner.Dispose();
        }
    }
}
