// Stand-in for Oracle.ManagedDataAccess.Client.OracleCommand (ODP.NET managed driver): runs the
// statement on the PostgreSQL connection of its OracleConnection through an NpgsqlCommand. Oracle
// bind variables (:name) are sent as Npgsql's @name; parameters are always matched by name.
using System;
using System.Data;
using System.Text;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : IDisposable
    {
        NpgsqlCommand command;

        public OracleCommand(string cmdText, OracleConnection conn)
        {
            CommandText = cmdText;
            Connection = conn;
        }

        public string CommandText { get; set; }

        public OracleConnection Connection { get; set; }

        /// <summary>
        /// BindByName is never read in this stub; ODP.NET binds by position while it is false.
        /// </summary>
        public bool BindByName { get; set; }

        /// <summary>
        /// Defaults to 30 seconds in this stub, whereas ODP.NET's OracleCommand defaults to 0,
        /// meaning no limit.
        /// </summary>
        public int CommandTimeout { get; set; } = 30;

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public OracleDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new OracleDataReader(ToNpgsql().ExecuteReader(behavior));
        }

        internal NpgsqlCommand ToNpgsql()
        {
            command?.Dispose();
            command = new NpgsqlCommand(BindVariables(CommandText), Connection.Connection) { CommandTimeout = CommandTimeout };
            foreach (var parameter in Parameters)
                command.Parameters.AddWithValue(parameter.ParameterName.TrimStart(':', '@'), parameter.Value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// :name outside quotes becomes @name; a :: cast stays as it is.
        /// </summary>
        static string BindVariables(string sql)
        {
            var text = new StringBuilder(sql.Length);
            char quote = '\0';
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetter(sql[i + 1]) || sql[i + 1] == '_') && (i == 0 || sql[i - 1] != ':'))
                {
                    c = '@';
                }
                text.Append(c);
            }
            return text.ToString();
        }

        public void Dispose()
        {
            command?.Dispose();
            command = null;
        }
    }
}
