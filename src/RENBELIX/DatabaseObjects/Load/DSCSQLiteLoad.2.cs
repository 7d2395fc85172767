/*
 * Maps a SQLite source query onto SQL Server warehouse column types and then copies its rows into
 * the warehouse output table. MappingNativeColumns asks GetTableFromStatementSQLite for the
 * fields. That method reads only the query's schema table through GetDataTableFromStatement, turns
 * each new column's size, precision and scale into a length string, and lets SetTypeToDW pick the
 * warehouse type; MappingNativeColumns then passes each field to MappingColumns with a 1-based
 * ordinal. ExecuteBulkCopy reads the empty target structure from the warehouse, fills it with
 * SQLite rows via FillTargetTableSQLiteData, writes them with SqlBulkCopy, and can retry once when
 * column mappings are on. The methods share static state such as Data_Source_Statement,
 * Output_TableName, Default.dicDataSource and Default.cancelToken, so calling MountControls first
 * makes ExecuteBulkCopy read the delta-filtered statement.
 */
using System;
using System.Data;
using System.Data.SQLite;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Collections.Generic;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using System.Linq;

using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DSToolkitBase;
using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.Default;
using static EvveRo.RENBELIX.DatabaseObjects.DSCMapping;



namespace EvveRo.RENBELIX.DatabaseObjects.Load
{
    /// <summary>
    /// Has only static methods; its state lives in shared globals it reads and writes, such as
    /// Default.DSinfo_TableName for messages and Default.dicDataSource for per-source settings.
    /// </summary>
    class DSCSQLiteLoad
    {
        /// <summary>
        /// Maps into stmCurr, through MappingColumns, every field GetTableFromStatementSQLite
        /// returns: those ConvertStmColListinTable put in plus those added from the SQLite schema.
        /// Any exception, including one from the schema read or from Int32.Parse, is merged into
        /// the result messages with the statement text and not rethrown, so columns after the
        /// failing one stay unmapped.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            string stName = string.Empty;

            try
            {
                var dsTb = GetTableFromStatementSQLite(stmCurr);

                /****************************
                * {Mapping Column Ordinal, Name, Default Data Type with size and precision for each column.}
                ****************************/
                #region Mapping Columns

                int ndx = 0;
                string sMpgColumnDWTempType;
                string sMpgColumn_Lgth;
                string sMpgColumn_Prcs;
                string sMpgColumn_Scle;
                bool sMpgColumn_IsNull;
                bool sMpgColumn_IsKey;
                string sMpgColumnSource;

                DSCMapping.DisplayInfoStructure(0);

                foreach (var dsFiled in dsTb.fields)
                {
                    stName = dsFiled.name;
                    sMpgColumnSource = dsFiled.sourceType;
                    sMpgColumn_Prcs = dsFiled.precision;
                    sMpgColumn_Scle = dsFiled.scale;
                    sMpgColumn_IsNull = dsFiled.isNull;
                    sMpgColumnDWTempType = dsFiled.type;
                    sMpgColumn_Lgth = dsFiled.size;
                    sMpgColumn_IsKey = dsFiled.isPk;
                    int PkOrder = dsFiled.PkOrder;

                    // isDefault is set by SetTypeToDW when the source type matched none of its
                    // cases and fell back to varchar(255); the column is still mapped after the
                    // warning.
                    if (dsFiled.isDefault)
                    {
                        DSUtilLog("[DS Warning : 01056,SQLite," + DSToolkitBase.LineNumber(44) + "] Failed during the table mapping column " + stName + " in table " + Default.DSinfo_TableName + ", unexpected format(" + sMpgColumnSource + ").", "",
                        ETLExecutableName, 1, true, DSLog.bDebug_on);
                    }
                    // Incremented before the call, so the first column gets ordinal 1.
                    ndx++;

                    // If the three strings are still not plain integers after normalizing,
                    // Int32.Parse below throws and the outer catch ends the loop.
                    NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Prcs, ref sMpgColumn_Lgth);
                    NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Prcs, ref sMpgColumn_Lgth);

