/*
 * Discovers the tables, views and columns of an ODBC data source and records them as DsTable and
 * DsField entries on a GenericRoot, then gives each table a SELECT statement. GetOdbcMetaData
 * opens the connection and reads the driver name and server version to set flags. These flags
 * steer the schema restrictions, name validation, type mapping and field sorting. It then lists
 * tables and views, fills in their columns, and finally calls BuildSelectCommandLineODBC, which
 * runs JoinnigFieldsODBC for each table. The static FlCdataMonday flag joins the two halves:
 * detection must set it before statements are built, because it decides whether fields are sorted.
 * Most failures are logged and reported through RefreshControl, and the root is returned as far as
 * it was filled, without an exception being thrown.
 */
using System;
using ds.tools.lib;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text;
using static ds.tools.lib.DSLog;
using static ds.tools.lib.MetadataSystemBase;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Static helpers built on BaseMetaData. Apart from FlCdataMonday, all state lives in locals or
    /// in the GenericRoot passed through the calls.
    /// </summary>
    class RENBELIXOdbcMetaData : BaseMetaData
    {
        /// <summary>
        /// Set on each GetOdbcMetaData call from the driver name and read later by
        /// JoinnigFieldsODBC to skip field sorting. Because it is static, it keeps the last
        /// detected value between calls.
        /// </summary>
        static bool FlCdataMonday = false;

        //! ODBC Query - Discovery
        public static GenericRoot GetOdbcMetaData(GenericRoot root, string _tableName)
        {
            // Declare variables
            if (RefreshControl.IsAbortProcess())
            { return root; }
            // Column names in the Tables schema collection. The schema column is read only when
            // the returned table actually contains it.
            string tblName = "TABLE_NAME";
            string schemaName = "TABLE_SCHEM";
            // FlgMark decides whether names go through Default.DSValidColumn; it starts true and
            // IsMongoDb can clear it. FlgOracle makes root.user the schema restriction, and it is
            // set for driver names containing either 'ora' or 'postgres'.
            bool FlgMark = true;
            bool FlgOracle = false;
            // FlgNetSuite, together with FlgOracle, turns off the last argument of SetOdbcTypeToDW
            // when columns are typed.
            bool FlgNetSuite = false;
            //== Status 2 == BEGIN ==
            string mySection = _tableName;
            // Prefix for log messages. If reading root.alias throws, the prefix stays empty and
            // the messages still go out.
            string DSAliasName = "";
            try { DSAliasName = root.alias + " - "; } catch { }
            //== Status 2 == END ==

            try
            {
                // Receives the table name and will remove schema information conditionally
                if (!string.Equals(_tableName, string.Empty))
                {
                    // Only the part after the first dot is kept as the table name used in
                    // restrictions and matching. For example, 'sales.orders' gives 'orders',
                    // 'orders' stays 'orders', and 'a.b.c' gives 'b'.
                    string[] __schema_TableName = _tableName.Split('.');
                    //== Status 2 == BEGIN ==
                    mySection = __schema_TableName.Length > 1 ? __schema_TableName[1] : __schema_TableName[0];
                    //== Status 2 == END ==
                }

                // Open Connection
                StringBuilder sbLog = new StringBuilder();

                // The connection is disposed at the end of this using block. Statement building
                // runs afterwards, since it only works on the root.
                using (OdbcConnection cnn = new OdbcConnection(root.ConnString))
                {
                    try
                    {
                        //DSSQL-208288
                        if (cnn.ConnectionTimeout != 0 && cnn.ConnectionTimeout < DSDatasource.Timeout)
                        {
                            // A driver timeout of zero is left alone, so only a nonzero value
                            // shorter than DSDatasource.Timeout is raised. For example, 15 with a
                            // configured 60 becomes 60, while 120 stays 120.
                            cnn.ConnectionTimeout = DSDatasource.Timeout;
                        }
                        OpenWithTimeout(cnn, DSDatasource.Timeout);
                        // A non-empty SourceError after the open attempt counts as a failed
                        // connection. The table is then flagged as not mapped and the root goes
                        // back untouched.
                        if (!string.IsNullOrEmpty(SourceError))
                        {
                            RefreshControl.MergeMessageResult(string.Format("[DS ERROR: ODBC 0404,{0}] There was an error communicating with the data source ({1}). Check your credentials and try again. If this error persists, contact your data base administrator.{2}{3}- {4}", DSToolkitBase.LineNumber(), DSAliasName, DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, SourceError), true);

                            Default.bDSMappedTable = false;
                            return root;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If opening throws, the user message carries the literal <Alias>
                        // placeholder, while the log line carries the real alias prefix.
                        RefreshControl.SetMessageResult(
                            $"[DS ERROR: ODBC 0404,{DSToolkitBase.LineNumber()}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {ex.Message}",
                            true, Default.GetExceptionInformation(ex));
                        Default.DSUtilLog($"[DS ERROR: ODBC 0404,{DSToolkitBase.LineNumber()}] There was an error communicating with the data source{DSAliasName}", Default.GetExceptionInformation(ex),
                            DSConstantArea.ETLExecutableName);
                        return root;
                    }

                    //== Determin Cdata or DsNative before proceeding ==
                    try
                    {
                        // Detection runs on the open connection before any schema query, because
                        // these flags choose the restrictions, name validation and sorting further
                        // down. A failure here ends the call with no tables added.
                        FlgMark = IsMongoDb(FlgMark, cnn);
                        FlgOracle = IsOracle(cnn);
                        FlgOracle = FlgOracle || IsPostgres(cnn);
                        FlgNetSuite = IsNetSuite(cnn);
                        FlCdataMonday = IsCdataMonday(cnn);
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog($"[DS ERROR: ODBC 0804,{DSToolkitBase.LineNumber()}] Failed to construct Odbc Connection object the data source{DSAliasName}", Default.GetExceptionInformation(ex),
                            DSConstantArea.ETLExecutableName);
                        return root;
                    }

                    // Fetch the meta data
                    DataTable dtTables = null;

                    // Restriction array in GetSchema order: index 1 restricts the schema (owner)
                    // and index 2 the table name. Entries left null do not filter.
                    string[] arrString = new string[4];
                    // The loop runs at most twice. A retry only happens when the error text
                    // mentions 'Tables' and the array still has four entries, and the retry swaps
                    // in a three-entry array, so a second failure takes the log-and-fallback path.
                    while (true)
                    {
                        // For FlgOracle drivers, the schema is restricted to root.user when set
                        // and the table to mySection when one was requested. Any error other than
                        // the retry case falls back to an unrestricted table list.
                        if (FlgOracle)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(root.user))
                                    arrString[1] = root.user;
                                if (_tableName != "")
                                    arrString[2] = mySection;

                                dtTables = cnn.GetSchema("Tables", arrString);
                                break;
                            }
                            catch (Exception ex)
                            {
                                if ((ex.Message.Contains("Tables") && arrString.Count() == 4))
                                {
                                    arrString = new string[3];
                                    continue;
                                }
                                else
                                {
                                    Default.DSUtilLog($"[DS ERROR: ODBC 0904,{DSToolkitBase.LineNumber()}] Failed to construct Odbc Connection object the data source{DSAliasName}", Default.GetExceptionInformation(ex),
                                        DSConstantArea.ETLExecutableName, 1, bDebug_on, bDebug_on);
                                    dtTables = cnn.GetSchema("Tables");
                                    break;
                                }
                            }

                        }

                        // Reached only when FlgOracle is false, since the branch above always
                        // breaks, continues or throws.
                        try
                        {
                            // With no requested table the whole list is read. Otherwise only the
                            // table name is restricted, leaving the schema open.
                            if (string.Equals(_tableName, ""))
                                dtTables = cnn.GetSchema("Tables");
                            else
                            {
                                arrString[2] = mySection;
                                dtTables = cnn.GetSchema("Tables", arrString);
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            if ((ex.Message.Contains("Tables") && arrString.Count() == 4))
                            {
                                arrString = new string[3];
                                continue;
                            }
                            else
                            {
                                // After a non-retry failure, a second attempt also adds root.user
                                // as the schema, as the FlgOracle path does. If that fails too,
                                // the unrestricted list is used.
                                Default.DSUtilLog($"[DS ERROR: ODBC 0904,{DSToolkitBase.LineNumber()}] Failed to construct Odbc Connection object the data source{DSAliasName}", Default.GetExceptionInformation(ex),
                                    DSConstantArea.ETLExecutableName, 1, bDebug_on, bDebug_on);
                                if (!string.IsNullOrEmpty(root.user))
                                    arrString[1] = root.user;
                                if (_tableName != "")
                                    arrString[2] = mySection;

                                try
                                {
                                    dtTables = cnn.GetSchema("Tables", arrString);
                                }
                                catch (Exception ex1)
                                {
                                    Default.DSUtilLog($"[DS ERROR: ODBC 0904,{DSToolkitBase.LineNumber()}] Failed to construct Odbc Connection object the data source{DSAliasName}", Default.GetExceptionInformation(ex1).ToString(),
                                        DSConstantArea.ETLExecutableName, 1, bDebug_on, bDebug_on);
                                    dtTables = cnn.GetSchema("Tables");
                                }
                                break;
                            }
                        }
                    }

                    // Every listed table becomes a DsTable with an empty field list. A row that
                    // throws is logged and reported, and the loop moves on to the next row.
                    foreach (DataRow drTables in dtTables.Rows)
                    {
                        try
                        {
                            // The row's second column, the schema in the standard layout, filters
                            // out 'sys' and 'system' entries, ignoring case.
                            if (drTables.ItemArray[1].ToString().ToLower() == "sys"
                            || drTables.ItemArray[1].ToString().ToLower() == "system")
                                continue;

                            DsTable dwTable = new DsTable
                            {
                                name = drTables[tblName].ToString().Trim()
                            };
                            if (dtTables.Columns.Contains(schemaName)) dwTable.schema = drTables[schemaName].ToString().Trim();
                            dwTable.fields = new List<DsField>();
                            // The display name is 'schema.name', or just 'name' when the schema is
                            // empty. With FlgMark set, each part goes through DSValidColumn
                            // separately. For example, schema 'sales' and name 'orders' with
                            // FlgMark false give 'sales.orders'.
                            dwTable.showName = string.IsNullOrEmpty(dwTable.schema)
                                ? FlgMark ? Default.DSValidColumn(dwTable.name) : dwTable.name
                                : FlgMark
                                ? Default.DSValidColumn(dwTable.schema) + "." + Default.DSValidColumn(dwTable.name)
                                : dwTable.schema + "." + dwTable.name;

                            // A cancellation request ends the call at once and returns the root
                            // with the tables inserted so far, without columns or statements.
                            try //Cancel
                            { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                            catch (Exception)
                            { return root; }

                            if (DSLog.bDebug_Mapping)
                                Default.DSDebugMode("                - " + dwTable.showName);

                            string tblId = BaseMetaData.InsertTableInRoot(root, dwTable);
                        }
                        catch (Exception ex)
                        {
                            string _Msg = $"[DS ERROR: ODBC 0510 {DSToolkitBase.LineNumber()}] - {ex.Message}";
                            Default.DSUtilLog(_Msg, Default.GetExceptionInformation(ex),
                                DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);

                            RefreshControl.MergeMessageResult(_Msg, true);
                        }
                    }

                    // Views go into root.tables the same way as tables. arrString is reused, so it
                    // keeps the length and any schema or table entries set in the table loop.
                    DataTable dbSchema = null;
                    try
                    {
                        if (FlgOracle)
                        {
                            if (!string.IsNullOrEmpty(root.user))
                                arrString[1] = root.user;
                            if (_tableName != "")
                                arrString[2] = mySection;

                            dbSchema = cnn.GetSchema("Views", arrString);
                        }
                        else if (string.Equals(_tableName, ""))
                            dbSchema = cnn.GetSchema("Views");
                        else
                        {
                            arrString[2] = mySection;
                            dbSchema = cnn.GetSchema("Views", arrString);
                        }

                        foreach (DataRow drView in dbSchema.Rows)
                        {
                            try
                            {
                                // Views skip 'sys' and 'information_schema' rather than 'system'.
                                if (drView.ItemArray[1].ToString().ToLower() == "sys"
                                || drView.ItemArray[1].ToString().ToLower() == "information_schema")
                                    continue;

                                DsTable dwTable = new DsTable
                                {
                                    name = drView[tblName].ToString().Trim()
                                };
                                if (dtTables.Columns.Contains(schemaName)) dwTable.schema = drView[schemaName].ToString().Trim();
                                dwTable.fields = new List<DsField>();
                                dwTable.showName = string.IsNullOrEmpty(dwTable.schema)
                                ? FlgMark ? Default.DSValidColumn(dwTable.name) : dwTable.name
                                : FlgMark
                                ? Default.DSValidColumn(dwTable.schema) + "." + Default.DSValidColumn(dwTable.name)
                                : dwTable.schema + "." + dwTable.name;

                                try //Cancel
                                { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                catch (Exception)
                                { return root; }

                                if (DSLog.bDebug_Mapping)
                                    Default.DSDebugMode("                - " + dwTable.showName);

                                string tblId = BaseMetaData.InsertTableInRoot(root, dwTable);
                            }
                            catch (Exception ex)
                            {
                                string _Msg = $"[DS ERROR: ODBC 0511 {DSToolkitBase.LineNumber()}] - {ex.Message}";
                                Default.DSUtilLog(_Msg, Default.GetExceptionInformation(ex),
                                    DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);

                                RefreshControl.MergeMessageResult(_Msg, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while reading views is logged and reported, and the tables
                        // already inserted stay for column mapping.
                        string _Msg = $"[DS ERROR: ODBC 0512 {DSToolkitBase.LineNumber()}] - {ex.Message}";
                        Default.DSUtilLog(_Msg, Default.GetExceptionInformation(ex),
                            DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);

                        RefreshControl.MergeMessageResult(_Msg, true);
                    }

                    // Clears the UI task line and title before column mapping starts.
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    RefreshUIDisplay.DSTskTitleInf = string.Empty;

                    string dbTypeName = string.Empty;

                    // These hold the parsed numbers of the current column and go to
                    // SetOdbcTypeToDW by reference, as does dbTypeName, which carries over from
                    // one column to the next.
                    int _dataSize = 0;
                    int _dataPrecision = 0;
                    int _dataScale = 0;

                    // Rechecks the server version. IsMongoDb returns the flag it is given, unless
                    // the version contains 'mongo' or 'simba' (giving false) or reading it throws
                    // (giving true).
                    FlgMark = IsMongoDb(FlgMark, cnn);

                    // When no table was requested, columns are read for every table in
                    // root.tables. Otherwise mySection holds the requested name, and only tables
                    // whose name equals it exactly, case included, are filled.
                    foreach (var sTable in root.tables)
                    {
                        try
                        {
                            if (string.Equals(_tableName, string.Empty))
                                mySection = sTable.Value.name;

                            try
                            {
                                if (string.Equals(mySection, sTable.Value.name))
                                {
                                    // Columns are restricted by the table's own schema and name. A
                                    // null schema leaves that restriction open.
                                    string[] fNS = new string[4];
                                    fNS[1] = sTable.Value.schema;
                                    fNS[2] = mySection;
                                    DataTable dbSchemas = cnn.GetSchema("Columns", fNS);

                                    foreach (DataRow drTable in dbSchemas.Rows)
                                    {
                                        try
                                        {
                                            // Each row is checked again against the table name
                                            // and, when the table has a schema, against the schema
                                            // name, ignoring case. This keeps columns of other
                                            // tables returned for the restriction from being
                                            // added.
                                            if (dbSchemas.Columns.Contains("TABLE_NAME") && !string.Equals(drTable["TABLE_NAME"].ToString().ToLower(), mySection.ToLower()))
                                                continue;
                                            if (dbSchemas.Columns.Contains("SCHEMA_NAME") && !string.IsNullOrEmpty(sTable.Value.schema) && !string.Equals(drTable["SCHEMA_NAME"].ToString().ToLower(), sTable.Value.schema.ToLower()))
                                                continue;

                                            // Size, precision and scale are each taken from the
                                            // first candidate column present in the driver's
                                            // result, in the order shown, with defaults of 255, 0
                                            // and 0. For scale, an empty value also falls through
                                            // to the next choice.
                                            DsField fieldSchema = new DsField
                                            {
                                                name = FlgMark ? Default.DSValidColumn(drTable["COLUMN_NAME"].ToString()) : drTable["COLUMN_NAME"].ToString(),
                                                //== Status 2 == BEGIN ==
                                                size = dbSchemas.Columns.Contains("COLUMN_SIZE")
                                                ? drTable["COLUMN_SIZE"].ToString()
                                                : dbSchemas.Columns.Contains("PRECISION")
                                                    ? drTable["PRECISION"].ToString()
                                                    : "255",
                                                precision = dbSchemas.Columns.Contains("BUFFER_LENGTH")
                                                ? drTable["BUFFER_LENGTH"].ToString()
                                                : dbSchemas.Columns.Contains("LENGTH")
                                                    ? drTable["LENGTH"].ToString()
                                                    : "0",
                                                scale = dbSchemas.Columns.Contains("DECIMAL_DIGITS") && !string.IsNullOrEmpty(drTable["DECIMAL_DIGITS"].ToString())
                                                ? drTable["DECIMAL_DIGITS"].ToString()
                                                    : dbSchemas.Columns.Contains("SCALE") && !string.IsNullOrEmpty(drTable["SCALE"].ToString())
                                                    ? drTable["SCALE"].ToString()
                                                    : "0"
                                                //== Status 2 == END ==
                                            };
                                            fieldSchema.sourceType = drTable["TYPE_NAME"].ToString();
                                            // Parsing is strict. An empty size or precision, such
                                            // as a DBNull COLUMN_SIZE read as "", throws, so that
                                            // column is skipped and the catch below dumps the
                                            // result to the log.
                                            _dataPrecision = int.Parse(fieldSchema.precision);
                                            _dataScale = int.Parse(fieldSchema.scale);
                                            _dataSize = int.Parse(fieldSchema.size);

                                            // The last argument is true unless FlgOracle or
                                            // FlgNetSuite is set. fieldSchema keeps the size,
                                            // precision and scale strings read above; only its
                                            // type comes from this call.
                                            fieldSchema.type = DatabaseObjects.DSCODBCLoad.SetOdbcTypeToDW(fieldSchema.name, ref _dataSize, ref _dataPrecision, ref _dataScale, ref dbTypeName, fieldSchema.sourceType,
                                                !(FlgOracle || FlgNetSuite) ? true : false);

                                            sTable.Value.fields.Add(fieldSchema);
                                        }
                                        //DSG-132
                                        catch (Exception)
                                        {
                                            // A failing column is logged together with the whole
                                            // column result through StoreLog, then skipped. sbLog
                                            // is shared by every failure in this call.
                                            StoreLog(sbLog, cnn, dbSchemas);
                                            continue;
                                        }

                                        // Checked after each column that was added; the continue
                                        // above skips this check for failed columns.
                                        try //Cancel
                                        { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                        catch (Exception)
                                        { return root; }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // When one table's column query fails, it is logged without a user
                                // message and the next table is tried.
                                Default.DSUtilLog($"{DSAliasName} Undetermined failure in mapping the columns of table({mySection}).", Default.GetExceptionInformation(ex),
                                    DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            string bMsg = $"{DSAliasName} Undetermined failure in mapping the columns of a table.";
                            Default.DSUtilLog(bMsg, Default.GetExceptionInformation(ex),
                                DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);
                            RefreshControl.MergeMessageResult(bMsg, true);
                        }
                    }
                }

                // Build statements
                if (_tableName != string.Empty)
                {
                    try
                    {
                        foreach (var table in root.tables.ToList())
                        {
                            // The statement key is the display name after DSUnBracket, with every
                            // 'dbo.' removed, not only a leading one. For example, 'dbo.Orders'
                            // becomes 'Orders'.
                            mySection = DSToolkitBase.DSUnBracket(table.Value.showName);
                            if (mySection.StartsWith("dbo."))
                                mySection = mySection.Replace("dbo.", "");

                            // BuildSelectCommandLineODBC uses this text as a key into root.tables;
                            // a missing key is caught and reported inside it.
                            root = BuildSelectCommandLineODBC(root, mySection);
                        }
                    }
                    catch (Exception ex)
                    {
                        string bMsg = $"[DS ERROR: root 201 {DSToolkitBase.LineNumber()}] - {ex.Message}";
                        Default.DSUtilLog(bMsg, Default.GetExceptionInformation(ex),
                            DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);
                        RefreshControl.MergeMessageResult(bMsg, true);
                    }
                }
                else
                    root = BuildSelectCommandLineODBC(root);
            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including a failure in the unrestricted
                // table listing or in statement building for the whole source. The root is
                // returned as far as it was filled.
                string bMsg = $"[DS ERROR: ODBC 0131 {DSToolkitBase.LineNumber()}] - {ex.Message}";
                Default.DSUtilLog(bMsg, Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, true, bDebug_on, false, true);

                RefreshControl.MergeMessageResult(bMsg, true);
            }

            return root;
        }

        //! ODBC Query - Build Fields
        private static GenericRoot BuildSelectCommandLineODBC(GenericRoot root, string tablekey = "")
        {
            //! Declare Ext
            StringBuilder sbCmdLine = new StringBuilder();

            //! Determine if there should be delimiter on table and column
            bool delimiterColumn = Default.dicDataSource[root.PK].vDataSource_DelimiterColumnName == 1;
            // Delimiter settings come from the data source entry for root.PK. A missing entry
            // throws before the try below and reaches the caller. Empty left or right characters
            // default to square brackets.
            bool delimiterTable = Default.dicDataSource[root.PK].vDataSource_DelimiterTableName == 1;
            string delimiterLeft = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar) ? "[" : Default.dicDataSource[root.PK].vDataSource_DelimiterLeftChar;
            string delimiterRight = string.IsNullOrEmpty(Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar) ? "]" : Default.dicDataSource[root.PK].vDataSource_DelimiterRightChar;

            //! Joinning table and columns
            try
            {
                // Without a key, every table gets a statement. The single sbCmdLine can be shared
                // because JoinnigFieldsODBC clears it after each table, on success or failure.
                if (string.IsNullOrEmpty(tablekey))
                {
                    foreach (KeyValuePair<string, DsTable> table in root.tables)
                    {
                        JoinnigFieldsODBC(sbCmdLine, table.Value, delimiterLeft, delimiterRight, delimiterColumn, delimiterTable);
                    }
                }
                else
                {
                    // A missing key throws KeyNotFoundException, which the catch below logs and
                    // reports.
                    DsTable table = root.tables[tablekey];
                    JoinnigFieldsODBC(sbCmdLine, table, delimiterLeft, delimiterRight, delimiterColumn, delimiterTable);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"[DS ERROR: ERL 316*] - {ex.Message}",
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39,
                        DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                RefreshControl.SetMessageResult($"[DS ERROR: ODBC 0403,{DSToolkitBase.LineNumber()}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {ex.Message}", true,
                    Default.GetExceptionInformation(ex));
            }
            // The same root instance comes back; statements are set on its DsTable objects in
            // place.
            return root;
        }

        //! Joinninig Table and Columns
        private static void JoinnigFieldsODBC(StringBuilder sbCmdLine, DsTable table, string delimiterLeft, string delimiterRight, bool delimiterColumn, bool delimiterTable)
        {
            // Writes 'SELECT columns FROM table' into sbCmdLine and stores it in table.statement.
            // Any exception switches to a 'Select * From' statement for the same table.
            try
            {
                //== Status 4 == Create Select Command ==
                sbCmdLine.AppendLine("SELECT ");

                // Fields are sorted in place, changing table.fields itself, only when the global
                // sort setting is on and FlCdataMonday is off. List.Sort uses DsField's default
                // comparer; if there is none it throws, and the catch produces the Select * form.
                if (!FlCdataMonday && Default.vStatement_Sort)
                    table.fields.Sort();

                foreach (DsField field in table.fields)
                {
                    // The configured characters are used only when delimiterColumn is set.
                    // Otherwise each name is still wrapped in square brackets.
                    if (delimiterColumn)
                    {
                        sbCmdLine.Append("          " + delimiterLeft);
                        sbCmdLine.Append(field.name);
                        sbCmdLine.AppendLine(delimiterRight + ",");
                    }
                    else
                    {
                        sbCmdLine.Append("          [");
                        sbCmdLine.Append(field.name);
                        sbCmdLine.AppendLine("],");
                    }
                }

                // Trim drops the final line break so that TrimEnd can remove the last comma. For
                // example, fields a and b give 'SELECT', then '[a],' and '[b]' on the following
                // lines.
                string stm = sbCmdLine.ToString().Trim().TrimEnd(',');

                sbCmdLine.Clear();
                // The builder is refilled with the trimmed text so the FROM part follows it.
                sbCmdLine.AppendLine(stm);
                sbCmdLine.AppendLine("  FROM ");
                sbCmdLine.Append(" ");

                if (delimiterTable)
                {
                    sbCmdLine.Append ("          " + delimiterLeft);
                    string tblsch = table.schema + "." + table.name;
                    // "schema.name" is split by the configured delimiters, e.g.
                    // "[sales].[orders]" with the default brackets.
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tblsch.Replace(table.schema + ".", table.schema + delimiterRight + "." + delimiterLeft));

                    sbCmdLine.AppendLine(delimiterRight);
                }
                else
                {
                    // The undelimited form uses square brackets the same way, giving for example
                    // '[sales].[orders]', and ends without a line break.
                    sbCmdLine.Append("          [");
                    string tblsch = table.schema + "." + table.name;
                    sbCmdLine.Append(string.IsNullOrEmpty(table.schema) ? table.name : tblsch.Replace(table.schema + ".", table.schema + "]." + "["));

                    sbCmdLine.Append("]");
                }

                stm = sbCmdLine.ToString();
                // The text passes through DSDualBracket, and then every '[dbo].' is removed, so a
                // table in dbo is referenced by its bare name.
                table.statement = DSToolkitBase.DSDualBracket(stm).Replace("[dbo].", "");

                // Clearing here keeps the next table from starting with this table's text.
                sbCmdLine.Clear();
            }
            catch (Exception)
            {
                // The fallback statement selects all columns, with the same bracket and '[dbo].'
                // handling. For example, schema 'sales' and name 'orders' give 'Select * From
                // [sales].[orders]' as input to DSDualBracket.
                table.statement = DSToolkitBase.DSDualBracket("Select * From [" + (string.IsNullOrEmpty(table.schema) ? table.name : table.schema + "].[" + table.name) + "]").Replace("[dbo].", "");

                sbCmdLine.Clear();
            }
        }
        //DSG-036
        static public bool IsOracle(OdbcConnection conn)
        {
            // The lowercased driver name and server version only feed the log line, whose label
            // names the match or is a single space. The result is true for any driver name
            // containing 'ora' anywhere.
            string _driverName = conn.Driver?.ToLowerInvariant() ?? string.Empty;
            string _serverVersion = conn.ServerVersion?.ToLowerInvariant() ?? string.Empty;
            Default.DSUtilLog(conn.Driver.ToLower().Contains("ora") ? "             IsOracle" : " ", "Driver : " + _driverName + " ; Server Version: " + _serverVersion + "  ", DSConstantArea.ETLExecutableName, 
                39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            return conn.Driver.ToLower().Contains("ora");
        }

        static public bool IsPostgres(OdbcConnection conn)
        {
            string _driverName = conn.Driver?.ToLowerInvariant() ?? string.Empty;
            string _serverVersion = conn.ServerVersion?.ToLowerInvariant() ?? string.Empty;
            Default.DSUtilLog(conn.Driver.ToLower().Contains("postgres") ? "             IsPostgres" : " ", "Driver : " + _driverName + " ; Server Version: " + _serverVersion + "  ", DSConstantArea.ETLExecutableName, 
                39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            // Same substring test with 'postgres'. GetOdbcMetaData folds a true result into
            // FlgOracle.
            return conn.Driver.ToLower().Contains("postgres");
        }

        static public bool IsNetSuite(OdbcConnection conn)
        {
            string _driverName = conn.Driver?.ToLowerInvariant() ?? string.Empty;
            string _serverVersion = conn.ServerVersion?.ToLowerInvariant() ?? string.Empty;
            Default.DSUtilLog(conn.Driver.ToLower().Contains("nqoa") ? "             IsNetSuite" : " ", "Driver : " + _driverName + " ; Server Version: " + _serverVersion + "  ", DSConstantArea.ETLExecutableName, 
                39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            // Same substring test with 'nqoa'. The result reaches type mapping through
            // FlgNetSuite.
            return conn.Driver.ToLower().Contains("nqoa");
        }

        //! Is CData monday
        public static bool IsCdataMonday(OdbcConnection conn)
        {
            string _driverName = conn.Driver?.ToLowerInvariant() ?? string.Empty;
            string _serverVersion = conn.ServerVersion?.ToLowerInvariant() ?? string.Empty;
            Default.DSUtilLog(conn.Driver.ToLower().Contains("monday") && conn.Driver.ToLower().Contains("cdata") ? "             IsCdataMonday" : " ", "Driver : " + _driverName + " ; Server Version: " + _serverVersion + "  ", DSConstantArea.ETLExecutableName,
                39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            // True only when the driver name contains both 'monday' and 'cdata'. GetOdbcMetaData
            // stores the result in FlCdataMonday.
            return conn.Driver.ToLower().Contains("monday") && conn.Driver.ToLower().Contains("cdata");
        }

        /// <summary>
        /// Source the cause why an unexpected error is occurring when reading the metadata.
        /// DGS - 132
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="cnn"></param>
        /// <param name="dt"></param>
        static void StoreLog(StringBuilder sb, OdbcConnection cnn, DataTable dt)
        {
            // Only a non-empty result is dumped: the line number, the driver name without '.dll',
            // the server version, a header of column names joined by ' | ', a dashed rule, then
            // each row's values in the same form.
            if (dt.Rows.Count > 0)
            {
                sb.Append("Line number:");
                sb.AppendLine(DSToolkitBase.LineNumber().ToString());
                sb.Append("Driver version:");
                sb.AppendLine(cnn.Driver.ToLower().Replace(".dll", "") + " - " + cnn.ServerVersion);
                foreach (DataColumn item in dt.Columns)
                {
                    sb.Append(item.ColumnName);
                    sb.Append(" | ");
                }
                sb.AppendLine(" ");
                sb.AppendLine("-----------------------------------------------------------------------------------------");

                foreach (DataRow rw in dt.Rows)
                {
                    foreach (var item in rw.ItemArray)
                    {
                        sb.Append(item);
                        sb.Append(" | ");
                    }
                    sb.AppendLine();
                }
            }
            // The builder is written out on every call, even when nothing was appended this time.
            Default.DSlogNow(sb.ToString(), bForceWriteLocalFile);
        }

        // DSG-230253
        private static bool IsMongoDb(bool Flgmark, OdbcConnection conn)
        {
            // Unlike the other detectors, this one tests the server version, not the driver name.
            string _driverName = conn.Driver?.ToLowerInvariant() ?? string.Empty;
            string _serverVersion = conn.ServerVersion?.ToLowerInvariant() ?? string.Empty;
            try
            {
                // 'mongo' or 'simba' in the server version clears the flag; any other version
                // returns the flag as passed.
                if (conn.ServerVersion.ToString().ToLower().Contains("mongo"))
                {
                    Flgmark = false;
                }
                else if (conn.ServerVersion.ToString().ToLower().Contains("simba"))
                {
                    Flgmark = false;
                }
            }
            catch (System.Exception)
            {
                // If reading ServerVersion throws, for example when it is null, the flag is forced
                // to true.
                Flgmark = true;
            }
            // The label is logged only when the flag ended up false.
            Default.DSUtilLog(Flgmark ? "" : "             IsMongoDb", "Driver : " + _driverName + " ; Server Version: " + _serverVersion + "  ", DSConstantArea.ETLExecutableName,
                39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
            return Flgmark;
        }
    }
}
