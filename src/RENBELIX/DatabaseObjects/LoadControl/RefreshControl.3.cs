/*
 * Assembles T-SQL fragments for a load step: the key-match predicate for an upsert, idempotent
 * index-creation blocks and a script that keeps rows failing forced-transformation validation. It
 * also polls objects running on a remote agent until they complete, fail or look stalled, and
 * cancels the agent protocol row once monitoring gives up. Separately, it exports a warehouse
 * table to CSV, queues a deploy command and fills the names of framework-added columns. The script
 * builders leave placeholders such as <@CTSCHEMANAME@> in the text for later substitution; only
 * BuildLineLog resolves <@RunIDInstance@> itself. MonitorStackControl shares state through the
 * StackControl dictionary passed by ref and the static Default.dicStatement, Default.dicDataSource
 * and DicRefreshSteps dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// This procedure allows you to assemble a (predicate) condition for upsert.
        /// The procedure takes into account the use of composite keys in the target table and allows you to concatenate them. Example:
        /// TARGET_Data.[ID] = SOURCE_Data.[ID] AND TARGET_Data.[Reference] = SOURCE_Data.[Reference]
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        public static string GetUpsert_Conditional(DSStatement stmCurr)
        {
            // Accumulator for the predicate; while it is still empty, the next piece gets no "
            // AND" prefix. If no usable key column is found, the method returns an empty string.
            string Work_LoadPKColumnRet = "";
            // Key columns come as one comma-separated string, for example "ID, Reference", which
            // splits into "ID" and " Reference"; each token is trimmed before use.
            foreach (string line in stmCurr.Work_LoadPKColumns.Split(',').ToList())
            {
                // Drops the empty tokens produced by a leading, trailing or doubled comma, such as
                // the third token of "ID,Reference,".
                if (line.ToString() != "")
                {
                    // Every piece starts with a space, so the result has a leading space. For
                    // "ID,Reference" the loop yields " TARGET_Data.[ID] = SOURCE_Data.[ID]" and
                    // then appends " AND TARGET_Data.[Reference] = SOURCE_Data.[Reference]", with
                    // names passed through DSBracket as in the summary example.
                    Work_LoadPKColumnRet += (string.IsNullOrEmpty(Work_LoadPKColumnRet) ? "" : " AND") + " TARGET_Data." + DSToolkitBase.DSBracket(line.ToString().Trim()) + " = SOURCE_Data." + DSToolkitBase.DSBracket(line.ToString().Trim());
                }
            }
            // The aliases TARGET_Data and SOURCE_Data are fixed here, so the surrounding upsert
            // statement has to use exactly those alias names.
            return Work_LoadPKColumnRet;
        }

        /// <summary>
        /// Builds the script that indexes the key and delta filter columns of the target table.
        /// </summary>
        /// <param name="dsd"></param>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        private static string AddIndexControl(DSDatasource dsd, DSStatement stmCurr)
        {
            // Builds "[schema].[table]" for the output table after stripping any existing
            // brackets, and replaces single quotes with an acute accent so the text can sit inside
            // a T-SQL string literal.
            var Sinf_Name = ("[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false) + "].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "]").Replace("'", "´");
            // Stays empty unless one of the index conditions below holds; callers then get an
            // empty script and no index work is done.
            string DataWarehouseColumns = string.Empty;
            // Index blocks are produced only for job types 2 and 3; every other job type returns
            // an empty string.
            if (Work_JobType > 1 && Work_JobType < 4)
            {
                // For data source type 2, indexing waits until Odata_IsEOF is set; every other
                // source type passes straight through.
                if ((dsd.vDataSource_TypeID != 2) || Odata_IsEOF)
                {
                    // The key index needs three things: key columns are set, they differ from the
                    // delta control column, and the <@CTLSTKey@> macro has a non-empty value. The
                    // value is found by looking up the position of the macro name in MacroArgument
                    // and reading MacroValue at that position.
                    if (!string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns) && stmCurr.Work_LoadPKColumns != stmCurr.Work_DeltaColumnCntrl
                       && !string.IsNullOrEmpty(MacroValue[MacroArgument.IndexOf("<@CTLSTKey@>")].ToString())) //Indexing permitted on the oData source.
                    {
                        // Plain assignment, not +=, so the key index is always the first block.
                        // The script checks sys.indexes by name, which keeps reruns from failing
                        // on an existing index. The CATCH only rolls back, so an indexing error
                        // does not stop the rest of the script. The _QUOTE placeholders go inside
                        // N'' literals, and the plain ones go inside brackets.
                        DataWarehouseColumns = DSConstantArea.MarksEndBatchBlocks + @"
                                            --
                                            --            I N D E X I N G  PK Columns
                                            --
                                            BEGIN TRY
                                               BEGIN TRANSACTION;
                                                    IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'ETL_Unique_<@CTSCHEMANAME_QUOTE@>_<@CTTBLNAME_QUOTE@>')
                                                        CREATE NONCLUSTERED INDEX[ETL_Unique_<@CTSCHEMANAME@>_<@CTTBLNAME@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  
                                                            ([<@CTLSTKey@>]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, 
                                                                DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]
                                               COMMIT TRANSACTION;
                                            END TRY
                                            BEGIN CATCH
									           IF @@TRANCOUNT > 0
                                                  ROLLBACK TRANSACTION;

                                            --   INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                            --        (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501204 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                            --        (<@RunIDInstance@>, '          " + Sinf_Name + @"Error (9400): ' + ERROR_MESSAGE(),1)
                                            END CATCH;
                                        ";
                    }
                    // A second index covers the replace-delta filter column whenever one is named,
                    // whether or not the key index was added.
                    if (!string.IsNullOrEmpty(stmCurr.ReplaceFilterColumnsName))//Indexing permitted on the oData source.
                    {
                        // Appended after any key block, with its own MarksEndBatchBlocks prefix.
                        // The column name is unbracketed, passed through DSQuotMarks and wrapped
                        // in brackets again, so an input of "[LoadDate]" or "LoadDate" both end up
                        // as one bracketed name.
                        DataWarehouseColumns += DSConstantArea.MarksEndBatchBlocks + @"
                                            --
                                            --            I N D E X I N G  Replace Delta Column 
                                            --
                                            BEGIN TRY
                                                 BEGIN TRANSACTION;
                                                    IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'ETL_Replace_<@CTSCHEMANAME_QUOTE@>_<@CTTBLNAME_QUOTE@>')
                                                        CREATE NONCLUSTERED INDEX[ETL_Replace_<@CTSCHEMANAME@>_<@CTTBLNAME@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  
                                                            ([" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(stmCurr.ReplaceFilterColumnsName, false)) + @"]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, 
                                                                SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF,
                                                                ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]
                                                COMMIT TRANSACTION;
                                            END TRY
                                            BEGIN CATCH
									   IF @@TRANCOUNT > 0
                                          ROLLBACK TRANSACTION;

                                             --  INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @"([RefreshRunID],[Desc],[MT]) VALUES
                                             --       (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                             --       (<@RunIDInstance@>, '          [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] Error (9389): ' + ERROR_MESSAGE(),1)
                                            END CATCH;
                                        ";
                    }
                    // The upsert delta column is skipped when it equals the replace column. For
                    // example, if both are "ModifiedAt", only the ETL_Replace_ index is created
                    // and no duplicate ETL_Upsert_ index is built on the same column.
                    if (!string.IsNullOrEmpty(stmCurr.UpsertFilterColumnsName) && stmCurr.UpsertFilterColumnsName != stmCurr.ReplaceFilterColumnsName) //Indexing permitted on the oData source.
                    {
                        // Same pattern as the replace block, but with the ETL_Upsert_ index name
                        // prefix. The existence check is by index name only, so an index of that
                        // name is kept even if it covers another column.
                        DataWarehouseColumns += DSConstantArea.MarksEndBatchBlocks + @"
                                            --
                                            --            I N D E X I N G  Upsert Delta Column 
                                            --
                                            BEGIN TRY
                                               BEGIN TRANSACTION;
                                               IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'ETL_Upsert_<@CTSCHEMANAME_QUOTE@>_<@CTTBLNAME_QUOTE@>')
                                                  CREATE NONCLUSTERED INDEX[ETL_Upsert_<@CTSCHEMANAME@>_<@CTTBLNAME@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  
                                                    ([" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(stmCurr.UpsertFilterColumnsName, false)) + @"]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, 
                                                        SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF,
                                                        ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]
                                               COMMIT TRANSACTION;
                                            END TRY
                                            BEGIN CATCH
									            IF @@TRANCOUNT > 0
                                                    ROLLBACK TRANSACTION;

                                             --  INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @"([RefreshRunID],[Desc],[MT]) VALUES
                                             --       (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                             --       (<@RunIDInstance@>, '          [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] Error (9389): ' + ERROR_MESSAGE(),1)
                                            END CATCH;
                                        ";
                    }
                }
            }
            // The result may hold zero to three blocks, each starting with the batch marker; the
            // placeholders are still unresolved.
            return DataWarehouseColumns;
        }

        /// <summary>
        /// Builds the script that keeps the rows failing the forced-transformation validation in an _InvalidData table.
        /// </summary>
        /// <param name="Load_Definition_ColumnCID"></param>
        /// <param name="Load_Name_ColumnCID"></param>
        /// <param name="Load_Content_ColumnCID"></param>
        /// <param name="Load_Name_Column_TransformedID"></param>
        /// <param name="Load_Validate_Column_TransformedID"></param>
        /// <returns></returns>
        private static string BuildLineLog(string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID, string Load_Name_Column_TransformedID, string Load_Validate_Column_TransformedID)
        {
            // With the table-transformed feature switched off, no invalid-data tracking script is
            // produced.
            if (!DSConstantArea.Activate_TableTransformed) return "";

            // Same quote-safe "[schema].[table]" text as in AddIndexControl; here it goes inside
            // the logged error message literal.
            var Sinf_Name = ("[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false) + "].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "]").Replace("'", "´");

            // Also returns empty when transformed-ID columns are enabled but no transformed column
            // name was given. The script acts only if the _Temp staging table exists: it creates
            // _InvalidData on first use from the <@CTCreateTMP@> column list plus LoadedAt, then
            // copies the _Temp rows matching the Load_Validate_Column_TransformedID predicate,
            // stamped with getdate(). On error it rolls back, drops _InvalidData and writes two
            // rows to the ETL log table. The Replace fills <@RunIDInstance@> with the quoted
            // RunIDInstance_Old; on an empty string it changes nothing.
            return ((DSConstantArea.Activate_ColumnTransformedId && string.IsNullOrEmpty(Load_Name_Column_TransformedID)) ? "" : @"
                        BEGIN TRY
                            BEGIN TRANSACTION;
                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>')
                            Begin
                                IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_InvalidData' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData] (<@CTCreateTMP@>,[LoadedAt] [datetime] NULL);
                                INSERT INTO [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData](<@CTLS_LOAD@>,[LoadedAt])
                                    SELECT <@CTLS_LOAD@>,getdate() as [LoadedAt] From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK) WHERE " + Load_Validate_Column_TransformedID + @"
                            End
                            COMMIT TRANSACTION;
                        END TRY
                        BEGIN CATCH
							IF @@TRANCOUNT > 0
                                ROLLBACK TRANSACTION;
                            IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_InvalidData' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') Drop Table[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData];
							INSERT INTO" + Default.vDataWarehouse_zLog_ETLName + @"([RefreshRunID],[Desc],[MT])
                                        VALUES(<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0502112 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                (<@RunIDInstance@>, '          " + Sinf_Name + @"Error (9291): Failed to track validation of values with forced transformation.',1);
						END CATCH
                    ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
        }

        /// <summary>
        /// This method analyzes the behavior of the remote execution of an object.
        /// You must inform the controller name, such as: Self-service BI, ERP JOB or others.
        /// </summary>
        /// <param name="StackControl"></param>
        /// <param name="Steps"></param>
        /// <param name="iAKey"></param>
        /// <param name="sDevice"></param>
        /// <param name="iAgentProtKey"></param>
        /// <returns></returns>
        private static string MonitorStackControl(ref Dictionary<string, DateTime> StackControl, ref DSRefeshsteps Steps, int iAKey, string sDevice, int iAgentProtKey)
        {
            // Stays empty unless this call skips or gives up on an object. When that happens, the
            // same text is also stored as the ObjectName of the matching DicRefreshSteps entry.
            string ExceptReturn = string.Empty;

            // Define the ERP Job or DW Object type
            var DSTypeCtlError_ObjectType = Steps.ObjectType;

            // Any exception is rethrown unchanged, so failures escape to the caller; cleanup
            // happens only in the inner try blocks.
            try
            {
                // Becomes true once the object at hand is judged unreachable or stalled. It drives
                // the cleanup block further down, which removes entries and may cancel the remote
                // job.
                var bInfSocketRemote = false;
                // Iterates over a ToList snapshot so entries can be removed inside the loop. Every
                // path through the body ends in break, so each call inspects only the first entry
                // of StackControl.
                foreach (var dic in StackControl.ToList())
                {
                    var controlKey = dic.Key;
                    // Keys are statement keys stored as text; each is parsed to an int to index
                    // Default.dicStatement, so a non-numeric key throws.
                    var controlValue = int.Parse(controlKey.ToString());

                    // Follows the statement to its data source. A source marked Unavailable, for
                    // example by the ping failure handled further down in an earlier call, causes
                    // the entry to be skipped without any remote query.
                    if (Default.dicDataSource[Default.dicStatement[controlValue].vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable)
                    {
                        // One chained assignment sets msg, ExceptReturn and the step's ObjectName.
                        // The DicRefreshSteps key is the text of Steps.ObjectType joined with the
                        // statement key and then parsed; for example, an object type that renders
                        // as "3" and key "57" give 357.
                        var msg = ExceptReturn = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic.Key)].ObjectName = Default.dicStatement[int.Parse(dic.Key)].vStatement_Name_Statement + " Skip, This data source(" + Default.dicDataSource[Default.dicStatement[controlValue].vStatement_DataSource_Key].vDataSource_Name + ") Unavailable.";
                        MergeMessageResult("[Warning :  " + DSToolkitBase.LineNumber(4438) + " ] " + msg);
                        // Records the skip message against this object through DSSocket.Update
                        // before the entry is dropped, so the remote status carries the reason.
                        DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 9, -1, controlKey.ToString(), "1", msg);
                        // Removing the entry means later calls never poll this statement again.
                        StackControl.Remove(controlKey);
                        Default.DSUtilLog("[Warning :  " + DSToolkitBase.LineNumber(4447) + " ] " + msg, "", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                        break;
                    }
                    // Waits DefaultTimeThreadSleep before each status query, which spaces out the
                    // remote checks made on repeated calls.
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    // A completed result and a failed result both end monitoring; the outcome
                    // itself is not examined here.
                    if (DSSocket.IsObjctCompleted(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key) ||
                       DSSocket.IsObjctfailed(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key))
                    {
                        // Once the entry is finished, it leaves StackControl, and a log line
                        // records that the remote process ended.
                        try { StackControl.Remove(controlKey); } catch { }
                        Default.DSUtilLog("         " + Default.dicStatement[controlValue].vStatement_Name_Statement + ", " + "Remote process completed.", "", Default.gAppCnstETLProdNam, 80, true, false, false, false, 0, 0);
                        break;
                    }
                    // Remote processing on this object is taking too long. Figure out if the remote service is active.
                    if (DateTime.Now.Subtract(dic.Value).TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                    {
                        Default.DSUtilLog("         " + Default.dicStatement[controlValue].vStatement_Name_Statement + ", " + "Remote process verification...", "", Default.gAppCnstETLProdNam, 80, true, false, false, false, 0, 0);
                        // A frozen object gets up to three more chances to show activity before it
                        // is treated as asleep.
                        if (DSSocket.IsObjctFrozen(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key))
                        {
                            bInfSocketRemote = true;
                            // Each pass sleeps once, then looks for a sign of life. Any sign
                            // clears bInfSocketRemote and the check at the end of the pass breaks
                            // out. If all three passes find nothing, the flag stays true.
                            for (int _IntCount = 0; _IntCount < 3; _IntCount++)
                            {
                                Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                // A statement that is not unlocked counts as held by the executor,
                                // which is treated as alive rather than stalled.
                                if (bInfSocketRemote && !DSSocket.IsUnlocked(Default.dicStatement[controlValue].vStatement_Key))
                                {
                                    Default.DSUtilLog("         " + Default.dicStatement[controlValue].vStatement_Name_Statement + ", " + "blocked by the executor...", "", Default.gAppCnstETLProdNam, 80, true, false, false, false, 0, 0);
                                    bInfSocketRemote = false;
                                }
                                else
                                {
                                    // The object may have finished or failed during the wait.
                                    // Clearing the flag skips the cleanup, but the entry stays in
                                    // StackControl, gets a fresh timestamp and is picked up as
                                    // completed on a later call.
                                    if (bInfSocketRemote && (DSSocket.IsObjctCompleted(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key) ||
                                        DSSocket.IsObjctfailed(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key)))
                                    { bInfSocketRemote = false; break; }
                                    // If the object is no longer reported frozen, that change
                                    // counts as remote activity.
                                    if (bInfSocketRemote && !DSSocket.IsObjctFrozen(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key))
                                    {
                                        bInfSocketRemote = false;
                                        Default.DSUtilLog("         " + Default.dicStatement[controlValue].vStatement_Name_Statement + ", indicates some activity on the remote unit...", "", Default.gAppCnstETLProdNam, 80, true, false, false, false, 0, 0);
                                    }
                                    else if (bInfSocketRemote && DSSocket.IsObjectWork(Default.dicStatement[controlValue].vStatement_Key))
                                    {
                                        Default.DSUtilLog("         " + Default.dicStatement[controlValue].vStatement_Name_Statement + ", indicates processing at the remote unit...", "", Default.gAppCnstETLProdNam, 80, true, false, false, false, 0, 0);
                                        bInfSocketRemote = false;
                                    }
                                }
                                if (!bInfSocketRemote) break;
                            }

                            // All three passes found nothing, so the object is reported as asleep
                            // and the device as offline; the cleanup below then runs for it.
                            if (bInfSocketRemote)
                            {
                                ExceptReturn = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic.Key)].ObjectName = Default.dicStatement[controlValue].vStatement_Name_Statement + " (Asleep) Remote process skip, Device(" + sDevice + ") offline.";
                                MergeMessageResult(" (Asleep) Remote process skip, Device(" + sDevice + ") offline.");

                                Default.DSUtilLog("[Warning :  " + DSToolkitBase.LineNumber(4518) + " ] (Asleep)  " + Default.dicStatement[controlValue].vStatement_Name_Statement, "", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                            }
                        }
                        else
                        {
                            // Not frozen after the timeout. If the object still exists remotely,
                            // only the socket talk process is checked. If that process is on, the
                            // flag stays false and the entry just gets a fresh timestamp.
                            if (DSSocket.IsObjctExist(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, controlKey, "1", Default.dicStatement[controlValue].ObjectStats_Key))
                            {
                                // Captures the time of this check and passes it to
                                // SocketTalkProcessIsOn.
                                var Ctl_DT = DateTime.Now;
                                // A silent socket talk process marks the service as unavailable
                                // and flags the object for cleanup.
                                if (!DSSocket.SocketTalkProcessIsOn(DSInstanceControl.RunIDInstance_Old, DSInstanceControl.DSProcessRunID, Ctl_DT))
                                {
                                    ExceptReturn = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic.Key)].ObjectName = Default.dicStatement[controlValue].vStatement_Name_Statement + ", Socket Failed Service unavailable (" + sDevice + " device)!";
                                    SetMessageResult("Socket Failed Service unavailable (" + sDevice + " device)!");
                                    bInfSocketRemote = true;
                                    Default.DSUtilLog("[Warning :  " + DSToolkitBase.LineNumber(4538) + " ] " + ExceptReturn, "", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                                }
                            }
                            else
                            {
                                // Remote error, lost monitoring parameters (try again later)
                                ExceptReturn = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic.Key)].ObjectName = Default.dicStatement[controlValue].vStatement_Name_Statement + ", (Object not found) Remote processing in progress on the " + sDevice + " device.";
                                // The object record is gone, so the entry is dropped at once and
                                // also flagged, which still runs the cleanup and may cancel the
                                // remote job.
                                SetMessageResult("(Object not found) Remote processing in progress on the " + sDevice + " device.");
                                try { StackControl.Remove(controlKey); } catch { }
                                bInfSocketRemote = true;
                            }
                        }

                        if (bInfSocketRemote) //There was a communication failure, you need to close the loop.
                        {
                            try   //Remote process skip!!!
                            {
                                try  // If the communication itself failed the application has an unexpected behavior, so it handles these adversities in a unique block.
                                {
                                    // A failed ping of the agent marks the statement's data source
                                    // as Unavailable. Later calls then skip every other entry that
                                    // uses it through the Unavailable check at the top of the
                                    // loop.
                                    if (!DSSocket.RPingAgent(iAKey))
                                    {
                                        Default.dicDataSource[Default.dicStatement[controlValue].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                                    }

                                    //Protect Control...
                                    var msgLog = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic.Key)].ObjectName;
                                    // The message already stored on the step's ObjectName is sent
                                    // to the remote status and then logged.
                                    DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 9, -1, controlKey.ToString(), "1", msgLog);
                                    MergeMessageResult("Remote process skip, Device(" + sDevice + ") Unexpected failure on this object.");
                                    Default.DSUtilLog(msgLog, "", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);

                                    // If they belong to the same device you need to clear and inform that this instance can no longer be monitored by this controller.
                                    foreach (var dic1 in StackControl.ToList())
                                    {
                                        // Skips the entry being handled; it is removed in the
                                        // finally block.
                                        if (dic1.Key == dic.Key) continue;

                                        var ctlValue = dic1.Key;
                                        // Entries on the same data source as the failed one are
                                        // also marked failed and removed, because this controller
                                        // can no longer follow them.
                                        if (Default.dicStatement[int.Parse(controlKey.ToString())].vStatement_DataSource_Key == Default.dicStatement[int.Parse(ctlValue.ToString())].vStatement_DataSource_Key)
                                        {
                                            // If they belong to the same device you need to clear and inform that this instance can no longer be monitored by this controller.
                                            msgLog = DicRefreshSteps[int.Parse(DSTypeCtlError_ObjectType + dic1.Key)].ObjectName + ",Remote process skip, Device(" + sDevice + ") Unexpected failure on this object.";
                                            DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 9, -1, ctlValue.ToString(), "1", msgLog);

                                            // Clear Control Framewotk
                                            try
                                            {
                                                // Removal inside the snapshot loop is allowed
                                                // because the loop reads the ToList copy, not the
                                                // dictionary itself.
                                                StackControl.Remove(ctlValue);
                                            }
                                            catch {; }
                                        }
                                    }
                                }
                                catch (Exception)  //When a critical failure occurs in the framework and it is necessary to clear all monitored objects.
                                {
                                    // Any error while reporting or pruning clears all monitored
                                    // entries, which leads to the remote job being cancelled in
                                    // the finally block.
                                    StackControl.Clear();
                                }
                            }
                            finally   // These behaviors are performed in any type of communication exception... 
                            {
                                try // Clear this object from Control...
                                {
                                    // The failed entry is always removed; if even that throws, the
                                    // whole dictionary is cleared.
                                    StackControl.Remove(controlKey);
                                }
                                catch
                                {
                                    StackControl.Clear();
                                }

                                // This is a strong indicator that the other pending instances are also not being recognized by
                                // this controller and it is time to give up and close the loop on all instances.
                                if (StackControl.Count == 0)
                                {
                                    // An empty dictionary cancels the agent protocol row. This
                                    // also happens when the failed entry was simply the last one
                                    // left, not only after a full clear.
                                    KillJobRemote(iAgentProtKey);
                                    Default.DSUtilLog("Remote Process Discontinued - Device(" + sDevice + ").", "", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, false, false, 0, 0);
                                }
                            }
                        }

                        // Restarts the timeout for an entry that is still monitored, so it waits
                        // another DefaultWaitingTimeMinutes before the next verification; entries
                        // already removed are left alone.
                        try { if (StackControl.ContainsKey(controlKey)) StackControl[controlKey] = DateTime.Now; } catch { }
                    }
                    // Reached when the first entry has neither finished nor been skipped; the loop
                    // stops after this one entry.
                    break;
                }
            }
            catch { throw; }

            // Returns the last skip or failure message built in this call, or an empty string.
            return ExceptReturn;
        }

        /// <summary>
        /// Kill remote job jobs
        /// </summary>
        /// <param name="iAgentProtKey"></param>
        private static void KillJobRemote(int iAgentProtKey)
        {
            // The agent protocol row is updated only for a positive key; for zero or a negative
            // key, only the log line below is written.
            if (iAgentProtKey > 0)
            {
                // Ends the agent process by copying PID into End_This_PID and setting End_All_PID
                // to 1. It disables the row with the OutEnabled filter value, sets the Canceled
                // status and Warning return code, and moves NextRun_DT and ReceivedAt_DT to now.
                // Only the row for this process run with a non-null PID is touched.
                MetaDataSystem.ExecuteNonQuery("\r\n                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)  SET [End_This_PID] = [PID],End_All_PID = 1,  \r\n" +
                                               "                            [Enabled] = " + (int)SchedulerControl.SchFilterOp.OutEnabled + ", Status = " + (int)AgentProtocolStatus.Canceled + "  , [Comment] = null,\r\n" +
                                               "                            ReturnCode = " + (int)DSCode.Warning + ", LastRefreshBg = null , \r\n" +
                                               "                            [NextRun_DT] = Getdate(),   [ReceivedAt_DT] = Getdate()\r\n" +
                                               "                                From [AgentProtocol] \r\n" +
                                               "                                    Where ProcessRunID = " + DSInstanceControl.DSProcessRunID + " and \r\n" +
                                               "                                            [PID] is not null and AgentProtocol_Key = " + iAgentProtKey + ";", DSConstantArea.DefaultCommandTimeout, true, true, null, false);
            }
            // Logs the same UPDATE text as detail, together with the active sub job and agent key,
            // even when the update was skipped.
            Default.DSUtilLog("Finalize remote execution of Sub Job " + Job_Key_Active + " on AgentKey " + iAgentProtKey, "" +
                        "\r\n                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [End_This_PID] = [PID],End_All_PID = 1,  \r\n" +
                        "                            [Enabled] = " + (int)SchedulerControl.SchFilterOp.OutEnabled + ", Status = " + (int)AgentProtocolStatus.Canceled + "  , [Comment] = null,\r\n" +
                        "                            ReturnCode = " + (int)DSCode.Warning + ", LastRefreshBg = null , \r\n" +
                        "                            [NextRun_DT] = Getdate(),   [ReceivedAt_DT] = Getdate()\r\n" +
                        "                                From [AgentProtocol]  \r\n" +
                        "                        Where ProcessRunID = " + DSInstanceControl.DSProcessRunID + " and [PID] is not null and AgentProtocol_Key = " + iAgentProtKey + ";", Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
            return;
        }

        /// <summary>
        /// Two enum members get fixed display labels; any other value returns the literal text
        /// "{ObjectTypeName}", since the string is not interpolated.
        /// </summary>
        private static string GetObjectTypeName(ObjectType objectType)
        {
            switch (objectType)
            {
                case ObjectType.Tableau:
                    return "Tableau Cloud Refresh";

                case ObjectType.PowerBI:
                    return "Power BI";

                default:

                    return "{ObjectTypeName}";
            };
        }

        private static string GetURL(string identifier)
        {
            // The public-key cache is loaded from the database only when it is completely empty; a
            // non-empty cache is not reloaded when the identifier is missing.
            if (Default.dicPubKey.Count == 0)
            {
                DSAgentServiceControl.GetPubKeyInDB("");
            }
            return Default.dicPubKey[identifier].URL;
        }

        /// <summary>
        /// This procedure perform a file generation process from a dendidamate table in the data warehouse.
        /// </summary>
        /// <param name="DwTablename"></param>
        /// <returns></returns>
        public static void Exportfile(string DwTablename)
        {
            // Any exception in the export becomes a message through SetMessageResult instead of
            // being rethrown, so the log step at the end still runs.
            try
            {
                // With a connection string set, the connection is tested first, and a failed test
                // records the error and stops. With none set, the environment statement is cleared
                // and the error logged.
                if (!string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                {
                    if (!MainConnector.DataWarehouse.CheckConnection())
                    {
                        MergeMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber(4672).ToString() + "] Connection to the data warehouse failed." +
                                            "Please check the credentials", true);

                        return;
                    }
                }
                else
                {
                    DSConstantArea.Statement_Environment = string.Empty;
                    Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber(4679).ToString() + "] " + Default.gAppCnstMessIPv4DataWarehouse, DSDataWarehouse.ConnectionStrings,
                                    Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return;
                }
                // Copies the warehouse connection string into MainConnector only when that one is
                // still empty, and never overwrites an existing value.
                if (string.IsNullOrEmpty(MainConnector.DataWarehouse.ConnectionStrings))
                {
                    MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                }
                using (SqlConnection sqlConn = new SqlConnection(DSDataWarehouse.ConnectionStrings))
                {
                    sqlConn.Open();
                    // The table name is inserted as given, so it must already be a valid, possibly
                    // bracketed, table reference. The read uses NOLOCK.
                    SqlCommand DownloadScript = new SqlCommand(@"Select * from " + DwTablename + @" WITH (NOLOCK)", sqlConn);
                    // A CommandTimeout of 0 lets the query run without a time limit, which suits
                    // large tables.
                    DownloadScript.CommandTimeout = 0;

                    // The whole result set is loaded into memory before any CSV output is written.
                    DataTable dtDln = new DataTable();
                    using (SqlDataAdapter sda = new SqlDataAdapter(DownloadScript))
                    {
                        sda.Fill(dtDln);
                    }
                    string delimiter = ",";
                    // Files go to the DS_Downloads folder under PathDirectoryWork, which is
                    // created on first use.
                    if (!System.IO.Directory.Exists(Default.PathDirectoryWork + "\\DS_Downloads\\"))
                    {
                        Default.CreateFolders(Default.PathDirectoryWork + "\\DS_Downloads\\");
                    }
                    // The file name is the table name with brackets stripped, plus a .csv
                    // extension.
                    var csvPath = Default.PathDirectoryWork + "\\DS_Downloads\\" + DSToolkitBase.DSUnBracket(DwTablename, false) + ".csv";

                    Default.DSUtilLog(csvPath + " with " + dtDln.Columns.Count + " Columns/ " + dtDln.Rows.Count + " Rows", "_",
                                    Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                    try
                    {
                        // A failed delete only records a message. The writer below still opens the
                        // path and overwrites it if it can.
                        Default.SafeFileDelete(csvPath);
                    }
                    catch
                    {
                        SetMessageResult(DSToolkitBase.DSUnBracket(DwTablename, false) + " - File is in use by another application or instance, try again later.");
                    }
                    // Passing append as false truncates any existing file of that name.
                    using (var streamWriter = new StreamWriter(csvPath, false))
                    {
                        int columnsCount = dtDln.Columns.Count;
                        // Write the header row (column names) to the CSV file
                        for (int i = 0; i < columnsCount; i++)
                        {
                            // The header writes each DataColumn's text form, which is its column
                            // name, separated by the comma delimiter with no trailing delimiter.
                            streamWriter.Write(dtDln.Columns[i]);
                            if (i < columnsCount - 1)
                            {
                                streamWriter.Write(delimiter);
                            }
                        }
                        streamWriter.Write(streamWriter.NewLine);

                        // Write the data rows to the CSV file
                        foreach (DataRow row in dtDln.Rows)
                        {
                            for (int i = 0; i < columnsCount; i++)
                            {
                                // A DBNull writes nothing, leaving an empty field, but the
                                // delimiter is still written, so every row keeps the same column
                                // count.
                                if (!(Convert.IsDBNull(row[i])))
                                {
                                    var cellValue = row[i].ToString();
                                    // Fields containing a comma, a quote or a line break are
                                    // wrapped in quotes with inner quotes doubled. For example, He
                                    // said "hi", ok becomes "He said ""hi"", ok"; a plain value
                                    // such as 42 is written unchanged.
                                    if (cellValue.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                                    {
                                        cellValue = "\"" + cellValue.Replace("\"", "\"\"") + "\"";
                                    }
                                    streamWriter.Write(cellValue);
                                }
                                if (i < columnsCount - 1)
                                {
                                    streamWriter.Write(delimiter);
                                }
                            }
                            // Each row ends with the writer's NewLine, the same terminator as the
                            // header.
                            streamWriter.Write(streamWriter.NewLine);
                        }
                        streamWriter.Close();
                    }
                    sqlConn.Close();

                    // The download summary with the row count and device alias is logged only when
                    // Job_Key_Active renders as empty text.
                    if (string.IsNullOrEmpty(Job_Key_Active.ToString()))
                    {
                        Default.DSUtilLog(DSToolkitBase.DSUnBracket(DwTablename, false) + ".csv" + $" ({dtDln.Rows.Count} rows) downloaded to " + DSUtil.DSAgentAlias(DSConstantArea.EnvrmDeviceKey) + ":" + Default.PathDirectoryWork + @"DS_Downloads\", "_",
                                        Default.gAppCnstETLProdNam, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries the unbracketed table name and the exception text.
                SetMessageResult($"{DSToolkitBase.DSUnBracket(DwTablename, false)} - File Generation failed[{DSToolkitBase.LineNumber(4738)}] {ex.Message}");
            }
            // Any text collected in ComandResult, from this export or earlier, is logged
            // afterwards, whether or not the export succeeded.
            if (ComandResult != "")
            {
                Default.DSUtilLog(ComandResult, "_",
                                        Default.gAppCnstETLProdNam, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, !string.IsNullOrEmpty(Job_Key_Active.ToString()), 0, 0);
            }
        }

        /// <summary>
        /// Queues the Tableau site deployment as a script command.
        /// </summary>
        /// <returns></returns>
        public static bool DeployScript()
        {
            // Sets the status line and title shown in the refresh display before the deploy is
            // queued.
            RefreshUIDisplay.DSTskEvCpLine = "         " + "Deploy Running";
            RefreshUIDisplay.DSTskTitleInf = "         " + "Deploy Tableau";

            // The modal message box blocks until the user presses OK; only then is the command row
            // inserted.
            MessageBox.Show("Tableau Site deployment started.", Default.gAppCnstETLProdNam.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

            Default.EditClienmodel = 2;
            // Releases the entity lock held by the current user before the deploy request is
            // queued.
            Default.User_UnLock(Default.vEntity_Key);

            // Queues a row in zScriptCommand instead of running the deploy directly; the bool
            // result comes from ExecuteNonQuery. The doubled quotes in SP_Command produce a quoted
            // entity ID, so for ID E7 the stored command is the bracketed procedure name followed
            // by 'E7'.
            return MetaDataSystem.ExecuteNonQuery($@"
                    DECLARE @isExists INT = 0 
                    INSERT[zScriptCommand]([RefreshRunID], [Name], [Type], [Command], [SP_Command],[Enabled], [Status], [DTRequest], [DescLog])
                            VALUES(N'" + DSInstanceControl.RunIDInstance_Old + "', N'" + Default.vEntity_EntityID + @"', 0, N'Exec', 
                                   N'[SP TableauDeploy] ''" + Default.vEntity_EntityID + @"''', 1, 0, GetDate(), 
                                   N'Deploy Script - " + Default.vEntity_EntityID + "')", DSConstantArea.DefaultCommandTimeout, false, true, null, false);
        }

        /// <summary>
        /// This method performs load lines for framework controllers.
        /// </summary>
        public static void StartLoad_Name_Column()
        {
            // The three column names are set on every call, whatever the activation flags; the
            // definition and content fields below depend on those flags.
            Load_Name_Column_UnionID = "[0_UnionID]";
            // For entity ID " E7 " the name is trimmed to "[0_E7]".
            Load_Name_Column_EntityID = "[0_" + Default.vEntity_EntityID.ToString().Trim() + "]";
            // Only the name of the invalid-data column is set here; no definition or content field
            // is filled for it in this method.
            Load_Name_Column_TransformedID = "[0_InvalidData]";
            //ETL_EntityID inseridas pelo DS para poder determinar o enderecamento dos dados para a entidade.
            if (DSConstantArea.Activate_ColumnUnionId)
            {
                // Column definition used when the table is created, for example "[0_UnionID]
                // [nvarchar](100) NULL". When the flag is off, this static field keeps whatever
                // value it already had.
                Load_Definition_Column_UnionID = Load_Name_Column_UnionID + " [nvarchar](100) NULL";
                // Each loaded row carries the output schema name as a constant; for schema "stage"
                // the select item is "'stage' as [0_UnionID]".
                Load_Content_Column_UnionID = "'" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "' as " + Load_Name_Column_UnionID;
            }
            if (DSConstantArea.Activate_ColumnEntityId)
            {
                // Same definition pattern, with the entity name; for E7 the result is "[0_E7]
                // [nvarchar](100) NULL".
                Load_Definition_Column_EntityID = Load_Name_Column_EntityID + " [nvarchar](100) NULL";
                // Each loaded row carries the trimmed entity ID as a constant, for example "'E7'
                // as [0_E7]", so the column name and its value both come from the same ID.
                Load_Content_Column_EntityID = "'" + Default.vEntity_EntityID.ToString().Trim() + "' as " + Load_Name_Column_EntityID;
            }
        }
    }
}
