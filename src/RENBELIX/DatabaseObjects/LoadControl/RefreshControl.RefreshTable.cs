using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;

using static System.Collections.Specialized.BitVector32;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Returns false on a failed precondition, a mapping failure, a loader exception, a missing
        /// delta function, or a message still pending after the commit. It returns true at the end
        /// only when BulkCopyStatus is still 1 after the run log has been scanned for DS ERROR
        /// text. StmId is the key into Default.dicStatement and also becomes Work_StatementID.
        /// Load_Name_ is handed to most of the per-type loaders.
        /// </summary>
        public static bool RefreshTable(int StmId, string Load_Name_, string Loadtype)
        {
            // Start time for the timing shown by the Setting Table properties tracker, just before
            // the bulk copy begins.
            DateTime PropertiesStart = DateTime.Now;
            // Cleared for each table. The commit log message later prints it through
            // DSUnQuotMarks, so an empty value leaves only the leading dot in that message.
            Load_TitleControl = string.Empty;

            // An unknown statement key ends the call before any shared state beyond
            // Load_TitleControl has been touched, so nothing needs undoing.
            if (!Default.dicStatement.ContainsKey(StmId))
            {
                return false;
            }

            StartLoad_Name_Column();
            // Shared key for the current statement. The refresh-step and ObjectStats_Key updates
            // further down reach the statement through Default.dicStatement with this key, not
            // through leStatement.
            Work_StatementID = StmId;
            // Sets TimerUnlock to a time already in the past, twice the short DW command timeout
            // ago. With a 30 second short timeout it becomes now minus 60 seconds.
            TimerUnlock = DateTime.Now - TimeSpan.FromSeconds(
                            MainConnector.DataWarehouse.SQLCommandTimeoutShortSeconds * 2);

            // Refresh steps written through this field advance as follows: 0 here, 1 before the
            // bulk copy, 3 after it, 4 before the commit and 5 after it. An OData read that has
            // not reached its last page goes back to 3 instead of 5.
            Default.dicStatement[Work_StatementID].Work_RefreshStep = 0;

            // Holds the delta value as it was before the DW query reads a new one, so the old and
            // new values can be compared afterwards.
            string Delta_Conditional_Source_Value_Temp = string.Empty; //Odata Control
            // Unbracketed copy of the key columns, taken at the start of extraction. If
            // Work_LoadUKColumns has been emptied by the time the load starts, it is rebuilt from
            // this copy.
            string CheckUK = string.Empty;
            // Holds a row count returned by DSCount, not a count of characters.
            int NChars;
            int Attempt = 0;

            // leStatement comes straight from the dictionary. lecDT is looked up in
            // Default.dicDataSource by the statement's data source key, and the Dictionary indexer
            // throws KeyNotFoundException when that key is absent.
            DSStatement leStatement = Default.dicStatement[StmId];
            DSDatasource lecDT = Default.dicDataSource[leStatement.vStatement_DataSource_Key];
            // Progress line for the tracker, naming the statement whose table properties are being
            // set.
            DSSocket.LineTracker("Setting table Properties " + leStatement.vStatement_Name_Statement, DSToolkitBase.LineNumber(), false);

            // The output schema is resolved once per data source and stored back on lecDT. The
            // trimmed source schema is used when set, otherwise
            // DSDataWarehouse.DefaultSchemaName_Out; either is passed through
            // DSWhatIsMySchemaName.
            if (string.IsNullOrEmpty(lecDT.vDataSource_Out_Schema))
            {
                lecDT.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName((!string.IsNullOrEmpty(lecDT.vDataSource_Schema)) ?
                                                                                lecDT.vDataSource_Schema.ToString().Trim() : DSDataWarehouse.DefaultSchemaName_Out);
            }

            // Outcome of the load. 0 means no copy yet or no loader ran, 1 means a successful copy
            // or structural inspection, and -1 means an execution failure, a failed commit or a DS
            // ERROR found in the run log. Only 1 leads to the Statement row-count update and a
            // true result.
            int BulkCopyStatus = 0;
            Save_Column_Definitions = false;
            // The frozen, undefined and unavailable checks run only while no abort is pending.
            // Each reports through MergeMessageResult or SetMessageResult with the abort argument
            // true. The IsAbortProcess test right after the block decides whether the refresh
            // stops.
            if (!IsAbortProcess())
            {
                // A freeze is flagged by Work_Ctrl_isFreeze equal to 1 and raises message 8235
                // with the statement name.
                if (leStatement.Work_Ctrl_isFreeze == 1)
                {
                    MergeMessageResult("8235 " +
                                                    leStatement.vStatement_Name_Statement +
                                                    ", This table is frozen.", true, "");
                }
                // An empty statement SQL raises message 09101112, because nothing can be extracted
                // from the source without it.
                if (string.IsNullOrEmpty(leStatement.vStatement_SQLStatement))
                {
                    MergeMessageResult("09101112 " +
                                                    leStatement.vStatement_Name_Statement +
                                                    ", This table is undefined, please request a review.", true, "");
                }
                // An unavailable source is reported only when DSDatasource.VerifyOutdated returns
                // false for the statement's data source key. The message names the source and the
                // failing line tag.
                if ((lecDT.vDataSource_Status == DataSourceStatus.Unavailable))
                {
                    if (!DSDatasource.VerifyOutdated(leStatement.vStatement_DataSource_Key))
                    {
                        SetMessageResult(string.Format("[DS ERROR: 0404,{0}] There was an error communicating with the data source({1})." +
                                                "Check your credentials and try again." +
                                                "If this error persists, contact your data base administrator.", DSToolkitBase.LineNumber(), lecDT.vDataSource_Name), true, "");
                    }
                }
            }
            // Stops here when the checks above set an abort, or when one was already pending
            // before this call.
            if (IsAbortProcess()) return false;

            // Work_Statement runs before the access check and the column-list steps.
            // CheckAllowed_access is called at three stages in this method, with code 7 here, 6
            // before the bulk copy and 5 before the commit.
            DSCMapping.Work_Statement(leStatement);
            CheckAllowed_access(leStatement.vStatement_Key, leStatement.vStatement_Name_Statement, leStatement.TablesAssociates, "7");
            // When no control column list exists, BuildColumnList builds one from
            // Work_StatementTemp. If that still yields nothing while the statement has mapped
            // columns, ValidCtrColumnLst derives the list from the light SQL.
            if (string.IsNullOrEmpty(leStatement.Work_CtrlColumnSList))
            {
                DSCMapping.BuildColumnList(leStatement.Work_StatementTemp, leStatement, true);

                if (string.IsNullOrEmpty(leStatement.Work_CtrlColumnSList) &&
                    leStatement.vStamentColumnsList.Count > 0)
                {
                    DSCMapping.ValidCtrColumnLst(leStatement, leStatement.vStatement_SQLStatement_Light);
                }
            }

            // The condition groups as (no dictionary metadata and OData) or GSheet. An OData
            // source refreshes its dictionary only while that dictionary is empty, but a GSheet
            // source refreshes it on every call.
            if ((string.IsNullOrEmpty(lecDT.vDataSource_DictionaryMetadada) &&
                                            IsOdata((DataSource_Type)lecDT.vDataSource_TypeID)) || IsGSheet((DataSource_Type)lecDT.vDataSource_TypeID))
            {
                if (DSLog.bDebug_on)
                    Default.DSUtilLog("    Refresh Datasource (" + lecDT.vDataSource_Name + ")", "_", DSConstantArea.ETLExecutableName, 1, false, true);

                DSDatasource.RefreshDataSourceDictionary(lecDT.vDataSource_Key);
            }


            // A source that is not the data warehouse itself and still has no dictionary metadata
            // is validated against the dictionary, but only when no control list exists. Its
            // column list is then populated from the data source.
            if (string.IsNullOrEmpty(lecDT.vDataSource_DictionaryMetadada) &&
                !lecDT.vDataSource_isDW)
            {
                if (string.IsNullOrEmpty(leStatement.Work_CtrlColumnSList))
                {
                    DSCMapping.ValidTableInDictionary(leStatement, lecDT);
                }
                Default.DSPopulateColumnList(leStatement.vStatement_DataSource_Key);
            }

            // Second chance to produce the light SQL that the ValidCtrColumnLst call below needs.
            // If it is still empty there, Light_Statement derives one from the full SQL on the
            // spot.
            if (string.IsNullOrEmpty(leStatement.vStatement_SQLStatement_Light))
                DSCMapping.Work_Statement(leStatement);

            // Target table name used by all DDL, counts and macros below. It is the statement name
            // passed through DSUnBracket and then DSUnWithoutHarps.
            DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(leStatement.vStatement_Name_Statement, false));

            DSCMapping.ValidCtrColumnLst(leStatement, string.IsNullOrEmpty(leStatement.vStatement_SQLStatement_Light) ?
                                                                                            DSCMapping.Light_Statement(leStatement.vStatement_SQLStatement) : leStatement.vStatement_SQLStatement_Light);

            // The source table name is kept only if it appears inside the load statement, with
            // both sides bracketed and upper-cased for the comparison. Otherwise SetTableName
            // recomputes it on the statement, and the recomputed vStatement_DsTableName is used as
            // it stands, without the unbracketing.
            TableNameSource = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(leStatement.vStatement_DsTableName, false));
            if (string.IsNullOrEmpty(TableNameSource) ||
                    !DSToolkitBase.DSBracket(leStatement.Work_LoadStatement.ToUpper())
                            .Contains(DSToolkitBase.DSBracket(TableNameSource.ToUpper())))
            {
                DSCMapping.SetTableName(leStatement);
                TableNameSource = leStatement.vStatement_DsTableName;
            }

            // A UI line and a log entry mark the start of the upload for this target table. The
            // log entry carries a line tag.
            RefreshUIDisplay.DSTskEvCpLine = "         Upload - " + DSDataWarehouse.TableName_Out;
            Default.DSUtilLog(RefreshUIDisplay.DSTskEvCpLine + " [RL " + DSToolkitBase.LineNumber() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

            // Table name used in the error, retry and status messages of this refresh, taken from
            // the statement's original table.
            Default.DSinfo_TableName = DSStatement.GetOriginalTableFromStatement(leStatement);

            // Log   Statement SQL
            Default.DSUtilLog("            SQL Statement Base: " + leStatement.Work_LoadStatement, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
            // DEFKey and DEFDT are reset for each table, so a statement without filter or key
            // columns does not inherit the values of the previous one.
            Default.DSinfo_DEFKey = string.Empty;
            Default.DSinfo_DEFDT = string.Empty;

            if (!string.IsNullOrEmpty(leStatement.ActiveFilterColumnsName)) Default.DSinfo_DEFDT = leStatement.ActiveFilterColumnsName;
            // Turns the comma-separated key list into bracketed names. Worked example: 'Id, Code'
            // first becomes 'Id],[ Code', then '[Id],[ Code]'. The two space trims then give
            // '[Id],[Code]' before DSDualBracket is applied.
            if (!string.IsNullOrEmpty(leStatement.vStatement_LoadUKColumns))
            {
                Default.DSinfo_DEFKey = leStatement.vStatement_LoadUKColumns;
                Default.DSinfo_DEFKey = "[" + Default.DSinfo_DEFKey.Replace(",", "],[") + "]";
                Default.DSinfo_DEFKey = DSToolkitBase.DSDualBracket(Default.DSinfo_DEFKey.Replace(" ]", "]").Replace("[ ", "["),false);
            }
            // Start time with milliseconds, in yyyy-MM-dd HH:mm:ss.fff form. At the end, the
            // table-stats query picks only rows whose DTBegin is at or after this time, so stats
            // from earlier runs of the same table are ignored.
            Default.DTBSDateSTART = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

            // Guards against a null data source, or one whose key differs from the statement's.
            // Both messages are logged and the refresh ends with false.
            if ((lecDT == null) || (lecDT.vDataSource_Key != leStatement.vStatement_DataSource_Key))
            {
                Default.DSUtilLog(string.Format("[DS ERROR: 7051] Unexpected failure to allocate the current datasource ID({0}){1}",
                        leStatement.vStatement_DataSource_Key, DSConstantArea.gAppCstLineSkip), "_", DSConstantArea.ETLExecutableName,
                                                    1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                // The user-facing message names the table and carries the abort argument false.
                // The accumulated ComandResult is then logged.
                MergeMessageResult("[DS ERROR : 7096] unexpected connection failure, in the " + Default.DSinfo_TableName + " table datasource." + DSConstantArea.gAppCstLineSkip, false, "");
                Default.DSUtilLog(ComandResult, "_", DSConstantArea.ETLExecutableName,
                                                    1, false, true, true);

                return false;
            }

            // The connection string is built on first use and cached on lecDT. It is then copied
            // to the static DSDatasource.sDataSource_ConnectionStrings.
            if (string.IsNullOrEmpty(lecDT.vDataSource_ConnectionStrings))
                lecDT.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(lecDT);

            DSDatasource.sDataSource_ConnectionStrings = lecDT.vDataSource_ConnectionStrings;

            // Inside the edit callback, a description is built from the source type and the fields
            // that identify it, such as server and database, a file path or a DSN. The stored
            // description on dtsAux changes, and the log shows it, only when it differs from the
            // previous one. The source name is logged on every call.
            DSToolkit.DSDatasourceEdit(lecDT.vDataSource_Key, (dtsAux) =>
            {
                string Conn_Description = string.Empty;
                switch ((DataSource_Type)lecDT.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        Conn_Description = "MS SQL : " + lecDT.vDataSource_ServerName + "\\" + lecDT.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        Conn_Description = "ODBC : " + lecDT.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        Conn_Description = "OData : " + lecDT.vDataSource_OURL;
                        break;
                    case DataSource_Type.EXCEL:
                        Conn_Description = "MS Excel : " + lecDT.vDataSource_ExcelFilePath;
                        break;
                    // Excel Online takes its description from the same file path field as desktop
                    // Excel.
                    case DataSource_Type.EXCEL_ONLINE:
                        Conn_Description = "MS Excel Online : " + lecDT.vDataSource_ExcelFilePath;
                        break;
                    case DataSource_Type.CSV:
                        Conn_Description = "Text(csv) : " + lecDT.vDataSource_CsvFilePath;
                        break;
                    case DataSource_Type.ACCESS:
                        Conn_Description = "MS Access : " + lecDT.vDataSource_AccessFilePath;
                        break;
                    case DataSource_Type.POSTGRES:
                        Conn_Description = "Postgres : " + lecDT.vDataSource_ServerName + "\\" + lecDT.vDataSource_DBName;
                        break;
                    case DataSource_Type.GSHEET:
                        Conn_Description = "GSheets : " + lecDT.vDataSource_GSpredsheetID;
                        break;
                    case DataSource_Type.Extract_API:
                        Conn_Description = "Extract API : " + lecDT.vDataSource_Alias;
                        break;
                    case DataSource_Type.MARIADB:
                        Conn_Description = "MariaDB : " + lecDT.vDataSource_ServerName + "\\" + lecDT.vDataSource_DBName;
                        break;
                    case DataSource_Type.MYSQL:
                        Conn_Description = "MySQL : " + lecDT.vDataSource_ServerName + "\\" + lecDT.vDataSource_DBName;
                        break;
                    case DataSource_Type.ORACLE:
                        Conn_Description = "Oracle : " + lecDT.vDataSource_ServerName + "\\" + lecDT.vDataSource_DBName;
                        break;
                    case DataSource_Type.CLICKUP:
                        Conn_Description = "ClickUp : " + lecDT.vDataSource_DBName;
                        break;
                    // SQLite takes its description from the Access file path field.
                    case DataSource_Type.SQLITE:
                        Conn_Description = "SQLite : " + lecDT.vDataSource_AccessFilePath;
                        break;
                    // Any type not listed, including unknown ids, gets a fixed placeholder
                    // description.
                    default:
                        Conn_Description = "Undefined connection.";
                        break;

                }

                string LocMessageInfo = "            Connect DataSouce  : ";
                // When the description has not changed, the log entry holds only the header and
                // the source name.
                if (dtsAux.sDataSource_Description != Conn_Description)
                {
                    LocMessageInfo = LocMessageInfo + "\r\n                                                      " + Conn_Description;
                    dtsAux.sDataSource_Description = Conn_Description;
                }
                LocMessageInfo = LocMessageInfo + "\r\n                                                      " + dtsAux.vDataSource_Name;
                Default.DSUtilLog(LocMessageInfo, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
            });

            // Key columns are normalized by DSSplitColumnCommaWithBracket before the mapping loop.
            // The same normalization is applied again when the CTLSTKey macro is built.
            leStatement.Work_LoadUKColumns = Default.DSSplitColumnCommaWithBracket(leStatement.Work_LoadUKColumns);
            NChars = 0;
            // Table_COUNT and NChars start at zero for this table. The OData block further down
            // may reset Table_COUNT again when paging restarts.
            Table_COUNT = NChars = 0;
            // Set by the mapping loop. If it is still false after the loop, the work fields are
            // cleared and the refresh ends.
            bool MappingIsOk = false;
            // Any exception during mapping, including one from SetloadStart or MountCommands,
            // becomes error 0105 with the failing line tag and ends the refresh with false.
            try
            {
                Clear_Garbage_Collector();

                // An empty temp structure means no earlier mapping survived, so the working fields
                // are cleared before mapping starts.
                if (leStatement.Work_LoadTempStructure.ToString().Trim() == "")
                {
                    DSCMapping.ClearWork(leStatement);
                }

                //Start date and time Refresh this table.
                DSControlMetaData.SetloadStart(ref leStatement);

                // DSinfo_Table_CMD is not reset here, so it collects one line per refreshed table
                // across calls.
                Default.DSinfo_Table_CMD = Default.DSinfo_Table_CMD + DSDataWarehouse.TableName_Out + DSConstantArea.gAppCstLineSkip;
                try
                {
                    // SetLoadType is skipped in JustCheckCreate mode, and any exception it throws
                    // here is ignored. The extraction phase calls it again inside its own try.
                    if (!JustCheckCreate) SetLoadType(leStatement);
                }
                catch
                {
                }
                if (IsAbortProcess()) return false;

                // Up to four mapping attempts, with Attempt running from 0 to 3. A cancellation
                // breaks out with MappingIsOk false, which leads to ClearWork and a false return
                // after the loop.
                for (Attempt = 0; Attempt < 4; Attempt++)
                {
                    try
                    {
                        // ThrowIfCancellationRequested turns a pending cancellation into an
                        // exception. The catch then breaks out of the loop, and the finally logs
                        // the cancellation before control leaves. MappingIsOk stays false in that
                        // case, because every earlier pass that succeeded would already have left
                        // the loop.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        break;
                    }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                            Default.DSUtilLog(" Is Cancellation Requested : " + leStatement.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName,
                                                        1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                    }

                    // A retry pass logs and displays the attempt number, then pauses for
                    // DefaultTimeThreadSleep before mapping again.
                    if (Attempt > 0)
                    {
                        Default.DSUtilLog(Default.DSinfo_TableName + " Retry #" + Attempt.ToString().Trim() + " (M).", "_", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, DSLog.bDebug_on);
                        RefreshUIDisplay.DSTskEvCpLine = "         Retry #" + Attempt.ToString().Trim() + " - " + Default.DSinfo_TableName;
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                        // If the previous pass left a message, the load start is recorded again
                        // and a remap is forced. If a remap was already under way, RemapReset is
                        // set as well.
                        if (!string.IsNullOrEmpty(ComandResult))
                        {
                            DSControlMetaData.SetloadStart(ref leStatement);
                            if (leStatement.Work_Ctrl_Remapping)
                                leStatement.Work_Ctrl_RemapReset = true;

                            leStatement.Work_Ctrl_Remapping = true;
                        }
                    }

                    // With no mapped columns both flags are forced on, so MappingNativeTable is
                    // guaranteed to run on this pass.
                    if (leStatement.vStamentColumnsList.Count == 0)
                    {
                        leStatement.Work_Ctrl_Remapping = leStatement.Work_Ctrl_RemapReset = true;
                    }

                    // Clears the previous pass's message, so the 01052 test after mapping sees
                    // only this pass's result.
                    ClearResult();
                    // DSTskEvTbLine and DSTskTitleInf are saved here and restored right after
                    // mapping, so the UI shows the same lines before and after it.
                    string SavedEvTbLine = RefreshUIDisplay.DSTskEvTbLine;
                    string SavedTitleInf = RefreshUIDisplay.DSTskTitleInf;

                    // MountCommands is asked to fill the temp structure while it is empty.
                    if (string.IsNullOrEmpty(leStatement.Work_LoadTempStructure.ToString().Trim()))
                    {
                        DSCMapping.MountCommands(ref leStatement);
                    }

                    // MappingNativeTable runs when there is still no temp structure or a remap is
                    // flagged. An existing structure with no remap request counts as already
                    // mapped.
                    if ((string.IsNullOrEmpty(leStatement.Work_LoadTempStructure.ToString().Trim())) ||
                        (leStatement.Work_Ctrl_Remapping))
                    {
                        if (leStatement.Work_Ctrl_Remapping)
                            Default.DSUtilLog("              *4  Dictionary statement Column (ColumnsList)is null.", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping);
                        MappingIsOk = DSCMapping.MappingNativeTable(leStatement, true);
                    }
                    else
                    {
                        MappingIsOk = true;
                    }

                    RefreshUIDisplay.DSTskEvTbLine = SavedEvTbLine;
                    RefreshUIDisplay.DSTskTitleInf = SavedTitleInf;

                    if (MappingIsOk)
                        break;

                    // Any failed pass with Attempt above 2 sets the abort state, with or without the
                    // 01052 text. Setting Attempt to 10 then ends the loop.
                    if ((Attempt > 2) && (ComandResult.ToString().Contains("01052")) &&
                        !IsAbortProcess())
                    {
                        SetAbortProcess();
                    }

                    if (Attempt > 2 && !IsAbortProcess())
                    {
                        SetAbortProcess();
                    }


                    if (IsAbortProcess())
                    {
                        // Setting Attempt to 10 makes the loop test fail after the increment. The
                        // loop ends without reaching the save step below.
                        Attempt = 10;
                    }
                    else
                    {
                        // Same cancellation check as at the top of the loop, made again before
                        // anything is written to the metadata database.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            break;
                        }
                        finally
                        {
                            if (Default.cancelToken.Token.IsCancellationRequested)
                                Default.DSUtilLog(" Is Cancellation Requested : " + leStatement.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName,
                                                            1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                        }

                        // Reached only after a failed mapping pass that did not abort. Outside
                        // JustCheckCreate mode, Default.DSCNTGetTConvet is written to the
                        // Statement row's SourceTargetColumns when the stored value does not
                        // already contain it. Any exception here is swallowed, so the next attempt
                        // still runs.
                        try
                        {
                            if (!JustCheckCreate)
                            {
                                if (!leStatement.vStatement_SourceTargetColumns.ToString().Contains(Default.DSCNTGetTConvet))
                                {
                                    // The update matches on Entity_Key, StatementId and
                                    // StatementDate. The ROWLOCK and UPDLOCK hints ask SQL Server
                                    // for row-level update locks on the matched row.
                                    string SQL = @"
                                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) 
                                                    SET [SourceTargetColumns] = @SourceTargetColumns 
                                                    From [Statement] 
                                                        WHERE Entity_Key = @Entity_Key and 
                                                                StatementId = @StatementId AND 
                                                                [StatementDate]= @StatementDate";

                                    // The stored value is DSCNTGetTConvet passed through
                                    // DSDualBracket. A size of -1 on an NVarChar parameter maps to
                                    // nvarchar(max), so long column lists are not truncated.
                                    SqlParameter[] parameters0 =
                                    {
                                        new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                                        new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse(Default.vEntity_Key) },
                                        new SqlParameter("@StatementId", SqlDbType.Int) { Value = Default.dicStatement[StmId].vStatement_ID },
                                        new SqlParameter("@StatementDate", SqlDbType.NVarChar, 30) { Value = Default.vEntity_Version },
                                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID },
                                        new SqlParameter("@SourceTargetColumns", SqlDbType.NVarChar, -1) { Value = DSToolkitBase.DSDualBracket(Default.DSCNTGetTConvet,false) }
                                    };

                                    MainConnector.MetaDataSystem.ExecuteNonQuery(SQL, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                        MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, parameters0, false);

                                    // Mirrors the new value into the in-memory statement through
                                    // DSStatementEdit. The in-memory copy is the trimmed value
                                    // without DSDualBracket.
                                    int Stmt = Default.dicStatement[StmId].vStatement_ID;
                                    {
                                        DSToolkit.DSStatementEdit(Int32.Parse(Stmt.ToString()), dtsAux =>
                                        {
                                            dtsAux.vStatement_SourceTargetColumns = Default.DSCNTGetTConvet.ToString().Trim();
                                        });

                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // After a successful mapping the final DW structure must exist. Without it the
                // refresh fails with error 0115, since no column list is available to load.
                if (MappingIsOk)
                {
                    if (leStatement.Work_LoadFinalStructureinDW != "")
                    {
                        Default.DSUtilLog("              Mapping - OK", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

                        // When no URF value is set, it defaults to 'URL ' followed by the source
                        // system name. The same default is applied again at the start of
                        // extraction.
                        if (Default.DSinfo_CRTClnmURF == "")
                        {
                            Default.DSinfo_CRTClnmURF = "URL " + Default.DSinfo_SourceSystem;
                        }

                    }
                    else
                    {
                        MergeMessageResult("[DS ERROR : 0115] The table mapping failed: " + Default.DSinfo_TableName +
                                                                " - column list is not available. " + DSConstantArea.gAppCstLineSkip, false, "");

                        Default.DSUtilLog("          Mapping - [DS ERROR: 0115] The table mapping failed: " + Default.DSinfo_TableName +
                                                                " - column list is not available. " + DSConstantArea.gAppCstLineSkip, "_", DSConstantArea.ETLExecutableName,
                                                                1, false, true, true);

                        return false;
                    }
                }
                else
                {
                    // A failed or cancelled mapping clears the work fields, so the next refresh of
                    // this statement starts mapping from scratch.
                    DSCMapping.ClearWork(leStatement);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The message carries the failing line tag and the exception text after the table
                // name.
                MergeMessageResult("[DS ERROR : 0105." + DSToolkitBase.LineNumber() + "] The table mapping failed: " + Default.DSinfo_TableName +
                                                            " - " + ex.Message, false, "");
                return false;
            }

            // Collects error text during extraction. It is passed by value to each loader, merged
            // into the messages on a loader exception, and replaced by any DS ERROR text found in
            // the run log.
            string TMPErrorValida = string.Empty;
            // EXTRACT ===========================================================================================

            Default.DSUtilLog("          Extraction Process ", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
            // Extraction runs only when mapping produced a final DW structure. Otherwise control
            // goes straight to the leftover Direct_Command execution and the log transfer.
            if (!string.IsNullOrEmpty(leStatement.Work_LoadFinalStructureinDW))
            {

                // This try has a finally that, while the DW connection has not failed, drops the
                // _Temp, _TempStamp and _TempClone tables, and _InvalidData when it is empty. It
                // runs on every exit from the try, including the early returns inside it.
                try
                {
                    Clear_Garbage_Collector();
                    // MacroArgument and MacroValue are filled in step: each placeholder added to
                    // MacroArgument is followed by exactly one value in MacroValue, so equal
                    // indexes belong together. Adding one without the other would misalign every
                    // later pair. The placeholders appear in the SQL text that is passed to
                    // ConvertParameters.
                    MacroArgument.Clear();
                    MacroValue.Clear();
                    // SetLoadType runs again here in every mode, this time inside the extraction
                    // try.
                    SetLoadType(leStatement);

                    // CheckUK keeps the key list with empty '[],' entries removed and brackets
                    // stripped. It is used for the key restore once the DW check has passed.
                    CheckUK = DSToolkitBase.DSUnBracket(leStatement.Work_LoadUKColumns.Replace("[],", ""), false);

                    if (Default.DSinfo_CRTClnmURF == "")
                    {
                        Default.DSinfo_CRTClnmURF = "URL " + Default.DSinfo_SourceSystem;

                    }

                    MacroArgument.Add("<@SERVERNAME@>");
                    MacroValue.Add(Default.DSinfo_SRVNAME);
                    MacroArgument.Add("<@CTDATABASENAME@>");
                    MacroValue.Add(Default.DSinfo_DBNAME);

                    // The project-name value depends on whether a previous run id exists. Each
                    // branch below adds exactly one value, which keeps the macro lists aligned.
                    MacroArgument.Add("<@CTPJTNAME@>");
                    // DSinfo_PJTNAME is set to the trimmed entity id before the branches read it.
                    Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();


                    if (!string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Old))
                    {
                        // With a run id, the value is the entity id, an underscore, the job key
                        // followed by '00' when a job is active, and then the run id. Example:
                        // entity 'E1', job '7' and run id '42' give 'E1_70042'; without a job the
                        // result is 'E1_42'.
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + (string.IsNullOrEmpty(Job_Key_Active) ? "" : (Job_Key_Active.ToString() + "00")) + DSInstanceControl.RunIDInstance_Old.ToString());
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Default.vEntity_EntityID) &&
                            !Default.vEntity_EntityID.ToString().Trim().ToUpper().Contains(Default.DSinfo_PJTNAME.Trim().ToUpper()))
                        {
                            MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME + (string.IsNullOrEmpty(Job_Key_Active) ? "" : ("_" + Job_Key_Active.ToString())));
                        }
                        else
                        {
                            // Example: entity 'E1' with job '7' gives 'E1_7', and without a job
                            // just 'E1'.
                            MacroValue.Add(Default.DSinfo_PJTNAME + (string.IsNullOrEmpty(Job_Key_Active) ? "" : ("_" + Job_Key_Active.ToString())));
                        }

                    }

                    // When no schema base name is set, it defaults to the entity id for a
                    // single-tenant warehouse and to dbo for a multi-tenant one. The cached
                    // default schema names are then cleared before SetDefaultSchemaName_Out runs.
                    if (string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
                    {
                        if (!DSDataWarehouse.MultiTenant)
                            DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                        else
                            DSDataWarehouse.Schema_BaseName = "dbo";

                        DSConstantArea.EnvrmDSDWShm = DSDataWarehouse.DefaultSchemaName_Out = string.Empty;
                    }
                    // Runs on every extraction, before TableSchemaName_Out is read for the schema
                    // macros and all target-object DDL.
                    DSDataWarehouse.SetDefaultSchemaName_Out();

                    // Each _QUOTE placeholder carries the value passed through DSQuotMarks, for
                    // places where the value sits inside a quoted SQL string, such as the error
                    // messages in the T-SQL below. The plain placeholder carries the raw value.
                    MacroArgument.Add("<@CTSCHEMANAME@>");
                    MacroValue.Add(DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                    MacroArgument.Add("<@CTSCHEMANAME_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out));
                    // The temp and final table definitions produced by mapping become the two
                    // create-structure placeholders.
                    MacroArgument.Add("<@CTCreateTMP@>");
                    MacroValue.Add(leStatement.Work_LoadTempStructure);

                    MacroArgument.Add("<@CTCreateTBL@>");
                    MacroValue.Add(leStatement.Work_LoadFinalStructureinDW);

                    // The insert column list and the temp-to-final transformations, each given in
                    // raw and in DSQuotMarks form.
                    MacroArgument.Add("<@CTLS_LOAD@>");
                    MacroValue.Add(leStatement.Work_LoadInsertColumns);
                    MacroArgument.Add("<@CTLS_LOAD_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(leStatement.Work_LoadInsertColumns));

                    MacroArgument.Add("<@CTCMDMOVE@>");
                    MacroValue.Add(leStatement.Work_LoadTMP2FinalTransformations);
                    MacroArgument.Add("<@CTCMDMOVE_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(leStatement.Work_LoadTMP2FinalTransformations));

                    // The key columns and the delta control column, both normalized to bracketed
                    // comma lists. The delta placeholder's own name is taken from
                    // DSConstantArea.DeltaColumnCntrl.
                    MacroArgument.Add("<@CTLSTKey@>");
                    MacroValue.Add(Default.DSSplitColumnCommaWithBracket(leStatement.Work_LoadUKColumns));

                    MacroArgument.Add(DSConstantArea.DeltaColumnCntrl);
                    MacroValue.Add(Default.DSSplitColumnCommaWithBracket(leStatement.Work_DeltaColumnCntrl));

                    MacroArgument.Add("<@CTLS_URL@>");
                    MacroValue.Add(Default.DSinfo_CRTClnmURL);
                    MacroArgument.Add("<@CTLS_URLF@>");
                    MacroValue.Add(Default.DSinfo_CRTClnmURF);

                    Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();

                    // The temp-name placeholder is the project name joined directly to the target
                    // table name, with no separator between them.
                    MacroArgument.Add("<@CTTTMPNAME@>");
                    MacroValue.Add(Default.DSinfo_PJTNAME + DSDataWarehouse.TableName_Out);
                    MacroArgument.Add("<@CTTBLNAME_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out));
                    MacroArgument.Add("<@CTTBLNAME@>");
                    MacroValue.Add(DSDataWarehouse.TableName_Out);

                    // CLTNAME and CLTNAMEF receive the same value. Because DSinfo_PJTNAME equals
                    // the trimmed entity id at this point, entity 'E1' gives 'E1_E1'.
                    MacroArgument.Add("<@CTCLTNAME@>");
                    if (!string.IsNullOrEmpty(Default.vEntity_EntityID))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME);
                    else
                        MacroValue.Add(Default.DSinfo_PJTNAME);
                    MacroArgument.Add("<@CTCLTNAMEF@>");
                    if (!string.IsNullOrEmpty(Default.vEntity_EntityID))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME);
                    else
                        MacroValue.Add(Default.DSinfo_PJTNAME);

                    // Direct_Command is the shared buffer of SQL to run on the data warehouse. It
                    // starts empty for this extraction.
                    MainConnector.DataWarehouse.Direct_Command = string.Empty;

                    // The master connection is opened on demand. If Master_SqlCommand is still
                    // null afterwards, the connection is flagged as failed, abort message DW404 is
                    // raised and the refresh ends.
                    if (DSDataWarehouse.Master_SqlCommand == null)
                        MainConnector.DataWarehouse.OpenMasterConnection();

                    if (DSDataWarehouse.Master_SqlCommand == null)
                    {
                        MainConnector.DataWarehouse.ConnectionFailure = true;
                        MergeMessageResult(string.Format("[DS ERROR : DW404,{0}] ||{1}", DSToolkitBase.LineNumber(),
                                                    MainConnector.DataWarehouse.Message_Unable_Connect), true, "DataWarehouse disconnected. Unable to execute. Try again later.");
                        Default.DSUtilLog(string.Format("[DS ERROR : DW404,{0}] General failure to Open Master the Connection to the Data Warehouse.", DSToolkitBase.LineNumber()),
                                "DataWarehouse disconnected. Unable to execute. Try again later.", DSConstantArea.ETLExecutableName,
                                50, true, DSLog.bDebug_on);
                        return false;
                    }

                    // adapted for when necessary EntityId column is needed

                    int LntIdx = 1;
                    // LntIdx and LnkIdx start at 1, so when the matching feature flag is off they
                    // count as found and the related control-column strings are cleared below.
                    // FindIndex returns -1 when the source has no such column itself; only in that
                    // case is the column added or dropped here.
                    int LnkIdx = 1;

                    if (DSConstantArea.Activate_ColumnEntityId)
                    {
                        // Looks up the entity-id column among the mapped source columns by
                        // bracketed name, ignoring case. Trailing commas are trimmed from
                        // Load_Name_Column_EntityID before the comparison.
                        LntIdx = leStatement.vStamentColumnsList.FindIndex(x => (DSToolkitBase.DSBracket(x.SourceColumnName)).Equals(DSToolkitBase.DSBracket(Load_Name_Column_EntityID.TrimEnd(new char[] { ',' })), StringComparison.CurrentCultureIgnoreCase));
                    }
                    if (DSConstantArea.Activate_ColumnUnionId)
                    {
                        LnkIdx = leStatement.vStamentColumnsList.FindIndex(x => (DSToolkitBase.DSBracket(x.SourceColumnName)).Equals(DSToolkitBase.DSBracket(Load_Name_Column_UnionID.TrimEnd(new char[] { ',' })), StringComparison.CurrentCultureIgnoreCase));
                    }

                    // Prefix strings for the control columns, holding definitions, names and value
                    // expressions. The union column comes first and the entity id second, and
                    // every entry ends in a comma.
                    string Load_Definition_Column_UnionIDC = string.Empty;
                    string Load_Name_Column_UnionIDC = string.Empty;
                    string Load_Content_Column_UnionIDC = string.Empty;
                    string CreateSchemaScript = string.Empty;

                    // Builds the schema creation script. The default output schema and the table
                    // schema are each created when they do not exist, unless they are dbo. The
                    // table schema is skipped when it equals the default schema, so the same
                    // schema is never scripted twice.
                    if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) && !DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo"))
                    {
                        CreateSchemaScript = CreateSchemaScript + @"
                                    IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out), false) + @"') 
                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false) + @"] AUTHORIZATION[dbo]');GO;";

                    }

                    if (!string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) &&
                                                    !DSDataWarehouse.TableSchemaName_Out.ToLower().Equals("dbo") &&
                                                    DSDataWarehouse.TableSchemaName_Out != DSDataWarehouse.DefaultSchemaName_Out)
                    {
                        CreateSchemaScript = CreateSchemaScript + @"
                                    IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), false) + @"') 
                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false) + @"] AUTHORIZATION[dbo]');GO;";
                    }

                    if (!string.IsNullOrEmpty(CreateSchemaScript))
                    {
                        // Runs only when at least one schema needs the check.
                        MainConnector.DataWarehouse.ExecuteNonQuery(CreateSchemaScript, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                            MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                                            MainConnector.DataWarehouse.ProcessWait_Off);
                    }

                    // When the source supplies the entity-id column itself, or the feature is off,
                    // every entity-id load string is cleared. No extra column is then added to the
                    // temp, target or insert lists.
                    if (LntIdx != -1)
                    {
                        Load_Script_Add_Column_Control = Load_Script_Column_EntityID = Load_Content_Column_EntityID = Load_Definition_Column_EntityID = Load_Name_Column_EntityID = string.Empty;

                    }
                    else
                    {
                        // When the source lacks the column, DDL runs only with TruncateTable_on.
                        // If the feature is on and an add script exists, the column is added and
                        // its NULLs are filled with the entity id; otherwise an existing column is
                        // dropped. Each script runs in a transaction and rethrows failures with
                        // THROW 51005 or 51006 and a message naming the table.
                        if (DSConstantArea.TruncateTable_on)
                        {
                            if (DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(Load_Script_Column_EntityID))
                            {
                                // Placeholders: {1} and {2} locate the table in sys.objects, and
                                // {3} together with {4}.{5} finds the column through OBJECT_ID.
                                // {8} is the column definition for ALTER TABLE ADD, and {12} is
                                // the trimmed entity id written into rows whose column is NULL.
                                // The doubled quotes around {12} turn into single quotes inside
                                // the EXEC string.
                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                            {0} 
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and schema_Name(schema_id) = N'{2}')
                                  BEGIN
                                       IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                WHERE name = N'{3}' AND 
                                                     object_id = OBJECT_ID(N'{4}.{5}'))
                                           ALTER TABLE[{6}].[{7}]  ADD {8};
                                       EXEC('UPDATE [{9}].[{10}] SET {11} = ''{12}'' where {13} is null;')
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                    Declare @ErrorMsgRT5 NVARCHAR(4000) = '[DS ERROR: 051005,{14}] <@CTSCHEMANAME_QUOTE@>.<@CTTBLNAME_QUOTE@>, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51005, @ErrorMsgRT5, 1;

                            END CATCH;
                            ", DSConstantArea.SQLDATEFORMAT,
                                               DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                               DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                               DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false),
                                               DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                               DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                               DSDataWarehouse.TableSchemaName_Out,
                                               DSDataWarehouse.TableName_Out,
                                               Load_Definition_Column_EntityID,
                                               DSDataWarehouse.TableSchemaName_Out,
                                               DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                               Load_Name_Column_EntityID,
                                               Default.vEntity_EntityID.ToString().Trim(),
                                               Load_Name_Column_EntityID, DSToolkitBase.LineNumber());
                            }
                            else
                            {
                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                                {0} 
                                BEGIN TRY
                                    BEGIN TRANSACTION;
                                      IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and schema_Name(schema_id) = N'{2}')
                                      BEGIN
                                           IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                            WHERE name = N'{3}' AND 
                                                            object_id = OBJECT_ID(N'{4}.{5}'))
                                           ALTER TABLE[{6}].[{7}] DROP COLUMN {8};
                                      END
                                    COMMIT TRANSACTION;
                                END TRY
                                BEGIN CATCH
                                     IF @@TRANCOUNT > 0
                                        ROLLBACK TRANSACTION;
                                     Declare @ErrorMsgRT6 NVARCHAR(4000) = '[DS ERROR: 051006,{9}] <@CTSCHEMANAME_QUOTE@>.<@CTTBLNAME_QUOTE@>, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51006, @ErrorMsgRT6 , 1;
                                END CATCH;
                                ", DSConstantArea.SQLDATEFORMAT,
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                             DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false),
                                             DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                             DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                             DSDataWarehouse.TableSchemaName_Out,
                                             DSDataWarehouse.TableName_Out,
                                             Load_Name_Column_EntityID, DSToolkitBase.LineNumber());
                            }

                            // The run-id placeholder is replaced by the quoted previous run id
                            // before the command is executed.
                            DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Master_SqlCommand.CommandText.Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");

                            MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                    }

                    // adapted for when necessary UnionID / MasterId / ExternalID column is needed

                    if (LnkIdx != -1)
                    {
                        // Same rule for the union-id column. When the source supplies it, or the
                        // feature is off, the union load strings and Load_MkUnionIDC are cleared.
                        Load_Name_Column_UnionID = Load_Content_Column_UnionID = Load_Definition_Column_UnionID = Load_MkUnionIDC = string.Empty;
                    }
                    else
                    {
                        if (DSConstantArea.TruncateTable_on)
                        {
                            // Adds the union-id column when the table exists and the column does
                            // not, then fills its NULLs with the trimmed table schema name ({15}).
                            // Placeholders {3}, {4} and {5} are used only in the commented-out
                            // INFORMATION_SCHEMA line. Failures roll back and rethrow as 51007.
                            if (DSConstantArea.Activate_ColumnUnionId && !string.IsNullOrEmpty(Load_Name_Column_UnionID))
                            {
                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                            {0}
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and schema_Name(schema_id) = N'{2}')
                                  BEGIN
                                       -- IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'{3}' AND column_name = N'{4}' AND TABLE_SCHEMA = N'{5}')
                                       IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE name = N'{6}' AND object_id = OBJECT_ID(N'{7}.{8}'))
                                          ALTER TABLE[{9}].[{10}]  ADD {11} ;
                                       EXEC('UPDATE [{12}].[{13}] SET {14} = ''{15}''  where  {16} is null;')
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                    Declare @ErrorMsgRT7 NVARCHAR(4000) = '[DS ERROR: 051007,{17}] <@CTSCHEMANAME_QUOTE@>.<@CTTBLNAME_QUOTE@>, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51007, @ErrorMsgRT7, 1;
                            END CATCH;
                            ", DSConstantArea.SQLDATEFORMAT,
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                             DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false),
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                             DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false),
                                             DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                             DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                             DSDataWarehouse.TableSchemaName_Out,
                                             DSDataWarehouse.TableName_Out,
                                             Load_Definition_Column_UnionID,
                                             DSDataWarehouse.TableSchemaName_Out,
                                             DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                             Load_Name_Column_UnionID,
                                             DSDataWarehouse.TableSchemaName_Out.ToString().Trim(),
                                             Load_Name_Column_UnionID, DSToolkitBase.LineNumber()).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");

                            }
                            else
                            {
                                // Drops the union-id column when both the table and the column
                                // exist. Failures roll back and rethrow as 51008.
                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                            {0} 
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and schema_Name(schema_id) = N'{2}')
                                  BEGIN
                                       IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                            WHERE name = N'{3}' AND 
                                                                object_id = OBJECT_ID(N'{4}.{5}'))
                                           ALTER TABLE[{6}].[{7}] DROP COLUMN {8};
                                  END
                                COMMIT TRANSACTION; 
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                ROLLBACK TRANSACTION;
                                Declare @ErrorMsgRT8 NVARCHAR(4000) = '[DS ERROR: 051008,{9}] <@CTSCHEMANAME_QUOTE@>.<@CTTBLNAME_QUOTE@>, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51008, @ErrorMsgRT8, 1;
                            END CATCH;
                            ", DSConstantArea.SQLDATEFORMAT,
                                 DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                 DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                 DSToolkitBase.DSUnBracket(Load_Definition_Column_UnionID, false),
                                 DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                 DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                 DSDataWarehouse.TableSchemaName_Out,
                                   DSDataWarehouse.TableName_Out,
                                  Load_Definition_Column_UnionID, DSToolkitBase.LineNumber()).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            }

                            MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);

                        }
                    }

                    // MountControls runs after the control-column DDL and before the
                    // transformed-id step. For OData it runs a second time when the delta control
                    // is rebuilt.
                    MountControls(lecDT, leStatement);

                    // For a standard table the conversion checks below are skipped, which leaves
                    // Load_Content_Column_TransformedIDS empty.
                    bool ImHere = IsStandardTable(lecDT, leStatement);
                    // Example: a union definition '[U] int' and an entity definition '[E]
                    // nvarchar(50)' give '[U] int,[E] nvarchar(50),'. The name and content strings
                    // follow the same order, so the three strings stay aligned.
                    if (DSConstantArea.Activate_ColumnUnionId && !string.IsNullOrEmpty(Load_Definition_Column_UnionID))
                    {
                        Load_Definition_Column_UnionIDC = Load_Definition_Column_UnionID + ",";
                        Load_Name_Column_UnionIDC = Load_Name_Column_UnionID + ",";
                        Load_Content_Column_UnionIDC = Load_Content_Column_UnionID + ",";
                    }
                    if (DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(Load_Definition_Column_EntityID))
                    {
                        Load_Definition_Column_UnionIDC = Load_Definition_Column_UnionIDC + Load_Definition_Column_EntityID + ",";
                        Load_Name_Column_UnionIDC = Load_Name_Column_UnionIDC + Load_Name_Column_EntityID + ",";
                        Load_Content_Column_UnionIDC = Load_Content_Column_UnionIDC + Load_Content_Column_EntityID + ",";
                    }

                    // Load_Name_Column_TransformedIDS names the transformed-id column. It is a nullable bit that holds 1
                    // for a row in which any forced-text column fails to convert to its target
                    // type.
                    string Load_Name_Column_TransformedIDS = Load_Name_Column_TransformedID;
                    string Load_Definition_Column_TransformedIDS = Load_Name_Column_TransformedIDS + " [bit] NULL";
                    string Load_Content_Column_TransformedIDS = "";
                    string Load_Validate_Column_TransformedIDS = "";

                    // Checks whether the source already supplies the transformed-id column. Only
                    // when it does not does the code below add or drop that column.
                    int LstIdx = leStatement.vStamentColumnsList.FindIndex(x => (DSToolkitBase.DSBracket(x.SourceColumnName)).Equals(DSToolkitBase.DSBracket(Load_Name_Column_TransformedID.TrimEnd(new char[] { ',' }))
                                                            , StringComparison.CurrentCultureIgnoreCase));


                    if (DSDataWarehouse.Master_SqlCommand == null)
                        MainConnector.DataWarehouse.OpenMasterConnection();

                    if (LstIdx == -1)
                    {
                        
                        // With the feature on and a non-standard table, each column has a test
                        // added when Temp_Tbl_ForceVMax is set and its TargetType differs from
                        // Temp_Tbl_Type, ignoring case. The test chosen depends on the target
                        // type.
                        if (DSConstantArea.Activate_ColumnTransformedId)
                        {
                            if (!ImHere)
                            {
                                foreach (DSStatementColumns column in leStatement.vStamentColumnsList)
                                {
                                    if (column.Temp_Tbl_ForceVMax && column.TargetType.ToLower() != column.Temp_Tbl_Type.ToLower())
                                    {
                                        // Cases are tested in order with Contains. 'DATETIME2(7)'
                                        // takes the first case, while 'SMALLDATETIME' and
                                        // 'DATETIMEOFFSET' take the ISDATE case. 'TIME(3)' takes
                                        // the TIME case, and BIGINT, SMALLINT and TINYINT take the
                                        // numeric case. A type that matches none adds no test, so
                                        // reordering the cases changes which check a column gets.
                                        switch (column.TargetType.ToUpper())
                                        {
                                            case string a when a.Contains("DATETIME2"):
                                                // Each test reads '(column is null or the conversion
                                                // succeeds)' and is joined to the earlier tests with
                                                // AND. A NULL value therefore counts as convertible.
                                                Load_Content_Column_TransformedIDS = Load_Content_Column_TransformedIDS + " " + ((string.IsNullOrEmpty(Load_Content_Column_TransformedIDS)) ? "" : " AND ") +
                                                         "(" + DSToolkitBase.DSBracket(column.TargetColumnName) + " is null or TRY_CAST(" +
                                                         DSToolkitBase.DSBracket(column.TargetColumnName) + " AS DATETIME2) IS NOT NULL)";
                                                break;

                                            case string a when a.Contains("DATETIME"):
                                                Load_Content_Column_TransformedIDS = Load_Content_Column_TransformedIDS + " " + ((string.IsNullOrEmpty(Load_Content_Column_TransformedIDS)) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(column.TargetColumnName) + " is null or ISDATE(" +
                                                    DSToolkitBase.DSBracket(column.TargetColumnName) + ") = 1) ";
                                                break;

                                            case string a when a.Contains("DATE"):
                                                Load_Content_Column_TransformedIDS = Load_Content_Column_TransformedIDS + " " + ((string.IsNullOrEmpty(Load_Content_Column_TransformedIDS)) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(column.TargetColumnName) + " is null or TRY_CAST(" +
                                                    DSToolkitBase.DSBracket(column.TargetColumnName) + " AS DATE) IS NOT NULL) ";
                                                break;

                                            case string a when a.Contains("TIME"):
                                                Load_Content_Column_TransformedIDS = Load_Content_Column_TransformedIDS + " " + ((string.IsNullOrEmpty(Load_Content_Column_TransformedIDS)) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(column.TargetColumnName) + " is null or TRY_CAST(" +
                                                    DSToolkitBase.DSBracket(column.TargetColumnName) + " AS TIME) IS NOT NULL) ";
                                                break;

                                            // ISNUMERIC is used alike for bit, float, money,
                                            // decimal and every int type.
                                            case string a when a.Contains("BIT") || a.Contains("FLOAT") || a.Contains("MONEY") || a.Contains("DECIMAL") || a.Contains("INT"):
                                                Load_Content_Column_TransformedIDS = Load_Content_Column_TransformedIDS + " " + ((string.IsNullOrEmpty(Load_Content_Column_TransformedIDS)) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(column.TargetColumnName) + " is null or ISNUMERIC(" +
                                                    DSToolkitBase.DSBracket(column.TargetColumnName) + ") = 1) ";
                                                break;


                                        }
                                    }
                                }
                            }
                            // With no tests there is nothing to flag, so the name and definition
                            // are cleared. No transformed-id column is then added or carried into
                            // the load lists.
                            if (string.IsNullOrEmpty(Load_Content_Column_TransformedIDS))
                            {
                                Load_Name_Column_TransformedIDS = Load_Definition_Column_TransformedIDS = string.Empty;
                            }
                            else
                            {
                                // Worked example with a DATE column D and an INT column N. Load_Content_Column_TransformedIDS
                                // reads roughly "([D] is null or TRY_CAST([D] AS DATE) IS NOT
                                // NULL) AND ([N] is null or ISNUMERIC([N]) = 1)". Load_Validate_Column_TransformedIDS is true
                                // only for rows where that test fails. Load_Content_Column_TransformedIDS then becomes a
                                // select expression that gives 0 for rows that convert and 1 for
                                // any row that does not.
                                Load_Validate_Column_TransformedIDS = @"(CASE WHEN " + Load_Content_Column_TransformedIDS + @" THEN 0 else 1 END) = 1";
                                Load_Content_Column_TransformedIDS = @"CASE WHEN " + Load_Content_Column_TransformedIDS + @" THEN 0 else 1 END AS " + Load_Name_Column_TransformedIDS;

                                // Adds the nullable bit column when the target table exists and
                                // does not have it yet. Failures roll back and rethrow as 51009.
                                DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                                {0}
                                BEGIN TRY
                                    BEGIN TRANSACTION;
                                      IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and 
                                                schema_Name(schema_id) = N'{2}')
                                      BEGIN
                                           --IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'{3}' AND column_name = N'{4}' AND TABLE_SCHEMA = N'{5}')
                                           IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE name = N'{6}' AND 
                                                object_id = OBJECT_ID(N'{7}.{8}'))
                                           ALTER TABLE[{9}].[{10}]  ADD {11} ;
                                      END
                                    COMMIT TRANSACTION;
                                END TRY
                                BEGIN CATCH
                                    IF @@TRANCOUNT > 0
                                        ROLLBACK TRANSACTION;
                                    Declare @ErrorMsgRT9 NVARCHAR(4000) = '[DS ERROR: 051009,{12}] <@CTSCHEMANAME_QUOTE@>.<@CTTBLNAME_QUOTE@>, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51009, @ErrorMsgRT9, 1;
                                END CATCH;
                            ", DSConstantArea.SQLDATEFORMAT,
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                    DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedIDS, false),
                                    DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                    DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedIDS, false),
                                    DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                    DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                    DSDataWarehouse.TableSchemaName_Out,
                                    DSDataWarehouse.TableName_Out,
                                    Load_Definition_Column_TransformedIDS, DSToolkitBase.LineNumber()).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            }
                        }
                        else
                        {
                            // With the feature off, an existing transformed-id column is dropped
                            // from the target table and its load strings are cleared. Failures
                            // rethrow as 51010, with the bracketed schema and table in the
                            // message.
                            DSDataWarehouse.Master_SqlCommand.CommandText = string.Format(@"
                            {0}
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'{1}' and 
                                            schema_Name(schema_id) = N'{2}')
                                  BEGIN
                                       IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                        WHERE name = N'{3}' AND 
                                                                object_id = OBJECT_ID(N'{4}.{5}'))
                                       ALTER TABLE[{6}].[{7}] DROP COLUMN {8};
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                    Declare @ErrorMsgRT10 NVARCHAR(4000) = '[DS ERROR: 051010,{9}] {10}.{11}, '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51010, @ErrorMsgRT10, 1;
                            END CATCH;
                            ", DSConstantArea.SQLDATEFORMAT,
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out),
                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                        DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedID, false),
                                        DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                        DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)),
                                        DSDataWarehouse.TableSchemaName_Out,
                                        DSDataWarehouse.TableName_Out,
                                        Load_Name_Column_TransformedID, DSToolkitBase.LineNumber(), DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out),
                                        DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out))).Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");

                            Load_Name_Column_TransformedIDS = Load_Definition_Column_TransformedIDS = string.Empty;
                        }
                        MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                    }

                    // The transformed-id column joins the load lists only when the feature is on
                    // and a definition survived the steps above.
                    bool WithTransformedId = DSConstantArea.Activate_ColumnTransformedId && !string.IsNullOrEmpty(Load_Definition_Column_TransformedIDS);

                    // Three lists are built in the same order: union, entity id, then transformed
                    // id. Col_Load holds the definitions, Name_Column_UnionIDC2 the names and
                    // Content_Column_UnionIDC2 the value expressions. They must stay aligned so
                    // that each name meets its value.
                    string Col_Load = Load_Definition_Column_UnionIDC + (WithTransformedId ? Load_Definition_Column_TransformedIDS + "," : "");
                    string Name_Column_UnionIDC2 = Load_Name_Column_UnionIDC + (WithTransformedId ? Load_Name_Column_TransformedIDS + "," : "");
                    string Content_Column_UnionIDC2 = Load_Content_Column_UnionIDC + (WithTransformedId ? Load_Content_Column_TransformedIDS + "," : "");

                    // JustCheckCreate mode only creates the target table if it does not exist,
                    // with the control columns ahead of the final structure, and then returns. The
                    // extraction finally still drops the temp tables.
                    if (JustCheckCreate)
                    {
                        MainConnector.DataWarehouse.Direct_Command = @"
                            " + IF_NOT_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                                 CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (" + Col_Load + "<@CTCreateTBL@>);";

                        // ConvertParameters expands the macros first. The expanded text is kept in
                        // both Direct_Command and the master command.
                        DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command = ConvertParameters(MainConnector.DataWarehouse.Direct_Command);
                        if (MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600))
                        {
                            ClearResult();
                            BulkCopyStatus = 1;
                            return true;
                        }
                        else
                        {
                            MergeMessageResult(Execute_Return_Error, false, "");
                            BulkCopyStatus = 0;
                            return false;
                        }
                    }

                    // For OData, the paging counters and delta values restart unless block reading
                    // is active and a skip count exists. In that case a paged read continues from
                    // its current position.
                    if (IsOdata((DataSource_Type)lecDT.vDataSource_TypeID))
                    {
                        if (!Odata_ActiveBlockReading || Odata_SkipCounter == 0)
                        {
                            long Odata_SkipCounterP = 0;
                            Odata_SkipCounter_T2 = Odata_SkipCounter = Odata_SkipCounterP;
                            string Delta_Conditional_Source_ValueP = string.Empty;
                            Delta_Conditional_Target_Value = Delta_Conditional_Source_Value = Delta_Conditional_Source_ValueP;
                            Table_COUNT = 0;
                        }
                    }

                    DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command;
                    // The row count of this copy starts at zero. The loaders and the counts made
                    // after the copy fill it in.
                    DSBulkCopy_RowCount = 0;

                    try
                    {
                        // The result of executing Direct_Command gates the whole load. On false,
                        // both remap flags are set and BulkCopyStatus becomes -1, which skips the
                        // copy.
                        if (MainConnector.DataWarehouse.ExecuteNonQuery(MainConnector.DataWarehouse.Direct_Command,
                            MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                              MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                        {
                            // The partial block counter starts from zero for this load.
                            Parcial_BlockCounter = 0;
                            // The load proceeds only with a working DW connection and no pending
                            // message.
                            if (!MainConnector.DataWarehouse.ConnectionFailure && string.IsNullOrEmpty(ComandResult))
                            {
                                // Restores the key columns when Work_LoadUKColumns has been
                                // emptied but CheckUK still holds keys other than the delta
                                // column. If the delta column is among them, it is removed:
                                // CheckUK 'Id,ModDate' with delta 'ModDate' becomes 'Id'.
                                if (string.IsNullOrEmpty(leStatement.Work_LoadUKColumns) &&
                                    !string.IsNullOrEmpty(CheckUK) &&
                                    DSToolkitBase.DSUnBracket(leStatement.Work_LoadUKColumns.ToLower(), false) != DSToolkitBase.DSUnBracket(CheckUK.ToLower(), false) &&
                                    leStatement.Work_DeltaColumnCntrl != CheckUK)
                                {
                                    if ((CheckUK.Contains(leStatement.Work_DeltaColumnCntrl)) && leStatement.Work_DeltaColumnCntrl != "")
                                    {
                                        CheckUK = CheckUK.Replace(leStatement.Work_DeltaColumnCntrl + ",", "").Replace("," + leStatement.Work_DeltaColumnCntrl, "");
                                        leStatement.Work_LoadUKColumns = CheckUK;
                                    }
                                    else
                                    {
                                        leStatement.Work_LoadUKColumns = CheckUK.Replace("[],", "");
                                    }
                                }

                                // Job types 2 and 3 are the Replace and Upsert loads named in the
                                // messages. They need a delta value read from the target.
                                if (Work_JobType == 2 || Work_JobType == 3)
                                {
                                    // An empty target table turns the load into an initial load.
                                    if (!Load_Initial)
                                    {
                                        if (MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out, DSDataWarehouse.TableSchemaName_Out, false) == 0) Load_Initial = true;
                                    }

                                    // Start time for the Delta Control timing line.
                                    DateTime Tid = DateTime.Now;

                                    // An empty column inside 'top 1 ()' would not parse, so it
                                    // becomes a top 1 of an empty string literal.
                                    if (Delta_Script_Value.Contains("top 1 ()"))
                                    {
                                        Delta_Script_Value = Delta_Script_Value.Replace("top 1 ()", " top 1 ('') ");
                                    }

                                    // A Replace load with no delta value needs a delta function.
                                    // OData rebuilds it with GetDeltaControl and a second
                                    // MountControls; if no delta function exists after that, the
                                    // refresh fails with 7441 naming the delta column.
                                    if (string.IsNullOrEmpty(Delta_Conditional_Source_Value) && Work_JobType == 2)
                                    {
                                        if (IsOdata((DataSource_Type)lecDT.vDataSource_TypeID) && !string.IsNullOrEmpty(Delta_Function))
                                        {
                                            DSCMapping.GetDeltaControl(leStatement);
                                            MountControls(lecDT, leStatement);
                                        }
                                        if (string.IsNullOrEmpty(Delta_Function))
                                        {
                                            MergeMessageResult("   DS ERROR : [7441] ||- Table " + DSDataWarehouse.TableName_Out + " : " + leStatement.Work_DeltaColumnCntrl +
                                                 " Incorrect or misspelled Column used in 'Replace' or 'Upsert'.", false, "");
                                            return false;
                                        }
                                    }


                                    try
                                    {
                                        // The delta value is read from the DW at most once: only
                                        // while it is empty, the load is not initial, and
                                        // Load_ConstantAccuracy has not been set yet.
                                        if (string.IsNullOrEmpty(Delta_Conditional_Source_Value) && !Load_Initial && !Load_ConstantAccuracy)
                                        {
                                            // A separate DW connection, disposed at the end of its
                                            // using block, runs the delta script so the master
                                            // command is left untouched.
                                            using (SqlConnection DWconn = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                                            {
                                                Delta_Conditional_Source_Value_Temp = Delta_Conditional_Source_Value;

                                                try
                                                {
                                                    // If opening fails and no failure has been flagged
                                                    // yet, the unable-to-connect message is raised, the
                                                    // flag is set and the refresh ends.
                                                    DWconn.Open();
                                                }
                                                catch
                                                {
                                                    if (!MainConnector.DataWarehouse.ConnectionFailure)
                                                    {
                                                        MergeMessageResult("[DS ERROR : 0907] ||" + MainConnector.DataWarehouse.Message_Unable_Connect, false, "");
                                                        MainConnector.DataWarehouse.ConnectionFailure = true;
                                                        return false;
                                                    }
                                                }

                                                // Reads only the first row. Column 0 is the delta
                                                // value with trailing spaces removed and column 2 is
                                                // the skip count; column 1 is not read. A
                                                // non-numeric or NULL skip value makes Int64.Parse
                                                // throw, which leads to the second try.
                                                if (!string.IsNullOrEmpty(Delta_Script_Value))
                                                {

                                                    try
                                                    {
                                                        // A CommandTimeout of 0 lets the delta query run
                                                        // without a time limit.
                                                        SqlCommand Dcmdd = new SqlCommand(Delta_Script_Value, DWconn)
                                                        {
                                                            CommandTimeout = 0
                                                        };

                                                        using (Dcmdd)
                                                        {
                                                            using (SqlDataReader DDr = Dcmdd.ExecuteReader())
                                                            {
                                                                while (DDr.Read())
                                                                {
                                                                    Delta_Conditional_Source_Value = DDr.GetValue(0).ToString().TrimEnd();
                                                                    Odata_SkipCounter = Int64.Parse(DDr.GetValue(2).ToString().TrimEnd());

                                                                    break;
                                                                } // while
                                                            } // using (SqlDataReader
                                                        } // using (SqlCommand
                                                    }
                                                    catch (Exception ex1)
                                                    {

                                                        try
                                                        {

                                                            // Second try: each 'ELSE Set' in the script is
                                                            // prefixed with '--', which turns the rest of that
                                                            // line into a T-SQL comment. The same first-row read
                                                            // then runs.
                                                            SqlCommand Dcmd = new SqlCommand(Delta_Script_Value.Replace("ELSE Set", "--ELSE Set"), DWconn)
                                                            {
                                                                CommandTimeout = 0
                                                            };

                                                            using (Dcmd)
                                                            {
                                                                using (SqlDataReader DDr = Dcmd.ExecuteReader())
                                                                {
                                                                    while (DDr.Read())
                                                                    {
                                                                        Delta_Conditional_Source_Value = DDr.GetValue(0).ToString().TrimEnd();
                                                                        Odata_SkipCounter = Int64.Parse(DDr.GetValue(2).ToString().TrimEnd());

                                                                        break;
                                                                    } // while
                                                                } // using (SqlDataReader
                                                            } // using (SqlCommand
                                                        }
                                                        catch (Exception ex2)
                                                        {
                                                            // Both tries failed, so error 7448 names the load
                                                            // type and the delta column. It adds the first
                                                            // exception text when both messages are equal and
                                                            // mention convert, and a format note when the source
                                                            // and target delta types differ. The message is
                                                            // logged with the script and the refresh ends.
                                                            MergeMessageResult("[DS ERROR : 7448] ||Problems without load criterion, check Load type (" +
                                                                                (Work_JobType == 2 ? "'Replace'" : Work_JobType == 3 ? "'Upsert'" : "'Replace' or 'Upsert'") + "), table with control field('" +
                                                                                leStatement.Work_DeltaColumnCntrl + "') the value is null, empty, or incompatible format with expected." +
                                                                                ((ex1.Message == ex2.Message && ex2.Message.Contains("convert")) ?
                                                                                " " + ex1.Message : "") +
                                                                                ((Delta_DataType_Source != Delta_DataType_Target) ?
                                                                                " The source format is " + Delta_DataType_Source + ", but the target format is " +
                                                                                Delta_DataType_Target + ", direct conversion is not possible." : ""), false, "");

                                                            Default.DSUtilLog(ComandResult, Delta_Script_Value, DSConstantArea.ETLExecutableName,
                                                                            40, true, DSLog.bDebug_Mapping);
                                                            return false;
                                                        }
                                                    }
                                                }
                                            }

                                            // Marks the delta value as fetched, so later passes
                                            // that share this static state skip the DW query.
                                            Load_ConstantAccuracy = true;

                                            {
                                                // An empty delta value means nothing has been loaded
                                                // yet, so the load becomes initial. Any other value
                                                // marks the control as constant.
                                                if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                                                {
                                                    Load_Initial = true;
                                                }
                                                else
                                                {
                                                    Load_ControlIsConstant = true;
                                                }

                                                if (Load_Initial || Load_ControlIsConstant)
                                                {

                                                    // An initial load clears the delta value, so the
                                                    // extraction is not filtered by it.
                                                    if (Load_Initial) Delta_Conditional_Source_Value = string.Empty;

                                                    // A positive saved block counter is only logged
                                                    // here, naming the cumulative output table.
                                                    if (Odata_SkipCounter_T2 > 0)
                                                    {
                                                        Default.DSUtilLog("            Extended Page Block Control, Saving Previous Block to " + Output_TableName + " Cumulative Table.",
                                                                                "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                                                    }
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        DSBulkCopy_RowCount = (int)Odata_SkipCounter;
                                                        long Odata_SkipCounterT2 = 0;

                                                        if (Delta_Conditional_Source_Value.Equals(Delta_Conditional_Source_Value_Temp))
                                                        {
                                                            if (Odata_SkipCounter_T2 > 0)
                                                            {
                                                                Odata_SkipCounterT2 = Odata_SkipCounter - Odata_SkipCounter_T2;
                                                                Odata_SkipCounter_T2 = Odata_SkipCounter - Odata_SkipCounterT2;
                                                                Odata_SkipCounter = Odata_SkipCounterT2;
                                                                if (Odata_SkipCounter_T2 > 0)
                                                                    Default.DSUtilLog("            Extended page block control(" + leStatement.Work_DeltaColumnCntrl + ") of kept same values(" + Delta_Conditional_Source_Value + ").",
                                                                        "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Odata_SkipCounter_T2 = Odata_SkipCounter;
                                                            Odata_SkipCounter = 0;
                                                        }
                                                    }
                                                    catch { }
                                                }

                                                // Logs the delta value with the load type. The full
                                                // script is added to the text when DSLog.Tracker is
                                                // on.
                                                Default.DSUtilLog("\r\n                                                Extracting Delta value for field '" + leStatement.Work_DeltaColumnCntrl + " " + (Work_JobType == 2 ? "'Replace'" : Work_JobType == 3 ? "'Upsert'" :
                                                      "'Replace' or 'Upsert'") + "': " + Delta_Conditional_Source_Value + "\r\n                                                        " +
                                                      (DSLog.Tracker ? Delta_Script_Value : ""), Delta_Script_Value,
                                                            DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                                            }

                                        }

                                        // The control flags are recomputed when the column-type
                                        // count, or the number of names in the control list,
                                        // differs from the column count. Names are counted as
                                        // separators plus one: '[A],[B],[C]' has two '],[' and so
                                        // three names.
                                        if (leStatement.Work_CtrlColumnType.Count != leStatement.vStamentColumnsList.Count ||
                        Default.DSStringOccur(leStatement.Work_CtrlColumnSList, "],[") + 1 != leStatement.vStamentColumnsList.Count)
                                        {
                                            foreach (DSStatementColumns column in leStatement.vStamentColumnsList)
                                            {
                                                if (!string.IsNullOrEmpty(leStatement.Work_CtrlColumnSList))
                                                {
                                                    // Ctrl_Exist is true when the bracketed source
                                                    // column name appears in the control list. Columns
                                                    // are left unchanged when the list is empty.
                                                    column.Ctrl_Exist = leStatement.Work_CtrlColumnSList.Contains(DSToolkitBase.DSBracket(column.SourceColumnName));
                                                }
                                            }
                                        }

                                        // OData with no skip count resumes from the rows already
                                        // held in the target's _Temp2 table.
                                        if (IsOdata((DataSource_Type)lecDT.vDataSource_TypeID) && Odata_SkipCounter == 0)
                                        {
                                            Odata_SkipCounter = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                                        }

                                        // With a delta value, or for any OData source, commas in
                                        // the value become dots ('12,5' becomes '12.5') and the
                                        // source type's MountControls runs. Otherwise the key
                                        // columns are cleared, so the load proceeds with an empty
                                        // key list.
                                        if (!String.IsNullOrEmpty(Delta_Conditional_Source_Value) ||
                                                    IsOdata((DataSource_Type)lecDT.vDataSource_TypeID))
                                        {
                                            Delta_Conditional_Source_Value = Delta_Conditional_Source_Value.Replace(",", ".");

                                            switch ((DataSource_Type)lecDT.vDataSource_TypeID)
                                            {
                                                case DataSource_Type.MSSQL:
                                                    DSCMSSQLServerLoad.MountControls();
                                                    break;
                                                case DataSource_Type.ODBC:
                                                    DSCODBCLoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.ODATA:
                                                    DSCOdataLoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.EXCEL:
                                                case DataSource_Type.CSV:
                                                case DataSource_Type.ACCESS:
                                                    DSCMSECALoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.POSTGRES:
                                                    RENBELIXPostgresLoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.Extract_API:
                                                    DSCExtractAPILoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.MARIADB:
                                                case DataSource_Type.MYSQL:
                                                    DSCMySqlLoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.ORACLE:
                                                    DSCOracleLoad.MountControls(ref leStatement);
                                                    break;
                                                case DataSource_Type.CLICKUP:
                                                    RENBELIXClickupLoad.MountControls();
                                                    break;
                                                case DataSource_Type.SQLITE:
                                                    EvveRo.RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.MountControls(ref leStatement);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            leStatement.Work_LoadUKColumns = string.Empty;
                                        }

                                        // Macros in the source statement and in the OData query
                                        // options are expanded before the copy. The target value
                                        // is cleared here and recomputed from the source value
                                        // after this block.
                                        Data_Source_Statement = ConvertParameters(Data_Source_Statement);
                                        Odata_Query_Option = ConvertParameters(Odata_Query_Option);
                                        Delta_Conditional_Target_Value = string.Empty;

                                    }
                                    catch (Exception exd)
                                    {
                                        // A failure while building the delta control is logged as
                                        // 0908 with the script, the value and the statement, and
                                        // the load continues.
                                        Default.DSUtilLog("[DS ERROR : 0908]" + DSConstantArea.gAppCstLineSkip +
                                                                                            "  Command:" + Delta_Script_Value + DSConstantArea.gAppCstLineSkip +
                                                                                            "  Date Control:'" + Delta_Conditional_Source_Value + "'" + DSConstantArea.gAppCstLineSkip +
                                                                                            "Complement: '" + Data_Source_Statement + "'",
                                                                                            Default.GetExceptionInformation(exd), DSConstantArea.ETLExecutableName,
                                                                                            1, false, DSLog.bDebug_on);
                                    }
                                    // Tracker line with the delta value and the time spent
                                    // determining it.
                                    DSSocket.LineTracker(string.Format("       Determine values \u200B\u200Bfor Delta Control. ({0})\r\n                                                                        {1}ms",
                                                                        Delta_Conditional_Source_Value, DateTime.Now.Subtract(Tid).Milliseconds), DSToolkitBase.LineNumber(), false);

                                }

                                // Converts the source delta value into the target condition by the
                                // target's delta data type. This runs for every load that reaches
                                // this point, not only Replace and Upsert.
                                Delta_Conditional_Target_Value = DSCMapping.LoadCondition(Delta_DataType_Target, Delta_Conditional_Source_Value);

                                // Publishes refresh step 1 on the dictionary entry for
                                // Work_StatementID.
                                Default.dicStatement[Work_StatementID].Work_RefreshStep = 1;
                                // ObjectStats_Key is fetched once per statement, while it is still
                                // 0.
                                if (Default.dicStatement[Work_StatementID].ObjectStats_Key == 0)
                                {
                                    Default.dicStatement[Work_StatementID].ObjectStats_Key =
                                                    GetStatementObjectStats_Key(leStatement.vStatement_ID, 1);
                                }
                                // Reports the start of the object to the socket with the statement
                                // id, object type and the source-qualified statement name.
                                DSSocket.Update(2, 1,
                                        leStatement.vStatement_ID.ToString(),
                                        leStatement.vStatement_ObjectType.ToString(),
                                        Default.dicDataSource[leStatement.vStatement_DataSource_Key].vDataSource_Name + "." +
                                        leStatement.vStatement_Name_Statement);

                                // Outside StructuralInspector mode, the _Temp receiver table is
                                // created when it does not exist, with the union and entity-id
                                // definitions ahead of the temp structure. The transformed-id
                                // definition is not part of this table.
                                if (!StructuralInspector)
                                {
                                    MainConnector.DataWarehouse.ExecuteNonQuery(@" 
                                    -- checks the existence of the temporary receiver table
                                    " + IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out),
                                                                        DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                (" + Load_Definition_Column_UnionIDC + leStatement.Work_LoadTempStructure + @");",
                                                                                                MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                                                                MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                                                                                                MainConnector.DataWarehouse.ProcessWait_Off);
                                }

                                // With BulkCopyColumnMappings on and no mapped columns, a fresh
                                // mapping is forced before the copy.
                                if (Default.dicDataSource[leStatement.vStatement_DataSource_Key].BulkCopyColumnMappings &&
                                    leStatement.vStamentColumnsList.Count == 0)
                                {
                                    Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_Mapping);

                                    leStatement.Work_Ctrl_Remapping = leStatement.Work_Ctrl_RemapReset = true;
                                    DSCMapping.MappingNativeTable(leStatement, true);
                                }
                                // The statement's previous total row count moves to RowsBefore,
                                // and the total restarts at 0 for this copy.
                                RowsBefore = leStatement.Work_TotalRowCount;
                                leStatement.Work_TotalRowCount = 0;
                                // Each prefix string must end in a comma before it is placed ahead
                                // of a column list. '[U] int' becomes '[U] int,', while '[U] int,'
                                // is left as it is.
                                if (!string.IsNullOrEmpty(Load_Name_Column_UnionIDC) && !Load_Name_Column_UnionIDC.Trim().EndsWith(",")) Load_Name_Column_UnionIDC = Load_Name_Column_UnionIDC + ",";
                                if (!string.IsNullOrEmpty(Load_Definition_Column_UnionIDC) && !Load_Definition_Column_UnionIDC.Trim().EndsWith(",")) Load_Definition_Column_UnionIDC = Load_Definition_Column_UnionIDC + ",";
                                if (!string.IsNullOrEmpty(Load_Content_Column_UnionIDC) && !Load_Content_Column_UnionIDC.Trim().EndsWith(",")) Load_Content_Column_UnionIDC = Load_Content_Column_UnionIDC + ",";
                                if (!string.IsNullOrEmpty(Load_Name_Column_TransformedIDS) && !Load_Name_Column_TransformedIDS.Trim().EndsWith(",")) Load_Name_Column_TransformedIDS = Load_Name_Column_TransformedIDS + ",";

                                // Second access check, with code 6, made right before any data is
                                // read from the source.
                                CheckAllowed_access(leStatement.vStatement_Key, leStatement.vStatement_Name_Statement, leStatement.TablesAssociates, "6");
                                // Logs the exact source statement used for the copy, with the
                                // source type id and the source name.
                                Default.DSUtilLog(string.Format("            SQL Statement to Bulk Copy ID({0}) {1} : {2}",
                                                leStatement.vStatement_ID, leStatement.vStatement_Name_Statement, Data_Source_Statement),
                                                string.Format("Type : {0};  {1}", Default.dicDataSource[leStatement.vStatement_DataSource_Key].vDataSource_TypeID,
                                                Default.dicDataSource[leStatement.vStatement_DataSource_Key].vDataSource_Name), DSConstantArea.ETLExecutableName,
                                                39, false, DSLog.bForceWriteLocalFile);

                                // The status restarts at 0 and the loader sets it through ref. A
                                // type with no loader case leaves it at 0, which skips the commit.
                                BulkCopyStatus = 0;
                                DSTimers.LoadPingTableON();

                                // Tracker line with the time spent preparing the table properties.
                                DSSocket.LineTracker(string.Format("Setting Table properties\r\n                                                       {0}ms",
                                                        DateTime.Now.Subtract(PropertiesStart).Milliseconds), DSToolkitBase.LineNumber(), false);
                                {
                                    DateTime TiBulkCopy = DateTime.Now;

                                    DSSocket.LineTracker(" BulkCopy", DSToolkitBase.LineNumber(), false);

                                    // StructuralInspector mode creates objects without copying
                                    // data. Object type 7 gets a view built from the statement
                                    // SQL, and type 1 a table built from the control columns and
                                    // the final structure, each only when it does not exist.
                                    // DSQuotMarks is applied because the text sits inside an EXEC
                                    // string. CheckColumns follows after a batch marker.
                                    if (StructuralInspector)
                                    {
                                        if (leStatement.vStatement_ObjectType == 7)
                                            MainConnector.DataWarehouse.ExecuteNonQuery(ConvertParameters(@"
                                                -- checks the existence of the receiver view
                                                " + IF_NOT_Exist_Object_View("<@CTSCHEMANAME_QUOTE@>",
                                                                    "<@CTTBLNAME_QUOTE@>") + @"
                                                           EXEC('CREATE VIEW [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] 
                                                                        AS " + DSToolkitBase.DSQuotMarks(leStatement.vStatement_SQLStatement) + @"')
                                                
                                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                                " + CheckColumns(leStatement)), MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off);
                                        else if (leStatement.vStatement_ObjectType == 1)
                                        {
                                            MainConnector.DataWarehouse.ExecuteNonQuery(ConvertParameters(@"
                                                -- checks the existence of the receiver table
                                                " + IF_NOT_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                                                           EXEC('CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] 
                                                                  (" + Col_Load + DSToolkitBase.DSQuotMarks(leStatement.Work_LoadFinalStructureinDW) + @")')
                                          
                                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                                " + CheckColumns(leStatement)), MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                                    MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On,
                                                                    MainConnector.DataWarehouse.ProcessWait_Off);

                                            // For a table, VerifyStructure compares the created
                                            // object against the data source and statement after
                                            // the DDL has run.
                                            VerifyStructure(lecDT, leStatement);
                                        }
                                        // Inspection counts as success, so the commit path below
                                        // runs with only the temp drops.
                                        BulkCopyStatus = 1;
                                    }
                                    else
                                    {
                                        // Starts the line-counter clock unless it is already
                                        // running. It is stopped after the copy.
                                        if (!DSTimers.UpdLinesActivate)
                                            DSTimers.LineCounter_Clock();

                                        DSSocket.LineTracker("    BulkCopy " + lecDT.vDataSource_Name + "." + leStatement.vStatement_Name_Statement, DSToolkitBase.LineNumber(), DSLog.Lockup);
                                        try
                                        {
                                            // Dispatches to the loader for the source type. Each
                                            // takes the statement and the status by ref, the error
                                            // text and the three control-column prefix strings.
                                            // Most also get Load_Name_, and Extract_API adds the
                                            // agent device key. EXCEL, CSV and ACCESS share one
                                            // loader, as do MARIADB and MYSQL.
                                            switch ((DataSource_Type)lecDT.vDataSource_TypeID)
                                            {
                                                case DataSource_Type.MSSQL:
                                                    DSCMSSQLServerLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida,
                                                            ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.ODBC:
                                                    DSCODBCLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.ODATA:
                                                    DSCOdataLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.EXCEL:
                                                case DataSource_Type.CSV:
                                                case DataSource_Type.ACCESS:
                                                    DSCMSECALoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.POSTGRES:
                                                    RENBELIXPostgresLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.GSHEET:
                                                    DSCGSheetLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.Extract_API:
                                                    DSCExtractAPILoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC,
                                                                                                        Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC, lecDT.vDataSource_AgentDevice_Key);
                                                    break;
                                                case DataSource_Type.MARIADB:
                                                case DataSource_Type.MYSQL:
                                                    DSCMySqlLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.ORACLE:
                                                    DSCOracleLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.CLICKUP:
                                                    RENBELIXClickupLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.SQLITE:
                                                    EvveRo.RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                                case DataSource_Type.EXCEL_ONLINE:
                                                    DSCExcelOnlineLoad.ExecuteBulkCopy(ref leStatement, TMPErrorValida, Load_Name_, ref BulkCopyStatus, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC);
                                                    break;
                                            }

                                            // Tracker line with the copy duration, sent with
                                            // DSLog.Lockup when that is set.
                                            if (DSLog.Lockup)
                                                DSSocket.LineTracker(string.Format(" BulkCopy  \r\n                                          {0}ms", DateTime.Now.Subtract(TiBulkCopy).Milliseconds),
                                                     DSToolkitBase.LineNumber(), DSLog.Lockup);
                                            else DSSocket.LineTracker(string.Format(" BulkCopy  \r\n                                          {0}ms", DateTime.Now.Subtract(TiBulkCopy).Milliseconds), DSToolkitBase.LineNumber(), false);
                                        }
                                        catch (Exception exBkCp1)
                                        {
                                            // A loader exception is logged as BK10577 and ends the
                                            // refresh. The finally below and the outer finally
                                            // still run.
                                            Default.DSUtilLog("[DS ERROR: BK10577] General failure while loading data from table, check data sources!",
                                                 Default.GetExceptionInformation(exBkCp1), DSConstantArea.ETLExecutableName,
                                                                1, true);
                                            return false;
                                        }
                                        finally
                                        {
                                            // After a failed copy of a statement that selects with
                                            // an asterisk, ColumnListExpandingExplicitly is
                                            // called. It is told whether a control column list
                                            // exists.
                                            if (BulkCopyStatus != 1 && DSCMapping.IsAsteriskColumnList(leStatement.Work_LoadStatement))
                                            {
                                                DSCMapping.ColumnListExpandingExplicitly(leStatement, !string.IsNullOrEmpty(leStatement.Work_CtrlColumnSList));
                                            }


                                            DSTimers.RefreshUpdatedLineCounter.Stop();

                                            // On success, UpdateLineCount runs and the row count
                                            // is reported. For Replace or Upsert with no pending
                                            // message and differing delta types, a zero count is
                                            // replaced by the _Temp row count only when that count
                                            // is positive, and OData sources skip the report. In
                                            // every other case a zero count takes the _Temp row
                                            // count as is.
                                            if (BulkCopyStatus == 1)
                                            {
                                                UpdateLineCount();

                                                if ((Work_JobType == 2 || Work_JobType == 3) &&
                                                    string.IsNullOrEmpty(ComandResult) &&
                                                    Delta_DataType_Source != Delta_DataType_Target)
                                                {
                                                    if (DSBulkCopy_RowCount == 0)
                                                    {
                                                        NChars = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) +
                                                                                                "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "", false);
                                                        if (NChars > 0)
                                                        {
                                                            DSBulkCopy_RowCount = NChars;
                                                        }
                                                    }

                                                    if (!IsOdata((DataSource_Type)lecDT.vDataSource_TypeID))
                                                        DSSocket.Updtline(ObjectStats_Key, DSBulkCopy_RowCount, "");
                                                }
                                                else
                                                {
                                                    if (DSBulkCopy_RowCount == 0)
                                                    {
                                                        NChars = MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) +
                                                                                            "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "", false);
                                                        DSBulkCopy_RowCount = NChars;
                                                    }
                                                    DSSocket.Updtline(ObjectStats_Key, DSBulkCopy_RowCount, "");


                                                }
                                            }
                                            else
                                            {
                                                // A failed copy reports no rows.
                                                DSBulkCopy_RowCount = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When executing Direct_Command fails, both remap flags are set and
                            // the status becomes -1, so the commit is skipped.
                            leStatement.Work_Ctrl_Remapping = leStatement.Work_Ctrl_RemapReset = true;
                            BulkCopyStatus = -1;
                        }
                        MainConnector.DataWarehouse.Direct_Command = "";
                    }
                    catch (Exception ex)
                    {
                        // Loader-level exceptions are logged as BK3999. A message that mentions a
                        // connection, tested after upper-casing, starts the error text with 0311.
                        // Unless the status is -1, 0312 is appended with the ODBC HY000
                        // boilerplate stripped. The text is then merged into the messages.
                        Default.DSUtilLog("[DS ERROR: BK3999] General failure while loading data from table, check data sources!",
                                        Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                                    1, true);

                        if (ex.Message.ToUpper().Contains("CONNECTION") &&
                        ex.Message.ToUpper().Contains("CONNECTION"))
                        {
                            TMPErrorValida = "[DS ERROR : 0311.8707]" +
                                            Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip;
                        }

                        if (BulkCopyStatus != -1) TMPErrorValida = TMPErrorValida + "[DS ERROR : 0312.8710] " + Default.DSinfo_TableName + " - " +
                                        ex.Message.Replace("ERROR [HY000] An error has occurred.", "").
                                        Replace("ERROR [HY000]", "").Replace("An error has occurred.", "") +
                                        DSConstantArea.gAppCstLineSkip;

                        MergeMessageResult(TMPErrorValida, false, "");
                    }

                    // Step 3 is published after the copy, whether it succeeded or not.
                    leStatement.Work_RefreshStep = 3;
                    var ql = leStatement.Work_RefreshStep;
                    DSSocket.Update(ql, 0,
                                    leStatement.vStatement_ID.ToString(),
                                    leStatement.vStatement_ObjectType.ToString(),
                                    leStatement.vStatement_Name_Statement);


                    // A pending message is republished with 'Insert bulk' renamed to 'Data block
                    // transfer', keeping the current abort flag.
                    if (string.IsNullOrEmpty(ComandResult) == false)
                    {
                        SetMessageResult(ComandResult.Replace("Insert bulk", "Data block transfer"),
                                                    ComandAbort, "");
                    }

                    if (!string.IsNullOrEmpty(TMPErrorValida)) TMPErrorValida = TMPErrorValida.Replace("Insert bulk", "Data block transfer");

                    // The DicRefreshSteps key is ObjectType followed by ObjectId, joined as
                    // digits: type 1 and id 25 give 125. A concatenation beyond the Int32 range
                    // makes Int32.Parse throw, and the outer catch handles it.
                    if (!string.IsNullOrEmpty(ObjectId.ToString()))
                    {
                        if (DicRefreshSteps.ContainsKey(Int32.Parse(string.Format("{0}{1}", ObjectType, ObjectId))))
                        {
                            try
                            {
                                // On the device that owns the step, a successful copy marks the
                                // source Connected. On another device, or when the lookup throws,
                                // the status becomes None.
                                if (Default.IsDeviceHere(DicRefreshSteps[Int32.Parse(string.Format("{0}{1}", ObjectType, ObjectId))].DeviceKey,
                                                                                    Default.vEntity_LocalExecution))
                                {
                                    if (BulkCopyStatus == 1 && lecDT.vDataSource_Status != DataSourceStatus.Connected)
                                        lecDT.vDataSource_Status = DataSourceStatus.Connected;
                                }
                                else lecDT.vDataSource_Status = DataSourceStatus.None;
                            }
                            catch
                            { lecDT.vDataSource_Status = DataSourceStatus.None; }
                        }
                    }


                    // A message containing 'target table.' gets a note that two ETL runs refreshed
                    // the same table at once. The note goes into both the error text and the
                    // republished message.
                    if (ComandResult.Contains("target table."))
                    {
                        TMPErrorValida = TMPErrorValida.Replace("target table.", "target table." + DSConstantArea.gAppCstLineSkip +
                                                            "Two or more ETL+ tried to refresh the " + Default.DSinfo_TableName + " data warehouse table at the same time." +
                                                            " This can cause data consistency issues. Please run a full refresh for this table again");
                        SetMessageResult(ComandResult.Replace("target table.", "target table." + DSConstantArea.gAppCstLineSkip +
                                                            "Two or more ETL+ tried to refresh the " + Default.DSinfo_TableName + " data warehouse table at the same time." +
                                                            " This can cause data consistency issues. Please run a full refresh for this table again"), ComandAbort, "");
                    }

                    MainConnector.DataWarehouse.Direct_Command = string.Empty;

                    // The commit runs only after a positive status, meaning 1 from a loader or
                    // from structural inspection. Otherwise the refresh logs the failure and
                    // returns false.
                    if (BulkCopyStatus > 0)
                    {
                        string vIDTTTablePk = string.Empty;
                        // For non-OData sources, the row count comes from the table the copy wrote
                        // to. That is the target name plus _Temp2 or _Temp, chosen by
                        // Output_TableName's suffix, or the target itself. Example:
                        // Output_TableName '[Sales_Temp]' counts Sales_Temp.
                        if (!IsOdata((DataSource_Type)lecDT.vDataSource_TypeID))
                        {
                            // validates the record committed to the temporary table.

                            string tsqlcmdRows = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) +
                                                 (DSToolkitBase.DSUnBracket(Output_TableName, false).EndsWith("_Temp2") ? "_Temp2" :
                                                 (DSToolkitBase.DSUnBracket(Output_TableName, false).EndsWith("_Temp") ? "_Temp" : ""));

                            string tsqlcmdRowsSch = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString(), false);

                            DSBulkCopy_RowCount = MainConnector.DataWarehouse.DSCount(tsqlcmdRows, tsqlcmdRowsSch, true); //Count records included in temporary receptor table.
                        }

                        // CommitTemptoTarget builds the temp-to-target SQL from the control-column
                        // strings, the transformed-id name and validation test, the aligned lists
                        // and the standard-table flag.
                        MainConnector.DataWarehouse.Direct_Command = CommitTemptoTarget(lecDT, leStatement, Load_Definition_Column_UnionIDC, Load_Name_Column_UnionIDC, Load_Content_Column_UnionIDC, Load_Name_Column_TransformedIDS, Load_Validate_Column_TransformedIDS,
                        Col_Load, Name_Column_UnionIDC2, Content_Column_UnionIDC2, ImHere);

                        // The add-column control script is appended after a batch marker when the
                        // entity-id feature is on. Otherwise it is placed before the commit SQL,
                        // with a batch marker between the two.
                        if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control))
                        {
                            if (DSConstantArea.Activate_ColumnEntityId)
                            {
                                MainConnector.DataWarehouse.Direct_Command = MainConnector.DataWarehouse.Direct_Command + @"
                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + Load_Script_Add_Column_Control + @"
                                ";
                            }
                            else
                            {
                                MainConnector.DataWarehouse.Direct_Command = @"
                                " + Load_Script_Add_Column_Control + @";
                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + MainConnector.DataWarehouse.Direct_Command;
                            }
                        }

                        // When Load_Initial and Odata_IsEOF both hold, the target is truncated, if
                        // it exists, ahead of the commit SQL. Otherwise the add-column script is
                        // wrapped in an existence check as vIDTTTablePk, so it can run by itself.
                        if (Load_Initial && Odata_IsEOF)
                        {
                            MainConnector.DataWarehouse.Direct_Command = @"
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @" 
                                TRUNCATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]; 
                            " + MainConnector.DataWarehouse.Direct_Command;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control))
                            {
                                vIDTTTablePk = @"
                            " + DSConstantArea.SQLDATEFORMAT + @" 
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                            Begin
                                " + Load_Script_Add_Column_Control + @"
                            End" + DSConstantArea.gAppCstLineSkip;
                            }
                        }
                        // StructuralInspector mode discards the commit SQL, so only the temp drops
                        // below run.
                        if (StructuralInspector)
                        {
                            MainConnector.DataWarehouse.Direct_Command = string.Empty;
                        }
                        // Drops _Temp, _TempStamp and _TempClone after the commit, each guarded by
                        // an existence check, in a separate batch block.
                        MainConnector.DataWarehouse.Direct_Command = MainConnector.DataWarehouse.Direct_Command + DSConstantArea.MarksEndBatchBlocks + @"
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @" 
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_TempStamp") + @"
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempStamp]; 
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_TempClone") + @" 
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempClone];";

                        // Expands the macros in Load_MkUnionIDC.
                        Load_MkUnionIDC = ConvertParameters(Load_MkUnionIDC);

                        // The wrapped add-column script runs by itself before the commit. This
                        // happens for non-OData sources or at the OData end of data, when the
                        // entity-id feature is on and the script exists. The chained assignment
                        // expands its macros and loads it into the master command in one step.
                        if (!IsOdata((DataSource_Type)lecDT.vDataSource_TypeID) ||
                        Odata_IsEOF)
                        {
                            if (DSConstantArea.Activate_ColumnEntityId &&
                                !string.IsNullOrEmpty(vIDTTTablePk))
                            {
                                DSDataWarehouse.Master_SqlCommand.CommandText =
                                vIDTTTablePk = ConvertParameters(vIDTTTablePk);
                                MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(),
                                     DSConstantArea.DefaultCommandTimeoutMinutes);
                            }
                        }

                        // Macros are expanded once for the whole commit. The result is kept in
                        // both buffers.
                        DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command = ConvertParameters(MainConnector.DataWarehouse.Direct_Command);

                        // Third access check, with code 5, made just before the target table is
                        // written.
                        CheckAllowed_access(leStatement.vStatement_Key, leStatement.vStatement_Name_Statement, leStatement.TablesAssociates, "5");

                        leStatement.Work_RefreshStep = 4;
                        DSSocket.Update(leStatement.Work_RefreshStep, 0,
                                        leStatement.vStatement_ID.ToString(),
                                        leStatement.vStatement_ObjectType.ToString(),
                                        leStatement.vStatement_Name_Statement);

                        // Logs the title, table and row count, with the full commit SQL as the
                        // detail.
                        Default.DSUtilLog((string.Format("{0}. Recording data and transformations in the Data Warehouse. \r\n                                            {1} {2} Rows.", DSToolkitBase.DSUnQuotMarks(Load_TitleControl), Default.DSinfo_TableName, DSBulkCopy_RowCount)), MainConnector.DataWarehouse.Direct_Command, DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_Mapping);

                        var CommitStart = DateTime.Now;
                        if (!MainConnector.DataWarehouse.ConnectionFailure)
                        {
                            // With batch markers, the commit is split into blocks and each is sent
                            // separately, prefixed by SQLDATEFORMAT and a line skip. A failing
                            // block is logged and merged using the abort flag captured before
                            // logging, and the remaining blocks still run.
                            if (MainConnector.DataWarehouse.Direct_Command.Contains(DSConstantArea.MarksEndBatchBlocks))
                            {
                                foreach (string batchBlock in DSToolkitBase.DSSplitKeyword(MainConnector.DataWarehouse.Direct_Command, DSConstantArea.MarksEndBatchBlocks))
                                {
                                    DSDataWarehouse.Master_SqlCommand.CommandText = "" +
                            "                            " + DSConstantArea.SQLDATEFORMAT + " " + DSConstantArea.gAppCstLineSkip + batchBlock;

                                    if (DSLog.TrackerDet) DSSocket.LineTracker(DSDataWarehouse.Master_SqlCommand.CommandText, DSToolkitBase.LineNumber(), false);
                                    if (!MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                                    {
                                        bool gCAbort = ComandAbort;

                                        Default.DSUtilLog(Execute_Return_Error, DSDataWarehouse.Master_SqlCommand.CommandText, DSConstantArea.ETLExecutableName,
                                                    80, DSLog.bDebug_on, DSLog.bDebug_Mapping);

                                        MergeMessageResult(Execute_Return_Error, gCAbort, "");
                                    }
                                } // foreach
                            }
                            else
                            {
                                // Without markers, the commit runs as one command with the same
                                // prefix. A failure is merged without abort.
                                DSDataWarehouse.Master_SqlCommand.CommandText = DSConstantArea.SQLDATEFORMAT + MainConnector.DataWarehouse.Direct_Command;
                                if (!MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                                {
                                    Default.DSUtilLog(Execute_Return_Error, DSDataWarehouse.Master_SqlCommand.CommandText, DSConstantArea.ETLExecutableName,
                                                        80, DSLog.bDebug_on, DSLog.bDebug_Mapping);
                                    MergeMessageResult(Execute_Return_Error, false, "");
                                }
                            }

                            // Any message left after the commit sets the status to -1 and ends the
                            // refresh. The finally still drops the temp tables.
                            if (!string.IsNullOrEmpty(ComandResult))
                            {
                                BulkCopyStatus = -1;
                                return false;
                            }
                        }

                        DSSocket.LineTracker(string.Format("       Direct Command in DW from Transfer Temp to Target \r\n                                                                        {0}ms",
                                                                        DateTime.Now.Subtract(CommitStart).Milliseconds), DSToolkitBase.LineNumber(), false);

                        MainConnector.DataWarehouse.Direct_Command = string.Empty;

                        // Non-OData loads, and OData loads at the end of data, finish at step 5.
                        // An OData load with more pages to read goes back to step 3.
                        if (!IsOdata((DataSource_Type)lecDT.vDataSource_TypeID) ||
                                                            Odata_IsEOF)
                        {
                            leStatement.Work_RefreshStep = 5;
                        }
                        else
                        {
                            leStatement.Work_RefreshStep = 3;
                        }

                        DSSocket.Update(leStatement.Work_RefreshStep, 0,
                                        leStatement.vStatement_ID.ToString(),
                                        leStatement.vStatement_ObjectType.ToString(),
                                        leStatement.vStatement_Name_Statement);
                    }
                    else
                    {
                        // Without a positive status, the failure is logged with the message, the
                        // source statement, the target and the temp structure, unless the UI line
                        // shows a retry. The refresh then returns false.
                        if (!Convert.ToString(RefreshUIDisplay.DSTskEvCpLine).ToLower().Contains("retry"))
                        {
                            Default.DSUtilLog(RefreshUIDisplay.DSTskEvCpLine +
                                            "\r\n\t\t\t\t\t\t\t\t\t   " + ComandResult.ToString().Replace(DSConstantArea.gAppCstLineSkip, "") +
                                            "\r\n\t\t\t\t\t\t\t\t\t   " + Data_Source_Statement +
                                            "\r\n\t\t\t\t\t\t\t\t\t   [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + "] (" +
                                                           leStatement.Work_LoadTempStructure + ")", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping);
                        }
                        return false;
                    }

                }
                catch (Exception ex)
                {
                    // Any exception in extraction is logged as 0313 together with the pending
                    // Direct_Command. The first such failure raises the unable-to-connect message
                    // with abort and flags the connection. The same text is added to the error
                    // text only once.
                    Default.DSUtilLog(string.Format("[DS ERROR : 0313,{0}] ", DSToolkitBase.LineNumber()) + ex.Message +
                                DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName,
                                40, true);

                    if (!MainConnector.DataWarehouse.ConnectionFailure)
                    {
                        MergeMessageResult(string.Format("[DS ERROR : 0313,{0}] ", DSToolkitBase.LineNumber()) + MainConnector.DataWarehouse.Message_Unable_Connect, true, "");
                        MainConnector.DataWarehouse.ConnectionFailure = true;
                    }
                    if (!TMPErrorValida.Contains(MainConnector.DataWarehouse.Message_Unable_Connect))
                        TMPErrorValida = TMPErrorValida + string.Format("[DS ERROR : 0313,{0}] ", DSToolkitBase.LineNumber()) +
                                                                        MainConnector.DataWarehouse.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip;
                }
                finally
                {
                    // While the connection is up, the temp tables are dropped, and _InvalidData
                    // too when it holds no rows. Macros are expanded before execution.
                    if (!MainConnector.DataWarehouse.ConnectionFailure)
                    {
                        MainConnector.DataWarehouse.Direct_Command = @"
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @"
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_TempStamp") + @"
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempStamp]; 
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_TempClone") + @"
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempClone];";

                        if (MainConnector.DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_InvalidData",
                        DSDataWarehouse.TableSchemaName_Out ?? "", false) == 0)
                        {
                            MainConnector.DataWarehouse.Direct_Command = MainConnector.DataWarehouse.Direct_Command + @"
                            " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_InvalidData") + @"
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData];";
                        }

                        DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command = ConvertParameters(MainConnector.DataWarehouse.Direct_Command);

                        MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                    }

                    MainConnector.DataWarehouse.Direct_Command = string.Empty;
                }
            }


            // Runs whatever SQL remains in Direct_Command, with macros expanded, while the DW
            // connection is up. The buffer is then cleared.
            if (!MainConnector.DataWarehouse.ConnectionFailure)
            {
                DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command = ConvertParameters(MainConnector.DataWarehouse.Direct_Command);
                MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
            }
            MainConnector.DataWarehouse.Direct_Command = string.Empty;

            // The end log says OK only when the status is exactly 1.
            Default.DSUtilLog("         End - " + (BulkCopyStatus == 1 ? " OK" : " Failure") + " [RL " + DSToolkitBase.LineNumber() + "]",
                                "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

            RefreshUIDisplay.DSTskEvCpLine = " ";

            // Copies this run's log entries, then its table statistics, from the data warehouse to
            // the metadata system over a separate DW connection. Any exception in this part is
            // logged as 9809 and does not change the outcome.
            if (!MainConnector.DataWarehouse.ConnectionFailure)
            {

                string Scriptlg = string.Empty;
                string LogRowValues = string.Empty;
                try
                {
                    using (SqlConnection DWLogConnection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                    {
                        // A failure to open flags the connection. A SqlException is logged with
                        // its number; any other exception is logged with a fixed message, and only
                        // the first time.
                        try
                        {
                            DWLogConnection.Open();
                        }
                        catch (Microsoft.Data.SqlClient.SqlException exc)
                        {
                            DSSocket.LineTracker(string.Format(" RefreshControl :{0}, {1}) ", exc.Number, exc.Message), 0, false);
                            Default.DSUtilLog(string.Format("[DS ERROR : DW0915.{0},{1}] {2}", exc.Number, DSToolkitBase.LineNumber(), exc.Message),
                            Default.GetExceptionInformation(exc), DSConstantArea.ETLExecutableName,
                            1, true);
                            MainConnector.DataWarehouse.ConnectionFailure = true;
                        }
                        catch (Exception exc)
                        {
                            if (!MainConnector.DataWarehouse.ConnectionFailure)
                            {
                                Default.DSUtilLog(string.Format("[DS ERROR : DW0915,{0}] The specific server requested by the login cannot be opened. The client with the specified IP address does not have permission to access the server.", DSToolkitBase.LineNumber()),
                                                Default.GetExceptionInformation(exc), DSConstantArea.ETLExecutableName, 1, true);

                                MainConnector.DataWarehouse.ConnectionFailure = true;
                            }
                        }

                        if (!MainConnector.DataWarehouse.ConnectionFailure)
                        {
                            // Reads this run's log rows with MT = 1 in key order. The time uses
                            // style 126, cut to 23 characters, with the T replaced by a space,
                            // giving yyyy-mm-dd hh:mi:ss.mmm.
                            SqlCommand DWLogCommand = new SqlCommand(@"
                                " + DSConstantArea.SQLDATEFORMAT + @"
                                SELECT Replace(convert(char(23), [DateTime], 126), 'T', ' '), [Desc] 
                                    FROM " + Default.vDataWarehouse_zLog_ETLName + @" 
                                        Where RefreshRunID = @RefreshRunID and [MT] = 1 
                                    Order by RefreshRunID,zLog_ETL_key", DWLogConnection)
                            {
                                CommandTimeout = 0

                            };
                            // The run id is passed as a parameter, or as an empty string when no
                            // previous run id exists.
                            DWLogCommand.Parameters.Add(new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old ?? string.Empty });

                            using (DWLogCommand)
                            {
                                // Direct_Command is reused here to collect the DW-side INSERTs.
                                MainConnector.DataWarehouse.Direct_Command = string.Empty;
                                using (SqlDataReader DWLogReader = DWLogCommand.ExecuteReader())
                                {
                                    while (DWLogReader.Read())
                                    {
                                        // Rows whose quoted text already appears in ComandResult
                                        // are not copied again.
                                        if (ComandResult.Contains(DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(1).ToString())) == false)
                                        {
                                            // Value list shared by both INSERTs: entity key,
                                            // entity id quoted or NULL, job key or NULL, user key
                                            // or NULL, the run-id placeholder, the quoted text,
                                            // result type 1, the device user name and the time.
                                            // Text values pass through DSQuotMarks.
                                            LogRowValues = string.Format(@"{0},{1},
                                        {2},{3},
                                        <@RunIDInstance@>, '{4}', 1,'{5}','{6}'",
                                                                Default.vEntity_Key.Trim(),
                                                                (string.IsNullOrEmpty(Default.vEntity_EntityID.ToString()) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID.ToString()) + "'"),
                                                                (string.IsNullOrEmpty(Job_Key_Active) ? "NULL" : Job_Key_Active.ToString()),
                                                                (string.IsNullOrEmpty(Default.vUser_Key) ? "NULL" : Default.vUser_Key.ToString()),
                                                                DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(1).ToString()),
                                                                DSToolkitBase.DSQuotMarks(Convert.ToString(Default.gAppEnv_DeviceUserName) ?? string.Empty),
                                                                DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(0).ToString()));

                                            // The metadata INSERT adds ProcessRunID and
                                            // DateTime_UI, which is the log time shifted by
                                            // vEntity_TimeZone minutes. With -180, a 12:00 entry
                                            // shows 09:00.
                                            Scriptlg = Scriptlg +
                                                        $@"INSERT INTO {Default.vMetaDataSystem_zLog_ETLName} ([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],
                                                        [ResultType],[DeviceUserName],[DateTime],ProcessRunID, [DateTime_UI]) VALUES({LogRowValues},{DSInstanceControl.DSProcessRunID}, DATEADD(MINUTE,{Default.vEntity_TimeZone}, '{DWLogReader.GetValue(0)}'));";

                                            // The DW INSERT uses the same values, without
                                            // ProcessRunID and DateTime_UI.
                                            MainConnector.DataWarehouse.Direct_Command = MainConnector.DataWarehouse.Direct_Command +  "INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + "(" +
                                                                                        @"[Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],
                                                        [ResultType],[DeviceUserName],[DateTime]) VALUES (" + LogRowValues + ");";

                                            // A copied row containing 'DS ERROR' sets the status
                                            // to -1, so the refresh returns false even after a
                                            // good copy. Its quoted text also becomes the error
                                            // text.
                                            if (DWLogReader.GetValue(1).ToString().Contains("DS ERROR"))
                                            {
                                                BulkCopyStatus = -1;

                                                TMPErrorValida = DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(1).ToString()).Trim() + "||";
                                            }
                                        }
                                    } // while (DWLogReader.Read())
                                }

                                // Cleanup runs in two batches. The first deletes up to
                                // SQLBlockSize1K rows of this run with MT = 1, and the second up
                                // to the same number of rows older than 15 days.
                                string Scriptlgq = string.Format(@"
                                        {2}
                                            DELETE TOP({0}) 
                                                FROM {1} WITH (ROWLOCK) 
                                                        WHERE RefreshRunID =  @RefreshRunID AND [MT] = 1;
                                            {3}
                                            DELETE TOP({0}) 
                                                FROM {4} WITH (ROWLOCK) 
                                                        WHERE [DateTime] < DATEADD(day, -15, GETDATE());", SQLBlockSize1K, Default.vDataWarehouse_zLog_ETLName, DSConstantArea.SQLDATEFORMAT, DSConstantArea.EndBatchBlocks
                                                         , Default.vDataWarehouse_zLog_ETLName);

                                SqlParameter[] parameters0 =
                                    {
                                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID }
                                    };

                                // The cleanup runs through ExecuteNonQuery with the run id
                                // supplied as a parameter.
                                MainConnector.DataWarehouse.ExecuteNonQuery(Scriptlgq, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                              MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off, parameters0);

                                // The control tables are created once in the metadata database.
                                // The zPelvoTor placeholder is replaced with the default output
                                // schema, or with dbo when that is empty.
                                if (MainConnector.MetaDataSystem.ControlTableCreate == true)
                                {
                                    string DefaultSchemaOut = (string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "dbo" : DSDataWarehouse.DefaultSchemaName_Out);
                                    MainConnector.MetaDataSystem.ExecuteNonQuery((@"
                                    " + DSDataWarehouse.Statement_TableStats + @"
                                    " + DSDataWarehouse.Statement_Log_ETL + @" 
                                    " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", DefaultSchemaOut), MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                    MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, null, false);
                                    MainConnector.MetaDataSystem.ControlTableCreate = false;
                                }
                                // Reuses the command to read this run's table stats for this
                                // target, begun at or after DTBSDateSTART. ObjectTID is split as
                                // text: the CAST to CHAR(10) pads 125 with spaces, the first
                                // character '1' is the type and the rest, '25', the id.
                                DWLogCommand.CommandText = DSConstantArea.SQLDATEFORMAT + @"
                                SELECT [TableName],[RefreshRunID],[EntityID],Convert(varchar(20), DTBegin, 120),Convert(varchar(20), DTEnd, 120),[RowsBefore],[RowsDeleted],[RowsUpdated],
                                [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],[ObjectTID], 
                                SUBSTRING(CAST([ObjectTID] AS CHAR(10)),1,1) as ObjectType, 
                                SUBSTRING(CAST([ObjectTID] AS CHAR(10)),2,9) as ObjectId FROM " + Default.vDataWarehouse_zLog_TableStatsName + @" WITH (NOLOCK) 
                                        Where RefreshRunID = @RefreshRunID AND 
                                        TableName = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' AND 
                                        DTBegin >= CONVERT(DATETIME, '" + DSToolkitBase.DSQuotMarks(Default.DTBSDateSTART) + @"') 
                                            Order by RefreshRunID,zLog_TableStats_Key";

                                // The timeout comes from the metadata system settings, even though
                                // the query runs on the DW connection.
                                DWLogCommand.CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds;

                                using (SqlDataReader DWLogReader = DWLogCommand.ExecuteReader())
                                {
                                    while (DWLogReader.Read())
                                    {
                                        // Rows whose quoted run id already appears in ComandResult
                                        // are skipped.
                                        if (ComandResult.Contains(DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(1).ToString())) == false)
                                        {
                                            // Value list for the stats INSERT: entity key, the
                                            // quoted text columns, numeric columns as read or NULL
                                            // when empty, the refresh criteria, ObjectTID, and,
                                            // for StatementID, the id part of ObjectTID.
                                            LogRowValues = Default.vEntity_Key.Trim() + "," +
                                                "'" + DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(0).ToString()) +
                                                "','" + DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(1).ToString()) + "','" +
                                                DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(2).ToString()) + "'," +

                                                "'" + DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(3).ToString()) + "'," +
                                                "'" + DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(4).ToString()) + "'," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(5).ToString()) ? "NULL" : DWLogReader.GetValue(5).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(6).ToString()) ? "NULL" : DWLogReader.GetValue(6).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(7).ToString()) ? "NULL" : DWLogReader.GetValue(7).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(8).ToString()) ? "NULL" : DWLogReader.GetValue(8).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(9).ToString()) ? "NULL" : DWLogReader.GetValue(9).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(10).ToString()) ? "NULL" : DWLogReader.GetValue(10).ToString()) + "," +
                                                "'" + DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(11).ToString()) + "'," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(12).ToString()) ? "NULL" : DWLogReader.GetValue(12).ToString()) + "," +
                                                (string.IsNullOrEmpty(DWLogReader.GetValue(12).ToString()) ? "NULL" : DWLogReader.GetValue(14).ToString());

                                            // Metadata side: inserts the stats row unless one with
                                            // the same entity, run and ObjectTID already exists.
                                            // It then updates zLog_ObjectStats for this
                                            // ProcessRunID, narrowed to the object type and id
                                            // when ObjectTID is present.
                                            Scriptlg = Scriptlg +
