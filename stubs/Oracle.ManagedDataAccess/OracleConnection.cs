// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection (ODP.NET managed driver). No Oracle
// server runs here, so the connection opens a PostgreSQL database through Npgsql instead, and on
// first use sets up there the Oracle dictionary views the program reads (see OracleDictionary.cs).
//
// Oracle connection-string keys and what they become:
//   Data Source = (DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=h)(PORT=p))(CONNECT_DATA=(SERVICE_NAME=s)))
//                 or h[:p][/s] (easy connect): host h, port p (PostgreSQL's 5432 when missing),
//                 database s; a bare name (a TNS alias) is the database s on localhost.
//   User Id, Password, Persist Security Info: the PostgreSQL user, password and the same flag.
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        internal NpgsqlConnection Connection { get; private set; }

        public void Open()
        {
            Connection = new NpgsqlConnection(ToNpgsqlConnectionString(ConnectionString));
            Connection.Open();
            OracleDictionary.Ensure(Connection);
        }

        public void Dispose()
        {
            Connection?.Dispose();
            Connection = null;
        }

        internal static string ToNpgsqlConnectionString(string oracleConnectionString)
        {
            var oracle = new DbConnectionStringBuilder { ConnectionString = oracleConnectionString };
            var pg = new NpgsqlConnectionStringBuilder
            {
                Host = "localhost",
                // The dictionary views come after the user's own schemas; pg_catalog comes last so
                // that TO_DATE is Oracle's (a date with its time of day).
                SearchPath = "\"$user\", public, " + OracleDictionary.Schema + ", pg_catalog"
            };
            if (oracle.TryGetValue("data source", out object dataSource))
            {
                string source = dataSource.ToString().Trim();
                if (source.StartsWith("("))
                {
                    pg.Host = Descriptor(source, "HOST") ?? pg.Host;
                    string port = Descriptor(source, "PORT");
                    if (port != null)
                        pg.Port = int.Parse(port);
                    pg.Database = Descriptor(source, "SERVICE_NAME") ?? Descriptor(source, "SID");
                }
                else
                {
                    var easy = Regex.Match(source, @"^(?://)?([^:/]+)(?::(\d+))?(?:/(.+))?$");
                    if (!easy.Success)
                        throw new ArgumentException("Data Source is not a connect descriptor, an easy-connect string or a TNS alias: " + source);
                    if (!easy.Groups[2].Success && !easy.Groups[3].Success)
                    {
                        pg.Database = easy.Groups[1].Value;
                    }
                    else
                    {
                        pg.Host = easy.Groups[1].Value;
                        if (easy.Groups[2].Success)
                            pg.Port = int.Parse(easy.Groups[2].Value);
                        if (easy.Groups[3].Success)
                            pg.Database = easy.Groups[3].Value;
                    }
                }
            }
            if (oracle.TryGetValue("user id", out object user))
                pg.Username = user.ToString();
            if (oracle.TryGetValue("password", out object password))
                pg.Password = password.ToString();
            if (oracle.TryGetValue("persist security info", out object persist))
                pg.PersistSecurityInfo = bool.Parse(persist.ToString());
            return pg.ConnectionString;
        }

        static string Descriptor(string descriptor, string key)
        {
            var match = Regex.Match(descriptor, @"\(\s*" + key + @"\s*=\s*([^)\s]+)\s*\)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }
    }
}
