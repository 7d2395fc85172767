/*
 * Reads the column layout of an Oracle source query, turns each column into a field description
 * with a SQL Server target type, and copies the query's rows into a SQL Server table with
 * SqlBulkCopy. GetTableFromStatementOracle runs the statement only for its schema through
 * GetDataTableFromStatement and types each column with SetOracleTypeToDW. MappingNativeColumns
 * then feeds those fields, numbered in order, to DSCMapping.MappingColumns. MountControls wraps
 * Data_Source_Statement in a delta filter, and ExecuteBulkCopy reads
 * RefreshControl.Data_Source_Statement, fills a DataTable shaped by the target table and writes it
 * out. State is shared through Delta_Conditional_Source_Value, Default.dicDataSource, the
 * cancellation token and the DSBulkCopyConfirm result (0 pending, 1 copied, -1 failed).
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using System.Security.Permissions;
using Microsoft.Data.SqlClient;
using System.Data.Common;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DSToolkitBase;
using static EvveRo.RENBELIX.DSConstantArea;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public static class DSCOracleLoad
    {
        /// <summary>
        /// Maps every field of the statement's table through DSCMapping.MappingColumns, passing a
        /// 1-based column order and integer length, precision and scale. Any exception, including
        /// an int.Parse failure, goes to the single catch, so the columns after the failing one are
        /// not mapped and the failure is merged into the run's messages.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            string tableName = string.Empty;
            string colType;
            string sColumn_Delta;
            bool boolean;
            int sColumn_Order = 0;
            try
            {
                DsTable dsTable = GetTableFromStatementOracle(stmCurr);
                DSCMapping.DisplayInfoStructure(0);
                foreach (DsField item in dsTable.fields)
                {
                    // Despite its name, tableName holds the column name here; the catch also reads
                    // it only as a local.
                    tableName = item.name;
                    string sSourceType = item.sourceType;
                    string sMpgColumn_Prcs = item.precision;
                    sColumn_Delta = item.scale;
                    boolean = item.isNull;
                    bool sInfo_isPK = item.isPk;
                    colType = item.type;
                    string sMpgColumn_Lgth = item.size;
                    int sInfo_PKOrder = item.PkOrder;
                    // isDefault is set by SetOracleTypeToDW when the Oracle type had no explicit
                    // case and fell back to varchar(max); such columns are still mapped after the
                    // warning.
                    if (item.isDefault)
                    {
                        Default.DSUtilLog($"[DS Warning : 01056,Oracle,{LineNumber()}] Failed during the table mapping column {tableName} in table {Default.DSinfo_TableName}, unexpected format({sSourceType}).", "", ETLExecutableName, 1, true);
                    }

                    // Incremented before mapping, so the first column is passed as order 1, the
                    // second as 2, and so on.
                    sColumn_Order++;
                    // The three strings are normalized by reference before the int.Parse calls
                    // below, because a value int.Parse cannot read would throw and end the loop
                    // through the catch.
                    DSCMapping.NormalizeLengthPrecisionScale(ref sColumn_Delta,ref sMpgColumn_Prcs,ref sMpgColumn_Lgth);
                    DSCMapping.MappingColumns(ref stmCurr, sColumn_Order, tableName, sSourceType, colType, int.Parse(sMpgColumn_Lgth), int.Parse(sMpgColumn_Prcs), int.Parse(sColumn_Delta), sInfo_isPK, sInfo_PKOrder);
                }
                DSCMapping.DisplayInfoStructure(2);
            }
            catch (Exception ex)
            {
                RefreshControl.MergeMessageResult("[DS ERROR : 01052." + LineNumber() + ",ORACLE] The query failed during table mapping. :" + Default.DSinfo_TableName + ".\r\nInvalid syntax or components: " + ex.Message + "\r\n'" + stmCurr.Work_StatementTemp + "'", true);
            }
        }

        /// <summary>
        /// Builds the field list from the statement's own column list (ConvertStmColListinTable)
        /// plus one DsField per schema row of the executed query whose name is not already in that
        /// list. If GetDataTableFromStatement fails, dt stays empty and only the statement's own
        /// columns come back. A row that throws while being converted is logged and skipped, and
        /// the loop goes on.
        /// </summary>
        public static DsTable GetTableFromStatementOracle(DSStatement stmCurr)
        {
            DsTable dsTable = null;
            DataTable dt = new DataTable();
            // The SQL is unbracketed first, and the DataSource_Key picks the Oracle connection
            // string.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.DSUnBracket(), ref dt, stmCurr.vStatement_DataSource_Key);
            dsTable = stmCurr.ConvertStmColListinTable();
            string tableName = "";
            string columnName = string.Empty;
            string precision = "0";
            string scale = "0";
            foreach (DataRow dr in dt.Rows)
            {
                columnName = dr["ColumnName"].ToString().Trim();
                // Names are compared lowercased and run through DSBracket on both sides, so a
                // column already listed in the statement is not added twice regardless of case or
                // brackets.
                if (dsTable.fields.FirstOrDefault(f => f.name.ToLower().DSBracket() == dr["ColumnName"].ToString().ToLower().DSBracket()) == null) 
                {
                    // tableName carries the size text for this column: it starts as ColumnSize and
                    // is replaced below by a precision or "precision,scale" string.
                    tableName = dr["ColumnSize"].ToString();
                    try
                    {
                        // A DBNull value gives an empty string from ToString, so a missing
                        // precision or scale becomes "0".
                        precision = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                       
                        scale = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";
                       
                        // Worked cases: precision 0 and scale 0 keep ColumnSize (text columns);
                        // precision 10 and scale 0 give "10"; precision 12 and scale 4 give
                        // "12,4".
                        if (scale == "0" && precision == "0")
                        {
                            tableName = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        }
                        else if (!string.IsNullOrEmpty(precision) && scale == "0")
                        {
                            tableName = precision; 
                        }
                        else if (!string.IsNullOrEmpty(scale) && !string.IsNullOrEmpty(precision) && int.Parse(scale) > 0 && int.Parse(precision) > 0)
                        {
                            // When scale is not below precision, for example precision 3 and scale
                            // 5, the text becomes "3,2" and the scale is forced to "2".
                            if (int.Parse(scale) >= int.Parse(precision))
                            {
                                tableName = precision + ",2";
                                scale = "2";
                            }
                            else
                            {
                                tableName = precision + "," + scale;
                            }
                        }
                        // ProviderType is the numeric OracleDbType value, so its enum name is
                        // taken and lowercased, for example Varchar2 becomes "varchar2". A number
                        // that is no member of the enum makes GetName return null, the ToLower
                        // call throws, and the row is skipped by the catch.
                        string colType = Enum.GetName(typeof(OracleDbType),int.Parse(dr["ProviderType"].ToString().Trim())).ToLower().Replace("system.","").Trim();
                        bool isDefault;
                        // Initializer members are assigned in the order written, so
                        // SetOracleTypeToDW runs before precision and scale are read and can
                        // rewrite them, and tableName, by reference first; a string longer than
                        // 255 leaves tableName as "-1".
                        DsField field = new DsField
                        {
                            name = Default.DSValidColumn(columnName),                          
                            type = SetOracleTypeToDW(ref tableName, ref precision, ref scale, out isDefault, colType),
                            isDefault = isDefault, 
                            precision = precision,
                            scale = scale,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")        
                        };
                        // field.size takes the worked size text only when ColumnSize itself
                        // contains "("; otherwise it is the raw ColumnSize, or "0" when that is
                        // empty.
                        field.size = dr["ColumnSize"].ToString().Contains("(")?tableName: !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        // Types that DSCMapping.GetTypeWithoutSize accepts keep the bare name;
                        // others get the size text appended, so varchar2 with size 50 becomes
                        // "varchar2(50)".
                        field.sourceType = DSCMapping.GetTypeWithoutSize(colType) ? colType : colType + (tableName!=""? "(" + tableName + ")" : "");                      
                        // A key column whose name, lowercased and unbracketed, matches an existing
                        // field replaces that field in place, keeping its position; every other
                        // field is appended at the end.
                        if (field.isPk && dsTable.fields.Exists(f => f.name.DSLowerUnBracket().Equals(field.name.DSLowerUnBracket())))
                        {
                            dsTable.fields[dsTable.fields.FindIndex(f => f.name.DSLowerUnBracket().Equals(field.name.DSLowerUnBracket()))] = field;
                        }
                        else
                        {
                            dsTable.fields.Add(field);
                        }
                    }
                    catch (Exception err)
                    {
                        Default.DSUtilLog("[DS ERROR ERL 137 - Oracle] " + Default.DSinfo_TableName + " - " + err.Message + gAppCstLineSkip + gAppCstLineSkip + stmCurr.vStatement_SQLStatement + gAppCstLineSkip, "", ETLExecutableName, 40, true);
                    }
                }
            }

            return dsTable;
        }

        /// <summary>
        /// Runs the statement against the Oracle source only to read its schema table into dt. On a
        /// failed open the error is merged into the run's messages, Default.bDSMappedTable is set
        /// to false and dt is returned unchanged; later failures are only logged, again leaving dt
        /// as passed in.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string LocalComandResult = string.Empty;
            try
            {               
                using (OracleConnection conn = new OracleConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception err)
                    {
                        LocalComandResult += "[DS ERROR : 0306." + LineNumber() + ",Oracle] " + Default.DSinfo_TableName + " - " + err.Message + gAppCstLineSkip;
                        // dicDataSource is indexed by the key again here, so a key missing from
                        // the dictionary throws inside this catch and is handled by the outer one.
                        RefreshControl.MergeMessageResult("[DS ERROR: Oracle 0303," + LineNumber() + "] " + Default.DSinfo_TableName + ": There was an error communicating with the data source (" + Default.dicDataSource[DataSource_Key].vDataSource_Name + "). Check your credentials and try again. If this error persists, contact your data base administrator." + gAppCstLineBreak + gAppCstLineBreak + "- " + err.Message + "", true, "");
                        Default.bDSMappedTable = false;
                        return;
                    }
                    // An ODBC date escape {d'...'} holding the current delta value is rewritten as
                    // an Oracle TO_DATE call: a trailing T00:00:00 is dropped inside the escape,
                    // and in the literal '/' becomes '-' and 'T' becomes a space. Statements
                    // without that exact escape pass through unchanged.
                    statemnt = statemnt.DSUnBracket().Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}", "TO_DATE('" + Delta_Conditional_Source_Value.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                    OracleCommand cmd = new OracleCommand(statemnt, conn);         
                    // A timeout of 0 lets the command run without a time limit.
                    cmd.CommandTimeout = 0;     
                    Default.DSUtilLog(statemnt.ToString(), "_", ETLExecutableName, 39, DSLog.gAppFlagDebugO_on);
                    // KeyInfo makes the provider include key information, which fills the IsKey
                    // column read by GetTableFromStatementOracle; no data rows are read before the
                    // reader is disposed.
                    OracleDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.KeyInfo);                    
                    // GetSchemaTable returns one row per result column, with ColumnName,
                    // ColumnSize, NumericPrecision, NumericScale, ProviderType, AllowDBNull and
                    // IsKey among its columns.
                    dt = reader.GetSchemaTable();
                    reader.Dispose();        
                    cmd.Dispose();
                }
            }
            catch(Exception err)
            {
                LocalComandResult = "[DS ERROR ERL 137 - Oracle] " + Default.DSinfo_TableName + " - " + err.Message + gAppCstLineSkip + gAppCstLineSkip + statemnt + gAppCstLineSkip;
                Default.DSUtilLog( LocalComandResult , "", ETLExecutableName, 40, true, false);
            }
        }

        /// <summary>
        /// Fills dt with the Oracle rows of the statement, after the same date-escape rewrite as
        /// GetDataTableFromStatement. dt arrives already holding the target table's columns, so the
        /// adapter fills columns of the same name and appends any source column it does not find.
        /// Any failure sets DSBulkCopyConfirm to -1, which makes ExecuteBulkCopy stop its loop.
        /// </summary>
        static void FillTargetTableOracleData(string statemnt, ref DataTable dt, int DataSource_Key, ref int DSBulkCopyConfirm)
        {
            string LocalComandResult = string.Empty;
            try
            {
                using (OracleConnection conn = new OracleConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    conn.Open();
                    statemnt = statemnt.DSUnBracket().Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}", "TO_DATE('" + Delta_Conditional_Source_Value.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                    OracleCommand cmd = new OracleCommand(statemnt, conn);
                    cmd.CommandTimeout = 0;
                    Default.DSUtilLog(statemnt.ToString(), "_", ETLExecutableName, 39, DSLog.gAppFlagDebugO_on);

                    OracleDataAdapter adapter = new OracleDataAdapter(cmd);
                    // With provider-specific types off, values arrive as standard .NET types
                    // rather than Oracle types, which SqlBulkCopy can write.
                    adapter.ReturnProviderSpecificTypes = false;
                    adapter.Fill(dt);
                    adapter.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception err)
            {
                LocalComandResult = $@"[DS ERROR Oracle: 0311.{LineNumber()}] {Default.DSinfo_TableName} - {err.Message}" + "||\r\n";
                Default.DSUtilLog(LocalComandResult, "", ETLExecutableName, 40, true, false);
                RefreshControl.MergeMessageResult(LocalComandResult);
                DSBulkCopyConfirm = -1;
            }
        }

        /// <summary>
        /// Copies the source query's rows into Output_TableName on the data warehouse.
        /// DSBulkCopyConfirm must be 0 on entry, since any other value makes the loop stop before
        /// copying. Each pass may build a column mapping, checks for cancellation, fills a
        /// DataTable from the target and source, then bulk copies it. A mapping or locale error in
        /// plain mode switches the data source to nominal mapping and runs one more pass. The outer
        /// catch and finally report what was not handled inside.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // bCModeNominalData chooses mapping by column name instead of by position; the setting
            // is kept per data source, so a switch made below also applies to later loads from
            // that source.
            bool bCModeNominalData = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;
            bool mappingConforms = false;
            bool nominalRetry = false;
            string SqlsStatemntDW;
            DataTable dataTable;

            try
            {
                // Selecting the insert columns from the target gives the DataTable the warehouse's
                // column names and types before the Oracle rows are added.
                SqlsStatemntDW = $"SELECT {stmCurr.Work_LoadInsertColumns} FROM {Output_TableName}";

                using (SqlConnection dbDWConnection = new SqlConnection(DataWarehouse.ConnectionStrings))
                {
                    dataTable = new DataTable();
                    try
                    {
                        dbDWConnection.Open();

                        // The data source is marked Connected once the warehouse connection has
                        // opened.
                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                        {
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                        }
                    }
                    catch (Exception err)
                    {
                        LocalComandResult +="[DS ERROR : 0309.7409] " + Default.DSinfo_TableName + " - " + err.Message + gAppCstLineSkip + DataWarehouse.Direct_Command + "||\r\n";
                        RefreshControl.MergeMessageResult(LocalComandResult);
                        // Setting -1 makes the first check in the loop break out, so no copy is
                        // tried without a warehouse connection.
                        DSBulkCopyConfirm = -1;
                    }

                    while (true)
                    {
                        try
                        {
                            // In nominal mode with an empty column list, the statement's mapping
                            // is rebuilt first; any error there is swallowed and the pass goes on.
                            if (bCModeNominalData && stmCurr.vStamentColumnsList.Count == 0)
                            {
                                Default.DSUtilLog("Build column mapping", 
                                    "_", ETLExecutableName, 50);
                                stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                                DSCMapping.MappingNativeTable(stmCurr, true);
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            // ThrowIfCancellationRequested throws only when cancellation was
                            // requested, so the result becomes -1 only in that case, and the check
                            // that follows leaves the loop.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception)
                        {
                            DSBulkCopyConfirm = -1;
                        }
                        finally
                        {
                            if (Default.cancelToken.Token.IsCancellationRequested)
                            {
                                Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", ETLExecutableName, 1, false, DSLog.bDebug_on, ComandLineAtive, true, 50000);
                            }
                        }
                        if (DSBulkCopyConfirm != 0)
                        {
                            break;
                        }

                        Default.DSUtilLog("Command -> " + RefreshControl.Data_Source_Statement, "_", ETLExecutableName, 39, DSLog.gAppFlagDebugO_on);
                        dataTable = new DataTable();
                        // A fresh DataTable is filled from the target on each pass so a retry does
                        // not carry rows or columns from the failed attempt.
                        SqlDataAdapter SqlsLocalDataAdapter = new SqlDataAdapter(new SqlCommand(SqlsStatemntDW, dbDWConnection) { CommandTimeout = 0 });
                        SqlsLocalDataAdapter.Fill(dataTable);
                        FillTargetTableOracleData(RefreshControl.Data_Source_Statement.DSUnBracket(), ref dataTable, stmCurr.vStatement_DataSource_Key, ref DSBulkCopyConfirm);

                        try
                        {
                            // Compares the filled table's column count with the statement's column
                            // list; the outcome only matters if the copy later throws
                            // InvalidOperationException.
                            mappingConforms = DSCMapping.ColumnConsistencyTest(dataTable.Columns.Count, stmCurr.vStamentColumnsList.Count());
                        }
                        catch
                        {
                            mappingConforms = false;
                        }

                        if(DSBulkCopyConfirm != 0)
                        {
                            break;
                        }

                        // TableLock takes a bulk update lock on the destination for the copy; the
                        // timeout of 0 removes the time limit, and streaming is enabled.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(dbDWConnection, SqlBulkCopyOptions.TableLock, null))
                        {
                            bulkCopy.DestinationTableName = Output_TableName ;
                            bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.EnableStreaming = true;
                            try
                            {
                                // Without any ColumnMappings, SqlBulkCopy matches source and
                                // destination columns by position; in nominal mode they are
                                // matched by name.
                                if (bCModeNominalData)
                                {
                                    var listBulkCopyColumnMapping = new List<SqlBulkCopyColumnMapping>();
                                    // DSColumnMapping builds explicit pairs from the statement and
                                    // the target query; when it returns false, each column of the
                                    // DataTable is mapped to the destination column of the same
                                    // name.
                                    if (RefreshControl.DSColumnMapping(stmCurr, ref listBulkCopyColumnMapping, SqlsStatemntDW, Load_Content_ColumnCID))
                                    {
                                        foreach (var item in listBulkCopyColumnMapping)
                                        {
                                            bulkCopy.ColumnMappings.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        foreach (DataColumn col in dataTable.Columns)
                                        {
                                            bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                                        }
                                    }
                                }      
                                bulkCopy.WriteToServer(dataTable);                                     
                                // 1 marks a completed copy; it also stops the retry check after
                                // the finally.
                                DSBulkCopyConfirm = 1;

                                //Debug Mode ON
                                if (DSLog.bDebug_on)
                                {
                                    int intTotalRecords = 0;
                                    // The row count is read only in debug mode, from the output
                                    // table name with a "_Temp" suffix, and stored in
                                    // DSBulkCopy_RowCount.
                                    intTotalRecords = DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "", false);
                                    DSBulkCopy_RowCount = intTotalRecords;
                                    Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", intTotalRecords), "_", ETLExecutableName, 50);
                                }
                            }
                            catch (InvalidOperationException ioe)
                            {
                                // When the column counts did not match, the statement's mapping is
                                // rebuilt and the exception is rethrown, leaving the loop for the
                                // outer catch. When they matched, the exception is reported and the
                                // result stays 0.
                                if (!mappingConforms)
                                {
                                    DSCMapping.Rebuild_Remapping(stmCurr);
                                    throw;
                                }
                                LocalComandResult = $@"[DS ERROR ORACLE: 0311.{LineNumber()}] {Default.DSinfo_TableName} - {ioe.Message}" + gAppCstLineSkip;
                                RefreshControl.MergeMessageResult(LocalComandResult);
                            }
                            catch (Exception Err)
                            {
                                // Messages about a locale id or a column mapping are treated as a
                                // mapping problem. The first one, in plain mode, turns nominal
                                // mode on for this data source and asks for a retry; if nominal
                                // mode was already on, it is turned off and a collation message is
                                // reported instead.
                                if (Err.Message.ToLower().Contains("o id '") || Err.Message.ToLower().Contains("the locale id '") || Err.Message.ToLower().Contains("columnmapping"))
                                {
                                    if (!bCModeNominalData)
                                    {
                                        // The chained assignment sets the stored data-source flag,
                                        // the local mode and the retry request to true in one
                                        // step.
                                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = bCModeNominalData = nominalRetry = true;
                                    }
                                    else
                                    {
                                        bCModeNominalData = false;
                                        LocalComandResult = $@"[DS ERROR ORACLE: 0311.{LineNumber()}] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field." + gAppCstLineSkip + Err.Message + gAppCstLineSkip;
                                    }
                                }
                                else
                                {
                                    LocalComandResult = $@"[DS ERROR ORACLE: 0311.{LineNumber()}] {Default.DSinfo_TableName} - {Err.Message}" + gAppCstLineSkip;
                                }
                                RefreshControl.MergeMessageResult(LocalComandResult);
                            }
                            finally
                            {
                                try
                                {
                                    SqlsLocalDataAdapter.Dispose();
                                }
                                catch
                                {
                                }
                                try
                                {
                                    bulkCopy.Close();
                                }
                                catch
                                {
                                }
                                try 
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                    DSBulkCopyConfirm = -1;
                                }
                                finally
                                {
                                    if (Default.cancelToken.Token.IsCancellationRequested)
                                    {
                                        Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", ETLExecutableName, 1, false, DSLog.bDebug_on, ComandLineAtive, true, 50000);
                                    }
                                }
                                // The detailed structure log is written only for a failure outside
                                // nominal mode that was not flagged -1; failures in nominal mode
                                // are logged after the loop.
                                if (!bCModeNominalData && LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                {
                                    Default.DSUtilLog("||[DS ERROR : 4304,ORACLE] " + Default.DSinfo_TableName + gAppCstLineSkip + LocalComandResult + gAppCstLineSkip + stmCurr.Work_LoadTempStructure + gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW, "Statement temp :" + SqlsStatemntDW + " \r\nStatement : " + RefreshControl.Data_Source_Statement + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", ETLExecutableName, 40, true, false);
                                }
                            }
                            // Another pass starts only when this pass has just turned nominal mode on
                            // and the copy has not set the result to 1; the loop begins again from the mapping check.
                            if (DSBulkCopyConfirm != 1 && bCModeNominalData && nominalRetry)
                            {
                                nominalRetry = false;
                                Default.DSUtilLog("Set Active nominal column mapping", "_", ETLExecutableName, 50);
                                continue;
                            }
                            // Every other outcome, success or failure, ends the loop after a
                            // single copy attempt.
                            break;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                // Only the first test lowercases the message, so the locale and mapping texts are
                // matched here only with their exact case. No retry is possible from here, so
                // switching to nominal mode only affects later loads from this data source.
                if (Err.Message.ToLower().Contains("o id '") || Err.Message.Contains("the locale id '") || Err.Message.Contains("columnmapping"))
                {
                    if (!bCModeNominalData)
                    {
                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = bCModeNominalData = true;
                    }
                    else
                    {
                        bCModeNominalData = false;
                        LocalComandResult = "[DS ERROR ORACLE: 0311.7429] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + Err.Message + "||\r\n";
                    }
                }
                else
                { 
                   LocalComandResult = $@"[DS ERROR ORACLE: 0311.{LineNumber()}] {Default.DSinfo_TableName} - {Err.Message}" + "||\r\n";
                }
                RefreshControl.MergeMessageResult(LocalComandResult);
            }
            finally
            {
                try
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception)
                {
                    DSBulkCopyConfirm = -1;
                }
                finally
                {
                    if (Default.cancelToken.Token.IsCancellationRequested)
                    {
                        Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", ETLExecutableName, 1, false, DSLog.bDebug_on, ComandLineAtive, true, 50000);
                    }
                }
                // The detailed structure log is written only when a message was built and the
                // result is still 0, that is, not copied and not cancelled or flagged as failed.
                if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                {
                    Default.DSUtilLog("||[DS ERROR : 4306,ORACLE] " + Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + RefreshControl.Data_Source_Statement + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", ETLExecutableName, 40, true, false);
                }

           }                  
        }

        /// <summary>
        /// Wraps Data_Source_Statement in an outer SELECT that keeps rows whose delta column is at
        /// or above Delta_Conditional_Source_Value and orders them by that column. The branch
        /// follows the delta data type by substring: a type containing DATE compares through
        /// TO_DATE, one containing BIT, FLOAT, MONEY, DECIMAL or INT compares as a bare number, and
        /// any other type, TIMESTAMP included, compares as a quoted string.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            switch (Delta_DataType_Source.ToUpper())
            {
                case var strDelta when strDelta.Contains("DATE"):
                    if(string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                    {
                        // An empty delta value is given the code's fixed starting date so that the
                        // first load reads every row.
                        Delta_Conditional_Source_Value = "1900-01-01";
                    }

                    // Turning T into a space first makes a time of T00:00:00 read " 00:00:00",
                    // which the next Replace removes, leaving only the date part.
                    Delta_Conditional_Source_Value = Delta_Conditional_Source_Value.Replace("T", " ").Replace(" 00:00:00","").Replace("T00:00:00","");
                    // Single quotes are doubled so the value stays inside the TO_DATE string
                    // literal.
                    Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") DSRESULT WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= TO_DATE('" + Delta_Conditional_Source_Value.Replace("/", "-").Replace("T", " ").Replace("'", "''") + "','YYYY-MM-DD HH24:MI:SS') ORDER by " + DSConstantArea.DeltaColumnCntrl;                  
                    break;
                case var strDelta when strDelta.Contains("BIT") || strDelta.Contains("FLOAT") || strDelta.Contains("MONEY") || strDelta.Contains("DECIMAL") || strDelta.Contains("INT"):
                    if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                    {
                        // With no stored value the numeric filter starts at 0; the value is placed
                        // in the SQL unquoted.
                        Delta_Conditional_Source_Value = "0";
                    }
                    Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") DSRESULT WHERE  DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= " + Delta_Conditional_Source_Value + " ORDER by " + DSConstantArea.DeltaColumnCntrl;
                    break;
                default:
                    // A null value is treated as an empty string and quotes are doubled, so the
                    // comparison is against a string literal.
                    Data_Source_Statement = "SELECT * FROM (" + Data_Source_Statement + ") DSRESULT WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + (Delta_Conditional_Source_Value ?? "").Replace("'", "''") + "' ORDER by " + DSConstantArea.DeltaColumnCntrl;
                    break;
            }
        }

        /// <summary>
        /// Turns a lowercased Oracle type name into SQL Server type text and may rewrite the length
        /// by reference, setting it to "-1" for the max types. Names without a case, such as
        /// "nvarchar2", fall to the default: varchar(max) with length "-1" and isDefault set, which
        /// MappingNativeColumns reports as a warning.
        /// </summary>
        public static string SetOracleTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, out bool isDefault, string sMpgColumnDSType = "")
        {
            isDefault = false;
            string columnType;

            // The name is cut at the first "(", so "varchar2(50)" is matched as "varchar2".
            var colType = sMpgColumnDSType.ToLower().Replace("system.","");
            if (colType.Contains("("))
            {
                colType = colType.Substring(0, colType.IndexOf("("));
            }

            switch (colType)
            {
                case "varchar2":
                case "varchar":
                case "nchar":
                case "char":
                    // The length must be numeric text, since long.Parse throws otherwise; 50 gives
                    // varchar(50), while 300 gives varchar(max) with length "-1".
                    if (long.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        columnType = "varchar(max)";
                    }
                    else
                    {
                        columnType = "varchar(" + sMpgColumn_Lgth + ")";
                    }
                    break;
                // The pattern case catches every name containing "timestamp", such as
                // "timestamptz" or "timestampltz", and maps it to datetime like "date".
                case string timesStamp when colType.Contains("timestamp"):
                case "date":
                    columnType = "datetime";
                    break;
                case "boolean":
                case "bool":
                case "bit":
                    columnType = "bit";
                    break;
                // Binary large objects and file locators become varbinary(max), with the length
                // set to "-1" like the other max types.
                case "blob":
                case "bfile":
                    columnType = "varbinary(max)";
                    sMpgColumn_Lgth = "-1";
                    break;
                case "clob":
                    sMpgColumn_Lgth = "-1";
                    columnType = "varchar(max)";
                    break;
                case "real":
                case "float":
                    columnType = "float";
                    break;
                case "long raw":
                case "float4":
                    columnType = "image";
                    break;
                case "double":
                case "double precision":
                    columnType = "float";
                    break;
                case "int":
                case "int32":
                case "int64":
                case "number":
                    // A comma means the caller built "precision,scale", so "12,4" gives
                    // numeric(12,4). Otherwise "10" gives bigint and "9" gives int.
                    if (sMpgColumn_Lgth.Contains(','))
                    {
                        columnType = "numeric(" + sMpgColumn_Lgth + ")";
                    }
                    else
                    {
                        columnType = (long.Parse(sMpgColumn_Lgth) > 9) ? "bigint" : "int";
                    }
                    break;
                case "numeric":
                    // Convert.ToInt16 requires numeric text in the scale; scale 2 with precision
                    // 10 gives numeric(10,2), and scale 0 gives numeric(10).
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        columnType = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    }
                    else
                    {
                        columnType = "numeric(" + sMpgColumn_Prcs + ")";
                    }
                    break;
                case "decimal":
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        columnType = "decimal(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    }
                    else
                    {
                        // A decimal with no positive scale still gets two decimal places, so
                        // precision 10 and scale 0 give decimal(10,2).
                        columnType = "decimal(" + sMpgColumn_Prcs + ",2)";
                    }
                    break;
                case "rowid":
                    columnType = "char(18)";
                    break;
                // The fallback keeps any unknown type loadable as text; isDefault is the only
                // signal that the type was not recognised.
                default:
                    {
                        sMpgColumn_Lgth = "-1";
                        columnType = "varchar(max)";
                        isDefault = true;
                        break;
                    }
            }
            return columnType;
        }
    }
}
