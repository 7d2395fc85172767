/*
 * Builds the T-SQL that moves staged rows into a warehouse target table, and checks on statements
 * running on a remote agent device. CommitTemptoTarget joins several pieces into one script, split
 * by DSConstantArea.MarksEndBatchBlocks: BuildLineLog's capture of invalid rows, a
 * create-if-missing of the target, a move step run in one transaction, and AddIndexControl's index
 * batches. The move and index pieces sit in TRY/CATCH blocks that rethrow with a numbered error.
 * The script is full of <@...@> macros that are filled in before it runs. Each call to
 * MonitorStackControl polls DSSocket for the statements still held in a dictionary of ids and
 * last-activity times, and removes those that are finished, skipped or failed. After a failure it
 * skips the other entries for that device, and it writes the static ObjectId, ObjectType,
 * ObjectStats_Key and LastRemoteStart* fields shared with the rest of the partial class.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.ApplicationInsights;
using Npgsql;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Windows.Forms;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {

        //
        //
        // **** Rotines Copy Statments
        //
        public static string GetUpsert_Conditional(DSStatement stmCurr)
        {
            // Builds the merge condition: each non-empty name in the comma list becomes
            // TARGET_Data.name = SOURCE_Data.name, with both sides passed through DSBracket and
            // joined by AND. For "Id,Code" this gives " TARGET_Data.DSBracket(Id) =
            // SOURCE_Data.DSBracket(Id) AND TARGET_Data.DSBracket(Code) =
            // SOURCE_Data.DSBracket(Code)". An empty key list gives "".
            string ret = "";
            // Work_LoadUKColumns must not be null, since Split is called on it directly. Names are
            // not trimmed, so a space after a comma reaches DSBracket as part of the name.
            foreach (string ukColumn in stmCurr.Work_LoadUKColumns.Split(',').ToList())
            {
                // Empty pieces are skipped, so a doubled or trailing comma ("Id,,Code,") adds no
                // clause. ukColumn is already a string, so ToString just returns it.
                if (ukColumn.ToString() != "")
                {
                    // " AND" is added only once ret already holds a clause, so the first
                    // comparison has no leading connective. Every piece starts with a space.
                    ret += ((string.IsNullOrEmpty(ret)) ? "" : " AND") + @" TARGET_Data." + DSToolkitBase.DSBracket(ukColumn.ToString()) + @" = SOURCE_Data." + DSToolkitBase.DSBracket(ukColumn.ToString());
                }
            }
            // Returns "" when no key column is set, and CommitTemptoTarget passes that straight on
            // to MergeTemporaryData.
            return ret;
        }

        /// <summary>
        /// Script that commits the rows copied into the _Temp table to the target, in pieces cut at
        /// MarksEndBatchBlocks: rows failing a forced conversion go to _InvalidData (BuildLineLog);
        /// the target is created when missing; Replace (2) and Upsert (3) update the rows whose key
        /// matches and insert the others (MergeTemporaryData), a keyless Replace replaces the rows
        /// from its control value on; Growing Full Refresh (4) appends;
        /// every other load type replaces the target's rows; the key and delta indexes follow
        /// (AddIndexControl). The union, entity and transformed-id columns lead both column lists.
        /// </summary>
        private static string CommitTemptoTarget(DSDatasource dsd, DSStatement stmCurr, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID,
                                                 string Load_Name_Column_TransformedID, string Load_Validate_Column_TransformedID, string Col_Load, string Name_Column_UnionIDC2, string Content_Column_UnionIDC2, bool bStandardTable)
        {
            // The bracketed target schema and table, used only inside the error message. Single
            // quotes become ´ so the name cannot close the T-SQL string literal it is placed in.
            string ret = (@"[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out) + @"].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out) + @"]").Replace("'", "´");
            // Macro form of the target name. Schema and table are substituted later, so the same
            // text serves every table.
            string sTarget = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]";
            // Stays empty for job types other than Upsert and FullKeyRefresh, which sends those
            // types to the insert path below.
            string sMove = string.Empty;

            // Only these two job types try a key-based merge. MergeTemporaryData gets the key
            // condition from GetUpsert_Conditional; if it returns empty, the insert path below is
            // used instead.
            if (Work_JobType == (int)LoadCtrlStrategy.Upsert || Work_JobType == (int)LoadCtrlStrategy.FullKeyRefresh)
            {
                sMove = MergeTemporaryData(Content_Column_UnionIDC2, Name_Column_UnionIDC2, GetUpsert_Conditional(stmCurr), Output_TableName, sTarget, false, stmCurr);
            }
            // Without key columns there is nothing to match on, and the rows are inserted: a
            // Replace (2) after its first load replaces the target's rows from the lowest control
            // value read on, and keeps the older ones.
            if (string.IsNullOrEmpty(sMove))
            {
                // Chooses what runs before the INSERT. GrowingFullRefresh deletes nothing and
                // appends. A non-initial Upsert with a delta control column deletes target rows at
                // or above the smallest staged control value. Every other case truncates. Example:
                // staged values 105–120 and target values 1–110 delete rows 105–110, keep 1–104,
                // then insert 105–120. <@CTLS_LOAD@> and <@CTCMDMOVE@> extend the two column lists
                // side by side, so their expansions must name the same number of columns.
                sMove = (Work_JobType == (int)LoadCtrlStrategy.GrowingFullRefresh ? "" :
                         Work_JobType == (int)LoadCtrlStrategy.Upsert && !Load_Initial && !string.IsNullOrEmpty(stmCurr.Work_DeltaColumnCntrl) ? @"
                                DELETE FROM " + sTarget + " WHERE " + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + " >= (SELECT MIN(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + ") FROM " + Output_TableName + ");" : @"
                                TRUNCATE TABLE " + sTarget + ";") + @"
                                INSERT INTO " + sTarget + @" (" + Name_Column_UnionIDC2 + @"<@CTLS_LOAD@>)
                                    SELECT " + Content_Column_UnionIDC2 + @"<@CTCMDMOVE@> FROM " + Output_TableName + @" WITH (NOLOCK);";
            }

            // The order of the pieces matters. Invalid rows are logged from _Temp before the move,
            // the target exists before anything is inserted into it, and indexes are built only
            // after the data is in. Any error in the move rolls back the whole transaction,
            // TRUNCATE included, and is rethrown as 51012 with LineNumber() and the target name.
            return BuildLineLog(Load_Definition_ColumnCID, Load_Name_ColumnCID, Load_Content_ColumnCID, Load_Name_Column_TransformedID, Load_Validate_Column_TransformedID)
                + DSConstantArea.MarksEndBatchBlocks + @"
                            " + IF_NOT_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                                CREATE TABLE" + sTarget + " (" + Col_Load + "<@CTCreateTBL@>);"
                + DSConstantArea.MarksEndBatchBlocks + string.Format(@"
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                {0}
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                Declare @ErrorMsgRT12 NVARCHAR(4000) = '[DS ERROR: 51012,{1}] {2} -> Commit to target : ' + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                THROW 51012, @ErrorMsgRT12, 1;
                            END CATCH;", sMove, DSToolkitBase.LineNumber(), ret)
                + AddIndexControl(dsd, stmCurr);
        }

        //
        //
        // **** Rotines Control Log
        //

        private static string AddIndexControl(DSDatasource dsd, DSStatement stmCurr)
        {
            // The same quote-safe target name as in CommitTemptoTarget, used only in the error
            // messages.
            string ret = (@"[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out) + @"].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out) + @"]").Replace("'", "´");
            // Stays empty, so the method returns "", when the job type or the OData test below
            // fails.
            string tr = string.Empty;

            // Only Work_JobType values 2 and 3 get ETL indexes; any other type leaves the target
            // without them.
            if (Work_JobType > 1 && Work_JobType < 4)
            {
                // For an OData source, indexes are added only once Odata_IsEOF is true. Other
                // sources always go on to the checks below.
                if (!IsOdata((DataSource_Type)dsd.vDataSource_TypeID) || Odata_IsEOF)
                {
                    // The key index needs key columns that are not just the delta control column,
                    // and a non-empty <@CTLSTKey@> macro value. That macro must already be
                    // registered in MacroArgument, because its value is read by position.
                    if (!string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns) && stmCurr.Work_LoadUKColumns != stmCurr.Work_DeltaColumnCntrl && !string.IsNullOrEmpty(MacroValue[MacroArgument.IndexOf("<@CTLSTKey@>")].ToString()))
                    {
                        // Assigns rather than appends, since this is the first piece. Each piece
                        // starts with MarksEndBatchBlocks, so every index runs as its own batch.
                        // The IF NOT EXISTS on the index name makes a rerun skip an index that is
                        // already there, and a failure rolls back and rethrows as 51300.
                        tr = string.Format(@"{0}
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
                                                Declare @ErrorMsgRT14 NVARCHAR(4000) = '[DS ERROR: 51300,{1}] {2} -> Indexing PK Columns : ' + ERROR_MESSAGE()
                                                + ERROR_MESSAGE()
                                                + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                                + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                                THROW 51300, @ErrorMsgRT14, 1;
                                            END CATCH;
                                        "
                                        , DSConstantArea.MarksEndBatchBlocks
                                        , DSToolkitBase.LineNumber(6690)
                                        , ret
                                        );
                    }
                    // The Replace filter column is indexed whenever it is set, under ETL_Replace_
                    // plus schema and table. Its name is unbracketed, passed through DSQuotMarks,
                    // and then placed inside [ ].
                    if (!string.IsNullOrEmpty(stmCurr.ReplaceFilterColumnsName))
                    {
                        tr += string.Format(@"{0}
                                            --
                                            --            I N D E X I N G  Replace Delta Column 
                                            --
                                            BEGIN TRY
                                                 BEGIN TRANSACTION;
                                                    IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'ETL_Replace_<@CTSCHEMANAME_QUOTE@>_<@CTTBLNAME_QUOTE@>')
                                                        CREATE NONCLUSTERED INDEX[ETL_Replace_<@CTSCHEMANAME@>_<@CTTBLNAME@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  
                                                            ([{1}]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, 
                                                                SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF,
                                                                ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]
                                                COMMIT TRANSACTION;
                                            END TRY
                                            BEGIN CATCH
					                              IF @@TRANCOUNT > 0
                                                 ROLLBACK TRANSACTION;
                                              Declare @ErrorMsgRT15 NVARCHAR(4000) = '[DS ERROR: 51300,{2}] {3} -> Indexing Replace Delta Column : ' + ERROR_MESSAGE()
                                                    + ERROR_MESSAGE()
                                                    + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                                    + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                                    THROW 51300, @ErrorMsgRT15, 1;
                                            END CATCH;
                                        "
                                        , DSConstantArea.MarksEndBatchBlocks
                                        , DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(stmCurr.ReplaceFilterColumnsName))
                                        , DSToolkitBase.LineNumber(6717)
                                        , ret);
                    }
                    // The Upsert filter column is indexed only when it differs from the Replace
                    // filter column, so this method never indexes the same column twice. All three
                    // pieces share error number 51300 and differ only in their message text.
                    if (!string.IsNullOrEmpty(stmCurr.UpsertFilterColumnsName) && stmCurr.UpsertFilterColumnsName != stmCurr.ReplaceFilterColumnsName)
                    {
                        tr += string.Format(@"{0}
                                            --
                                            --            I N D E X I N G  Upsert Delta Column 
                                            --
                                            BEGIN TRY
                                               BEGIN TRANSACTION;
                                               IF NOT EXISTS(SELECT* FROM sys.indexes WHERE name = N'ETL_Upsert_<@CTSCHEMANAME_QUOTE@>_<@CTTBLNAME_QUOTE@>')
                                                  CREATE NONCLUSTERED INDEX[ETL_Upsert_<@CTSCHEMANAME@>_<@CTTBLNAME@>] ON [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]  
                                                    ([{1}]) WITH(PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, 
                                                        SORT_IN_TEMPDB = OFF, IGNORE_DUP_KEY = OFF, DROP_EXISTING = OFF, ONLINE = OFF,
                                                        ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 100) ON[PRIMARY]
                                               COMMIT TRANSACTION;
                                            END TRY
                                            BEGIN CATCH
					                              IF @@TRANCOUNT > 0
                                                    ROLLBACK TRANSACTION;
                                                Declare @ErrorMsgRT16 NVARCHAR(4000) = '[DS ERROR: 51300,{2}] {3} -> Indexing  Upsert Delta Column : ' + ERROR_MESSAGE()
                                                + ERROR_MESSAGE()
                                                + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                                + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                                THROW 51300, @ErrorMsgRT16, 1;
                                            END CATCH;
                                        "
                                        , DSConstantArea.MarksEndBatchBlocks
                                        , DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(stmCurr.UpsertFilterColumnsName))
                                        , DSToolkitBase.LineNumber(6744)
                                        , ret);
                    }
                }
            }
            // Holds zero to three batches, each already prefixed with its separator;
            // CommitTemptoTarget appends them after the commit batch.
            return tr;
        }

        /// <summary>
        /// Builds the batch that keeps rows failing forced transformation in a side table. Of its
        /// parameters, only the transformed-id name and the validation predicate are used.
        /// </summary>
        private static string BuildLineLog(string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID, string Load_Name_Column_TransformedID, string Load_Validate_Column_TransformedID)
        {
            // With the transformed-table feature off, no capture is emitted and the script starts
            // directly with the target creation batch.
            if (DSConstantArea.Activate_TableTransformed == false)
            {
                return "";
            }

            // Quote-safe target name for the 51011 error text, as in the other two builders.
            string ret = (@"[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out) + @"].[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out) + @"]").Replace("'", "´");
            // Also returns "" when transformed ids are active but no transformed name column is
            // given. Otherwise, inside a block guarded by IF_Exist_Object_Table on _Temp, the
            // script creates _InvalidData on first use with the temp columns plus LoadedAt. It
            // then copies the _Temp rows matching the WHERE predicate
            // Load_Validate_Column_TransformedID, stamped with getdate(). Rows are copied, not
            // removed, from _Temp. On error it rolls back, drops _InvalidData if present and
            // throws 51011. Every <@RunIDInstance@> becomes RunIDInstance_Old in single quotes.
            return ((DSConstantArea.Activate_ColumnTransformedId == true && string.IsNullOrEmpty(Load_Name_Column_TransformedID)) ? "" : string.Format(@"
                        BEGIN TRY
                            BEGIN TRANSACTION;
                            {0}
                            Begin
                                {1}
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData] (<@CTCreateTMP@>,[LoadedAt] [datetime] NULL);

                                INSERT INTO [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData](<@CTLS_LOAD@>,[LoadedAt])
                                    SELECT <@CTLS_LOAD@>,getdate() as [LoadedAt] From [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] WITH (NOLOCK) WHERE {2}
                            End
                            COMMIT TRANSACTION;
                        END TRY
                        BEGIN CATCH
							IF @@TRANCOUNT > 0
                                ROLLBACK TRANSACTION;
                            {3}
                                Drop Table[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData];
                                Declare @ErrorMsgRT11 NVARCHAR(4000) = '[DS ERROR: 051011,{4}] {5}Error (9291): Failed to track validation of values with forced transformation. '
                                     + ERROR_MESSAGE()
                                     + ' | Line: ' + CAST(ERROR_LINE() AS VARCHAR)
                                     + ' | Proc: ' + ISNULL(ERROR_PROCEDURE(), 'N/A');
                                     THROW 51011, @ErrorMsgRT11, 1;
						END CATCH
                    ", IF_Exist_Object_Table(@"<@CTSCHEMANAME_QUOTE@>", @"<@CTTBLNAME_QUOTE@>_Temp")
                     , IF_NOT_Exist_Object_Table(@"<@CTSCHEMANAME_QUOTE@>", @"<@CTTBLNAME_QUOTE@>_InvalidData")
                     , Load_Validate_Column_TransformedID
                     , IF_Exist_Object_Table(@"<@CTSCHEMANAME_QUOTE@>", @"<@CTTBLNAME_QUOTE@>_InvalidData")
                     , DSToolkitBase.LineNumber(6780), ret)).Replace("<@RunIDInstance@>", @"'" + DSInstanceControl.RunIDInstance_Old + @"'");
        }
        //
        //
        // **** Rotines Centinela control 
        //

        public static void ClearObjectStatsRef()
        {
            // Resets the shared ObjectType and ObjectId to null and ObjectStats_Key to 0, so
            // values set for one statement are not taken as the next one's. MonitorStackControl
            // calls this before each statement it examines.
            int? nul = null;
            ObjectType = nul;
            ObjectId = nul;
            ObjectStats_Key = 0;
        }

        /// <summary>
        /// Runs one pass over the statements a remote device is running. StackControl maps
        /// statement id strings to the time each was last seen active; an entry leaves it when its
        /// statement finishes, fails, is skipped or loses the socket. Returns the step name or
        /// message of a skipped or failed statement, or "" when there is nothing to report.
        /// </summary>
        private static string MonitorStackControl(ref Dictionary<string, DateTime> StackControl, ref DSRefeshsteps Steps, int iAKey, string sDevice, int iAgentProtKey)
        {
            string ret = string.Empty;
            int iObjectType = Steps.ObjectType;
            ClearObjectStatsRef();

            // StackControl must hold at least one entry: First() throws on an empty dictionary,
            // and this line is outside the try. c_Control tracks the current first key and is
            // refreshed after each removal.
            string c_Control = StackControl.Keys.First();

            try
            {
                bool lReStart = false;

                // If the agent protocol shows no started job, the call waits
                // DefaultTimeThreadSleepLong and returns "" until the first entry has been idle
                // longer than DefaultWaitingTimeMinutes. After that, its data source is marked
                // Unavailable and control falls through, so the loop below skips that statement.
                if (!IsStartJobRemote(iAKey, iAgentProtKey))
                {
                    string missingKey = $"{DSInstanceControl.DSProcessRunID}|{iAKey}|{iAgentProtKey}";
                    // Logs only when the run, device or protocol key changes, so repeated idle
                    // calls write one message rather than one per call.
                    if (LastRemoteStartMissing != missingKey)
                    {
                        LastRemoteStartMissing = missingKey;
                        Default.DSUtilLog(
                            "Remote job not started on Device(" + sDevice + ") - no active AgentProtocol status. Monitoring is idle, no object will be evaluated.",
                            $"ProcessRunID {DSInstanceControl.DSProcessRunID}, AgentDevice_Key {iAKey}, AgentProtocol_Key {iAgentProtKey}",
                            DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);
                    }

                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    if (!string.IsNullOrEmpty(c_Control))
                    {
                        DateTime tInicio = DateTime.Now;
                        // Minutes since the first entry's stored time. An entry stored 31 minutes
                        // ago, with a limit of 30, has its source marked Unavailable.
                        TimeSpan Dtt = tInicio.Subtract(StackControl[c_Control]);

                        if (Dtt.TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                        {
                            // c_Control must parse as an int that is a key in dicStatement, and
                            // that statement's data source key must be in dicDataSource; otherwise
                            // a lookup throws.
                            Default.dicDataSource[Default.dicStatement[int.Parse(c_Control)].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                        }
                        else
                        {
                            // Still inside the waiting window, so nothing is checked in this call.
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                // Clears the dedupe key once the job is seen as started, so a later outage is
                // logged again.
                LastRemoteStartMissing = string.Empty;

                // Logs the start check once for each combination of working statement, step object
                // and device.
                if (Work_StatementID > 0 && Work_StatementID != Steps.ObjectID)
                {
                    string Wk_StatementIDkey = $"{Work_StatementID}|{Steps.ObjectID}|{iAKey}";

                    if (LastRemoteStartCheck != Wk_StatementIDkey)
                    {
                        LastRemoteStartCheck = Wk_StatementIDkey;
                        Default.DSUtilLog("Checking the start of the remote device process("
                                                       + sDevice + ").", " Object - " + Steps.ObjectName
                                                       , DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);
                    }
                }

                string sAux = string.Empty;
                // Loops over a copy because entries are removed from StackControl inside the loop.
                // The ContainsKey test skips entries removed earlier in the same pass. Most
                // branches end with break, so a pass often examines only one or two entries.
                foreach (KeyValuePair<string, DateTime> DicControl in StackControl.ToList())
                {
                    ClearObjectStatsRef();

                    if (StackControl.ContainsKey(DicControl.Key))
                    {
                        lReStart = false;

                        string c_ControlCtrl = DicControl.Key;
                        // Keys must be numeric statement ids; int.Parse throws otherwise, and the
                        // outer catch logs and rethrows.
                        int iStatementID_Control = int.Parse(c_ControlCtrl.ToString());

                        //IMPORTANTE PARA CALCULAR EL INICIO DEL CONTROL REMOTO
                        if (Default.dicStatement[iStatementID_Control].ObjectStats_Key == 0)
                        {
                            // Looked up with object type 1 and cached on the statement. A result
                            // of 0 is handled further down.
                            Default.dicStatement[iStatementID_Control].ObjectStats_Key = GetStatementObjectStats_Key(Default.dicStatement[iStatementID_Control].vStatement_ID, 1);
                        }

                        // These shared fields keep this statement's values until the next
                        // ClearObjectStatsRef.
                        ObjectId = Default.dicStatement[iStatementID_Control].vStatement_ID;
                        ObjectType = Default.dicStatement[iStatementID_Control].vStatement_ObjectType;
                        ObjectStats_Key = Default.dicStatement[iStatementID_Control].ObjectStats_Key;

                        // An object that exists while its statement is still locked gets one long
                        // wait. If it is then also frozen, only a log line is written; the checks
                        // below decide what happens.
                        if (DSSocket.IsObjctExist(DSInstanceControl.DSProcessRunID, c_ControlCtrl, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key)
                           && !DSSocket.IsUnlocked(Default.dicStatement[iStatementID_Control].vStatement_Key))
                        {//Detects blocking event

                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);

                            if (DSSocket.IsObjctFrozen(DSInstanceControl.DSProcessRunID, c_ControlCtrl, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                            {
                                Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", locked and frozen - proceeding to remote verification.",
                                                                 "", DSConstantArea.ETLExecutableName);
                            }
                        }

                        // A statement whose source is Unavailable, whether set by the idle timeout
                        // above or by a failed agent ping below, is reported through its step
                        // name, socket status 10 and the logs, then removed from the stack. The
                        // pass then ends, so each call makes at most one such skip.
                        if (Default.dicDataSource[Default.dicStatement[iStatementID_Control].vStatement_DataSource_Key].vDataSource_Status == DataSourceStatus.Unavailable)
                        {
                            // The DicRefreshSteps key is the object type and the statement id
                            // joined as text and parsed: type 1 and id "245" give 1245. The same
                            // message becomes the step name, ret and Wk_String.
                            string Wk_String = ret = DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, DicControl.Key))].ObjectName = Default.dicStatement[int.Parse(DicControl.Key)].vStatement_Name_Statement
                                                    + " Skip, This data source(" + Default.dicDataSource[Default.dicStatement[iStatementID_Control].vStatement_DataSource_Key].vDataSource_Name + ") Unavailable.";

                            MergeMessageResult(string.Format("[Warning :  {0} ] {1}", DSToolkitBase.LineNumber(6901), Wk_String), false, "");
                            DSSocket.Update(10
                                                     , -1
                                                     , DicControl.Key.ToString()
                                                     , 1.ToString() //Step
                                                     , Wk_String
                                                     , 0
                                                     , -1
                                                     , "");

                            try
                            {
                                StackControl.Remove(DicControl.Key);
                                c_Control = (StackControl.Count > 0) ? StackControl.Keys.First() : string.Empty;
                            }
                            catch
                            {
                                StackControl.Clear();
                                c_Control = string.Empty;
                            }


                            Default.DSUtilLog(string.Format("[Warning :  {0} ] {1}", DSToolkitBase.LineNumber(6924), Wk_String), "", DSConstantArea.ETLExecutableName);

                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                            break;
                        }

                        // Short pause before the completion checks for each entry.
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                        // Without a stats key the remote state cannot be queried, so the pass
                        // stops after a long wait and the entry is tried again on the next call.
                        // The warning is logged only when IsHaveObjects returns false.
                        if (Default.dicStatement[iStatementID_Control].ObjectStats_Key == 0)
                        {
                            if (!DSSocket.IsHaveObjects())
                            {
                                Default.DSUtilLog(
                                    $"[Warning :  {DSToolkitBase.LineNumber(6938)} ] Unable to retrieve ObjectStats_Key for {Default.dicStatement[iStatementID_Control].vStatement_Name_Statement}.",
                                    "", DSConstantArea.ETLExecutableName);
                            }
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                            break;
                        }

                        // A finishing or failed remote object both count as done: the object
                        // control is closed and the entry removed. The loop then moves to the next
                        // entry, or stops when the stack is empty.
                        if (DSSocket.IsObjctFinishing(DSInstanceControl.DSProcessRunID, c_ControlCtrl, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key)
                            || DSSocket.IsObjctfailed(DSInstanceControl.DSProcessRunID, c_ControlCtrl, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                        {//DetectsEnd semafore
                            Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", Remote process completed.", "", DSConstantArea.ETLExecutableName);

                            DSSocket.CloseObjectControl(DicControl.Key.ToString(), string.Format("{0}", 1));

                            try
                            {
                                StackControl.Remove(DicControl.Key);
                                if (StackControl.Count > 0) { c_Control = StackControl.Keys.First(); } else { c_Control = String.Empty; break; };
                            }
                            catch
                            {
                                StackControl.Clear();
                                c_Control = String.Empty;
                                break;
                            }
                        }
                        else if (DSSocket.IsStatementWork(Default.dicStatement[iStatementID_Control].vStatement_Key))
                        {
                            if (DSSocket.IsUnlocked(Default.dicStatement[iStatementID_Control].vStatement_Key))
                            {
                                break;
                            }
                            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                            break;
                        }
                        else if (!string.IsNullOrEmpty(c_Control))
                        {
                            iStatementID_Control = int.Parse(c_Control);
                            DateTime tInicio = DateTime.Now;
                            TimeSpan Dtt = tInicio.Subtract(StackControl[c_Control]);

                            if (Dtt.TotalMinutes > DSConstantArea.DefaultWaitingTimeMinutes)
                            {
                                Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", Remote process verification...", "", DSConstantArea.ETLExecutableName);

                                if (DSSocket.IsObjctFrozen(DSInstanceControl.DSProcessRunID, c_Control, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                                {

                                    // A frozen object gets up to three short re-checks. lReStart
                                    // is cleared, ending the loop, as soon as the object is
                                    // finishing or failed, is no longer frozen, or is reported
                                    // working. A restart is tried only if all three checks still
                                    // find it frozen.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        lReStart = true;

                                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                                        if (lReStart && !DSSocket.IsUnlocked(Default.dicStatement[iStatementID_Control].vStatement_Key))
                                        {
                                            Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", blocked by the executor...", "", DSConstantArea.ETLExecutableName);
                                        }

                                        if (lReStart)
                                        {
                                            if (DSSocket.IsObjctFinishing(DSInstanceControl.DSProcessRunID, c_Control, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key)
                                                || DSSocket.IsObjctfailed(DSInstanceControl.DSProcessRunID, c_Control, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                                            {
                                                lReStart = false;
                                            }
                                        }

                                        if (lReStart && !DSSocket.IsObjctFrozen(DSInstanceControl.DSProcessRunID, c_Control, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                                        {
                                            lReStart = false;
                                            Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", indicates some activity on the remote unit...", "", DSConstantArea.ETLExecutableName);
                                        }

                                        if (lReStart && DSSocket.IsObjectWork(Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                                        {
                                            Default.DSUtilLog("         " + Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", indicates processing at the remote unit...", "", DSConstantArea.ETLExecutableName);
                                            lReStart = false;
                                        }

                                        if (!lReStart)
                                        {
                                            break;
                                        }
                                    }

                                    // lReStart keeps its value here, so an object that
                                    // ReStartProcess handled still reaches the lReStart block
                                    // below. When ReStartProcess returns false, the step name is
                                    // returned and the pass ends.
                                    if (!lReStart || ReStartProcess(ref StackControl, ref sAux, c_Control, iAKey, sDevice))
                                    {
                                        // Do Nothing!!
                                    }
                                    else
                                    {
                                        ret = DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, c_Control))].ObjectName;
                                        break;
                                    }
                                }
                                else if (DSSocket.IsObjctExist(DSInstanceControl.DSProcessRunID, c_ControlCtrl, "1", Default.dicStatement[iStatementID_Control].ObjectStats_Key))
                                {//service unavailable

                                    // An object that exists but is not frozen is checked against
                                    // the socket service. If SocketTalkProcessIsOn reports it off,
                                    // the statement is treated as failed.
                                    DateTime Fim = DateTime.Now;
                                    if (!DSSocket.SocketTalkProcessIsOn(DSInstanceControl.DSProcessRunID, Fim))
                                    {
                                        ret = DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, DicControl.Key))].ObjectName = Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", Socket Failed Service unavailable (" + sDevice + " device)!";

                                        SetMessageResult("Socket Failed Service unavailable (" + sDevice + " device)!", false, "");
                                        lReStart = true;
                                        Default.DSUtilLog(string.Format("[Warning :  {0} ] {1}", DSToolkitBase.LineNumber(7090), ret),
                                                           "", DSConstantArea.ETLExecutableName, 1);
                                    }
                                }
                                else
                                {
                                    // With no object record at all, the entry is removed and
                                    // treated as failed, which also skips the rest of the stack
                                    // below.
                                    ret = DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, DicControl.Key))].ObjectName = Default.dicStatement[iStatementID_Control].vStatement_Name_Statement + ", (Object not found) Remote processing in progress on the " + sDevice + " device.";
                                    SetMessageResult("(Object not found) Remote processing in progress on the " + sDevice + " device.", false, "");
                                    try
                                    {
                                        StackControl.Remove(DicControl.Key);
                                        c_Control = (StackControl.Count > 0) ? StackControl.Keys.First() : string.Empty;
                                    }
                                    catch { StackControl.Clear(); c_Control = String.Empty; };
                                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                    lReStart = true;
                                }

                                // Handles the failure. The failed statement is reported with
                                // status 10 and step 1. Every other entry still in the stack is
                                // reported with status 9, passed to ReleaseAccess_Allowed, marked
                                // SenseMarker -1 with the message, and removed. One failure
                                // therefore empties the stack for this device.
                                if (lReStart)
                                {
                                    try
                                    {
                                        try
                                        {
                                            // A failed RPingAgent marks the statement's data
                                            // source Unavailable, so the Unavailable check above
                                            // skips statements from that source in later passes.
                                            if (!DSSocket.RPingAgent(iAKey))
                                            {
                                                Default.dicDataSource[Default.dicStatement[iStatementID_Control].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                                            }

                                            string Wk_String = DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, DicControl.Key))].ObjectName;

                                            DSSocket.Update(10
                                                                             , -1
                                                                             , DicControl.Key.ToString()
                                                                             , 1.ToString() //Step
                                                                             , Wk_String
                                                                             , 0
                                                                             , -1
                                                                             , "");
                                            MergeMessageResult($"Remote process skip, Device({sDevice}) Unexpected failure on this object.", false, "");

                                            Default.DSUtilLog(Wk_String, "", DSConstantArea.ETLExecutableName, 40);
                                            foreach (KeyValuePair<string, DateTime> cRf in StackControl.ToList())
                                            {
                                                if (cRf.Key != DicControl.Key)
                                                {
                                                    string tRef = cRf.Key;
                                                    int iStatementID_ControlRF = int.Parse(tRef.ToString());
                                                    string Wk_StringRef = $"{DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, cRf.Key))].ObjectName},Remote process skip, Device({sDevice}) Unexpected failure on this object.";

                                                    ClearObjectStatsRef();
                                                    //IMPORTANTE PARA CALCULAR EL INICIO DEL CONTROL REMOTO
                                                    if (Default.dicStatement[iStatementID_ControlRF].ObjectStats_Key == 0)
                                                    {
                                                        // Unlike the lookup at the top of the loop, this one
                                                        // passes the statement's own object type instead of
                                                        // 1.
                                                        Default.dicStatement[iStatementID_ControlRF].ObjectStats_Key = GetStatementObjectStats_Key(Default.dicStatement[iStatementID_ControlRF].vStatement_ID, Default.dicStatement[iStatementID_ControlRF].vStatement_ObjectType);
                                                    }

                                                    ObjectId = Default.dicStatement[iStatementID_ControlRF].vStatement_ID;
                                                    ObjectType = Default.dicStatement[iStatementID_ControlRF].vStatement_ObjectType;
                                                    ObjectStats_Key = Default.dicStatement[iStatementID_ControlRF].ObjectStats_Key;

                                                    // Status 9 for the other entries carries the
                                                    // statement id and its object type in the step slot.
                                                    DSSocket.Update(9
                                                                             , -1
                                                                             , ObjectId.ToString()
                                                                             , ObjectType.ToString() //Step
                                                                             , Wk_StringRef
                                                                             , 0
                                                                             , -1
                                                                             , "");

                                                    ReleaseAccess_Allowed(Default.dicStatement[iStatementID_ControlRF].vStatement_Key, DSInstanceControl.DSProcessRunID, Default.dicStatement[iStatementID_ControlRF].TablesAssociates);

                                                    DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, tRef))].SenseMarker = -1;
                                                    DicRefreshSteps[int.Parse(string.Format("{0}{1}", iObjectType, tRef))].Ret_MSNError = Wk_StringRef;
                                                    try
                                                    {
                                                        StackControl.Remove(tRef);
                                                        c_Control = (StackControl.Count > 0) ? StackControl.Keys.First() : string.Empty;
                                                    }
                                                    catch
                                                    {
                                                        StackControl.Clear();
                                                        c_Control = string.Empty;
                                                    }
                                                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any error here abandons the whole stack. Clearing
                                            // c_ControlCtrl is what lets the finally block below
                                            // kill the remote job.
                                            StackControl.Clear();
                                            c_ControlCtrl = "";
                                            Default.DSUtilLog("StackControl Discontinued", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                        }
                                    }
                                    finally
                                    {
                                        // The remote job is killed only when the stack is empty
                                        // and c_ControlCtrl is empty. With non-empty keys, that
                                        // happens only after the catch above.
                                        if (StackControl.Count == 0 && string.IsNullOrEmpty(c_ControlCtrl))
                                        {
                                            KillJobRemote(iAKey, iAgentProtKey);
                                            Default.DSUtilLog("Remote Process Discontinued - Device(" + sDevice + ").", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                                        }
                                        try
                                        {
                                            // Removes the failed entry if it is still there;
                                            // Remove on a missing key just returns false.
                                            StackControl.Remove(c_ControlCtrl);
                                            c_Control = (StackControl.Count > 0) ? StackControl.Keys.First() : string.Empty;
                                        }
                                        catch
                                        {
                                            StackControl.Clear();
                                            c_Control = string.Empty;
                                        }
                                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                    }
                                }

                                //- recupera a data da ultima execução
                                try
                                {
                                    // An entry still in the stack whose statement is working gets
                                    // its time reset to now, which restarts its idle window.
                                    // Errors here are ignored.
                                    if (StackControl.ContainsKey(c_ControlCtrl) && DSSocket.IsStatementWork(Default.dicStatement[iStatementID_Control].vStatement_Key))
                                    {
                                        StackControl[c_ControlCtrl] = DateTime.Now;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other error is logged against the device and rethrown to the caller.
                Default.DSUtilLog("Remote Process Discontinued - Device(" + sDevice + ").", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                throw;
            }

            Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
            return ret;
        }

        // carried over from RefreshControl.3.cs
        /// <summary>
        /// Kill remote job jobs
        /// </summary>
        /// <param name="iAgentProtKey"></param>
        private static void KillJobRemote(int iAgentProtKey)
        {
            // Only a positive protocol key updates AgentProtocol. For this ProcessRunID and a row
            // that has a PID, End_This_PID takes the PID, End_All_PID is set to 1, and the enabled
            // flag, status, return code and next-run time get their cancelled values.
            if (iAgentProtKey > 0)
            {
                MetaDataSystem.ExecuteNonQuery("\r\n                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)  SET [End_This_PID] = [PID],End_All_PID = 1,  \r\n" +
                                               "                            [Enabled] = " + (int)SchedulerControl.SchFilterOp.OutEnabled + ", Status = " + (int)AgentProtocolStatus.Canceled + "  , [Comment] = null,\r\n" +
                                               "                            ReturnCode = " + (int)DSCode.Warning + ", LastRefreshBg = null , \r\n" +
                                               "                            [NextRun_DT] = Getdate(),   [ReceivedAt_DT] = Getdate()\r\n" +
                                               "                                From [AgentProtocol] \r\n" +
                                               "                                    Where ProcessRunID = " + DSInstanceControl.DSProcessRunID + " and \r\n" +
                                               "                                            [PID] is not null and AgentProtocol_Key = " + iAgentProtKey + ";", DSConstantArea.DefaultCommandTimeout, true, true, null, false);
            }
            // The log entry records the same statement text even when the key was not positive and
            // no update ran.
            Default.DSUtilLog("Finalize remote execution of Sub Job " + Job_Key_Active + " on AgentKey " + iAgentProtKey, "" +
                        "\r\n                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [End_This_PID] = [PID],End_All_PID = 1,  \r\n" +
                        "                            [Enabled] = " + (int)SchedulerControl.SchFilterOp.OutEnabled + ", Status = " + (int)AgentProtocolStatus.Canceled + "  , [Comment] = null,\r\n" +
                        "                            ReturnCode = " + (int)DSCode.Warning + ", LastRefreshBg = null , \r\n" +
                        "                            [NextRun_DT] = Getdate(),   [ReceivedAt_DT] = Getdate()\r\n" +
                        "                                From [AgentProtocol]  \r\n" +
                        "                        Where ProcessRunID = " + DSInstanceControl.DSProcessRunID + " and [PID] is not null and AgentProtocol_Key = " + iAgentProtKey + ";", Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
            return;
        }
    }
}
