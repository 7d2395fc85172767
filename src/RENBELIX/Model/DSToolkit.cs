/*
 * Keeps static helpers over the shared in-memory maps Default.dicDataSource and
 * Default.dicStatement, which hold the data-source and statement records for the current entity.
 * GetDataSourcesInDB fills the data-source map from the metadata database. It decrypts stored
 * passwords and settles each record's device and output schema, and the edit helpers then let
 * callers change entries in place through a callback. MountConnectionStrings turns a loaded record
 * into a provider-specific connection string and, as a side effect, sets Default.DSinfo_SRVNAME
 * and Default.DSinfo_PJTNAME. The other methods format tooltip cards, map .NET type names and
 * field descriptors to SQL column types, build CSV file paths and translate timeout values to
 * combo-box positions and back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using static EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData;
using static ds.tools.lib.DSUtil;
using static ds.tools.lib.DSLog;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// The class has no fields of its own; all state lives in Default and DSMetaData members. Calls
    /// therefore depend on GetDataSourcesInDB having filled Default.dicDataSource first, and
    /// several lookups index the maps directly, so an absent key throws KeyNotFoundException.
    /// </summary>
    public static class DSToolkit
    {
        /// <summary>
        /// Callback shape for DSDatasourceEdit: it receives the stored record and changes its
        /// members.
        /// </summary>
        public delegate void DSDatasourceActionResult(DSDatasource dtsAux);
        /// <summary>
        /// Runs the callback on the entry under id, then recomputes vDataSource_Out_Schema from
        /// that entry's trimmed vDataSource_Schema, or from an empty string when the schema is null
        /// or empty. It then stores the record back under the same key. An absent id shows a
        /// warning box and the callback is not run; callers get no return signal either way.
        /// </summary>
        public static void DSDatasourceEdit(int id, DSDatasourceActionResult action)
        {
            if (Default.dicDataSource.ContainsKey(id))
            {
                DSDatasource newDataSource = Default.dicDataSource[id];

                action(newDataSource);

                newDataSource.vDataSource_Out_Schema = DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[id].vDataSource_Schema) ? Default.dicDataSource[id].vDataSource_Schema.ToString().Trim() : "");
                Default.dicDataSource[id] = newDataSource;
            }
            else
            {
                MessageBox.Show("The datasource is not available in this Datasource's Entity List or it's empty."
                    , "PelvoTor ETL Plus Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Callback shape for DSStatementEdit, receiving the stored statement to change.
        /// </summary>
        public delegate void DSStatementActionResult(DSStatement stmAux);

        /// <summary>
        /// Requires stmId to be present, since the indexer read throws KeyNotFoundException before
        /// the callback runs otherwise. After the callback the entry is removed and added again
        /// under the same key, which leaves one entry for stmId holding the changed statement.
        /// </summary>
        public static void DSStatementEdit(int stmId, DSStatementActionResult action)
        {
            DSStatement _DsStatement = Default.dicStatement[stmId];
            action(_DsStatement);
            Default.dicStatement.Remove(stmId);
            Default.dicStatement.Add(stmId, _DsStatement);
        }
        /// <summary>
        /// An explicit dsKey above zero wins and is read directly, so it must exist in the map.
        /// Otherwise the record under Default.CurrentDataSourceKeyDW is returned when the map
        /// exists and that key is positive and present. Every other case returns null; for example,
        /// a CurrentDataSourceKeyDW of 0 gives null.
        /// </summary>
        public static DSDatasource CurrentDataSourceDW(int dsKey = 0)
        {
            if (dsKey > 0)
            {
                return Default.dicDataSource[dsKey];
            }
            if (Default.dicDataSource != null && Default.CurrentDataSourceKeyDW > 0)
            {
                if(Default.dicDataSource.ContainsKey(Default.CurrentDataSourceKeyDW))
                    return Default.dicDataSource[Default.CurrentDataSourceKeyDW];
            }
            return null;
        }

        /// <summary>
        /// It calls the database name fields according to the type.
        /// </summary>
        /// <param name="typeID">Datasource type.</param>
        /// <returns>Returns the name according to type SQL DB Name, ODBC DNS or OData link.</returns>
        public static string GetDbNameField(int typeID)
        {
            // Returns the DataSource column name that holds each type's identifying value. Types
            // with no case here, MARIADB and CLICKUP among them, return this empty string. ODBC
            // yields the DNS column, and SQLITE shares AccessFilePath with ACCESS.
            string sDbNameField = string.Empty;
            switch ((DataSource_Type)typeID)
            {
                case DataSource_Type.MSSQL:
                    sDbNameField = "DBName";
                    break;
                case DataSource_Type.ODBC:
                    sDbNameField = "DNS";
                    break;
                case DataSource_Type.ODATA:
                    sDbNameField = "OURL";
                    break;
                case DataSource_Type.EXCEL:
                    sDbNameField = "ExcelFilePath";
                    break;
                case DataSource_Type.CSV:
                    sDbNameField = "CsvFilePath";
                    break;
                case DataSource_Type.ACCESS:
                    sDbNameField = "AccessFilePath";
                    break;
                case DataSource_Type.POSTGRES:
                    sDbNameField = "DBName";
                    break;
                case DataSource_Type.GSHEET:
                    sDbNameField = "GSpredsheetdID";
                    break;
                case DataSource_Type.MYSQL:
                    sDbNameField = "DBName";
                    break;
                case DataSource_Type.ORACLE:
                    sDbNameField = "DBName";
                    break;
                case DataSource_Type.SQLITE:
                    sDbNameField = "AccessFilePath";
                    break;
            }
            return sDbNameField;
        }

        /// <summary>
        /// Resources to show name with alias.
        /// </summary>
        /// <param name="dsdt">Name object type DSDatasource.</param>
        /// <returns>Return name according to configuration in ds type.</returns>
        public static string GetDbNameValue(DSDatasource dsdt)
        {
            // Picks the record member shown as the source's name: the database name for server
            // types, the file path for file types, and the alias (a copy of Name made at load) for
            // ODBC, GSHEET and CLICKUP. ODBC therefore shows its alias rather than its DSN.
            // Unlisted types return the empty string.
            string sDbNameValue = string.Empty;
            switch ((DataSource_Type)dsdt.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                case DataSource_Type.MARIADB:
                    sDbNameValue = dsdt.vDataSource_DBName;
                    break;
                case DataSource_Type.ODBC:
                    sDbNameValue = dsdt.vDataSource_Alias;
                    break;
                case DataSource_Type.ODATA:
                    sDbNameValue = dsdt.vDataSource_OURL;
                    break;
                case DataSource_Type.EXCEL:
                    sDbNameValue = dsdt.vDataSource_ExcelFilePath;
                    break;
                case DataSource_Type.CSV:
                    sDbNameValue = dsdt.vDataSource_CsvFilePath;
                    break;
                case DataSource_Type.ACCESS:
                case DataSource_Type.SQLITE:
                    sDbNameValue = dsdt.vDataSource_AccessFilePath;
                    break;
                case DataSource_Type.GSHEET:
                    sDbNameValue = dsdt.vDataSource_Alias;
                    break;
                case DataSource_Type.CLICKUP:
                    sDbNameValue = dsdt.vDataSource_Alias;
                    break;
            }
            return sDbNameValue;
        }

        /// <summary>
        /// loadType is the code as text: "1" and any unknown code give "All", "2" gives Replace,
        /// "3" Upsert and "4" Append. An isFreeze of exactly 1 overrides the code, so ("3", 0)
        /// gives "Upsert" and ("3", 1) gives "Frozen".
        /// </summary>
        public static string GetStmLoadTypeName(string loadType, int isFreeze)
        {
            string sLoadType;
            switch (loadType)
            {
                case "1":
                    sLoadType = "All";
                    break;
                case "2":
                    sLoadType = "Replace";
                    break;
                case "3":
                    sLoadType = "Upsert";
                    break;
                case "4":
                    sLoadType = "Append";
                    break;
                default:
                    sLoadType = "All";
                    break;
            }
            if (isFreeze == 1)
            {
                sLoadType = "Frozen";
            }
            return sLoadType;
        }
        /// <summary>
        /// Builds the multi-line tooltip text for a source: a type-specific header, then the key,
        /// table count and device alias, then the metadata refresh time when one is stored. Unlike
        /// GetDsDwCard, it also caches the text in vDataSource_ToolTip and writes it to the
        /// DataSource row. That happens only when countTables is above zero and no tooltip is held
        /// yet.
        /// </summary>
        public static string GetDsCard(DSDatasource ds, int countTables)
        {
            string strToolTip = string.Empty;
            try
            {
                // Each case adds a type label and its identifying members, with line breaks from
                // gAppCstLineSkip. Unlisted types add nothing, so the card then starts with the
                // key line.
                switch ((DataSource_Type)ds.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        strToolTip += "Type: SQL Server" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        strToolTip += "Type: ODBC" + DSConstantArea.gAppCstLineSkip + "    DSN: " + ds.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        strToolTip += "Type: OData" + DSConstantArea.gAppCstLineSkip + "    Link: " + ds.vDataSource_OURL + " ";
                        break;
                    case DataSource_Type.EXCEL:
                        strToolTip += string.Format("Type: Excel{0}" +
                            "    File Version: {1}{2}" +
                            "    Path: {3} ", DSConstantArea.gAppCstLineSkip, ds.vDataSource_ExcelFileVersion, DSConstantArea.gAppCstLineSkip, ds.vDataSource_ExcelFilePath);
                        break;
                    case DataSource_Type.CSV:
                        strToolTip += "Type: CSV" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_CsvFilePath + " ";
                        break;
                    case DataSource_Type.ACCESS:
                        strToolTip += "Type: Access" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_AccessFilePath + " ";
                        break;
                    case DataSource_Type.POSTGRES:
                        strToolTip += "Type: Postgres" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.GSHEET:
                        strToolTip += "Type: Google Sheet" + DSConstantArea.gAppCstLineSkip +
                            "    Spreadsheet Id: " + ds.vDataSource_GSpredsheetID + " ";
                        break;
                    case DataSource_Type.MYSQL:
                        strToolTip += "Type: MySQL" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.ORACLE:
                        strToolTip += "Type: Oracle" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.CLICKUP:
                        strToolTip += "Type: Clickup" + DSConstantArea.gAppCstLineSkip +
                            "    Token: " + ds.vDataSource_Alias + " ";
                        break;
                    case DataSource_Type.MARIADB:
                        strToolTip += "Type: MariaDB" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.SQLITE:
                        strToolTip += "Type: SQLite" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_AccessFilePath + " ";
                        break;
                    default:
                        break;
                }
                // Shared tail for every type; DSAgentAlias turns vDataSource_AgentDevice_Key into
                // the device label shown.
                strToolTip += string.Format("{0}    DS PK: {1} - Tables: {2} {3}    Device: {4}"
                        , DSConstantArea.gAppCstLineSkip, ds.vDataSource_Key, countTables, DSConstantArea.gAppCstLineSkip, DSAgentAlias(ds.vDataSource_AgentDevice_Key));
                // UpdateMDic is the text produced by GetDataSourcesInDB; an empty value or one
                // starting with "1900" adds no line. If Convert.ToDateTime cannot parse it, the
                // exception lands in the empty catch. The card is then returned without this line
                // and without the persisting step below.
                if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900")) {
                    strToolTip += string.Format("{0}    Metadata as of: {1:MM/dd/yyyy hh:mm:ss tt} {2}", DSConstantArea.gAppCstLineSkip, Convert.ToDateTime(ds.vDataSource_UpdateMDic), Default.vEntity_TimeZoneLabel);
                }
                // Because the row is written only while no tooltip is held, later calls with
                // another table count return fresh text but leave the first stored text in place.
                // Single quotes are doubled so the text fits inside the SQL string literal.
                if (countTables > 0 && string.IsNullOrEmpty(ds.vDataSource_ToolTip))
                {
                    ds.vDataSource_ToolTip = strToolTip;
                    MainConnector.MetaDataSystem.ExecuteNonQuery(String.Format("UPDATE [DataSource] SET [ToolTip] = '{0}' WHERE DataSource_Key = {1}", strToolTip.Replace("'", "''"), ds.vDataSource_Key), 0, true, true, null, false);
                }
                }
            catch
            {
            }
            // Any failure inside the try is swallowed, so the caller gets whatever text was built
            // before it, possibly an empty string.
            return strToolTip;
        }
        /// <summary>
        /// Builds the same card text as GetDsCard: type header, key, table count, device and
        /// metadata time. It leaves vDataSource_ToolTip and the DataSource row untouched and only
        /// returns the text.
        /// </summary>
        public static string GetDsDwCard(DSDatasource ds, int countTables)
        {
            string strToolTip = string.Empty;
            try
            {
                switch ((DataSource_Type)ds.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        strToolTip += "Type: SQL Server" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        strToolTip += "Type: ODBC" + DSConstantArea.gAppCstLineSkip + "    DSN: " + ds.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        strToolTip += "Type: OData" + DSConstantArea.gAppCstLineSkip + "    Link: " + ds.vDataSource_OURL + " ";
                        break;
                    case DataSource_Type.EXCEL:
                        strToolTip += string.Format("Type: Excel{0}" +
                            "    File Version: {1}{2}" +
                            "    Path: {3} ", DSConstantArea.gAppCstLineSkip, ds.vDataSource_ExcelFileVersion, DSConstantArea.gAppCstLineSkip, ds.vDataSource_ExcelFilePath);
                        break;
                    case DataSource_Type.CSV:
                        strToolTip += "Type: CSV" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_CsvFilePath + " ";
                        break;
                    case DataSource_Type.ACCESS:
                        strToolTip += "Type: Access" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_AccessFilePath + " ";
                        break;
                    case DataSource_Type.POSTGRES:
                        strToolTip += "Type: Postgres" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.GSHEET:
                        strToolTip += "Type: Google Sheet" + DSConstantArea.gAppCstLineSkip +
                            "    Spreadsheet Id: " + ds.vDataSource_GSpredsheetID + " ";
                        break;
                    case DataSource_Type.MYSQL:
                        strToolTip += "Type: MySQL" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.ORACLE:
                        strToolTip += "Type: Oracle" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.CLICKUP:
                        strToolTip += "Type: Clickup" + DSConstantArea.gAppCstLineSkip +
                            "    Token: " + ds.vDataSource_Alias + " ";
                        break;
                    case DataSource_Type.MARIADB:
                        strToolTip += "Type: MariaDB" + DSConstantArea.gAppCstLineSkip +
                            "    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            "    Database Name: " + ds.vDataSource_DBName + " ";
                        break;
                    case DataSource_Type.SQLITE:
                        strToolTip += "Type: SQLite" + DSConstantArea.gAppCstLineSkip + "    Path: " + ds.vDataSource_AccessFilePath + " ";
                        break;
                    default:
                        break;
                }
                strToolTip += string.Format("{0}    DS PK: {1} - Tables: {2} {3}    Device: {4}"
                        , DSConstantArea.gAppCstLineSkip, ds.vDataSource_Key, countTables, DSConstantArea.gAppCstLineSkip, DSAgentAlias(ds.vDataSource_AgentDevice_Key));
                // Same rule as in GetDsCard: empty or "1900"-prefixed values add no line, and an
                // unparseable value ends the try silently.
                if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900"))
                {
                    strToolTip += string.Format("{0}    Metadata as of: {1:MM/dd/yyyy hh:mm:ss tt} {2}", DSConstantArea.gAppCstLineSkip, Convert.ToDateTime(ds.vDataSource_UpdateMDic), Default.vEntity_TimeZoneLabel);
                }
            }
            catch
            {
            }
            // A failure anywhere above returns the partial text built so far.
            return strToolTip;
        }


        /// <summary>
        /// Finds a statement by name in the statement dictionary.
        /// </summary>
        /// <param name="StatementName">Statement name.</param>
        /// <returns>Returns the statement found or null.</returns>
        public static DSStatement FindStatementInDictionary(string StatementName)
        {
            // Linear scan over all statements. The comparison is exact and case-sensitive, and
            // with duplicate names the first one met in dictionary enumeration order is returned.
            foreach (var item in Default.dicStatement)
            {
                if (item.Value.vStatement_Name_Statement == StatementName)
                {
                    return item.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Reloads Default.dicDataSource from the DataSource table for the current entity, keeping
        /// only rows with Enabled = 1 and TagIn = 1, read in Name order and keyed by
        /// DataSource_Key. DSMetaData.LstDataSourceId can narrow the set, or LstStatementId when
        /// the first is empty. Errors are logged rather than thrown, and since the map is cleared
        /// before reading, a failure mid-read leaves only the rows read so far.
        /// </summary>
        public static void GetDataSourcesInDB()
        {
            string lstFilter = string.Empty;
            //----------------------------------------------------
            if (!string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
            {
                // Turns a semicolon or comma list into an IN list: ";" becomes ",", then every
                // character other than digits and commas is deleted. For example "12; 7a" becomes
                // "12, 7a" and then "12,7".
                lstFilter = " AND DataSource_Key  in (" + Regex.Replace(DSMetaData.LstDataSourceId.Replace(";", ","), @"[^0-9,]", "") + ") ";
            }

            // Used only when no data-source list is given. It keeps the sources referenced by the
            // listed statements that are enabled, tagged in and belong to this entity, with the
            // same digit-and-comma cleanup applied to the ids.
            if (!string.IsNullOrEmpty(DSMetaData.LstStatementId) && string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
            {
                lstFilter = @" AND DataSource_Key  in (SELECT Distinct stm.DataSource_Key
                                FROM Statement stm WITH (NOLOCK)
                                WHERE 
                                stm.Entity_Key = " + Default.vEntity_Key +
                                    @" AND 
                                stm.Enabled = 1 AND
                                stm.TagIn = 1 AND 
                                stm.StatementID in (" + Regex.Replace(DSMetaData.LstStatementId.Replace(";", ","), @"[^0-9,]", "") + ")) ";
            }
            //----------------------------------------------------
            try
            {
                Default.dicDataSource.Clear();
                // Column order matters because the reads below use these ordinals, and COALESCE
                // supplies defaults so the GetInt32 and GetString calls on those ordinals do not
                // meet NULL. UpdateMDictionary is shifted by vEntity_TimeZone minutes and rendered
                // with style 126 as ISO 8601 text, then the T separator is replaced by a space.
                string strSQL = string.Format(@"SELECT 
                                [ServerName],  --0
                                [DBName], --1 
                                [Username], --2
                                [Password], --3
                                [TypeID],
                                [DNS],
                                [ExcelFilePath],
                                COALESCE([ExcelFileVersion],0),
                                [OURL],
                                [OSchema],
                                COALESCE([ORead],2000),
                                COALESCE([OPause],2000),
                                COALESCE([FileHeader],1),
                                [CsvFilePath] ,
                                COALESCE([CsvFileHeader],1),
                                COALESCE([CsvFileType],0),
                                COALESCE([CsvFileDelimiter],''),
                                DataSource_Key, 
                                Name,
                                [Schema], 
                                COALESCE(isDW,0),
                                [AccessFilePath],
								COALESCE([AccessFileVersion],0),
                                COALESCE([DelimiterLeftChar],'['),
                                COALESCE([DelimiterRightChar],']'),
                                CAST(COALESCE([DelimiterTableName],1) AS INT),
                                CAST(COALESCE([DelimiterColumnName],1) AS INT),
                                GSpredsheetID,
                                COALESCE([MetadataDictionary],''),
                                COALESCE([PasswordE],''),
                                COALESCE([AuthenticationType],0),
                                Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{0},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary],
                                COALESCE([DeviceFullName],''),
								COALESCE([AgentDevice_Key],-1),
                                [AllowUnsafeDownload],
                                COALESCE([CsvFlatFile],0),
                                COALESCE([Timeout],-1) as Timeout,
                                COALESCE([ToolTip],'') as ToolTip
                             FROM 
                                [DataSource] WITH (NOLOCK)
                             WHERE 
                                   Entity_Key = {1}{2} AND Enabled = 1 AND TagIn = 1
                             Order by Name", Default.vEntity_TimeZone, Default.vEntity_Key, lstFilter);

                // The using block disposes the connection. CommandTimeout 0 lets the query run
                // without a time limit.
                using (SqlConnection dr_sqlConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    dr_sqlConn.Open();
                    // SequentialAccess forces columns to be read in rising ordinal order. The
                    // named reads of Timeout and ToolTip work only because they come after ordinal
                    // 35, and moving any read earlier than one already done would make the reader
                    // throw.
                    SqlDataReader dr_sql = new SqlCommand(strSQL, dr_sqlConn) { CommandTimeout = 0 }.ExecuteReader(CommandBehavior.SequentialAccess);
                    // The master device name and key are read once and serve as the fallback
                    // device for every row.
                    string sDefaultDeviceName = ds.tools.lib.DSUtil.MasterDeviceName;
                    int iDefaultDevicePK = ds.tools.lib.DSUtil.MasterDevicePK;
                    // Each row becomes a fresh DSDatasource built member by member below.
                    while (dr_sql.Read())
                    {
                        bool bLocked = false;
                        DSDatasource vd_Datasource = new DSDatasource();
                        // Text columns follow one pattern: NULL becomes null, then trimming and ??
                        // turn it into an empty string, so these members hold no null after
                        // loading.
                        vd_Datasource.vDataSource_ServerName = (dr_sql.IsDBNull(0) ? null : dr_sql.GetString(0))?.Trim() ?? string.Empty; /*[ServerName]*/
                        vd_Datasource.vDataSource_DBName = (dr_sql.IsDBNull(1) ? null : dr_sql.GetString(1))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_Username = (dr_sql.IsDBNull(2) ? null : dr_sql.GetString(2))?.Trim() ?? string.Empty;
                        // The [Password] column is only tested for the text "1" to set
                        // vDataSource_PwdLocked; the secret itself comes from PasswordE at ordinal
                        // 29.
                        vd_Datasource.vDataSource_PwdLocked = ((dr_sql.IsDBNull(3) ? null : dr_sql.GetString(3))?.Trim() ?? string.Empty) == "1";
                        vd_Datasource.vDataSource_TypeID = dr_sql.GetInt32(4);
                        vd_Datasource.vDataSource_ODBC_DNS = (dr_sql.IsDBNull(5) ? null : dr_sql.GetString(5))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ExcelFilePath = (dr_sql.IsDBNull(6) ? null : dr_sql.GetString(6))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ExcelFileVersion = dr_sql.GetInt32(7);
                        vd_Datasource.vDataSource_OURL = (dr_sql.IsDBNull(8) ? null : dr_sql.GetString(8))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_OSchema = (dr_sql.IsDBNull(9) ? null : dr_sql.GetString(9))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ORead = dr_sql.GetInt32(10);
                        vd_Datasource.vDataSource_OPause = dr_sql.GetInt32(11);
                        vd_Datasource.vDataSource_FileHeader = dr_sql.GetInt32(12);
                        vd_Datasource.vDataSource_CsvFilePath = (dr_sql.IsDBNull(13) ? null : dr_sql.GetString(13))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_CsvFileHeader = dr_sql.GetInt32(14);
                        vd_Datasource.vDataSource_CsvFileType = dr_sql.GetInt32(15);
                        vd_Datasource.vDataSource_CsvFileDelimiter = (dr_sql.IsDBNull(16) ? null : dr_sql.GetString(16))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_Key = dr_sql.GetInt32(17);
                        vd_Datasource.vDataSource_Name = (dr_sql.IsDBNull(18) ? null : dr_sql.GetString(18))?.Trim() ?? string.Empty;
                        // The alias starts as a copy of the name; GetDbNameValue and the cards
                        // show it for ODBC, GSHEET and CLICKUP.
                        vd_Datasource.vDataSource_Alias = vd_Datasource.vDataSource_Name;
                        vd_Datasource.vDataSource_Schema = (dr_sql.IsDBNull(19) ? null : dr_sql.GetString(19))?.Trim() ?? string.Empty;
                        // isDW is COALESCEd to 0, so only a stored 1 sets vDataSource_isDW.
                        vd_Datasource.vDataSource_isDW = dr_sql.GetInt32(20) == 1;
                        vd_Datasource.vDataSource_AccessFilePath = (dr_sql.IsDBNull(21) ? null : dr_sql.GetString(21))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AccessFileVersion = dr_sql.GetInt32(22);
                        vd_Datasource.vDataSource_DelimiterLeftChar = (dr_sql.IsDBNull(23) ? null : dr_sql.GetString(23))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DelimiterRightChar = (dr_sql.IsDBNull(24) ? null : dr_sql.GetString(24))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DelimiterTableName = dr_sql.GetInt32(25);
                        vd_Datasource.vDataSource_DelimiterColumnName = dr_sql.GetInt32(26);
                        vd_Datasource.vDataSource_GSpredsheetID = (dr_sql.IsDBNull(27) ? null : dr_sql.GetString(27))?.Trim() ?? string.Empty;
                        // Ordinal 28 is COALESCEd to an empty string in the query, which is why
                        // this direct GetString needs no NULL check.
                        vd_Datasource.vDataSource_DictionaryMetadada = dr_sql.GetString(28).Trim();
                        vd_Datasource.vDataSource_Password = (dr_sql.IsDBNull(29) ? null : dr_sql.GetString(29))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AutenticationType = dr_sql.GetInt32(30);
                        vd_Datasource.vDataSource_UpdateMDic = (dr_sql.IsDBNull(31) ? null : dr_sql.GetString(31))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DeviceFullName = (dr_sql.IsDBNull(32) ? null : dr_sql.GetString(32))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AgentDevice_Key = dr_sql.GetInt32(33);
                        vd_Datasource.vDataSource_AllowUnsafeDownload = dr_sql.GetBoolean(34);
                        vd_Datasource.vDataSource_CsvFlatFile = dr_sql.GetInt32(35);
                        string _timeOut = dr_sql["Timeout"].ToString();
                        // A NULL timeout (mapped to -1 by the query) or a stored -1 falls back to
                        // DSDatasource.Timeout. Any other value is used as stored, so "300" gives
                        // 300.
                        vd_Datasource.vDataSource_Timeout = string.IsNullOrEmpty(_timeOut) || int.Parse(_timeOut) == -1 ? DSDatasource.Timeout : int.Parse(_timeOut);
                        vd_Datasource.vDataSource_ToolTip = dr_sql["ToolTip"].ToString();
                        bLocked = vd_Datasource.vDataSource_PwdLocked;
                        // bLocked goes in as the flag read from [Password], and PSDecrypt may
                        // change it through ref, so the flag is written back after the call. A
                        // null or empty result is stored as an empty string.
                        string strDenchrypt = new RENBELIXCrypto().PSDecrypt(vd_Datasource.vDataSource_Password, ref bLocked);
                        vd_Datasource.vDataSource_PwdLocked = bLocked;
                        strDenchrypt = string.IsNullOrEmpty(strDenchrypt) ? "" : strDenchrypt;
                        vd_Datasource.vDataSource_Password = strDenchrypt;
                        // Connection strings start empty here and are built later by
                        // MountConnectionStrings, whose EXCEL branch reuses a non-empty value
                        // already on the record.
                        string sConnectionStrings = string.Empty;
                        vd_Datasource.vDataSource_ConnectionStrings = sConnectionStrings;
                        // Device resolution: a known agent other than the command-line one keeps
                        // its own full name. An unknown agent, or the command-line one, is
                        // replaced by the master device name and key.
                        string sAgentFullName = DSAgentFullName(vd_Datasource.vDataSource_AgentDevice_Key);
                        if (DSAgentContains(sAgentFullName))
                        {
                            if (sAgentFullName != ds.tools.lib.DSUtil.CommandLine)
                            {
                                vd_Datasource.vDataSource_DeviceFullName = sAgentFullName;
                            }
                            else
                            {
                                vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                                vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                            }
                        }
                        else
                        {
                            vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                            vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                        }
                        // These two checks keep the device key and name in agreement. A record
                        // showing the master name with another key (other than -1) gets the master
                        // key, and a record with the master key but another name gets the master
                        // name.
                        if (vd_Datasource.vDataSource_AgentDevice_Key != -1 && vd_Datasource.vDataSource_DeviceFullName == sDefaultDeviceName && vd_Datasource.vDataSource_AgentDevice_Key != iDefaultDevicePK)
                        {
                            vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                        }
                        if (vd_Datasource.vDataSource_AgentDevice_Key == iDefaultDevicePK && vd_Datasource.vDataSource_DeviceFullName != sDefaultDeviceName)
                        {
                            vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                        }
                        // IsDeviceHere is evaluated once at load and stored, so later readers of
                        // the member see the load-time answer.
                        vd_Datasource.IsDeviceHere = Default.IsDeviceHere(vd_Datasource.vDataSource_AgentDevice_Key, true);
                        // A schema stored as the text "null", in any letter case, counts as empty.
                        if (string.IsNullOrEmpty(vd_Datasource.vDataSource_Schema) || vd_Datasource.vDataSource_Schema.Trim().ToLower() == "null")
                        {
                            vd_Datasource.vDataSource_Schema = "";
                        }
                        /*Moved to Schema datasource, main alloc is metadata system, attribute MultiTenant.*/
                        if (!MultiTenant)
                        {
                            // Without MultiTenant, the output schema comes from
                            // DSWhatIsMySchemaName applied to the source's own schema, or to
                            // DefaultSchemaName_Out when none is set. With MultiTenant, every
                            // source gets DefaultSchemaName_Out unchanged.
                            vd_Datasource.vDataSource_Out_Schema = DSWhatIsMySchemaName(string.IsNullOrEmpty(vd_Datasource.vDataSource_Schema) ? DefaultSchemaName_Out : vd_Datasource.vDataSource_Schema.ToString()?.Trim() ?? string.Empty);
                        }
                        else
                        {
                            vd_Datasource.vDataSource_Out_Schema = DefaultSchemaName_Out;
                        }
                        // Indexer assignment means a repeated DataSource_Key overwrites the
                        // earlier row rather than throwing.
                        Default.dicDataSource[vd_Datasource.vDataSource_Key] = vd_Datasource;
                    }
                    dr_sql.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell a failed load from an empty one
                // except through the log.
                Default.DSUtilLog(string.Format("[DS ERROR: ERL 320 {0}] - {1}", DSToolkitBase.LineNumber(468), ex.Message), Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 39, false, bDebug_on, false, true, 0, 0);
            }
        }

        /// <summary>
        /// Builds the provider connection string for one record and, as a side effect, sets
        /// Default.DSinfo_SRVNAME to a server or provider label and Default.DSinfo_PJTNAME to the
        /// entity id. An exception is logged and yields an empty string. The closing log line runs
        /// in every case and reads DSinfo_SRVNAME as left by this or an earlier call.
        /// </summary>
        public static string MountConnectionStrings(DSDatasource dtsObj)
        {
            string sConnectionStrings = string.Empty;
            try
            {
                switch ((DataSource_Type)dtsObj.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        // The stored authentication type is cast straight to the builder's enum,
                        // so its numeric values must line up with SqlServerAutentication members.
                        sConnectionStrings = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)dtsObj.vDataSource_AutenticationType,
                                                                                                        dtsObj.vDataSource_ServerName.Trim(), dtsObj.vDataSource_DBName.Trim(), dtsObj.vDataSource_Username.Trim(), dtsObj.vDataSource_Password.Trim());
                        // For MSSQL the server label is the trimmed server name rather than a
                        // fixed provider label.
                        Default.DSinfo_SRVNAME = dtsObj.vDataSource_ServerName.ToString().Trim();
                        break;
                    case DataSource_Type.ODBC:
                        sConnectionStrings = "DSN=" + dtsObj.vDataSource_ODBC_DNS;
                        // Credentials are added only when a user name is set; otherwise only the
                        // DSN name is given. ReadOnly=1 and the record's timeout are always
                        // appended.
                        if (dtsObj.vDataSource_Username.ToString().Trim() != "")
                        {
                            sConnectionStrings += ";Uid=" + dtsObj.vDataSource_Username + ";Pwd=" + dtsObj.vDataSource_Password;
                        }
                        sConnectionStrings += string.Format(";ReadOnly=1;Connection Timeout={0};",
                                        dtsObj.vDataSource_Timeout);
                        Default.DSinfo_SRVNAME = dtsObj.vDataSource_ODBC_DNS.ToString().Trim();
                        break;
                    case DataSource_Type.ODATA:
                        sConnectionStrings = dtsObj.vDataSource_OURL.Trim();
                        Default.DSinfo_SRVNAME = "OData";
                        break;
                    case DataSource_Type.EXCEL:
                        // Order of choice: first a connection string already on the record, then a
                        // checked string from DSExcelChecking when the agent device is this
                        // machine, else just the trimmed file path.
                        if(!string.IsNullOrEmpty(dtsObj.vDataSource_ConnectionStrings)) 
                        {
                            sConnectionStrings = dtsObj.vDataSource_ConnectionStrings;
                        } else if (Default.IsDeviceHere(dtsObj.vDataSource_AgentDevice_Key, true))
                        {
                            sConnectionStrings = Default.DSExcelChecking(Default.GetSafePath(dtsObj.vDataSource_ExcelFilePath.ToString().Trim())
                                                                     , dtsObj.vDataSource_FileHeader == 1 ? "Yes" : "No"
                                                                     , "1");
                            // Errors are signalled through Default.Mserror or an empty result. A
                            // generic message is filled in if none was set, and the message
                            // wording picks one of three reports. The possibly empty string is
                            // still returned.
                            if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(sConnectionStrings))
                            {

                                if (string.IsNullOrEmpty(Default.Mserror))
                                {
                                    Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
                                }
                                if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                                {
                                    DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult("[DS ERROR : 0401] " + Default.Mserror, false);
                                }
                                else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                                {
                                    DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(String.Format("[DS ERROR : 0401.{0}] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.", DSToolkitBase.LineNumber(520)), false);
                                }
                                else
                                {
                                    DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(String.Format("[DS ERROR : 0401.{0}] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.\r\n" +
                                                                                        "The connection failed. Please check the MS Excel File: {1}\r\n{2}", DSToolkitBase.LineNumber(523), dtsObj.vDataSource_ExcelFilePath, Default.Mserror), false);
                                }
                            }
                        }
                        else
                        {
                            sConnectionStrings = dtsObj.vDataSource_ExcelFilePath.Trim();
                        }
                        Default.DSinfo_SRVNAME = "MSExcel";
                        break;
                    case DataSource_Type.CSV:
                        // CSV has no cached-string or device branch: DSCSVChecking is always
                        // called, with the header flag passed as "Yes" or "No". Failures are
                        // reported through Mserror in the same three ways as for Excel.
                        sConnectionStrings = Default.DSCSVChecking(dtsObj.vDataSource_CsvFilePath.ToString().Trim()
                                                                    , dtsObj.vDataSource_CsvFileHeader == 1 ? "Yes" : "No");
                        if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(sConnectionStrings))
                        {
                            if (string.IsNullOrEmpty(Default.Mserror))
                            {
                                Default.Mserror = "Unable to connect to this file check the file name or format and try again.";
                            }
                            if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                            {
                                DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 0401.{0}] ", DSToolkitBase.LineNumber(542)) + Default.Mserror, false);
                            }
                            else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                            {
                                DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 0401.{0}] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction.", DSToolkitBase.LineNumber(547)), false);
                            }
                            else
                            {
                                DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 0401.{0}] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction.", DSToolkitBase.LineNumber(549))
                                                + DSConstantArea.gAppCstLineSkip + "The connection failed. Please check the Text File: "
                                                + DSConstantArea.gAppCstLineSkip + dtsObj.vDataSource_CsvFilePath.ToString().Trim()
                                                + DSConstantArea.gAppCstLineSkip + Default.Mserror, false);

                            }
                        }
                        Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
                        Default.DSinfo_SRVNAME = "Text";

                        break;
                    case DataSource_Type.ACCESS:
                        // A blank password adds Persist Security Info = False; otherwise the
                        // password goes into the Jet OLEDB:Database Password key.
                        sConnectionStrings = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dtsObj.vDataSource_AccessFilePath + ";" +
                            (string.IsNullOrEmpty(dtsObj.vDataSource_Password) ? "Persist Security Info = False;" : "Jet OLEDB:Database Password=" + dtsObj.vDataSource_Password + "; ");
                        Default.DSinfo_SRVNAME = "MSAccess";
                        break;
                    case DataSource_Type.POSTGRES:
                        // ServerName must have the form host:port. Without a colon the [1] access
                        // throws, the catch logs it, and an empty string is returned. The password
                        // is wrapped in single quotes.
                        string[] srvPortPGSQL = dtsObj.vDataSource_ServerName.Split(':');
                        sConnectionStrings = "Server=" + srvPortPGSQL[0] + ";Port=" + srvPortPGSQL[1] + ";User Id=" + dtsObj.vDataSource_Username + ";Password='" + dtsObj.vDataSource_Password + "';Database=" + dtsObj.vDataSource_DBName + ";";
                        Default.DSinfo_SRVNAME = "PostgreSQL";
                        break;
                    case DataSource_Type.GSHEET:
                        sConnectionStrings = dtsObj.vDataSource_GSpredsheetID;
                        Default.DSinfo_SRVNAME = "GSheet";
                        break;
                    case DataSource_Type.MYSQL:
                    case DataSource_Type.MARIADB:
                        // MYSQL and MARIADB share this format and the same host:port requirement
                        // as the Postgres case.
                        string[] srvPort = dtsObj.vDataSource_ServerName.Split(':');
                        sConnectionStrings = "Server=" + srvPort[0] + ";Port=" + srvPort[1] + ";Uid=" + dtsObj.vDataSource_Username + ";Pwd=" + dtsObj.vDataSource_Password + ";Database=" + dtsObj.vDataSource_DBName + ";";
                        Default.DSinfo_SRVNAME = "MySQL";
                        break;
                    case DataSource_Type.ORACLE:
                        // Unlike the other server types, Oracle accepts a missing port. With
                        // host:port it builds a TCP descriptor that uses DBName as the service
                        // name; otherwise ServerName is passed on unchanged as the whole string.
                        string[] srvPortOracle = dtsObj.vDataSource_ServerName.Trim().Split(':');
                        if (srvPortOracle.Length > 1 && !String.IsNullOrEmpty(srvPortOracle[1]))
                        {
                            sConnectionStrings = "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=" + srvPortOracle[0] + ")(PORT=" + srvPortOracle[1] + "))" +
                                                                       "(CONNECT_DATA=(SERVICE_NAME=" + dtsObj.vDataSource_DBName + ")))" +
                                                ";User Id=" + dtsObj.vDataSource_Username + ";Password='" + dtsObj.vDataSource_Password + "';PERSIST SECURITY INFO=True";
                        } else
                        {
                            sConnectionStrings = dtsObj.vDataSource_ServerName;
                        }
                        Default.DSinfo_SRVNAME = "Oracle";
                        break;
                    case DataSource_Type.CLICKUP:
                        // CLICKUP records get a SQL Server connection string built from the same
                        // members as MSSQL.
                        sConnectionStrings = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)dtsObj.vDataSource_AutenticationType,
                                                                                                        dtsObj.vDataSource_ServerName.Trim(), dtsObj.vDataSource_DBName.Trim(), dtsObj.vDataSource_Username.Trim(), dtsObj.vDataSource_Password.Trim());
                        dtsObj.vDataSource_ServerName.ToString().Trim();
                        Default.DSinfo_SRVNAME = dtsObj.vDataSource_ServerName.ToString().Trim();
                        break;
                    case DataSource_Type.SQLITE:
                        // The SQLite file path reuses vDataSource_AccessFilePath; a password, when
                        // set, is appended in single quotes.
                        sConnectionStrings = "Data Source=" + dtsObj.vDataSource_AccessFilePath;
                        if (!String.IsNullOrEmpty(dtsObj.vDataSource_Password))
                        {
                            sConnectionStrings += ";Password='" + dtsObj.vDataSource_Password + "'";
                        }
                        Default.DSinfo_SRVNAME = "SQLite";
                        break;
                    default:
                        break;
                }
                // Set for every type after the switch, but skipped when an exception jumps to the
                // catch.
                Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("[DS ERROR: ERL 476 {0}] - {1}", DSToolkitBase.LineNumber(609), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, bDebug_on, false, false, 0, 0);
            }
            Default.DSUtilLog("             Establishing a Data Source connection string", Default.DSinfo_SRVNAME ?? "", Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, false, false, false, 0, 0);
            return sConnectionStrings;
        }


        /// <summary>
        /// Maps a .NET type name, matched without regard to letter case, to a SQL column type and
        /// may rewrite the length and precision passed by ref. Long strings become varchar(max)
        /// with length "-1". Unknown names fall back to varchar(255) with length "255", precision
        /// "0" and isDefault set. Parse failures are not caught here and reach the caller.
        /// </summary>
        public static string SetGenericTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, out bool isDefault, string sMpgColumn_Scle = "", string MPColumn_type = "")
        {
            isDefault = false;
            string sRsltGenericType;
            switch (MPColumn_type.ToLower())
            {
                case "system.string":
                case "system.char":
                    // sMpgColumn_Lgth must parse as a whole number. For example "300" gives
                    // varchar(max) and sets the length to "-1", while "40" gives varchar(40).
                    if (Int64.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        sRsltGenericType = "varchar(max)";
                    }
                    else
                    {
                        sRsltGenericType = "varchar(" + sMpgColumn_Lgth + ")";
                    }
                    break;
                case "system.date":
                case "system.datetime":
                    sRsltGenericType = "datetime";
                    break;
                case "system.boolean":
                    sRsltGenericType = "bit";
                    break;
                case "system.byte":
                    sRsltGenericType = "tinyint";
                    break;
                case "system.int16":
                    sRsltGenericType = "smallint";
                    break;
                case "system.integer":
                case "system.int32":
                    sRsltGenericType = "int";
                    break;
                case "system.byte[]":
                    sRsltGenericType = "image";
                    break;
                case "system.long":
                case "system.int64":
                    sRsltGenericType = "bigint";
                    break;
                case "system.single":
                    sRsltGenericType = "real";
                    break;
                case "system.double":
                    sRsltGenericType = "float";
                    break;
                case "system.numeric":
                    // sMpgColumn_Scle must parse as a 16-bit number, so the default empty string
                    // throws here. Precision 18 with scale "4" gives "numeric(18, 4)", and scale
                    // "0" gives "numeric(18)".
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        sRsltGenericType = "numeric(" + sMpgColumn_Prcs.ToString() + ", " + sMpgColumn_Scle.ToString() + ")";
                    }
                    else { sRsltGenericType = "numeric(" + sMpgColumn_Prcs.ToString() + ")"; }
                    break;
                case "system.decimal":
                    // Same rule as numeric: precision 10 gives "decimal(10, 2)" for scale 2 and
                    // "decimal(10)" for scale 0.
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        sRsltGenericType = "decimal(" + sMpgColumn_Prcs.ToString() + ", " + sMpgColumn_Scle.ToString() + ")";
                    }
                    else { sRsltGenericType = "decimal(" + sMpgColumn_Prcs.ToString() + ")"; }
                    break;
                // Reached for any name not listed, including the empty default of MPColumn_type.
                default:
                    sRsltGenericType = "varchar(255)";
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    isDefault = true;
                    break;
            }
            return sRsltGenericType;
        }

        /// <summary>
        /// GET ADJUSTED TYPE FOR OUT DATABASE.
        /// </summary>
        /// <param name="field">Atribute source from MP (root index).</param>
        /// <returns>Returns adjusted type for out database.</returns>
        public static string GetAdjustedTypeFromRootField(DsField field)
        {
            string sCustomType;
            string sTypeSize;
            try
            {
                // Returns the type wrapped in parentheses, choosing the size part from the field's
                // members. A type already carrying "(" is returned as it is, so "varchar(50)"
                // gives "(varchar(50))".
                if (field.type.Contains("("))
                {
                    return "(" + field.type + ")";
                }
                // A size of "-1" with a named type keeps the bare type, so "nvarchar" with "-1"
                // gives "(nvarchar)".
                if (!field.type.Trim().Equals("") && field.size.Equals("-1"))
                {
                    if (field.type.Contains("(-1)") || field.type.ToLower().Contains("(max)"))
                    {
                        sCustomType = "(" + field.type.Replace("-1", "max") + ")";
                    }
                    else
                    {
                        sCustomType = "(" + field.type + ")";
                    }
                }
                else if (field.type.Contains(field.size))
                {
                    // Reached when the type text contains the size text. An empty size always
                    // matches because every string contains the empty string, so "int" with size
                    // "" gives "(int)".
                    sCustomType = "(" + field.type + ")";
                }
                else if (!field.type.Trim().Equals("") && (field.size.ToLower().Contains("max") || (!String.IsNullOrEmpty(field.size) && float.Parse(field.size) > 2000)))
                {
                    // Sizes above 2000 or containing "max" become max, so "varchar" with "4000"
                    // gives "(varchar(max))".
                    sCustomType = "(" + field.type + "(max))";
                }
                else if (field.type.Trim().Equals(""))
                {
                    // A blank type falls back to varchar(max).
                    sCustomType = "(varchar(max))";
                }
                else
                {
                    // For a type that GetTypeWithPrecision accepts, precision 18 and scale 2 give
                    // "(type(18,2))"; otherwise the size is used, so size "50" gives "(type(50))".
                    if (RENBELIXMapping.GetTypeWithPrecision(field.type))
                    {
                        sTypeSize = field.precision + "," + field.scale;
                    }
                    else
                    {
                        sTypeSize = field.size;
                    }
                    sCustomType = "(" + field.type + "(" + sTypeSize + "))";
                }
            }
            catch
            {
                // Any exception, such as a null member or a size that float.Parse rejects, yields
                // varchar(max).
                sCustomType = "(varchar(max))";
            }
            return sCustomType;
        }//GetAdjustedTypeFromRootField

        /// <summary>
        /// Resources to retrieve a file name from CsvConnection note from memory.
        /// </summary>
        /// <param name="sDataSource_StringConnect"></param>
        /// <param name="LastSelectedStatementID"></param>
        /// <returns>Return file name.</returns>
        public static string GetFileNameFromCsvStrConn(string sDataSource_StringConnect, int LastSelectedStatementID)
        {
            // Offset 7 is the length of "Source=", so iIndexOf points just past it in the
            // connection string.
            int iIndexOf = sDataSource_StringConnect.IndexOf("Source=") + 7;
            // The statement must exist in dicStatement and its data-source key in dicDataSource.
            // The record's CSV path, when set, wins over the one parsed from the connection
            // string.
            var sCsvFilePath = Default.dicDataSource[Default.dicStatement[LastSelectedStatementID].vStatement_DataSource_Key].vDataSource_CsvFilePath;
            if (String.IsNullOrEmpty(sCsvFilePath))
            {
                // Takes the text between "Source=" and the next semicolon, so a string of the form
                // Source=<folder>;... yields <folder>.
                sCsvFilePath = sDataSource_StringConnect.Substring(iIndexOf, sDataSource_StringConnect.IndexOf(";", iIndexOf) - iIndexOf).Trim();
            }
            // The file name is the statement's DS table name, or its statement name when that is
            // blank, with each '#' turned into '.'. For example "sales#csv" becomes "sales.csv"
            // under the folder.
            string fileName = sCsvFilePath + "\\" + (string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim())
                ? Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim().Replace("#", ".") : Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim().Replace("#", "."));
            return fileName;
        }//GetFileNameFromCsvStrConn

        /// <summary>
        /// Gets index array to combo box from tenths.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetTimeOutIndex(int value)
        {
            // Inverse of GetTimeOutValue. The default timeout maps to position 0 first, so it wins
            // even if it equals a listed value. 15000 through 120000 map to 1 to 6, 0 maps to 7,
            // and anything else falls back to 0.
            if (DSConstantArea.DefaultCommandTimeout == value)
            {
                return 0;
            }
            switch (value)
            {
                case 15000:
                    return 1;
                case 30000:
                    return 2;
                case 45000:
                    return 3;
                case 60000:
                    return 4;
                case 90000:
                    return 5;
                case 120000:
                    return 6;
                case 00000:
                    return 7;
            }
            return 0;
        }

        /// <summary>
        /// get index array from number
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetTimeOutValue(int value)
        {
            // Turns a combo position back into a value: -1 and any unlisted position give
            // DefaultCommandTimeout, 1 to 6 give 15000 through 120000, and 7 gives 0. Position 0
            // is unlisted and so also yields the default, which keeps the round trip with
            // GetTimeOutIndex; for example, 45000 gives 3 and 3 gives 45000.
            switch (value)
            {
                case -1:
                    return DSConstantArea.DefaultCommandTimeout;
                case 1:
                    return 15000;
                case 2:
                    return 30000;
                case 3:
                    return 45000;
                case 4:
                    return 60000;
                case 5:
                    return 90000;
                case 6:
                    return 120000;
                case 7:
                    return 00000;
            }
            return DSConstantArea.DefaultCommandTimeout;
        }
    }
}
