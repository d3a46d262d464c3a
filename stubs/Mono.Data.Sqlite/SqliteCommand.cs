// Stand-in for Mono.Data.Sqlite.SqliteCommand, handing on to Microsoft.Data.Sqlite. The
// parameters the command text names are bound from the collection when the command runs (see
// SqliteParameter.cs), and the command joins the connection's open transaction by itself.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteCommand : IDisposable
    {
        private static readonly Regex StringLiteral = new Regex("'(?:[^']|'')*'", RegexOptions.Compiled);
        private static readonly Regex ParameterToken = new Regex(@"[:@$][A-Za-z_][A-Za-z0-9_]*", RegexOptions.Compiled);

        private readonly SqliteConnection connection;

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            this.connection = connection;
            CommandText = commandText;
        }

        public SqliteCommand(SqliteConnection connection) : this(null, connection)
        {
        }

        public string CommandText { get; set; }

        public SqliteParameterCollection Parameters { get; } = new SqliteParameterCollection();

        /// <summary>
        /// Accepted for compatibility; a command always runs in the connection's open transaction.
        /// </summary>
        public SqliteTransaction Transaction { get; set; }

        public int ExecuteNonQuery()
        {
            using (var command = CreateInnerCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar()
        {
            using (var command = CreateInnerCommand())
            {
                return command.ExecuteScalar();
            }
        }

        public SqliteDataReader ExecuteReader()
        {
            var command = CreateInnerCommand();
            return new SqliteDataReader(command.ExecuteReader(), command);
        }

        private Ms.SqliteCommand CreateInnerCommand()
        {
            var command = connection.Inner.CreateCommand();
            command.CommandText = CommandText;
            command.Transaction = connection.OpenTransaction;
            var bound = new HashSet<string>();
            string text = StringLiteral.Replace(CommandText ?? string.Empty, string.Empty);
            foreach (Match match in ParameterToken.Matches(text))
            {
                if (!bound.Add(match.Value))
                    continue;
                var parameter = Parameters.Find(match.Value.Substring(1));
                if (parameter != null)
                    command.Parameters.AddWithValue(match.Value, parameter.GetStoredValue());
            }
            return command;
        }

        /// <summary>
        /// This is empty in this stub, unlike Mono.Data.Sqlite; each inner command is made per call
        /// and disposed there or with its reader.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
