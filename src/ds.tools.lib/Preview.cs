// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SQLite;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Npgsql;
using EvveRo.RENBELIX;

namespace ds.tools.lib
{
    /// <summary>Preview of a statement: its rows as ReturnPreviewObject JSON.</summary>
    public static class DSCPreviewShow
    {
        /// <summary>
        /// Picks the provider class for the type: MySQL and MariaDB share the MySQL client, Access
        /// and Excel share OLE DB, and any other type throws NotSupportedException, which GetData
        /// returns as error JSON. The connection comes back unopened; the caller opens and disposes
        /// it.
        /// </summary>
        private static DbConnection NewConnection(DataSource_Type type, string connectionStrings)
        {
            switch (type)
            {
                case DataSource_Type.MSSQL: return new SqlConnection(connectionStrings);
                case DataSource_Type.MYSQL:
                case DataSource_Type.MARIADB: return new MySqlConnection(connectionStrings);
                case DataSource_Type.POSTGRES: return new NpgsqlConnection(connectionStrings);
                case DataSource_Type.SQLITE: return new SQLiteConnection(connectionStrings);
                case DataSource_Type.ODBC: return new OdbcConnection(connectionStrings);
                case DataSource_Type.ACCESS:
                case DataSource_Type.EXCEL: return new OleDbConnection(connectionStrings);
                default: throw new NotSupportedException("Preview is not available for data sources of type " + type + ".");
            }
        }

        /// <summary>Runs the statement on the data source; with maxRows set, only that many rows are read.</summary>
        public static string GetData(DataSource_Type type, string connectionStrings, string sqlStatement, string maxRows)
        {
            try
            {
                // A maxRows that is missing, not a number, zero or negative means no limit: "abc"
                // or "0" gives int.MaxValue, while "50" stops after 50 rows.
                int limit;
                if (!int.TryParse(maxRows, out limit) || limit <= 0)
                    limit = int.MaxValue;
                var table = new DataTable();
                using (var connection = NewConnection(type, connectionStrings))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // PostgreSQL takes the statement's [names] as "names", as RENBELIXPostgresLoad sends them
                        command.CommandText = type == DataSource_Type.POSTGRES ? sqlStatement.Replace("[", "\"").Replace("]", "\"") : sqlStatement;
                        // CommandTimeout is in seconds and comes from the shared constant, not
                        // from the caller.
                        command.CommandTimeout = DSConstantArea.DefaultCommandTimeout;
                        using (var reader = command.ExecuteReader())
                        {
                            // Every column is typed string whatever its source type, so the JSON
                            // carries all values as text; a DBNull cell becomes null, not an empty
                            // string.
                            for (int i = 0; i < reader.FieldCount; i++)
                                table.Columns.Add(reader.GetName(i), typeof(string));
                            // The limit is tested before Read, so once it is reached no further
                            // row is fetched and the rest of the result stays unread.
                            while (table.Rows.Count < limit && reader.Read())
                            {
                                var values = new object[reader.FieldCount];
                                for (int i = 0; i < reader.FieldCount; i++)
                                    values[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i));
                                table.Rows.Add(values);
                            }
                        }
                    }
                }
                return ReturnPreviewObject.CreateReturnJson(table, "1");
            }
            catch (Exception ex)
            {
                // Every failure, such as an unknown type, a failed Open or a bad statement, comes
                // back as error JSON instead of an exception.
                return GetJsonError(ex);
            }
        }

        /// <summary>
        /// Keeps only the exception message, prefixed "DS ERROR: ", under Code "-1"; inner
        /// exceptions and the stack trace are dropped.
        /// </summary>
        public static string GetJsonError(Exception ex)
        {
            return JsonConvert.SerializeObject(new ReturnErrorObject { Code = "-1", JsonReturn = "DS ERROR: " + ex.Message });
        }

        /// <summary>The rows of a ReturnPreviewObject JSON as a table.</summary>
        public static DataTable ConvertJsonToDataTable(string json)
        {
            // The JSON is read twice: first the ReturnPreviewObject, then its JsonReturn string as
            // a DataTable. A null object, an empty JsonReturn or a null table all give an empty
            // DataTable, while malformed JSON throws.
            var preview = JsonConvert.DeserializeObject<ReturnPreviewObject>(json);
            if (preview == null || string.IsNullOrEmpty(preview.JsonReturn))
                return new DataTable();
            return JsonConvert.DeserializeObject<DataTable>(preview.JsonReturn) ?? new DataTable();
        }
    }

    /// <summary>Rows of a view of the warehouse, for a remote request.</summary>
    public static class DSCViewObject
    {
        /// <summary>
        /// Unlike GetData, this always uses SQL Server and reads every row through SqlDataAdapter
        /// with the provider's column types. It lets exceptions reach the caller, who can format
        /// them with GetJsonError. A timeoutMinutes of 2 gives a 120-second timeout, and 0 gives no
        /// limit.
        /// </summary>
        public static string GetView(string connectionStrings, string sqlStatement, int timeoutMinutes)
        {
            var table = new DataTable();
            using (var connection = new SqlConnection(connectionStrings))
            {
                connection.Open();
                using (var command = new SqlCommand(sqlStatement, connection) { CommandTimeout = timeoutMinutes * 60 })
                using (var adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(table);
                }
            }
            return ReturnPreviewObject.CreateReturnJson(table, "1");
        }

        public static string GetJsonError(Exception ex)
        {
            return DSCPreviewShow.GetJsonError(ex);
        }
    }
}
