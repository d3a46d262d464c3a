// Stand-in for Mono.Data.Sqlite.SqliteTransaction: one level of a (possibly nested) transaction
// on a SqliteConnection. Disposing a level that was neither committed nor rolled back rolls the
// whole transaction back.
using System;

namespace Mono.Data.Sqlite
{
    public class SqliteTransaction : IDisposable
    {
        private readonly SqliteConnection connection;
        private bool completed;

        internal SqliteTransaction(SqliteConnection connection)
        {
            this.connection = connection;
        }

        public void Commit()
        {
            Complete(true);
        }

        public void Rollback()
        {
            Complete(false);
        }

        private void Complete(bool commit)
        {
            if (completed)
                throw new InvalidOperationException("This transaction has already been committed or rolled back.");
            completed = true;
            connection.EndTransactionLevel(commit);
        }

        public void Dispose()
        {
            if (!completed)
            {
                completed = true;
                connection.EndTransactionLevel(false);
            }
        }
    }
}
