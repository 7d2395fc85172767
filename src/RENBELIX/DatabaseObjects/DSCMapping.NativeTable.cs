/*
 * Maps one statement's source table into column definitions and load commands for the data
 * warehouse, and writes the column definitions back to the [StatementColumn] metadata table when
 * they changed. When DSConstantArea.IsActiveInterface is set, only OData and Google Sheets data
 * sources are mapped. Control passes in a fixed order: cancellation and input checks, an optional
 * metadata reload, column-list building and a remap decision, the column mapping itself, a sort by
 * Ctrl_SortMapping, building the final and temporary table structures, and last the metadata save.
 * State is shared through the static Default and RefreshControl members and the statement's Work_*
 * fields. Default.bDSMappedTable is both the success flag that later steps check and the value the
 * method returns.
 */
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    { 

        /// <summary>
        /// Parsing ou descodificação da sentença sql do comando
        /// </summary>
        /// <param name="stmCurr">comados estruturado</param>
        /// <param name="IsParse">verdadeiro então faz decodificação analitica da sentença sql</param>
        public static bool MappingNativeTable(DSStatement stmCurr, bool IsParse = true)
        {
            // bRetorno is not the return value; it decides whether the column definitions are
            // saved to [StatementColumn] near the end.
            bool bRetorno = false;
            string sTable;
            DSDatasource dsx;
            try
            {
                DSSocket.LineTracker("    MappingNativeTable", DSToolkitBase.LineNumber());
                // The output table name is set only when it is still empty, so a name set earlier
                // in the run is kept.
                if (string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
                {
                    DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(stmCurr.vStatement_Name_Statement));
                }

                try
                {
                    // When cancellation was requested this throws, and the catch returns false;
                    // the finally block still runs first and logs the critical cancellation
                    // message.
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch { return false; }
                finally
                {
                    if (Default.cancelToken.Token.IsCancellationRequested)
                    {
                        Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Critical, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                    }
                }

                // A statement whose SQL text is empty or only whitespace cannot be mapped, so it
                // fails with error 4041 before any data source lookup.
                if (string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement.Trim()))
                {
                    RefreshControl.MergeMessageResult($"[DS ERROR : 4041.{DSToolkitBase.LineNumber()}] Failed during the table mapping {Default.DSinfo_TableName}. Non-existent Statement! ");
                    return false;
                }

                sTable = (stmCurr.vStatement_DsSchemaName != "" ? stmCurr.vStatement_DsSchemaName + "." : "").Replace("dbo.", "") + stmCurr.vStatement_DsTableName;
                // sTable holds the original source table name without brackets; it is the key
                // looked up in the metadata tables dictionary below.
                sTable = DSToolkitBase.DSUnBracket(DSStatement.GetOriginalTableFromStatement(stmCurr));
                // If the statement's data source key is not in dicDataSource, the indexer throws
                // and the outer catch logs error 5840.
                dsx = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];

                // With the interface active, any source that is neither OData nor Google Sheets is
                // rejected here; with it inactive, every source type continues.
                if (!RefreshControl.IsOdata((DataSource_Type)dsx.vDataSource_TypeID) && !RefreshControl.IsGSheet((DataSource_Type)dsx.vDataSource_TypeID) && DSConstantArea.IsActiveInterface)
                {
                    return false;
                }

                // Metadata reload is considered when nothing is cached, when the source has no
                // entry, or when the table is cached but has zero fields.
                if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) || (Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) && Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(sTable) && Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[sTable].fields.Count == 0))
                {
                    if (!RefreshControl.StructuralInspector || RefreshControl.IsOdata((DataSource_Type)dsx.vDataSource_TypeID) || RefreshControl.IsGSheet((DataSource_Type)dsx.vDataSource_TypeID))
                    {
                        // The reload needs stored dictionary metadata text and a pending remap
                        // reset; otherwise the cached metadata is used as it is.
                        if (!string.IsNullOrEmpty(dsx.vDataSource_DictionaryMetadada) && stmCurr.Work_Ctrl_RemapReset)
                        {
                            dsx.JsonToDSRoot();
                        }
                    }
                }

                // Both flags start as true; DSLDCVRFLSH is cleared later if the temporary and
                // final structures differ, and bDSMappedTable is cleared by any failure.
                Default.DSLDCVRFLSH = Default.bDSMappedTable = true;
                // Delta and result are cleared so that the later checks on ComandResult only see
                // messages from this call.
                RefreshControl.ClearDelta();
                RefreshControl.ClearResult();

                if (RefreshControl.IsAbortProcess())
                {
                    Default.bDSMappedTable = false;
                    return Default.bDSMappedTable;
                }


                Work_Statement(stmCurr);

                // Work state is cleared only when no final structure exists yet, so a statement
                // that was already mapped keeps its work data.
                if (string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW))
                {
                    ClearWork(stmCurr);
                }

                ColumnConvert(stmCurr);
                // Delta control is read only when no delta value has been set for this run.
                if (string.IsNullOrEmpty(RefreshControl.Delta_Value_NullOrEmpty))
                {
                    GetDeltaControl(stmCurr);
                }
                // A remap reset without a pending remap is dropped here, so RemapReset can only
                // carry forward together with Work_Ctrl_Remapping.
                if (!stmCurr.Work_Ctrl_Remapping)
                {
                    stmCurr.Work_Ctrl_RemapReset = false;
                }
                // Control columns are built only when the list is empty or its first name is
                // empty; the light SQL is used when present, or else it is derived from the full
                // SQL.
                if (stmCurr.Work_CtrlColumnName.Count == 0 || string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                {
                    BuildColumnList(string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light, stmCurr, IsParse);
                }

                // A count mismatch forces a remap; for example, 5 control column names against 4
                // mapped columns sets Work_Ctrl_Remapping.
                if (!stmCurr.Work_Ctrl_Remapping && stmCurr.Work_CtrlColumnName.Count() != stmCurr.vStamentColumnsList.Count)
                {
                    stmCurr.Work_Ctrl_Remapping = true;
                }

                if (RefreshControl.IsGSheet((DataSource_Type)dsx.vDataSource_TypeID))
                {
                    string sTableName = DSStatement.GetOriginalTableFromStatement(stmCurr);
                    // For Google Sheets the metadata object is loaded only for this data source
                    // key when ThisTableisinDicMetadataObj returns true.
                    if (ThisTableisinDicMetadataObj(sTableName, dsx.vDataSource_Key))
                    {
                        DSControlMetaData.LoadGSheetMetadataObject(false, sTableName, new int[] { stmCurr.vStatement_DataSource_Key });
                    }
                    // The same check runs again after the load; a true result ends the mapping
                    // with MP7580, with any ComandResult already set used as the message.
                    if (ThisTableisinDicMetadataObj(sTableName, dsx.vDataSource_Key))
                    {
                        stmCurr.Work_Ctrl_RemapReset = false;
                        RefreshControl.MergeMessageResult(string.IsNullOrEmpty(RefreshControl.ComandResult) ? $"[DS ERROR: MP7580] General table({sTableName}) mapping failure, this table not found, check data sources!" : RefreshControl.ComandResult, true);
                        Default.DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Critical, true, false);
                        return false;
                    }
                }

                if (!stmCurr.Work_Ctrl_Remapping)
                {
                    // With no remap pending, OData and Google Sheets column lists are compared
                    // with the list derived from the current statement to see whether the source
                    // query changed.
                    if (RefreshControl.IsOdata((DataSource_Type)dsx.vDataSource_TypeID) || RefreshControl.IsGSheet((DataSource_Type)dsx.vDataSource_TypeID))
                    {
                        var scls = GetColumnList_byStatement(string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light, stmCurr);
                        // A SELECT * load statement is skipped here because its column list is
                        // expanded later instead of compared.
                        if (!IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                        {
                            // A change is found by comma count or by text after lowering and
                            // removing brackets; for example "[a],[b]" (one comma) against
                            // "[a],[b],[c]" (two commas) differs, so the new list is stored and a
                            // full remap is set.
                            if ((Default.DSStringOccur(stmCurr.Work_CtrlColumnSList, ",") != Default.DSStringOccur(scls, ",")) || DSToolkitBase.DSLowerUnBracket(stmCurr.Work_CtrlColumnSList) != DSToolkitBase.DSLowerUnBracket(scls))
                            {
                                stmCurr.Work_CtrlColumnSList = scls;
                                ClearSequencTable(ref stmCurr);
                                stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                            }
                        }
                    }
                }
                // Mapping runs when there are no columns yet, a remap is pending, or the data
                // source has no dictionary metadata text.
                if (stmCurr.vStamentColumnsList.Count == 0 || stmCurr.Work_Ctrl_Remapping || dsx.vDataSource_DictionaryMetadada.ToString().Trim() == "")
                {
                    Default.DSUtilLog("              Mapping Debug: " + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name + "." + stmCurr.vStatement_Name_Statement);
                    try
                    {
                        if (RefreshControl.IsOdata((DataSource_Type)dsx.vDataSource_TypeID) || RefreshControl.IsGSheet((DataSource_Type)dsx.vDataSource_TypeID))
                        {

                            // A star column list is expanded into explicit columns before mapping,
                            // so each column can get its own definition.
                            if (IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                            {
                                ColumnListExpandingExplicitly(stmCurr);
                            }
                            stmCurr.Work_Ctrl_RemapReset = false;
                            if (isnull_Work_CtrlColumnSList(stmCurr) || stmCurr.Work_Ctrl_Remapping)
                            {
                                // When the table cannot be found in the data source dictionary, an
                                // error message is built and mapping stops with false.
                                if (!ValidTableInDictionary(stmCurr, dsx))
                                {
                                    string stmTable = DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName);
                                    if (string.IsNullOrEmpty(stmTable))
                                    {
                                        stmTable = DSStatement.GetOriginalTableFromStatement(stmCurr);
                                    }
                                    // The display name is schema-qualified; for schema "src",
                                    // table "Orders" and statement "OrdersLoad", the message shows
                                    // "'[src].[Orders]' => OrdersLoad" because the names differ.
                                    if (!string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName))
                                    {
                                        stmTable = DSToolkitBase.DSBracket(stmCurr.vStatement_DsSchemaName) + "." + DSToolkitBase.DSBracket(stmTable);
                                    }
                                    if (DSToolkitBase.DSUnBracket(stmCurr.vStatement_Name_Statement, false).ToLower() != DSToolkitBase.DSUnBracket(stmTable, false).ToLower())
                                    {
                                        stmTable = "'" + stmTable + "' => " + stmCurr.vStatement_Name_Statement;
                                    }
                                    // Parsing separates a SQL syntax error (88877, first error
                                    // token and line) from a table that is missing in the source
                                    // (88878).
                                    var sqlpr = ParseSQLServerSyntax(stmCurr.vStatement_SQLStatement);
                                    if (sqlpr.Count > 0)
                                    {
                                        RefreshControl.MergeMessageResult($"{stmTable} [88877] SQL Sintax Error {sqlpr[0].token}, Line {sqlpr[0].line}", true, sqlpr[0].token + "\r\n                                           " + stmCurr.vStatement_SQLStatement_Light);
                                        Default.DSUtilLog($"{stmTable} [88877] SQL Sintax Error {sqlpr[0].token}, Line {sqlpr[0].line}", sqlpr[0].token, DSConstantArea.ETLExecutableName, DSUtil.LogMessageType.Critical, false, DSLog.bDebug_on, false, true);
                                    }
                                    else
                                    {
                                        RefreshControl.MergeMessageResult($"[DS ERROR : 88878.{DSToolkitBase.LineNumber()}] Table {stmTable} is not being located in the source, check the correct spelling, existence or redo the mapping of the datasource metadata({dsx.vDataSource_Name}).", true);
                                    }
                                    return false;
                                }
                                // The source PK list and reset flag are cleared so that
                                // CreateMappingColumns rebuilds them from scratch.
                                stmCurr.WorkMappingColumns_SourcePK = string.Empty;
                                stmCurr.Work_Ctrl_RemapReset = false;
                                CreateMappingColumns(ref stmCurr, IsParse);
                            }
                        }
                        if (!stmCurr.Work_Ctrl_RemapReset)
                        {
                            // A control list that is missing, or whose first name is only "*",
                            // means no real columns were resolved, so a reset is forced.
                            if (isnull_Work_CtrlColumnName(stmCurr) || isnull_Work_CtrlColumnSList(stmCurr) || DSToolkitBase.DSUnBracket(stmCurr.Work_CtrlColumnName[0], false) == "*")
                            {
                                stmCurr.Work_Ctrl_RemapReset = true;
                            }
                        }


                        // Clearing the final structure makes the command-building step near the
                        // end rebuild it from the new mapping.
                        stmCurr.Work_LoadFinalStructureinDW = string.Empty;

                        if (stmCurr.Work_Ctrl_RemapReset)
                        {
                            stmCurr.Work_CtrlColumnSList = stmCurr.WorkMappingColumns_SourcePK = string.Empty;
                            // The device is the master device unless the data source names an
                            // agent device (any key of 0 or more).
                            int Devicekey = DSUtil.MasterDevicePK;
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AgentDevice_Key > -1)
                            {
                                Devicekey = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_AgentDevice_Key; //is the dataworkstation
                            }
                            // When this environment is not that device, columns are resolved from
                            // the statement text; when it is, Remapacolumn is called.
                            if (DSConstantArea.EnvrmDeviceKey != Devicekey)
                            {
                                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                                {
                                    BuildColumnList(stmCurr.vStatement_SQLStatement_Light, stmCurr, IsParse);
                                }
                                // Each fallback runs only while the control column list is still
                                // empty, so later steps are skipped once an earlier step fills it.
                                if (stmCurr != null && isnull_Work_CtrlColumnSList(stmCurr))
                                {
                                    stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(stmCurr.vStatement_SQLStatement_Light, stmCurr);
                                    CreateMappingColumns(ref stmCurr, IsParse);
                                }
                                if (stmCurr != null && isnull_Work_CtrlColumnSList(stmCurr))
                                {
                                    ValidCtrColumnLst(stmCurr, stmCurr.vStatement_SQLStatement_Light);
                                    if (stmCurr.Work_Ctrl_ColumnReset)
                                    {
                                        BuildCtrlColumn(stmCurr);
                                    }
                                }
                            }
                            else
                            {
                                Remapacolumn(stmCurr);
                            }
                        }
                        if (stmCurr.vStamentColumnsList.Count == 0)
                        {
                            CreateMappingColumns(ref stmCurr, IsParse);
                        }
                        // If the list is still empty for a SELECT * load, it is rebuilt from the
                        // mapped columns, expanded and validated, and bRetorno is set so the
                        // result is saved.
                        if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                        {
                            BuildWorkColumnListbyStamentColumnsList(stmCurr);
                            ColumnListExpandingExplicitly(stmCurr, true);
                            ValidCtrColumnLst(stmCurr, stmCurr.Work_LoadStatement);
                            bRetorno = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Default.DSUtilLog("[DS ERROR: MP7743] General table mapping failure, check data sources!", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Critical, true, false);
                        return false;
                    }
                    // If the process is aborting on an available source and the result text
                    // contains either marker code, the source is marked Unavailable so later
                    // statements on it are not mapped.
                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Unavailable && RefreshControl.IsAbortProcess())
                    {
                        if (RefreshControl.ComandResult.ToString().Contains("0303") || RefreshControl.ComandResult.ToString().Contains("0404"))
                        {
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                            return false;
                        }
                    }

                    if (Default.bDSMappedTable)
                    {
                        try
                        {
                            // U repeats the passes while swaps happen; A records whether any swap
                            // happened, for the log line.
                            bool U = true;
                            bool A = false;
                            if (stmCurr.vStamentColumnsList.Count > 0)
                            {
                                while (U)
                                {
                                    U = false;
                                    // This is a bubble sort from the end of the list; equal keys
                                    // never swap, so columns with the same key keep their order.
                                    for (int i = stmCurr.vStamentColumnsList.Count - 1; i > 0; i--)
                                    {
                                        if (stmCurr.vStamentColumnsList[i].Ctrl_SortMapping == 0)
                                        {
                                            // A zero key becomes Count + 1 so unsorted columns go
                                            // after sorted ones; for example keys [2,0,1] become
                                            // [2,4,1], then passes give [2,1,4], [1,2,4], and a
                                            // last pass with no swaps.
                                            stmCurr.vStamentColumnsList[i].Ctrl_SortMapping = stmCurr.vStamentColumnsList.Count + 1;
                                        }
                                        if (stmCurr.vStamentColumnsList[i - 1].Ctrl_SortMapping == 0)
                                        {
                                            stmCurr.vStamentColumnsList[i - 1].Ctrl_SortMapping = stmCurr.vStamentColumnsList.Count + 1;
                                        }
                                        if (stmCurr.vStamentColumnsList[i - 1].Ctrl_SortMapping > stmCurr.vStamentColumnsList[i].Ctrl_SortMapping)
                                        {
                                            // Any change in order marks the column definitions for
                                            // saving.
                                            RefreshControl.Save_Column_Definitions = true;
                                            (stmCurr.vStamentColumnsList[i], stmCurr.vStamentColumnsList[i - 1]) = (stmCurr.vStamentColumnsList[i - 1], stmCurr.vStamentColumnsList[i]);
                                            U = true;
                                            A = true;
                                        }
                                    }
                                }
                                if (A)
                                {
                                    Default.DSUtilLog("              Adjusting Column Ordering", "_", DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Information, true);
                                }
                                // The work column list is rebuilt so it follows the new column
                                // order.
                                BuildWorkColumnListbyStamentColumnsList(stmCurr);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                if (string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW) && Default.bDSMappedTable)
                {
                    // The target PK sequence must be set before MountCommands builds the
                    // structures that use it.
                    BuildTargetPKSequence(stmCurr);
                    MountCommands(ref stmCurr);
                    //Alguma coisia deu errada
                    if (string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW))
                    {
                        Default.bDSMappedTable = false;
                        Default.DSUtilLog("              General failure to establish field list ! ");
                    }

                    // The same case-insensitive NCHAR(max) to NVARCHAR(max) replacement is applied
                    // to the final structure, the temporary structure and DS_DClmnLName.
                    stmCurr.Work_LoadFinalStructureinDW = DSToolkitBase.DSReplace(stmCurr.Work_LoadFinalStructureinDW, "NCHAR(max)", "NVARCHAR(max)", StringComparison.CurrentCultureIgnoreCase);
                    stmCurr.Work_LoadTempStructure = DSToolkitBase.DSReplace(stmCurr.Work_LoadTempStructure, "NCHAR(max)", "NVARCHAR(max)", StringComparison.CurrentCultureIgnoreCase);
                    Default.DS_DClmnLName = DSToolkitBase.DSReplace(Default.DS_DClmnLName, "NCHAR(max)", "NVARCHAR(max)", StringComparison.CurrentCultureIgnoreCase);
                    // The structures are treated as separate when temporary and final differ or
                    // when a transformation has an AS alias in any of the four space and bracket
                    // forms.
                    if (stmCurr.Work_LoadTempStructure != stmCurr.Work_LoadFinalStructureinDW ||
                        stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS ") || stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS[") || stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS ") || stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS["))
                    {
                        // DSLDCVRFLSH is cleared to mark that the temporary and final structures
                        // are not the same.
                        if (Default.DSLDCVRFLSH)
                        {
                            Default.DSLDCVRFLSH = false;
                        }
                        Default.DSUtilLog(
                            "            Sql structure: " +
                            "Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n                                                         " +
                            "Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n                                                         " +
                            "Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") "
                            );
                    }
                    else
                    {
                        Default.DSUtilLog("              Sql structure: Unified(" + stmCurr.Work_LoadFinalStructureinDW + ") ");
                    }

                }
                else
                {
                    // This branch runs when a final structure already existed or mapping failed;
                    // it reports only when no other error message was recorded.
                    if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                    {
                        // For a data source whose metadata is not outdated, a failed mapping is
                        // set to remap on the next call and the cause is reported.
                        if (!DSDatasource.VerifyOutdated(dsx.vDataSource_Key))
                        {
                            if (!Default.bDSMappedTable)
                            {
                                stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                            }
                            var sqlpr = ParseSQLServerSyntax(stmCurr.vStatement_SQLStatement);
                            // If the full SQL has syntax errors and a light version exists, the
                            // light version is parsed and its errors are the ones reported.
                            if (sqlpr.Count > 0 && !string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light))
                            {
                                sqlpr.Clear();
                                sqlpr = ParseSQLServerSyntax(stmCurr.vStatement_SQLStatement_Light);
                            }
                            if (sqlpr.Count > 0)
                            {
                                RefreshControl.MergeMessageResult($"{stmCurr.vStatement_Name_Statement} [5838] SQL Sintax Error {sqlpr[0].token}, Line {sqlpr[0].line}", true, sqlpr[0].token + "\r\n                                           " + stmCurr.vStatement_SQLStatement_Light);
                                Default.DSUtilLog($"{stmCurr.vStatement_Name_Statement} [5838] SQL Sintax Error {sqlpr[0].token}, Line {sqlpr[0].line}", sqlpr[0].token, DSConstantArea.ETLExecutableName, DSUtil.LogMessageType.Critical, true);
                            }
                            else
                            {
                                // The message names DSinfo_TableName or, when that is empty, the
                                // output table name, and adds the column when DSColumnName is set.
                                string stabled = string.IsNullOrEmpty(Default.DSinfo_TableName) ? DSDataWarehouse.TableName_Out : Default.DSinfo_TableName;
                                RefreshControl.MergeMessageResult($"[DS ERROR : 5838.{DSToolkitBase.LineNumber()}] Failed during the table mapping {(Default.DSColumnName == "" ? "" : "column " + Default.DSColumnName + " in ")}table {stabled} not found.");
                                Default.DSUtilLog(
                                    $"[DS ERROR : 5838.{DSToolkitBase.LineNumber()}] Failed during the table mapping {(Default.DSColumnName == "" ? "" : "column " + Default.DSColumnName + " in ")}\r\n                                table {stabled}\r\n                                not found."
                                    , "", DSConstantArea.ETLExecutableName, DSUtil.LogMessageType.Critical, true);
                            }
                        }
                        else if (stmCurr.vStamentColumnsList.Count > 0)
                        {
                            ValidCtrColumnLst(stmCurr, stmCurr.Work_LoadStatement);
                        }
                    }
                    // This path returns without the column save below, so definitions are only
                    // saved after a new structure is built.
                    return Default.bDSMappedTable;
                }

                // If no columns are mapped yet, Remapacolumn is tried first and
                // CreateMappingColumns only when it still leaves the list empty.
                if (stmCurr.vStamentColumnsList.Count == 0)
                {
                    Remapacolumn(stmCurr);
                    if (stmCurr.vStamentColumnsList.Count == 0)
                    {
                        CreateMappingColumns(ref stmCurr, IsParse);
                    }
                }

                if (!bRetorno)
                {
                    // Saving happens when structural inspection is on, or when definitions changed
                    // or were reset, columns exist, mapping succeeded and ForceVMaxAll is off.
                    bRetorno = RefreshControl.StructuralInspector;
                    if (!bRetorno)
                    {
                        bRetorno = (RefreshControl.Save_Column_Definitions || stmCurr.Work_Ctrl_RemapReset) && stmCurr.vStamentColumnsList.Count > 0 && Default.bDSMappedTable && !Default.bDSLoadForceVMaxAll;
                    }
                }

                if (bRetorno)
                {
                    try
                    {
                        // Each column gets its own INSERT statement, because this header is
                        // repeated in front of every VALUES row.
                        string sqlcolumns = @"
                                    INSERT INTO [StatementColumn] ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],
                                            [SourceType],SourceTypeMirrored,[SourcePK],[SourcePKSequence],
                                            [TempType],[TempForceVMax],[TransformSQL],
                                            Load_ReplaceFilter,Load_UpsertFilter,[Load_FilterValue],[Load_FilterOperator],
                                            [TargetColumnName],[TargetType],[TargetPK],[TargetPKSequence],[TargetIsNulls]) 
                                            VALUES";
                        string svalues = string.Empty;
                        int icountn = 0;
                        string sOut = string.Empty;
                        // For a SELECT * statement the rows are saved in target column name order;
                        // otherwise the mapped order is kept.
                        var orderedList = ContainsSelectStar(stmCurr.vStatement_SQLStatement) ? stmCurr.vStamentColumnsList.OrderBy(a => a.TargetColumnName).ToList() : stmCurr.vStamentColumnsList;
                        foreach (DSStatementColumns fld in orderedList)
                        {
                            // Null text fields are set to empty so they are written as '' and not
                            // as a bare null.
                            if (string.IsNullOrEmpty(fld.TransformSQL))
                            {
                                fld.TransformSQL = string.Empty;
                            }

                            //Mirror type para a tabela de verificação se necessita de alterações
                            fld.SourceTypeMirrored = GetBasicFormat(fld.Temp_Tbl_Type);
                            if (string.IsNullOrEmpty(fld.TargetTypeConvertToAlterTBL))
                            {
                                fld.TargetTypeConvertToAlterTBL = fld.TargetType;
                            }
                            fld.TargetType = AjustColumnType(fld.TargetType);
                            fld.Temp_Tbl_Type = AjustColumnType(fld.Temp_Tbl_Type);
                            // Whatever was set above, TargetTypeConvertToAlterTBL ends up as the
                            // adjusted target type.
                            fld.TargetTypeConvertToAlterTBL = AjustColumnType(fld.TargetType);

                            if (string.IsNullOrEmpty(fld.Load_FilterValue))
                            {
                                fld.Load_FilterValue = string.Empty;
                            }
                            if (string.IsNullOrEmpty(fld.Load_FilterOperator))
                            {
                                fld.Load_FilterOperator = string.Empty;
                            }
                            // Duplicate target names are skipped by searching the joined bracketed
                            // names; with "[Id][Name]" already written, a second Id column is not
                            // saved.
                            if (!sOut.Contains(DSToolkitBase.DSBracket(fld.TargetColumnName)))
                            {
                                sOut += DSToolkitBase.DSBracket(fld.TargetColumnName);
                                fld.TransformSQL = DsAjustTransformation(" " + DSToolkitBase.DSBracket(dsx.vDataSource_Schema) + DSToolkitBase.DSBracket(stmCurr.vStatement_Name_Statement) + "." + fld.TargetColumnName + ".", fld.TransformSQL);
                                // ColumnID counts only the columns that are written, so IDs run
                                // from 1 to n with no gaps when duplicates are skipped.
                                icountn++;
                                // Text values go through DSQuotMarks and booleans are written as 1
                                // or 0; each row is its own statement ending in a semicolon.
                                svalues += string.Format(@"
                                            {0} ({1},{2},{3},'{4}',
                                                '{5}','{6}',{7},{8},
                                                '{9}',{10},'{11}',
                                                {12},{13},'{14}','{15}',
                                                '{16}','{17}',{18},{19},{20});"
                                            ,
                                            sqlcolumns,
                                            Default.vEntity_Key,
                                            stmCurr.vStatement_ID.ToString().Trim(),
                                            icountn,
                                            DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(fld.SourceColumnName)),
                                            DSToolkitBase.DSQuotMarks(fld.SourceType.ToLower()),
                                            DSToolkitBase.DSQuotMarks(fld.SourceTypeMirrored),
                                            fld.SourcePK ? 1 : 0,
                                            fld.SourcePKSequence,
                                            DSToolkitBase.DSQuotMarks(fld.Temp_Tbl_Type.ToLower()),
                                            fld.Temp_Tbl_ForceVMax ? 1 : 0,
                                            DSToolkitBase.DSQuotMarks(fld.TransformSQL),
                                            fld.Load_ReplaceFilter,
                                            fld.Load_UpsertFilter,
                                            DSToolkitBase.DSQuotMarks(fld.Load_FilterValue),
                                            DSToolkitBase.DSQuotMarks(fld.Load_FilterOperator),
                                            DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(fld.TargetColumnName)),
                                            DSToolkitBase.DSQuotMarks(fld.TargetType.ToLower()),
                                            fld.TargetPK ? 1 : 0,
                                            fld.TargetPKSequence,
                                            fld.TargetIsNulls ? 1 : 0
                                            );


                            }

                        }
                        // The batch first deletes this entity's rows for the statement, then
                        // inserts the new rows only if the Statement row still exists.
                        svalues = $@"
                                Delete{"[StatementColumn]"}{"FROM [StatementColumn] "}
                                        WITH (ROWLOCK) WHERE [Entity_Key]= {Default.vEntity_Key} AND 
                                            {"[StatementID]"}= {stmCurr.vStatement_ID.ToString().Trim()}; 
                                IF EXISTS(SELECT 1 FROM [Statement]WHERE[Entity_Key]={Default.vEntity_Key}" + @" AND [StatementID]=" + stmCurr.vStatement_ID.ToString().Trim() + @")
                                Begin
                                    " + svalues + @"
                                End";
                        // The delete and the inserts are sent as one command, using the metadata
                        // system's timeout, logging and retry settings.
                        MetaDataSystem.ExecuteNonQuery(svalues, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On);
                        // The logged count is every mapped column, skipped duplicates included;
                        // the SQL text is logged only in debug mode.
                        Default.DSUtilLog(
                            $"              Saving remapped structural adjustments. ({orderedList.Count}) Columns"
                            , DSLog.bDebug_on ? svalues : ""
                            , DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Information, true
                            );
                    }
                    catch (Exception ex)
                    {
                        // A failed save records error 5839 but does not change the mapping result.
                        RefreshControl.MergeMessageResult($"[DS ERROR : 5839.{DSToolkitBase.LineNumber()}] Failed during the table mapping {(Default.DSColumnName == "" ? "" : "column " + Default.DSColumnName + " in ")}table {Default.DSinfo_TableName}.");
                        Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Failed, true, false);
                    }
                    // The flags are cleared after the save attempt, whether it worked or failed,
                    // so the next call does not remap or save again unless something changes.
                    stmCurr.Work_Ctrl_RemapReset = stmCurr.Work_Ctrl_Remapping = RefreshControl.Save_Column_Definitions = false;
                }

            }
            catch (Exception ex)
            {
                // Any other exception is logged as 5840, and the method then returns whatever
                // bDSMappedTable holds at that point.
                Default.DSUtilLog($"[DS ERROR : 5840] - MappingNativeTable - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)DSUtil.LogMessageType.Failed, true, false);
            }
            return Default.bDSMappedTable;
        }
    }
}
