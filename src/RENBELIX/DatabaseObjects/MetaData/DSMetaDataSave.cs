/*
 * Persists the entity currently loaded in memory, together with its data sources, statements,
 * statement columns and entity users, to the metadata database as one T-SQL batch. The batch is
 * built as text from the shared dictionaries in Default (dicDataSource and dicStatement). It is
 * wrapped in TRY/CATCH so that a failure is logged server-side and rethrown. Before the batch is
 * built, pending target-schema changes are applied directly in the data warehouse. After a
 * successful save, statement versions are renumbered, and with Committype 2 refresh requests are
 * sent per agent device. The saved statements and columns are then reloaded into memory, and the
 * entity is unlocked and the watchdog restored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Text;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{

    internal partial class DSMetaData
    {
        /// <summary>
        /// Committype 0 also rewrites the data source rows and the entity-user links. Committype 2
        /// additionally sends refresh requests after the save when the interface is active. Any
        /// other value saves only the entity row and the statement metadata.
        /// </summary>
        public static void Save(int Committype = 0)
        {
            // Reused as scratch text for each data source update script; it is cleared again
            // before the statement loop.
            string vSQLStatement = string.Empty;
            // Runs before the watchdog check, so it happens even when the save is skipped.
            DSTimers.GTurnOffBuildColumnsList();
            // A non-empty watchdog block stops the save before anything is logged or written.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                return;
            }

            Default.DSUtilLog("   Save Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() + ")", "Instance : " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID :" + DSConstantArea.EnvrmProcessID,
                                  DSConstantArea.ETLExecutableName, 39, false);

            // This connection is opened only to prove the metadata server is reachable. The batch
            // itself runs through MetaDataSystem.ExecuteNonQuery, which is not handed this
            // connection.
            using (SqlConnection vMDCnn = new SqlConnection(RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    vMDCnn.Open();
                    // A successful open resets the failure flag, so the next failure is reported
                    // again.
                    RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    // Only the first of several consecutive connection failures is logged; later
                    // ones return silently until an open succeeds.
                    if (!RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N406]" + RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect +
                                           DSConstantArea.gAppCstLineSkip + ex.Message,
                                           Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, ComandLineAtive: DSConstantArea.ComandLineAtive, OriginalApplication: true);
                        RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    // Returning here also skips the unlock, page reload and watchdog steps at the
                    // end of Save.
                    return;
                }
                // The server clock is read once, with milliseconds. Every StatementDate written by
                // this save gets the same value, which the version updates below rely on.
                string vNowStr = RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT FORMAT(SYSDATETIME(), 'yyyy-MM-dd HH:mm:ss.fff')");
                StringBuilder vSQLStatementStCol = new StringBuilder();
                StringBuilder vSQLStatementSt = new StringBuilder();
                // The summary starts with the user, the entity and the total statement count. Each
                // data source and each edited table appends another line to it.
                string vResultLog = string.Format("{0}, Entity saved: {1}, {2} Tables:", DSSecurity.User_UserName, Default.vEntity_Name_Entity, Default.dicStatement.Count());
                // @RefreshRunID is used only by the CATCH block's log insert. Each statement's SQL
                // text is added to this list as its own parameter instead of being inlined.
                List<SqlParameter> paramsList = new List<SqlParameter>
                {
                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old }
                };

                if (DSInstanceControl.WatchDog_Enabled)
                {
                    DSTimers.AsyncUICntrlUserWatchDog_Off();
                }

                try
                {
                    // In admin mode, if the selected entity's id is present in the licence name
                    // list, the name and its token at the same index are blanked. One empty entry
                    // is then removed from each list so that names and tokens keep matching
                    // positions, and the parameters are saved.
                    if (Default.DSADMMODE && !string.IsNullOrEmpty(DSSecurity.AL_Licenced_Name.ToString()) && DSSecurity.AL_Licenced_Name.IndexOf(DSSecurity.User_Select_Entity_Id.ToString()) >= 0)
                    {
                        int vCorret = DSSecurity.AL_Licenced_Name.IndexOf(DSSecurity.User_Select_Entity_Id.ToString());
                        DSSecurity.AL_Licenced_Name[vCorret] = string.Empty;
                        DSSecurity.AL_Licenced_Token[vCorret] = string.Empty;

                        DSSecurity.AL_Licenced_Token.Remove("");
                        DSSecurity.AL_Licenced_Name.Remove("");
                        RENBELIXParameters.SaveParameters();
                    }

                    // Missing keys are filled before any SQL is built, because they are spliced
                    // into the batch as literals. A new entity gets its key from NewEntityKey.
                    if (string.IsNullOrEmpty(Default.vUser_DataWarehouse_Key))
                    {
                        Default.vUser_DataWarehouse_Key = "1";
                    }

                    if (string.IsNullOrEmpty(Default.vEntity_Key))
                    {
                        Default.vEntity_Key = Default.NewEntityKey();
                    }

                    if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    {
                        Default.ActivateDataWarehouse();
                    }

                    // Data source 1 must exist before the loop, because the statement and refresh
                    // code index dicDataSource by each statement's data source key.
                    if (!Default.dicDataSource.ContainsKey(1))
                    {
                        //** Mandatory | By definition that DataSource_Id = 1 will always have the virtual internal DW.
                        Default.AssignVirtualDw(false);
                    }

                    // Text values are embedded with single quotes doubled, so a name such as
                    // O'Brien becomes 'O''Brien'. EntityEmailUsername takes @DS_UserName, which is
                    // declared at the top of the final batch. This script runs after the statement
                    // script.
                    vSQLStatementSt.Append($@"

                                        UPDATE [Entity] 
                                            SET [Name_Entity] = '{Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''")}',[EntityID] = '{Default.vEntity_EntityID.ToString().Trim().Replace("'", "''")}' ,[URL] = '{Default.vEntity_URL.ToString().Trim().Replace("'", "''")}',
                                                [SourceSystem]  = '{Default.vEntity_SourceSystem.ToString().Trim().Replace("'", "''")}' ,[EntityEmailUsername] = @DS_UserName ,[EmailNotificationSubject]  = '{DSMail.NotificationSubject.ToString().Trim().Replace("'", "''")}' ,
                                                [Enabled] = 1  ,[StatementDate] = '{vNowStr}',[Phone] = '{Default.vEntity_Phone.ToString().Trim().Replace("'", "''")}' ,[EmailNotification] = '{DSMail.Email_List_Notification.ToString().Trim().Replace("'", "''")}' ,
                                                EmailNotificationType = {DSMail.NotificationType}, 
                                                [UpdatedAt] = getdate(),Page_ETL_SavedAt = getdate(),Page_ETL_EditingUser = {Default.vUser_Key.Trim()}, 
                                                DebugLevel = {DSConstantArea.Active_Debug_Level},[0_EntityID] = {(DSConstantArea.Activate_ColumnEntityId ? 1 : 0)}, 
                                                SetTruncateTable = {(DSConstantArea.TruncateTable_on ? 1 : 0)}, SetColumnEntityId = {(DSConstantArea.Activate_ColumnEntityId ? 1 : 0)},  SetColumnUnionId = {(DSConstantArea.Activate_ColumnUnionId ? 1 : 0)}, 
                                                SetColumnTransformedId = {(DSConstantArea.Activate_ColumnTransformedId ? 1 : 0)}, SetTableTransformed = {(DSConstantArea.Activate_TableTransformed ? 1 : 0)}, [DebugOptions] = '{SqlLiteral(Default.vEntity_DebugOptions)}'
                                            WHERE Entity_Key = @Entity_Key {DSConstantArea.gAppCstLineSkip}");

                    // sbSQLSt collects Statement rows and sbSQLStCol collects StatementColumn
                    // rows. Both span all data sources, so one INSERT can hold rows from several
                    // of them.
                    StringBuilder sbSQLSt = new StringBuilder();
                    StringBuilder sbSQLStCol = new StringBuilder();

                    string vSQLStatementUpdateObs = "";
                    // Column header of the multi-row INSERT into Statement. Each value tuple built
                    // below must match this column order exactly.
                    string vSQLStatementStClean = $@"
                                    INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[StatementDate],[LoadType],[LoadPKColumns],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],
                                        [Enabled],[Status],[StatementType],[DataSource_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName],[StructuralModification],[VersionSequential],[isFreeze],[TargetTableName],
                                        [TargetSchemaName],[TagIn],[Tag],[RowMetadata],[LineOwnerID],[TotalRowCount],[LastDataRefreshAt],[ObjectType],[UpdatedAtDW],[CreatedAtDW],[UpdatedAt],[ExtractionSortType],[ExtractionSortExpression],[SQLStatement]) VALUES";

                    // Column header of the multi-row INSERT into StatementColumn. The column tuple
                    // below must match this column order.
                    string vSQLStatementStColClean = $@"
                                    INSERT INTO [StatementColumn] ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],[SourceType],SourceTypeMirrored,[SourcePK],[SourcePKSequence],[TempType],[TempForceVMax],
                                        [TransformSQL],Load_ReplaceFilter,Load_UpsertFilter,[Load_FilterValue],[Load_FilterOperator],[TargetColumnName],[TargetType],[TargetPK],[TargetPKSequence],[TargetIsNulls], [RowMetadata],[LineOwnerID]) VALUES";

                    // vCountS and vt count rows in the current Statement and StatementColumn
                    // VALUES lists. When either reaches 0 again, a new INSERT header is started.
                    var vCountS = 0;
                    int vt = 0;
                    string vLstStatementId = "";
                    string LstStatementIdUpdated = "";
                    string StatementId_Not_In = "";
                    string StatementId_Is_In = "";
                    string LstStatementIdActive = "";
                    // ListStatements fills the comma-separated id lists that the versioning,
                    // job-step and reload steps below use.
                    ListStatements(out LstStatementIdActive, out vLstStatementId, out StatementId_Not_In, out StatementId_Is_In);
                    // Each list defaults to "0", so every IN (...) clause built from it is
                    // syntactically valid; an empty IN () is rejected by SQL Server.
                    if (string.IsNullOrEmpty(vLstStatementId)) { vLstStatementId = "0"; }
                    if (string.IsNullOrEmpty(StatementId_Not_In)) { StatementId_Not_In = "0"; }
                    if (string.IsNullOrEmpty(StatementId_Is_In)) { StatementId_Is_In = "0"; }
                    if (string.IsNullOrEmpty(LstStatementIdActive)) { LstStatementIdActive = "0"; }

                    // Gathers the id of every statement visited, across all data sources, for the
                    // StatementColumn delete.
                    StringBuilder StatementUpdated = new StringBuilder();
                    foreach (var dataSourceIterator in Default.dicDataSource)
                    {
                        var vStatementDate_Current = dataSourceIterator.Value;
                        // Returning here leaves the metadata untouched, because the batch is
                        // executed only after the loop.
                        if (vStatementDate_Current == null || vStatementDate_Current.vDataSource_Key != vStatementDate_Current.vDataSource_Key)
                        {
                            Default.DSUtilLog(string.Format("[DS ERROR: 1482] Unexpected failure to allocate the current datasource ID({0}){1}",
                                vStatementDate_Current.vDataSource_Key, DSConstantArea.gAppCstLineSkip), "_", DSConstantArea.ETLExecutableName, 1, false,
                                ComandLineAtive: DSConstantArea.ComandLineAtive, OriginalApplication: true);
                            return;
                        }

                        string id, vDsSourceName;
                        // SetTypeAndSourceName returns the data source to use and supplies the id
                        // and source name for the update script and the summary line.
                        vStatementDate_Current = SetTypeAndSourceName(vStatementDate_Current, out id, out vDsSourceName);

                        if (vDsSourceName == null) { vDsSourceName = string.Empty; }
                        vResultLog = vResultLog + string.Format("{0}\t\t\t\t\t\t\t\t   -   {1}, {2} Tables.", DSConstantArea.gAppCstLineSkip,
                            vDsSourceName, Default.dicStatement.Where(x => x.Value.vStatement_DataSource_Key == vStatementDate_Current.vDataSource_Key).Count());

                        // The data warehouse data source is never written back; the other data
                        // sources are written only on a full save.
                        if (Committype == 0 && !vStatementDate_Current.vDataSource_isDW)
                        {
                            vSQLStatement = BuildDataSourceUpdateScript(vStatementDate_Current, id, vDsSourceName);
                            vSQLStatementSt.Append(vSQLStatement + DSConstantArea.gAppCstLineSkip);
                        }

                        vSQLStatement = string.Empty;
                        Default.gAppFlagSndReg = true;
                        if (Default.dicStatement.Count > 0)
                        {
                            foreach (var dicStatement in Default.dicStatement.Where(x => x.Value.vStatement_DataSource_Key == vStatementDate_Current.vDataSource_Key))
                            {
                                // Statement objects are mutated in place, so the defaults and
                                // flags set below stay in dicStatement after the save.
                                DSStatement vStatementRow = dicStatement.Value;
                                //** Corrigir Tamanho meta dados ** //
                                if (vStatementRow.vStatement_DsTableName != null && vStatementRow.vStatement_DsTableName.Length > 100
                                    || vStatementRow.vStatement_DsSchemaName != null && vStatementRow.vStatement_DsSchemaName.Length > 100)
                                {
                                    // A table or schema name longer than 100 characters clears
                                    // both names and marks the statement as edited. SetTableName
                                    // below then derives the table name again, and the columns are
                                    // rewritten.
                                    vStatementRow.vStatement_DsSchemaName = vStatementRow.vStatement_DsTableName = string.Empty;
                                    vStatementRow.Work_UI_IsEditing = true;
                                }

                                // When only the active filter is set, it is copied as the replace
                                // and upsert filter.
                                if (!string.IsNullOrEmpty(vStatementRow.ActiveFilterColumnsName))
                                {
                                    if (string.IsNullOrEmpty(vStatementRow.ReplaceFilterColumnsName)) { vStatementRow.ReplaceFilterColumnsName = vStatementRow.ActiveFilterColumnsName; }
                                    if (string.IsNullOrEmpty(vStatementRow.UpsertFilterColumnsName)) { vStatementRow.UpsertFilterColumnsName = vStatementRow.ActiveFilterColumnsName; }
                                }


                                // Nulls become empty strings because Trim is called on these
                                // values further down, and Trim on null would throw.
                                if (string.IsNullOrEmpty(vStatementRow.ActiveFilterColumnsName)) { vStatementRow.ActiveFilterColumnsName = string.Empty; }
                                if (string.IsNullOrEmpty(vStatementRow.ReplaceFilterColumnsName)) { vStatementRow.ReplaceFilterColumnsName = string.Empty; }
                                if (string.IsNullOrEmpty(vStatementRow.UpsertFilterColumnsName)) { vStatementRow.UpsertFilterColumnsName = string.Empty; }

                                if (string.IsNullOrEmpty(vStatementRow.vStatement_DsTableName)) { RENBELIXMapping.SetTableName(vStatementRow); }

                                if (vStatementRow.Work_UI_IsEditing)
                                {
                                    vResultLog = vResultLog + DSConstantArea.gAppCstLineSkip +
                                        "\t\t\t\t\t\t\t\t          Table saved: " + Default.dicDataSource[vStatementRow.vStatement_DataSource_Key].vDataSource_Out_Schema + "." + vStatementRow.vStatement_Name_Statement;
                                }

                                // Every data source that has statements in this save is marked
                                // Busy.
                                if (Default.dicDataSource[vStatementRow.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Busy)
                                {
                                    Default.dicDataSource[vStatementRow.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Busy;
                                }

                                // Outside multi-tenant mode, a pending schema change in
                                // Work_TargetSchemaName is applied in the warehouse before the
                                // metadata is written.
                                if (!DSDataWarehouse.MultiTenant)
                                {
                                    if (!string.IsNullOrEmpty(vStatementRow.TargetSchemaName) || !string.IsNullOrEmpty(vStatementRow.Work_TargetSchemaName))
                                    {
                                        // The forced run instance is replaced with a fresh one for
                                        // the remote call and restored afterwards.
                                        string oldInstance = DSInstanceControl.RunIDInstance_Force;
                                        DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance();
                                        if (string.IsNullOrEmpty(vStatementRow.TargetTableName)) { vStatementRow.TargetTableName = vStatementRow.vStatement_Name_Statement; }
                                        if (string.IsNullOrEmpty(vStatementRow.TargetSchemaName)) { vStatementRow.TargetSchemaName = Default.dicDataSource[vStatementRow.vStatement_DataSource_Key].vDataSource_Out_Schema; }
                                        if (string.IsNullOrEmpty(vStatementRow.Work_TargetSchemaName)) { vStatementRow.Work_TargetSchemaName = vStatementRow.TargetSchemaName; }
                                        // The comparison ignores case, so "Sales" versus "sales"
                                        // moves nothing.
                                        if (vStatementRow.TargetSchemaName.ToLower() != vStatementRow.Work_TargetSchemaName.ToLower())
                                        {
                                            string oldSchemaName = vStatementRow.TargetSchemaName;
                                            string newSchemaName = vStatementRow.Work_TargetSchemaName;

                                            DSInstanceControl.WatchDog_Notify = "Schema exchange [" + oldSchemaName + "].[" + vStatementRow.TargetTableName + "] - > [" + newSchemaName + "].[" + vStatementRow.TargetTableName + "]";
                                            // The target schema is created unless it is dbo. Then
                                            // the table and its _InvalidData companion are both
                                            // moved, each in its own batch block. For example,
                                            // stage.T with pending Sales moves stage.T and
                                            // stage.T_InvalidData to Sales.
                                            if (RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemoteNonQuery((newSchemaName.ToLower().Equals("dbo") ? "" : @"IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(newSchemaName),false) + @"')  
                                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(newSchemaName, false) + @"] AUTHORIZATION[dbo]');
                                                        " + DSConstantArea.MarksEndBatchBlocks + @" ") + @"
                                                        " + DSDataWarehouse.MovetableSchema(newSchemaName, oldSchemaName, vStatementRow.TargetTableName) + @" 
                                                        " + DSConstantArea.MarksEndBatchBlocks + @"
                                                        " + DSDataWarehouse.MovetableSchema(newSchemaName, oldSchemaName, vStatementRow.TargetTableName + "_InvalidData"),
                                                        RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.NewInstance_On,
                                                        RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.LogOn, RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On,
                                                        RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off, null))
                                            {
                                                // Only on success does the saved schema change. On
                                                // failure TargetSchemaName keeps the old name, and
                                                // the pending value is still cleared below.
                                                vStatementRow.TargetSchemaName = vStatementRow.Work_TargetSchemaName = newSchemaName;
                                                Default.DSUtilLog(string.Format("Remote process Completed Success!({0})", DSToolkitBase.LineNumber(861)), "", DSConstantArea.ETLExecutableName, 300, global::ds.tools.lib.DSLog.gAppFlagDebugO_on, global::ds.tools.lib.DSLog.gAppFlagDebugO_on);
                                            }
                                            else
                                            {
                                                Default.DSUtilLog(string.Format("Remote process General failure!({0})", DSToolkitBase.LineNumber(865)), RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult, DSConstantArea.ETLExecutableName, 300, global::ds.tools.lib.DSLog.gAppFlagDebugO_on, global::ds.tools.lib.DSLog.gAppFlagDebugO_on);
                                            }

                                            Default.DSUtilLog(DSSecurity.User_UserName + ",Table modified: " + vStatementRow.TargetTableName + " - Transferring from '" + oldSchemaName + "' to '" + newSchemaName + "' schema.", "", DSConstantArea.ETLExecutableName, 100, true,ComandLineAtive: DSConstantArea.ComandLineAtive);
                                        }

                                        // The pending schema is cleared on every path, so a change
                                        // is attempted in one save only.
                                        vStatementRow.Work_TargetSchemaName = string.Empty;
                                        DSInstanceControl.RunIDInstance_Force = oldInstance;
                                    }
                                }

                                // For load type "3", when the unbracketed replace and upsert
                                // filters are equal, Load_ReplaceColumn is stored as NULL. For
                                // example, "[Id]" and "Id" both reduce to Id, which gives NULL.
                                // Otherwise the replace filter is stored as a quoted string.
                                string vReplaceFilterColumnsName = vStatementRow.vStatement_LoadType == "3" && DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.ReplaceFilterColumnsName.Trim()), false) == DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.UpsertFilterColumnsName.Trim()), false) ? "NULL" : "'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.ReplaceFilterColumnsName.Trim()), false) + "'";

                                // The parameter name combines object type and statement id, for
                                // example @SQLStatement_1_42_. It must match the name used in the
                                // VALUES tuple below.
                                paramsList.Add(new SqlParameter($"@SQLStatement_{vStatementRow.vStatement_ObjectType}_{vStatementRow.vStatement_ID}_", SqlDbType.VarChar) { Value = vStatementRow.vStatement_SQLStatement });

                                // A Statement INSERT header is written only for the first row of a
                                // batch; later rows are comma-separated. The new row gets
                                // VersionSequential -1 and Status 0. CreatedAtDW and UpdatedAtDW
                                // both take vStatement_UpdatedAtDW.
                                sbSQLSt.Append($@"{(vCountS == 0 || sbSQLSt.Length == 0 ? DSConstantArea.gAppCstLineSkip + @"                                            " + vSQLStatementStClean + DSConstantArea.gAppCstLineSkip : "," + DSConstantArea.gAppCstLineSkip)}                                            (@Entity_Key, {vStatementRow.vStatement_ID.ToString().Trim()}, 
                                            '{DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_Name_Statement.Trim())}',
                                            '{vNowStr}','{SqlLiteral(vStatementRow.vStatement_LoadType.ToString().Trim())}',
                                            '{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_LoadUKColumns.Trim()), false)}',
                                            '{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.ActiveFilterColumnsName.Trim()), false)}',
                                            {vReplaceFilterColumnsName},'{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vStatementRow.UpsertFilterColumnsName.Trim()), false)}',NULL,'',
                                            '{DSToolkitBase.DSQuotMarks(vStatementRow.LoadConstantDelta.ToString().Trim().Trim())}', 
                                            1 ,0,{vStatementRow.vStatement_StatementType.ToString().Trim()},{vStatementRow.vStatement_DataSource_Key.ToString().Trim()},NULL,{Default.vUser_Key.ToString().Trim()},
                                            {(string.IsNullOrEmpty(vStatementRow.vStatement_SourceTargetColumns) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_SourceTargetColumns.Trim()) + "'")},
                                            {(string.IsNullOrEmpty(vStatementRow.vStatement_DsTableName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_DsTableName.Trim()) + "'")},
                                            {(string.IsNullOrEmpty(vStatementRow.vStatement_DsSchemaName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_DsSchemaName.Trim()) + "'")},
                                            {(vStatementRow.Work_UI_IsStructModify ? "1" : "NULL")},-1,{vStatementRow.Work_Ctrl_isFreeze},
                                            {(string.IsNullOrEmpty(vStatementRow.TargetTableName) ? "'" + DSToolkitBase.DSQuotMarks(vStatementRow.vStatement_Name_Statement.Trim()) + "'" : "'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(vStatementRow.TargetTableName, false)) + "'")},
                                            {(string.IsNullOrEmpty(vStatementRow.TargetSchemaName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(vStatementRow.TargetSchemaName,false)) + "'") },1,'{SqlLiteral(vStatementRow.vStatement_Tag)}',
                                            '{SqlLiteral(vStatementRow.vStatement_RowMetadata)}','{DSConstantArea.OwnerId}',{vStatementRow.Work_TotalRowCount},'{SqlLiteral(vStatementRow.LastDataRefreshAt)}',{vStatementRow.vStatement_ObjectType},
                                            {(string.IsNullOrEmpty(vStatementRow.vStatement_UpdatedAtDW) ? "NULL" : "'" + SqlLiteral(vStatementRow.vStatement_UpdatedAtDW) + "'")},
                                            {(string.IsNullOrEmpty(vStatementRow.vStatement_UpdatedAtDW) ? "NULL" : "'" + SqlLiteral(vStatementRow.vStatement_UpdatedAtDW) + "'")},
                                            GETDATE(),
                                            {vStatementRow.ExtractionSortType},{(string.IsNullOrEmpty(vStatementRow.ExtractionSortExpression) ? "NULL" : "'" + SqlLiteral(vStatementRow.ExtractionSortExpression) + "'")},
                                            @SQLStatement_{vStatementRow.vStatement_ObjectType}_{vStatementRow.vStatement_ID}_)");


                                int vCountSCol = 0;
                                // vCountS is incremented after the append, so the header check
                                // above sees 0 only at the start of a batch.
                                vCountS++;
                                string vCtrlColumnsList = "";
                                // A control list that contains "*" means every column is saved.
                                // Otherwise only columns whose bracketed name occurs in the list
                                // are kept.
                                if (!vStatementRow.Work_CtrlColumnSList.Contains("*"))
                                {
                                    vCtrlColumnsList = vStatementRow.Work_CtrlColumnSList;
                                }

                                StatementUpdated.Append(vStatementRow.vStatement_ID).Append(",");

                                // Column rows are rebuilt only for statements flagged as edited;
                                // other statements keep their stored columns.
                                if (vStatementRow.Work_UI_IsEditing)
                                {
                                    RENBELIXMapping.BuildTargetPKSequence(vStatementRow);

                                    // For a SELECT * statement, columns are written in source-name
                                    // order, so ColumnID follows the alphabet. Otherwise the list
                                    // order is kept.
                                    foreach (var vcolumnsStRow in RENBELIXMapping.ContainsSelectStar(vStatementRow.vStatement_SQLStatement) ? vStatementRow.vStamentColumnsList.OrderBy(x => x.SourceColumnName).ToList() : vStatementRow.vStamentColumnsList)
                                    {
                                        if (!string.IsNullOrEmpty(vCtrlColumnsList))
                                        {
                                            vcolumnsStRow.Ctrl_Exist = vCtrlColumnsList.Contains(DSToolkitBase.DSBracket(vcolumnsStRow.SourceColumnName));
                                            if (!vcolumnsStRow.Ctrl_Exist) { continue; }
                                        }

                                        // ColumnID counts kept columns only, starting at 1 for
                                        // each statement. A skipped column therefore leaves no
                                        // gap.
                                        vCountSCol++;

                                        if (string.IsNullOrEmpty(vcolumnsStRow.TransformSQL)) { vcolumnsStRow.TransformSQL = string.Empty; }
                                        // A recognised source type yields its basic format.
                                        // Otherwise a mirrored type of "C" is derived from the
                                        // target type instead.
                                        if (RENBELIXMapping.ThisTypeValid(vcolumnsStRow.SourceType)) { vcolumnsStRow.SourceTypeMirrored = RENBELIXMapping.GetBasicFormat(vcolumnsStRow.SourceType); }
                                        else if (vcolumnsStRow.SourceTypeMirrored == "C") { vcolumnsStRow.SourceTypeMirrored = RENBELIXMapping.GetBasicFormat(vcolumnsStRow.TargetType); }
                                        // The unadjusted TargetType is kept for later ALTER TABLE
                                        // work before AjustColumnType rewrites it.
                                        if (string.IsNullOrEmpty(vcolumnsStRow.TargetTypeConvertToAlterTBL)) { vcolumnsStRow.TargetTypeConvertToAlterTBL = vcolumnsStRow.TargetType; }
                                        vcolumnsStRow.TargetType = RENBELIXMapping.AjustColumnType(vcolumnsStRow.TargetType);
                                        vcolumnsStRow.Temp_Tbl_Type = RENBELIXMapping.AjustColumnType(vcolumnsStRow.Temp_Tbl_Type);
                                        if (string.IsNullOrEmpty(vcolumnsStRow.TargetTypeConvertToAlterTBL)) { vcolumnsStRow.TargetTypeConvertToAlterTBL = RENBELIXMapping.AjustColumnType(vcolumnsStRow.TargetTypeConvertToAlterTBL); }
                                        if (string.IsNullOrEmpty(vcolumnsStRow.Load_FilterValue)) { vcolumnsStRow.Load_FilterValue = string.Empty; }
                                        if (string.IsNullOrEmpty(vcolumnsStRow.Load_FilterOperator)) { vcolumnsStRow.Load_FilterOperator = string.Empty; }

                                        // The transformation is passed a prefix built from the
                                        // bracketed statement name and the target column name.
                                        vcolumnsStRow.TransformSQL = RENBELIXMapping.DsAjustTransformation(" " + DSToolkitBase.DSBracket(vStatementRow.vStatement_Name_Statement) + "." + vcolumnsStRow.TargetColumnName + ".", vcolumnsStRow.TransformSQL);

                                        // Column tuple; type names are lower-cased and every text
                                        // value has its quotes doubled.
                                        sbSQLStCol.Append(
                                        $@"{(vt == 0 ? DSConstantArea.gAppCstLineSkip + @"                                            " + vSQLStatementStColClean + DSConstantArea.gAppCstLineSkip : "," + DSConstantArea.gAppCstLineSkip)}                                                (@Entity_Key,{vStatementRow.vStatement_ID.ToString().Trim()},{vCountSCol},'{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vcolumnsStRow.SourceColumnName), false)}','{SqlLiteral(vcolumnsStRow.SourceType.ToLower())}','{SqlLiteral(vcolumnsStRow.SourceTypeMirrored)}',{(vcolumnsStRow.SourcePK != false ? 1 : 0)},{vcolumnsStRow.SourcePKSequence},'{SqlLiteral(vcolumnsStRow.Temp_Tbl_Type.ToLower())}',{(vcolumnsStRow.Temp_Tbl_ForceVMax != false ? 1 : 0)},
                                                '{DSToolkitBase.DSQuotMarks(vcolumnsStRow.TransformSQL)}',{vcolumnsStRow.Load_ReplaceFilter},{vcolumnsStRow.Load_UpsertFilter},'{DSToolkitBase.DSQuotMarks(vcolumnsStRow.Load_FilterValue)}','{DSToolkitBase.DSQuotMarks(vcolumnsStRow.Load_FilterOperator)}','{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(vcolumnsStRow.TargetColumnName), false)}','{SqlLiteral(vcolumnsStRow.TargetType.ToLower())}',{(vcolumnsStRow.TargetPK != false ? 1 : 0)},{vcolumnsStRow.TargetPKSequence},{(vcolumnsStRow.TargetIsNulls != false ? 1 : 0)},'{SqlLiteral(vcolumnsStRow.RowMetadata)}','{DSConstantArea.OwnerId}')");

                                        vt++;
                                        // After 181 rows (vt values 0 through 180), the statement
                                        // is closed with ";" and vt returns to 0, so the next
                                        // column starts a new INSERT header. This keeps each
                                        // VALUES list under SQL Server's 1000-row limit.
                                        if (vt > 180)
                                        {
                                            vt = 0;
                                            sbSQLStCol.Append(";");
                                        }
                                    }
                                    // The edit flag is cleared as soon as the rows are queued.
                                    vStatementRow.Work_UI_IsEditing = false;
                                }

                                // The Statement INSERT is split every 181 rows in the same way as
                                // the column INSERT.
                                if (vCountS > 180)
                                {
                                    vCountS = 0;
                                    sbSQLSt.Append(";");
                                }
                            }
                        }

                        // The id list for the column delete is refreshed only after some column
                        // rows have been queued. It then holds every statement visited so far,
                        // edited or not.
                        if (!string.IsNullOrEmpty(sbSQLStCol.ToString()))
                        {
                            LstStatementIdUpdated = StatementUpdated.ToString().TrimEnd(',');
                        }
                    }

                    if (!string.IsNullOrEmpty(LstStatementIdUpdated))
                    {
                        // Old column rows for these statements are deleted between the Statement
                        // insert and the column insert.
                        vSQLStatementUpdateObs = vSQLStatementUpdateObs +
                            $@"
                                        DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key  and 
                                                    [StatementID] IN ({LstStatementIdUpdated});";
                    }

                    //**Cleaning Garbages
                    var vSQLStatementSTDateNoCommitted = string.Empty;
                    // Order inside the composed text: new Statement rows, then the column delete,
                    // then the new column rows.
                    if (sbSQLSt.Length > 0)
                    {
                        vSQLStatementStCol.Append($@"
                                            {sbSQLSt};
                                            {vSQLStatementUpdateObs}
                                            {sbSQLStCol};");

                        // Versioning when new rows exist. Current rows that are unversioned, and
                        // rows whose key is in StatementId_Is_In, are first flagged
                        // ActiveDirtyOptimisticConcurrency. The new rows are inserted at -1, and
                        // then every row whose StatementID is in vLstStatementId is incremented: a
                        // new row goes from -1 to 0 and the previous current row from 0 to 1. Rows
                        // above NumberVersesRetained are deleted at the start.
                        vSQLStatementSTDateNoCommitted = $@"

                                     -- Erasing ghost lines and obsolete lines
                                     DELETE FROM [Statement] WITH (ROWLOCK)
                                                WHERE  
                                                    Entity_Key = @Entity_Key AND ({(string.IsNullOrEmpty(LstStatementIdActive) ? "" : @"(Isnull([VersionSequential], 0) = 0 AND
                                                            [Statement_Key] NOT IN(" + LstStatementIdActive + @")) OR")}
                                                         Isnull([VersionSequential],0) > {DSConstantArea.NumberVersesRetained})

                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        SET Status = {(int)EnumStatement.ActiveDirtyOptimisticConcurrency} 
                                            From [Statement] WITH (ROWLOCK, UPDLOCK) 
                                                WHERE [Status] = {(int)EnumStatement.Active} and 
                                                      ( Isnull([VersionSequential],0) = 0 or
                                                        [Statement_Key] IN ({StatementId_Is_In}));

                                     {vSQLStatementStCol} 

                                     Update [Statement] WITH (ROWLOCK, UPDLOCK)
                                        SET [StatementDate] = '{vNowStr}',
                                            [VersionSequential] = 0, 
                                            [Status] = {(int)EnumStatement.Active}
                                                From [Statement]  
                                                    WHERE [StatementDate] = '{Default.vEntity_Version}' and 
                                                        [Statement_Key] IN ({StatementId_Is_In})

                                     Update [Statement] WITH (ROWLOCK, UPDLOCK)
                                        SET [StatementDate] = '{vNowStr}',
                                            [VersionSequential] = 0, 
                                            [Status] = {(int)EnumStatement.Active}
                                                From [Statement]  
                                                    WHERE [Statement_Key] IN ({StatementId_Is_In})

                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        Set [VersionSequential] = Isnull([VersionSequential],0) + 1, 
                                              UpdatedAt = getdate()  
                                            From [Statement] 
                                                WHERE Entity_Key = @Entity_Key  and 
                                                    [StatementID] IN ({vLstStatementId});

                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        Set [VersionSequential] = Isnull([VersionSequential],0) + 1, 
                                              UpdatedAt = getdate()  
                                            From [Statement] 
                                                WHERE Entity_Key = @Entity_Key  and 
                                                    Isnull([VersionSequential],0) = 0 and  
                                                        [Status] = {(int)EnumStatement.ActiveDirtyOptimisticConcurrency};
                                ";
                    }
                    else
                    {
                        // Without new statement rows, statements dated with the loaded entity
                        // version, and any keys in StatementId_Is_In, are made current and active
                        // again with this save's timestamp.
                        vSQLStatementSTDateNoCommitted = $@"
                                    Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                        SET [StatementDate] = '{vNowStr}',[VersionSequential] = 0 , Status = {(int)EnumStatement.Active}
                                          From [Statement] WHERE Entity_Key = @Entity_Key AND [StatementDate] = '{Default.vEntity_Version}';";

                        if (!string.IsNullOrEmpty(StatementId_Is_In))
                        {
                            vSQLStatementSTDateNoCommitted += $@"
                                     Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                         Set [StatementDate] = '{vNowStr}',[VersionSequential] = 0 , Status = {(int)EnumStatement.Active}
                                           From [Statement] WHERE[Statement_Key] IN({StatementId_Is_In})";
                        }
                    }

                    // Job steps that point to statements in neither id list are removed; steps
                    // without a Statement_ID are kept.
                    vSQLStatementSTDateNoCommitted = vSQLStatementSTDateNoCommitted + $@"
                                     DELETE FROM [JobStep] WITH (ROWLOCK) 
                                            WHERE Entity_Key = @Entity_Key AND [Statement_ID] IS NOT NULL AND
                                                  [Statement_ID] NOT IN ({vLstStatementId},{StatementId_Not_In});";

                    // Split list into lines
                    List<string> vseparatedlist = DSMail.Email_list_UserMasters.ToString().Trim().Replace(",", ";").Split(';').ToList<string>();

                    if (Committype == 0)
                    {
                        // Entity-user links are deleted and rebuilt from the master list on every
                        // full save.
                        vSQLStatementSt.Append(@"                                 DELETE FROM [EntityUser] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key" + DSConstantArea.gAppCstLineSkip);
                        foreach (var vUserName in vseparatedlist)
                        {
                            // Empty entries, such as those from ";;" or a trailing separator, are
                            // skipped.
                            if (!string.IsNullOrEmpty(vUserName.ToString()))
                            {
                                // @DS_IDUSE is reset to 0 first, because in T-SQL a SELECT that
                                // finds no row leaves the variable unchanged. A 0 therefore means
                                // the user does not exist yet, and a User row is created.
                                vSQLStatementSt.Append($@"
                                         Set @DS_IDUSE = 0 
                                         SELECT @DS_IDUSE = [User_key] FROM [User] WHERE [UserName] =  '{vUserName.ToString().Trim().Replace("'", "''")}'
                                         If @DS_IDUSE = 0
                                         Begin
                                            INSERT INTO [User] ([UserName],[UserType],[Enabled],[DataWarehouse_Key],[Entity_Default])
                                               VALUES('{vUserName.ToString().Trim().Replace("'", "''")}',0,1,{Default.vUser_DataWarehouse_Key.ToString().Trim()},@Entity_Key)
                                            SELECT @DS_IDUSE = [User_key] FROM [User] WHERE [UserName] = '{vUserName.ToString().Trim().Replace("'", "''")}'
                                         End
                                         Else
                                            UPDATE [User] WITH (ROWLOCK, UPDLOCK)
                                                SET [Entity_Default] = @Entity_Key, UpdatedAt = getdate() WHERE [User_key] = @DS_IDUSE
                                         INSERT INTO [EntityUser] ([Entity_Key],[EntityID],[User_Key]) VALUES(@Entity_Key ,'{Default.vEntity_EntityID.ToString().Trim().Replace("'", "''")}', @DS_IDUSE )
                                        ");
                            }
                        }
                    }

                    //**Save Data
                    bool save_success = RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                            
                            Declare @Entity_Key int = {Default.vEntity_Key}, 
                                    @ProcessRunID BIGINT = {DSInstanceControl.DSProcessRunID},
                                    @DS_IDUSE int = 0, 
                                    @DS_UserName varchar(200) = '{DSMail.Email_list_UserMasters.ToString().Trim().Replace("'", "''")}'
                                    
                            BEGIN TRY
                            {vSQLStatementSTDateNoCommitted}
                            {vSQLStatementSt}        
                            END TRY
                            BEGIN CATCH
								IF @@TRANCOUNT > 0
                                  ROLLBACK TRANSACTION;

                                INSERT INTO 
                                {Default.vMetaDataSystem_zLog_ETLName} ([Entity_Key],[EntityID],User_Key,[RefreshRunID],ProcessRunID,[Desc],[ResultType],[DeviceUserName])  VALUES 
                                        (@Entity_Key,'{SqlLiteral(Default.vEntity_EntityID)}',{Default.vUser_Key},@RefreshRunID,@ProcessRunID, 'General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance.{DSConstantArea.gAppCstLineSkip} [' + RTRIM(CAST(ERROR_LINE() AS NVARCHAR(10))) + '] ' + ERROR_MESSAGE(), 50,'{SqlLiteral(Default.gAppEnv_DeviceUserName)}');
                                THROW;
                            END CATCH ", RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, logOn: RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                    RetryCommand_On: RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, paramsList: paramsList.ToArray(), SQLCommandTrim: false);

                    // The summary is logged whether or not the batch succeeded.
                    Default.DSUtilLog(vResultLog, "_", DSConstantArea.ETLExecutableName, 100, true, ComandLineAtive: DSConstantArea.ComandLineAtive);
                    if (!save_success)
                    {
                        Default.DSUtilLog(string.Format("[DS ERROR: 6001.{0}] - General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance.{1}{2}",
                                DSToolkitBase.LineNumber(1123), DSConstantArea.gAppCstLineSkip, vSQLStatementSt), "_", DSConstantArea.ETLExecutableName, 50, false);
                        Default.DSUtilLog(string.Format("[DS ERROR: 6001.{0}] - General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance.",
                                DSToolkitBase.LineNumber(1126)), "_", DSConstantArea.ETLExecutableName, 1, true, ComandLineAtive: true, OriginalApplication: true);
                        // A failed batch returns here, skipping the reload and the final unlock
                        // and watchdog steps.
                        return;
                    }
                    else
                    {
                        // A newly created entity also saves its parameters.
                        if (Default.gAppFlagNewEntity == 1) { RENBELIXParameters.SaveParameters(); }

                        // The active list is used for the reload unless vLstStatementId below is
                        // set, in which case it replaces it.
                        if (!string.IsNullOrEmpty(LstStatementIdActive) && LstStatementIdActive != "0")
                        {
                            LstStatementId = LstStatementIdActive;
                            Default.DSUtilLog(string.Format("[DS INFO: 6002.{0}] - Active statement(s) parsed: {1}.", DSToolkitBase.LineNumber(1138), LstStatementIdActive), "_", DSConstantArea.ETLExecutableName, 100, true, ComandLineAtive: DSConstantArea.ComandLineAtive);
                        }

                        if (!string.IsNullOrEmpty(vLstStatementId) && vLstStatementId != "0")
                        {
                            LstStatementId = vLstStatementId;
                            if (Committype == 2 && DSConstantArea.IsActiveInterface)
                            {
                                // Refresh requests run under a new instance only when no forced
                                // instance is set. The previous RunIDInstance_Old is restored
                                // afterwards.
                                if (string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Force) || DSInstanceControl.RunIDInstance_Force.Trim() == "0")
                                {
                                    string activeInstance = DSInstanceControl.RunIDInstance_Old;
                                    string newRunIDInstance = DSInstanceControl.NewInstance(true);
                                    var ret = DSInstanceControl.CreateInstance(true);
                                    DSInstanceControl.RunIDInstance_Old = newRunIDInstance;
                                    // A trailing "0" entry is added; it is counted in vCount, but
                                    // a device is looked up only for positive ids.
                                    vLstStatementId += ",0";
                                    List<string> vseparatedlistz = vLstStatementId.Split(',').ToList<string>();
                                    string lstList = "";
                                    int deviceIdBefore = 0;
                                    int deviceIdNow = 0;
                                    string vMessage = "";
                                    int vCount = 0;
                                    try
                                    {
                                        // Consecutive statements on the same device are grouped,
                                        // and a group is sent when the device changes. For
                                        // example, ids 5 and 6 on device 2 followed by 7 on device
                                        // 3 send "-vs 5,6" to device 2 when 7 is reached.
                                        foreach (var n in vseparatedlistz)
                                        {
                                            deviceIdNow = 0;
                                            if (!string.IsNullOrEmpty(n))
                                            {
                                                int ni = int.Parse(n);
                                                vCount++;
                                                if (ni > 0)
                                                {
                                                    deviceIdNow = Default.dicDataSource[Default.dicStatement[ni].vStatement_DataSource_Key].vDataSource_AgentDevice_Key;
                                                    // A device key of -1 means the master device.
                                                    if (deviceIdNow == -1) { deviceIdNow = global::ds.tools.lib.DSUtil.MasterDevicePK; }

                                                    if (deviceIdBefore == 0) { deviceIdBefore = deviceIdNow; }

                                                    // Frozen statements are skipped entirely, so they
                                                    // are neither refreshed nor sent to the device.
                                                    if (Default.dicStatement[ni].Work_Ctrl_isFreeze == 1) { continue; }
                                                    Default.IsDeviceHere(deviceIdNow, Default.vEntity_LocalExecution);
                                                }
                                            }

                                            if (vseparatedlistz.Count == vCount && string.IsNullOrEmpty(n) && n != "0")
                                            {
                                                lstList += string.IsNullOrEmpty(lstList) ? n : "," + n;
                                            }

                                            DSStatement statement = Default.dicStatement[int.Parse(n)];
                                            // For a view statement, the view is created or altered
                                            // in the warehouse from its SQL. The view's modify
                                            // date is then read in yyyyMMddHHmmss form and stored
                                            // in memory and on the current version row.
                                            if (statement.vStatement_ObjectType == (byte)EnumObjectType.View)
                                            {
                                                StringBuilder vlstView = new StringBuilder();
                                                vlstView.Clear();
                                                vlstView.AppendLine("CREATE OR ALTER VIEW ");
                                                vlstView.Append(statement.vStatement_Name_Statement);
                                                vlstView.AppendLine(" AS ");
                                                vlstView.Append(statement.vStatement_SQLStatement);
                                                vlstView.AppendLine(";GO;");
                                                if (RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemote(vlstView.ToString(), RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                        RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.NewInstance_On, RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.LogOn,
                                                        RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On, RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_On, null).Status)
                                                {
                                                    vlstView.Clear();
                                                    vlstView.Append(@"SELECT 
                                            FORMAT(COALESCE(t.modify_date, GETDATE()), 'yyyyMMddHHmmss') AS modify_date
									        FROM sys.views t
											inner join sys.schemas s on s.schema_id=t.schema_id
                                            WHERE s.name = '" + SqlLiteral(statement.vStatement_DsSchemaName) + "' AND t.name = '" + SqlLiteral(statement.vStatement_Name_Statement) + "'");
                                                    string lret = RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemoteScalar_Obj(vlstView.ToString()).ToString();
                                                    if (!string.IsNullOrEmpty(lret))
                                                    {
                                                        statement.vStatement_UpdatedAtDW = lret;
                                                        statement.Work_UI_IsEditing = true;
                                                        RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                                                                        UPDATE [Statement] 
                                                                            SET [UpdatedAtDW] = '" + lret + @"' 
                                                                        WHERE 
                                                                            [StatementID] = '" + n + @"' AND [VersionSequential] = 0 AND 
                                                                            Entity_Key = " + Default.vEntity_Key);
                                                    }
                                                    if (string.IsNullOrEmpty(lret))
                                                    {
                                                        statement.vStatement_UpdatedAtDW = lret;
                                                        statement.Work_UI_IsEditing = true;
                                                    }
                                                }
                                            }

                                            // A group is flushed to the previous device when the
                                            // device changes or when the last entry has been
                                            // reached.
                                            if (!string.IsNullOrEmpty(lstList))
                                            {
                                                if (deviceIdNow != deviceIdBefore || vseparatedlistz.Count == vCount)
                                                {

                                                    vMessage = "-vs " + lstList;
                                                    DSSocket.StartProtocol(ret, true, (int)EnumProtocol.Refresh, (int)EnumAppType.Full_Refresh, (int)EnumAppType.ApiEndSession, (int)EnumAppType.Null,
                                                                           (int)EnumAppType.ApiEndSession, (int)EnumAppType.Null, deviceIdBefore,
                                                                           "", vMessage.ToString(), "-e " + Default.vEntity_EntityID.ToString());
                                                    lstList = "";
                                                    deviceIdBefore = deviceIdNow;
                                                }
                                            }

                                            // The current id starts or extends the next group
                                            // after any flush.
                                            lstList += string.IsNullOrEmpty(lstList) ? n : "," + n;
                                        }
                                    }
                                    catch (Exception exRefresh)
                                    {
                                        // A failure stops further grouping, but the finally block
                                        // below still sends the pending group.
                                        Default.DSUtilLog("Refresh request failure: " + exRefresh.Message + DSConstantArea.gAppCstLineSkip + vLstStatementId,
                                                          Default.GetExceptionInformation(exRefresh), DSConstantArea.ETLExecutableName, 50, false);
                                    }
                                    finally
                                    {
                                        // The same flush rule as in the loop sends whatever group
                                        // remains after the loop or after an exception.
                                        if (!string.IsNullOrEmpty(lstList))
                                        {
                                            if (deviceIdNow != deviceIdBefore || vseparatedlistz.Count == vCount)
                                            {
                                                vMessage = "-vs " + lstList;
                                                DSSocket.StartProtocol(ret, true, (int)EnumProtocol.Refresh, (int)EnumAppType.Full_Refresh, (int)EnumAppType.ApiEndSession, (int)EnumAppType.Null,
                                                                        (int)EnumAppType.ApiEndSession, (int)EnumAppType.Null, deviceIdBefore,
                                                                        "", vMessage.ToString(), "-e " + Default.vEntity_EntityID.ToString());
                                                lstList = "";
                                                deviceIdBefore = deviceIdNow;
                                            }
                                        }
                                    }
                                    DSInstanceControl.RunIDInstance_Old = activeInstance;
                                    DSInstanceControl.RunIDInstance_Force = string.Empty;
                                }
                            }

                            // The saved statements and their columns are read back into memory
                            // over a fresh connection. A CommandTimeout of 0 removes the time
                            // limit.
                            if (!string.IsNullOrEmpty(LstStatementId))
                            {
                                using (SqlConnection c = new SqlConnection(RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                                {
                                    c.Open();
                                    using (SqlCommand cmd = new SqlCommand("", c) { CommandTimeout = 0 })
                                    {
                                        FillDictionaryStatement(cmd);
                                        RecoverStatementColumnsByStatementId(LstStatementId);
                                    }
                                }

                                // The list is cleared so that a later call does not reload these
                                // statements again.
                                LstStatementId = "";
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    // The error log includes the composed statement and column script. The inner
                    // try lets a failure while logging be reported under its own error code.
                    try
                    {
                        Default.DSUtilLog("[DS ERROR: 6002." + DSToolkitBase.LineNumber(1337) + "] - " + e1.Message + DSConstantArea.gAppCstLineSkip + vSQLStatementStCol,
                                                                               Default.GetExceptionInformation(e1), DSConstantArea.ETLExecutableName, 50, false);

                        Default.DSUtilLog("[DS ERROR: 6002." + DSToolkitBase.LineNumber(1338) +
                                          "] - General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance.",
                                          "_", DSConstantArea.ETLExecutableName, 1, true, ComandLineAtive: true, OriginalApplication: true);
                        return;
                    }
                    catch (Exception e2)
                    {
                        Default.DSUtilLog("[DS ERROR: 6003." + DSToolkitBase.LineNumber(1344) + "] - " + e2.Message + DSConstantArea.gAppCstLineSkip + vSQLStatementStCol,
                                                                               Default.GetExceptionInformation(e2), DSConstantArea.ETLExecutableName, 50, false);

                        Default.DSUtilLog("[DS ERROR: 6003." + DSToolkitBase.LineNumber(1345) +
                                          "] - General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance.",
                                          "_", DSConstantArea.ETLExecutableName, 1, true, ComandLineAtive: true, OriginalApplication: true);
                    }
                }
            }

            //finish
            Default.User_UnLock(Default.vEntity_Key);
            // These final steps run on every path that leaves the using block without returning:
            // the entity is unlocked, pages are reloaded and the watchdog is switched back on.
            Default.GetDTPages();
            if (global::ds.tools.lib.DSLog.bDebug_on)
            {
                Default.DSUtilLog(string.Format("ETL+ Turned on the debug engine Level({0}).",
                        DSConstantArea.Active_Debug_Level), "", "Administrator login PelvoTor", 80, true, global::ds.tools.lib.DSLog.bDebug_on);
            }

            if (!DSInstanceControl.WatchDog_Enabled)
            {
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            return;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a T-SQL string literal; for example,
        /// O'Brien becomes O''Brien. A null value becomes an empty string.
        /// </summary>
        private static string SqlLiteral(object value)
        {
            return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
        }
    }
}
