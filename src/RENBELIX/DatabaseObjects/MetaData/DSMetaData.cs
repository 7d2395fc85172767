/*
 * Saves the in-memory entity definition to the metadata database: the entity row, its datasources,
 * every edited statement with its columns, and the master-user links. Save first checks that the
 * database can be reached and fills in missing defaults. It then calls ListStatements to split
 * statements into modified and unmodified sets and builds one T-SQL script: versioning updates,
 * statement and column inserts, datasource updates from BuildDataSourceUpdateScript, and user
 * rows. It sends that script in a single call inside TRY/CATCH. On success it can create views in
 * the warehouse and reloads the statement dictionary through the shared LstStatementId field.
 * SqlText and SqlLiteral double quotes for the literals embedded in these scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    internal partial class DSMetaData
    {


        /// <summary>
        /// Committype selects how much is written. With 0, datasource updates and the EntityUser
        /// rewrite are added to the script. With 2 and an active interface, saved view statements
        /// are created in the warehouse after the commit. Statement and column rows are written for
        /// every value. Every early return inside this method skips the unlock, the page refresh
        /// and the watchdog restart at its end.
        /// </summary>
        public static void Save(int Committype = 0)
        {
            DSTimers.GTurnOffBuildColumnsList();

            // A non-empty block marker stops the save before anything is logged or written. This
            // also means the entity is not unlocked at the end.
            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock)) return;

            string sDataSourceScript = string.Empty;

            Default.DSUtilLog("   Save Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() + ")"
                        , "Instance : " + DSInstanceControl.RunIDInstance_Old.Trim() + " PID :" + DSConstantArea.EnvrmProcessID, Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);

            // This connection only checks that the metadata database can be reached. The save
            // script itself is sent later through MainConnector.MetaDataSystem.ExecuteNonQuery.
            using (var sqlConn = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    sqlConn.Open();
                    MainConnector.MetaDataSystem.ConnectionFailure = false;
                }
                catch (Exception ex)
                {
                    // ConnectionFailure limits the N406 error to one log entry per outage. It
                    // stays true until a later Open succeeds and resets it.
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: N406]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ex.Message
                            , Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        MainConnector.MetaDataSystem.ConnectionFailure = true;
                    }
                    return;
                }

                // One millisecond-precision stamp is shared by the Entity update, every inserted
                // Statement row and the versioning updates. The date comparisons in the script can
                // therefore pick out exactly the rows written by this save.
                string DSSaveAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                StringBuilder sbDML = new StringBuilder();
                StringBuilder sbSQL = new StringBuilder();
                StringBuilder sbSQL2 = new StringBuilder();

                // sLogSource collects a per-datasource and per-table summary during the loops. It
                // is written once after the script runs, whatever the result.
                string sLogSource = string.Format("{0}, Entity saved: {1}, {2} Tables:", DSSecurity.User_UserName, Default.vEntity_Name_Entity, Default.dicStatement.Count());

                // The user watchdog is switched off for the length of the save and switched back
                // on only at the very end of the method.
                if (DSInstanceControl.CTL_UI_WDogEnabled) DSTimers.AsyncUICntrlUserWatchDog_Off();

                try
                {
                    try
                    {
                        // In admin mode, when the selected entity appears in the licence name
                        // list, its name and token are blanked at the same index. One empty entry
                        // is then removed from each list, so names and tokens stay paired by
                        // position before the parameters are saved.
                        if (Default.DSADMMODE && !string.IsNullOrEmpty(DSSecurity.AL_Licenced_Name.ToString()) && DSSecurity.AL_Licenced_Name.IndexOf(DSSecurity.User_Select_Entity_Id.ToString()) >= 0)
                        {
                            var licensedIndex = DSSecurity.AL_Licenced_Name.IndexOf(DSSecurity.User_Select_Entity_Id.ToString());
                            DSSecurity.AL_Licenced_Name[licensedIndex] = DSSecurity.AL_Licenced_Token[licensedIndex] = string.Empty;
                            DSSecurity.AL_Licenced_Token.Remove("");
                            DSSecurity.AL_Licenced_Name.Remove("");

                            DSCParameters.SaveParameters();
                        }

                        // These defaults must be in place before the script is built. int.Parse of
                        // the warehouse key in the user section and of vEntity_Key for
                        // @bEntity_Key would throw on an empty string.
                        if (string.IsNullOrEmpty(Default.vUser_DataWarehouse_Key))
                            Default.vUser_DataWarehouse_Key = "1";

                        if (string.IsNullOrEmpty(Default.vEntity_Key))
                            Default.vEntity_Key = Default.NewEntityKey();

                        if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                            Default.ActivateDataWarehouse();

                        if (!Default.dicDataSource.ContainsKey(1))
                            Default.AssignVirtualDw();

                        // Text values are quoted inline, with single quotes doubled. @DS_UserName
                        // and @Entity_Key are declared at the top of the final script. Both
                        // [0_EntityID] and SetColumnEntityId take the Activate_ColumnEntityId
                        // flag, and booleans become 1 or 0. int.Parse of vUser_Key throws on a
                        // non-numeric key, which lands in the 6002 catch.
                        sbSQL.Append(string.Format(@"
                                        UPDATE [Entity] 
                                            SET [Name_Entity] = '{0}',[EntityID] = '{1}' ,[URL] = '{2}',
                                                            [SourceSystem]  = '{3}' ,[EntityEmailUsername] = @DS_UserName ,[EmailNotificationSubject]  = '{4}' ,
                                                            [Enabled] = 1  ,[StatementDate] = '{5}',[Phone] = '{6}' ,[EmailNotification] = '{7}' ,
                                                            EmailNotificationType = {8}, 
                                                            UpdatedAt = getdate(),Page_ETL_SavedAt = getdate(),Page_ETL_EditingUser = {9}, 
                                                            DebugLevel = {10},[0_EntityID] = {11}, 
                                                            SetTruncateTable = {12}, SetColumnEntityId = {13},  SetColumnUnionId = {14}, 
                                                            SetColumnTransformedId = {15}, SetTableTransformed = {16}
                                                WHERE Entity_Key = @Entity_Key {17}"
                                                    , Default.vEntity_Name_Entity.ToString().Trim().Replace("'", "''")
                                                    , Default.vEntity_EntityID.ToString().Trim().Replace("'", "''")
                                                    , Default.vEntity_URL.ToString().Trim().Replace("'", "''")
                                                    , Default.vEntity_SourceSystem.ToString().Trim().Replace("'", "''")
                                                    , DSMail.NotificationSubject.ToString().Trim().Replace("'", "''")
                                                    , DSSaveAt
                                                    , Default.vEntity_Phone.ToString().Trim().Replace("'", "''")
                                                    , DSMail.Email_List_Notification.ToString().Trim().Replace("'", "''")
                                                    , DSMail.NotificationType
                                                    , int.Parse(Default.vUser_Key.Trim())
                                                    , DSConstantArea.Active_Debug_Level
                                                    , DSConstantArea.Activate_ColumnEntityId ? "1" : "0"
                                                    , DSConstantArea.TruncateTable_on ? "1" : "0"
                                                    , DSConstantArea.Activate_ColumnEntityId ? "1" : "0"
                                                    , DSConstantArea.Activate_ColumnUnionId ? "1" : "0"
                                                    , DSConstantArea.Activate_ColumnTransformedId ? "1" : "0"
                                                    , DSConstantArea.Activate_TableTransformed ? "1" : "0"
                                                    , DSConstantArea.gAppCstLineSkip
                                                    ));

                        // sbSQL2 holds the multi-row INSERT INTO [Statement] text, and
                        // sbSQLColumns holds the matching INSERT INTO [StatementColumn] text. A
                        // header is written only at the start of each chunk of rows.
                        sbSQL2 = new StringBuilder();
                        StringBuilder sbSQLColumns = new StringBuilder();
                        string sSQlCommand = string.Empty;

                        string sInitSWrite = @"
                                    INSERT INTO [Statement] ([Entity_Key],[StatementID],[Name_Statement],[StatementDate],[LoadType],[LoadPKColumns],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],
                                        [Enabled],[Status],[StatementType],[DataSource_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName],[StructuralModification],[VersionSequential],[isFreeze],[TargetTableName],
                                        [TargetSchemaName],[TagIn],[Tag],[RowMetadata],[LineOwnerID],[TotalRowCount],[LastDataRefreshAt],[ObjectType],[SQLStatement]) VALUES";

                        string sInitTWrite = @"
                                    INSERT INTO [StatementColumn] ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],[SourceType],SourceTypeMirrored,[SourcePK],[SourcePKSequence],[TempType],[TempForceVMax],
                                        [TransformSQL],Load_ReplaceFilter,Load_UpsertFilter,[Load_FilterValue],[Load_FilterOperator],[TargetColumnName],[TargetType],[TargetPK],[TargetPKSequence],[TargetIsNulls], [RowMetadata],[LineOwnerID]) VALUES";

                        int iCnt_Statement = 0;
                        int iCnt_StatementColumn = 0;
                        int iCnt_StatementCount = 0;

                        string modifiedStatements = "";
                        string unmodifiedStatements = "";
                        string unmodifiedStatementsPK = "";
                        // This has to run before the loop below, because the loop clears
                        // Work_UI_IsEditing. Afterwards the flags could no longer tell which
                        // statements were modified in this save.
                        ListStatements(out modifiedStatements, out unmodifiedStatements, out unmodifiedStatementsPK);

                        // "0" stands in for an empty group, so every IN (...) list built from
                        // these strings stays valid T-SQL. An empty IN () would be a syntax error.
                        if (string.IsNullOrEmpty(modifiedStatements)) modifiedStatements = "0";
                        if (string.IsNullOrEmpty(unmodifiedStatements)) unmodifiedStatements = "0";
                        if (string.IsNullOrEmpty(unmodifiedStatementsPK)) unmodifiedStatementsPK = "0";

                        foreach (KeyValuePair<int, DSDatasource> actualDS in Default.dicDataSource)
                        {
                            var datasource = actualDS.Value;

                            // A missing datasource aborts the whole save before anything has been
                            // sent to the database.
                            if (datasource == null || datasource.vDataSource_Key != datasource.vDataSource_Key)
                            {
                                Default.DSUtilLog($"[DS ERROR: 1482] Unexpected failure to allocate the current datasource ID({datasource.vDataSource_Key}){DSConstantArea.gAppCstLineSkip}"
                                , DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                                return;
                            }

                            string sDWCommit_DataTypename = string.Empty; string sDWCommit_DsSourceName = string.Empty;
                            // SetTypeAndSourceName replaces the datasource object with its return
                            // value. It also yields the type name and display name used by the
                            // DataSource update and the log line.
                            datasource = SetTypeAndSourceName(datasource, out sDWCommit_DataTypename, out sDWCommit_DsSourceName);

                            if (sDWCommit_DsSourceName == null) sDWCommit_DsSourceName = string.Empty;

                            // Append log
                            sLogSource += $"{DSConstantArea.gAppCstLineSkip}\t\t\t\t\t\t\t\t   -   {sDWCommit_DsSourceName}, {Default.dicStatement.Where(s => s.Value.vStatement_DataSource_Key == datasource.vDataSource_Key).Count()} Tables.";

                            // Only commit type 0 rewrites datasources, and warehouse datasources
                            // (vDataSource_isDW) are never updated here.
                            if (Committype == 0)
                            {
                                if (datasource.vDataSource_isDW == false)
                                {
                                    // Update Datasource
                                    sDataSourceScript = BuildDataSourceUpdateScript(datasource, sDWCommit_DataTypename, sDWCommit_DsSourceName);                                
                                    sbSQL.Append(sDataSourceScript + DSConstantArea.gAppCstLineSkip);
                                }
                            }

                            sDataSourceScript = string.Empty;

                            Default.gAppFlagSndReg = true;
                            // The query keeps only statements of the current datasource that are
                            // flagged as edited. Untouched statements produce no Statement or
                            // column rows and are handled by the versioning updates instead.
                            if (Default.dicStatement.Count > 0)
                            {
                                // Modified tables of the current datasource
                                foreach (KeyValuePair<int, DSStatement> dicSDS in (from s in Default.dicStatement where s.Value.vStatement_DataSource_Key == datasource.vDataSource_Key && s.Value.Work_UI_IsEditing select s))
                                {
                                    iCnt_StatementCount++;

                                    DSStatement drEach = dicSDS.Value;

                                    // A source table or schema name longer than 100 characters
                                    // clears both names. SetTableName below then sees an empty
                                    // table name and sets it again.
                                    if (drEach.vStatement_DsTableName != null && drEach.vStatement_DsTableName.Length > 100
                                        || (drEach.vStatement_DsSchemaName != null && drEach.vStatement_DsSchemaName.Length > 100))
                                    {
                                        drEach.vStatement_DsTableName = drEach.vStatement_DsSchemaName = string.Empty;
                                        drEach.Work_UI_IsEditing = true;
                                    }

                                    // When a single active filter column is set, the replace and
                                    // upsert filters take it over if they are blank. For example,
                                    // an active filter "ModifiedAt" with no replace or upsert
                                    // filter leaves all three equal to "ModifiedAt".
                                    if (!string.IsNullOrEmpty(drEach.ActiveFilterColumnsName))
                                    {
                                        if (string.IsNullOrEmpty(drEach.ReplaceFilterColumnsName))
                                            drEach.ReplaceFilterColumnsName = drEach.ActiveFilterColumnsName;

                                        if (string.IsNullOrEmpty(drEach.UpsertFilterColumnsName))
                                            drEach.UpsertFilterColumnsName = drEach.ActiveFilterColumnsName;

                                    }

                                    // Null filter names become empty strings. The INSERT arguments
                                    // below call Trim on them, which would throw on null.
                                    if (string.IsNullOrEmpty(drEach.ActiveFilterColumnsName))
                                        drEach.ActiveFilterColumnsName = string.Empty;

                                    if (string.IsNullOrEmpty(drEach.ReplaceFilterColumnsName))
                                        drEach.ReplaceFilterColumnsName = string.Empty;

                                    if (string.IsNullOrEmpty(drEach.UpsertFilterColumnsName))
                                        drEach.UpsertFilterColumnsName = string.Empty;

                                    if (string.IsNullOrEmpty(drEach.vStatement_DsTableName))
                                        DSCMapping.SetTableName(drEach);

                                    // Only modified tables
                                    if (drEach.Work_UI_IsEditing)
                                        sLogSource += DSConstantArea.gAppCstLineSkip + "\t\t\t\t\t\t\t\t          Table saved: " + Default.dicDataSource[drEach.vStatement_DataSource_Key].vDataSource_Out_Schema + "." + drEach.vStatement_Name_Statement;

                                    #region TABLE TRANSFER
                                    // Existing warehouse tables are moved between schemas only
                                    // outside multi-tenant mode, and only when some target schema
                                    // is known.
                                    if (!DSDataWarehouse.MultiTenant)
                                    {
                                        if (!string.IsNullOrEmpty(drEach.TargetSchemaName) || !string.IsNullOrEmpty(drEach.Work_TargetSchemaName))
                                        {
                                            // The forced run instance is swapped for a fresh one
                                            // while the remote schema move runs. It is restored
                                            // after the move.
                                            string sRunIDInstance_Force = DSInstanceControl.RunIDInstance_Force;
                                            DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance();

                                            // Missing target names are filled from the statement
                                            // name and from the datasource output schema. A blank
                                            // working schema is copied from the target schema, so
                                            // no move takes place.
                                            if (string.IsNullOrEmpty(drEach.TargetTableName))
                                                drEach.TargetTableName = drEach.vStatement_Name_Statement;

                                            if (string.IsNullOrEmpty(drEach.TargetSchemaName))
                                                drEach.TargetSchemaName = Default.dicDataSource[drEach.vStatement_DataSource_Key].vDataSource_Out_Schema;

                                            if (string.IsNullOrEmpty(drEach.Work_TargetSchemaName))
                                                drEach.Work_TargetSchemaName = drEach.TargetSchemaName;

                                            // The comparison ignores case, so "Sales" against
                                            // "sales" moves nothing. Only a real name change
                                            // reaches the remote script.
                                            if (drEach.TargetSchemaName.ToLower() != drEach.Work_TargetSchemaName.ToLower())
                                            {
                                                string oldSchema = drEach.TargetSchemaName;
                                                string newSchema = drEach.Work_TargetSchemaName;

                                                DSInstanceControl.CTL_UI_WDogNotify = @"Schema exchange [" + oldSchema + "].[" + drEach.TargetTableName + "] - > [" + newSchema + "].[" + drEach.TargetTableName + "]";

                                                // The batch first creates the new schema when it is
                                                // missing, unless the target is dbo. The batch-end
                                                // marker separates that step from the moves, which
                                                // transfer both the main table and its
                                                // "_InvalidData" companion. A timeout of 2500 is
                                                // passed.
                                                if (MainConnector.DataWarehouse.ExecuteNonQuery((newSchema.ToLower().Equals("dbo") ? ""
                                                        : @"IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(newSchema), false) + @"')  
                                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(newSchema, false) + @"] AUTHORIZATION[dbo]');
                                                    " + DSConstantArea.MarksEndBatchBlocks + @" ")
                                                        + $@"
                                                    {DSDataWarehouse.MovetableSchema(newSchema, oldSchema, drEach.TargetTableName)} 
                                                    {DSConstantArea.MarksEndBatchBlocks}
                                                    {DSDataWarehouse.MovetableSchema(newSchema, oldSchema, drEach.TargetTableName + "_InvalidData")}"
                                                        , 2500, false, false))
                                                {
                                                    // Only a successful move records the new schema. On
                                                    // failure TargetSchemaName keeps the old value, and
                                                    // the working value is discarded a few lines below.
                                                    drEach.Work_TargetSchemaName = drEach.TargetSchemaName = newSchema;
                                                    Default.DSUtilLog($@"Remote process Completed Success!({DSToolkitBase.LineNumber(623)})", "", Default.gAppCnstETLProdNam, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                                                }
                                                else
                                                {
                                                    Default.DSUtilLog($@"Remote process General failure!({DSToolkitBase.LineNumber(626)})", RefreshControl.ComandResult, Default.gAppCnstETLProdNam, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                                                }

                                                Default.DSUtilLog(DSSecurity.User_UserName + ",Table modified: " + drEach.TargetTableName + " - Transferring from '" + oldSchema + "' to '" + newSchema + "' schema.", "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                                            }

                                            // After the transfer step the working schema is always
                                            // emptied. On the next save it is filled again from
                                            // TargetSchemaName unless the user has changed it.
                                            drEach.Work_TargetSchemaName = string.Empty;
                                            DSInstanceControl.RunIDInstance_Force = sRunIDInstance_Force;
                                        }
                                    }
                                    #endregion

                                    // The row's positional values are fixed in the SQL:
                                    // LoadFunction NULL, LoadOperator '', Enabled 1, Status 0,
                                    // EditingUser_Key NULL, VersionSequential -1 and TagIn 1.
                                    // VersionSequential -1 marks a row written by this save. The
                                    // later "+1" on modified statement IDs makes it 0, the live
                                    // version. The header appears on the first row of each chunk,
                                    // and later rows are joined with commas.
                                    sbSQL2.Append(string.Format(@"{0}                                            (@Entity_Key, {1}, '{2}','{3}',{4},'{5}','{6}','{7}','{8}',NULL,'','{9}', 
                                            1 ,0,{10},{11},NULL,{12},{13},{14},
                                            {15},
                                            {16},
                                            -1,
                                            {17},
                                            {18},
                                            {19},1,'{20}','{21}','{22}',{23},'{24}',{25},
                                            '{26}')"
                                            , iCnt_Statement == 0 || sbSQL2.Length == 0 ? DSConstantArea.gAppCstLineSkip + "                                            " + sInitSWrite + DSConstantArea.gAppCstLineSkip : "," + DSConstantArea.gAppCstLineSkip
                                            , drEach.vStatement_ID.ToString().Trim()
                                            , DSToolkitBase.DSQuotMarks(drEach.vStatement_Name_Statement.Trim())
                                            , DSSaveAt
                                            , drEach.vStatement_LoadType.ToString().Trim()
                                            , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(drEach.vStatement_LoadPKColumns.Trim()), false)
                                            , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(drEach.ActiveFilterColumnsName.Trim()), false)
                                            , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(drEach.ReplaceFilterColumnsName.Trim()), false)
                                            , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(drEach.UpsertFilterColumnsName.Trim()), false)
                                            , DSToolkitBase.DSQuotMarks(drEach.LoadConstantDelta.ToString().Trim().Trim())
                                            , drEach.vStatement_StatementType.ToString().Trim()
                                            , drEach.vStatement_DataSource_Key.ToString().Trim()
                                            , int.Parse(Default.vUser_Key.ToString().Trim())
                                            , string.IsNullOrEmpty(drEach.vStatement_SourceTargetColumns) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(drEach.vStatement_SourceTargetColumns.Trim()) + "'"
                                            , string.IsNullOrEmpty(drEach.vStatement_DsTableName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(drEach.vStatement_DsTableName.Trim()) + "'"
                                            , string.IsNullOrEmpty(drEach.vStatement_DsSchemaName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(drEach.vStatement_DsSchemaName.Trim()) + "'"
                                            , drEach.Work_UI_IsStructModify ? "1" : "NULL"
                                            , drEach.Work_Ctrl_isFreeze
                                            , string.IsNullOrEmpty(drEach.TargetTableName) ? "'" + DSToolkitBase.DSQuotMarks(drEach.vStatement_Name_Statement.Trim()) + "'" : "'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(drEach.TargetTableName, false)) + "'"
                                            , string.IsNullOrEmpty(drEach.TargetSchemaName) ? "NULL" : "'" + DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(drEach.TargetSchemaName, false)) + "'"
                                            , SqlText(drEach.vStatement_Tag)
                                            , SqlText(drEach.vStatement_RowMetadata)
                                            , SqlText(DSConstantArea.OwnerId)
                                            , drEach.Work_TotalRowCount
                                            , SqlText(drEach.LastDataRefreshAt)
                                            , drEach.vStatement_ObjectType
                                            , DSToolkitBase.DSQuotMarks(drEach.vStatement_SQLStatement.Trim())
                                            ));

                                    #region ++++++++++++++ Columns ++++++++++++++++

                                    // Columns are numbered from 1 within each statement, so their
                                    // position in vStamentColumnsList becomes the ColumnID.
                                    // iCnt_Statement counts rows in the current Statement INSERT
                                    // chunk.
                                    int iTweak_LogSBColumns = 0;
                                    iCnt_Statement++;

                                    if (drEach.Work_UI_IsEditing)
                                    {
                                        // Target key sequences are rebuilt before the columns are
                                        // written, so TargetPKSequence is current in every row.
                                        DSCMapping.BuildTargetPKSequence(drEach);

                                        // Columns
                                        foreach (DSStatementColumns fieldsW in drEach.vStamentColumnsList)
                                        {
                                            iTweak_LogSBColumns++;

                                            if (string.IsNullOrEmpty(fieldsW.TransformSQL))
                                                fieldsW.TransformSQL = string.Empty;

                                            // The mirrored type is derived from a valid source
                                            // type. Otherwise it is recomputed from the target
                                            // type only when it currently holds "C".
                                            if (DSCMapping.ThisTypeValid(fieldsW.SourceType))
                                                fieldsW.SourceTypeMirrored = DSCMapping.GetBasicFormat(fieldsW.SourceType);
                                            else
                                                if (fieldsW.SourceTypeMirrored == "C")
                                                fieldsW.SourceTypeMirrored = DSCMapping.GetBasicFormat(fieldsW.TargetType);

                                            // The unadjusted target type is captured here, before
                                            // AjustColumnType rewrites TargetType on the next
                                            // line.
                                            if (string.IsNullOrEmpty(fieldsW.TargetTypeConvertToAlterTBL))
                                                fieldsW.TargetTypeConvertToAlterTBL = fieldsW.TargetType;

                                            fieldsW.TargetType = DSCMapping.AjustColumnType(fieldsW.TargetType);
                                            fieldsW.Temp_Tbl_Type = DSCMapping.AjustColumnType(fieldsW.Temp_Tbl_Type);

                                            if (string.IsNullOrEmpty(fieldsW.TargetTypeConvertToAlterTBL))
                                                fieldsW.TargetTypeConvertToAlterTBL = DSCMapping.AjustColumnType(fieldsW.TargetTypeConvertToAlterTBL);

                                            if (string.IsNullOrEmpty(fieldsW.Load_FilterValue))
                                                fieldsW.Load_FilterValue = string.Empty;

                                            if (string.IsNullOrEmpty(fieldsW.Load_FilterOperator))
                                                fieldsW.Load_FilterOperator = string.Empty;

                                            // A TransformSQL that contains this exact fragment is
                                            // cleared before it is stored.
                                            if (fieldsW.TransformSQL.Contains("Char(max)), max"))
                                                fieldsW.TransformSQL = string.Empty;

                                            // The numbered trailing comments match the format
                                            // placeholders. Flags are written as 1 or 0.
                                            // Load_ReplaceFilter, Load_UpsertFilter and the PK
                                            // sequences are inserted unquoted.
                                            sbSQLColumns.Append(string.Format(@"{0}                                                (@Entity_Key,{1},{2},'{3}','{4}','{5}',{6},{7},'{8}',{9},
                                                '{10}',{11},{12},'{13}','{14}','{15}','{16}',{17},{18},{19},'{20}','{21}')"
                                                  , iCnt_StatementColumn == 0 ? DSConstantArea.gAppCstLineSkip + "                                            " + sInitTWrite + DSConstantArea.gAppCstLineSkip : "," + DSConstantArea.gAppCstLineSkip
                                                  , drEach.vStatement_ID.ToString().Trim() // 1
                                                  , iTweak_LogSBColumns // 2
                                                  , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(fieldsW.SourceColumnName), false) // 3
                                                  , SqlText(fieldsW.SourceType.ToLower()) //4
                                                  , SqlText(fieldsW.SourceTypeMirrored) // 5
                                                  , (fieldsW.SourcePK ? 1 : 0) //6
                                                  , fieldsW.SourcePKSequence //7
                                                  , SqlText(fieldsW.Temp_Tbl_Type.ToLower()) // 8
                                                  , (fieldsW.Temp_Tbl_ForceVMax ? 1 : 0) // 9
                                                  , DSToolkitBase.DSQuotMarks(fieldsW.TransformSQL) // 10
                                                  , fieldsW.Load_ReplaceFilter // 11
                                                  , fieldsW.Load_UpsertFilter // 12
                                                  , DSToolkitBase.DSQuotMarks(fieldsW.Load_FilterValue) // 13
                                                  , DSToolkitBase.DSQuotMarks(fieldsW.Load_FilterOperator) // 14                                     
                                                  , DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(fieldsW.TargetColumnName), false) // 15
                                                  , SqlText(fieldsW.TargetType.ToLower()) // 16
                                                  , (fieldsW.TargetPK ? 1 : 0) // 17
                                                  , fieldsW.TargetPKSequence // 18
                                                  , (fieldsW.TargetIsNulls ? 1 : 0) // 19
                                                  , SqlText(fieldsW.RowMetadata) //,20
                                                  , SqlText(DSConstantArea.OwnerId) // 21
                                                  ));
                                            iCnt_StatementColumn++;
                                            // The counter resets after 181 rows and a semicolon
                                            // ends that INSERT. The next row sees a zero count and
                                            // opens a new INSERT header. For example, 400 columns
                                            // give INSERTs of 181, 181 and 38 rows.
                                            if (iCnt_StatementColumn > 180) // SQl-Server maximum insert lines.
                                            {
                                                iCnt_StatementColumn = 0;
                                                sbSQLColumns.Append(";");
                                            }
                                        }
                                        // The edit flag is cleared once the statement's columns
                                        // are queued. A later save treats the statement as
                                        // unmodified unless it is edited again or the view step
                                        // below marks it again.
                                        drEach.Work_UI_IsEditing = false;
                                    }

                                    #endregion

                                    // Statement rows are chunked in the same way, 181 per INSERT.
                                    // The header test also checks for an empty builder for the
                                    // very first row.
                                    if (iCnt_Statement > 180) // SQl-Server maximum insert lines.
                                    {
                                        iCnt_Statement = 0;
                                        sbSQL2.Append(";");
                                    }
                                }
                            }
                        }

                        // All existing columns of the modified statement IDs are deleted. This
                        // runs between the statement insert and the column insert, so each
                        // modified statement's columns are replaced as a whole.
                        if (!string.IsNullOrEmpty(modifiedStatements))
                        {
                            sSQlCommand += $@"
                                    DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key  and 
                                                [StatementID] IN ({modifiedStatements});";
                        }

                        // Flags updated tables
                        string sSQlCommand_DML = string.Empty;
                        // A non-empty sbSQL2 means at least one edited statement produced rows.
                        // The DML block then holds, in order: Statement inserts, the column
                        // delete, and the column inserts.
                        if (sbSQL2.Length > 0)
                        {
                            sbDML.Append(string.Format(@"
                                            {0};
                                            {1}
                                            {2};"
                                                , sbSQL2
                                                , sSQlCommand
                                                , sbSQLColumns));

                            // Versioning runs in order. Live rows that are status 0 become status
                            // 1, then the inserts run, and unmodified rows go back to version 0
                            // and status 0 with the new date. Every row of a modified ID is bumped
                            // by one, leftover version-0 status-1 rows are also bumped, and rows
                            // above version 20 are deleted. For example, a modified ID 7 moves
                            // from old version 0 to 1, while its new row moves from -1 to 0.
                            sSQlCommand_DML = string.Format(@"
                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        SET Status = {0} 
                                            From [Statement] WITH (ROWLOCK, UPDLOCK) 
                                                WHERE [Status] = {1} and 
                                                      ( Isnull([VersionSequential],0) = 0 or
                                                        [Statement_Key] IN ({2}));

                                     {3} 

                                     Update [Statement] WITH (ROWLOCK, UPDLOCK)
                                        SET [StatementDate] = '{4}',
                                            [VersionSequential] = 0 , 
                                            [Status] = {5}
                                                From [Statement]  
                                                    WHERE [StatementDate] = '{6}' and 
                                                        [Statement_Key] IN ({7})

                                     Update [Statement] WITH (ROWLOCK, UPDLOCK)
                                        SET [StatementDate] = '{8}',
                                            [VersionSequential] = 0 , 
                                            [Status] = {9}
                                                From [Statement]  
                                                    WHERE [Statement_Key] IN ({10})

                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        Set [VersionSequential] = Isnull([VersionSequential],0) + 1, 
                                              UpdatedAt = getdate()  
                                            From [Statement] 
                                                WHERE Entity_Key = @Entity_Key  and 
                                                    [StatementID] IN ({11});

                                     UPDATE [Statement]  WITH (ROWLOCK, UPDLOCK)
                                        Set [VersionSequential] = Isnull([VersionSequential],0) + 1, 
                                              UpdatedAt = getdate()  
                                            From [Statement] 
                                                WHERE Entity_Key = @Entity_Key  and 
                                                    Isnull([VersionSequential],0) = 0 and  
                                                        [Status] = {12};

                                     DELETE FROM [Statement] WITH (ROWLOCK) 
                                                WHERE  
                                                    Entity_Key = @Entity_Key AND 
                                                        Isnull([VersionSequential],0) > 20;
                                ", 1, 0, unmodifiedStatementsPK, sbDML, DSSaveAt, 0, SqlText(Default.vEntity_Version), unmodifiedStatementsPK, DSSaveAt, 0, unmodifiedStatementsPK, modifiedStatements, 1);
                        }
                        else
                        {
                            // FLAG UPDATED
                            sSQlCommand_DML = string.Format(@"
                                    Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                        SET [StatementDate] = '{0}',[VersionSequential] = 0 , Status = {1}
                                          From [Statement] WHERE Entity_Key = @Entity_Key AND [StatementDate] = '{2}';", DSSaveAt, 0, SqlText(Default.vEntity_Version));

                            if (!string.IsNullOrEmpty(unmodifiedStatementsPK))
                            {
                                sSQlCommand_DML += string.Format(@"
                                     Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                         Set [StatementDate] = '{0}',[VersionSequential] = 0 , Status = {1}
                                           From [Statement] WHERE[Statement_Key] IN({2})", DSSaveAt, 0, unmodifiedStatementsPK);
                            }
                        }

                        // Job steps are deleted when their statement ID is no longer in either
                        // group. With modified "0" and unmodified "3,5", the list becomes "0,3,5".
                        sSQlCommand_DML += @"
                                     DELETE FROM [JobStep] WITH (ROWLOCK) 
                                            WHERE Entity_Key = @Entity_Key AND [Statement_ID] IS NOT NULL AND
                                                  [Statement_ID] NOT IN ("
                                                      + modifiedStatements + "," + unmodifiedStatements + ")";

                        #region Users
                        // USERS -------------

                        List<string> ds = Default.String_Occurrence;
                        // Commas are turned into semicolons before the split, so "a,b;c" yields a,
                        // b and c. Empty pieces from doubled or trailing separators are skipped in
                        // the loop below.
                        ds = DSMail.Email_list_UserMasters.ToString().Trim().Replace(",", ";").Split(new char[] { ';' }).ToList();

                        // With commit type 0, the entity's EntityUser rows are deleted first, so
                        // the links are replaced by exactly the current master-user list.
                        if (Committype == 0)
                        {
                            // Clear current user list 
                            sbSQL.Append("                                 DELETE FROM [EntityUser] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key" + DSConstantArea.gAppCstLineSkip);

                            foreach (string sDSinfo_TextMailUserMasters in ds)
                            {
                                if (!string.IsNullOrEmpty(sDSinfo_TextMailUserMasters.ToString()))
                                {

                                    // Each name is looked up in User. When it is missing, a new
                                    // user is inserted with UserType 0, Enabled 1, this warehouse
                                    // key and this entity as default, and its key is read back.
                                    // Otherwise the existing user's default entity is set. In both
                                    // cases the user is then linked through EntityUser.
                                    sbSQL.Append(@"
                                         Set @DS_IDUSE = 0 
                                         SELECT @DS_IDUSE = [User_key] FROM [User] WHERE [UserName] =  '" + sDSinfo_TextMailUserMasters.ToString().Trim().Replace("'", "''") + @"'
                                         If @DS_IDUSE = 0
                                         Begin
                                            INSERT INTO [User] ([UserName],[UserType],[Enabled],[DataWarehouse_Key],[Entity_Default])
                                               VALUES('" + sDSinfo_TextMailUserMasters.ToString().Trim().Replace("'", "''") + @"',0,1," + int.Parse(Default.vUser_DataWarehouse_Key.ToString().Trim()) + @",@Entity_Key)
                                            SELECT @DS_IDUSE = [User_key] FROM [User] WHERE [UserName] = '" + sDSinfo_TextMailUserMasters.ToString().Trim().Replace("'", "''") + @"'
                                         End
                                         Else
                                            UPDATE [User] WITH (ROWLOCK, UPDLOCK)
                                                SET [Entity_Default] = @Entity_Key, UpdatedAt = getdate() WHERE [User_key] = @DS_IDUSE
                                         INSERT INTO [EntityUser] ([Entity_Key],[EntityID],[User_Key]) VALUES(@Entity_Key ,'" + Default.vEntity_EntityID.ToString().Trim().Replace("'", "''") + @"', @DS_IDUSE )
                                        ");
                                }
                            }
                        }

                        #endregion

                        // Versioning runs before the entity, datasource and user statements. On
                        // error the CATCH rolls back any open transaction and writes a row with
                        // ERROR_LINE and ERROR_MESSAGE to the configured log table. THROW then
                        // re-raises the error, so the caller sees the failure.
                        string dml = $@"
                            
                            Declare @Entity_Key int = @bEntity_Key, @DS_IDUSE int = 0, @DS_UserName varchar(200) = '{DSMail.Email_list_UserMasters.ToString().Trim().Replace("'", "''")}';
                            BEGIN TRY
                            {sSQlCommand_DML}
                            {sbSQL}        
                            END TRY
                            BEGIN CATCH
							IF @@TRANCOUNT > 0
                                          ROLLBACK TRANSACTION;

                                INSERT INTO 
                                {Default.vMetaDataSystem_zLog_ETLName} ([Entity_Key],[EntityID],User_Key,[RefreshRunID],ProcessRunID,[Desc],[ResultType],[DeviceUserName])  VALUES 
                                        (@Entity_Key,'{Default.vEntity_EntityID.Replace("'", "''")}',{int.Parse(Default.vUser_Key.Trim())},@RefreshRunID,@ProcessRunID, 'General failure during save process, last changes will be ignored.Contact support@vendor.example for assistance.{DSConstantArea.gAppCstLineSkip} [' + RTRIM(CAST(ERROR_LINE() AS NVARCHAR(10))) + '] ' + ERROR_MESSAGE(), 50,'{Default.gAppEnv_DeviceUserName?.Replace("'", "''")}');
                                THROW;
                            END CATCH ";

                        // @bEntity_Key carries the entity key into the script's @Entity_Key
                        // variable. The two run IDs are used only by the CATCH log insert.
                        var ds1 = new Microsoft.Data.SqlClient.SqlParameter[]
                        {
                            new Microsoft.Data.SqlClient.SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar, 200) { Value =  DSInstanceControl.RunIDInstance_Old },
                            new Microsoft.Data.SqlClient.SqlParameter("@ProcessRunID", System.Data.SqlDbType.BigInt) { Value =  DSInstanceControl.DSProcessRunID },
                            new Microsoft.Data.SqlClient.SqlParameter("@bEntity_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) }
                        };

                        // The whole save is sent in one command. Its boolean result decides
                        // between the failure logs and the follow-up work below.
                        bool bSQL_Return = MainConnector.MetaDataSystem.ExecuteNonQuery(dml , DSConstantArea.DefaultCommandTimeout, DSLog.bDebug_on, true, ds1);
                        Default.DSUtilLog(sLogSource, DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

                        if (!bSQL_Return)
                        {
                            // The first entry includes the full entity, datasource and user script
                            // for diagnosis. The second entry holds only the short message.
                            Default.DSUtilLog($@"[DS ERROR: 6001.{DSToolkitBase.LineNumber(830)}] - General failure during save process, last changes will be ignored.Contact support@vendor.example for assistance.{DSConstantArea.gAppCstLineSkip}{sbSQL}", DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 60, false, DSLog.bDebug_on, false, false);
                            Default.DSUtilLog($@"[DS ERROR: 6001.{DSToolkitBase.LineNumber(831)}] - General failure during save process, last changes will be ignored.Contact support@vendor.example for assistance.", DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, true);
                            return;
                        }
                        else
                        {
                            // A newly created entity also gets its parameters saved, but only
                            // after the database write has succeeded.
                            if (Default.gAppFlagNewEntity == 1) DSCParameters.SaveParameters();

                            // The "0" placeholder means no statement was modified. In that case
                            // neither the view step nor the reload runs.
                            if (!string.IsNullOrEmpty(modifiedStatements) && modifiedStatements != "0")
                            {
                                // carried over from DSMetaDataSave.cs: a saved view statement is made in the warehouse
                                if (Committype == 2 && DSConstantArea.IsActiveInterface)
                                {
                                    // Each modified ID is parsed and used directly as the
                                    // dicStatement key. A missing key throws and ends in the 6002
                                    // catch.
                                    foreach (var n in modifiedStatements.Split(','))
                                    {
                                        DSStatement statement = Default.dicStatement[int.Parse(n)];
                                        if (statement.vStatement_ObjectType == (int)DSObjectType.View)
                                        {
                                            StringBuilder vlstView = new StringBuilder();
                                            // The statement's SQL is wrapped in CREATE OR ALTER
                                            // VIEW under the bracketed statement name, so a run
                                            // can both create and replace the view.
                                            vlstView.AppendLine("CREATE OR ALTER VIEW ");
                                            vlstView.Append(DSToolkitBase.DSBracket(statement.vStatement_Name_Statement));   // bracketed: a name such as New Target View
                                            vlstView.AppendLine(" AS ");
                                            vlstView.Append(statement.vStatement_SQLStatement);
                                            vlstView.AppendLine(";GO;");
                                            if (MainConnector.DataWarehouse.ExecuteRemote(vlstView.ToString(), MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                    MainConnector.DataWarehouse.NewInstance_On, MainConnector.DataWarehouse.LogOn,
                                                    MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_On, null).Status)
                                            {
                                                vlstView.Clear();
                                                // The view's modify_date is read as yyyyMMddHHmmss.
                                                // The schema defaults to dbo when no target schema
                                                // is set, and COALESCE falls back to the current
                                                // time when modify_date is null.
                                                vlstView.Append(@"SELECT 
                                            FORMAT(COALESCE(t.modify_date, GETDATE()), 'yyyyMMddHHmmss') AS modify_date
									        FROM sys.views t
											inner join sys.schemas s on s.schema_id=t.schema_id
                                            WHERE s.name = '" + SqlLiteral(string.IsNullOrEmpty(statement.TargetSchemaName) ? "dbo" : statement.TargetSchemaName) + "' AND t.name = '" + SqlLiteral(statement.vStatement_Name_Statement) + "'");
                                                string lret = MainConnector.DataWarehouse.ExecuteRemoteScalar_Obj(vlstView.ToString()).ToString();
                                                if (!string.IsNullOrEmpty(lret))
                                                {
                                                    // The timestamp is stored on the statement and
                                                    // marked for the next save. It is also written to
                                                    // the live row, version 0, of that statement ID in
                                                    // the metadata database.
                                                    statement.vStatement_UpdatedAtDW = lret;
                                                    statement.Work_UI_IsEditing = true;
                                                    MainConnector.MetaDataSystem.ExecuteScalar(@"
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
                                    }
                                }

                                // LstStatementId shares the modified IDs with the reload methods.
                                // It is cleared again right after them.
                                LstStatementId = modifiedStatements;

                                // Reload columns - to reset backup-restore with order
                                using (var sqlConn2 = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                                {
                                    sqlConn2.Open();
                                    // A CommandTimeout of 0 lets the reload wait without limit.
                                    // The dictionary is refilled through this command, and then
                                    // the columns of the modified statements are recovered.
                                    using (var command2 = new Microsoft.Data.SqlClient.SqlCommand(@"", sqlConn2) { CommandTimeout = 0 })
                                    {
                                        Default.FillDictionaryStatement(command2);
                                        Default.RecoverStatementColumnsByStatementId(LstStatementId);
                                    }
                                }

                                LstStatementId = "";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is logged together with whatever DML had been built.
                        // The return skips the unlock, the page refresh and the watchdog restart.
                        Default.DSUtilLog("[DS ERROR: 6002." + DSToolkitBase.LineNumber(854).ToString() + "] - " + ex.Message + DSConstantArea.gAppCstLineSkip + sbDML
                                , Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 60, false, DSLog.bDebug_on, false, false);
                        Default.DSUtilLog("[DS ERROR: 6002." + DSToolkitBase.LineNumber(855).ToString() + "] - General failure during save process, last changes will be ignored.Contact support@vendor.example for assistance."
                                , DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, true);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the inner handler, this one does not return, so the unlock and page
                    // refresh after the using block still run.
                    Default.DSUtilLog("[DS ERROR: 6003." + DSToolkitBase.LineNumber(861).ToString() + "] - " + ex.Message + DSConstantArea.gAppCstLineSkip + sbDML
                            , Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 60, false, DSLog.bDebug_on, false, false);
                    Default.DSUtilLog("[DS ERROR: 6003." + DSToolkitBase.LineNumber(862).ToString() + "] - General failure during save process, last changes will be ignored.Contact support@vendor.example for assistance."
                            , DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, true);
                }


            }

            // The unlock and page refresh are reached only when no early return was taken above.
            Default.User_UnLock(Default.vEntity_Key);
            Default.GetDTPages();

            if (DSLog.bDebug_on)
                Default.DSUtilLog(string.Format("ETL+ Turned on the debug engine"
                                    + " Level({0}).", DSConstantArea.Active_Debug_Level)
                                    , ""
                                    , "Administrator login PelvoTor", 80, true, DSLog.bDebug_on, false, false);

            // This restores the watchdog that was switched off before the script was built.
            if (DSInstanceControl.CTL_UI_WDogEnabled) DSTimers.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// Builds one UPDATE for a datasource: common columns first, then columns chosen by type,
        /// then audit and authentication columns and the WHERE on DataSource_Key. A type missing
        /// from the switch gets only the common parts. Text is quoted inline, while numeric
        /// settings such as ORead or CsvFileType are written unquoted.
        /// </summary>
        public static string BuildDataSourceUpdateScript(DSDatasource datasource, string sDWCommit_DataTypename, string sDWCommit_DsSourceName)
        {
            string sInitScript = $@"
                    UPDATE [DataSource] WITH (ROWLOCK, UPDLOCK) SET [Name] = '" + DSToolkitBase.DSQuotMarks(sDWCommit_DsSourceName) + @"', 
                        TypeDesc = '" + SqlText(sDWCommit_DataTypename) + @"',[TypeID] =" + datasource.vDataSource_TypeID.ToString().Trim() + @",[Enabled] = 1, [Username] ='" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_Username.ToString().Trim()) + @"'";

            // Relational sources store server and database, ODBC stores its DNS, and OData stores
            // its URL, schema and read and pause settings. File sources store their paths and
            // format details, and Google Sheets stores the spreadsheet ID. For example, a CSV
            // source adds FileHeader, CsvFilePath, CsvFileType and CsvFileDelimiter.
            switch ((DataSource_Type)datasource.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                case DataSource_Type.MARIADB:
                    sInitScript += @",[ServerName] = '" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim()) + @"',
                        [DBName] = '" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim()) + @"'";
                    break;
                case DataSource_Type.ODBC:
                    sInitScript += @",[DNS]  ='" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_ODBC_DNS.ToString().Trim()) + @"'";
                    break;
                case DataSource_Type.ODATA:
                    sInitScript += @",[OURL] = '" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_OURL.ToString().Trim()) + @"',
                        [OSchema] =  '" + datasource.vDataSource_OSchema.ToString().Trim().Replace("'", "''") + @"',
                        [ORead] = " + datasource.vDataSource_ORead.ToString().Trim() + @",
                        [OPause] = " + datasource.vDataSource_OPause.ToString().Trim() + @"";
                    break;
                case DataSource_Type.EXCEL:
                    sInitScript += $@",[ExcelFilePath]= '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ExcelFilePath.ToString().Trim())}',
                        [ExcelFileVersion] = {datasource.vDataSource_ExcelFileVersion.ToString().Trim()},
                        [FileHeader] = {datasource.vDataSource_FileHeader}";
                    break;
                case DataSource_Type.CSV:
                    sInitScript += $@",[FileHeader] = {datasource.vDataSource_FileHeader},
                        [CsvFilePath] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_CsvFilePath.ToString().Trim())}',
                        [CsvFileType] = {datasource.vDataSource_CsvFileType.ToString().Trim()},
                        [CsvFileDelimiter] = '{datasource.vDataSource_CsvFileDelimiter.ToString().Trim().Replace("'", "''")}'";
                    break;
                case DataSource_Type.ACCESS:
                case DataSource_Type.SQLITE:
                    sInitScript += $@",[AccessFilePath] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_AccessFilePath.Trim())}',
                        [AccessFileVersion] = {datasource.vDataSource_AccessFileVersion}";
                    break;
                case DataSource_Type.GSHEET:
                    sInitScript += @",[GSpredsheetID] = '" + DSToolkitBase.DSQuotMarks(datasource.vDataSource_GSpredsheetID.Trim()) + @"'";
                    break;
            }

            // The boolean download flag is written as 1 or 0. The statement has no trailing
            // semicolon, so the caller appends a line break before the next statement.
            sInitScript += $@", UpdatedAt = getdate(), [AuthenticationType] = {datasource.vDataSource_AutenticationType}, 
                    [DeviceFullName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DeviceFullName)}', AgentDevice_Key = {datasource.vDataSource_AgentDevice_Key},
                    [AllowUnsafeDownload] = {(datasource.vDataSource_AllowUnsafeDownload ? 1 : 0)}
                        WHERE DataSource_Key = {datasource.vDataSource_Key}";

            return sInitScript;
        }

        /// <summary>
        /// Walks the statements in name order and builds three comma-separated strings. For A (ID
        /// 4, edited), B (ID 9, key 31) and C (ID 2, key 17), it gives modified "4", unmodified
        /// "9,2" and unmodified keys "31,17". Empty groups come back as empty strings.
        /// </summary>
        public static void ListStatements(out string modifiedStatements, out string unmodifiedStatements, out string unmodifiedStatementsPK)
        {
            StringBuilder modStateents = new StringBuilder();
            StringBuilder unModStateents = new StringBuilder();
            StringBuilder unModStateentsPK = new StringBuilder();

            foreach (DSStatement dsTable in Default.dicStatement.Values.OrderBy(s => s.vStatement_Name_Statement))
            {
                // Modified statements are listed by StatementID, which the script matches across
                // all versions. Unmodified ones also give their vStatement_Key, which addresses
                // the single row being kept.
                if (dsTable.Work_UI_IsEditing)
                    modStateents.Append(dsTable.vStatement_ID).Append(",");
                else
                {
                    unModStateents.Append(dsTable.vStatement_ID).Append(",");
                    unModStateentsPK.Append(dsTable.vStatement_Key).Append(",");
                }
            }

            modifiedStatements = modStateents.ToString().TrimEnd(',');
            unmodifiedStatements = unModStateents.ToString().TrimEnd(',');
            unmodifiedStatementsPK = unModStateentsPK.ToString().TrimEnd(',');
        }



        /// <summary>
        /// Converts any value to text and doubles single quotes so the result can sit inside a
        /// T-SQL string literal. For example, it's becomes it''s, and null gives an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
        }
        // carried over from DSMetaDataSave.cs
        private static string SqlLiteral(object value)
        {
            // Escapes in the same way as SqlText and is used for the schema and view names in the
            // sys.views lookup.
            return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
        }
    }
}
