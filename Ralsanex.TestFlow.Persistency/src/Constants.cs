namespace Ralsanex.TestFlow.Persistency
{
    internal class Constants
    {
        /// <summary>
        /// This date format shall only be used to model the date in sqlite.
        /// in other places DateTime shall be used.
        /// </summary>
        public const string SqLiteDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";
        public const string JobDatabaseName = "Job.db";
    }
}
