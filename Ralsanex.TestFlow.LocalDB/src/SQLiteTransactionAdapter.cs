/*
 * Wraps a SqliteTransaction and forwards Commit, Rollback and Dispose to it.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Mono.Data.Sqlite;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteTransactionAdapter : ISQLiteTransactionAdapter
    {
        /// <summary>
        /// Public so SQLiteCommandAdapter can unwrap it when this adapter is assigned to a
        /// command's Transaction.
        /// </summary>
        public SqliteTransaction SqliteTransaction { get; private set; }

        public SQLiteTransactionAdapter(SqliteTransaction sqliteTransaction)
        {
            SqliteTransaction = sqliteTransaction;
        }

        public void Dispose()
        {
            SqliteTransaction.Dispose();
        }

        public void Commit()
        {
            SqliteTransaction.Commit();
        }

        public void Rollback()
        {
            SqliteTransaction.Rollback();
        }
    }
}
