/*
 * Loads ETL metadata into the shared Default dictionaries and builds SQL text for data source
 * updates. FillDictionaryScript and FillDictionaryStatement each take the caller's SqlCommand,
 * replace its CommandText and stream rows into Default.dicScript and Default.dicStatement. The
 * statement loader also reads and writes the static LstStatementId and LstDataSourceId filters and
 * Default.vEntity_LoadedAt, so a later filtered call can fetch only rows changed since the
 * previous load. DSNumericIdList normalizes those id lists before they go into IN clauses.
 * BuildDataSourceUpdateScript only returns an UPDATE as text. SyncETLviewWithDataWarehouse
 * compares a statement's stored stamp with the view's modify date in the data warehouse and
 * reports whether work may proceed.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    partial class DSMetaData
    {

        /// <summary>
        /// Turns ids separated by ';' or ',' into a comma-separated list of integers re-rendered
        /// with the invariant culture, so only digits, an optional minus sign and commas reach the
        /// IN clauses built from it. For example " 12; 007,,3" becomes "12,7,3". Empty entries
        /// between separators are dropped. An entry of only spaces trims to "" and, like any
        /// non-numeric or out-of-range entry, makes Int64.Parse throw.
        /// </summary>
        private static String DSNumericIdList(String ids)
        {
            return String.Join(",", ids.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Int64.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Returns false, after warning the user, only when the data warehouse view named by
        /// TargetTableName has a later modify date than the statement's stored
        /// vStatement_UpdatedAtDW. In every other case it returns true, including when either stamp
        /// is empty.
        /// </summary>
        private static bool SyncETLviewWithDataWarehouse(DSStatement stm)
        {
            bool result = false;
            // The view's modify_date is formatted as yyyyMMddHHmmss so it has the same fixed
            // 14-digit shape as vStatement_UpdatedAtDW, which FillDictionaryStatement defaults to
            // FORMAT(GETDATE(), 'yyyyMMddHHmmss'). An empty schema name is looked up as dbo. Both
            // names pass through DSToolkitBase.DSQuotMarks before being placed inside the quoted
            // literals.
            string remote_stm_ModifyDATE = DataWarehouse.ExecuteRemoteScalar_Obj(
                $@"SELECT FORMAT(t.modify_date, 'yyyyMMddHHmmss')  FROM sys.views t 
                                INNER JOIN sys.schemas s on s.schema_id=t.schema_id
                                WHERE t.name = '{DSToolkitBase.DSQuotMarks(stm.TargetTableName)}' AND s.name = '{(String.IsNullOrEmpty(stm.TargetSchemaName) ? "dbo" : DSToolkitBase.DSQuotMarks(stm.TargetSchemaName))}'"
                , 0).ToString();
            // If the view is not found or the statement has no stored stamp, nothing can be
            // compared and the check passes.
            if (!String.IsNullOrEmpty(remote_stm_ModifyDATE) && !String.IsNullOrEmpty(stm.vStatement_UpdatedAtDW))
            {
                // Both stamps are fixed-width digits from year down to second, so comparing them
                // as Int64 orders them in time: a stamp one second later is a larger number. A
                // stamp holding any non-digit makes Int64.Parse throw here, and this method does
                // not catch it.
                if (Int64.Parse(remote_stm_ModifyDATE) > Int64.Parse(stm.vStatement_UpdatedAtDW)) // < Remote STM is newer.
                {
                    // The dialog is modal, and result stays false so the caller can hold back the
                    // work on this view.
                    MessageBox.Show($@"There is a modification in DW, for this view: {stm.vStatement_Name_Statement}"
                        , "Synchorization Warning"
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Warning
                        );
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }

            return result;
        }

        public static String BuildDataSourceUpdateScript(DSDatasource datasource, String sDWCommit_DataTypename, String sDWCommit_DsSourceName, int index_ds = -1)
        {
            // Text columns are wrapped in single quotes around the DSQuotMarks result, while
            // TypeID goes in bare, so it must render as a number. ROWLOCK with UPDLOCK asks SQL
            // Server to take row-level update locks for this statement.
            String sInitScript = $@"
                    UPDATE [DataSource] WITH (ROWLOCK, UPDLOCK) SET [Name] = '{DSToolkitBase.DSQuotMarks(sDWCommit_DsSourceName)}', 
                        [TypeDesc] = '{sDWCommit_DataTypename}',[TypeID] ={datasource.vDataSource_TypeID.ToString().Trim()},
                        [Enabled] = 1, [Username] ='{DSToolkitBase.DSQuotMarks(datasource.vDataSource_Username.ToString().Trim())}',
                        [Schema] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_Schema.ToString().Trim())}'";
            // MSSQL, POSTGRES, MYSQL, MARIADB and ORACLE all add the same ServerName and DBName
            // pair. The file and service types add their own columns instead.
            switch ((DataSource_Type)datasource.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                    sInitScript += $@",[ServerName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim())}',
                        [DBName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim())}'";
                    break;
                case DataSource_Type.POSTGRES:
                    sInitScript += $@",[ServerName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim())}',
                        [DBName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim())}'";
                    break;
                case DataSource_Type.ODBC:
                    // ODBC writes only the [DNS] column and no server or database name.
                    sInitScript = sInitScript + $",[DNS]  ='{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ODBC_DNS.ToString().Trim())}'";
                    break;
                case DataSource_Type.MYSQL:
                    sInitScript += $@",[ServerName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim())}',
                        [DBName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim())}'";
                    break;
                case DataSource_Type.MARIADB:
                    sInitScript += $@",[ServerName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim())}',
                        [DBName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim())}'";
                    break;
                case DataSource_Type.ORACLE:
                    sInitScript += $@",[ServerName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ServerName.ToString().Trim())}',
                        [DBName] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_DBName.ToString().Trim())}'";
                    break;
                // ORead and OPause are inserted without quotes, as are ExcelFileVersion,
                // FileHeader, CsvFileType and AccessFileVersion in the cases below, so these
                // values must render as numbers.
                case DataSource_Type.ODATA:
                    sInitScript = sInitScript + $@",[OURL] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_OURL.ToString().Trim())}',
                        [OSchema] =  '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_OSchema.ToString().Trim())}',
                        [ORead] = {datasource.vDataSource_ORead.ToString().Trim()},
                        [OPause] = {datasource.vDataSource_OPause.ToString().Trim()}";
                    break;
                case DataSource_Type.EXCEL:
                    sInitScript = sInitScript + $@",[ExcelFilePath]= '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_ExcelFilePath.ToString().Trim())}',
                        [ExcelFileVersion] = {datasource.vDataSource_ExcelFileVersion.ToString().Trim()},
                        [FileHeader] = {datasource.vDataSource_FileHeader}";
                    break;
                // For CSV the path and delimiter are quoted text, while the header flag and file
                // type are written as bare values.
                case DataSource_Type.CSV:
                    sInitScript = sInitScript + $@",[FileHeader] = {datasource.vDataSource_FileHeader},
                        [CsvFilePath] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_CsvFilePath.ToString().Trim())}',
                        [CsvFileType] = {datasource.vDataSource_CsvFileType.ToString().Trim()},
                        [CsvFileDelimiter] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_CsvFileDelimiter.ToString().Trim())}'";
                    break;
                case DataSource_Type.ACCESS:
                    sInitScript = sInitScript + $@",[AccessFilePath] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_AccessFilePath.Trim())}',
                        [AccessFileVersion] = {datasource.vDataSource_AccessFileVersion}";
                    break;
                // SQLITE reuses the AccessFilePath and AccessFileVersion columns, so a SQLite file
                // is stored exactly like an Access file.
                case DataSource_Type.SQLITE:
                    sInitScript = sInitScript + $@",[AccessFilePath] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_AccessFilePath.Trim())}',
                        [AccessFileVersion] = {datasource.vDataSource_AccessFileVersion}";
                    break;
                case DataSource_Type.GSHEET:
                    sInitScript = sInitScript + $@",[GSpredsheetID] = '{DSToolkitBase.DSQuotMarks(datasource.vDataSource_GSpredsheetID.Trim())}'";
                    break;
                // Extract_API and any unlisted type add no type-specific columns. Their API
                // settings reach the row only through ApiExMainJson and ApiExColumnsJson in the
                // trailing block.
                case DataSource_Type.Extract_API:
                    break;
                default:
                    break;
            }
            // The doubled braces in this interpolated string come out as single {0} to {10}
            // placeholders, which String.Format then fills. A null ClientId, SecretId or JSON
            // argument formats as an empty string, so the column receives '' rather than NULL.
            // AllowUnsafeDownload is mapped to 1 or 0 because a bool would format as True or
            // False. UpdatedAt is taken from the server clock by getdate().
            sInitScript = sInitScript + String.Format($@", [UpdatedAt] = getdate(), [AuthenticationType] = {{0}}, 
                    [DeviceFullName] = '{{1}}', [TagIn] = {{2}}, [AgentDevice_Key] = {{3}},
                    [AllowUnsafeDownload] = {{4}}, [ClientId] = '{{5}}', 
                    [SecretId] = '{{6}}',
                    [DefaultForTypeID] = {{7}},[ApiExMainJson] = '{{8}}',
                    [ApiExColumnsJson] = '{{9}}'
               WHERE [DataSource_Key] = {{10}}"
               , datasource.vDataSource_AutenticationType
               , DSToolkitBase.DSQuotMarks(datasource.vDataSource_DeviceFullName)
               , datasource.vDataSource_TagIn
               , datasource.vDataSource_AgentDevice_Key
               , ((datasource.vDataSource_AllowUnsafeDownload) ? 1 : 0)
               , ((datasource.vDataSource_ClientID != null) ? DSToolkitBase.DSQuotMarks(datasource.vDataSource_ClientID.ToString().Trim()) : null)
               , ((datasource.vDataSource_SecretID != null) ? DSToolkitBase.DSQuotMarks(datasource.vDataSource_SecretID.ToString().Trim()) : null)
               , datasource.vDataSource_DefaultForTypeID
               , ((datasource.vDataSource_ApiExMainJson != null) ? DSToolkitBase.DSQuotMarks(datasource.vDataSource_ApiExMainJson.ToString().Trim()) : null)
               , ((datasource.vDataSource_ApiExColumnsJson != null) ? DSToolkitBase.DSQuotMarks(datasource.vDataSource_ApiExColumnsJson.ToString().Trim()) : null)
               , ((index_ds == -1) ? $"{datasource.vDataSource_Key}" : $"@DS_{index_ds}_Key"));
            return sInitScript;
        }



        /// <summary>
        /// Loads every Script row of the current entity whose Type is the SCRIPT query type into
        /// Default.dicScript, keyed by Script_Key and read in ScriptName order. It overwrites the
        /// CommandText of the caller's command, which must already be attached to an open
        /// connection. Any failure, such as a value that does not parse, is caught and logged. Rows
        /// added before the failure stay in the dictionary.
        /// </summary>
        public static void FillDictionaryScript(SqlCommand MDS_SqlCommand)
        {
            try
            {
                // SQLDATEFORMAT is placed ahead of the SELECT in the same batch. The COALESCE and
                // ISNULL wrappers turn NULL keys and timeout into 0, so the int.Parse calls below
                // get a number instead of the empty string a DBNull turns into.
                MDS_SqlCommand.CommandText =
String.Format($@"
                                                {DSConstantArea.SQLDATEFORMAT}
                                                SELECT 
                                                   [Entity_Key]
                                                  ,[Script_Key]
                                                  ,[Type]
                                                  ,[ScriptName]
                                                  ,[SPName]
                                                  ,[Desc]
                                                  ,[SPParameters]
                                                  ,[Enabled]
                                                  ,[Status]
                                                  ,[UpdatedAt]
                                                  ,[CreatedAt]
                                                  ,[Tag]
                                                  ,COALESCE([Analytics_Key],0) as [Analytics_Key]
                                                  ,[TagIn]
                                                  ,[RowMetadata]
                                                  ,COALESCE([AgentDevice_Key],0) as [AgentDevice_Key]
                                                  ,COALESCE([Agent_Key],0) as [Agent_Key]
                                                  ,[LineOwnerID]
                                                  ,COALESCE([ObjectType],0) as [ObjectType]
                                                  ,COALESCE([ObjectID],0) as [ObjectID]
                                                  ,ISNULL([timeout],0) as [timeout]
                                          FROM Script 
                                          WHERE Entity_Key = {Default.vEntity_Key} AND [Type] = {(int)DSConnector.EnmETLQuerieType.SCRIPT}
                                           ORDER BY ScriptName");

                using (var srdrMDS_Dictionary_Reader = MDS_SqlCommand.ExecuteReader())
                {
                    DSScript dsScript = null;
                    while (srdrMDS_Dictionary_Reader.Read())
                    {
                        // SPParameters is cut to its first 1000 characters, so longer parameter
                        // text in the table is not carried into DSScript.
                        String spParameters = srdrMDS_Dictionary_Reader["SPParameters"].ToString();
                        // Entity_Key is taken from Default.vEntity_Key, the value the WHERE clause
                        // filtered on. Columns without a COALESCE (Enabled, Status, UpdatedAt,
                        // CreatedAt, TagIn) must be non-NULL. Their empty DBNull text fails
                        // int.Parse, DateTime.Parse or Boolean.Parse and ends the load through the
                        // catch. TagIn relies on a bit column reading back as "True" or "False".
                        // The query names [timeout] while the reader asks for "Timeout". The
                        // SqlDataReader indexer falls back to a case-insensitive match, so the
                        // name still resolves.
                        dsScript = new DSScript
                        {
                            Entity_Key = int.Parse(Default.vEntity_Key),
                            Script_Key = int.Parse(srdrMDS_Dictionary_Reader["Script_Key"].ToString()),
                            Type = int.Parse(srdrMDS_Dictionary_Reader["Type"].ToString()),
                            ScriptName = srdrMDS_Dictionary_Reader["ScriptName"].ToString(),
                            SPName = srdrMDS_Dictionary_Reader["SPName"].ToString(),
                            Description = srdrMDS_Dictionary_Reader["Desc"].ToString(),
                            SPParameters = spParameters.Length > 1000 ? spParameters.Substring(0, 1000) : spParameters,
                            Enabled = int.Parse(srdrMDS_Dictionary_Reader["Enabled"].ToString()),
                            Status = int.Parse(srdrMDS_Dictionary_Reader["Status"].ToString()),
                            UpdatedAt = DateTime.Parse(srdrMDS_Dictionary_Reader["UpdatedAt"].ToString()),
                            CreatedAt = DateTime.Parse(srdrMDS_Dictionary_Reader["CreatedAt"].ToString()),
                            Tag = srdrMDS_Dictionary_Reader["Tag"].ToString(),
                            Analytics_Key = int.Parse(srdrMDS_Dictionary_Reader["Analytics_Key"].ToString()),
                            TagIn = Boolean.Parse(srdrMDS_Dictionary_Reader["TagIn"].ToString()),
                            RowMetadata = srdrMDS_Dictionary_Reader["RowMetadata"].ToString(),
                            AgentDevice_Key = int.Parse(srdrMDS_Dictionary_Reader["AgentDevice_Key"].ToString()),
                            Agent_Key = int.Parse(srdrMDS_Dictionary_Reader["Agent_Key"].ToString()),
                            LineOwnerID = srdrMDS_Dictionary_Reader["LineOwnerID"].ToString(),
                            ObjectType = int.Parse(srdrMDS_Dictionary_Reader["ObjectType"].ToString()),
                            ObjectID = int.Parse(srdrMDS_Dictionary_Reader["ObjectID"].ToString()),
                            Timeout = int.Parse(srdrMDS_Dictionary_Reader["Timeout"].ToString()),
                        };

                        Default.dicScript.Add(dsScript.Script_Key, dsScript);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Nothing is rethrown, so the method returns normally and the caller goes on with
                // whatever scripts were added.
                Default.DSUtilLog("              Recovering DicScript from DW. " + Ex.Message, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping);
            }
        }

        /// <summary>
        /// Loads enabled, tagged, unversioned statements of the current entity into
        /// Default.dicStatement keyed by StatementID, optionally narrowed by statement ids and data
        /// source ids. An explicit argument takes priority, and an empty one falls back to the
        /// static DSMetaData.LstStatementId or LstDataSourceId. Each call stores the query's server
        /// time in Default.vEntity_LoadedAt. When a filter is active, the next call then fetches
        /// only statements updated after that time. Loaded ids are merged back into LstStatementId,
        /// so the static lists both feed this method and are fed by it.
        /// </summary>
        public static void FillDictionaryStatement(SqlCommand MDS_SqlCommand, String ArgStatementId = "", String ArgDataSourceId = "")
        {
            try
            {
                // The argument string is reused to hold the finished SQL fragment, for example
                // "5;9" becomes " AND stm.StatementID  in (5,9) ". A bad id throws inside
                // DSNumericIdList, and the closing catch then logs it before any query runs.
                if (!String.IsNullOrEmpty(ArgStatementId))
                {
                    ArgStatementId = $" AND stm.StatementID  in ({DSNumericIdList(ArgStatementId)})" + " ";
                }
                else
                {
                    if (!String.IsNullOrEmpty(DSMetaData.LstStatementId))
                    {
                        ArgStatementId = $" AND stm.StatementID  in ({DSNumericIdList(DSMetaData.LstStatementId)}) ";
                    }
                }
                // The same conversion for data source ids, matched against stm.DataSource_Key.
                if (!String.IsNullOrEmpty(ArgDataSourceId))
                {
                    ArgDataSourceId = $" AND stm.DataSource_Key  in ({DSNumericIdList(ArgDataSourceId)})" + " ";
                }
                else
                {
                    if (!String.IsNullOrEmpty(DSMetaData.LstDataSourceId))
                        ArgDataSourceId = $" AND stm.DataSource_Key  in ({DSNumericIdList(DSMetaData.LstDataSourceId)}) ";
                }

                // Incremental reload: once an earlier load has recorded vEntity_LoadedAt, the
                // UpdatedAt condition is attached to the data source filter when there is one,
                // otherwise to the statement filter. With neither filter no time condition is
                // added, and every matching statement is read again.
                if (!String.IsNullOrEmpty(Default.vEntity_LoadedAt))
                {
                    if (!String.IsNullOrEmpty(ArgDataSourceId))
                    {
                        ArgDataSourceId = ArgDataSourceId + " AND stm.[UpdatedAt] > '" + Default.vEntity_LoadedAt + "'";
                    }
                    // The IsNullOrEmpty(ArgDataSourceId) test keeps the same time condition from
                    // being added twice, since both fragments are joined into one WHERE clause.
                    if (!String.IsNullOrEmpty(ArgStatementId) && String.IsNullOrEmpty(ArgDataSourceId))
                    {
                        ArgStatementId = ArgStatementId + " AND stm.[UpdatedAt] > '" + Default.vEntity_LoadedAt + "'";
                    }
                }

                // COALESCE defaults give every parsed column a value: LoadType 1, ObjectType 1,
                // freeze flag and sort type 0, and TargetTableName the statement name. UpdatedAtDW
                // and CreatedAtDW fall back to the current server time in the 14-digit form that
                // SyncETLviewWithDataWarehouse compares. LoadedAt is the server clock converted
                // with style 126 and its 'T' replaced by a space, giving text shaped like
                // yyyy-mm-dd hh:mi:ss.mmm that the next incremental filter compares with
                // UpdatedAt. WITH (NOLOCK) reads without shared locks, so rows from uncommitted
                // changes can appear.
                MDS_SqlCommand.CommandText =
String.Format($@"
                                                {DSConstantArea.SQLDATEFORMAT}
                                                SELECT 
                                                stm.Name_Statement, 
                                                stm.SQLStatement, 
                                                stm.LoadPKColumns,
                                                stm.LoadCtrlColumn,
                                                stm.LoadFunction, 
                                                stm.LoadOperator, 
                                                stm.LoadConstant, 
                                                COALESCE(stm.LoadType,1) as LoadType,
                                                stm.Enabled, 
                                                stm.Status, 
                                                stm.StatementID, 
                                                COALESCE(stm.StatementType,0) as StatementType, 
                                                stm.DataSource_Key, 
                                                stm.Statement_Key, 
                                                COALESCE(stm.SourceTargetColumns,'') as SourceTargetColumns, 
                                                COALESCE(stm.SourceTableName,'') as SourceTableName,
                                                COALESCE(stm.SourceSchemaName,'') as SourceSchemaName,
                                                COALESCE(stm.StructuralModification,0) as StructuralModification,
                                                stm.StatementID,
                                                COALESCE(stm.isFreeze,0) as isFreeze,
                                                COALESCE(stm.[Load_ReplaceColumn],'') as Load_ReplaceColumn,
                                                COALESCE(stm.[Load_UpsertColumn],'') as Load_UpsertColumn, 
                                                COALESCE(stm.[TargetTableName],stm.Name_Statement) as TargetTableName, 
                                                COALESCE(stm.[TargetSchemaName],'') as TargetSchemaName, 
                                                COALESCE(Replace(convert(char(23), COALESCE(stm.[LastDataRefreshAt], '') , 126), 'T', ' '),'') as LastDataRefreshAt,
                                                COALESCE(stm.[TotalRowCount],0) as TotalRowCount,
                                                Replace(convert(char(23), Getdate(), 126), 'T', ' ') as LoadedAt,
                                                stm.[Tag],
                                                stm.[TagIn],
                                                stm.[RowMetadata],
                                                COALESCE(stm.[ObjectType],1) as ObjectType,
                                                COALESCE(stm.[UpdatedAtDW],FORMAT(GETDATE(), 'yyyyMMddHHmmss')) as UpdatedAtDW,
                                                COALESCE(stm.[CreatedAtDW],FORMAT(GETDATE(), 'yyyyMMddHHmmss')) as CreatedAtDW,
                                                COALESCE(stm.[ExtractionSortType],0) as ExtractionSortType,
                                                COALESCE(stm.[ExtractionSortExpression],'') as ExtractionSortExpression
                                          FROM Statement stm WITH (NOLOCK)
                                          WHERE stm.Entity_Key = {Default.vEntity_Key} AND 
                                                stm.Enabled = 1 AND 
                                                stm.TagIn = 1 AND 
                                                stm.[VersionSequential] = 0 {ArgStatementId} {ArgDataSourceId}
                                           ORDER BY stm.DataSource_Key, stm.Name_Statement");
                using (var srdrMDS_Dictionary_Reader = MDS_SqlCommand.ExecuteReader())
                {

                    DSStatement dsStatement = null;

                    while (srdrMDS_Dictionary_Reader.Read())
                    {

                        int dataSourceKey = int.Parse(srdrMDS_Dictionary_Reader["DataSource_Key"].ToString());
                        int oType = int.Parse(srdrMDS_Dictionary_Reader["ObjectType"].ToString());

                        // Regardless of the DataSource_Key stored in the row, API-type statements
                        // are given the key -1.
                        if (oType == (int)DataWarehouse_ObjectType.API)
                        {
                            dataSourceKey = -1; //Excecao de Datasource para APIs
                        }


                        DSStatement dsStatementAux = null;

                        // The object is filled straight from the row, and the steps after it
                        // correct the table name, the mapping text, the filter columns and the key
                        // list.
                        dsStatementAux = new DSStatement();
                        dsStatementAux.vStatement_Entity_Key = int.Parse(Default.vEntity_Key);//0
                        dsStatementAux.vStatement_LoadFunction = String.Empty;
                        dsStatementAux.vStatement_Name_Statement = DSToolkitBase.DSUnWithoutHarps(srdrMDS_Dictionary_Reader["Name_Statement"].ToString());//2
                        dsStatementAux.vStatement_SQLStatement = DSToolkitBase.DSUnWithoutHarps(srdrMDS_Dictionary_Reader["SQLStatement"].ToString()).Replace("[?", "[");//3
                        // TrimEnd(',') drops trailing commas, so splitting the key list below
                        // yields no empty final entry.
                        dsStatementAux.vStatement_LoadUKColumns = Default.DSSplitColumnCommaWithBracket(srdrMDS_Dictionary_Reader["LoadPKColumns"].ToString()).TrimEnd(',');//4
                        // ActiveFilterColumnsName starts as the control column list and is
                        // replaced further down for REPLACE and UPSERT loads.
                        dsStatementAux.ActiveFilterColumnsName = Default.DSSplitColumnCommaWithBracket(srdrMDS_Dictionary_Reader["LoadCtrlColumn"].ToString());//4.1
                        dsStatementAux.LoadOperatorDelta = srdrMDS_Dictionary_Reader["LoadOperator"].ToString();//5.1
                        dsStatementAux.LoadConstantDelta = srdrMDS_Dictionary_Reader["LoadConstant"].ToString();//5.2
                        // The same LoadType text is stored twice, as vStatement_LoadType and as
                        // the separate Work_LoadType.
                        dsStatementAux.vStatement_LoadType = srdrMDS_Dictionary_Reader["LoadType"].ToString();//6
                        dsStatementAux.Work_LoadType = srdrMDS_Dictionary_Reader["LoadType"].ToString();//6

                        dsStatementAux.vStatement_ID = int.Parse(srdrMDS_Dictionary_Reader["StatementID"].ToString());//7
                        dsStatementAux.vStatement_StatementType = int.Parse(srdrMDS_Dictionary_Reader["StatementType"].ToString());//9
                        dsStatementAux.vStatement_DataSource_Key = dataSourceKey;//8
                        dsStatementAux.vStatement_Key = int.Parse(srdrMDS_Dictionary_Reader["Statement_Key"].ToString());//7
                        dsStatementAux.vStatement_SourceTargetColumns = srdrMDS_Dictionary_Reader["SourceTargetColumns"].ToString();//11
                        // The HTML apostrophe entity "&#39;" in the stored source table name is
                        // turned back into "'".
                        dsStatementAux.vStatement_DsTableName = srdrMDS_Dictionary_Reader["SourceTableName"].ToString().Replace("&#39;", "'");//12
                        dsStatementAux.vStatement_DsSchemaName = srdrMDS_Dictionary_Reader["SourceSchemaName"].ToString();//12
                        // StructuralModification counts as set whenever its text contains "1".
                        dsStatementAux.Work_UI_IsStructModify = srdrMDS_Dictionary_Reader["StructuralModification"].ToString().Contains("1");//13
                        dsStatementAux.TargetTableName = srdrMDS_Dictionary_Reader["TargetTableName"].ToString();//15
                        dsStatementAux.TargetSchemaName = srdrMDS_Dictionary_Reader["TargetSchemaName"].ToString();//15
                        dsStatementAux.Work_TotalRowCount = int.Parse(srdrMDS_Dictionary_Reader["TotalRowCount"].ToString());//17
                        dsStatementAux.LastDataRefreshAt = srdrMDS_Dictionary_Reader["LastDataRefreshAt"].ToString();//16
                        dsStatementAux.vStatement_Tag = srdrMDS_Dictionary_Reader["Tag"].ToString();//16
                        // The WHERE clause already requires TagIn = 1, so for every row read here
                        // this is true, whether the column reads back as "1" or "True".
                        dsStatementAux.vStatement_TagIn = (srdrMDS_Dictionary_Reader["TagIn"].ToString() == "1" || srdrMDS_Dictionary_Reader["TagIn"].ToString() == "True");//17
                        dsStatementAux.vStatement_RowMetadata = srdrMDS_Dictionary_Reader["RowMetadata"].ToString();//18
                        dsStatementAux.vStatement_ObjectType = oType;//19
                        dsStatementAux.vStatement_UpdatedAtDW = srdrMDS_Dictionary_Reader["UpdatedAtDW"].ToString();//20
                        dsStatementAux.vStatement_CreatedAtDW = srdrMDS_Dictionary_Reader["CreatedAtDW"].ToString();//21
                        dsStatementAux.ExtractionSortType = int.Parse(srdrMDS_Dictionary_Reader["ExtractionSortType"].ToString());//22
                        dsStatementAux.ExtractionSortExpression = srdrMDS_Dictionary_Reader["ExtractionSortExpression"].ToString();//23
                        dsStatement = dsStatementAux;

                        // COALESCE in the query only covers NULL, so an empty TargetTableName
                        // string is replaced with the statement name here.
                        if (String.IsNullOrEmpty(dsStatement.TargetTableName))
                        {
                            dsStatement.TargetTableName = dsStatement.vStatement_Name_Statement;
                        }
                        // A leading ';' is dropped, and mapping text with no '|' at all is
                        // cleared, so any non-empty value kept holds at least one '|'. For example
                        // ";x|y" becomes "x|y", while "x" becomes "".
                        if (dsStatement.vStatement_SourceTargetColumns.StartsWith(";"))
                        {
                            dsStatement.vStatement_SourceTargetColumns = dsStatement.vStatement_SourceTargetColumns.Substring(1);
                        }

                        if (!dsStatement.vStatement_SourceTargetColumns.Contains("|"))
                        {
                            dsStatement.vStatement_SourceTargetColumns = String.Empty;
                        }
                        dsStatement.Work_Ctrl_isFreeze = int.Parse(srdrMDS_Dictionary_Reader["isFreeze"].ToString());//14
                        dsStatement.ReplaceFilterColumnsName = srdrMDS_Dictionary_Reader["Load_ReplaceColumn"].ToString();//18
                        dsStatement.UpsertFilterColumnsName = srdrMDS_Dictionary_Reader["Load_UpsertColumn"].ToString();//19
                        dsStatement.Work_UI_IsEditing = false;

                        // With a data source filter, each loaded StatementID is appended to
                        // LstStatementId. Later calls that pass no statement ids then also filter
                        // on these statements.
                        if (!String.IsNullOrEmpty(ArgDataSourceId))
                        {
                            DSMetaData.LstStatementId = DSMetaData.LstStatementId + (String.IsNullOrEmpty(DSMetaData.LstStatementId) ? "" : ",") + srdrMDS_Dictionary_Reader["StatementID"].ToString();
                        }

                        // For REPLACE and UPSERT loads, a non-empty load-specific column list
                        // overrides the control column list. Other load types and empty lists keep
                        // LoadCtrlColumn. LoadType reaches int.Parse as a value because the query
                        // turns NULL into 1.
                        if (!string.IsNullOrEmpty(dsStatement.ReplaceFilterColumnsName) && int.Parse(dsStatement.vStatement_LoadType) == (int)DSConnector.EnmTypeUpdateMethod.REPLACE)
                        {
                            dsStatement.ActiveFilterColumnsName = dsStatement.ReplaceFilterColumnsName;
                        }
                        if (!string.IsNullOrEmpty(dsStatement.UpsertFilterColumnsName) && int.Parse(dsStatement.vStatement_LoadType) == (int)DSConnector.EnmTypeUpdateMethod.UPSERT)
                        {
                            dsStatement.ActiveFilterColumnsName = dsStatement.UpsertFilterColumnsName;
                        }

                        // Duplicate key removal walks the list backward. When DSStringOccur
                        // reports the bracketed entry more than once in the key string, its first
                        // textual occurrence is cut from the string and its own list slot is
                        // blanked. Each cut lowers the count, so only surplus copies are blanked.
                        // For a column at positions 0 and 2, slot 2 is blanked, and slot 0 is then
                        // counted once and kept.
                        if (dsStatement.vStatement_LoadUKColumns.Contains(","))
                        {
                            List<String> liLoadPKColumns = dsStatement.vStatement_LoadUKColumns.Split(',').ToList();

                            bool isRemoveDupinLoadPKColumns = false;
                            for (int i = liLoadPKColumns.Count - 1; i >= 0; i--)
                            {
                                String tag = DSToolkitBase.DSBracket(liLoadPKColumns[i]).Trim();
                                try
                                {
                                    if (Default.DSStringOccur(dsStatement.vStatement_LoadUKColumns, tag) > 1)
                                    {
                                        int idx = dsStatement.vStatement_LoadUKColumns.IndexOf(tag);
                                        // Inserting "" changes nothing. The edit matters only
                                        // because it lowers the count seen by earlier slots, since
                                        // the string is rebuilt from the list afterwards.
                                        dsStatement.vStatement_LoadUKColumns = dsStatement.vStatement_LoadUKColumns.Remove(idx, tag.Length).Insert(idx, "");

                                        liLoadPKColumns[i] = "";
                                        isRemoveDupinLoadPKColumns = true;
                                    }
                                    tag = DSToolkitBase.DSUnBracket(tag, false).Trim();


                                }
                                catch (Exception)
                                {

                                    // Rethrowing passes any failure to the method's outer catch,
                                    // which logs it and stops reading further rows.
                                    throw;
                                }
                            }
                            // The list is rebuilt only when a duplicate was removed. Surviving
                            // slots are joined in their original order, but a slot is kept only if
                            // its unbracketed lowercase name occurs in the lowercased SQL text or
                            // the SQL is an asterisk column list. On this path, key columns not
                            // found in the query are dropped as well.
                            if (isRemoveDupinLoadPKColumns)
                            {
                                //Remove PK DUPLICATION in PK List
                                dsStatement.vStatement_LoadUKColumns = String.Empty;
                                for (int i = 0; i < liLoadPKColumns.Count; i++)
                                {

                                    if (!String.IsNullOrEmpty(liLoadPKColumns[i]))
                                    {
                                        try
                                        {
                                            if (dsStatement.vStatement_SQLStatement.ToLower().Contains(DSToolkitBase.DSUnBracket(liLoadPKColumns[i].ToLower(), false)) || DSCMapping.IsAsteriskColumnList(dsStatement.vStatement_SQLStatement))
                                            {
                                                dsStatement.vStatement_LoadUKColumns = dsStatement.vStatement_LoadUKColumns + (String.IsNullOrEmpty(dsStatement.vStatement_LoadUKColumns) ? "" : ",") + liLoadPKColumns[i];
                                            }
                                        }
                                        catch (Exception)
                                        {

                                            throw;
                                        }
                                    }
                                }
                            }
                        }

                        // A statement id seen for the first time is added with one empty string in
                        // each of the eight Default.sStatement_* lists, so those lists grow in
                        // step with new dictionary entries. Reloading an existing id leaves the
                        // lists untouched and only replaces the stored object below.
                        if (!Default.dicStatement.ContainsKey(dsStatement.vStatement_ID))
                        {
                            Default.dicStatement.Add(dsStatement.vStatement_ID, dsStatement);

                            Default.sStatement_Select_Fields.Add("");
                            Default.sStatement_Target_Structure.Add("");
                            Default.sStatement_Insert_Command.Add("");
                            Default.sStatement_Select_Conversion.Add("");
                            Default.sStatement_Sort_Fields.Add("");
                            Default.sStatement_Control_Fields.Add("");
                            Default.sStatement_Control_URL_Value.Add("");
                            Default.sStatement_Control_URL_Field.Add("");
                        }

                        // On reload this swaps in the freshly read object. On first add it
                        // reassigns the same object.
                        Default.dicStatement[dsStatement.vStatement_ID] = dsStatement;

                        // GETDATE is evaluated once per query, so every row carries the same
                        // LoadedAt, and vEntity_LoadedAt ends up holding this query's server time
                        // for the next incremental filter. If no row is returned, it keeps its
                        // previous value.
                        if (String.IsNullOrEmpty(Default.vEntity_LoadedAt) || Default.vEntity_LoadedAt != srdrMDS_Dictionary_Reader["LoadedAt"].ToString())
                        {
                            Default.vEntity_LoadedAt = srdrMDS_Dictionary_Reader["LoadedAt"].ToString();
                        }

                        // When any filter was applied, an id not yet in LstStatementId (split on
                        // ';' or ',' and trimmed) is appended after a comma. Under a data source
                        // filter the id was already appended above, so this matters when only
                        // statement ids were passed as the argument.
                        if (!String.IsNullOrEmpty(ArgStatementId) || !String.IsNullOrEmpty(ArgDataSourceId))
                        {
                            if (!DSMetaData.LstStatementId.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Any(s => s.Trim() == dsStatement.vStatement_ID.ToString()))
                            {
                                DSMetaData.LstStatementId = DSMetaData.LstStatementId + (String.IsNullOrEmpty(DSMetaData.LstStatementId) ? String.Format("{0}", dsStatement.vStatement_ID) : String.Format(",{0}", dsStatement.vStatement_ID));
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The exception is logged and not rethrown, so statements loaded before it remain
                // and the caller continues normally.
                Default.DSUtilLog("              Recovering DicStatemnt from DW. " + Ex.Message, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_Mapping);
            }
        }
    }
}
