// Stand-in for Mono.Data.Sqlite.SqliteParameter and SqliteParameterCollection. Values are bound
// when the command runs: names are matched to the command text without regard to case or prefix
// (:name, @name, $name), a name added twice takes the last value, null binds NULL, an enum
// declared as DbType.String is stored by its name, a Guid is stored as its 16 bytes, a bool as 1/0.
using System;
using System.Collections.Generic;
using System.Data;

namespace Mono.Data.Sqlite
{
    public class SqliteParameter
    {
        internal SqliteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public string ParameterName { get; }

        public DbType DbType { get; }

        public object Value { get; set; }

        /// <summary>The name without its prefix character.</summary>
        internal string BareName => ParameterName.TrimStart(':', '@', '$');

        /// <summary>The value as it is stored.</summary>
        internal object GetStoredValue()
        {
            object value = Value;
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value is Enum)
                return DbType == DbType.String || DbType == DbType.AnsiString ? (object)value.ToString() : Convert.ToInt64(value);
            if (value is Guid guid)
                return DbType == DbType.String ? (object)guid.ToString() : guid.ToByteArray();
            if (value is bool flag)
                return flag ? 1L : 0L;
            return value;
        }
    }

    public class SqliteParameterCollection
    {
        private readonly List<SqliteParameter> parameters = new List<SqliteParameter>();

        public SqliteParameter Add(string parameterName, DbType dbType)
        {
            var parameter = new SqliteParameter(parameterName, dbType);
            parameters.Add(parameter);
            return parameter;
        }

        /// <summary>The last parameter added under the name, matched without case and prefix.</summary>
        internal SqliteParameter Find(string bareName)
        {
            for (int i = parameters.Count - 1; i >= 0; i--)
            {
                if (string.Equals(parameters[i].BareName, bareName, StringComparison.OrdinalIgnoreCase))
                    return parameters[i];
            }
            return null;
        }
    }
}
