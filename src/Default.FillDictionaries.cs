/*
 * Loads load-job metadata from the SQL Server metadata database into shared in-memory state:
 * statement rows into dicStatement, their column mappings into each statement's
 * vStamentColumnsList, and data source definitions, with rebuilt connection strings, into
 * dicDataSource. Which rows are read is narrowed by vEntity_Key and by the comma or semicolon ID
 * lists in DSMetaData.LstStatementId and DSMetaData.LstDataSourceId, which all three loaders
 * consult and which FillDictionaryStatement can also extend. Column recovery attaches rows only to
 * statements already in dicStatement whose data source is already in dicDataSource, so the other
 * two loaders must run first. Failures are logged through DSUtilLog and not rethrown, so callers
 * see only what was loaded before the error.
 */
using CsvHelper;
using CsvHelper.Configuration;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using Google.Protobuf;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Windows.Forms;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Fill dictionary to run copy between source and destination
        /// </summary>
        public static void FillDictionaryStatement(SqlCommand MDS_SqlCommand, string ArgStatementId = "", string ArgDataSourceId = "")
        {
            // Any failure below, including an int.Parse on a bad value, is logged at the catch and
            // swallowed; statements already added to dicStatement before the failure stay there,
            // and AssignVirtualDw is skipped.
            try
            {
                // An explicit argument wins over DSMetaData.LstStatementId, and the parameter is
                // reused to hold the finished SQL fragment, for example "5;9" becoming " AND
                // stm.StatementID in (5,9) ".
                if (!string.IsNullOrEmpty(ArgStatementId))
                {
                    ArgStatementId = " AND stm.StatementID  in (" + DSSafeIdList(ArgStatementId) + ") ";
                }
                else if (!string.IsNullOrEmpty(DSMetaData.LstStatementId))
                {
                    ArgStatementId = " AND stm.StatementID  in (" + DSSafeIdList(DSMetaData.LstStatementId) + ") ";
                }

                // Same precedence for data sources: ArgDataSourceId first, otherwise
                // DSMetaData.LstDataSourceId, turned into an IN filter on stm.DataSource_Key.
                if (!string.IsNullOrEmpty(ArgDataSourceId))
                {
                    ArgDataSourceId = " AND stm.DataSource_Key  in (" + DSSafeIdList(ArgDataSourceId) + ") ";
                }
                else if (!string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
                {
                    ArgDataSourceId = " AND stm.DataSource_Key  in (" + DSSafeIdList(DSMetaData.LstDataSourceId) + ") ";
                }

                // When a previous load set vEntity_LoadedAt, only statements updated after that
                // moment are read. The UpdatedAt condition is appended to the data source fragment
                // if one exists, else to the statement fragment; with neither fragment no time
                // filter is applied and all enabled statements are read.
                if (!string.IsNullOrEmpty(vEntity_LoadedAt))
                {
                    if(!string.IsNullOrEmpty(ArgDataSourceId))
                    {
                        // Single quotes are doubled so the timestamp text stays inside its SQL
                        // string literal.
                        ArgDataSourceId = ArgDataSourceId + " AND stm.[UpdatedAt] > '" + vEntity_LoadedAt.Replace("'", "''") + "'";
                    }
                    // The check that ArgDataSourceId is empty keeps the time condition from being
                    // added twice when both fragments exist.
                    if (!string.IsNullOrEmpty(ArgStatementId) && string.IsNullOrEmpty(ArgDataSourceId))
                    {
                        ArgStatementId = ArgStatementId + " AND stm.[UpdatedAt] > '" + vEntity_LoadedAt.Replace("'", "''") + "'";
                    }
                }

                // The query is prefixed with DSConstantArea.SQLDATEFORMAT in the same batch, reads
                // only enabled rows of the current entity with VersionSequential 0, and returns
                // the server time of the query as LoadedAt so the next incremental call has a
                // cut-off point.
                MDS_SqlCommand.CommandText = $@"
                                                {DSConstantArea.SQLDATEFORMAT}
                                                SELECT 
                                                stm.Name_Statement, 
                                                stm.SQLStatement, 
                                                stm.LoadPKColumns,
                                                stm.LoadCtrlColumn,
                                                stm.LoadFunction, 
                                                stm.LoadOperator, 
                                                stm.LoadConstant, 
                                                stm.LoadType, 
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
                                                COALESCE(stm.[ObjectType],1) as ObjectType
                                          FROM Statement stm WITH (NOLOCK)
                                          WHERE stm.Enabled = 1 AND
                                                stm.Entity_Key = {vEntity_Key} AND 
                                                stm.[VersionSequential] = 0 {ArgStatementId} {ArgDataSourceId}
                                           ORDER BY stm.Name_Statement";

                // The reader runs on the caller's command and connection, so the caller must
                // supply a command whose connection is already open.
                using (SqlDataReader MDS_SqlDataReader = MDS_SqlCommand.ExecuteReader())
                {
                    DSStatement dsStatement = null;
                    while (MDS_SqlDataReader.Read())
                    {
                        // Each row gets a fresh DSStatement; an existing entry for the same ID is
                        // later replaced by this object, not updated field by field.
                        DSStatement dsStatementRead = new DSStatement();
                        dsStatementRead.vStatement_LoadFunction = string.Empty;

                        dsStatementRead.vStatement_Name_Statement = DSToolkitBase.DSUnWithoutHarps(MDS_SqlDataReader["Name_Statement"].ToString());
                        // Replacing "[?" with "[" drops a question mark that follows an opening
                        // bracket, so "[?Name]" becomes "[Name]".
                        dsStatementRead.vStatement_SQLStatement = DSToolkitBase.DSUnWithoutHarps(MDS_SqlDataReader["SQLStatement"].ToString()).Replace("[?", "[");
                        // The trailing comma is trimmed from the primary key list after it passes
                        // through DSSplitColumnCommaWithBracket.
                        dsStatementRead.vStatement_LoadPKColumns = DSSplitColumnCommaWithBracket(MDS_SqlDataReader["LoadPKColumns"].ToString()).TrimEnd(',');
                        // LoadCtrlColumn gives the default active filter columns; LoadType 2 or 3
                        // can override this further down.
                        dsStatementRead.ActiveFilterColumnsName = DSSplitColumnCommaWithBracket(MDS_SqlDataReader["LoadCtrlColumn"].ToString());
                        dsStatementRead.LoadOperatorDelta = MDS_SqlDataReader["LoadOperator"].ToString();
                        dsStatementRead.LoadConstantDelta = MDS_SqlDataReader["LoadConstant"].ToString();
                        dsStatementRead.vStatement_LoadType = MDS_SqlDataReader["LoadType"].ToString();
                        // LoadType is copied into both the stored value and Work_LoadType, so work
                        // code can change the latter while vStatement_LoadType keeps what was
                        // read.
                        dsStatementRead.Work_LoadType = MDS_SqlDataReader["LoadType"].ToString();
                        dsStatementRead.vStatement_ID = int.Parse(MDS_SqlDataReader["StatementID"].ToString());
                        dsStatementRead.vStatement_StatementType = int.Parse(MDS_SqlDataReader["StatementType"].ToString());
                        dsStatementRead.vStatement_DataSource_Key = int.Parse(MDS_SqlDataReader["DataSource_Key"].ToString());
                        dsStatementRead.vStatement_Key = int.Parse(MDS_SqlDataReader["Statement_Key"].ToString());
                        dsStatementRead.vStatement_SourceTargetColumns = MDS_SqlDataReader["SourceTargetColumns"].ToString();
                        // The HTML entity for an apostrophe is turned back into a real quote
                        // character in the source table name.
                        dsStatementRead.vStatement_DsTableName = MDS_SqlDataReader["SourceTableName"].ToString().Replace("&#39;","'");
                        dsStatementRead.vStatement_DsSchemaName = MDS_SqlDataReader["SourceSchemaName"].ToString();
                        // Any StructuralModification text containing the character 1 marks the
                        // statement as structurally modified.
                        dsStatementRead.Work_UI_IsStructModify = MDS_SqlDataReader["StructuralModification"].ToString().Contains("1");
                        dsStatementRead.TargetTableName = MDS_SqlDataReader["TargetTableName"].ToString();
                        dsStatementRead.TargetSchemaName = MDS_SqlDataReader["TargetSchemaName"].ToString();
                        dsStatementRead.Work_TotalRowCount = int.Parse(MDS_SqlDataReader["TotalRowCount"].ToString());
                        dsStatementRead.LastDataRefreshAt = MDS_SqlDataReader["LastDataRefreshAt"].ToString();
                        dsStatementRead.vStatement_Tag = MDS_SqlDataReader["Tag"].ToString();
                        // TagIn counts as set only when its text is exactly "1".
                        dsStatementRead.vStatement_TagIn = (MDS_SqlDataReader["TagIn"].ToString() == "1");
                        dsStatementRead.vStatement_RowMetadata = MDS_SqlDataReader["RowMetadata"].ToString();
                        dsStatementRead.vStatement_ObjectType = int.Parse(MDS_SqlDataReader["ObjectType"].ToString());
                        dsStatement = dsStatementRead;

                        // The SQL COALESCE only covers NULL; an empty TargetTableName still
                        // reaches this point and falls back to the statement name here.
                        if (string.IsNullOrEmpty(dsStatement.TargetTableName))
                        {
                            dsStatement.TargetTableName = dsStatement.vStatement_Name_Statement;
                        }

                        // A single leading semicolon is removed, so ";a|b" becomes "a|b".
                        if (dsStatement.vStatement_SourceTargetColumns.StartsWith(";"))
                        {
                            dsStatement.vStatement_SourceTargetColumns = dsStatement.vStatement_SourceTargetColumns.Substring(1);
                        }

                        // A mapping without any pipe separator is discarded, so "abc" becomes
                        // empty, because it cannot hold a source and target pair.
                        if (!dsStatement.vStatement_SourceTargetColumns.Contains("|"))
                        {
                            dsStatement.vStatement_SourceTargetColumns = string.Empty;
                        }

                        dsStatement.Work_Ctrl_isFreeze = int.Parse(MDS_SqlDataReader["isFreeze"].ToString());

                        dsStatement.ReplaceFilterColumnsName = MDS_SqlDataReader["Load_ReplaceColumn"].ToString();
                        dsStatement.UpsertFilterColumnsName = MDS_SqlDataReader["Load_UpsertColumn"].ToString();

                        dsStatement.Work_UI_IsEditing = false;
                     
                        // While a data source filter is active, every statement read is appended
                        // to DSMetaData.LstStatementId as comma-separated text, which
                        // FillDictionaryDatasource and later calls then use as a statement filter.
                        if (!string.IsNullOrEmpty(ArgDataSourceId))
                        {
                            DSMetaData.LstStatementId = DSMetaData.LstStatementId + (string.IsNullOrEmpty(DSMetaData.LstStatementId) ? "" : ",") + MDS_SqlDataReader["StatementID"].ToString();
                        }
                      
                        // The load type picks which filter column list becomes active. For
                        // example, with LoadType 2 and Load_ReplaceColumn "A",
                        // ActiveFilterColumnsName becomes "A"; with LoadType 3 the upsert list
                        // wins. Any other type keeps the LoadCtrlColumn value.
                        if (!string.IsNullOrEmpty(dsStatement.ReplaceFilterColumnsName) && int.Parse(dsStatement.vStatement_LoadType) == 2)
                        {
                            dsStatement.ActiveFilterColumnsName = dsStatement.ReplaceFilterColumnsName;
                        }
                        if (!string.IsNullOrEmpty(dsStatement.UpsertFilterColumnsName) && int.Parse(dsStatement.vStatement_LoadType) == 3)
                        {
                            dsStatement.ActiveFilterColumnsName = dsStatement.UpsertFilterColumnsName;
                        }

                        // When an active filter exists, empty replace and upsert lists inherit it.
                        // For instance, with LoadType 1, a LoadCtrlColumn value and both lists
                        // empty, all three end up holding the same text.
                        if (!string.IsNullOrEmpty(dsStatement.ActiveFilterColumnsName))
                        {
                            if (string.IsNullOrEmpty(dsStatement.ReplaceFilterColumnsName.Trim()))
                            {
                                dsStatement.ReplaceFilterColumnsName = dsStatement.ActiveFilterColumnsName;
                            }
                            if (string.IsNullOrEmpty(dsStatement.UpsertFilterColumnsName.Trim()))
                            {
                                dsStatement.UpsertFilterColumnsName = dsStatement.ActiveFilterColumnsName;
                            }
                        }

                        // The eight parallel string lists each get one empty entry only when a
                        // statement ID first enters dicStatement, so their lengths grow with the
                        // number of distinct statements added and not with the number of rows
                        // read.
                        if (!dicStatement.ContainsKey(dsStatement.vStatement_ID))
                        {
                            dicStatement.Add(dsStatement.vStatement_ID, dsStatement);
                            sStatement_Select_Fields.Add("");
                            sStatement_Target_Structure.Add("");
                            sStatement_Insert_Command.Add("");
                            sStatement_Select_Conversion.Add("");
                            sStatement_Sort_Fields.Add("");
                            sStatement_Control_Fields.Add("");
                            sStatement_Control_URL_Value.Add("");
                            sStatement_Control_URL_Field.Add("");
                        }

                        // Overwrites an existing entry with the freshly read object, so repeat
                        // calls refresh statements already in memory.
                        dicStatement[dsStatement.vStatement_ID] = dsStatement;
                        // Every row carries the same query time; after the loop vEntity_LoadedAt
                        // holds it, and when no rows come back the previous value is kept.
                        vEntity_LoadedAt = MDS_SqlDataReader["LoadedAt"].ToString();
                    }
                }

                // Runs only after every row has been read without an exception.
                AssignVirtualDw(false);
            }
            catch (Exception ex)
            {
                // The message is logged, and execution carries on without rethrowing.
                DSUtilLog("              " + "Recovering DicStatemnt from DW. " + ex.Message, "_", gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping);
            }
        }

        /// <summary>
        /// Keep only numeric ids of a list separated by ';' or ','
        /// </summary>
        /// <param name="ids"></param>
        private static string DSSafeIdList(string ids)
        {
            // Null or empty input yields an empty string.
            if (string.IsNullOrEmpty(ids))
            {
                return string.Empty;
            }

            // Entries are split on both separators, trimmed, and kept only when they parse as a
            // long, then joined with commas. For example, "12; 7,abc,,30" becomes "12,7,30".
            return string.Join(",", ids.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => id.Trim())
                .Where(id => long.TryParse(id, out _)));
        }

        /// <summary>
        /// Recover Columns Mapping
        /// </summary>
        /// <param name="lstStmIds"></param>
        public static void RecoverStatementColumnsByStatementId(string lstStmIds)
        {
            // Without an entity key there is nothing to scope the query by, so the method does
            // nothing.
            if (string.IsNullOrEmpty(vEntity_Key))
            {
                return;
            }

            string sSQL1 = "";
            if (!string.IsNullOrEmpty(lstStmIds))
            {
                // Restricts the read to the given statement IDs after they are cleaned by
                // DSSafeIdList; an empty argument reads every column row of the entity.
                sSQL1 = " AND stmCol.StatementID  in (" + DSSafeIdList(lstStmIds) + ") ";
            }

            string MDS_SQLQuery2 = "";
            // Up to three attempts are made. Each attempt opens its own connection and rereads all
            // rows.
            int maxAttempts = 3;
            // Records the columns added during the current attempt so a retry can remove them
            // first and never leave the same mapping in a list twice.
            System.Collections.Generic.List<DSStatementColumns> addedColumns = new System.Collections.Generic.List<DSStatementColumns>();
            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    // Undoes the partial work of a failed attempt before reading again; on the
                    // first attempt the list is empty.
                    foreach (DSStatementColumns addedColumn in addedColumns)
                    {
                        dicStatement[addedColumn.StatementID].vStamentColumnsList.Remove(addedColumn);
                    }
                    addedColumns.Clear();
                    using (SqlConnection MDA_SqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        MDA_SqlConnection.Open();
                        // Reaching this line means the metadata connection opened, so the shared
                        // failure flag is cleared; the catch block reads it to decide on the
                        // second log entry.
                        MainConnector.MetaDataSystem.ConnectionFailure = false;
                        // Column_ID is a running number over all returned rows ordered by
                        // StatementColumn_Key, not restarted per statement. Rows come back sorted
                        // by statement and then by that number, which sets the order columns are
                        // appended to each statement's list.
                        MDS_SQLQuery2 = $@"
                                            SELECT * ,
                                            COALESCE(ROW_NUMBER() OVER (ORDER BY Tbl.StatementColumn_Key), Tbl.ColumnID) as Column_ID
                                            FROM (
                                            SELECT DISTINCT
        					                        stmCol.StatementID,            
                                                stmCol.ColumnID,
                                                stmCol.StatementColumn_Key, 
                                                stmCol.Entity_Key, 
                                                COALESCE(stmCol.SourceColumnName,'') as SourceColumnName, 
                                                COALESCE(stmCol.TempType,'') as TempType,
                                                COALESCE(stmCol.SourceType,'') as SourceType,
                                                stmCol.SourcePK,
                                                COALESCE(stmCol.SourcePKSequence,'') as SourcePKSequence,
                                                stmCol.TempForceVMax,
                                                COALESCE(stmCol.TransformSQL,'') as TransformSQL, 
                                                COALESCE(stmCol.Load_FilterValue,'') as Load_FilterValue,
                                                COALESCE(stmCol.Load_FilterOperator,'') as Load_FilterOperator, 
                                                COALESCE(stmCol.TargetColumnName,'') as TargetColumnName, 
                                                COALESCE(stmCol.TargetType,'') as TargetType, 
                                                stmCol.TargetPK, 
                                                COALESCE(stmCol.TargetPKSequence,'') as TargetPKSequence,
                                                COALESCE(stmCol.SourceTypeMirrored,'') as SourceTypeMirrored, 
                                                COALESCE(stmCol.Load_ReplaceFilter,0) as Load_ReplaceFilter,
                                                COALESCE(stmCol.Load_UpsertFilter,0) as Load_UpsertFilter,
                                                COALESCE(stmCol.RowMetadata,'') as RowMetadata
                                          FROM [StatementColumn] stmCol WITH (NOLOCK) 
                                          WHERE stmCol.Entity_Key = {vEntity_Key} 
                                                {sSQL1} 
					                            ) Tbl ORDER BY StatementID,  Column_ID";
                        // Leaves the retry loop without querying if the entity key has become
                        // empty since the method began.
                        if (string.IsNullOrEmpty(vEntity_Key)) break;
                        using (SqlCommand MDS_SqlCommand2 = new SqlCommand(MDS_SQLQuery2, MDA_SqlConnection))
                        {
                            using (SqlDataReader MDS_SqlDataReader2 = MDS_SqlCommand2.ExecuteReader())
                            {
                                while (MDS_SqlDataReader2.Read())
                                {
                                    int StatementId = 0;
                                    int DataSource_Key = 0;

                                    StatementId = int.Parse(MDS_SqlDataReader2["StatementID"].ToString());

                                    // Rows for statements not loaded into dicStatement are
                                    // skipped, and so are rows whose data source is missing or
                                    // null in dicDataSource.
                                    if (dicStatement.ContainsKey(StatementId))
                                    {
                                        DataSource_Key = dicStatement[StatementId].vStatement_DataSource_Key;
                                        if (dicStatement.ContainsKey(StatementId) &&
                                            dicDataSource.ContainsKey(DataSource_Key) && dicDataSource[DataSource_Key] != null)
                                        {
                                            // Fills the data source output schema when it is still
                                            // empty, using the data source schema, or an empty
                                            // name when that is not set either.
                                            if (string.IsNullOrEmpty(dicDataSource[DataSource_Key].vDataSource_Out_Schema))
                                            {
                                                if (!string.IsNullOrEmpty(dicDataSource[DataSource_Key].vDataSource_Schema)) 
                                                {
                                                    dicDataSource[DataSource_Key].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(dicDataSource[DataSource_Key].vDataSource_Schema.ToString().Trim());
                                                }
                                                else
                                                {
                                                    dicDataSource[DataSource_Key].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName("");
                                                }
                                            }

                                            // Names lose any leading question marks and type
                                            // strings are trimmed. TargetTypeConvertToAlterTBL
                                            // starts equal to TargetType. Ctrl_SortMapping takes
                                            // the stored ColumnID, not the computed Column_ID.
                                            // bool.Parse accepts the "True" or "False" text
                                            // produced for the flag columns.
                                            DSStatementColumns MDS_DataTableStatementColumns = new DSStatementColumns
                                            {
                                                StatementColumn_Key = int.Parse(MDS_SqlDataReader2["StatementColumn_Key"].ToString()),
                                                StatementID = StatementId,
                                                Entity_Key = int.Parse(MDS_SqlDataReader2["Entity_Key"].ToString()),
                                                SourceColumnName = MDS_SqlDataReader2["SourceColumnName"].ToString().TrimStart('?'),
                                                Temp_Tbl_Type = MDS_SqlDataReader2["TempType"].ToString().Trim(),
                                                SourceType = MDS_SqlDataReader2["SourceType"].ToString().Trim(),

                                                SourcePK = bool.Parse(MDS_SqlDataReader2["SourcePK"].ToString()),
                                                SourcePKSequence = int.Parse(MDS_SqlDataReader2["SourcePKSequence"].ToString()),

                                                Temp_Tbl_ForceVMax = bool.Parse(MDS_SqlDataReader2["TempForceVMax"].ToString()),
                                                TransformSQL = MDS_SqlDataReader2["TransformSQL"].ToString(),

                                                Load_ReplaceFilter = int.Parse(MDS_SqlDataReader2["Load_ReplaceFilter"].ToString()),
                                                Load_UpsertFilter = int.Parse(MDS_SqlDataReader2["Load_UpsertFilter"].ToString()),

                                                Load_FilterValue = MDS_SqlDataReader2["Load_FilterValue"].ToString(),
                                                Load_FilterOperator = MDS_SqlDataReader2["Load_FilterOperator"].ToString(),

                                                TargetColumnName = MDS_SqlDataReader2["TargetColumnName"].ToString().TrimStart('?'),
                                                TargetType = MDS_SqlDataReader2["TargetType"].ToString().Trim(),

                                                TargetTypeConvertToAlterTBL = MDS_SqlDataReader2["TargetType"].ToString().Trim(),

                                                TargetPK = bool.Parse(MDS_SqlDataReader2["TargetPK"].ToString()),
                                                TargetPKSequence = int.Parse(MDS_SqlDataReader2["TargetPKSequence"].ToString()),

                                                TargetIsNulls = true,
                                                SourceTypeMirrored = MDS_SqlDataReader2["SourceTypeMirrored"].ToString().Trim(),
                                                Ctrl_Exist = true,
                                                Ctrl_SortMapping = int.Parse(MDS_SqlDataReader2["ColumnID"].ToString())
                                            };
                                            MDS_DataTableStatementColumns.RowMetadata = MDS_SqlDataReader2["RowMetadata"].ToString();
                                            // The column is appended to the statement's existing
                                            // list, which is not cleared first, so columns already
                                            // in that list stay in front of the new ones.
                                            dicStatement[StatementId].vStamentColumnsList.Add(MDS_DataTableStatementColumns);
                                            // Registered as well, so the next attempt can remove
                                            // it if a later row in this attempt throws.
                                            addedColumns.Add(MDS_DataTableStatementColumns);
                                        }
                                     
                                    }

                                }
                            }
                        }
                    }

                    // A full read without an exception ends the retries.
                    break;
                }
                catch (Exception ex)
                {
                    // Errors whose message contains "time" or "tempo", in any case, are retried
                    // without logging; on the last attempt they are logged like any other.
                    if ((ex.Message.ToLower().Contains("time") || ex.Message.ToLower().Contains("tempo")) && attempt < maxAttempts - 1)
                    {
                        // Skips logging and runs the next attempt directly.
                        continue;
                    }
                    else if (string.IsNullOrEmpty(vEntity_Key))
                    {
                        // With no entity key left, retrying cannot succeed, so the loop stops
                        // without logging.
                        break;
                    }

                    // The log entry carries the full query text, so the failing SQL can be seen
                    // along with the message.
                    DSUtilLog(
                    $"[DS ERROR: MD10581] {gAppCnstMessIPv4Metadata} {DSConstantArea.gAppCstLineSkip} {ex.Message} {DSConstantArea.gAppCstLineSkip}{MDS_SQLQuery2}",
                    GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 50,
                    true, false);


                    // A second entry is written only when the connection opened on this attempt or
                    // the shared flag was already clear; when the failure flag is set, only the
                    // first entry is written.
                    if (!MainConnector.MetaDataSystem.ConnectionFailure)
                    {
                        DSUtilLog($"[DS ERROR: MD10582]{gAppCnstMessIPv4Metadata}", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1,
                            false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    }
                    // Errors that are not about timeouts are also retried until the three attempts
                    // are used up, and each failed attempt is logged.
                    continue;
                }
            }
        }


        /// <summary>
        /// Fill dictionary datasource
        /// </summary>
        /// <param name="dsKey">Datasource_Key Value</param>
        public static void FillDictionaryDatasource(int dsKey)
        {
            // An error opening the connection or building the query ends up in the outer catch;
            // read errors are handled by the inner catch.
            try
            {
                string vQuery = "";
                // The reader below reads most fields by ordinal, so the order of this select list
                // is part of the contract. Inserting or moving a column shifts indices such as 29
                // for PasswordE and 33 for AgentDevice_Key.
                vQuery = $@"
                                {DSConstantArea.SQLDATEFORMAT}
                                SELECT 
                                    [ServerName],
                                    [DBName],
                                    [Username],
                                    [Password],
                                    [TypeID],
                                    COALESCE([DNS],''),
                                    COALESCE([ExcelFilePath],''),
                                    COALESCE([ExcelFileVersion],0),
                                    [OURL],
                                    [OSchema],
                                    COALESCE([ORead],2000),
                                    COALESCE([OPause],2000),
                                    COALESCE([FileHeader],1),
                                    COALESCE([CsvFilePath],''), 
                                    COALESCE([CsvFileHeader],1) ,
                                    COALESCE([CsvFileType],0) ,
                                    COALESCE([CsvFileDelimiter],''),
                                    DataSource_Key, 
                                    Name,
                                    [Schema], 
                                    COALESCE(isDW,0),
                                    COALESCE([AccessFilePath],''),
                                    COALESCE([AccessFileVersion],0),
                                    [DelimiterLeftChar],
                                    [DelimiterRightChar],
                                    CAST(COALESCE([DelimiterTableName],1) AS INT),
                                    CAST(COALESCE([DelimiterColumnName],1) AS INT),
                                    COALESCE(GSpredsheetID,''),
                                    COALESCE(MetadataDictionary,''),
                                    COALESCE([PasswordE],''),COALESCE([AuthenticationType],0),
                                    Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{vEntity_TimeZone},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary],
                                    COALESCE([DeviceFullName],''),
                                    COALESCE([AgentDevice_Key],-1),
									Entity_Key,
                                    AllowUnsafeDownload,
                                    COALESCE([CsvFlatFile],0),
                                    COALESCE([Timeout],-1) as Timeout,
                                    COALESCE([ToolTip],'') as ToolTip
                                FROM 
                                    [DataSource] WITH (NOLOCK)
                                    WHERE Enabled = 1 AND TagIn = 1 AND ";

                // A positive key reads that one data source regardless of entity; zero or a
                // negative key reads every enabled, tagged data source of the current entity.
                if (dsKey > 0)
                {
                    vQuery = vQuery + $" DataSource_Key = {dsKey}";
                }
                else
                {
                    vQuery = vQuery + $" Entity_Key = { vEntity_Key }";
                    if (!string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
                    {
                        vQuery = vQuery + " AND DataSource_Key  in (" + DSSafeIdList(DSMetaData.LstDataSourceId) + ") ";
                    }
                    // The statement list narrows data sources only when no data source list is
                    // given, by taking the data sources referenced by those enabled, tagged
                    // statements.
                    if (!string.IsNullOrEmpty(DSMetaData.LstStatementId) && string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
                    {
                        vQuery = vQuery + $@" AND DataSource_Key  in (SELECT Distinct stm.DataSource_Key
                                FROM Statement stm WITH (NOLOCK)
                                WHERE stm.Enabled = 1 AND
                                stm.Entity_Key = {vEntity_Key} AND 
                                stm.TagIn = 1 AND 
                                stm.StatementID in ({DSSafeIdList(DSMetaData.LstStatementId)})) ";
                    }
                }

                using (SqlConnection MDS_SqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    MDS_SqlConnection.Open();
                    SqlCommand MDS_SqlCommand = new SqlCommand(vQuery, MDS_SqlConnection);
                    // A CommandTimeout of zero lets the command run without a time limit.
                    MDS_SqlCommand.CommandTimeout = 0;
                    try
                    {
                        using (SqlDataReader MDS_SqlDataReader = MDS_SqlCommand.ExecuteReader())
                        {
                            while (MDS_SqlDataReader.Read())
                            {
                                bool vDataSource_PwdLocked = true;
                                string vDataSource_Password = string.Empty;
                                string password = string.Empty;

                                // Ordinal 29 is PasswordE. PSDecrypt reports through
                                // vDataSource_PwdLocked, and an empty decryption result falls back
                                // to the plain Password column at ordinal 3.
                                password = MDS_SqlDataReader.GetValue(29).ToString();
                                vDataSource_PwdLocked = true;
                                vDataSource_Password = new DSCCrypto().PSDecrypt(password, ref vDataSource_PwdLocked);
                                vDataSource_Password = string.IsNullOrEmpty(vDataSource_Password) ? MDS_SqlDataReader.GetValue(3).ToString() : vDataSource_Password;

                                // For Timeout, an empty value or -1, which is also the SQL default
                                // for NULL, becomes DSDatasource.Timeout; any other number is used
                                // as read. The name column at ordinal 18 fills both Name and
                                // Alias.
                                DSDatasource dsDatasource = new DSDatasource
                                {
                                    vDataSource_ServerName = MDS_SqlDataReader["ServerName"].ToString(),
                                    vDataSource_DBName = MDS_SqlDataReader.GetValue(1).ToString(),
                                    vDataSource_Username = MDS_SqlDataReader.GetValue(2).ToString(),
                                    vDataSource_Password = vDataSource_Password,
                                    vDataSource_PwdLocked = vDataSource_PwdLocked,
                                    vDataSource_AutenticationType = int.Parse(MDS_SqlDataReader.GetValue(30).ToString()),
                                    vDataSource_TypeID = int.Parse(MDS_SqlDataReader.GetValue(4).ToString()),
                                    vDataSource_ODBC_DNS = MDS_SqlDataReader.GetValue(5).ToString(),
                                    vDataSource_ExcelFilePath = MDS_SqlDataReader.GetValue(6).ToString(),
                                    vDataSource_ExcelFileVersion = int.Parse(MDS_SqlDataReader.GetValue(7).ToString()),
                                    vDataSource_OURL = MDS_SqlDataReader.GetValue(8).ToString(),
                                    vDataSource_OSchema = MDS_SqlDataReader.GetValue(9).ToString(),
                                    vDataSource_ORead = int.Parse(MDS_SqlDataReader.GetValue(10).ToString()),
                                    vDataSource_OPause = int.Parse(MDS_SqlDataReader.GetValue(11).ToString()),
                                    vDataSource_FileHeader = int.Parse(MDS_SqlDataReader.GetValue(12).ToString()),
                                    vDataSource_CsvFilePath = MDS_SqlDataReader.GetValue(13).ToString(),
                                    vDataSource_CsvFileHeader = int.Parse(MDS_SqlDataReader.GetValue(14).ToString()),
                                    vDataSource_CsvFileType = int.Parse(MDS_SqlDataReader.GetValue(15).ToString()),
                                    vDataSource_CsvFileDelimiter = MDS_SqlDataReader.GetValue(16).ToString(),
                                    vDataSource_Key = int.Parse(MDS_SqlDataReader.GetValue(17).ToString()),
                                    vDataSource_Name = MDS_SqlDataReader.GetValue(18).ToString(),
                                    vDataSource_Alias = MDS_SqlDataReader.GetValue(18).ToString(),
                                    vDataSource_Schema = MDS_SqlDataReader.GetValue(19).ToString(), 
                                    vDataSource_isDW = int.Parse(MDS_SqlDataReader.GetValue(20).ToString()) == 1 ? true : false,

                                    vDataSource_AccessFilePath = MDS_SqlDataReader.GetValue(21).ToString(),
                                    vDataSource_AccessFileVersion = int.Parse(MDS_SqlDataReader.GetValue(22).ToString()),

                                    vDataSource_DelimiterLeftChar = MDS_SqlDataReader.GetValue(23).ToString(),
                                    vDataSource_DelimiterRightChar = MDS_SqlDataReader.GetValue(24).ToString(),
                                  
                                    vDataSource_DelimiterTableName = int.Parse(MDS_SqlDataReader.GetValue(25).ToString()),
                                    vDataSource_DelimiterColumnName = int.Parse(MDS_SqlDataReader.GetValue(26).ToString()),

                                    vDataSource_GSpredsheetID = MDS_SqlDataReader.GetValue(27).ToString(),
                                    vDataSource_DictionaryMetadada = MDS_SqlDataReader.GetValue(28).ToString(),
                                    vDataSource_UpdateMDic = MDS_SqlDataReader.GetValue(31).ToString(),
                                    vDataSource_DeviceFullName = MDS_SqlDataReader.GetValue(32).ToString(),
                                    vDataSource_AgentDevice_Key = int.Parse(MDS_SqlDataReader.GetValue(33).ToString()),
                                    vDataSource_AllowUnsafeDownload = bool.Parse(MDS_SqlDataReader.GetValue(35).ToString()),
                                    vDataSource_CsvFlatFile = int.Parse(MDS_SqlDataReader.GetValue(36).ToString()),
                                    vDataSource_Timeout = string.IsNullOrEmpty(MDS_SqlDataReader["Timeout"].ToString()) || 
                                                          int.Parse(MDS_SqlDataReader["Timeout"].ToString()) == -1 ? 
                                                          DSDatasource.Timeout : 
                                                          int.Parse(MDS_SqlDataReader["Timeout"].ToString()),
                                    vDataSource_ToolTip = MDS_SqlDataReader["ToolTip"].ToString()
                                };

                                // The entity key is taken from each row, so a lookup by data
                                // source key also switches vEntity_Key to that data source's
                                // entity.
                                vEntity_Key = MDS_SqlDataReader["Entity_Key"].ToString();
                                RefreshControl.ClearResult();

                                string MDS_DeviceFullName = ds.tools.lib.DSUtil.DSAgentFullName(dsDatasource.vDataSource_AgentDevice_Key);

                                // The agent name looked up from AgentDevice_Key replaces the
                                // DeviceFullName column value unless it equals DSUtil.CommandLine
                                // and DSAgentContains also rejects it.
                                if (ds.tools.lib.DSUtil.DSAgentContains(MDS_DeviceFullName) ||
                                    MDS_DeviceFullName != ds.tools.lib.DSUtil.CommandLine)
                                {
                                    dsDatasource.vDataSource_DeviceFullName = MDS_DeviceFullName;
                                }

                                // Key -1, which is also what a NULL AgentDevice_Key becomes,
                                // assigns the master agent, chosen with DSADMMODE and
                                // vEntity_LocalExecution combined.
                                if (dsDatasource.vDataSource_AgentDevice_Key == -1)
                                {
                                    dsDatasource.vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSGetAgentMasterFullName(DSADMMODE && vEntity_LocalExecution);
                                    dsDatasource.vDataSource_AgentDevice_Key = ds.tools.lib.DSUtil.DSGetAgentMasterKey(DSADMMODE && vEntity_LocalExecution);
                                }

                                // An empty user name clears the password before the connection
                                // string is built.
                                if (dsDatasource.vDataSource_Username != null &&
                                    string.IsNullOrEmpty(dsDatasource.vDataSource_Username))
                                {
                                    dsDatasource.vDataSource_Password = "";
                                }

                                string dsDatasource_ConnectionStrings = string.Empty;
                                // Built from the object after the password and agent adjustments
                                // above, so those changes are reflected in the stored connection
                                // string.
                                dsDatasource_ConnectionStrings = DSToolkit.MountConnectionStrings(dsDatasource);

                                dsDatasource.vDataSource_ConnectionStrings = dsDatasource_ConnectionStrings;

                                // Replaces any entry already held for this key, so repeat calls
                                // refresh data sources in place.
                                dicDataSource[dsDatasource.vDataSource_Key] = dsDatasource;
                                // The output schema is always recomputed here, from Schema or from
                                // DSDataWarehouse.DefaultSchemaName_Out when Schema is empty.
                                dicDataSource[dsDatasource.vDataSource_Key].vDataSource_Out_Schema =
                                  DSDataWarehouse.DSWhatIsMySchemaName(string.IsNullOrEmpty(dicDataSource[dsDatasource.vDataSource_Key].vDataSource_Schema) ? DSDataWarehouse.DefaultSchemaName_Out : dicDataSource[dsDatasource.vDataSource_Key].vDataSource_Schema.ToString());
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        // A failure while reading rows is logged, while data sources already
                        // stored in dicDataSource stay there.
                        DSUtilLog(
                            $"[DS ERROR: ERL 321 {DSToolkitBase.LineNumber()}] - {Ex.Message}",
                            GetExceptionInformation(Ex), gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on,
                            DSLog.bDebug_on, false, true);
                    }
                }
            }
            catch (Exception Ex)
            {
                // Catches failures outside the reader, such as opening the metadata connection,
                // logs them and returns without rethrowing.
                DSUtilLog($"DS Error [ 1563,{DSToolkitBase.LineNumber()}] {Ex.Message}", GetExceptionInformation(Ex).ToString(),
                    gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
            }
        }
    }
}