                    MappingColumns(ref stmCurr, ndx, stName, sMpgColumnSource, sMpgColumnDWTempType, Int32.Parse(sMpgColumn_Lgth),
                        Int32.Parse(sMpgColumn_Prcs), Int32.Parse(sMpgColumn_Scle), sMpgColumn_IsKey, PkOrder);
                }

                DSCMapping.DisplayInfoStructure(2);

                #endregion Mapping Columns

            }
            catch (System.Exception ex)
            {
                RefreshControl.MergeMessageResult("[DS ERROR : 01052." + DSToolkitBase.LineNumber(60) + ",SQLite] The query failed during table mapping. :" + Default.DSinfo_TableName
                    + ".\r\nInvalid syntax or components: " + ex.Message + "\r\n"
                    + "'" + stmCurr.Work_StatementTemp + "'");
            }
        }

        /// <summary>
        /// Builds the table structure of a statement from the schema returned by the SQLite source.
        /// </summary>
        /// <param name="stmCurr">Statement to map</param>
        /// <returns></returns>
        public static DsTable GetTableFromStatementSQLite(DSStatement stmCurr)
        {
            DsTable dsTb = null;
            DataTable dt = new DataTable();

            string NameSource = "";
            // P and s start as "0" and are reassigned for each column at the top of the try block;
            // they hold the same text as the precision and scale passed to SetTypeToDW.
            string P = "0";
            string s = "0";

            // Every [ and ] in the statement becomes a backtick before it runs on SQLite. If the
            // schema read fails, dt stays the empty table created above, the loop adds nothing,
            // and dsTb holds only the fields ConvertStmColListinTable produced.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.Replace("[", "`").Replace("]", "`"), ref dt,stmCurr.vStatement_DataSource_Key);

            /*************************************************************************
            * mapping_DataTypesSQL Server
            * /************************************************************************/
            dsTb = stmCurr.ConvertStmColListinTable();
            String sMpgColumn_Lgth = "";
            string sMpgNumeric_Precision = string.Empty;
            string sMpgNumeric_Scale = "0";
            foreach (DataRow dr in dt.Rows)
            {
                NameSource = dr["ColumnName"].ToString().Trim();

                // Only schema columns whose bracketed lowercase name is not yet in dsTb are
                // processed; a column already listed keeps its existing field untouched.
                if (dsTb.fields.FirstOrDefault(f => DSBracket(f.name.ToLower()) == DSBracket(dr["ColumnName"].ToString().ToLower())) == null)
                {
                    // The length starts as the schema ColumnSize and is kept when none of the
                    // branches below match, for example precision "0" with scale "2".
                    sMpgColumn_Lgth = dr["ColumnSize"].ToString();
                    try
                    {
                        // Empty NumericPrecision or NumericScale becomes "0". Worked cases: both
                        // "0" gives the ColumnSize (or "0" when it is empty); precision 10 with
                        // scale 0 gives length "10"; precision 10 with scale 2 gives length
                        // "10,2".
                        P = sMpgNumeric_Precision = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                        s = sMpgNumeric_Scale = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";

                        if (s == "0" && P == "0")
                        {
                            sMpgColumn_Lgth = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        }
                        else if (!string.IsNullOrEmpty(P) && (s == "0"))
                        {
                            sMpgColumn_Lgth = P;
                        }
                        else if ((!string.IsNullOrEmpty(s)) && (!string.IsNullOrEmpty(P)) && (int.Parse(s) > 0) && (int.Parse(P) > 0))
                        {
                            sMpgColumn_Lgth = P + "," + s;
                        }

                        // The lowercased DataTypeName is the key SetTypeToDW switches on; if it
                        // carries a parenthesised size, SetTypeToDW overwrites the length,
                        // precision and scale through its ref parameters.
                        string sourceType = dr["DataTypeName"].ToString().Trim().ToLower();

                        DsField dSField = new DsField()
                        {
                            name = DSValidColumn(NameSource),
                            type = SetTypeToDW(ref sMpgColumn_Lgth, ref sMpgNumeric_Precision, ref sMpgNumeric_Scale, out bool isDefault, sourceType),
                            isDefault = isDefault,
                            precision = sMpgNumeric_Precision,
                            scale = sMpgNumeric_Scale,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")
                        };

                        //Size
                        dSField.size = dSField.type.Contains('(') ? sMpgColumn_Lgth : (!string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0");
                        // The size line above keeps the computed length only when the warehouse
                        // type contains a parenthesis, such as varchar(max) giving "-1", and
                        // otherwise falls back to ColumnSize. The source type gets the length
                        // appended in parentheses only when a length exists, the type text has
                        // none, and GetTypeWithoutSize returns false; for example "numeric" with
                        // length "10,2" then becomes "numeric(10,2)".
                        dSField.sourceType = sourceType + ((!string.IsNullOrEmpty(sMpgColumn_Lgth) && !sourceType.Contains("(")) && !GetTypeWithoutSize(sourceType) ? "(" + sMpgColumn_Lgth + ")" : "");

                        // A key column whose name matches an existing field, compared lowercase
                        // and unbracketed, replaces that field at the same index so the column
                        // order stays; any other field is appended at the end.
                        if (dSField.isPk && dsTb.fields.Exists(f => f.name.DSLowerUnBracket().Equals(dSField.name.DSLowerUnBracket())))
                        {
                            dsTb.fields[dsTb.fields.FindIndex(f => f.name.DSLowerUnBracket().Equals(dSField.name.DSLowerUnBracket()))] = dSField;
                        }
                        else
                        {
                            dsTb.fields.Add(dSField);
                        }

                    }
                    catch (System.Exception ex)
                    {
                        // A failure for one column is logged and the loop moves on to the next
                        // column, so the returned table can lack that column.
                        DSUtilLog("[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip
                        + stmCurr.vStatement_SQLStatement + DSConstantArea.gAppCstLineSkip, "",
                        ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }
            }

            return dsTb;
        }

        #region Features for reading tables from the source and storing them for consultation.

        /// <summary>
        /// Runs the statement on the SQLite source only to get its schema. CommandBehavior.KeyInfo
        /// makes the reader report key information such as IsKey, and dt is replaced by
        /// GetSchemaTable, with one row per result column; no data rows are read. Errors are not
        /// rethrown: a failed open is merged into the result messages and clears
        /// Default.bDSMappedTable, other errors are only logged, and in both cases dt stays as
        /// passed in.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string result = string.Empty;
            try
            {
                using (SQLiteConnection myConnection = new SQLiteConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        myConnection.Open();
                    }
                    catch (System.Exception ex)
                    {
                        result = result + "[DS ERROR : 0306." + DSToolkitBase.LineNumber(143).ToString() + ",SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip;

                        RefreshControl.MergeMessageResult("[DS ERROR: SQLite 0303," + DSToolkitBase.LineNumber(145) + "] " + Default.DSinfo_TableName + ": There was an error communicating with the data source ("
                        + Default.dicDataSource[DataSource_Key].vDataSource_Name + "). Check your credentials and try again. If this error persists, contact your data base administrator." + DSConstantArea.gAppCstLineBreak + DSConstantArea.gAppCstLineBreak + "- " + ex.Message);
                        Default.bDSMappedTable = false;
                        return;
                    }

                    SQLiteCommand cmd = new SQLiteCommand(statemnt, myConnection);
                    cmd.CommandTimeout = 0;

                    Default.DSUtilLog(statemnt.ToString(), "_",
                                DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                    SQLiteDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.KeyInfo);
                    dt = reader.GetSchemaTable();

                    //Close Database Connections
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                result = "[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip
                + statemnt + DSConstantArea.gAppCstLineSkip;
                DSUtilLog(result, "",
                ETLExecutableName, 40, true, false);
            }
        }

        /// <summary>
        /// Appends the rows returned by statemnt into dt, which may already carry columns. Errors
        /// are logged and then thrown to the caller.
        /// </summary>
        public static void FillTargetTableSQLiteData(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string result = string.Empty;
            try
            {
                using (SQLiteConnection myConnection = new SQLiteConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        myConnection.Open();
                    }
                    catch (System.Exception ex)
                    {
                        // Unlike GetDataTableFromStatement, a failed open does not return here.
                        // Fill below still runs and opens the connection itself if it is closed;
                        // any exception from it is logged and rethrown by the outer catch.
                        RefreshControl.MergeMessageResult("[DS ERROR : 0306." + DSToolkitBase.LineNumber(182).ToString() + ",SQLite] " + Default.DSinfo_TableName + " - " + ex.Message, false);
                    }

                    SQLiteCommand cmd = new SQLiteCommand(statemnt, myConnection);
                    cmd.CommandTimeout = 0;

                    Default.DSUtilLog(statemnt.ToString(), "_",
                                DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                    SQLiteDataAdapter ADAPTER = new SQLiteDataAdapter(cmd);
                    ADAPTER.FillError += new FillErrorEventHandler(DataAdapter_FillError);
                    // Keeps standard .NET types in dt instead of provider-specific ones, so the
                    // columns hold plain values for the later bulk write.
                    ADAPTER.ReturnProviderSpecificTypes = false;

                    // With columns already present, Fill matches incoming columns by name; a value
                    // that cannot be stored raises FillError, and DataAdapter_FillError lets the
                    // fill go on.
                    ADAPTER.Fill(dt);

                    //Close Database Connections
                    ADAPTER.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                result = "[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip
                + statemnt + DSConstantArea.gAppCstLineSkip;
                DSUtilLog(result, "",
                ETLExecutableName, 40, true, false);
                // The rethrow lets ExecuteBulkCopy's outer catch report the failure; the error has
                // already been logged here.
                throw;
            }         
        }
        #endregion Features for reading tables from the source and storing them for consultation.


        /// <summary>
        /// Copies the rows of Data_Source_Statement from SQLite into Output_TableName in the
        /// warehouse. DSBulkCopyConfirm must be 0 on entry for the copy to run. It ends as
        /// POSITIVELY_CONFIRMED after WriteToServer returns, or as SYSTEM_ERROR after a warehouse
        /// open failure or a cancellation, and is otherwise left as it was. LocalComandResult is
        /// passed by value, so its text reaches callers only through MergeMessageResult and the
        /// logs.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // Read from the data source settings; the collate handling below can flip it, and it
            // also writes true back into the same settings, so later calls for that source start
            // with mapping on.
            bool ColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;

            bool isConsistentMapping = false;
            bool isMappingRetried = false;

            #region Process Bulk Copy records into processed SQLite temporary table within the Datawarehouse

            // On a 32-bit platform the method returns before any connection is made, leaving
            // DSBulkCopyConfirm unchanged.
            if (EnvrmPltfmBits == 32)
            {
                LocalComandResult = "[DS ERROR : 10477] " + Default.DSinfo_TableName + " - The connection unavailable for 32-bit platform. " + DSConstantArea.gAppCstLineSkip;
                return;
            }

            // This runs once and leaves through the break at the bottom. The only way round again
            // is the continue after the copy, which is taken once, when an attempt ends unconfirmed
            // while ColumnMappings is set.
            while (true)
            {
                try
                {
                    // With mappings on and no columns listed for the statement, the native table
                    // is mapped again with the remap flags set; any error here is swallowed and
                    // the copy still goes ahead.
                    if (ColumnMappings && stmCurr.vStamentColumnsList.Count == 0)
                    { //builds a nominal mapping, useful for handling collate conflict situations
                        DSUtilLog("Build column mapping", "_",
                                    ETLExecutableName, 50, false, DSLog.bDebug_on);

                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                        DSCMapping.MappingNativeTable(stmCurr, true);
                    }
                }
                catch { }

                try
                {
                    using (SqlConnection sConn = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                    {
                        DataTable data = new DataTable();

                        try
                        {
                            // The source's status in Default.dicDataSource is set to Connected
                            // once the warehouse connection opens.
                            sConn.Open();

                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            {
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A failed open sets SYSTEM_ERROR, which makes the test below skip the
                            // copy; the using block still disposes the connection.
                            LocalComandResult = LocalComandResult + "[DS ERROR : 0307.7407,SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip
                             + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;
                            MergeMessageResult(LocalComandResult, false);
                            DSBulkCopyConfirm = (int)StatusConfirm.SYSTEM_ERROR;
                        }

                        try
                        {
                            // Cancellation is turned into SYSTEM_ERROR instead of an exception, so
                            // the copy is skipped and the finally blocks still run.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (System.Exception)
                        {
                            DSBulkCopyConfirm = (int)StatusConfirm.SYSTEM_ERROR;
                        }

                        // Only a status still at 0 runs the copy; on the retry after continue, a
                        // status set to SYSTEM_ERROR during the first attempt stops it here.
                        if (DSBulkCopyConfirm == 0)
                        {
                            Default.DSUtilLog("Command -> " + Data_Source_Statement.ToString(), "_",
                                ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                            string commandTargetStructure = "SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + Output_TableName;

                            SqlDataAdapter ADAPTER = new SqlDataAdapter(new SqlCommand(commandTargetStructure, sConn) { CommandTimeout = 0 });

                            ADAPTER.Fill(data);
                            data.Clear();

                            // The warehouse SELECT filled data first, so it carries the target's
                            // column names and types; any rows it read there are cleared, so they
                            // are not copied in again. The adapter then appends the SQLite rows
                            // into those columns by name. Source columns with no match are added
                            // as extra columns, and ColumnConsistencyTest compares that count
                            // against the statement's column list.
                            FillTargetTableSQLiteData(Data_Source_Statement.Replace("[", "`").Replace("]", "`"), ref data, stmCurr.vStatement_DataSource_Key);

                            try
                            {
                                // Any exception from the count check counts as inconsistent, which
                                // sends an InvalidOperationException from the write into a remap
                                // and rethrow.
                                isConsistentMapping = ColumnConsistencyTest(data.Columns.Count, stmCurr.vStamentColumnsList.Count());
                            }
                            catch(System.Exception)
                            {
                                isConsistentMapping = false;
                            }

                            // TableLock takes a bulk update lock on the destination for the copy,
                            // and no external transaction is used; a BulkCopyTimeout of 0 means
                            // the write has no time limit.
                            using (SqlBulkCopy s = new SqlBulkCopy(sConn, SqlBulkCopyOptions.TableLock, null))
                            {
                                s.DestinationTableName = Output_TableName;
                                s.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                s.BulkCopyTimeout = 0;
                                s.EnableStreaming = true;

                                try
                                {
                                    // Without mappings, SqlBulkCopy matches columns by position,
                                    // so the order of data's columns must match the destination.
                                    // With mappings on, the DSColumnMapping list is used when it
                                    // succeeds; otherwise each data column maps to the destination
                                    // column of the same name.
                                    if (ColumnMappings)
                                    {
                                        List<SqlBulkCopyColumnMapping> cmList = new List<SqlBulkCopyColumnMapping>();
                                        if (DSColumnMapping(stmCurr, ref cmList, commandTargetStructure, Load_Content_ColumnCID))
                                        {
                                            foreach (var item in cmList)
                                            {
                                                s.ColumnMappings.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            foreach (DataColumn column in data.Columns)
                                            {
                                                s.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                                            }
                                        }
                                    }

                                    s.WriteToServer(data);

                                    // Set only once WriteToServer has returned without error.
                                    DSBulkCopyConfirm = (int)StatusConfirm.POSITIVELY_CONFIRMED;


                                    // The row count is gathered only when debug logging is on.
                                    // DSBulkCopy_RowCount is written only on the fallback path,
                                    // where the count comes from the warehouse temp table.
                                    if (DSLog.bDebug_on)
                                    {
                                        int nRecodsLoaded = 0;
                                        try
                                        {
                                            nRecodsLoaded = data.Rows.Count; ;
                                        }
                                        catch
                                        {
                                            nRecodsLoaded = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");

                                            DSBulkCopy_RowCount = nRecodsLoaded;
                                        }

                                        DSUtilLog(String.Format("Command successfully! {0} rows loaded", nRecodsLoaded), "_",
                                                               ETLExecutableName, 50, false, DSLog.bDebug_on);
                                    }
                                }
                                catch (InvalidOperationException ioe)
                                {
                                    // When the column counts disagree, the remapping is rebuilt
                                    // and the error goes to the outer catch, which does not retry.
                                    // When the counts agree, the error is reported and the retry
                                    // test after the finally decides.
                                    if (!isConsistentMapping)
                                    {
                                        Rebuild_Remapping(stmCurr);
                                        throw;
                                    }
                                    LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{2}] {0} - {1}" + DSConstantArea.gAppCstLineSkip, Default.DSinfo_TableName, ioe.Message, LineNumber());
                                    MergeMessageResult(LocalComandResult, false);
                                }
                                catch (System.Exception ex)
                                {
                                    // A collation or mapping error is recognised by its message
                                    // text. Traced: a first attempt with mappings off fails this
                                    // way, so mappings turn on and are saved, and the test after
                                    // the finally retries. If the retry fails the same way,
                                    // mappings turn off, the collate message is built, and no
                                    // further retry happens because isMappingRetried is set.
                                    if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping"))
                                    {
                                        if (!ColumnMappings)
                                        {
                                            ColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = true;
                                        }
                                        else
                                        {
                                            ColumnMappings = false;
                                            LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{2}] {0} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{1}", Default.DSinfo_TableName, DSConstantArea.gAppCstLineSkip, LineNumber(331)) + ex.Message + DSConstantArea.gAppCstLineSkip;
                                        }
                                    }
                                    else
                                    {
                                        LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{2}] {0} - {1}" + DSConstantArea.gAppCstLineSkip, Default.DSinfo_TableName, ex.Message, LineNumber(336));
                                    }
                                    MergeMessageResult(LocalComandResult, false);
                                }
                                finally
                                {
                                    // Cleanup errors are ignored so that the cancellation check
                                    // and the log below still run.
                                    try
                                    {
                                        ADAPTER.Dispose();
                                    }
                                    catch { }

                                    try
                                    {
                                        s.Close();

                                    }
                                    catch { }
                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (System.Exception)
                                    {
                                        DSBulkCopyConfirm = (int)StatusConfirm.SYSTEM_ERROR;
                                    }

                                    // The detailed structure log is written only when mappings are
                                    // off, an error message exists and the status is still
                                    // UNCONFIRMED. A failure that is about to be retried with
                                    // mappings is therefore not logged here; the outer finally can
                                    // still log it.
                                    if (!ColumnMappings && LocalComandResult != "" && DSBulkCopyConfirm == (int)StatusConfirm.UNCONFIRMED)
                                    {
                                        Default.DSUtilLog("[DS ERROR : 4304,SQLite]  " + LocalComandResult + "\r\n\t\t\t\t\t\t\t\t\t\t" + stmCurr.Work_LoadTempStructure
                                            + "\r\n\t\t\t\t\t\t\t\t\t\t" + stmCurr.Work_LoadFinalStructureinDW, 
                                        "Statement : " + Data_Source_Statement + "\r\n\t\t\t\t\t\t\t\t\t\tSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")"
                                            + "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") "
                                            + "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                            ETLExecutableName, 40, true, DSLog.bDebug_on);
                                    }
                                }//end finally

                                // The continue passes through the outer finally before the loop
                                // starts again, so its cancellation check and log run for each
                                // attempt.
                                if (DSBulkCopyConfirm != (int)StatusConfirm.POSITIVELY_CONFIRMED && ColumnMappings && !isMappingRetried)
                                {
                                    isMappingRetried = true;
                                    DSUtilLog("Set Active nominal column mapping", "_",
                                        ETLExecutableName, 50, false, DSLog.bDebug_on);

                                    continue;
                                }
                            }//end bulk
                        }
                    }

                }
                catch (System.Exception ex2)
                {
                    // Reached from the rethrow in the InvalidOperationException handler and from
                    // errors outside the write, such as the warehouse SELECT or
                    // FillTargetTableSQLiteData. The same collate rule applies, but no retry
                    // follows from here; a mapping turned on is kept only in the data source
                    // settings for later calls.
                    if (ex2.Message.ToLower().Contains("o id '") || ex2.Message.Contains("the locale id '") || ex2.Message.Contains("columnmapping"))
                    {
                        if (!ColumnMappings)
                        {
                            ColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = true;
                        }
                        else
                        {
                            ColumnMappings = false;
                            LocalComandResult = "[DS ERROR SQLite: 0311.7426] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, " +
                                "and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + ex2.Message + DSConstantArea.gAppCstLineSkip;

                        }
                    }
                    else
                    {
                        LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{2}] {0} - {1}", Default.DSinfo_TableName, ex2.Message, LineNumber(379)) + DSConstantArea.gAppCstLineSkip;
                    }
                    MergeMessageResult(LocalComandResult, false);
                }
                finally
                {
                    try
                    {
                        // A cancellation during the attempt overrides any earlier status with
                        // SYSTEM_ERROR, even POSITIVELY_CONFIRMED.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (System.Exception)
                    {
                        DSBulkCopyConfirm = (int)StatusConfirm.SYSTEM_ERROR;
                    }

                    // Logs the final error with the temp, warehouse and transformation structures
                    // when the attempt ended with a message and no settled status.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)StatusConfirm.UNCONFIRMED)
                    {
                        Default.DSUtilLog("[DS ERROR : 4306,SQLite]  " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + LocalComandResult + DSConstantArea.gAppCstLineSkip 
                            + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW, 
                            "Statement : " + Data_Source_Statement + DSConstantArea.gAppCstLineSkip + 
                            "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" + DSConstantArea.gAppCstLineSkip + 
                            "               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") " + DSConstantArea.gAppCstLineSkip + 
                            "               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", 
                            ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }

                break;
            }

            #endregion Process Bulk Copy records into processed SQLite temporary table within the Datawarehouse
        }

        /// <summary>
        /// Wraps Data_Source_Statement in an outer SELECT that keeps rows whose DeltaColumnCntrl
        /// value is at least Delta_Conditional_Source_Value, ordered by that column. The test is
        /// inclusive, so rows equal to the last value are read again. Each call wraps the current
        /// statement once more, so two calls nest two filters.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {

            #region builds the SELECT for the new source

            // The branch is chosen by substring of the uppercased source type, checking date
            // first: DATETIME takes the date branch, BIGINT the numeric one, and anything else is
            // compared as quoted text.
            string localDelta_DataType_Source = Delta_DataType_Source.ToUpper();
            if (localDelta_DataType_Source.Contains("DATE"))
            {
                if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                {
                    // An empty value falls back to a fixed early date so the filter still forms a
                    // complete comparison.
                    Delta_Conditional_Source_Value = "1900-01-01";
                }

                // Any T in the value becomes a space before it is quoted, and single quotes are
                // doubled below so the literal stays closed.
                Delta_Conditional_Source_Value = Delta_Conditional_Source_Value.Replace("T", " ");

                Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") AS DSRESULT " +
                    " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + Delta_Conditional_Source_Value.Replace("'", "''") + "' ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
            }
            else if (localDelta_DataType_Source.Contains("BIT") || localDelta_DataType_Source.Contains("FLOAT")
                || localDelta_DataType_Source.Contains("MONEY") || localDelta_DataType_Source.Contains("DECIMAL")
                || localDelta_DataType_Source.Contains("INT"))
            {
                if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                {
                    // The value is placed unquoted as a numeric literal; an empty value becomes 0.
                    Delta_Conditional_Source_Value = "0";
                }

                Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") AS DSRESULT " +
                    " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= " + Delta_Conditional_Source_Value
                    + " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
            }
            else
            {
                // A null value becomes an empty quoted string, so the filter reads
                // DeltaColumnCntrl >= ''.
                Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") AS DSRESULT " +
                    " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + (Delta_Conditional_Source_Value ?? "").Replace("'", "''") + "' ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
            }

            #endregion builds the SELECT for the new source
        }


        #region Mapping Matrix between SQLite and Datawarehouse Sqlserver 
        /// <summary>
        /// Turns a SQLite type name into a SQL Server column type. A size in parentheses is taken
        /// out of the name first: "numeric(10,2)" gives length "10,2", precision "10", scale "2"
        /// and type "numeric". A name with a space before the parenthesis, such as "decimal (8)",
        /// is split on the space instead, giving length "8" and type "decimal". Length, precision
        /// and scale come back through ref, and isDefault tells the caller the name matched no
        /// case.
        /// </summary>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, out bool isDefault, string sMpgColumnDWTempType = "")
        {
            isDefault = false;
            if (sMpgColumnDWTempType.Contains("("))
            {

                if (sMpgColumnDWTempType.Split('(')[0].Contains(" "))
                {
                    sMpgColumn_Lgth = sMpgColumnDWTempType.Split(' ')[1].Replace("(", "").Replace(")", "");
                    sMpgColumnDWTempType = sMpgColumnDWTempType.Split(' ')[0];
                }
                else
                {
                    sMpgColumn_Lgth = sMpgColumnDWTempType.Split('(')[1].Replace(")", "").Replace(" ", "");
                    sMpgColumnDWTempType = sMpgColumnDWTempType.Split('(')[0];
                }

                if (sMpgColumn_Lgth.Contains(","))
                {
                    sMpgColumn_Prcs = sMpgColumn_Lgth.Split(',')[0].Trim();
                    sMpgColumn_Scle = sMpgColumn_Lgth.Split(',')[1].Trim();
                }
            }
            string returnValue;

            // Matching is on the lowercased, trimmed name, so only these exact names are
            // recognised; names such as varchar, decimal or int take the default.
            switch (sMpgColumnDWTempType.ToLower().Trim())
            {
                case ("text"):
                    // A plain TEXT (no length) or a length above 255 becomes varchar(max), and the
                    // length is set to -1, as blob does below.
                    if (string.IsNullOrEmpty(sMpgColumn_Lgth) || int.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        returnValue = "varchar(max)";
                    }
                    else
                    {
                        returnValue = "varchar(" + sMpgColumn_Lgth + ")";
                    }
                    break;
                case ("datetime"):
                    returnValue = "datetime";
                    break;
                case ("blob"):
                    returnValue = "varbinary(max)";
                    sMpgColumn_Lgth = "-1";
                    break;
                // Only the exact name integer maps here, to the 32-bit SQL Server int.
                case ("integer"):
                    returnValue = "int";
                    break;
                case ("numeric"):
                    // The scale, converted with Convert.ToInt16, decides the form: scale "2" with
                    // precision "10" gives numeric(10,2), and scale "0" gives numeric(10).
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        returnValue = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    }
                    else
                    {
                        returnValue = "numeric(" + sMpgColumn_Prcs + ")";
                    }
                    break;
                case ("real"):
                    returnValue = "real";
                    break;
                // Unknown names fall back to varchar(255) with length 255 and precision 0; the
                // scale is left as it was.
                default:
                    returnValue = "varchar(255)";
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    isDefault = true;
                    break;

            };
            return returnValue;
        }

        /// <summary>
        /// Handles FillError for FillTargetTableSQLiteData: the error is merged and logged, and
        /// setting Continue to true keeps the Fill running instead of throwing.
        /// </summary>
        private static void DataAdapter_FillError(object sender, FillErrorEventArgs e)
        {
            RefreshControl.MergeMessageResult("[DS ERROR : SQLite 0495] " + e.Errors.Message, false);
            DSUtilLog("[DS ERROR : SQLite 0495] Data error during Fill: " + e.Errors.Message, "",
                ETLExecutableName, 40, true);
            e.Continue = true;
        }


        #endregion Mapping Matrix between SQLite and Datawarehouse Sqlserver 
        // carried over from DSCSQLiteLoad.cs
        public delegate void DoException(string message);

        public delegate void DoPreview();
    }
}
