// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using EvveRo;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;

namespace ds.tools.lib
{
    /// <summary>Catalog of a SQL Server data source or of the warehouse.</summary>
    public static class DSCSqlServerMetaData
    {
        /// <summary>Column types a SQL Server column may be given in the design grid.</summary>
        public static readonly List<string> columntypesSqlServer = new List<string>
        {
            "bigint", "binary", "bit", "char", "date", "datetime", "datetime2", "datetimeoffset", "decimal", "float",
            "image", "int", "money", "nchar", "ntext", "numeric", "nvarchar", "real", "smalldatetime", "smallint",
            "smallmoney", "sql_variant", "text", "time", "timestamp", "tinyint", "uniqueidentifier", "varbinary",
            "varchar", "xml"
        };

        /// <summary>
        /// ReadField appends a length to these. nchar and nvarchar store two bytes per character,
        /// so their max_length is halved, and -1 means max.
        /// </summary>
        private static readonly string[] SizedTypes = { "char", "nchar", "varchar", "nvarchar", "binary", "varbinary" };
        /// <summary>
        /// These get "precision,scale" as their size.
        /// </summary>
        private static readonly string[] ScaledTypes = { "decimal", "numeric" };
        /// <summary>
        /// These get their fractional-second scale as their size.
        /// </summary>
        private static readonly string[] TimeTypes = { "datetime2", "datetimeoffset", "time" };

        /// <summary>The views of the warehouse with their definition and last change (yyyyMMddHHmmss).</summary>
        public static List<ViewObject> GetDwViews(string connectionStrings)
        {
            // ExecReaderToList maps each row through the lambda. The INNER JOIN keeps only views
            // that have a module definition, and is_ms_shipped = 0 drops system views. ModifyDate
            // is formatted as yyyyMMddHHmmss so that ordinal string comparison follows time order.
            return MetadataSystemBase.ExecReaderToList<ViewObject>(
                @"SELECT CAST(v.object_id AS varchar(20)) as ObjectId, v.name as Name,
                         '[' + SCHEMA_NAME(v.schema_id) + '].[' + v.name + ']' as FullName,
                         FORMAT(v.modify_date, 'yyyyMMddHHmmss') as ModifyDate, m.definition as SQLDW
                  FROM sys.views v INNER JOIN sys.sql_modules m ON m.object_id = v.object_id
                  WHERE v.is_ms_shipped = 0",
                connectionStrings, r => new ViewObject
                {
                    ObjectId = r["ObjectId"].ToString(),
                    Name = r["Name"].ToString(),
                    FullName = r["FullName"].ToString(),
                    ModifyDate = r["ModifyDate"].ToString(),
                    SQLDW = r["SQLDW"].ToString()
                });
        }

