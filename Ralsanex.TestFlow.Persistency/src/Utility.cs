/*
 * Shared SQLite helpers: one looks up a row's DependentEntityGuid in a named table, and the others
 * convert DateTime and DateTimeOffset values to and from one fixed text layout. That layout has
 * seven fractional-second digits and a trailing Z. The parsers catch any failure and return the
 * type's default value, so callers never see a parse exception.
 */
namespace Ralsanex.TestFlow.Persistency
{
    using System;
    using System.Globalization;
    using Ralsanex.TestFlow.JobManager.Definitions;

    internal static class Utility
    {
        /// <summary>
        /// The DependentEntityGuid of the table's row with this ObjectUniqueIdentifier, or null when
        /// there is no such row.
        /// </summary>
        public static Guid? ReadDependentEntityGuid(ISQLiteConnectionAdapter sqliteConnectionAdapter, string table, Guid objectUniqueIdentifier)
        {
            using (var command = sqliteConnectionAdapter.CreateSQLiteCommand("SELECT DependentEntityGuid FROM " + table + " where ObjectUniqueIdentifier = @objectUniqueIdentifier"))
            {
                command.Parameters.AddWithValue("@objectUniqueIdentifier", objectUniqueIdentifier);
                using (var reader = command.ExecuteReader())
                {
                    // If several rows share the id, only the first one returned is used.
                    return reader.Read() ? (Guid)reader["DependentEntityGuid"] : (Guid?)null;
                }
            }
        }

        public static string GetSqLiteDateString(DateTime dateTime)
        {
            // No UTC conversion happens here: the value's clock time is written as it stands, and
            // the Z is literal text, unlike in the DateTimeOffset version. Seven fraction digits
            // keep full 100-nanosecond tick precision.
            return dateTime.ToString(@"yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }

        public static string GetSqLiteDateTimeOffsetString(DateTimeOffset dateTimeOffset)
        {
            // Converts the value to UTC before formatting, so the stored clock time matches the
            // trailing Z.
            return dateTimeOffset.ToUniversalTime().ToString(@"yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
        }

        public static DateTime GetDateFromSqLiteString(string dateTime)
        {
            try
            {
                // AssumeUniversal with AdjustToUniversal gives the result a Kind of Utc; a null,
                // empty or differently laid out string ends in the catch.
                return DateTime.ParseExact(dateTime, @"yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }
            catch (Exception)
            {
                // default(DateTime) is DateTime.MinValue, so an unreadable timestamp looks the
                // same as a stored minimum value.
                return default(DateTime);
            }
        }

        public static DateTimeOffset GetDateTimeOffsetFromSqLiteString(string dateTimeOffset)
        {
            try
            {
                // The parsed value carries a zero offset, matching the UTC text written by
                // GetSqLiteDateTimeOffsetString.
                return DateTimeOffset.ParseExact(dateTimeOffset, @"yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }
            catch (Exception)
            {
                // Any failure, including null input, gives DateTimeOffset.MinValue with a zero
                // offset.
                return default(DateTimeOffset);
            }
        }
    }
}
