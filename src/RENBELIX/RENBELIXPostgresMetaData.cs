/*
 * Reads PostgreSQL table and view metadata into a GenericRoot and fills the selected tables with
 * their column definitions. GetPostgresMetaData lists objects from INFORMATION_SCHEMA.TABLES
 * outside the two system schemas, optionally narrowed to one name, and inserts each one through
 * InsertTableInRoot. It then walks root.tables on the same connection to read columns and a
 * primary-key flag, maps types with RENBELIXPostgresLoad.SetTypeToDW and has BaseMetaData build
 * each select statement. A failure on a single row or column is logged and skipped, while other
 * failures are logged and reported to the user. Progress goes to RefreshUIDisplay, and
 * Default.cancelToken is checked throughout.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace EvveRo.RENBELIX
{
    internal class RENBELIXPostgresMetaData : BaseMetaData
    {
        /// <summary>
        /// Get postgres with the structure
        /// </summary>
        /// <returns>Converntion Root (json) with the Postgres structure</returns>
        internal static GenericRoot GetPostgresMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                // An aborted process returns root before any connection is opened.
                if(RefreshControl.IsAbortProcess())
                    return root;

                // INFORMATION_SCHEMA.TABLES returns base tables and views alike, minus the
                // information_schema and pg_catalog schemas, compared in lower case.
                var sqlCommand = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) <> 'information_schema' AND LOWER(TABLE_SCHEMA) <> 'pg_catalog'";

                string sourceTableName = string.Empty;
                // A blank _tableName lists everything. Otherwise "public.orders" has two parts and
                // is compared with schema.name, while "orders" is compared with the name alone and
                // may match that name in several schemas; both forms compare lower-cased text.
                if (_tableName.Trim().Equals(string.Empty) == false)
                {
                    var tableObj = _tableName.Split('.');
                    if (tableObj.Length > 1)
                    {
                        sqlCommand += " AND LOWER(TABLE_SCHEMA) || '.' || LOWER(TABLE_NAME) = @_tableName";
                    }
                    else
                    {
                        sqlCommand += " AND LOWER(TABLE_NAME) = @_tableName";
                    }
                }

                // Disposing the connection at the end of the using block also covers the early
                // returns for cancellation below.
                using (var sqlconn = new NpgsqlConnection(root.ConnString))
                {
                    try
                    {
                        sqlconn.Open();
                    }
                    catch (Exception ex)
                    {
                        // A failed open is reported to the user and root is returned unchanged,
                        // without reaching the outer catch.
                        RefreshControl.SetMessageResult(
                            string.Format(
                            // Keep the 'consistent code' together with its line on the same line
                                    "[DS ERROR: Postgres 0404,{0}" + "] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}"
                                    , DSToolkitBase.LineNumber(47).ToString(), ex.Message), true, Default.GetExceptionInformation(ex));
                        return root;
                    }
                    
                    var sqlCmd = new NpgsqlCommand(sqlCommand, sqlconn);

                    NpgsqlParameter param;
                    // The @_tableName parameter is added even when no filter was appended. Its
                    // value is lower-cased to match the LOWER() comparisons.
                    param = new NpgsqlParameter
                    {
                        ParameterName = "@_tableName",
                        DbType = DbType.String,
                        Value = _tableName.ToLower()
                    };
                    sqlCmd.Parameters.Add(param);
                    var dataReader = sqlCmd.ExecuteReader();
                    
                    while (dataReader.Read())
                    {
                        // Each listed row becomes a DsTable with an empty field list; its columns
                        // come from the second pass.
                        DsTable newTable = new DsTable
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()

                        };
                        // An error while inserting one row is logged with the table name and that
                        // row is skipped, so the listing continues with the next one.
                        try
                        {
                            // showName brackets each part, so schema public and name orders give
                            // "[public].[orders]".
                            newTable.showName = string.IsNullOrEmpty(newTable.schema) ? "[" + newTable.name + "]" : "[" + newTable.schema + "].[" + newTable.name + "]";
                            // When root.PK is 1, tables whose name contains "zpelvotor" are not
                            // added to root.
                            if (root.PK != 1 || (root.PK == 1 && !newTable.showName.ToLower().Contains("zpelvotor")))
                                sourceTableName = InsertTableInRoot(root, newTable);

                            // Progress text is updated only when showName differs from the current
                            // title.
                            if (RefreshUIDisplay.DSTskTitleInf != newTable.showName)
                            {
                                RefreshUIDisplay.DSTskTitleInf = newTable.showName;
                                RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                            }
                            
                            try
                            {
                                // Cancellation is checked once per listed row. A cancelled run
                                // returns root with the tables inserted so far and no columns.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception)
                            {
                                return root;
                            }
                        }
                        catch (Exception ex)
                        {
                            Default.DSUtilLog(
                                string.Format(
                                // Keep the 'consistent code' together with its line on the same line
                                "[DS ERROR: GetPostgresMetaData line: {0}, table: {1}] - "
                                , DSToolkitBase.LineNumber(91), newTable.name) + ex.Message,
                                Default.GetExceptionInformation(ex));
                        }
                    }
                    // The list reader is closed and the event line cleared before the per-table
                    // column commands run on the same connection.
                    dataReader.Close();
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    if (root.tables.Count > 0)
                    {
                        foreach (var table in root.tables)
                        {
                            // Without a filter, sourceTableName is set to each entry's own
                            // unbracketed name, so every entry in root.tables gets columns. With a
                            // filter, only the matching entry does.
                            if (_tableName == string.Empty)
                                sourceTableName = DSToolkitBase.DSUnBracket(table.Value.showName);
                            if (sourceTableName == DSToolkitBase.DSUnBracket(table.Value.showName))
                            {
                                // Columns come from INFORMATION_SCHEMA.columns for one
                                // schema.table key; udt_name is used as the type, and the
                                // character length falls back to the octet length. primary_key is
                                // the bool_or of name matches over the key columns of PRIMARY KEY
                                // constraints on a table with the same catalog and name. It is
                                // true for a key column, false for another column, and null when
                                // no such constraint exists.
                                sqlCommand = @"SELECT 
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
                                NpgsqlCommand columnCmd = null;
                                var tableN = table.Value;
                                columnCmd = new NpgsqlCommand(sqlCommand, sqlconn);
                                
                                if (RefreshUIDisplay.DSTskTitleInf != tableN.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = tableN.showName;
                                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                }
                                // A cancellation check before each column query can leave earlier
                                // tables filled and later ones empty.
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                    return root;
                                }
                                
                                // The key is the entry's unbracketed showName, which the query
                                // compares with LOWER(schema) || '.' || LOWER(name).
                                param = new NpgsqlParameter
                                {
                                    ParameterName = "@tableshowname",
                                    DbType = DbType.String,
                                    Value = DSToolkitBase.DSUnBracket(tableN.showName)
                                };
                                columnCmd.Parameters.Add(param);
                                NpgsqlDataReader dataReaderTb = columnCmd.ExecuteReader();
                                string columnMaxLen = string.Empty;
                                string columnPrecision = "";
                                string columnScale = string.Empty;
                                string name = string.Empty;
                                while (dataReaderTb.Read())
                                {
                                    name = dataReaderTb["column_name"].ToString();
                                    // columnMaxLen is cleared for every column, so a type matching
                                    // none of the branches below ends with an empty size. A
                                    // varchar with no precision or scale and max_length 100 gives
                                    // "100", precision 32 with scale 0 gives "32", and numeric
                                    // with precision 12 and scale 2 gives "12,2".
                                    columnMaxLen = string.Empty;
                                    try
                                    {
                                        columnPrecision = dataReaderTb["precision"].ToString().Trim();
                                        columnScale = dataReaderTb["scale"].ToString().Trim();
                                        if (string.IsNullOrEmpty(columnScale) && string.IsNullOrEmpty(columnPrecision))
                                        {
                                            columnMaxLen = dataReaderTb["max_length"].ToString();
                                        }
                                        else if (!string.IsNullOrEmpty(columnPrecision) && columnScale == "0")
                                        {
                                            columnMaxLen = columnPrecision;
                                        }
                                        else if (!string.IsNullOrEmpty(columnScale) && !string.IsNullOrEmpty(columnPrecision) && int.Parse(columnScale) > 0 && int.Parse(columnPrecision) > 0)
                                        {
                                            columnMaxLen = columnPrecision + "," + columnScale;
                                        }
                                        string dataTypeNotFull = dataReaderTb["data_type"] != null ? dataReaderTb["data_type"].ToString().Trim() : "";
                                        // SetTypeToDW receives the size, precision and scale by
                                        // ref and may change them before precision and scale are
                                        // stored, because the initializer runs in written order.
                                        // isPk is true only when primary_key is non-null and true;
                                        // a null reads as an empty string and gives false.
                                        var newColumn = new DsField
                                        {
                                            name = Default.DSValidColumn(name),
                                            type = RENBELIXPostgresLoad.SetTypeToDW(ref columnMaxLen, ref columnPrecision, ref columnScale, out var isDefault, dataTypeNotFull),
                                            precision = columnPrecision,
                                            scale = columnScale,
                                            isPk = !string.IsNullOrEmpty(dataReaderTb["primary_key"].ToString()) && (bool)dataReaderTb["primary_key"],
                                        };
                                        // size is the derived length only when the mapped type
                                        // contains a parenthesis, and empty otherwise.
                                        newColumn.size = newColumn.type.Contains('(') ? columnMaxLen : "";
                                        // sourceType appends the length in parentheses unless the
                                        // length is "-1" or empty or DSCMapping.GetTypeWithoutSize
                                        // returns true for the mapped type, so varchar with 100
                                        // gives "varchar(100)".
                                        newColumn.sourceType = dataTypeNotFull + ((columnMaxLen != "-1" && columnMaxLen != "" && !DSCMapping.GetTypeWithoutSize(newColumn.type)) ? "(" + columnMaxLen + ")" : "");
                                        // A key column whose name already exists, compared after
                                        // DSLowerUnBracket, replaces that field; every other
                                        // column is appended.
                                        if (newColumn.isPk && tableN.fields.Exists(f => (DSToolkitBase.DSLowerUnBracket(f.name)).Equals(DSToolkitBase.DSLowerUnBracket(newColumn.name))))
                                        {   
                                            tableN.fields[tableN.fields.FindIndex(f => (DSToolkitBase.DSLowerUnBracket(f.name)).Equals(DSToolkitBase.DSLowerUnBracket(newColumn.name)))] = newColumn;
                                        }
                                        else
                                        {
                                            tableN.fields.Add(newColumn);
                                        }
                                        // Cancellation is also checked per column. Its exception
                                        // is caught right here, so a cancelled run returns root
                                        // rather than reaching the per-column catch.
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch (Exception)
                                        {
                                            return root;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other error on one column is logged with the table
                                        // and column names, and only that column is left out; the
                                        // reader moves on to the next row.
                                        Default.DSUtilLog(
                                            string.Format(
                                            // Keep the 'consistent code' together with its line on the same line
                                            "[DS ERROR: GetPostgresMetaData line: {0}, table: {1}, column: {2}] - "
                                            , DSToolkitBase.LineNumber(189), tableN.name, name) + ex.Message,
                                            Default.GetExceptionInformation(ex));
                                    }
                                }

                                dataReaderTb.Close();
                                // After the reader closes, BaseMetaData.BuildSelectCommandLine
                                // receives root and this entry's key, and its result replaces
                                // root.
                                root = BaseMetaData.BuildSelectCommandLine(root, table.Key);
                                root.tables[table.Key].statement = root.tables[table.Key].statement;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-row and per-column handlers, such as a failing query, are
                // logged and shown to the user, and root is returned with whatever was loaded
                // before the failure.
                Default.DSUtilLog(
                    string.Format(
                    // Keep the 'consistent code' together with its line on the same line
                    "[DS ERROR: ERL {0},Postgres] - "
                    , DSToolkitBase.LineNumber(202) ) + ex.Message, Default.GetExceptionInformation(ex));

                RefreshControl.SetMessageResult(
                    string.Format(
                        // Keep the 'consistent code' together with its line on the same line
                                "[DS ERROR: Postgres 0403,{0}" + "] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}"
                                , DSToolkitBase.LineNumber(203), ex.Message), true, Default.GetExceptionInformation(ex));
            }
            return root;
        }
    }
}
