/*
 * Creates connection adapters from a database file path; the factory keeps no state, so Copy
 * simply returns a fresh instance.
 */
using Mono.Data.Sqlite;
using System.Data.Common;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteFactory : ISQLiteFactory
    {
        public ISQLiteConnectionAdapter CreateConnection(string connectionString)
        {
            return new SQLiteConnectionAdapter(connectionString);
        }

        public ISQLiteFactory Copy()
        {
            return new SQLiteFactory();
        }
    }
}
