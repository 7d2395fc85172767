/*
 * Refreshes one warehouse table from a stored statement. It checks the statement and data source,
 * maps columns with up to four attempts, manages the optional entity, union and transformed
 * control columns, fills the parallel MacroArgument/MacroValue token lists, stages rows in a _Temp
 * table through a loader chosen by source type, and runs the commit SQL batch by batch. Afterwards
 * it drops the staging tables, copies the run's log and stats rows to the metadata system and
 * updates the Statement row. Progress and SQL text live in static fields of RefreshControl and
 * DSDataWarehouse, and some of them, such as Load_Initial and the Odata_* counters, carry over
 * between calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EvveRo;
using Newtonsoft.Json.Linq;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Forms;

using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.Load;
using System.Xml.Schema;
using System.Threading;
using ds.tools.lib;
namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        //Method responsible for discovering the target bank and refreshing the table. Control ID
        public static bool RefreshTable(int StmId, string Load_Name_, string Loadtype)
        {
            // LoadTitleControl starts empty on every call. Its unquoted text later heads the log
            // entry written just before the staged data is committed to the warehouse.
            LoadTitleControl = string.Empty;
            // An unknown statement ID ends the call with false before Work_StatementID, the
            // refresh step or the update clock are touched, so none of the shared progress state
            // changes for it.
            if (!Default.dicStatement.ContainsKey(StmId))
                return false;
            StartLoad_Name_Column();
            // Work_StatementID is shared state. The staging stage further down reads
            // Default.dicStatement[Work_StatementID] to set the refresh step and the
            // ObjectStats_Key, so it has to be assigned before any of that runs.
            Work_StatementID = StmId;
            // Work_RefreshStep tracks progress for this statement: 0 here, 1 before the staging
            // table is created, 3 after the bulk copy, 4 before the commit and 5 when finished.
            // For type ID 2 it goes back to 3 while Odata_IsEOF is false. Steps 3 to 5 are also
            // sent through DSSocket.Update.
            Default.dicStatement[Work_StatementID].Work_RefreshStep = 0;
            // The update clock started here is stopped in the finally block after the bulk copy
            // and again near the end of the method, so paths that reach the copy stop it.
            DSTimers.LoadCntrlUpdLines_Clock();
            // PKcolumnList is filled from the mapped key columns in the extraction block. The
            // delta section uses it to rebuild Work_LoadPKColumns when mapping leaves that list
            // empty.
            string PKcolumnList = string.Empty;
            var SId = Default.dicStatement[StmId].vStatement_ID;
            var S = Default.dicStatement[StmId];
            // The data source record is looked up by the statement's data source key. It drives
            // schema resolution and the choice of loader, and its key is compared again with the
            // statement's before any connection work.
            var S_DataSource = Default.dicDataSource[S.vStatement_DataSource_Key]; //Necessary variable to find the BANK
            // The output schema is resolved once and cached on the data source. The data source's
            // own schema is trimmed and used when present, otherwise DefaultSchemaName_Out, and
            // either one goes through DSWhatIsMySchemaName; later calls with the same data source
            // skip this step.
            if (string.IsNullOrEmpty(S_DataSource.vDataSource_Out_Schema))
                S_DataSource.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName((!string.IsNullOrEmpty(S_DataSource.vDataSource_Schema)) ? S_DataSource.vDataSource_Schema.ToString().Trim() : DSDataWarehouse.DefaultSchemaName_Out);

            // Result_Loadoftable is handed to the loaders by ref. It stays 0 when nothing is
            // loaded, and this method sets it to -1 when the staging command fails or the commit
            // leaves a message in ComandResult. Only a value above 0 lets the commit run, and only
            // 1 makes the method return true at the end.
            Int32 Result_Loadoftable = 0;
            // Table_RowCount first holds the target's row count before the load. It is later
            // reused for the _Temp row count when the loader reports zero copied rows.
            Int32 Table_RowCount = 0;
            Save_Column_Definitions = false;
            // Frozen and undefined statements only add a message through MergeMessageResult with
            // false. An unavailable data source for which VerifyOutdated returns false goes
            // through SetMessageResult with true. The IsAbortProcess check right after decides
            // whether any of these stop the call.
            if (!IsAbortProcess())
            {
                if (S.Work_Ctrl_isFreeze == 1)
                    MergeMessageResult("|| 8235 " + S.vStatement_Name_Statement + ", This table is frozen.", false);
                if (string.IsNullOrEmpty(S.vStatement_SQLStatement))
                    MergeMessageResult("|| 09101112 " + S.vStatement_Name_Statement + ", This table is undefined, please request a review.", false);
                if (S_DataSource.vDataSource_Status == DataSourceStatus.Unavailable && !DSDatasource.VerifyOutdated(S.vStatement_DataSource_Key))
                    SetMessageResult(string.Format("[DS ERROR: 0404,{0}] There was an error communicating with the data source({1})." +
                        "Check your credentials and try again." +
                        "If this error persists, contact your data base administrator."
                        , DSToolkitBase.LineNumber(), S_DataSource.vDataSource_Name), true);
            }

            if (IsAbortProcess())
                return false;

            // One chained assignment makes Work_LoadStatement, Work_StatementTemp and
            // vStatement_SQLStatement_Light the same text. Light_Statement only runs when the
            // stored light statement is empty, so its result is kept on the statement and reused
            // on later refreshes.
            S.Work_LoadStatement = S.Work_StatementTemp = S.vStatement_SQLStatement_Light = (string.IsNullOrEmpty(S.vStatement_SQLStatement_Light)) ? RENBELIXMapping.Light_Statement(S.vStatement_SQLStatement) : S.vStatement_SQLStatement_Light;

            // CheckAllowed_access is repeated before each major stage (column validation, staging,
            // bulk copy, commit) with the statement key, a table name and TablesAssociates. The
            // second call passes the unbracketed output table name instead of the statement name.
            Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
            // The column control list is built only when it is missing. BuildColumnList works from
            // the light statement; if the list is still empty while vStamentColumnsList has
            // entries, ValidCtrColumnLst is tried with the light statement as a fallback.
            if (string.IsNullOrEmpty(S.Work_CtrlColumnSList))
            {
                RENBELIXMapping.BuildColumnList(S.Work_StatementTemp, S, true);
                if (string.IsNullOrEmpty(S.Work_CtrlColumnSList) && S.vStamentColumnsList.Count > 0)
                    Default.ValidCtrColumnLst(S, S.vStatement_SQLStatement_Light);
            }

            // The nested if without braces means the dictionary refresh runs only when the
            // dictionary metadata is empty and the type ID is 2 or 7. The debug log line is
            // written only when DSLog.bDebug_on is set.
            if (string.IsNullOrEmpty(S_DataSource.vDataSource_DictionaryMetadada))
                if (S_DataSource.vDataSource_TypeID == 2 || S_DataSource.vDataSource_TypeID == 7)
                {
                    if (global::ds.tools.lib.DSLog.bDebug_on)
                        Default.DSUtilLog($"    Refresh Datasource ({S_DataSource.vDataSource_Name})", "_", Default.gAppCnstETLProdNam, 1, false, true);
                    DSDatasource.RefreshDataSourceDictionary(S_DataSource.vDataSource_Key);

                }
            // This runs when the dictionary is still empty, either after that refresh or for other
            // types, and the source is not the warehouse itself. The table is checked against the
            // dictionary (only while the column list is empty), and then the data source's column
            // list is populated.
            if (string.IsNullOrEmpty(S_DataSource.vDataSource_DictionaryMetadada) && !S_DataSource.vDataSource_isDW)
            {
                if (string.IsNullOrEmpty(S.Work_CtrlColumnSList))
                    RENBELIXMapping.ValidTableInDictionary(S, S_DataSource);
                Default.DSPopulateColumnList(S.vStatement_DataSource_Key);
            }

            // If the light statement is still empty here, it takes the current Work_LoadStatement,
            // so the column validation below has text to work on.
            if (string.IsNullOrEmpty(S.vStatement_SQLStatement_Light))
                S.vStatement_SQLStatement_Light = S.Work_LoadStatement;

            // TableName_Out is a shared static. The warehouse SQL built in this method, the row
            // counts and the <@CTTBLNAME@> tokens take the table name from it, so it is set from
            // the statement name, with brackets removed, before any of them.
            DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps((DSToolkitBase.DSUnBracket(S.vStatement_Name_Statement, false)));

            // The control column list is validated again now that the light statement is settled.
            // When the light statement is empty, the light text is recomputed from the full SQL
            // for this call only and is not stored.
            Default.ValidCtrColumnLst(S, (string.IsNullOrEmpty(S.vStatement_SQLStatement_Light)) ? RENBELIXMapping.Light_Statement(S.vStatement_SQLStatement) : S.vStatement_SQLStatement_Light);
            Default.CheckAllowed_access(S.vStatement_Key, DSDataWarehouse.TableName_Out, S.TablesAssociates);
            // InsTablename keeps the stored source table name unless it is empty or does not
            // appear in the load statement. The test upper-cases and brackets both sides, so a
            // name that differs only in case still counts as present. Otherwise SetTableName
            // recomputes vStatement_DsTableName and InsTablename takes the new value.
            Default.InsTablename = DSToolkitBase.DSUnWithoutHarps((DSToolkitBase.DSUnBracket(S.vStatement_DsTableName, false)));
            if (string.IsNullOrEmpty(Default.InsTablename) || !DSToolkitBase.DSBracket(S.Work_LoadStatement.ToUpper()).Contains(DSToolkitBase.DSBracket(Default.InsTablename.ToUpper())))
            {
                RENBELIXMapping.SetTableName(S);
                Default.InsTablename = S.vStatement_DsTableName;
            }

            if (DSConstantArea.Activate_ColumnUnionId)
            {
                // LoadMkUnionIDC is a transactional script. When the target exists, it adds
                // Load_Definition_Column_UnionID if sys.columns lacks it and sets null union
                // values to the output schema name. A failure rolls back and writes two rows with
                // MT = 1 and the run ID into the warehouse ETL log, the kind of rows later copied
                // to the metadata log.
                LoadMkUnionIDC = @"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(" + IsObjectsTargetExist + @")
                                  BEGIN
                                    " + ((string.IsNullOrEmpty(Load_Definition_Column_UnionID)) ? @" -- without union column" :
                        @"
                                    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                            WHERE t.name = N'<@CTTBLNAME_QUOTE@>'
                                              AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Definition_Column_UnionID, false) + @"'
                                              AND s.name =N'<@CTSCHEMANAME_QUOTE@>')
                                       ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD " + Load_Definition_Column_UnionID + " ;" +
                                      @"
                                    IF EXISTS (SELECT 1 FROM sys.columns c
                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                            WHERE t.name = N'<@CTTBLNAME_QUOTE@>'
                                              AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Definition_Column_UnionID, false) + @"'
                                              AND s.name =N'<@CTSCHEMANAME_QUOTE@>')
                                       EXEC('UPDATE [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] SET " + Load_Name_Column_UnionID + " = ''" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"'';') where " + Load_Name_Column_UnionID + @" is null;')") + @"
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                 INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                    ('" + DSInstanceControl.RunIDInstance_Old + @"', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                    ('" + DSInstanceControl.RunIDInstance_Old + @"', '          [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                            ";
                LoadMkUnionIDC = string.Empty;
            }
            if (DSConstantArea.Activate_ColumnEntityId)
            {
                // Load_Script_Column_EntityID adds the entity column when sys.columns lacks it and
                // sets null values to the trimmed entity ID, all inside one transaction.
                // <@RunIDInstance@> is replaced right away with the quoted run ID, while the table
                // and schema tokens stay in place for ConvertParameters to resolve later.
                Load_Script_Column_EntityID = (@"
                            BEGIN TRY

                            IF EXISTS(" + IsObjectsTargetExist + @")
                            BEGIN
                                BEGIN TRANSACTION;
                                    " + (string.IsNullOrEmpty(Load_Definition_Column_EntityID) ? @" -- without Entity ID column" :
                    @"    
                                --IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE column_name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"' AND table_name = N'<@CTTBLNAME_QUOTE@>' AND TABLE_SCHEMA = N'<@CTSCHEMANAME@>')
                                IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                    INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                    INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                        WHERE t.name = N'<@CTTBLNAME_QUOTE@>'
                                                          AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"'
                                                          AND s.name =N'<@CTSCHEMANAME_QUOTE@>')
                                    BEGIN
                                     ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD " +
                                             Load_Definition_Column_EntityID + @";
                                     EXEC('UPDATE [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] SET " + Load_Name_Column_EntityID + " = ''" + Default.vEntity_EntityID.ToString().Trim() + "'' where " + Load_Name_Column_EntityID + @" is null;')
                                    END") + @"
                                COMMIT TRANSACTION;
                            END
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                            (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                            (<@RunIDInstance@>, '          [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                                     ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                // Load_Script_Add_Column_Control joins the entity and union additions into one
                // transaction. Each part is emitted only when its Activate flag is set and its
                // definition is non-empty; inside this branch the entity flag is already set, so
                // only the definition decides that part. The --ADDCOLUMNTRUE line is a marker that
                // is removed before the script is used.
                Load_Script_Add_Column_Control = (@"
                                        --
                                        --            A d d i n g    C o l u m n s
                                        --
                                        BEGIN TRY 
                                            IF EXISTS(" + IsObjectsTargetExist + @")
                                            BEGIN
                                            BEGIN TRANSACTION;
                                                    " + (!DSConstantArea.Activate_ColumnEntityId || string.IsNullOrEmpty(Load_Definition_Column_EntityID) ? @" -- without Entity Id column" :
                        @"
                                                    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                            WHERE t.name = N'<@CTTBLNAME_QUOTE@>'
                                                            AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"'
                                                            AND s.name =N'<@CTSCHEMANAME_QUOTE@>')
                                                    BEGIN 
                                                        ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD " +
                                                                Load_Definition_Column_EntityID + @";
                                                        EXEC('UPDATE [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] SET " + Load_Name_Column_EntityID + " = ''" + Default.vEntity_EntityID.ToString().Trim() + "'' where " + Load_Name_Column_EntityID + @" is null;')
                                                    END") + @"
                                                    " + (!DSConstantArea.Activate_ColumnUnionId || string.IsNullOrEmpty(Load_Definition_Column_UnionID) ? @" -- without union column" :
                        @"
                                                    IF NOT EXISTS (SELECT 1 FROM sys.columns c
                                                        INNER JOIN sys.tables t ON c.object_id = t.object_id
                                                        INNER JOIN sys.schemas s ON t.schema_id = s.schema_id
                                                            WHERE t.name = N'<@CTTBLNAME_QUOTE@>'
                                                                AND c.name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"'
                                                                AND s.name =N'<@CTSCHEMANAME_QUOTE@>')
                                                    BEGIN
                                                        ALTER TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] ADD " + Load_Definition_Column_UnionID + @" ;
                                                        EXEC('UPDATE [<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>] SET " + Load_Name_Column_UnionID + " = ''" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "'' where " + Load_Name_Column_UnionID + @" is null;')
                                                    END") + @"
--ADDCOLUMNTRUE
                                            COMMIT TRANSACTION;
                                            END
                                            END TRY
                                            BEGIN CATCH
                                            IF @@TRANCOUNT > 0
                                                ROLLBACK TRANSACTION;
                                            INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) 
                                                        VALUES(<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                            (<@RunIDInstance@>, '          [<@CTSCHEMANAME@>].[<@CTTBLNAME_QUOTE@>] Error : ' + ERROR_MESSAGE(),1)
                                            END CATCH;
                                    ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
            }
            else
            {
                // With the entity column disabled, all five entity strings are emptied, including
                // the combined add-column script. The later checks on these strings therefore emit
                // no entity SQL, and the add-column script is never attached to the commit.
                Load_Name_Column_EntityID = Load_Definition_Column_EntityID = Load_Content_Column_EntityID =
                Load_Script_Column_EntityID = Load_Script_Add_Column_Control = string.Empty;
            }

            // DSTskEvCpLine is the progress line shown for the running task. It is logged at level
            // 39 and is replaced by retry text while mapping attempts repeat.
            RefreshUIDisplay.DSTskEvCpLine = "         Upload - " + DSDataWarehouse.TableName_Out;
            Default.DSUtilLog(RefreshUIDisplay.DSTskEvCpLine + " [RL " + DSToolkitBase.LineNumber() + "]", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);

            // DSinfo_TableName puts DSinfo_PJTNAME, as it stands at this point, in front of the
            // table name; the extraction block resets DSinfo_PJTNAME to the entity ID only later.
            // DSinfo_TableName appears in most error messages of this method.
            Default.DSinfo_TableName = Default.DSinfo_PJTNAME + " " + DSDataWarehouse.TableName_Out;
            Default.DSUtilLog("            SQL Statement Base: " + S.Work_LoadStatement, "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
            Default.DSinfo_DEFKey = string.Empty;
            Default.DSinfo_DEFDT = string.Empty;
            // DSinfo_DEFDT holds the active filter column names and DSinfo_DEFKey holds the key
            // columns. Both stay empty when the statement has none.
            if (!string.IsNullOrEmpty(S.ActiveFilterColumnsName))
                Default.DSinfo_DEFDT = S.ActiveFilterColumnsName;
            if (!string.IsNullOrEmpty(S.vStatement_LoadPKColumns))
            {
                Default.DSinfo_DEFKey = S.vStatement_LoadPKColumns;
                // Each comma becomes '],[', the whole list is wrapped in brackets, and spaces next
                // to brackets are removed. Example: 'Id, Code' becomes '[Id],[ Code]' and then
                // '[Id],[Code]' before DSDualBracket runs.
                Default.DSinfo_DEFKey = "[" + Default.DSinfo_DEFKey.Replace(",", "],[") + "]";
                Default.DSinfo_DEFKey = DSToolkitBase.DSDualBracket(Default.DSinfo_DEFKey.Replace(" ]", "]").Replace("[ ", "["), false);
            }
            // The start time is kept with milliseconds. The stats query near the end only copies
            // rows whose DTBegin is at or after this moment, which keeps earlier runs of the same
            // table out.
            Default.DTBSDateSTART = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // A missing data source record, or one whose key differs from the statement's data
            // source key, stops the refresh with the 7051 and 7096 messages before any connection
            // string is built.
            if (S_DataSource == null || S_DataSource.vDataSource_Key != S.vStatement_DataSource_Key)
            {
                Default.DSUtilLog($"[DS ERROR: 7051] Unexpected failure to allocate the current datasource ID({S.vStatement_DataSource_Key}){DSConstantArea.gAppCstLineSkip}",
                                "_", Default.gAppCnstETLProdNam, 1, false, global::ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                MergeMessageResult("[DS ERROR : 7096] unexpected connection failure, in the " + Default.DSinfo_TableName + " table datasource." + DSConstantArea.gAppCstLineSkip, false);
                Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, false, true, true);
                return false;
            }
            // The connection string is assembled on demand with MountConnectionStrings and cached
            // on the data source. It is then published to the static
            // DSDatasource.sDataSource_ConnectionStrings.
            if (string.IsNullOrEmpty(S_DataSource.vDataSource_ConnectionStrings))
                S_DataSource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(S_DataSource);
            DSDatasource.sDataSource_ConnectionStrings = S_DataSource.vDataSource_ConnectionStrings;

            // DSDatasourceEdit hands the registered data source to the callback. The description
            // is built from S_DataSource fields according to the type, and it is written and
            // logged only when it changed; the data source name is logged on every call.
            DSToolkit.DSDatasourceEdit(S_DataSource.vDataSource_Key, (DSDatasource dtsAux) =>
            {

                string DataSource_Description = string.Empty;
                // The numeric type ID is cast to DataSource_Type. A value with no matching case
                // gets 'Undefined connection.' as its description.
                switch ((DataSource_Type)S_DataSource.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL: DataSource_Description = "MS SQL : " + S_DataSource.vDataSource_ServerName + @"\" + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.ODBC: DataSource_Description = "ODBC : " + S_DataSource.vDataSource_ODBC_DNS; break;
                    case DataSource_Type.ODATA: DataSource_Description = "OData : " + S_DataSource.vDataSource_OURL; break;
                    case DataSource_Type.EXCEL: DataSource_Description = "MS Excel : " + S_DataSource.vDataSource_ExcelFilePath; break;
                    case DataSource_Type.CSV: DataSource_Description = "Text(csv) : " + S_DataSource.vDataSource_CsvFilePath; break;
                    case DataSource_Type.ACCESS: DataSource_Description = "MS Access : " + S_DataSource.vDataSource_AccessFilePath; break;
                    case DataSource_Type.POSTGRES: DataSource_Description = "Postgres : " + S_DataSource.vDataSource_ServerName + @"\" + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.GSHEET: DataSource_Description = "GSheets : " + S_DataSource.vDataSource_GSpredsheetID; break;
                    case DataSource_Type.MARIADB: DataSource_Description = "MariaDB : " + S_DataSource.vDataSource_ServerName + @"\" + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.MYSQL: DataSource_Description = "MySQL : " + S_DataSource.vDataSource_ServerName + @"\" + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.ORACLE: DataSource_Description = "Oracle : " + S_DataSource.vDataSource_ServerName + @"\" + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.CLICKUP: DataSource_Description = "ClickUp : " + S_DataSource.vDataSource_DBName; break;
                    case DataSource_Type.SQLITE: DataSource_Description = "SQLite : " + S_DataSource.vDataSource_AccessFilePath; break;
                    default: DataSource_Description = "Undefined connection."; break;
                }
                if (dtsAux.sDataSource_Description != DataSource_Description)
                {
                    Default.DSUtilLog("            Connect DataSouce  : " + DataSource_Description, "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                    dtsAux.sDataSource_Description = DataSource_Description;
                }
                Default.DSUtilLog("            Connect DataSouce  : " + dtsAux.vDataSource_Name, "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
            });

            // The key column list is normalised with DSSplitColumnCommaWithBracket before mapping,
            // which may later clear or replace it.
            S.Work_LoadPKColumns = Default.DSSplitColumnCommaWithBracket(S.Work_LoadPKColumns);
            // The target's row count before the load goes into both Table_COUNT and
            // Table_RowCount. Null table or schema names are passed as empty strings.
            Table_COUNT = Table_RowCount = DSDataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) ?? "",
                                                                        DSDataWarehouse.TableSchemaName_Out ?? "", false);
            // Any exception raised during mapping ends the refresh with a 0105 message and false.
            try
            {
                bool flag = default;
                // A full garbage collection and finalizer wait run here before mapping, and again
                // before extraction.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                // When the temporary structure is blank, all six derived mapping strings are
                // cleared together. Mapping then starts from nothing, and no string from an
                // earlier mapping is mixed with new ones.
                if (S.Work_LoadTempStructure.ToString().Trim() == "")
                    S.Work_LoadTempStructure = S.Work_LoadFinalStructureinDW = S.Work_LoadInsertColumns =
                        S.Work_LoadTMP2FinalTransformations = S.Work_LoadPKColumns = S.Work_DeltaColumnCntrl = string.Empty;
                DSControlMetaData.SetloadStart(ref S);

                Default.DSinfo_Table_CMD += DSDataWarehouse.TableName_Out + DSConstantArea.gAppCstLineSkip;
                // SetLoadType is skipped in create-only mode, and any exception it throws is
                // ignored here. The extraction block calls it again unconditionally.
                try { if (!JustCheckCreate) SetLoadType(S); }
                catch { }

                // Mapping gets up to four attempts (j = 0 to 3), and cancellation ends the loop at
                // once. On the fourth failure the process is marked aborted and j jumps to 10, so
                // the loop exits with flag false. Example: attempts 0, 1 and 2 fail without abort,
                // attempt 3 fails, SetAbortProcess runs, and the mapping-failed path returns
                // false.
                for (Int32 j = 0; j < 4; j++)
                {
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        break;
                    }
                    if (j > 0)
                    {
                        // A retry logs the attempt number, shows it in the progress line and
                        // sleeps for DefaultTimeThreadSleep. If the previous attempt left an error
                        // in ComandResult, the load start is reset and remapping is forced; a
                        // second forced remap also sets Work_Ctrl_RemapReset.
                        Default.DSUtilLog(Default.DSinfo_TableName + " Retry #" + j.ToString().Trim() + " (M).", "_", Default.gAppCnstETLProdNam, 40, global::ds.tools.lib.DSLog.bDebug_on, global::ds.tools.lib.DSLog.bDebug_on);
                        RefreshUIDisplay.DSTskEvCpLine = "         Retry #" + j.ToString().Trim() + " - " + Default.DSinfo_TableName;
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                        if (!string.IsNullOrEmpty(ComandResult))
                        {
                            DSControlMetaData.SetloadStart(ref S);
                            if (S.Work_Ctrl_Remapping)
                                S.Work_Ctrl_RemapReset = true;
                            S.Work_Ctrl_Remapping = true;
                        }
                    }

                    // A statement with no column list forces a full remap, whatever the earlier
                    // attempts did.
                    if (S.vStamentColumnsList.Count == 0)
                        S.Work_Ctrl_RemapReset = S.Work_Ctrl_Remapping = true;

                    // ClearResult runs before each attempt, so ComandResult reflects only the
                    // latest attempt. That value is what the next retry inspects.
                    ClearResult();
                    // The table and title display lines are saved here and restored after
                    // NMappingTable, so the display shows the same values after mapping as before
                    // it.
                    var SaveStatTable = RefreshUIDisplay.DSTskEvTbLine;
                    var SaveStatTitle = RefreshUIDisplay.DSTskTitleInf;
                    // NMappingTable runs only when there is no temporary structure yet or
                    // remapping is requested. Otherwise the stored mapping counts as success.
                    if (string.IsNullOrEmpty(S.Work_LoadTempStructure.ToString().Trim()) || (S.Work_Ctrl_Remapping))
                    {
                        if (S.Work_Ctrl_Remapping)
                            Default.DSUtilLog("              *4  Dictionary statement Column (ColumnsList)is null.", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
                        flag = RENBELIXMapping.NMappingTable(ref S, true);
                    }
                    else flag = true;
                    RefreshUIDisplay.DSTskEvTbLine = SaveStatTable;
                    RefreshUIDisplay.DSTskTitleInf = SaveStatTitle;
                    if (flag)
                        break;

                    if (j > 2 && ComandResult.ToString().Contains("01052") && !IsAbortProcess())
                        SetAbortProcess();
                    // At j = 3, any failed attempt marks the process aborted.
                    if (j > 2 && !IsAbortProcess()) SetAbortProcess();
                    if (IsAbortProcess())
                        j = 10;
                    else
                    {
                        // A failed attempt that does not abort checks cancellation again. Outside
                        // create-only mode, it then stores the bracketed DSCNTGetTConvet in the
                        // Statement row's SourceTargetColumns when the value is not already part
                        // of it, and copies the trimmed value into the cached statement. Errors
                        // here are ignored, so the retry still happens.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch
                        {
                            break;
                        }
                        try
                        {
                            if (!JustCheckCreate)
                                if (!S.vStatement_SourceTargetColumns.ToString().Contains(Default.DSCNTGetTConvet))
                                {
                                    // The UPDATE matches the row by Entity_Key, StatementId and
                                    // StatementDate, which receives vEntity_Version. The values go
                                    // in as SqlParameters rather than being concatenated into the
                                    // text.
                                    string SQL = (@"
                                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [SourceTargetColumns] = @SourceTargetColumns From [Statement] 
                                                    WHERE Entity_Key = @Entity_Key and StatementId = @StatementId AND [StatementDate]= @StatementDate");
                                    SqlParameter[] parameters = {
                                                            new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value = Default.vEntity_EntityID},
                                                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                                                            new SqlParameter("@StatementId", SqlDbType.Int) { Value = Default.dicStatement[StmId].vStatement_ID},
                                                            new SqlParameter("@StatementDate", SqlDbType.NVarChar, 30) { Value = Default.vEntity_Version },
                                                            new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old.ToString()},
                                                            new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID},
                                                            new SqlParameter("@SourceTargetColumns", SqlDbType.NVarChar, -1) { Value = DSToolkitBase.DSDualBracket(Default.DSCNTGetTConvet, false)}
                                                    };

                                    DSMetaDataSystem.ExecuteNonQuery(SQL, DSConstantArea.DefaultCommandTimeout, true, true, parameters, false);
                                    var statementId = Default.dicStatement[StmId].vStatement_ID;
                                    DSToolkit.DSStatementEdit(int.Parse(statementId.ToString()), (DSStatement dtsAux) =>
                                        {
                                            dtsAux.vStatement_SourceTargetColumns = Default.DSCNTGetTConvet.ToString().Trim();
                                        });
                                }
                        }
                        catch
                        { }
                    }
                }
                // A successful mapping must also produce a final warehouse structure; without one,
                // the refresh stops with the 0115 message. DSinfo_CRTClnmURF defaults to 'URL '
                // plus the source system name when it is empty.
                if (flag)
                {
                    if (S.Work_LoadFinalStructureinDW != "")
                    {
                        Default.DSUtilLog("              Mapping - OK", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                        if (Default.DSinfo_CRTClnmURF == "")
                            Default.DSinfo_CRTClnmURF = "URL " + Default.DSinfo_SourceSystem;
                    }
                    else
                    {
                        MergeMessageResult("[DS ERROR : 0115] The table mapping failed: " + Default.DSinfo_TableName + " - column list is not available. " +
                            DSConstantArea.gAppCstLineSkip, false);
                        Default.DSUtilLog("          Mapping - [DS ERROR: 0115] The table mapping failed: " + Default.DSinfo_TableName + " - column list is not available. " +
                            DSConstantArea.gAppCstLineSkip, "_", Default.gAppCnstETLProdNam, 1, false, true, true);

                        return false;
                    }
                }
                else
                {
                    // When every attempt failed, the six mapping strings are cleared so the next
                    // refresh remaps from scratch, and the call returns false.
                    S.Work_LoadTempStructure = S.Work_LoadFinalStructureinDW = S.Work_LoadInsertColumns =
                            S.Work_LoadTMP2FinalTransformations = S.Work_LoadPKColumns = S.Work_DeltaColumnCntrl = string.Empty;
                    return false;
                }
            }
            catch (Exception onError)
            {
                MergeMessageResult(string.Format("[DS ERROR : 0105.{0}] The table mapping failed: ", DSToolkitBase.LineNumber()) + Default.DSinfo_TableName + " - " + onError.Message, false);
                return false;
            }

            // Message_Info collects error text from the copy and commit stages. It is merged into
            // the result after the bulk copy.
            string Message_Info = string.Empty;
            Default.DSUtilLog("          Extraction Process ", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
            // Given the checks above, only a mapping with a non-empty final structure gets here;
            // every other outcome has already returned.
            if (!string.IsNullOrEmpty(S.Work_LoadFinalStructureinDW))
            {
                try
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    // MacroArgument and MacroValue are parallel lists. Each token added to
                    // MacroArgument is followed by exactly one value in MacroValue, including in
                    // the branches that choose a value, so adding or removing a token means
                    // changing both lists.
                    MacroArgument.Clear();
                    MacroValue.Clear();
                    // SetLoadType runs again here, now unconditionally, so the load type is set
                    // after mapping even in create-only mode.
                    SetLoadType(S);
                    // PKcolumnList keeps the mapped key list with empty '[],' entries removed and
                    // brackets stripped, for the delta section to fall back on.
                    PKcolumnList = DSToolkitBase.DSUnBracket(S.Work_LoadPKColumns.Replace("[],", ""), false);
                    // When the URF value is still empty, it is defaulted and SaveParameters
                    // persists the parameters.
                    if (Default.DSinfo_CRTClnmURF == "")
                    {
                        Default.DSinfo_CRTClnmURF = "URL " + Default.DSinfo_SourceSystem;
                        RENBELIXParameters.SaveParameters();
                    }
                    MacroArgument.Add(@"<@SERVERNAME@>");
                    MacroValue.Add(Default.DSinfo_SRVNAME);
                    MacroArgument.Add(@"<@CTDATABASENAME@>");
                    MacroValue.Add(Default.DSinfo_DBNAME);
                    MacroArgument.Add(@"<@CTPJTNAME@>");
                    Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();

                    // <@CTPJTNAME@> gets exactly one value. With a run ID, the value is the entity
                    // ID, '_', the job key followed by '00' when a job is active, then the run ID;
                    // for example, entity 'E1', job '7' and run '123' give 'E1_700123'. Without a
                    // run ID, the project name is used, with '_' and the job key appended when a
                    // job is active, for example 'E1_7'.
                    if (!string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Old))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + ((string.IsNullOrEmpty(Job_Key_Active)) ? "" : Job_Key_Active.ToString() + "00") + DSInstanceControl.RunIDInstance_Old.ToString());
                    else if (!string.IsNullOrEmpty(Default.vEntity_EntityID) && !Default.vEntity_EntityID.ToString().Trim().ToUpper().Contains(Default.DSinfo_PJTNAME.Trim().ToUpper()))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME + ((string.IsNullOrEmpty(Job_Key_Active)) ? "" : "_" + Job_Key_Active.ToString()));
                    else MacroValue.Add(Default.DSinfo_PJTNAME + ((string.IsNullOrEmpty(Job_Key_Active)) ? "" : "_" + Job_Key_Active.ToString()));

                    // An empty base schema name is filled with the trimmed entity ID, or with
                    // 'dbo' when the warehouse is multi-tenant. The default output schema and
                    // EnvrmDSDWShm are cleared at the same time, so SetDefaultSchemaName_Out
                    // recomputes them.
                    if (string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
                    {
                        if (!DSDataWarehouse.MultiTenant)
                            DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                        else
                            DSDataWarehouse.Schema_BaseName = "dbo";
                        DSDataWarehouse.DefaultSchemaName_Out = DSConstantArea.EnvrmDSDWShm = string.Empty;
                    }
                    DSDataWarehouse.SetDefaultSchemaName_Out();
                    // Each schema and table token comes in two forms: the raw name, for use inside
                    // [ ] identifiers, and a DSQuotMarks version (the _QUOTE tokens), for use
                    // inside N'...' literals in the sys.* lookups.
                    MacroArgument.Add(@"<@CTSCHEMANAME@>");
                    MacroValue.Add(DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                    MacroArgument.Add(@"<@CTSCHEMANAME_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out));

                    // The mapping outputs become tokens: the create statements for the temporary
                    // and final tables, the insert column list, the move transformations and a
                    // quoted copy of them, and the key and delta control lists, split and
                    // bracketed.
                    MacroArgument.Add(@"<@CTCreateTMP@>");
                    MacroValue.Add(S.Work_LoadTempStructure);
                    MacroArgument.Add(@"<@CTCreateTBL@>");
                    MacroValue.Add(S.Work_LoadFinalStructureinDW);
                    MacroArgument.Add(@"<@CTLS_LOAD@>");
                    MacroValue.Add(S.Work_LoadInsertColumns);
                    MacroArgument.Add(@"<@CTCMDMOVE@>");
                    MacroValue.Add(S.Work_LoadTMP2FinalTransformations);
                    MacroArgument.Add(@"<@CTCMDMOVE_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(S.Work_LoadTMP2FinalTransformations));
                    MacroArgument.Add(@"<@CTLSTKey@>");
                    MacroValue.Add(Default.DSSplitColumnCommaWithBracket(S.Work_LoadPKColumns));
                    MacroArgument.Add(DSConstantArea.DeltaColumnCntrl);
                    MacroValue.Add(Default.DSSplitColumnCommaWithBracket(S.Work_DeltaColumnCntrl));

                    MacroArgument.Add(@"<@CTLS_URL@>");
                    MacroValue.Add(Default.DSinfo_CRTClnmURL);
                    MacroArgument.Add(@"<@CTLS_URLF@>");
                    MacroValue.Add(Default.DSinfo_CRTClnmURF);
                    Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
                    // <@CTTTMPNAME@> joins the project name and the table name with no separator;
                    // for example, 'E1' and 'Sales' give 'E1Sales'.
                    MacroArgument.Add(@"<@CTTTMPNAME@>");
                    MacroValue.Add(Default.DSinfo_PJTNAME + DSDataWarehouse.TableName_Out);
                    MacroArgument.Add(@"<@CTTBLNAME_QUOTE@>");
                    MacroValue.Add(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out));
                    MacroArgument.Add(@"<@CTTBLNAME@>");
                    MacroValue.Add(DSDataWarehouse.TableName_Out);
                    // <@CTCLTNAME@> and <@CTCLTNAMEF@> get the same value. Because DSinfo_PJTNAME
                    // was just set to the entity ID, a non-empty entity ID 'E1' gives 'E1_E1'; an
                    // empty one gives DSinfo_PJTNAME alone.
                    MacroArgument.Add(@"<@CTCLTNAME@>");
                    if (!string.IsNullOrEmpty(Default.vEntity_EntityID))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME);
                    else MacroValue.Add(Default.DSinfo_PJTNAME);
                    MacroArgument.Add(@"<@CTCLTNAMEF@>");
                    if (!string.IsNullOrEmpty(Default.vEntity_EntityID))
                        MacroValue.Add(Default.vEntity_EntityID.ToString().Trim() + "_" + Default.DSinfo_PJTNAME);
                    else MacroValue.Add(Default.DSinfo_PJTNAME);

                    // Direct_Command is the shared command text that the rest of the method builds
                    // up, converts and executes. It starts empty here.
                    DSDataWarehouse.Direct_Command = string.Empty;
                    // The indexes default to 1, so when a flag is off the branches below treat the
                    // column as present and clear its strings. With a flag on, FindIndex looks for
                    // a mapped source column whose bracketed name matches the control column name,
                    // ignoring case and trailing commas, and returns -1 when none does.
                    int LoadingColumnE = 1, LoadingColumnU = 1;
                    if (DSConstantArea.Activate_ColumnEntityId)
                        LoadingColumnE = S.vStamentColumnsList.FindIndex(x => DSToolkitBase.DSBracket(x.SourceColumnName).Equals(DSToolkitBase.DSBracket(Load_Name_Column_EntityID.TrimEnd(new char[] { ',' })), StringComparison.CurrentCultureIgnoreCase));
                    if (DSConstantArea.Activate_ColumnUnionId)
                        LoadingColumnU = S.vStamentColumnsList.FindIndex(x => DSToolkitBase.DSBracket(x.SourceColumnName).Equals(DSToolkitBase.DSBracket(Load_Name_Column_UnionID.TrimEnd(new char[] { ',' })), StringComparison.CurrentCultureIgnoreCase));

                    string Load_Definition_Column = string.Empty, Load_Name_Column = string.Empty, Load_Content_Column = string.Empty;
                    // Schemas other than dbo are created on demand: first the default output
                    // schema, then the table's schema if it differs from the default.
                    if (!string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) && !DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo"))
                        DSDataWarehouse.ExecuteNonQuery(@"
                                    IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out), false) + @"') 
                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false) + @"] AUTHORIZATION[dbo]');");
                    if (!string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) && !DSDataWarehouse.TableSchemaName_Out.ToLower().Equals("dbo") && DSDataWarehouse.TableSchemaName_Out != DSDataWarehouse.DefaultSchemaName_Out)
                        DSDataWarehouse.ExecuteNonQuery(@"
                                    IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), false) + @"') 
                                        EXECUTE('CREATE SCHEMA[" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false) + @"] AUTHORIZATION[dbo]');");


                    // When the flag is off or the source itself supplies the entity column, all
                    // entity strings are cleared, so no extra column is added or filled.
                    // Otherwise, with TruncateTable_on set, the entity column is added to the
                    // existing target now and its null values are set to the entity ID.
                    if (LoadingColumnE != -1)
                        Load_Script_Add_Column_Control = Load_Script_Column_EntityID =
                            Load_Content_Column_EntityID = Load_Definition_Column_EntityID = Load_Name_Column_EntityID = string.Empty;
                    else if (DSConstantArea.TruncateTable_on)
                    {
                        if (DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(Load_Script_Column_EntityID))
                        {
                            // This script goes straight through Master_SqlCommand with the names
                            // and run ID already in place, so it does not depend on the macro
                            // tokens. A failure rolls back and writes MT = 1 log rows.
                            DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                            " + DSConstantArea.SQLDATEFORMAT + @" 
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                  BEGIN
                                       --IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' AND column_name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"' AND TABLE_SCHEMA = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                       IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + @"' AND object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                           ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "]  ADD " + Load_Definition_Column_EntityID + @";
                                       EXEC('UPDATE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_EntityID + " = ''" + Default.vEntity_EntityID.ToString().Trim() + "'' where " + Load_Name_Column_EntityID + @" is null;')
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                 INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                    (" + '\'' + DSInstanceControl.RunIDInstance_Old + @"', 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                    (" + '\'' + DSInstanceControl.RunIDInstance_Old + @"', '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                            ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                        else
                        {

                            DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                                " + DSConstantArea.SQLDATEFORMAT + @" 
                                BEGIN TRY
                                    BEGIN TRANSACTION;
                                      IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                      BEGIN
                                           IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                            WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_EntityID, false) + "' AND \r\n" +
                      "                                                            object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                           ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "] DROP COLUMN " + Load_Name_Column_EntityID + @";
                                      END
                                    COMMIT TRANSACTION;
                                END TRY
                                BEGIN CATCH
                                     IF @@TRANCOUNT > 0
                                        ROLLBACK TRANSACTION;
                                     INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                        (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                        (<@RunIDInstance@>, '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                                END CATCH;
                                ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }

                    }

                    // The union column follows the same rule: a flag that is off, or a union
                    // column supplied by the source, clears the union strings. Otherwise, with
                    // TruncateTable_on set, the column is added and its null values are set to the
                    // output schema name; when no union name is set, the union definition's column
                    // is dropped if present.
                    if (LoadingColumnU != -1)
                        Load_Name_Column_UnionID = Load_Content_Column_UnionID = Load_Definition_Column_UnionID = LoadMkUnionIDC = string.Empty;
                    else if (DSConstantArea.TruncateTable_on)
                    {
                        if (DSConstantArea.Activate_ColumnUnionId && !string.IsNullOrEmpty(Load_Name_Column_UnionID))
                        {
                            DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                  BEGIN
                                       -- IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' AND column_name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"' AND TABLE_SCHEMA = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                       IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_UnionID, false) + @"' AND object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                          ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "]  ADD " + Load_Definition_Column_UnionID + @" ;
                                       EXEC('UPDATE [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "] SET " + Load_Name_Column_UnionID + " = ''" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + @"''  where  " + Load_Name_Column_UnionID + @" is null;')
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                 IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                 INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                    (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                    (<@RunIDInstance@>, '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                            ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                        else
                        {
                            DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                            " + DSConstantArea.SQLDATEFORMAT + @" 
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                  BEGIN
                                       IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                        WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Definition_Column_UnionID, false) + "' AND \r\n" +
                        "                                                                object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                           ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "] DROP COLUMN " + Load_Definition_Column_UnionID + @";
                                  END
                                COMMIT TRANSACTION; 
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                ROLLBACK TRANSACTION;
                                INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                    (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                    (<@RunIDInstance@>, '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                            ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                    }
                    // MountControls runs with the data source and the statement. IsStandardTable
                    // then decides whether the per-column validity tests for the transformed flag
                    // are built, and its result is passed to the commit as well.
                    MountControls(S_DataSource, S);
                    bool TableStdfy = IsStandardTable(S_DataSource, S);
                    // The control column lists are assembled union first, then entity, with each
                    // part ending in a comma. Example: union parts A and entity parts B give
                    // 'A,B,' for the definition, name and content lists, ready to sit in front of
                    // the mapped columns.
                    if (DSConstantArea.Activate_ColumnUnionId && !string.IsNullOrEmpty(Load_Definition_Column_UnionID))
                    {
                        Load_Definition_Column = Load_Definition_Column_UnionID + ",";
                        Load_Name_Column = Load_Name_Column_UnionID + ",";
                        Load_Content_Column = Load_Content_Column_UnionID + ",";
                    }
                    if (DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(Load_Definition_Column_EntityID))
                    {
                        Load_Definition_Column = Load_Definition_Column + Load_Definition_Column_EntityID + ",";
                        Load_Name_Column = Load_Name_Column + Load_Name_Column_EntityID + ",";
                        Load_Content_Column = Load_Content_Column + Load_Content_Column_EntityID + ",";
                    }
                    // This local copy shadows the static field of the same name, so clearing or
                    // extending it below leaves RefreshControl.Load_Name_Column_TransformedID
                    // unchanged.
                    var Load_Name_Column_TransformedID = RefreshControl.Load_Name_Column_TransformedID;

                    // The transformed column is a nullable bit flag.
                    string Load_Definition_Column_TransformedID = Load_Name_Column_TransformedID + @" [bit] NULL";

                    string Load_Content_Column_TransformedID = "", Load_Content_Column_TransformedID1 = "";
                    int NColumn_TransformedID = S.vStamentColumnsList.FindIndex(x => DSToolkitBase.DSBracket(x.SourceColumnName).Equals(DSToolkitBase.DSBracket(Load_Name_Column_TransformedID.TrimEnd(new char[] { ',' })), StringComparison.CurrentCultureIgnoreCase));
                    if (DSDataWarehouse.Master_SqlCommand == null)
                        DSDataWarehouse.OpenMasterConnection();
                    // This method manages the transformed flag column only when the source does
                    // not already supply a column with that name.
                    if (NColumn_TransformedID == -1)
                    {
                        if (DSConstantArea.Activate_ColumnTransformedId)
                        {
                            if (!TableStdfy)
                            {
                                // A validity test is added only for columns with
                                // Temp_Tbl_ForceVMax set whose target type differs from the temp
                                // type. Case order matters because the tests use Contains:
                                // DATETIME2 must be tried before DATETIME, DATE and TIME, which it
                                // also contains, and DATETIME before DATE. Types that match no
                                // case, such as character types, add no test, and the INT case
                                // also matches BIGINT, SMALLINT and TINYINT.
                                foreach (DSStatementColumns item in S.vStamentColumnsList)
                                {
                                    if (item.Temp_Tbl_ForceVMax && item.TargetType.ToLower() != item.Temp_Tbl_Type.ToLower())
                                        switch (item.TargetType.ToUpper())
                                        {
                                            case var t when t?.Contains("DATETIME2") == true:
                                                // The tests are joined with AND, and the first one
                                                // has none in front. Example: a DATE column [D] and
                                                // an INT column [N] give '([D] is null or
                                                // TRY_CAST([D] AS DATE) IS NOT NULL)' AND '([N] is
                                                // null or ISNUMERIC([N]) = 1)'.
                                                Load_Content_Column_TransformedID += " " + (string.IsNullOrEmpty(Load_Content_Column_TransformedID) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(item.TargetColumnName) + " is null or TRY_CAST(" +
                                                    DSToolkitBase.DSBracket(item.TargetColumnName) + " AS DATETIME2) IS NOT NULL)"; break;
                                            case var t when t?.Contains("DATETIME") == true:
                                                Load_Content_Column_TransformedID += " " + (string.IsNullOrEmpty(Load_Content_Column_TransformedID) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(item.TargetColumnName) + " is null or ISDATE(" +
                                                    DSToolkitBase.DSBracket(item.TargetColumnName) + ") = 1) "; break;
                                            case var t when t?.Contains("DATE") == true:
                                                Load_Content_Column_TransformedID += " " + (string.IsNullOrEmpty(Load_Content_Column_TransformedID) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(item.TargetColumnName) + " is null or TRY_CAST(" +
                                                    DSToolkitBase.DSBracket(item.TargetColumnName) + " AS DATE) IS NOT NULL) "; break;
                                            case var t when t?.Contains("TIME") == true:
                                                Load_Content_Column_TransformedID += " " + (string.IsNullOrEmpty(Load_Content_Column_TransformedID) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(item.TargetColumnName) + " is null or TRY_CAST(" +
                                                    DSToolkitBase.DSBracket(item.TargetColumnName) + " AS TIME) IS NOT NULL) "; break;
                                            case var t when t?.Contains("BIT") == true || t?.Contains("FLOAT") == true ||
                                                t?.Contains("MONEY") == true || t?.Contains("DECIMAL") == true || t?.Contains("INT") == true:
                                                Load_Content_Column_TransformedID += " " + (string.IsNullOrEmpty(Load_Content_Column_TransformedID) ? "" : " AND ") +
                                                    "(" + DSToolkitBase.DSBracket(item.TargetColumnName) + " is null or ISNUMERIC(" +
                                                    DSToolkitBase.DSBracket(item.TargetColumnName) + ") = 1) "; break;
                                        }
                                }
                            }
                            // With no tests, the transformed column's name and definition are
                            // cleared for this call, so no flag column is added or selected.
                            if (string.IsNullOrEmpty(Load_Content_Column_TransformedID))
                            {
                                Load_Name_Column_TransformedID = Load_Definition_Column_TransformedID = "";
                            }
                            else
                            {
                                // Two forms are built from the same tests. One is a predicate that
                                // is true for rows failing any test, passed to the commit; the
                                // other is a select expression that yields 1 for a failing row and
                                // 0 otherwise, named as the flag column. The ALTER adds the bit
                                // column to an existing target when it is missing.
                                Load_Content_Column_TransformedID1 = "(CASE WHEN " + Load_Content_Column_TransformedID + " THEN 0 else 1 END) = 1";
                                Load_Content_Column_TransformedID = "CASE WHEN " + Load_Content_Column_TransformedID +
                                        " THEN 0 else 1 END AS " + Load_Name_Column_TransformedID;
                                DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                                " + DSConstantArea.SQLDATEFORMAT + @"
                                BEGIN TRY
                                    BEGIN TRANSACTION;
                                      IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                      BEGIN
                                           --IF NOT EXISTS(SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WITH (NOLOCK) WHERE table_name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' AND column_name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedID, false) + @"' AND TABLE_SCHEMA = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                           IF NOT EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedID, false) + @"' AND object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                           ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "]  ADD " + Load_Definition_Column_TransformedID + @" ;
                                      END
                                    COMMIT TRANSACTION;
                                END TRY
                                BEGIN CATCH
                                    IF @@TRANCOUNT > 0
                                        ROLLBACK TRANSACTION;
                                    INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                        (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                        (<@RunIDInstance@>, '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                                END CATCH;
                            ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            }
                        }
                        else
                        {
                            // With the transformed flag disabled, the flag column is dropped from
                            // the target if present, and the local name and definition are
                            // cleared.
                            DSDataWarehouse.Master_SqlCommand.CommandText = (@"
                            " + DSConstantArea.SQLDATEFORMAT + @"
                            BEGIN TRY
                                BEGIN TRANSACTION;
                                  IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' and schema_Name(schema_id) = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"')
                                  BEGIN
                                       IF EXISTS(SELECT 1 FROM sys.columns WITH (NOLOCK) 
                                                        WHERE name = N'" + DSToolkitBase.DSUnBracket(Load_Name_Column_TransformedID, false) + "' AND \r\n" +
                        "                                                                object_id = OBJECT_ID(N'" + DSToolkitBase.DSBracket(DSDataWarehouse.TableSchemaName_Out) + "." + DSToolkitBase.DSBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out)) + @"'))
                                       ALTER TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "] DROP COLUMN " + Load_Name_Column_TransformedID + @";
                                  END
                                COMMIT TRANSACTION;
                            END TRY
                            BEGIN CATCH
                                IF @@TRANCOUNT > 0
                                    ROLLBACK TRANSACTION;
                                INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @" ([RefreshRunID],[Desc],[MT]) VALUES
                                                    (<@RunIDInstance@>, 'Msg ' + Rtrim(CAST(0501203 AS  Char(15))) + ', Level ' + Rtrim(CAST(50 AS  Char(15))) + ', State ' + Rtrim(CAST(50 AS  Char(15))) + ', Line 0',1),
                                                    (<@RunIDInstance@>, '          [" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"] Error : ' + ERROR_MESSAGE(),1)
                            END CATCH;
                            ").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            Load_Name_Column_TransformedID = Load_Definition_Column_TransformedID = "";
                        }
                        // The command text set by whichever branch above ran is executed here.
                        DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                    }
                    // The --ADDCOLUMNTRUE marker is removed before the add-column script is used.
                    Load_Script_Add_Column_Control = Load_Script_Add_Column_Control.Replace("--ADDCOLUMNTRUE", "");
                    // The transformed column joins the three lists only when its flag is on and
                    // its definition survived. ColumnListPK holds column names, ColumListSel the
                    // select expressions and ColumListRaw the column definitions, and each starts
                    // with the union and entity parts.
                    bool TransformedEmpty = !DSConstantArea.Activate_ColumnTransformedId || string.IsNullOrEmpty(Load_Definition_Column_TransformedID);
                    string ColumnListPK = Load_Name_Column + (TransformedEmpty ? "" : Load_Name_Column_TransformedID + ",");
                    string ColumListSel = Load_Content_Column + (TransformedEmpty ? "" : Load_Content_Column_TransformedID + ",");
                    string ColumListRaw = Load_Definition_Column + (TransformedEmpty ? "" : Load_Definition_Column_TransformedID + ",");

                    // Create-only mode creates the target table when it is missing, with the
                    // control column definitions placed before the mapped final structure, and
                    // returns without extracting data. The return sits inside the try, so the
                    // finally block still drops the staging tables.
                    if (JustCheckCreate)
                    {
                        DSDataWarehouse.Direct_Command = @"IF NOT EXISTS(" + IsObjectsTargetExist + @") CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>] (" + ColumListRaw + @"<@CTCreateTBL@>);";
                        DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Direct_Command = ConvertParameters(DSDataWarehouse.Direct_Command);
                        if (DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600))
                        {
                            ClearResult();
                            Result_Loadoftable = 1;
                            return true;
                        }
                        MergeMessageResult(Execute_Return_Error, false);
                        Result_Loadoftable = 0;
                        return false;
                    }

                    // For type ID 2, the paging counters, delta values and Table_COUNT are reset
                    // only when block reading is off or the skip counter is zero. Otherwise the
                    // static counters carry over from the previous call, and reading continues
                    // from them.
                    if (S_DataSource.vDataSource_TypeID == 2)
                        if (!Odata_ActiveBlockReading || Odata_SkipCounter == 0)
                        {
                            Odata_SkipCounter2 = Odata_SkipCounter = 0;
                            Delta_Conditional_Target_Value = Delta_Conditional_Source_Value = string.Empty;
                            Table_COUNT = 0;
                        }
                    DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Direct_Command;

                    // DSBulkCopy_RowCount is zeroed so a count left from another table cannot be
                    // reported; the loader or the _Temp count fills it later.
                    DSBulkCopy_RowCount = 0;

                    try
                    {

                        #region Delta Load

                        Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
                        // The staging stage runs only when ExecuteNonQuery on Direct_Command
                        // reports success. Otherwise remapping is flagged for the next run and
                        // Result_Loadoftable becomes -1.
                        if (DSDataWarehouse.ExecuteNonQuery(DSDataWarehouse.Direct_Command))
                        {
                            Parcial_BlockCounter = 0;
                            // A connection failure, or an error already in ComandResult, skips
                            // extraction and leaves Result_Loadoftable at 0.
                            if (!DSDataWarehouse.ConnectionFailure && string.IsNullOrEmpty(ComandResult))
                            {
                                // When mapping left no key list, the earlier PKcolumnList is
                                // restored without the delta control column. Example: 'Id,Dt' with
                                // delta column 'Dt' has no 'Dt,' to remove, so only ',Dt' is
                                // removed, leaving 'Id'.
                                if (string.IsNullOrEmpty(S.Work_LoadPKColumns) && !string.IsNullOrEmpty(PKcolumnList) &&
                                   S.Work_LoadPKColumns != PKcolumnList && S.Work_DeltaColumnCntrl != PKcolumnList)
                                {
                                    if (PKcolumnList.Contains(S.Work_DeltaColumnCntrl) && S.Work_DeltaColumnCntrl != "")
                                    {
                                        PKcolumnList = PKcolumnList.Replace(S.Work_DeltaColumnCntrl + ",", "").Replace("," + S.Work_DeltaColumnCntrl, "");
                                        S.Work_LoadPKColumns = PKcolumnList;
                                    }
                                    else S.Work_LoadPKColumns = PKcolumnList.Replace("[],", "");
                                }
                                ComTablename = string.Empty;
                                string DeltaControlValue2Connect = string.Empty;
                                // Job types 2 and 3 are the 'Replace' and 'Upsert' loads, as the
                                // messages below name them. An empty target table turns the run
                                // into an initial load.
                                if (Work_JobType == 2 || Work_JobType == 3)
                                {
                                    if (!Load_Initial && DSDataWarehouse.DSCount(DSDataWarehouse.TableName_Out, DSDataWarehouse.TableSchemaName_Out, false) == 0)
                                        Load_Initial = true;
                                    // Empty parentheses after 'top 1' are filled with an empty
                                    // string literal, so the delta script still parses when no
                                    // control expression was inserted there.
                                    if (Script_Delta_Value.Contains("top 1 ()"))
                                        Script_Delta_Value = Script_Delta_Value.Replace("top 1 ()", " top 1 ('') ");
                                    // A 'Replace' load with no delta value yet rebuilds the delta
                                    // control for sources other than type ID 2 and mounts the
                                    // controls again. Without a Delta_Function, the load stops
                                    // with the 7441 message.
                                    if (string.IsNullOrEmpty(Delta_Conditional_Source_Value) && Work_JobType == 2)
                                    {
                                        if (S_DataSource.vDataSource_TypeID != 2 && !string.IsNullOrEmpty(Delta_Function))
                                        {
                                            RENBELIXMapping.GetDeltaControl(S);
                                            MountControls(S_DataSource, S);
                                        }
                                        if (string.IsNullOrEmpty(Delta_Function))
                                        {
                                            MergeMessageResult("   DS ERROR : [7441] ||- Table " + DSDataWarehouse.TableName_Out + " : " + S.Work_DeltaColumnCntrl + " Incorrect or misspelled Column used in 'Replace' or 'Upsert'.", false);
                                            return false;
                                        }
                                    }
                                    try
                                    {
                                        // The delta value is queried only when none is known, the
                                        // load is not initial and Load_ConstantAccuracy is not yet
                                        // set. A separate warehouse connection is opened, and the
                                        // first open failure sets ConnectionFailure and returns
                                        // false.
                                        if (string.IsNullOrEmpty(Delta_Conditional_Source_Value) && !Load_Initial && !Load_ConstantAccuracy)
                                        {
                                            using (SqlConnection cnx = new SqlConnection(EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings))
                                            {
                                                DeltaControlValue2Connect = Delta_Conditional_Source_Value;
                                                try { cnx.Open(); }
                                                catch { if (!DSDataWarehouse.ConnectionFailure) { MergeMessageResult("[DS ERROR : 0907] ||" + Default.gAppCnstMessIPv4DataWarehouse, false); DSDataWarehouse.ConnectionFailure = true; return false; } }

                                                if (!string.IsNullOrEmpty(Script_Delta_Value))
                                                {
                                                    try
                                                    {
                                                        // Only the first row is read: column 0, trimmed at
                                                        // the end, becomes the delta value, and column 2 is
                                                        // parsed as the skip counter. A parse failure or SQL
                                                        // error falls through to the retry below.
                                                        SqlDataReader dr = new SqlCommand(Script_Delta_Value, cnx)
                                                        { CommandTimeout = 0 }.ExecuteReader();
                                                        while (dr.Read())
                                                        {
                                                            Delta_Conditional_Source_Value = dr.GetValue(0).ToString().TrimEnd();
                                                            Odata_SkipCounter = long.Parse(dr.GetValue(2).ToString().TrimEnd());
                                                            break;
                                                        }
                                                    }
                                                    catch (Exception ee)
                                                    {
                                                        try
                                                        {
                                                            // The retry runs the same script with its 'ELSE Set'
                                                            // clause commented out. If that also fails, the 7448
                                                            // message names the job type. It adds the error text
                                                            // when both attempts failed with the same message
                                                            // mentioning 'convert', and notes differing source
                                                            // and target delta types; the call then returns
                                                            // false.
                                                            SqlDataReader dr = new SqlCommand(Script_Delta_Value.Replace(@"ELSE Set", "--ELSE Set"), cnx)
                                                            { CommandTimeout = 0 }.ExecuteReader();
                                                            while (dr.Read())
                                                            {
                                                                Delta_Conditional_Source_Value = dr.GetValue(0).ToString().TrimEnd();
                                                                Odata_SkipCounter = long.Parse(dr.GetValue(2).ToString().TrimEnd());
                                                                break;
                                                            }
                                                        }
                                                        catch (Exception errorx)
                                                        {
                                                            MergeMessageResult("[DS ERROR : 7448] ||Problems without load criterion, check Load type (" +
                                                                (Work_JobType == 2 ? "'Replace'" : (Work_JobType == 3 ? "'Upsert'" : "'Replace' or 'Upsert'")) +
                                                                "), table with control field('" + S.Work_DeltaColumnCntrl + "') the value is null, empty, or incompatible format with expected." +
                                                                ((ee.Message == errorx.Message && errorx.Message.Contains("convert")) ? " " + ee.Message : "") +
                                                                ((Delta_DataType_Source != Delta_DataType_Target) ? " The source format is " + Delta_DataType_Source + ", but the target format is " + Delta_DataType_Target + ", direct conversion is not possible." : ""), false);
                                                            Default.DSUtilLog(ComandResult, Script_Delta_Value, Default.gAppCnstETLProdNam, 40, true, DSLog.bDebug_Mapping);
                                                            return false;
                                                        }
                                                    }
                                                }
                                            }
                                            // Load_ConstantAccuracy stops the delta query from
                                            // running again while it stays set. An empty delta
                                            // value makes the load initial, and any other value
                                            // sets Load_ControlIsConstant.
                                            Load_ConstantAccuracy = true;
                                            if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                                                Load_Initial = true;
                                            else Load_ControlIsConstant = true;
                                            // An initial load clears the delta value so the full
                                            // source is read. A positive Odata_SkipCounter2 is
                                            // logged as a previous block being saved to
                                            // Output_TableName.
                                            if (Load_Initial || Load_ControlIsConstant)
                                            {
                                                if (Load_Initial) Delta_Conditional_Source_Value = string.Empty;
                                                if (Odata_SkipCounter2 > 0)
                                                    Default.DSUtilLog("            Extended Page Block Control, Saving Previous Block to " + Output_TableName + " Cumulative Table.", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                                            }
                                            else
                                            {
                                                try
                                                {

                                                    DSBulkCopy_RowCount = (int)Odata_SkipCounter;
                                                    long SkipC = 0;
                                                    if (Delta_Conditional_Source_Value.Equals(DeltaControlValue2Connect))
                                                    {
                                                        if (Odata_SkipCounter2 > 0)
                                                        {
                                                            SkipC = (Odata_SkipCounter - Odata_SkipCounter2);
                                                            Odata_SkipCounter2 = Odata_SkipCounter - SkipC;
                                                            Odata_SkipCounter = SkipC;
                                                            if (Odata_SkipCounter2 > 0)
                                                                Default.DSUtilLog("            Extended page block control(" + S.Work_DeltaColumnCntrl + ") of kept same values(" + Delta_Conditional_Source_Value + ").", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Odata_SkipCounter2 = Odata_SkipCounter;
                                                        Odata_SkipCounter = 0;
                                                    }

                                                }
                                                catch { }
                                            }
                                            Default.DSUtilLog("            Extracting delta value for field '" + S.Work_DeltaColumnCntrl + " " +
                                                (Work_JobType == 2 ? "'Replace'" : (Work_JobType == 3 ? "'Upsert'" : "'Replace' or 'Upsert'")) + @"':
                                                        " + Script_Delta_Value, Script_Delta_Value, Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.gAppFlagDebugO_on);
                                        }
                                        // A zero skip counter is replaced with the row count of
                                        // the table's _Temp2 table.
                                        if (Odata_SkipCounter == 0)
                                            Odata_SkipCounter = DSDataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp2", DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                                        // With a delta value, or for type ID 2, commas in the
                                        // value become dots ('12,5' becomes '12.5') and the loader
                                        // for the source type mounts its controls. Types with no
                                        // case here, such as GSHEET, skip that step.
                                        if (!string.IsNullOrEmpty(Delta_Conditional_Source_Value) || S_DataSource.vDataSource_TypeID == 2)
                                        {
                                            Delta_Conditional_Source_Value = Delta_Conditional_Source_Value.Replace(",", ".");
                                            switch ((DataSource_Type)S_DataSource.vDataSource_TypeID)
                                            {
                                                case DataSource_Type.MSSQL: DSCMSSQLServerLoad.MountControls(); break;
                                                case DataSource_Type.ODBC: DSCODBCLoad.MountControls(ref S); break;
                                                case DataSource_Type.ODATA: RENBELIXOdataLoad.MountControls(ref S); break;
                                                case DataSource_Type.EXCEL: case DataSource_Type.CSV: case DataSource_Type.ACCESS: DSCMSECALoad.MountControls(ref S); break;
                                                case DataSource_Type.POSTGRES: RENBELIXPostgresLoad.MountControls(ref S); break;
                                                case DataSource_Type.MYSQL: case DataSource_Type.MARIADB: RENBELIXMySqlLoad.MountControls(ref S); break;
                                                case DataSource_Type.ORACLE: RENBELIXOracleLoad.MountControls(ref S); break;
                                                case DataSource_Type.CLICKUP: RENBELIXClickupLoad.MountControls(); break;
                                                case DataSource_Type.SQLITE: EvveRo.RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.MountControls(ref S); break;

                                            }
                                            // Except for type ID 1, the key columns are appended
                                            // to Data_Source_Statement with the delta column
                                            // removed. Example: keys '[Id],[Dt]' and delta '[Dt]'
                                            // leave '[Id],', which is trimmed to '[Id]', so
                                            // ',[Id]' is appended.
                                            if (!string.IsNullOrEmpty(S.Work_LoadPKColumns) && S_DataSource.vDataSource_TypeID != 1 && DSToolkitBase.DSBracket(S.Work_LoadPKColumns) != DSToolkitBase.DSBracket(S.Work_DeltaColumnCntrl))
                                                Data_Source_Statement = Data_Source_Statement + "," + DSToolkitBase.DSBracket(S.Work_LoadPKColumns).Replace(" ,", ",").Replace(", ", ",").Replace(DSToolkitBase.DSBracket(S.Work_DeltaColumnCntrl), "").Replace(",,", ",").TrimEnd(new char[] { ',' });
                                        }
                                        else
                                        {

                                            // Without a delta value, outside type ID 2, the load
                                            // has no key list.
                                            S.Work_LoadPKColumns = string.Empty;
                                        }
                                        // Both the source statement and ComTablename have their
                                        // tokens resolved. The target-side delta value is cleared
                                        // here and recomputed after this block.
                                        Data_Source_Statement = ConvertParameters(Data_Source_Statement);

                                        ComTablename = ConvertParameters(ComTablename);
                                        Delta_Conditional_Target_Value = string.Empty;
                                    }
                                    catch (Exception)
                                    {
                                        // Errors in the delta preparation are only logged, with
                                        // the script, the delta value and the source statement,
                                        // and the load goes on.
                                        Default.DSUtilLog("[DS ERROR : 0908]" + DSConstantArea.gAppCstLineSkip +
                                                            "  Command:" + Script_Delta_Value + DSConstantArea.gAppCstLineSkip +
                                                            "  Date Control:'" + Delta_Conditional_Source_Value + "'" + DSConstantArea.gAppCstLineSkip +
                                                            "Complement: '" + Data_Source_Statement + "'", "_", Default.gAppCnstETLProdNam, 1, false, global::ds.tools.lib.DSLog.bDebug_on);
                                    }
                                }
                                // The target-side condition is derived from the source value and
                                // the target delta data type for every job type, including loads
                                // without a delta.
                                Delta_Conditional_Target_Value = RENBELIXMapping.LoadCondition(Delta_DataType_Target, Delta_Conditional_Source_Value);
                                #endregion

                                // Step 1 is set on the dictionary entry. ObjectStats_Key is
                                // fetched through GetStatementObjectStats_Key only while it is 0,
                                // and kept after that.
                                Default.dicStatement[Work_StatementID].Work_RefreshStep = 1;
                                if (Default.dicStatement[Work_StatementID].ObjectStats_Key == 0)
                                    Default.dicStatement[Work_StatementID].ObjectStats_Key = GetStatementObjectStats_Key(S.vStatement_ID, 1);
                                Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
                                DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 2, 1,
                                                            S.vStatement_ID.ToString(), "1", S.vStatement_Name_Statement);

                                // The _Temp staging table is created when missing, with the union
                                // and entity definitions in front of the mapped temporary
                                // structure. Load_Definition_Column is either empty or ends with a
                                // comma, so the concatenation is valid SQL in both cases. The
                                // transformed flag column is not part of staging.
                                DSDataWarehouse.ExecuteNonQuery(
                                " \r\n" +
                                "                                    -- checks the existence of the temporary receiver table\r\n" +
                                "                                    IF NOT EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) \r\n" +
                                "                                        WHERE name = N'" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp' and schema_Name(schema_id) = N'" + DSDataWarehouse.TableSchemaName_Out + "') \r\n" +
                                "                                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" +
                                        DSDataWarehouse.TableName_Out + "_Temp] \r\n" +
                                "                                                (" + Load_Definition_Column + S.Work_LoadTempStructure + @");", DSConstantArea.DefaultCommandTimeout, false, false, null);

                                // Data sources that use bulk-copy column mappings need a column
                                // list. When none exists, a full remap is forced before the copy.
                                if (Default.dicDataSource[S.vStatement_DataSource_Key].BulkCopyColumnMappings &&
                                    S.vStamentColumnsList.Count == 0)
                                {
                                    Default.DSUtilLog("Build column mapping", "_", Default.gAppCnstETLProdNam, 60, false, global::ds.tools.lib.DSLog.bDebug_Mapping);
                                    S.Work_Ctrl_Remapping = S.Work_Ctrl_RemapReset = true;
                                    RENBELIXMapping.NMappingTable(ref S, true);
                                }
                                S.Work_TotalRowCount = 0;
                                // Each non-empty list gets a trailing comma unless its trimmed
                                // form already ends with one, and empty lists stay empty. Example:
                                // 'A' becomes 'A,', while 'A, ' is left as is.
                                Load_Name_Column = !string.IsNullOrEmpty(Load_Name_Column) && !Load_Name_Column.Trim().EndsWith(",") ? Load_Name_Column + "," : Load_Name_Column;
                                Load_Definition_Column = !string.IsNullOrEmpty(Load_Definition_Column) && !Load_Definition_Column.Trim().EndsWith(",") ? Load_Definition_Column + "," : Load_Definition_Column;
                                Load_Content_Column = !string.IsNullOrEmpty(Load_Content_Column) && !Load_Content_Column.Trim().EndsWith(",") ? Load_Content_Column + "," : Load_Content_Column;
                                Load_Name_Column_TransformedID = !string.IsNullOrEmpty(Load_Name_Column_TransformedID) && !Load_Name_Column_TransformedID.Trim().EndsWith(",")
                                    ? Load_Name_Column_TransformedID + "," : Load_Name_Column_TransformedID;

                                Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
                                // The SQL from CheckColumns runs on the warehouse before the copy,
                                // and the final source statement is logged.
                                DSDataWarehouse.ExecuteNonQuery(CheckColumns(S), DSConstantArea.DefaultCommandTimeout, false, false, null);
                                Default.DSUtilLog($"            SQL Statement to Bulk Copy ID({S.vStatement_ID}) : {Data_Source_Statement}", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);

                                // Loaders receive Result_Loadoftable by ref and set it; a type
                                // with no case here leaves it at 0, which later skips the commit.
                                // Some loaders take Load_Name_ and others do not.
                                Result_Loadoftable = 0;
                                try
                                {
                                    switch ((DataSource_Type)S_DataSource.vDataSource_TypeID)

                                    {
                                        case DataSource_Type.MSSQL: DSCMSSQLServerLoad.ExecuteBulkCopy(ref S, Message_Info, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.ODBC: DSCODBCLoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.ODATA: RENBELIXOdataLoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.EXCEL: case DataSource_Type.CSV: case DataSource_Type.ACCESS: DSCMSECALoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.POSTGRES: RENBELIXPostgresLoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.GSHEET: DSCGSheetLoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.MYSQL: case DataSource_Type.MARIADB: RENBELIXMySqlLoad.ExecuteBulkCopy(ref S, Message_Info, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.ORACLE: RENBELIXOracleLoad.ExecuteBulkCopy(ref S, Message_Info, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.CLICKUP: RENBELIXClickupLoad.ExecuteBulkCopy(ref S, Message_Info, Load_Name_, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                        case DataSource_Type.SQLITE: EvveRo.RENBELIX.DatabaseObjects.Load.DSCSQLiteLoad.ExecuteBulkCopy(ref S, Message_Info, ref Result_Loadoftable, Load_Definition_Column, Load_Name_Column, Load_Content_Column); break;
                                    }
                                }
                                catch (Exception error2)
                                {
                                    // A loader exception ends the call with false after logging
                                    // BK10577. The finally blocks still run, including the staging
                                    // cleanup.
                                    Default.DSUtilLog("[DS ERROR: BK10577] General failure while loading data from table, check data sources!",
                                        Default.GetExceptionInformation(error2).ToString(), Default.gAppCnstETLProdNam, 1, true, false);
                                    return false;
                                }
                                finally
                                {
                                    // This finally block refreshes the update line and stops the
                                    // clock even when a loader throws. It reports a row count only
                                    // when Result_Loadoftable is 1.
                                    Default.RefreshUpdtline();
                                    DSTimers.LoadCntrlUpdLinesClock.Stop();
                                    // For 'Replace' or 'Upsert' loads whose source and target
                                    // delta types differ, a zero loader count is replaced by the
                                    // _Temp count only when that count is positive, and type ID 2
                                    // reports nothing here. Other successful loads fall back to
                                    // the _Temp count and always report.
                                    if ((Work_JobType == 2 || Work_JobType == 3) && string.IsNullOrEmpty(ComandResult) &&
                                        Delta_DataType_Source != Delta_DataType_Target && Result_Loadoftable == 1)
                                    {
                                        if (DSBulkCopy_RowCount == 0)
                                        {
                                            Table_RowCount = DSDataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", (DSDataWarehouse.TableSchemaName_Out) ?? "", false);
                                            if (Table_RowCount > 0)
                                                DSBulkCopy_RowCount = Table_RowCount;
                                        }
                                        if (S_DataSource.vDataSource_TypeID != 2)
                                            DSSocket.Updtline(ObjectStats_Key, DSBulkCopy_RowCount);
                                    }
                                    else if (Result_Loadoftable == 1)
                                    {
                                        if (DSBulkCopy_RowCount == 0)
                                        {
                                            Table_RowCount = DSDataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_Temp", (DSDataWarehouse.TableSchemaName_Out) ?? "", false);
                                            DSBulkCopy_RowCount = Table_RowCount;
                                        }
                                        DSSocket.Updtline(ObjectStats_Key, DSBulkCopy_RowCount);
                                    }

                                }
                            }

                        }
                        else
                        {
                            // A failed staging command flags a full remap on the statement and
                            // sets Result_Loadoftable to -1, so the commit is skipped and the call
                            // returns false.
                            S.Work_Ctrl_Remapping = S.Work_Ctrl_RemapReset = true;
                            Result_Loadoftable = -1;
                        }
                        DSDataWarehouse.Direct_Command = "";
                    }
                    catch (Exception wrMethod)
                    {
                        // Exceptions that mention a connection get a 0311 line. Unless the staging
                        // command already failed, a 0312 line follows, with the generic HY000
                        // driver text removed.
                        if (wrMethod.Message.ToUpper().Contains("CONNECTION") && wrMethod.Message.ToUpper().Contains("CONNECTION"))
                            Message_Info = "[DS ERROR : 0311.8707]" + Default.DSinfo_TableName + " - " + wrMethod.Message + DSConstantArea.gAppCstLineSkip;
                        if (Result_Loadoftable != -1)
                            Message_Info = Message_Info + "[DS ERROR : 0312.8710] " + Default.DSinfo_TableName + " - " + wrMethod.Message.Replace("ERROR [HY000] An error has occurred.", "").Replace("ERROR [HY000]", "").Replace("An error has occurred.", "") + DSConstantArea.gAppCstLineSkip;
                        MergeMessageResult(Message_Info, false);
                    }

                    // Step 3 is reported after the copy whatever its outcome. ComandResult is then
                    // published with 'Insert bulk' replaced by 'Data block transfer'.
                    S.Work_RefreshStep = 3;
                    DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, S.Work_RefreshStep, 0,
                                    S.vStatement_ID.ToString(), "1", S.vStatement_Name_Statement);
                    SetMessageResult(ComandResult.Replace("Insert bulk", "Data block transfer"), ComandAbort);
                    Message_Info = Message_Info.Replace("Insert bulk", "Data block transfer");
                    // The steps key joins ObjectType and ObjectId as digits; for example, type 1
                    // and ID 25 give 125. When that step's device is this machine, a successful
                    // load marks the data source Connected. Another device, or an exception in the
                    // check, sets the status to None.
                    if (!string.IsNullOrEmpty(ObjectId.ToString()) && DicRefreshSteps.ContainsKey(int.Parse(string.Format("{0}{1}", ObjectType, ObjectId))))
                    {
                        try
                        {
                            if (Default.IsDeviceHere(DicRefreshSteps[int.Parse(string.Format("{0}{1}", ObjectType, ObjectId))].DeviceKey, Default.vEntity_LocalExecution))
                            {
                                if (Result_Loadoftable == 1 && S_DataSource.vDataSource_Status != DataSourceStatus.Connected)
                                {
                                    S_DataSource.vDataSource_Status = DataSourceStatus.Connected;
                                }
                            }
                            else
                                S_DataSource.vDataSource_Status = DataSourceStatus.None;
                        }
                        catch { S_DataSource.vDataSource_Status = DataSourceStatus.None; }
                    }
                    // A message containing 'target table.' gets a note that two refreshes of the
                    // same table ran at once and that a full refresh should be run again.
                    if (ComandResult.Contains("target table."))
                    {
                        Message_Info = Message_Info.Replace("target table.", "target table." + DSConstantArea.gAppCstLineSkip + "Two or more ETL+ tried to refresh the " +
                            Default.DSinfo_TableName + " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for this table again");

                        SetMessageResult(ComandResult.Replace("target table.", "target table." + DSConstantArea.gAppCstLineSkip + "Two or more ETL+ tried to refresh the " +
                            Default.DSinfo_TableName + " data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for this table again"), ComandAbort);
                    }
                    DSDataWarehouse.Direct_Command = string.Empty;
                    Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
                    // Only a positive load result reaches the commit. Otherwise the details are
                    // logged, unless the progress line shows a retry, and the call returns false.
                    if (Result_Loadoftable > 0)
                    {
                        string commandIndex = string.Empty;
                        if (S_DataSource.vDataSource_TypeID != 2)
                        {
                            // Outside type ID 2, the rows are counted again in the staging table
                            // chosen by Output_TableName's suffix: TableName_Out plus '_Temp2',
                            // '_Temp' or nothing. For example, an output name ending in '_Temp'
                            // counts 'Sales_Temp' for table 'Sales'.
                            var trr = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) +
                                                                                (DSToolkitBase.DSUnBracket(Output_TableName, false).EndsWith("_Temp2") ? "_Temp2" :
                                                                                (DSToolkitBase.DSUnBracket(Output_TableName, false).EndsWith("_Temp") ? "_Temp" : ""));
                            var trr1 = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString().Trim(), false);
                            DSBulkCopy_RowCount = DSDataWarehouse.DSCount(trr, trr1, true);
                        }

                        // CommitTemptoTarget builds the SQL that moves staged rows into the target
                        // from all the column lists, the transformed predicate and the
                        // standard-table flag.
                        DSDataWarehouse.Direct_Command = CommitTemptoTarget(S_DataSource, S, Load_Definition_Column, Load_Name_Column, Load_Content_Column,
                                Load_Name_Column_TransformedID, Load_Content_Column_TransformedID1, ColumListRaw, ColumnListPK, ColumListSel, TableStdfy);
                        // Triple spaces are stripped from the add-column script. With the entity
                        // flag on, the script is appended after the commit SQL as its own batch,
                        // separated by MarksEndBatchBlocks.
                        if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control))
                        {
                            Load_Script_Add_Column_Control = Load_Script_Add_Column_Control.Replace("   ", "");

                            DSDataWarehouse.Direct_Command =
                                DSConstantArea.Activate_ColumnEntityId ?
                                        DSDataWarehouse.Direct_Command + @"
                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + Load_Script_Add_Column_Control + @"
                                "
                                :
                                @"
                                " + Load_Script_Add_Column_Control + @";
                                " + DSConstantArea.MarksEndBatchBlocks + @"
                                " + DSDataWarehouse.Direct_Command;
                        }

                        // An initial load that reached the end of input truncates the target
                        // before the commit. Otherwise an add-column script is wrapped in a
                        // target-exists check as a separate command. That command runs before the
                        // commit when the entity flag is set, for sources other than type ID 2 or
                        // once the end of input is reached.
                        if (Load_Initial && Odata_IsEOF)
                            DSDataWarehouse.Direct_Command = @"
                                IF EXISTS(" + IsObjectsTargetExist + @") 
                                   TRUNCATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>]; 
                            " + DSDataWarehouse.Direct_Command;
                        else if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control))
                        {
                            commandIndex = @"
                                        " + DSConstantArea.SQLDATEFORMAT + @" 
                                        IF EXISTS(" + IsObjectsTargetExist + @")
                                        Begin
                                            " + Load_Script_Add_Column_Control + @"
                                        End" + DSConstantArea.gAppCstLineSkip;
                        }

                        // A final batch drops the _Temp, _TempStamp and _TempClone tables. The
                        // finally block below repeats these drops, so they also happen when the
                        // commit is never reached.
                        DSDataWarehouse.Direct_Command = DSDataWarehouse.Direct_Command + 
                                                @DSConstantArea.MarksEndBatchBlocks + @"
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) 
                                                        WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and 
                                                                schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) 
                                                        WHERE name = N'<@CTTBLNAME_QUOTE@>_TempStamp' and 
                                                                schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempStamp]; 
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) 
                                                        WHERE name = N'<@CTTBLNAME_QUOTE@>_TempClone' and 
                                                                schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempClone];";

                        LoadMkUnionIDC = ConvertParameters(LoadMkUnionIDC);
                        if (S_DataSource.vDataSource_TypeID != 2 || Odata_IsEOF)
                        {
                            if (DSConstantArea.Activate_ColumnEntityId && !string.IsNullOrEmpty(commandIndex))
                            {
                                DSDataWarehouse.Master_SqlCommand.CommandText = commandIndex = ConvertParameters(commandIndex);
                                DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), DSConstantArea.DefaultCommandTimeout);
                            }

                        }
                        // Tokens are resolved once over the whole batch text. Step 4 is then
                        // reported, and the command is logged with the copied row count.
                        DSDataWarehouse.Direct_Command = DSDataWarehouse.Master_SqlCommand.CommandText = ConvertParameters(DSDataWarehouse.Direct_Command);
                        Default.CheckAllowed_access(S.vStatement_Key, S.vStatement_Name_Statement, S.TablesAssociates);
                        S.Work_RefreshStep = 4;
                        DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, S.Work_RefreshStep, 0,
                                    S.vStatement_ID.ToString(), "1", S.vStatement_Name_Statement);
                        Default.DSUtilLog($@"{DSToolkitBase.DSUnQuotMarks(LoadTitleControl)}. Recording data and transformations in the Data Warehouse. 
                                            {Default.DSinfo_TableName} {DSBulkCopy_RowCount} Rows.", DSDataWarehouse.Direct_Command, Default.gAppCnstETLProdNam, 40, true, DSLog.bDebug_Mapping);
                        if (!DSDataWarehouse.ConnectionFailure)
                        {
                            // The command is split on MarksEndBatchBlocks, and each batch runs
                            // separately with the date format prefix. A failing batch merges its
                            // error, but the following batches still run. Any message in
                            // ComandResult afterwards sets Result_Loadoftable to -1 and ends the
                            // call with false.
                            if (DSDataWarehouse.Direct_Command.Contains(DSConstantArea.MarksEndBatchBlocks))

                                foreach (var item in DSToolkitBase.DSSplitKeyword(DSDataWarehouse.Direct_Command, DSConstantArea.MarksEndBatchBlocks))
                                {
                                    DSDataWarehouse.Master_SqlCommand.CommandText = @"                            " + DSConstantArea.SQLDATEFORMAT + " " + DSConstantArea.gAppCstLineSkip + item;
                                    if (!DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 0))
                                    {
                                        MergeMessageResult(Execute_Return_Error, false);
                                        Default.DSUtilLog(Execute_Return_Error, DSDataWarehouse.Master_SqlCommand.CommandText, Default.gAppCnstETLProdNam, 80, DSLog.bDebug_on, DSLog.bDebug_Mapping);
                                    }
                                }
                            else
                            {
                                DSDataWarehouse.Master_SqlCommand.CommandText = DSConstantArea.SQLDATEFORMAT + DSDataWarehouse.Direct_Command;
                                if (!DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 0))
                                {
                                    MergeMessageResult(Execute_Return_Error, false);
                                }
                            }
                            if (!string.IsNullOrEmpty(ComandResult))
                            {
                                Result_Loadoftable = -1;
                                return false;
                            }
                        }
                        DSDataWarehouse.Direct_Command = string.Empty;

                        // Step 5 marks completion; type ID 2 stays at step 3 while Odata_IsEOF is
                        // false.
                        if (S_DataSource.vDataSource_TypeID != 2 || Odata_IsEOF)
                            S.Work_RefreshStep = 5;
                        else
                            S.Work_RefreshStep = 3;
                        DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, S.Work_RefreshStep, 0,
                                    S.vStatement_ID.ToString(), "1", S.vStatement_Name_Statement);

                    }
                    else
                    {
                        // The failure details include the progress line, the cleaned ComandResult,
                        // the source statement and the staging structure, written at mapping debug
                        // level.
                        if (!RefreshUIDisplay.DSTskEvCpLine.ToString().ToLower().Contains("retry"))
                            Default.DSUtilLog(RefreshUIDisplay.DSTskEvCpLine + @"
									   " + ComandResult.ToString().Replace(DSConstantArea.gAppCstLineSkip, "") + @"
									   " + Data_Source_Statement + @"
									   [" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "].[" + DSDataWarehouse.TableName_Out + "] (" + S.Work_LoadTempStructure + ")", "_",
                                                                Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_Mapping);
                        return false;
                    }
                }
                catch (Exception onError)
                {
                    // Any exception in the extraction block is logged with Direct_Command. The
                    // warehouse message is merged, and ConnectionFailure set, only the first time,
                    // and Message_Info gains the message only once.
                    Default.DSUtilLog($"[DS ERROR : 0313,{DSToolkitBase.LineNumber()}] " + onError.Message + DSConstantArea.gAppCstLineSkip + DSDataWarehouse.Direct_Command, Default.GetExceptionInformation(onError).ToString()
                                , Default.gAppCnstETLProdNam, 40, true, false);
                    if (!DSDataWarehouse.ConnectionFailure)
                    {
                        MergeMessageResult($"[DS ERROR : 0313,{DSToolkitBase.LineNumber()}] " + Default.gAppCnstMessIPv4DataWarehouse, false);
                        DSDataWarehouse.ConnectionFailure = true;
                    }
                    if (!Message_Info.Contains(Default.gAppCnstMessIPv4DataWarehouse))
                        Message_Info += $"[DS ERROR : 0313,{DSToolkitBase.LineNumber()}] " + Default.gAppCnstMessIPv4DataWarehouse + DSConstantArea.gAppCstLineSkip;
                }
                finally
                {
                    // This finally block always drops the staging tables. _InvalidData is dropped
                    // only when its count is zero, so a table that received rows is kept.
                    DSDataWarehouse.Direct_Command = @"
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp'      and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_TempStamp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempStamp]; 
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_TempClone' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_TempClone];";
                    if (DSDataWarehouse.DSCount(DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out, false) + "_InvalidData", (DSDataWarehouse.TableSchemaName_Out) ?? "", false) == 0)
                        DSDataWarehouse.Direct_Command += @"
                                               IF EXISTS(SELECT 1 FROM sys.objects WITH(NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_InvalidData'      and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_InvalidData];";
                    DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Direct_Command = ConvertParameters(DSDataWarehouse.Direct_Command);
                    DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                    DSDataWarehouse.Direct_Command = string.Empty;
                }
            }
            DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Direct_Command = ConvertParameters(DSDataWarehouse.Direct_Command);
            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
            DSDataWarehouse.Direct_Command = string.Empty;

            // The end log line reports OK only for a result of 1.
            Default.DSUtilLog("         End - " + (Result_Loadoftable == 1 ? " OK" : " Failure") + " [RL " + DSToolkitBase.LineNumber() + "]", "_", Default.gAppCnstETLProdNam, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
            RefreshUIDisplay.DSTskEvCpLine = " ";

            // Log copying needs a fresh warehouse connection. An open failure sets
            // ConnectionFailure, logs SQL errors with their number, and skips the copying.
            if (!DSDataWarehouse.ConnectionFailure)
            {
                string linetoPast = string.Empty, Issued = string.Empty;
                try
                {
                    using (SqlConnection cnx = new SqlConnection(DSDataWarehouse.ConnectionStrings))
                    {
                        try { cnx.Open(); }
                        catch (SqlException erS)
                        {
                            Default.DSUtilLog($"[DS ERROR : DW0915.{erS.Number},{DSToolkitBase.LineNumber()}] {erS.Message}", Default.GetExceptionInformation(erS).ToString(), Default.gAppCnstETLProdNam, 1, true, false);
                            DSDataWarehouse.ConnectionFailure = true;
                        }
                        catch (Exception erS)
                        {
                            if (!DSDataWarehouse.ConnectionFailure)
                            {
                                Default.DSUtilLog($"[DS ERROR : DW0915,{DSToolkitBase.LineNumber()}] The specific server requested by the login cannot be opened. The client with the specified IP address does not have permission to access the server.", Default.GetExceptionInformation(erS).ToString(), Default.gAppCnstETLProdNam, 1, true, false);
                                DSDataWarehouse.ConnectionFailure = true;
                            }
                        }
                        if (!DSDataWarehouse.ConnectionFailure)
                        {
                            // The query reads this run's MT = 1 log rows in key order. The
                            // trailing space inside the quoted run ID does not change the match,
                            // because SQL Server ignores trailing spaces when comparing strings
                            // with =. A CommandTimeout of 0 lets the reader wait without limit.
                            SqlCommand sqlLog = new SqlCommand(@"
                                " + DSConstantArea.SQLDATEFORMAT + @"
                                SELECT Replace(convert(char(23), [DateTime], 126), 'T', ' '), [Desc] 
                                    FROM " + Default.vDataWarehouse_zLog_ETLName + @" 
                                        Where RefreshRunID = '" + DSInstanceControl.RunIDInstance_Old + @" ' and [MT] = 1 
                                    Order by RefreshRunID,zLog_ETL_key", cnx) { CommandTimeout = 0 };
                            DSDataWarehouse.Direct_Command = string.Empty;
                            SqlDataReader ReadG = sqlLog.ExecuteReader();
                            while (ReadG.Read())
                                if (!ComandResult.Contains(DSToolkitBase.DSQuotMarks(ReadG.GetValue(1).ToString())))
                                {
                                    Issued = string.Format("{0},{1},\r\n                                        {2},{3},\r\n                                        <@RunIDInstance@>, '{4}', 1,'{5}','{6}'",
                                                        Default.vEntity_Key.Trim(),
                                                        string.IsNullOrEmpty(Default.vEntity_EntityID.ToString()) ? "NULL" : "'" + Default.vEntity_EntityID.ToString() + "'",
                                                        string.IsNullOrEmpty(Job_Key_Active) ? "NULL" : Job_Key_Active.ToString(),
                                                        string.IsNullOrEmpty(Default.vUser_Key) ? "NULL" : Default.vUser_Key.ToString(),
                                                        DSToolkitBase.DSQuotMarks(ReadG.GetValue(1).ToString()),
                                                        Default.gAppEnv_DeviceUserName, ReadG.GetValue(0));
                                    linetoPast += string.Format(@"INSERT INTO {0} ([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],
                                                        [ResultType],[DeviceUserName],[DateTime],ProcessRunID, [DateTime_UI]) VALUES({1},{2}, DATEADD(MINUTE,{3}, '{4}'));",
                                                                                Default.vMetaDataSystem_zLog_ETLName, Issued, DSInstanceControl.DSProcessRunID, Default.vEntity_TimeZone, ReadG.GetValue(0));
                                    DSDataWarehouse.Direct_Command = DSDataWarehouse.Direct_Command + @"INSERT INTO " + Default.vDataWarehouse_zLog_ETLName + @"([Entity_Key],[EntityID],[Job_Key],User_Key,[RefreshRunID],[Desc],
                                                        [ResultType],[DeviceUserName],[DateTime]) VALUES (" + Issued + @");";
                                }
                            // The reader is closed before sqlLog is reused on the same connection,
                            // because a connection allows only one open reader at a time unless
                            // MARS is enabled.
                            ReadG.Close();
                            // CommandD deletes this run's MT = 1 rows, then every row older than
                            // 15 days. Both deletes work in chunks of SQLBlockSize1K rows, each
                            // committed separately with a one-second pause, so each transaction
                            // stays small. CommandD runs before the queued warehouse inserts, so
                            // it does not delete the rows that were just copied.
                            string CommandD = string.Format(@"
                                        {0}
                                        DECLARE @WaitDelay VARCHAR(8) = '00:00:01';  -- 1 second wait
                                        WHILE (1 = 1)
                                        BEGIN
                                            BEGIN TRANSACTION;

                                            DELETE TOP({1}) FROM {2} WITH (ROWLOCK) WHERE RefreshRunID =  @RefreshRunID AND [MT] = 1;

                                            IF @@ROWCOUNT = 0
                                            BEGIN
                                                COMMIT TRANSACTION;
                                                BREAK;
                                            END
    
                                            COMMIT TRANSACTION;
    
                                            WAITFOR DELAY @WaitDelay;
                                        END;

                                        WHILE (1 = 1)
                                        BEGIN
                                            BEGIN TRANSACTION;

                                            DELETE TOP({3}) FROM {4} WITH (ROWLOCK) WHERE [DateTime] < DATEADD(day, -15, GETDATE());

                                            IF @@ROWCOUNT = 0
                                            BEGIN
                                                COMMIT TRANSACTION;
                                                BREAK;
                                            END

                                            COMMIT TRANSACTION;
    
                                            WAITFOR DELAY @WaitDelay;
                                        END;", DSConstantArea.SQLDATEFORMAT,
                                                                            SQLBlockSize1K, Default.vDataWarehouse_zLog_ETLName,
                                                                                SQLBlockSize1K, Default.vDataWarehouse_zLog_ETLName);

                            SqlParameter[] parameters = {
                                              new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old.ToString()},
                                              new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID}
                                                            };
                            DSDataWarehouse.ExecuteNonQuery(CommandD, DSConstantArea.DefaultCommandTimeout, true, true, parameters);
                            // The metadata control tables are created while the ControlTableCreate
                            // flag is set, with 'zPelvoTor' replaced by 'dbo', and the flag is
                            // then cleared.
                            if (DSMetaDataSystem.ControlTableCreate)
                            {
                                DSMetaDataSystem.ExecuteNonQuery((@"
                                    " + DSDataWarehouse.Statement_TableStats + @"
                                    " + DSDataWarehouse.Statement_Log_ETL + @" 
                                    " + DSDataWarehouse.Statement_EntityAttribute).Replace("zPelvoTor", "dbo"), DSConstantArea.DefaultCommandTimeout, global::ds.tools.lib.DSLog.bDebug_on, true, null, false);
                                DSMetaDataSystem.ControlTableCreate = false;
                            }

                            // Stats rows are limited to this run, this table and a DTBegin at or
                            // after the start time recorded earlier. ObjectTID is split as text:
                            // CAST to CHAR(10) pads 1234 to ten characters, so ObjectType is '1'
                            // and ObjectId is '234' followed by padding.
                            sqlLog.CommandText = (DSConstantArea.SQLDATEFORMAT + @"
                                SELECT [TableName],[RefreshRunID],[EntityID],Convert(varchar(20), DTBegin, 120),Convert(varchar(20), DTEnd, 120),[RowsBefore],[RowsDeleted],[RowsUpdated],
                                [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],[ObjectTID], 
                                SUBSTRING(CAST([ObjectTID] AS CHAR(10)),1,1) as ObjectType, 
                                SUBSTRING(CAST([ObjectTID] AS CHAR(10)),2,9) as ObjectId FROM " + Default.vDataWarehouse_zLog_TableStatsName + @" WITH (NOLOCK) 
                                        Where RefreshRunID = <@RunIDInstance@> AND 
                                        TableName = '" + DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + @"' AND 
                                        DTBegin >= CONVERT(DATETIME, '" + Default.DTBSDateSTART + @"') 
                                            Order by RefreshRunID,zLog_TableStats_Key").Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                            // CommandTimeout is in seconds, so this reader gets 1500 seconds.
                            sqlLog.CommandTimeout = 1500;
                            SqlDataReader ReadG1 = sqlLog.ExecuteReader();
                            while (ReadG1.Read())
                                if (!ComandResult.Contains(DSToolkitBase.DSQuotMarks(ReadG1.GetValue(1).ToString())))
                                {
                                    // Issued is the VALUES list for one stats row. Empty numeric
                                    // columns become NULL, and the table name and refresh criteria
                                    // are quoted with DSQuotMarks.
                                    Issued = string.Format(@"{0},'{1}',
                                            '{2}','{3}','{4}', 
                                            '{5}',{6},
                                            {7},
                                            {8},
                                            {9},
                                            {10},
                                            {11},
                                            '{12}',
                                            {13},
                                            {14}", Default.vEntity_Key.Trim(),
                                                                DSToolkitBase.DSQuotMarks(ReadG1.GetValue(0).ToString()), ReadG1.GetValue(1),
                                                                                ReadG1.GetValue(2), ReadG1.GetValue(3), ReadG1.GetValue(4), string.IsNullOrEmpty(ReadG1.GetValue(5).ToString()) ? "NULL" : ReadG1.GetValue(5).ToString(),
                                                                                string.IsNullOrEmpty(ReadG1.GetValue(6).ToString()) ? "NULL" : ReadG1.GetValue(6).ToString(), string.IsNullOrEmpty(ReadG1.GetValue(7).ToString()) ? "NULL" : ReadG1.GetValue(7).ToString(),
                                                                                string.IsNullOrEmpty(ReadG1.GetValue(8).ToString()) ? "NULL" : ReadG1.GetValue(8).ToString(), string.IsNullOrEmpty(ReadG1.GetValue(9).ToString()) ? "NULL" : ReadG1.GetValue(9).ToString(),
                                                                                string.IsNullOrEmpty(ReadG1.GetValue(10).ToString()) ? "NULL" : ReadG1.GetValue(10).ToString(), DSToolkitBase.DSQuotMarks(ReadG1.GetValue(11).ToString()), string.IsNullOrEmpty(ReadG1.GetValue(12).ToString()) ? "NULL" : ReadG1.GetValue(12).ToString(),
                                                                                string.IsNullOrEmpty(ReadG1.GetValue(12).ToString()) ? "NULL" : ReadG1.GetValue(14).ToString());
                                    // The metadata insert is skipped when a row for this entity,
                                    // run and ObjectTID already exists. The matching
                                    // zLog_ObjectStats row of the run is updated with the same
                                    // counts, and the ObjectType and ObjectID filter is added only
                                    // when ObjectTID has a value.
                                    linetoPast += string.Format(@"
                                    IF NOT EXISTS(SELECT 1 FROM {0}  WITH (NOLOCK) 
                                        WHERE [Entity_Key] = {1} and [RefreshRunID] = <@RunIDInstance@> and 
                                        [ObjectTID] = {2} )
                                    INSERT INTO {3} 
                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],
                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID,[StatementID],ProcessRunID) 
                                       VALUES ({4},{5});
                                    
                                    UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK) 
                                        SET [RowsBefore] = {6},
                                        [RowsDeleted] = {7},
                                        [RowsUpdated] = {8},
                                        [RowsKept] = {9},
                                        [RowsInserted] = {10},
                                        [RowsAfter] = {11},
                                        [RefreshCriteria] = '{12}'
-- , [ProcessRunID] = {13}
                                            From [zLog_ObjectStats]  WHERE [RefreshRunID] = <@RunIDInstance@> And [ObjectType] = 1 
                                                    {14}
                                        ;", Default.vMetaDataSystem_zLog_TableStatsName, Default.vEntity_Key.Trim(),
                                        string.IsNullOrEmpty(ReadG1.GetValue(12).ToString()) ? "NULL" : ReadG1.GetValue(12).ToString(),
                                         Default.vMetaDataSystem_zLog_TableStatsName, Issued,
                                        DSInstanceControl.DSProcessRunID, string.IsNullOrEmpty(ReadG1.GetValue(5).ToString()) ? "NULL" : ReadG1.GetValue(5).ToString(),
                                        string.IsNullOrEmpty(ReadG1.GetValue(6).ToString()) ? "NULL" : ReadG1.GetValue(6).ToString(), string.IsNullOrEmpty(ReadG1.GetValue(7).ToString()) ? "NULL" : ReadG1.GetValue(7).ToString(),
                                        string.IsNullOrEmpty(ReadG1.GetValue(8).ToString()) ? "NULL" : ReadG1.GetValue(8).ToString(), string.IsNullOrEmpty(ReadG1.GetValue(9).ToString()) ? "NULL" : ReadG1.GetValue(9).ToString(),
                                        string.IsNullOrEmpty(ReadG1.GetValue(10).ToString()) ? "NULL" : ReadG1.GetValue(10).ToString(), DSToolkitBase.DSQuotMarks(ReadG1.GetValue(11).ToString()),
                                        DSInstanceControl.DSProcessRunID, string.IsNullOrEmpty(ReadG1.GetValue(12).ToString()) ? "" : " And ObjectType = " + ReadG1.GetValue(13).ToString() + @" And 
                                                           ObjectID = " + ReadG1.GetValue(14).ToString());

                                    // The warehouse stats insert is guarded by entity, run and
                                    // RowsBefore rather than by ObjectTID.
                                    DSDataWarehouse.Direct_Command = DSDataWarehouse.Direct_Command + @"
                                    IF NOT EXISTS(SELECT 1 FROM " + Default.vDataWarehouse_zLog_TableStatsName + @"  WITH (NOLOCK) 
                                        WHERE [Entity_Key] = " + Default.vEntity_Key.Trim() + @" and [RefreshRunID] = <@RunIDInstance@> and 
                                        [RowsBefore] = " + (string.IsNullOrEmpty(ReadG1.GetValue(5).ToString()) ? "NULL" : ReadG1.GetValue(5).ToString()) + @" )
                                        INSERT INTO " + Default.vDataWarehouse_zLog_TableStatsName + @" 
                                            ([Entity_Key],[TableName],[RefreshRunID],[EntityID],[DTBegin],[DTEnd],[RowsBefore],[RowsDeleted],[RowsUpdated],
                                            [RowsKept],[RowsInserted],[RowsAfter],[RefreshCriteria],ObjectTID,[StatementID]) 
                                       VALUES (" + Issued + @");";
                                }
                        }
                        // A pending structural modification flag is cleared both in the Statement
                        // row and on the cached statement.
                        if (S.Work_UI_IsStructModify)
                        {
                            linetoPast += string.Format(@"
                                    UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  SET [StructuralModification] = 0 From [Statement] 
                                            WHERE [Entity_Key] = {0} and StatementID = {1}", Default.vEntity_Key.Trim(), S.vStatement_ID);
                            S.Work_UI_IsStructModify = false;
                        }
                        // The run token is replaced in the metadata batch, which then runs with
                        // 'zPelvoTor' mapped to 'dbo'.
                        linetoPast = linetoPast.Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");
                        if (!string.IsNullOrEmpty(linetoPast))
                            DSMetaDataSystem.ExecuteNonQuery(DSConstantArea.gAppCstLineSkip + linetoPast.Replace("zPelvoTor", "dbo"), 0, true, true, null, false);

                        // The queued warehouse log and stats inserts run last, after their tokens
                        // are resolved.
                        if (!string.IsNullOrEmpty(DSDataWarehouse.Direct_Command))
                        {
                            DSDataWarehouse.Master_SqlCommand.CommandText = DSDataWarehouse.Direct_Command = ConvertParameters(DSDataWarehouse.Direct_Command);
                            DSDataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber(), 1600);
                        }
                    }
                }
                catch (Exception onError)
                {
                    // A failure anywhere in log copying is only logged, with the command text and
                    // the metadata batch; the refresh result is unaffected.
                    Default.DSUtilLog("[DS ERROR : 9809](Debug) - Log Generation Failed.", Default.GetExceptionInformation(onError).ToString() + DSConstantArea.gAppCstLineSkip +
                        DSDataWarehouse.Master_SqlCommand.CommandText + DSConstantArea.gAppCstLineSkip + linetoPast, Default.gAppCnstETLProdNam, 40, true, global::ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }
            }

            DSDataWarehouse.Direct_Command = string.Empty;
            DSTimers.LoadCntrlUpdLinesClock.Stop();
            // After a successful load, the target's rows are counted, and the Statement row for
            // VersionSequential 0 gets the refresh time, the update time and the total row count.
            // Any failure here is ignored, and the call still returns true.
            if (Result_Loadoftable == 1)
            {
                try
                {
                    long TotalRowCount = DSDataWarehouse.DSCount(DSDataWarehouse.TableName_Out ?? "", DSDataWarehouse.TableSchemaName_Out ?? "", false);

                    string CommandD = @"
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  SET LastDataRefreshAt = getdate(), UpdatedAt = getdate(),TotalRowCount = @TotalRowCount 
                                    From [Statement]  WHERE Entity_Key = @Entity_Key and VersionSequential = 0 and
                                [StatementID]  = @StatementID";

                    SqlParameter[] parameters = {
                                        new SqlParameter("@Entity_Key", SqlDbType.NVarChar, 200) { Value = int.Parse( Default.vEntity_Key)},
                                        new SqlParameter("@StatementID", SqlDbType.Int) { Value = S.vStatement_ID},
                                        new SqlParameter("@StatementDate", SqlDbType.NVarChar, 30) { Value = Default.vEntity_Version },
                                        new SqlParameter("@TotalRowCount", SqlDbType.Int) { Value = (int)TotalRowCount }
                    };

                    DSMetaDataSystem.ExecuteNonQuery(CommandD, DSConstantArea.DefaultCommandTimeout, true, true, parameters, false);
                }
                catch
                { }
                return true;
            }
            // Every other outcome, including a caught extraction exception, ends with false.
            return false;
        }
    }
}
