/*
 * Reads table and column definitions from a MySQL catalog into a GenericRoot, skipping the
 * information_schema, sys, mysql and performance_schema schemas. A first query over
 * INFORMATION_SCHEMA.TABLES, optionally narrowed to one table, registers each table through
 * BaseMetaData.InsertTableInRoot. Only after that reader closes does a second pass query
 * INFORMATION_SCHEMA.COLUMNS per table on the same connection, because a MySqlConnection allows
 * one open reader at a time. Each column's size text is derived from precision, scale and maximum
 * length, mapped by DSCMySqlLoad.SetTypeToDW, and then BuildSelectCommandLine runs for every
 * table. Abort, cancellation and errors all return the root as filled so far, with errors reported
 * through RefreshControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using MySql.Data.MySqlClient;

namespace EvveRo.RENBELIX
{
    class DSCMySqlMetaData : BaseMetaData
    {

        /// <summary>
        /// Fills root with the tables and columns visible to root.ConnString. A blank or
        /// whitespace-only _tableName loads everything, "schema.table" matches one schema-qualified
        /// table, and a plain name matches that table in any schema, all compared in lower case.
        /// The same root instance is returned on every path.
        /// </summary>
        internal static GenericRoot GetMySqlMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                // An abort requested before the call leaves root untouched.
                if (RefreshControl.IsAbortProcess())
                {
                    return root;
                }

                string commandTables = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema')";
                string lastTableName = string.Empty;
                if (_tableName.Trim() != "")
                {
                    // Any dot switches to the schema-qualified comparison, e.g. "Sales.Orders" is
                    // matched against the lowercased CONCAT result "sales.orders".
                    if (_tableName.Split('.').Length > 1)
                    {
                        commandTables += " AND CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @_tableName";
                    }
                    else
                    {
                        commandTables += " AND LOWER(TABLE_NAME) = @_tableName";
                    }
                }

                using (MySqlConnection connTbls = new MySqlConnection(root.ConnString))
                {
                    try
                    {
                        connTbls.Open();
                    }
                    catch (Exception ed)
                    {
                        // A connection failure is shown to the user and returns root before any
                        // table is read.
                        RefreshControl.SetMessageResult(string.Format("[DS ERROR: MySql 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkitBase.LineNumber(47), ed.Message), true, Default.GetExceptionInformation(ed));
                        return root;
                    }
                    using (MySqlCommand cmdTables = new MySqlCommand(commandTables, connTbls))
                    {
                        // The parameter is always added with the lowercased filter, but only the
                        // filtered query text refers to it.
                        cmdTables.Parameters.Add(new MySqlParameter("@_tableName", MySqlDbType.VarChar, 400)).Value = _tableName.ToLower();
                        using (MySqlDataReader rsTables = cmdTables.ExecuteReader())
                        {
                            while (rsTables.Read())
                            {
                                DsTable table = new DsTable
                                {
                                    name = rsTables["TABLE_NAME"].ToString(),
                                    schema = rsTables["TABLE_SCHEMA"].ToString(),
                                    fields = new List<DsField>()
                                };
                                // Bracketed display name: schema "sales" and name "orders" give
                                // "[sales].[orders]", and an empty schema gives "[orders]".
                                table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                                // When root.PK is 1, tables whose display name contains
                                // "zpelvotor" in any case are left out of root, though they still
                                // update the status text below; otherwise lastTableName takes
                                // whatever InsertTableInRoot returns.
                                if (root.PK != 1 || (root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")))
                                {
                                    lastTableName = BaseMetaData.InsertTableInRoot(root, table);
                                }

                                // The status text is rebuilt only when the table title changes.
                                if (RefreshUIDisplay.DSTskTitleInf != table.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = table.showName;
                                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                }

                                try
                                {
                                    // Cancellation between rows returns root with the tables
                                    // inserted so far and no columns.
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                    return root;
                                }
                            }
                        }
                    }

                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    // The second pass starts after the tables reader is disposed, since the
                    // connection carries one open reader, and visits every table in root,
                    // including any present before this call.
                    if (root.tables.Count > 0)
                    {
                        foreach (KeyValuePair<string, DsTable> itemFields in root.tables)
                        {
                            using (MySqlCommand cmdFields = new MySqlCommand("", connTbls))
                            {
                                // With no filter every table becomes the current key; with a
                                // filter, lastTableName keeps its first-pass value, so only the
                                // table whose unbracketed display name equals it gets columns.
                                if (_tableName == string.Empty)
                                {
                                    lastTableName = DSToolkitBase.DSUnBracket(itemFields.Value.showName, false);
                                }

                                if (lastTableName == DSToolkitBase.DSUnBracket(itemFields.Value.showName, false))
                                {
                                    // @tablekey is compared with lowercased "schema.table", so
                                    // columns are found only when the key has that form.
                                    // MAX_LENGTH falls back from character length to octet length.
                                    commandTables = @"SELECT distinct
                                    c.column_name,
                                    c.data_type,
                                    c.column_key,
                                    COALESCE(c.character_maximum_length,c.character_octet_length) AS MAX_LENGTH,
                                    c.numeric_precision AS `PRECISION`,
                                    c.numeric_scale AS SCALE,
                                    c.is_nullable, 
                                    c.ordinal_position
                                FROM INFORMATION_SCHEMA.COLUMNS c
                                WHERE 
	                                LOWER(c.TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') AND
                                    CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @tablekey";
                                    cmdFields.CommandText = commandTables;
                                    DsTable table = itemFields.Value;

                                    cmdFields.Parameters.Add(new MySqlParameter("@tablekey", MySqlDbType.VarChar, 400)).Value = lastTableName;

                                    if (RefreshUIDisplay.DSTskTitleInf != table.showName)
                                    {
                                        RefreshUIDisplay.DSTskTitleInf = table.showName;
                                        RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                        RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                    }

                                    try
                                    {
                                        // Cancellation here returns root with columns loaded only
                                        // for earlier tables.
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception)
                                    {
                                        return root;
                                    }

                                    using (MySqlDataReader rsFields = cmdFields.ExecuteReader())
                                    {
                                        string charType = string.Empty;
                                        string stPrecision = "";
                                        string stScale = string.Empty;
                                        string stColumnName = string.Empty;

                                        while (rsFields.Read())
                                        {
                                            stColumnName = rsFields["column_name"].ToString();
                                            charType = string.Empty;

                                            stPrecision = rsFields["precision"].ToString().Trim();
                                            stScale = rsFields["scale"].ToString().Trim();

                                            // Size text: no precision and no scale uses the
                                            // maximum length (varchar(50) gives "50"); precision
                                            // with scale "0" uses the precision (precision 10
                                            // gives "10"); positive precision and scale give
                                            // "12,2" for decimal(12,2); any other mix, such as
                                            // precision 12 with no scale, leaves it empty.
                                            if (string.IsNullOrEmpty(stScale) && string.IsNullOrEmpty(stPrecision))
                                            {
                                                charType = rsFields["max_length"].ToString();
                                            }
                                            else if (!string.IsNullOrEmpty(stPrecision) && stScale == "0")
                                            {
                                                charType = stPrecision;
                                            }
                                            else if (!string.IsNullOrEmpty(stScale) && !string.IsNullOrEmpty(stPrecision) && int.Parse(stScale) > 0 && int.Parse(stPrecision) > 0)
                                            {
                                                charType = stPrecision + "," + stScale;
                                            }

                                            bool isDWDevice;
                                            // SetTypeToDW takes charType, stPrecision and stScale
                                            // by ref, so the values stored after it are whatever
                                            // it leaves. isPk is true only for a column_key of
                                            // "PRI" in any case, while "UNI", "MUL" or empty give
                                            // false.
                                            DsField field = new DsField
                                            {
                                                name = Default.DSValidColumn(stColumnName),
                                                type = DatabaseObjects.DSCMySqlLoad.SetTypeToDW(ref charType, ref stPrecision, ref stScale, out isDWDevice, rsFields["data_type"].ToString().Trim()),
                                                precision = stPrecision,
                                                scale = stScale,
                                                isPk = !string.IsNullOrEmpty(rsFields["column_key"].ToString()) ? rsFields["column_key"].ToString().ToUpper() == "PRI" : false
                                            };
                                            // The size is kept only when the mapped type contains
                                            // a parenthesis.
                                            field.size = field.type.Contains('(') ? charType : "";
                                            // The size is appended unless it is empty, the MySQL
                                            // type already has parentheses, or
                                            // DSCMapping.GetTypeWithoutSize says the type takes
                                            // none; e.g. "decimal" with "12,2" becomes
                                            // "decimal(12,2)".
                                            field.sourceType = rsFields["data_type"].ToString() + (charType != "" && !rsFields["data_type"].ToString().Contains("(") && !DatabaseObjects.DSCMapping.GetTypeWithoutSize(rsFields["data_type"].ToString()) ? "(" + charType + ")" : "");

                                            // A primary-key row replaces an earlier field of the
                                            // same lowercased, unbracketed name so the key flag is
                                            // kept; every other row is appended even if its name
                                            // repeats.
                                            if (field.isPk && table.fields.Exists(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(field.name))))
                                            {
                                                table.fields[table.fields.FindIndex(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(field.name)))] = field;
                                            }
                                            else
                                            {
                                                table.fields.Add(field);
                                            }
                                        }
                                    }
                                }

                                // The select statement is built for every table, whether or not
                                // its columns were loaded in this pass.
                                root = BuildSelectCommandLine(root, itemFields.Key);
                                root.tables[itemFields.Key].statement = root.tables[itemFields.Key].statement;
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Any unexpected failure is logged and shown, and root is returned with what was
                // loaded before it.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber(176) + "] - " + er.Message, Default.GetExceptionInformation(er), DSConstantArea.ETLExecutableName);
                RefreshControl.SetMessageResult(string.Format("[DS ERROR: MySql 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}", DSToolkitBase.LineNumber(177), er.Message), true, Default.GetExceptionInformation(er));
            }

            return root;
        }

    }
}
