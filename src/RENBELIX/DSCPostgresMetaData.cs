using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.DSCMapping;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DSSocket;
using ds.tools.lib;
using static ds.tools.lib.DSLog;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshUIDisplay;
using System.Data;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX
{
    internal class DSCPostgresMetaData : BaseMetaData
    {
        /// <summary>
        /// Fills root with PostgreSQL tables and views and their columns. Matching is on lowercased
        /// names: "schema.table" matches both parts, a bare name matches the table under any
        /// schema, and blank means everything. Every path returns root, and errors are logged or
        /// reported rather than thrown.
        /// </summary>
        internal static GenericRoot GetPostgresMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                if (IsAbortProcess())
                    return root;

                // INFORMATION_SCHEMA.TABLES also lists views, so views are mapped like tables.
                // Only the two system schemas are excluded.
                var selectQuery = $@"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) <> 'information_schema' AND LOWER(TABLE_SCHEMA) <> 'pg_catalog'";
                var tablenameorigin = string.Empty;
                if (_tableName.Trim() != "")
                {
                    // E.g. "Sales.Orders" is bound as "sales.orders" and matched against the
                    // lowercased schema and name.
                    if (_tableName.Split('.').Length > 1)
                        selectQuery = selectQuery + " AND LOWER(TABLE_SCHEMA) || '.' || LOWER(TABLE_NAME) = @_tableName";
                    else
                        selectQuery = selectQuery + " AND LOWER(TABLE_NAME) = @_tableName";
                }

                using (var conn = new NpgsqlConnection(root.ConnString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        SetMessageResult($"[DS ERROR: Postgres 0404,{LineNumber()}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {ex.Message}", true);
                        return root;
                    }
                    var cmd = new NpgsqlCommand(selectQuery, conn);
                    // Added even when no filter is in the query.
                    cmd.Parameters.Add(new NpgsqlParameter { ParameterName = "@_tableName", DbType = DbType.String, Value = _tableName.ToLower() });
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        var table = new DsTable
                        {
                            name = reader["TABLE_NAME"].ToString(),
                            schema = reader["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };
                        try
                        {
                            table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                            InsertObjectDataSouce(DSInstanceControl.RunIDInstance_Old, 5, 1, "0", "0", "Mapping table " + table.showName + ")", DSInstanceControl.DSProcessRunID, DataWarehouse.WritingDevicePK);
                            // When root.PK is 1, objects whose bracketed name contains "zpelvotor"
                            // in any case are not added.
                            if (root.PK != 1 || (root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")))
                            {
                                tablenameorigin = InsertTableInRoot(root, table);
                            }

                            if (DSTskTitleInf != table.showName)
                            {
                                DSTskTitleInf = table.showName;
                                DSTskEvTbLine = DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + DSTskTitleInf;
                                DSTskEvTbLine = $"Reading information from table {DSTskTitleInf} structures...";
                            }

                            try
                            {
                                // A cancel here returns the tables added so far, with no columns.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (OperationCanceledException)
                            {
                                return root;
                            }
                        }
                        catch (Exception exc)
                        {
                            Default.DSUtilLog($"[DS ERROR: GetPostgresMetaData line: {LineNumber()}, table: {table.name}] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, bDebug_on);
                        }
                    }
                    reader.Close();

                    DSTskEvTbLine = string.Empty;

                    if (root.tables.Count > 0)
                    {
                        foreach (var tablesroot in root.tables)
                        {
                            // With no filter every entry qualifies, so the key is reset to each
                            // entry's own name.
                            if (_tableName == string.Empty || (_tableName.Split('.').Length == 1 && tablesroot.Value.name.ToLower() == _tableName.ToLower())) tablenameorigin = DSUnBracket(tablesroot.Value.showName);

                            // Unlike the Oracle reader there is no early exit, so every entry
                            // matching the key is read.
                            if (tablenameorigin == DSUnBracket(tablesroot.Value.showName))
                            {
                                selectQuery = @"SELECT 
                                    c.dtd_identifier as object_id, c.column_name, c.udt_name as data_type, 
                                    COALESCE(c.character_maximum_length,c.character_octet_length) as max_length,
                                    c.numeric_precision as precision, c.numeric_scale as scale,c.is_nullable, 
                                    c.ordinal_position as column_id 
												,(SELECT bool_or(kcu.column_name = c.column_name) 
												FROM information_schema.table_constraints tco  
                                JOIN information_schema.key_column_usage kcu on 
                                    kcu.constraint_name = tco.constraint_name 
                                    and kcu.constraint_schema = tco.constraint_schema 
                                    and kcu.constraint_name = tco.constraint_name
											WHERE tco.table_catalog = c.table_catalog 
												AND tco.table_name = c.table_name 
												AND tco.constraint_type = 'PRIMARY KEY') as primary_key
	                            FROM INFORMATION_SCHEMA.columns c
                                WHERE 
	                                LOWER(c.table_schema) <> 'information_schema'
                                    AND LOWER(c.table_schema) <> 'pg_catalog' AND
                                    LOWER(c.table_schema) || '.' || LOWER(c.table_name) = @tableshowname";

                                NpgsqlCommand cmd2 = null;
                                var table = tablesroot.Value;
                                // The query above yields one row per column. It returns udt_name
                                // as data_type, character length falling back to octet length, and
                                // primary_key as a boolean from a subquery that is null when no
                                // row matches.
                                cmd2 = new NpgsqlCommand(selectQuery, conn);

                                if (DSTskTitleInf != table.showName)
                                {
                                    DSTskTitleInf = table.showName;
                                    DSTskEvTbLine = DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + DSTskTitleInf;
                                    DSTskEvTbLine = $"Reading information from table {DSTskTitleInf} structures...";
                                }

                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (OperationCanceledException)
                                {
                                    return root;
                                }

                                // Bound per table with the lowercased unbracketed showName and
                                // compared with the lowercased "schema.table".
                                var pschemaTable = new NpgsqlParameter { ParameterName = "@tableshowname", DbType = DbType.String, Value = DSUnBracket(table.showName).ToLower() };
                                cmd2.Parameters.Add(pschemaTable);
                                var readerfields = cmd2.ExecuteReader();
                                // Declared outside the loop; clen is cleared for each row, so a
                                // column with no size (e.g. float8: precision, no scale) takes none.
                                string clen = string.Empty, cPrecision = "", cScale = string.Empty, result = string.Empty;

                                while (readerfields.Read())
                                {
                                    result = readerfields["column_name"].ToString().Trim();
                                    clen = string.Empty;
                                    try
                                    {
                                        cPrecision = readerfields["precision"].ToString().Trim();
                                        cScale = readerfields["scale"].ToString().Trim();
                                        // varchar(50) has neither precision nor scale and takes
                                        // "50". numeric(12,2) gives "12,2". int4 reports precision
                                        // 32 and scale 0, giving "32".
                                        if (string.IsNullOrEmpty(cScale) && string.IsNullOrEmpty(cPrecision))
                                        {
                                            clen = readerfields["max_length"].ToString();
                                        }
                                        else if (!string.IsNullOrEmpty(cPrecision) && cScale == "0")
                                        {
                                            clen = cPrecision;
                                        }
                                        else if (!string.IsNullOrEmpty(cScale) && !string.IsNullOrEmpty(cPrecision) && int.Parse(cScale) > 0 && int.Parse(cPrecision) > 0)
                                        {
                                            clen = cPrecision + "," + cScale;
                                        }
                                        string sourceType = readerfields["data_type"] != null ? readerfields["data_type"].ToString().Trim() : "";
                                        // SetTypeToDW takes clen, precision and scale by ref, so
                                        // the fields after it store the mapped values.
                                        var field = new DsField
                                        {
                                            name = Default.DSValidColumn(result),
                                            type = DatabaseObjects.RENBELIXPostgresLoad.SetTypeToDW(ref clen, ref cPrecision, ref cScale, out var def, sourceType),
                                            precision = cPrecision,
                                            scale = cScale,
                                            isPk = !string.IsNullOrEmpty(readerfields["primary_key"].ToString()) && (bool)readerfields["primary_key"]
                                        };
                                        // Empty, not "0", when the mapped type has no parentheses.
                                        field.size = field.type.Contains('(') ? clen : "";
                                        // Appends "(clen)" only when clen is neither "-1" nor
                                        // empty and GetTypeWithoutSize is false for the mapped
                                        // type. E.g. varchar with 50 gives "varchar(50)".
                                        field.sourceType = sourceType + (clen != "-1" && clen != "" && !GetTypeWithoutSize(field.type) ? "(" + clen + ")" : "");
                                        // A key row replaces an earlier field with the same
                                        // lowercased unbracketed name. Other rows are appended.
                                        if (field.isPk && table.fields.Exists(f => DSLowerUnBracket(f.name).Equals(DSLowerUnBracket(field.name))))
                                            table.fields[table.fields.FindIndex(f => DSLowerUnBracket(f.name).Equals(DSLowerUnBracket(field.name)))] = field;
                                        else
                                            table.fields.Add(field);

                                        try
                                        {
                                            // Checked after each column, so a cancel can leave a
                                            // table with only some fields and no statement.
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch (OperationCanceledException)
                                        {
                                            return root;
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // Only the failing column is skipped, and later columns
                                        // are still read.
                                        Default.DSUtilLog($"[DS ERROR: GetPostgresMetaData line: {LineNumber()}, table: {table.name}, column: {result}] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, bDebug_on);
                                    }
                                }
                                readerfields.Close();
                                root = BuildSelectCommandLine(root, tablesroot.Key);
                                root.tables[tablesroot.Key].statement = root.tables[tablesroot.Key].statement;
                            }
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                Default.DSUtilLog("[DS ERROR: ERL " + LineNumber().ToString() + ",Postgres] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, bDebug_on);
                // Shown to the user, and root is returned as far as it was filled.
                SetMessageResult($"[DS ERROR: Postgres 0403,{LineNumber()}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {exc.Message}", true);
            }

            return root;
        }
    }
}
