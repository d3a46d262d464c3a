/*
 * Wraps a command's SqliteParameterCollection and adds parameters whose DbType is picked by
 * GetDbType from the generic type argument.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Mono.Data.Sqlite;
using System;
using System.Data;

namespace Ralsanex.TestFlow.LocalDB
{
    public class SQLiteParameterCollection : ISQLiteParametersAdapter
    {
        private readonly SqliteParameterCollection m_parameterCollection;

        public SQLiteParameterCollection(SqliteParameterCollection parameterCollection)
        {
            m_parameterCollection = parameterCollection;
        }

        public void AddWithValue<T>(string parameterName, T value)
        {
            // Add creates the parameter and stores it in the command's collection, then Value is
            // set on the parameter it returns.
            m_parameterCollection.Add(parameterName, GetDbType(typeof(T))).Value = value;
        }

        DbType GetDbType(Type type)
        {
            // Any type not listed below, including enums and nullables, is declared as String.
            DbType dbType = DbType.String;

            // Each check is an exact type match, so a subclass or an interface type falls through
            // to the default; byte[] maps to Binary and Object to Object.
            if (type == typeof(string)) dbType = DbType.String;
            else if (type == typeof(Guid)) dbType = DbType.Guid;
            else if (type == typeof(Byte)) dbType = DbType.Byte;
            else if (type == typeof(Boolean)) dbType = DbType.Boolean;
            else if (type == typeof(DateTime)) dbType = DbType.DateTime;
            else if (type == typeof(Decimal)) dbType = DbType.Decimal;
            else if (type == typeof(SByte)) dbType = DbType.SByte;
            else if (type == typeof(Double)) dbType = DbType.Double;
            else if (type == typeof(Single)) dbType = DbType.Single;
            else if (type == typeof(byte[])) dbType = DbType.Binary;
            else if (type == typeof(Int16)) dbType = DbType.Int16;
            else if (type == typeof(UInt16)) dbType = DbType.UInt16;
            else if (type == typeof(Int32)) dbType = DbType.Int32;
            else if (type == typeof(UInt32)) dbType = DbType.UInt32;
            else if (type == typeof(Int64)) dbType = DbType.Int64;
            else if (type == typeof(UInt64)) dbType = DbType.UInt64;
            else if (type == typeof(Object)) dbType = DbType.Object;
            else if (type == typeof(DateTimeOffset)) dbType = DbType.DateTimeOffset;

            return dbType;
        }
    }
}