        /// <summary>
        /// Fills root with the tables and views of the source and their columns. "schema.table"
        /// matches both parts, a bare name the table in any schema, blank everything.
        /// </summary>
        public static GenericRoot GetSQLServerMetaDataLight(GenericRoot root, string _tableName)
        {
            try
            {
                // The filter text is built from constants only; the name itself is always passed
                // as @TableName.
                string tableFilter = string.Empty;
                // Both sides are lowered, so matching ignores case. For example, "dbo.Sales"
                // becomes "dbo.sales", contains a dot and is compared with schema + '.' + name;
                // "Sales" matches a table or view named sales in any schema.
                string name = (_tableName ?? string.Empty).Trim().DSUnBracket().ToLower();
                if (name != string.Empty)
                    tableFilter = name.Contains('.')
                        ? " AND LOWER(s.name + '.' + o.name) = @TableName"
                        : " AND LOWER(o.name) = @TableName";

                using (var connection = new SqlConnection(root.ConnString))
                {
                    try
                    {
                        // An open failure is reported as code 0404 through SetMessageResult rather
                        // than the log, and root comes back unchanged.
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        SetMessageResult($"[DS ERROR: SQLServer 0404,{DSToolkitBase.LineNumber()}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {ex.Message}", true);
                        return root;
                    }

                    // Maps each object_id to the index InsertTableInRoot returned. Tables are
                    // collected first because the reader must be closed before the column queries
                    // run on the same connection.
                    var tables = new Dictionary<int, string>();
                    using (var command = new SqlCommand(
                        @"SELECT o.object_id, s.name as schema_name, o.name, o.type, FORMAT(o.modify_date, 'yyyyMMddHHmmss') as modify_date,
                                 FORMAT(o.create_date, 'yyyyMMddHHmmss') as create_date
                          FROM sys.objects o INNER JOIN sys.schemas s ON s.schema_id = o.schema_id
                          WHERE o.type IN ('U', 'V') AND o.is_ms_shipped = 0" + tableFilter + " ORDER BY s.name, o.name", connection))
                    {
                        // Added even without a filter; the query then simply does not refer to it.
                        command.Parameters.Add(new SqlParameter("@TableName", SqlDbType.NVarChar, 300) { Value = name });
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var table = new DsTable
                                {
                                    object_id = reader["object_id"].ToString(),
                                    name = reader["name"].ToString(),
                                    schema = reader["schema_name"].ToString(),
                                    Type = reader["type"].ToString().Trim() == "V" ? "2" : "1",
                                    modify_date = reader["modify_date"].ToString(),
                                    create_date = reader["create_date"].ToString(),
                                    fields = new List<DsField>()
                                };
                                table.showName = "[" + table.schema + "].[" + table.name + "]";
                                // The warehouse's own control tables are not offered as sources.
                                if (root.PK == 1 && table.showName.ToLower().Contains("zpelvotor"))
                                    continue;
                                // The returned value is the table's index in root.tables, used
                                // below to reach it again.
                                tables[Convert.ToInt32(reader["object_id"])] = BaseMetaData.InsertTableInRoot(root, table);
                            }
                        }
                    }

                    // One column query per table, in object_id order of the dictionary;
                    // cancellation is checked between tables and rethrown unlogged below.
                    foreach (var entry in tables)
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                        var table = root.tables[entry.Value];
                        using (var command = new SqlCommand(
                            @"SELECT c.name, t.name as data_type, c.max_length, c.precision, c.scale, c.is_nullable,
                                     CASE WHEN EXISTS (SELECT 1 FROM sys.index_columns ic INNER JOIN sys.indexes i ON i.object_id = ic.object_id AND i.index_id = ic.index_id
                                                       WHERE i.is_primary_key = 1 AND ic.object_id = c.object_id AND ic.column_id = c.column_id) THEN 1 ELSE 0 END as is_pk
                              FROM sys.columns c INNER JOIN sys.types t ON t.user_type_id = c.user_type_id
                              WHERE c.object_id = @ObjectId ORDER BY c.column_id", connection))
                        {
                            command.Parameters.Add(new SqlParameter("@ObjectId", SqlDbType.Int) { Value = entry.Key });
                            using (var reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                    table.fields.Add(ReadField(reader));
                            }
                        }
                        // Runs only after the table's fields are filled, so the generated select
                        // covers every column; root is reassigned with the result.
                        root = BaseMetaData.BuildSelectCommandLine(root, entry.Value);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Any other failure is logged and reported as code 0403. Root is still returned,
                // holding the tables added before the failure.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber() + ",SQLServer] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                SetMessageResult($"[DS ERROR: SQLServer 0403,{DSToolkitBase.LineNumber()}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {exc.Message}", true);
            }
            return root;
        }

        /// <summary>The warehouse is SQL Server too, so a column keeps its type, with its size where the type takes one.</summary>
        private static DsField ReadField(IDataReader reader)
        {
            // Worked cases: nvarchar with max_length 100 gives "nvarchar(50)", varchar with -1
            // gives "varchar(max)", decimal 18/2 gives "decimal(18,2)", datetime2 with scale 7
            // gives "datetime2(7)", and int stays "int".
            string dataType = reader["data_type"].ToString();
            int maxLength = Convert.ToInt32(reader["max_length"]);
            string precision = reader["precision"].ToString();
            string scale = reader["scale"].ToString();
            string size = string.Empty;
            if (SizedTypes.Contains(dataType))
                size = maxLength == -1 ? "max" : (dataType.StartsWith("n") ? maxLength / 2 : maxLength).ToString();
            else if (ScaledTypes.Contains(dataType))
                size = precision + "," + scale;
            else if (TimeTypes.Contains(dataType))
                size = scale;
            string type = dataType + (size == string.Empty ? "" : "(" + size + ")");
            // type and sourceType start out equal; the column name passes through DSValidColumn
            // while the type is kept as read.
            return new DsField
            {
                name = Default.DSValidColumn(reader["name"].ToString()),
                type = type,
                sourceType = type,
                size = size,
                precision = precision,
                scale = scale,
                isNull = Convert.ToBoolean(reader["is_nullable"]),
                isPk = Convert.ToInt32(reader["is_pk"]) == 1
            };
        }
    }
}
