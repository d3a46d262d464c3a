// Stand-in for Mono.Data.Sqlite.SqliteDataReader over Microsoft.Data.Sqlite. Like Mono, a value
// is returned typed by the column's declared type (guid -> Guid, bool/boolean/bit -> bool,
// int -> int, integer/long/bigint -> long, byte/tinyint -> byte, text/string -> string, ...);
// columns without a declared type give their stored value; NULL gives DBNull. A stored value
// that does not fit the declared type is returned as stored. Column names match without case.
using System;
using System.Globalization;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteDataReader : IDisposable
    {
        private readonly Ms.SqliteDataReader reader;
        private readonly Ms.SqliteCommand command;

        internal SqliteDataReader(Ms.SqliteDataReader reader, Ms.SqliteCommand command)
        {
            this.reader = reader;
            this.command = command;
        }

        public object this[int i] => GetValue(i);

        public object this[string name] => GetValue(GetOrdinal(name));

        public bool Read()
        {
            return reader.Read();
        }

        public int GetOrdinal(string name)
        {
            return reader.GetOrdinal(name);
        }

        public string GetString(int ordinal)
        {
            return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }

        private object GetValue(int ordinal)
        {
            object value = reader.GetValue(ordinal);
            if (value == null || value is DBNull)
                return DBNull.Value;
            string declaredType;
            try
            {
                declaredType = reader.GetDataTypeName(ordinal);
            }
            catch (Exception)
            {
                return value;
            }
            try
            {
                return ConvertToDeclaredType(value, (declaredType ?? string.Empty).Trim().ToUpperInvariant());
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return value;
            }
        }

        private static object ConvertToDeclaredType(object value, string declaredType)
        {
            switch (declaredType)
            {
                case "GUID":
                case "UNIQUEIDENTIFIER":
                    if (value is byte[] bytes)
                        return new Guid(bytes);
                    return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
                case "BIT":
                case "BOOL":
                case "BOOLEAN":
                case "YESNO":
                case "LOGICAL":
                    if (value is string text)
                        return bool.TryParse(text, out bool flag) ? flag : Convert.ToInt64(text, CultureInfo.InvariantCulture) != 0;
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                case "BYTE":
                case "TINYINT":
                case "UINT8":
                    return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case "SMALLINT":
                case "INT16":
                    return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case "INT":
                case "INT32":
                case "MEDIUMINT":
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "INTEGER":
                case "LONG":
                case "BIGINT":
                case "INT64":
                case "COUNTER":
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "REAL":
                case "DOUBLE":
                case "FLOAT":
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "TEXT":
                case "STRING":
                case "VARCHAR":
                case "NVARCHAR":
                case "CHAR":
                case "NCHAR":
                case "NTEXT":
                case "CLOB":
                    return value is byte[] ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    // Declared types not listed here, such as DATETIME or DECIMAL, give the stored
                    // value in this stub, where Mono's reader returns a DateTime or a decimal for
                    // them.
                    return value;
            }
        }
    }
}
