// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace ds.tools.lib
{
    /// <summary>One row of a reader turned into an item, with the key it is filed under.</summary>
    public delegate T DSReaderToKeyedItem<T>(IDataReader reader, out int key);

    /// <summary>
    /// SqlClient helpers that take the connection string from the caller (the metadata
    /// database, a data source ...).
    /// </summary>
    public static class MetadataSystemBase
    {
        /// <summary>Text of the last error met here.</summary>
        public static string SourceError = string.Empty;

        /// <summary>Adds ";Max Pool Size=200;" unless a pool size is named (MetaDataSystem's own rule).</summary>
        public static string InsertTrustedConnection(string ConnectionStrings)
        {
            return EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.InsertTrustedConnection(ConnectionStrings);
        }

        /// <summary>
        /// The command text with each parameter name replaced by its value, for the debug log.
        /// Values of string, text, char and date types are quoted, other values are inserted as
        /// they are, and a null value becomes NULL (as DecodeOracleCommand does for Oracle).
        /// </summary>
        public static string DecodeSqlCommand(string S_SqlCommand, SqlParameter[] paramCollection)
        {
            if (paramCollection != null && S_SqlCommand != null)
            {
                // Longest names first, so @p10 is replaced before its prefix @p1.
                foreach (var param in paramCollection.Where(p => p != null).OrderByDescending(p => p.ParameterName.Length))
                {
                    try
                    {
                        if (param.Value == null || param.Value == DBNull.Value)
                        {
                            S_SqlCommand = S_SqlCommand.Replace(param.ParameterName, "NULL");
                            continue;
                        }
                        var type = param.DbType.ToString();
                        S_SqlCommand = S_SqlCommand.Replace(param.ParameterName,
                            type.Contains("String") || type.Contains("Text") || type.Contains("Char") || type.Contains("Date")
                            ? $"'{param.Value}'"
                            : $"{param.Value}");
                    }
                    catch (Exception)
                    {
                        S_SqlCommand = S_SqlCommand.Replace(param.ParameterName, "null");
                    }
                }
            }
            return S_SqlCommand;
        }

        private static SqlCommand NewCommand(SqlConnection connection, string sql, SqlParameter[] parameters)
        {
            var command = new SqlCommand(sql, connection) { CommandTimeout = EvveRo.RENBELIX.DSConstantArea.DefaultCommandTimeout };
            if (parameters != null)
                command.Parameters.AddRange(parameters.Where(p => p != null).ToArray());
            return command;
        }

        /// <summary>The parameters stay free to be used again by another command.</summary>
        private static void Release(SqlCommand command)
        {
            command.Parameters.Clear();
        }

        /// <summary>Every row of the reader, turned into an item by fill.</summary>
        public static List<T> ExecReaderToList<T>(string sql, string connectionStrings, Func<IDataReader, object> fill, SqlParameter[] parameters = null)
        {
            var list = new List<T>();
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = NewCommand(connection, sql, parameters))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            list.Add((T)fill(reader));
                    }
                    Release(command);
                }
            }
            return list;
        }

        /// <summary>The first row of the reader turned into an item, or default when there is none.</summary>
        public static T ExecReader<T>(string sql, string connectionStrings, Func<IDataReader, object> fill, SqlParameter[] parameters = null)
        {
            T item = default(T);
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = NewCommand(connection, sql, parameters))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                            item = (T)fill(reader);
                    }
                    Release(command);
                }
            }
            return item;
        }

        /// <summary>Every row of the reader, filed under the key fill gives it; a key met twice keeps its last row.</summary>
        public static Dictionary<int, T> ExecReaderToDic<T>(string sql, string connectionStrings, DSReaderToKeyedItem<T> fill, SqlParameter[] parameters = null)
        {
            var dictionary = new Dictionary<int, T>();
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = NewCommand(connection, sql, parameters))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int key;
                            T item = fill(reader, out key);
                            dictionary[key] = item;
                        }
                    }
                    Release(command);
                }
            }
            return dictionary;
        }

        /// <summary>The first column of the first row as an int, 0 when there is none.</summary>
        public static int ExecuteScalar(string sql, string connectionStrings, SqlParameter[] parameters = null)
        {
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = NewCommand(connection, sql, parameters))
                {
                    object result = command.ExecuteScalar();
                    Release(command);
                    if (result == null || result == DBNull.Value)
                        return 0;
                    return Convert.ToInt32(result);
                }
            }
        }

        public static void ExecuteNonQuery(string sql, string connectionStrings, SqlParameter[] parameters = null)
        {
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = NewCommand(connection, sql, parameters))
                {
                    command.ExecuteNonQuery();
                    Release(command);
                }
            }
        }

        /// <summary>
        /// Opens the ODBC connection, giving up after the given seconds. On failure the reason is
        /// left in SourceError and the connection stays closed.
        /// </summary>
        public static void OpenWithTimeout(OdbcConnection connection, int timeoutSeconds)
        {
            SourceError = string.Empty;
            var task = Task.Run(() => connection.Open());
            try
            {
                if (!task.Wait(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 30)))
                    SourceError = "Connection timeout (" + timeoutSeconds + "s).";
            }
            catch (AggregateException ex)
            {
                SourceError = (ex.InnerException ?? ex).Message;
            }
        }
    }

    /// <summary>Builds and parses SQL Server connection strings.</summary>
    public static class SqlServerConnBuilder
    {
        /// <summary>In the order of the "Autentication" lists of the SQL Server forms.</summary>
        public enum SqlServerAutentication
        {
            Windows = 0,
            SqlServer = 1,
            EntraMFA = 2,
            EntraPassword = 3,
            EntraIntegrated = 4,
            EntraServicePrincipal = 5,
            EntraManagedIdentity = 6,
            EntraDefault = 7
        }

        private static readonly string[] AuthenticationKeyword =
        {
            "", "", "Active Directory Interactive", "Active Directory Password", "Active Directory Integrated",
            "Active Directory Service Principal", "Active Directory Managed Identity", "Active Directory Default"
        };

        /// <summary>
        /// The connection string for the server and database with the given authentication.
        /// Other settings of a connection string given as <paramref name="baseConnectionString"/>
        /// are kept.
        /// </summary>
        public static string GetConnectionSqlServer(SqlServerAutentication autentication, string serverName, string dbName, string userName, string password, string baseConnectionString = "")
        {
            var builder = new SqlConnectionStringBuilder();
            if (!string.IsNullOrWhiteSpace(baseConnectionString))
            {
                try { builder.ConnectionString = baseConnectionString.Trim(); }
                catch (Exception) { builder = new SqlConnectionStringBuilder(); }
            }
            builder.DataSource = serverName ?? "";
            if (!string.IsNullOrEmpty(dbName))
                builder.InitialCatalog = dbName;
            else
                builder.Remove("Initial Catalog");
            builder.Remove("Integrated Security");
            builder.Remove("User ID");
            builder.Remove("Password");
            builder.Remove("Authentication");

            string connection = builder.ConnectionString;
            switch (autentication)
            {
                case SqlServerAutentication.Windows:
                    connection += ";Integrated Security=True";
                    break;
                case SqlServerAutentication.EntraIntegrated:
                case SqlServerAutentication.EntraManagedIdentity:
                case SqlServerAutentication.EntraDefault:
                    connection += ";Authentication=" + AuthenticationKeyword[(int)autentication];
                    if (!string.IsNullOrEmpty(userName))
                        connection += ";User ID=" + userName;
                    break;
                case SqlServerAutentication.EntraMFA:
                    connection += ";Authentication=" + AuthenticationKeyword[(int)autentication] + ";User ID=" + userName;
                    break;
                case SqlServerAutentication.EntraPassword:
                case SqlServerAutentication.EntraServicePrincipal:
                    connection += ";Authentication=" + AuthenticationKeyword[(int)autentication] + ";User ID=" + userName + ";Password=" + password;
                    break;
                default:
                    connection += ";User ID=" + userName + ";Password=" + password;
                    break;
            }
            return connection.TrimStart(';') + ";";
        }

        /// <summary>Reads server, database, user, password and authentication back out of a connection string.</summary>
        public static void UnMountConnectionSqlServer(string connectionString, out string serverName, out string dbName, out string userName, out string password, out int autenticationType)
        {
            serverName = dbName = userName = password = string.Empty;
            autenticationType = (int)SqlServerAutentication.SqlServer;
            if (string.IsNullOrWhiteSpace(connectionString))
                return;
            var builder = new SqlConnectionStringBuilder(connectionString);
            serverName = builder.DataSource;
            dbName = builder.InitialCatalog;
            userName = builder.UserID;
            password = builder.Password;
            object authentication;
            if (builder.IntegratedSecurity)
                autenticationType = (int)SqlServerAutentication.Windows;
            else if (builder.TryGetValue("Authentication", out authentication) && authentication != null)
            {
                string text = authentication.ToString().Replace(" ", "").ToLower();
                for (int i = (int)SqlServerAutentication.EntraMFA; i < AuthenticationKeyword.Length; i++)
                {
                    if (AuthenticationKeyword[i].Replace(" ", "").ToLower() == text)
                        autenticationType = i;
                }
            }
        }
    }

    /// <summary>The library form of the program's AES text encryption, with the key given by the caller.</summary>
    public static class DSCCryptoBase
    {
        public static string Encrypt(string encryptString, string encKey)
        {
            var encryptBytes = Encoding.Unicode.GetBytes(encryptString ?? "");
            using (var encryptor = Aes.Create())
            {
                var pdb = new Rfc2898DeriveBytes(encKey, new byte[13]);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(encryptBytes, 0, encryptBytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }
}
