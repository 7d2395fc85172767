/*
 * Reads table, view and column metadata from an ODBC data source into a GenericRoot, then writes a
 * SELECT statement for each table. GetOdbcMetaData opens the connection with a timeout and checks
 * the driver name (IsOracle) and server version (IsMongoDb). These checks decide which schema
 * restrictions are used and whether names are passed through Default.DSValidColumn. Tables and
 * views are added through InsertTableInRoot, and their columns are then filled from the "Columns"
 * schema. BuildSelectCommandLineODBC and JoinnigFieldsODBC then turn each table's fields into
 * table.statement. Most errors are logged and merged into RefreshControl messages instead of being
 * thrown, and cancellation returns the partly filled root.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// All members are static and share no state except the root passed between them;
    /// InsertTableInRoot and LineNumber are not declared here, so they come from BaseMetaData.
    /// </summary>
    class RENBELIXOdbcMetaData : BaseMetaData
    {
        /// <summary>
        /// Fills root with tables, views and their columns, optionally for just one table, and
        /// returns root. An empty _tableName means every table. The same root comes back unchanged
        /// if an abort is pending, the connection cannot be opened, or the driver checks throw.
        /// </summary>
        public static GenericRoot GetOdbcMetaData(GenericRoot root, string _tableName)
        {
            // Abort is only checked here; later cancellation is detected through
            // Default.cancelToken instead.
            if (RefreshControl.IsAbortProcess())
                return root;

            // These are the column names of the ODBC "Tables" and "Views" schema tables, used to
            // read each row's name and schema.
            string tableNameColum = "TABLE_NAME";
            string schemaColum = "TABLE_SCHEM";
            // When Flgmark is true, names go through Default.DSValidColumn; IsMongoDb turns it
            // false for some servers so raw names are kept.
            bool Flgmark = true, isOracle = false;
            string[] splitedSchemaTable;
            // tableDown is the bare table name, used as the TABLE_NAME restriction and to pick
            // which root entries get columns.
            string tableDown = _tableName;
            string asstring = "";

            try
            {
                // The alias only prefixes log text, so a failure reading it leaves the prefix
                // empty instead of stopping the load.
                try
                {
                    asstring = root.alias + " - ";
                }
                catch { }
                if (_tableName != string.Empty)
                {
                    // Only the part after the first dot is kept: "dbo.Orders" gives "Orders",
                    // "a.b.c" gives "b", and a name without a dot stays whole.
                    splitedSchemaTable = _tableName.Split('.');
                    tableDown = ((splitedSchemaTable.Length <= 1) ? splitedSchemaTable[0] : splitedSchemaTable[1]);
                }

                // The same builder is passed to every StoreLog call and is never cleared, so each
                // call writes out all dumps gathered so far.
                StringBuilder logSb = new StringBuilder();
                using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(root.ConnString))
                {
                    try
                    {
                        // The timeout is raised to DSDatasource.Timeout only when a nonzero value
                        // is below it; zero, which means no limit for ODBC, is left as is.
                        if (con.ConnectionTimeout != 0 && con.ConnectionTimeout < DSDatasource.Timeout)
                            con.ConnectionTimeout = DSDatasource.Timeout;
                        DSCODBCLoad.OpenWithTimeout(con, DSDatasource.Timeout);
                    }
                    catch (Exception ex)
                    {
                        // The user message keeps the literal <Alias> token, while the log entry
                        // gets the real alias prefix from asstring.
                        RefreshControl.SetMessageResult(string.Format("[DS ERROR: ODBC 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", LineNumber(), ex.Message), true);
                        Default.DSUtilLog(string.Format("[DS ERROR: ODBC 0404,{0}] There was an error communicating with the data source{1}", LineNumber(), asstring), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                        return root;
                    }
                    try
                    {
                        // Flgmark comes from the server version and isOracle from the driver name;
                        // if either property read throws, the load stops and root is returned as
                        // is.
                        Flgmark = IsMongoDb(Flgmark, con);
                        isOracle = IsOracle(con);
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog(string.Format("[DS ERROR: ODBC 0804,{0}] Failed to construct Odbc Connection object the data source{1}", LineNumber(), asstring), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                        return root;
                    }

                    // In restrict, index 1 is the schema (owner) filter and index 2 the table
                    // name. The array starts with four slots, and the catch blocks shrink it to
                    // three when the driver rejects that count.
                    DataTable tableStruct = null;
                    string[] restrict = new string[4];
                    // The loop runs at most twice. If the error mentions "Tables" while four slots
                    // are used, restrict becomes a fresh empty three-slot array and the attempt
                    // repeats; every other path breaks out.
                    do
                    {
                        // On Oracle the listing is filtered by owner root.user when set, and by
                        // table name only when one was requested; both are set again because the
                        // retry array starts empty.
                        if (isOracle)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(root.user))
                                    restrict[1] = root.user;
                                if (_tableName != "")
                                    restrict[2] = tableDown;
                                tableStruct = con.GetSchema("Tables", restrict);
                                break;
                            }
                            catch(Exception ex)
                            {
                                // An error text naming "Tables" while four slots are used is
                                // treated as a rejected restriction count, so the next pass uses
                                // three.
                                if (ex.Message.Contains("Tables") && restrict.Count()==4)
                                {
                                    restrict = new string[3];
                                }
                                else
                                {
                                    // Any other error is logged and the listing falls back to all
                                    // tables with no restrictions.
                                    Default.DSUtilLog(string.Format("[DS ERROR: ODBC 0904,{0}] Failed to construct Odbc Connection object the data source{1}", LineNumber(), asstring), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                    tableStruct = con.GetSchema("Tables");
                                    break;
                                }
                            }
                            continue;
                        }
                        try
                        {
                            // Other drivers get no owner filter on the first try; with no table
                            // requested, the full listing is fetched without restrictions.
                            if (_tableName == "")
                                tableStruct = con.GetSchema("Tables");
                            else
                            {
                                restrict[2] = tableDown;
                                tableStruct = con.GetSchema("Tables", restrict);
                            }
                            break;
                        }
                        catch(Exception ex)
                        {
                            if (ex.Message.Contains("Tables") && restrict.Count() == 4)
                            {
                                restrict = new string[3];
                            }
                            else
                            {
                                // On a second failure the user is added as owner filter for one
                                // more attempt; if that also throws, the unrestricted listing is
                                // used.
                                Default.DSUtilLog(string.Format("[DS ERROR: ODBC 0904,{0}] Failed to construct Odbc Connection object the data source{1}", LineNumber(), asstring), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                try
                                {
                                    if (!string.IsNullOrEmpty(root.user))
                                        restrict[1] = root.user;
                                    if (_tableName != "")
                                        restrict[2] = tableDown;
                                    tableStruct = con.GetSchema("Tables", restrict);
                                }
                                catch (Exception ex2)
                                {
                                    Default.DSUtilLog(string.Format("[DS ERROR: ODBC 0904,{0}] Failed to construct Odbc Connection object the data source{1}", LineNumber(), asstring), Default.GetExceptionInformation(ex2).ToString(), Default.gAppCnstETLProdNam, 1, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);
                                    tableStruct = con.GetSchema("Tables");
                                }
                                break;
                            }
                        }
                    } while(true);

                    // Each row becomes a DsTable with an empty field list. Rows whose second
                    // column, TABLE_SCHEM in the ODBC layout, is sys or system are skipped.
                    foreach (DataRow row in tableStruct.Rows)
                    {
                        try
                        {
                            if (row.ItemArray[1].ToString().ToLower() == "sys" || row.ItemArray[1].ToString().ToLower() == "system")
                            {
                                continue;
                            }
                            DsTable table = new DsTable
                            {
                                name = row[tableNameColum].ToString().Trim()
                            };
                            // Drivers without a TABLE_SCHEM column leave schema null, so showName
                            // is just the name.
                            if (tableStruct.Columns.Contains(schemaColum))
                            {
                                table.schema = row[schemaColum].ToString().Trim();
                            }

                            // showName is schema.name, or only the name without a schema; with
                            // Flgmark each part is validated separately, so schema "s" and name
                            // "t" give DSValidColumn("s") + "." + DSValidColumn("t").
                            table.fields = new List<DsField>();
                            // preserve mongo db case sensitiveness
                            table.showName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? (Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name)) : (table.schema + "." + table.name));
                            // Cancellation returns root with the tables added so far, skipping
                            // views, columns and statements.
                            try
                            {
                                var cancelToken = Default.cancelToken.Token;
                                cancelToken.ThrowIfCancellationRequested();
                            }
                            catch (Exception ex)
                            {
                                return root;
                            }
                            if (DSLog.bDebug_Mapping)
                                Default.DSDebugMode("                - " + table.showName);
                            // The key returned by InsertTableInRoot is not used further here.
                            string newKey = InsertTableInRoot(root, table);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one row is logged and merged into the message result,
                            // and the loop moves on to the next row.
                            string msg = string.Format("[DS ERROR: ODBC 0510 {0}] - {1}", LineNumber(), ex.Message);
                            Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                            RefreshControl.MergeMessageResult(msg, true);
                        }
                    }

                    // Views reuse the restrict array left by the table pass, so the slot count
                    // chosen there carries over, and on Oracle the owner and name are set again.
                    DataTable viewStruct = null;
                    try
                    {
                        if (isOracle)
                        {
                            if (!string.IsNullOrEmpty(root.user))
                                restrict[1] = root.user;
                            if (_tableName != "")
                                restrict[2] = tableDown;
                            viewStruct = con.GetSchema("Views", restrict);
                        }
                        else if (_tableName == "")
                            viewStruct = con.GetSchema("Views");
                        else
                        {
                            restrict[2] = tableDown;
                            viewStruct = con.GetSchema("Views", restrict);
                        }

                        foreach (DataRow row in viewStruct.Rows)
                        {
                            try
                            {
                                // View rows skip sys and information_schema, while the table pass
                                // skips sys and system.
                                if (row.ItemArray[1].ToString().ToLower() == "sys" || row.ItemArray[1].ToString().ToLower() == "information_schema")
                                {
                                    continue;
                                }
                                DsTable table = new DsTable
                                {
                                    name = row[tableNameColum].ToString().Trim()
                                };
                                if (tableStruct.Columns.Contains(schemaColum))
                                {
                                    table.schema = row[schemaColum].ToString().Trim();
                                }

                                table.fields = new List<DsField>();
                                table.showName = string.IsNullOrEmpty(table.schema) ? (Flgmark ? Default.DSValidColumn(table.name) : table.name) : (Flgmark ? (Default.DSValidColumn(table.schema) + "." + Default.DSValidColumn(table.name)) : (table.schema + "." + table.name));
                                try
                                {
                                    var cancelToken = Default.cancelToken.Token;
                                    cancelToken.ThrowIfCancellationRequested();
                                }
                                catch (Exception ex)
                                {
                                    return root;
                                }
                                if (DSLog.bDebug_Mapping)
                                    Default.DSDebugMode("                - " + table.showName);
                                string newKey = InsertTableInRoot(root, table);
                            }
                            catch (Exception ex)
                            {
                                string msg = string.Format("[DS ERROR: ODBC 0511 {0}] - {1}", LineNumber(), ex.Message);
                                Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                                RefreshControl.MergeMessageResult(msg, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to fetch or walk the views is logged once, and the tables
                        // already gathered are kept.
                        string msg = string.Format("[DS ERROR: ODBC 0512 {0}] - {1}", LineNumber(), ex.Message);
                        Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                        RefreshControl.MergeMessageResult(msg, true);
                    }

                    // steping inside each table in theroot
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    // Clears the status lines shown by the UI before the column pass starts.
                    RefreshUIDisplay.DSTskTitleInf = string.Empty;
                    // loopTblPercent and the three ints are passed by ref to SetOdbcTypeToDW and
                    // reused for every column.
                    string loopTblPercent = string.Empty;
                    int precicion = 0, scale = 0, size = 0;
                    // Flgmark is checked again; IsMongoDb returns the value passed in unless the
                    // version matches, so a normal result stays unchanged.
                    Flgmark = IsMongoDb(Flgmark, con);
                    // Walks every entry in root.tables. With no table requested, tableDown is set
                    // to each entry's name so all are loaded; otherwise only entries whose name
                    // equals tableDown get columns.
                    foreach (KeyValuePair<string, DsTable> entryTable in root.tables)
                    {
                        try
                        {
                            if (_tableName == string.Empty) tableDown = entryTable.Value.name;
                            try
                            {
                                if (tableDown == entryTable.Value.name)
                                {
                                    // Columns are requested by table name only, with catalog and
                                    // schema left null.
                                    DataTable dt = con.GetSchema("Columns", new String[] { null, null, tableDown });
                                    foreach (DataRow r in dt.Rows)
                                    {
                                        try
                                        {
                                            DsField column = new DsField();
                                            column.name = Flgmark ? Default.DSValidColumn(r["COLUMN_NAME"].ToString().Trim()) : r["COLUMN_NAME"].ToString().Trim(); //Modified to handle one 'COLUMN_NAME' 2009-04-21
                                            // Size comes from COLUMN_SIZE, else PRECISION, else
                                            // "255"; precision comes from BUFFER_LENGTH, else
                                            // LENGTH, else "0".
                                            column.size = (dt.Columns.Contains("COLUMN_SIZE") ? r["COLUMN_SIZE"].ToString() : (dt.Columns.Contains("PRECISION") ? r["PRECISION"].ToString() : "255"));
                                            column.precision = (dt.Columns.Contains("BUFFER_LENGTH") ? r["BUFFER_LENGTH"].ToString() : (dt.Columns.Contains("LENGTH") ? r["LENGTH"].ToString() : "0"));
                                            // Scale comes from DECIMAL_DIGITS, else SCALE, else
                                            // "0"; a DBNull value reads as an empty string and
                                            // falls through to the next choice.
                                            if (dt.Columns.Contains("DECIMAL_DIGITS") && !string.IsNullOrEmpty(r["DECIMAL_DIGITS"].ToString()))
                                                column.scale = r["DECIMAL_DIGITS"].ToString();
                                            else if (dt.Columns.Contains("SCALE") && !string.IsNullOrEmpty(r["SCALE"].ToString()))
                                                column.scale = r["SCALE"].ToString();
                                            else
                                                column.scale = "0";
                                            column.sourceType = r["TYPE_NAME"].ToString();
                                            // The texts are parsed to ints that SetOdbcTypeToDW
                                            // may change by ref. An empty or non-numeric value,
                                            // such as an empty BUFFER_LENGTH, throws here, so the
                                            // column is skipped and the schema table is dumped
                                            // through StoreLog.
                                            precicion = int.Parse(column.precision);
                                            scale = int.Parse(column.scale);
                                            size = int.Parse(column.size);
                                            column.type = DSCODBCLoad.SetOdbcTypeToDW(column.name, ref size, ref precicion, ref scale, ref loopTblPercent, column.sourceType);
                                            // Only columns that parsed and mapped are added to the
                                            // table's field list.
                                            entryTable.Value.fields.Add(column);
                                        }
                                        catch(Exception ex)
                                        {
                                            StoreLog(logSb, con, dt);
                                            continue;
                                        }
                                        try
                                        {
                                            // Cancellation is checked after each column and
                                            // returns root before any statements are built.
                                            var cancelToken = Default.cancelToken.Token;
                                            cancelToken.ThrowIfCancellationRequested();
                                        }
                                        catch (Exception ex)
                                        {
                                            return root;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure of the column query for one table is only logged; the
                                // outer catch is the one that also adds a user message.
                                Default.DSUtilLog(asstring + " Undetermined failure in mapping the columns of table(" + tableDown + ").", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            string msg = asstring + " Undetermined failure in mapping the columns of a table.";
                            Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                            RefreshControl.MergeMessageResult(msg, true);
                        }
                    }
                }
                // With a table requested, a key is derived from each entry's showName through
                // DSUnBracket, a leading "dbo." is removed, and the key is looked up by
                // BuildSelectCommandLineODBC. The loop walks a copy of the entries, and _tableName
                // is overwritten on each pass.
                if (_tableName != string.Empty)
                {
                    try
                    {
                        foreach (KeyValuePair<string, DsTable> table in root.tables.ToList())
                        {
                            _tableName = DSToolkitBase.DSUnBracket(table.Value.showName);
                            if (_tableName.StartsWith("dbo."))
                            {
                                _tableName = _tableName.Replace("dbo.", "");
                            }
                            // A key that is not in root.tables is caught inside
                            // BuildSelectCommandLineODBC, which sets an error message and returns
                            // root.
                            root = BuildSelectCommandLineODBC(root, _tableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = string.Format("[DS ERROR: root 201 {0}] - {1}", LineNumber(), ex.Message);
                        Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                        RefreshControl.MergeMessageResult(msg, true);
                    }
                }
                else
                {
                    // With no table requested, statements for all tables are built in one call.
                    root = BuildSelectCommandLineODBC(root);
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, such as a failed connection constructor;
                // root is still returned.
                string msg = string.Format("[DS ERROR: ODBC 0131 {0}] - {1}", LineNumber(), ex.Message);
                Default.DSUtilLog(msg, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, true, 0, 0);
                RefreshControl.MergeMessageResult(msg, true);
            }
            return root;
        }

        /// <summary>
        /// For queries specified by users.
        /// </summary>
        private static GenericRoot BuildSelectCommandLineODBC(GenericRoot root, string tablekey = "")
        {
            // Delimiter settings come from Default.dicDataSource for root.PK: a value of 1 turns
            // each delimiter on, and empty left or right characters default to [ and ]. These
            // reads happen before the try, so a missing PK throws to the caller.
            StringBuilder sbCmdLine = new StringBuilder();
            bool bDelimiterColumn = Default.dicDataSource[root.PK].vDataSource_DelimiterColumnName == 1,
                 bDelimiterTable  = Default.dicDataSource[root.PK].vDataSource_DelimiterTableName == 1;
            string delimiterLeft  = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar)  ? "[" : Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar,
                   delimiterRight = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar) ? "]" : Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar; 
            try
            {
                // An empty tablekey builds statements for every table. Otherwise
                // root.tables[tablekey] throws when the key is missing, which is logged, reported
                // to the user, and root is returned unchanged.
                if(string.IsNullOrEmpty(tablekey)) //To create commandline for selected table(s).
                {
                    foreach(KeyValuePair<string,DsTable> item in root.tables)
                    {
                        // One builder is shared across tables; JoinnigFieldsODBC clears it after
                        // each table so statements do not mix.
                        JoinnigFieldsODBC(sbCmdLine, item.Value, delimiterLeft, delimiterRight, bDelimiterColumn, bDelimiterTable);
                    }
                }
                else //Single table for user(s) specified.
                {
                    DsTable dsTable = root.tables[tablekey];
                    JoinnigFieldsODBC(sbCmdLine, dsTable, delimiterLeft, delimiterRight, bDelimiterColumn, bDelimiterTable);
                }                
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 316*] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 0x27, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
                RefreshControl.SetMessageResult(string.Format("[DS ERROR: ODBC 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}", LineNumber(), ex.Message), true);
            }
            return root;
        }        
        /// <summary>
        /// Writes table.statement from the field list. With column delimiters off, fields a and b,
        /// schema s and table t, it builds "SELECT [a], [b] FROM [s].[t]" over several lines, then
        /// passes it through DSDualBracket and removes "[dbo].".
        /// </summary>
        private static void JoinnigFieldsODBC(StringBuilder sbCmdLine, DsTable table, string delimiterLeft, string delimiterRight, bool delimiterColumn, bool delimiterTable)
        {            
            try
            {
                sbCmdLine.AppendLine("SELECT ");
                // With Default.vStatement_Sort set, fields are sorted in place by DsField's own
                // ordering, which also changes their order in root.
                if(Default.vStatement_Sort)
                    table.fields.Sort();
                foreach(DsField column in table.fields)
                {
                    // With column delimiters off, names are still wrapped in square brackets
                    // instead of being left bare.
                    if(delimiterColumn)
                    {
                        sbCmdLine.Append("          " + delimiterLeft);
                        sbCmdLine.Append(column.name);
                        sbCmdLine.AppendLine(delimiterRight + ",");
                    }
                    else
                    {
                        sbCmdLine.Append("          [");
                        sbCmdLine.Append(column.name);
                        sbCmdLine.AppendLine("],");
                    }
                }
                // Trim removes the trailing newline so TrimEnd can drop the last comma:
                // "[a],\r\n[b],\r\n" ends as "[a],\r\n[b]". With no fields, only "SELECT" remains
                // before FROM.
                string strSql = sbCmdLine.ToString().Trim().TrimEnd(new char[]{','});
                sbCmdLine.Clear();
                sbCmdLine.AppendLine(strSql);
                sbCmdLine.AppendLine("  FROM ");
                sbCmdLine.Append(" ");
                if(delimiterTable)
                {
                    sbCmdLine.Append("          " + delimiterLeft);
                    string tblName =table.schema + "." + table.name;
                    // Replace turns "s.t" into s + right + "." + left + t, so with [ and ] the
                    // text becomes [s].[t] inside the outer delimiters.
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tblName.Replace(table.schema + ".", table.schema + delimiterRight + "." + delimiterLeft));
                    sbCmdLine.AppendLine(delimiterRight == null ? "" : delimiterRight);
                }
                else
                {
                    sbCmdLine.Append("          [");
                    string tblName =table.schema + "." + table.name;
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tblName.Replace(table.schema + ".", table.schema + "].["));
                    sbCmdLine.Append("]");
                }
                strSql = sbCmdLine.ToString();
                // Removing "[dbo]." makes dbo-qualified tables appear without a schema in the
                // statement.
                table.statement = DSToolkitBase.DSDualBracket(strSql, false).Replace("[dbo].", string.Empty);
                sbCmdLine.Clear();
            }
            catch(Exception)
            {
                // On any error a SELECT * statement with square brackets is used instead, after
                // the same DSDualBracket and "[dbo]." handling.
                table.statement = DSToolkitBase.DSDualBracket("Select * From [" + (string.IsNullOrEmpty(table.schema) ? table.name : table.schema + "].[" + table.name) + "]", false).Replace("[dbo].", string.Empty);
                sbCmdLine.Clear();
            }
        }

        /// <summary>
        /// Treats a driver whose file name contains "ora" in any case as Oracle, and writes a
        /// marker line to the log when it matches.
        /// </summary>
        public static bool IsOracle(System.Data.Odbc.OdbcConnection conn)
        {
            Default.DSUtilLog(conn.Driver.ToLower().Contains("ora") ? "             IsOracle" : " ", "", Default.gAppCnstETLProdNam, 0x27, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
            return conn.Driver.ToLower().Contains("ora");
        }

        /// <summary>
        /// Appends a dump of the column schema only when it has rows: line, driver and server
        /// version, a header of column names, then each row's values. The whole accumulated builder
        /// is always written through DSlogNow, even when dt is empty.
        /// </summary>
        private static void StoreLog(StringBuilder sb, System.Data.Odbc.OdbcConnection cnn, DataTable dt)
        {
            if (dt.Rows.Count > 0)
            {
                sb.Append("Line number:");
                sb.AppendLine(LineNumber().ToString());
                sb.Append("Driver version:");
                sb.AppendLine(cnn.Driver.ToLower().Replace(".dll", "") + " - " + cnn.ServerVersion);
                //columns
                foreach (DataColumn column in dt.Columns)
                {
                    sb.Append(column.ColumnName);
                    sb.Append(" | ");
                }
                sb.AppendLine(" ");
                sb.AppendLine("-----------------------------------------------------------------------------------------");
                foreach (DataRow row in dt.Rows)
                {
                    foreach (object item in row.ItemArray)
                    {
                        sb.Append(item);
                        sb.Append(" | ");
                    }
                    sb.AppendLine();
                }
            }
            Default.DSlogNow(sb.ToString(), DSLog.bWriteLocalTXT);
        }

        /// <summary>
        /// Returns false when ServerVersion contains "mongo" or "simba", true if reading it throws,
        /// and otherwise the value passed in. A marker line is logged only when the result is
        /// false.
        /// </summary>
        private static bool IsMongoDb(bool Flgmark, System.Data.Odbc.OdbcConnection cnn) 
        {
            //begin Isversion MongoDb
            try
            {
                if (cnn.ServerVersion.ToString().ToLower().Contains("mongo"))
                {
                    Flgmark = false;
                }
                else if (cnn.ServerVersion.ToString().ToLower().Contains("simba"))
                {
                    Flgmark = false;
                }
            }
            catch (Exception)
            {
                Flgmark = true;
            }
            Default.DSUtilLog(Flgmark ? "" : "             IsMongoDb", "", Default.gAppCnstETLProdNam, 0x27, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false, 0, 0);
            //end Isversion MongoDb
            return Flgmark;
        }
    }
}