$@"
                                    IF NOT EXISTS(SELECT 1 FROM {Default.vMetaDataSystem_zLog_TableStatsName}  WITH (NOLOCK) 
                                        WHERE [Entity_Key] = {Default.vEntity_Key.Trim()} and 
-- ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                              [RefreshRunID] = <@RunIDInstance@> and 
                                              [ObjectTID] = {(string.IsNullOrEmpty(DWLogReader.GetValue(12).ToString()) ? "NULL" : DWLogReader.GetValue(12).ToString())} )
                                    INSERT INTO {Default.vMetaDataSystem_zLog_TableStatsName} 
                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],
                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID,[StatementID],ProcessRunID) 
                                       VALUES ({LogRowValues},{DSInstanceControl.DSProcessRunID});
                                    
                                    UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) 
                                        SET [RowsBefore] = {(string.IsNullOrEmpty(DWLogReader.GetValue(5).ToString()) ? "NULL" : DWLogReader.GetValue(5).ToString())},
                                        [RowsDeleted] = {(string.IsNullOrEmpty(DWLogReader.GetValue(6).ToString()) ? "NULL" : DWLogReader.GetValue(6).ToString())},
                                        [RowsUpdated] = {(string.IsNullOrEmpty(DWLogReader.GetValue(7).ToString()) ? "NULL" : DWLogReader.GetValue(7).ToString())},
                                        [RowsKept] = {(string.IsNullOrEmpty(DWLogReader.GetValue(8).ToString()) ? "NULL" : DWLogReader.GetValue(8).ToString())},
                                        [RowsInserted] = {(string.IsNullOrEmpty(DWLogReader.GetValue(9).ToString()) ? "NULL" : DWLogReader.GetValue(9).ToString())},
                                        [RowsAfter] = {(string.IsNullOrEmpty(DWLogReader.GetValue(10).ToString()) ? "NULL" : DWLogReader.GetValue(10).ToString())},
                                        [RefreshCriteria] = '{DSToolkitBase.DSQuotMarks(DWLogReader.GetValue(11).ToString())}'
                                            From [zLog_ObjectStats]  WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                                    {(string.IsNullOrEmpty(DWLogReader.GetValue(12).ToString()) ? "" : (" And ObjectType = " + DWLogReader.GetValue(13).ToString() + " And " + "\r\n                                                           " + "ObjectID = " + DWLogReader.GetValue(14).ToString()))}   ";

                                            // DW side: inserts the stats row unless one with the
                                            // same entity, run and RowsBefore already exists.
                                            MainConnector.DataWarehouse.Direct_Command += $@"
                                    IF NOT EXISTS(SELECT 1 FROM {Default.vDataWarehouse_zLog_TableStatsName}  WITH (NOLOCK) 
                                        WHERE 
                                            [Entity_Key] = {Default.vEntity_Key.Trim()} and 
-- ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                            [RefreshRunID] = <@RunIDInstance@> and 
                                            [RowsBefore] = {(string.IsNullOrEmpty(DWLogReader.GetValue(5).ToString()) ? "NULL" : DWLogReader.GetValue(5).ToString())} )
                                        INSERT INTO {Default.vDataWarehouse_zLog_TableStatsName} 
                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],
                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID,[StatementID]) 
                                       VALUES ({LogRowValues});";
                                        }


                                    }
                                }


                            } // using (SqlCommand DWLogCommand )


                        }

                        // After a good copy, the StructuralModification mark is cleared on the
                        // Statement row with VersionSequential 0. When the in-memory flag is set,
                        // the update is unconditional and the flag is reset; otherwise only a
                        // non-zero or NULL mark is touched.
                        if (BulkCopyStatus == 1)
                        {
                            if (leStatement.Work_UI_IsStructModify)
                            {
                                Scriptlg = Scriptlg + string.Format(@"
                                    UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  
                                        SET [StructuralModification] = 0 From [Statement] 
                                            WHERE [Entity_Key] = {0} AND 
                                                [VersionSequential] = 0 AND
                                                StatementID = {1}", Default.vEntity_Key.Trim(), leStatement.vStatement_ID);
                                leStatement.Work_UI_IsStructModify = false;
                            }
                            else
                            {
                                Scriptlg = Scriptlg + string.Format(@"
                                    UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  
                                         SET [StructuralModification] = 0 From [Statement] 
                                            WHERE [Entity_Key] = {0} AND 
                                                [VersionSequential] = 0 AND
                                                StatementID = {1} and
                                                ([StructuralModification] <> 0 or [StructuralModification] is null)", Default.vEntity_Key.Trim(), leStatement.vStatement_ID);
                            }
                        }

                        if (!string.IsNullOrEmpty(Scriptlg))
                        {
                            // The run id placeholder becomes the quoted run id, and zPelvoTor
                            // becomes dbo in the metadata script.
                            Scriptlg = Scriptlg.Replace("<@RunIDInstance@>", "'" + DSToolkitBase.DSQuotMarks(DSInstanceControl.RunIDInstance_Old ?? string.Empty) + "'");
                            MainConnector.MetaDataSystem.ExecuteNonQuery(DSConstantArea.gAppCstLineSkip + Scriptlg.Replace("zPelvoTor", "dbo"),
                                        MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                        MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, null, false);
                        }

                        // The DW log INSERTs run after macro expansion, on the master command.
                        if (!string.IsNullOrEmpty(MainConnector.DataWarehouse.Direct_Command))
                        {
                            DSDataWarehouse.Master_SqlCommand.CommandText = MainConnector.DataWarehouse.Direct_Command = ConvertParameters(MainConnector.DataWarehouse.Direct_Command);
                            MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The log entry includes the last master command text and the metadata script
                    // for diagnosis.
                    Default.DSUtilLog("[DS ERROR : 9809](Debug) - Log Generation Failed.",
                                                        Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + DSDataWarehouse.Master_SqlCommand.CommandText +
                                                        DSConstantArea.gAppCstLineSkip + Scriptlg, DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }

            } // if (!DataWarehouse.ConnectionFailure)

            MainConnector.DataWarehouse.Direct_Command = string.Empty;

            DSTimers.RefreshUpdatedLineCounter.Stop();

            // On success, the target's current row count is stored on the Statement row together
            // with the refresh and update times. Errors in this step are ignored, and the result
            // is true regardless.
            if (BulkCopyStatus == 1)
            {
                try
                {
                    // Counts the rows now in the target table. The count is stored as an Int32 in
                    // TotalRowCount.
                    long vRtrn_DW_Expt = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out ?? "",
                                        DSDataWarehouse.TableSchemaName_Out ?? "", false);
                    // StatementID is written into the SQL text directly. The row is matched by
                    // entity key, StatementID and VersionSequential 0.
                    string UpdateStatementSql = $@"
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  
                                   SET LastDataRefreshAt = getdate(), UpdatedAt = getdate(),TotalRowCount = @TotalRowCount 
                                    From [Statement]  
                                    WHERE Entity_Key = @Entity_Key and 
                                    VersionSequential = 0 and
                                    [StatementID]  = {leStatement.vStatement_ID}";

                    SqlParameter[] parameters =
                    {
                                new SqlParameter("@Entity_Key", SqlDbType.NVarChar, 200) { Value = Int32.Parse(Default.vEntity_Key) },
                                new SqlParameter("@StatementID", SqlDbType.Int) { Value = StmId },
                                new SqlParameter("@StatementDate", SqlDbType.NVarChar, 30) { Value = Default.vEntity_Version },
                                new SqlParameter("@TotalRowCount", SqlDbType.Int) { Value = (int)vRtrn_DW_Expt }
                    };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(UpdateStatementSql, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                        MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On,
                                        parameters, false);
                }
                catch
                {
                }
                return true;
            }

            // Any status other than 1 ends here with false.
            return false;

        } // refreh table
    } //RefreshControl 
}
