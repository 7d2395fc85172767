/*
 * Loads and maintains in-memory metadata for data sources and agent devices.
 * FillDictionaryDatasource reads enabled DataSource rows from the metadata database, decrypts each
 * password, resolves the agent device the source runs on, builds its connection string and stores
 * the result in Default.dicDataSource keyed by DataSource_Key. UpdateLastAssignDate writes the
 * LastAssign column of an entity's agent-device row and, when clearing it, flips the cached
 * Enabled flag in DSUtil.dicAgentDeviceList. Both methods read the current entity from
 * Default.vEntity_Key, and FillDictionaryDatasource also overwrites it from the rows it reads, so
 * the order of calls decides which entity later updates target. Both methods log errors instead of
 * rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    partial class DSMetaData
    {

        /// <summary>
        /// Sets or clears LastAssign for one agent device of the current entity. Passing -1 targets
        /// the master device. With setDateNow false it also flips the cached device's Enabled flag
        /// and logs the change. With setDateNow true nothing is logged.
        /// </summary>
        public static void UpdateLastAssignDate(int dsAgentKey, bool setDateNow = true)
        {
            // Any failure is caught at the end and logged, including a non-numeric
            // Default.vEntity_Key or a device key missing from DSUtil.dicAgentDeviceList.
            try
            {
                // -1 stands for "no agent device", so it is mapped to the master device key before
                // it is used in the query or the cache lookup.
                if (dsAgentKey == -1)
                    dsAgentKey = DSUtil.MasterDevicePK;

                // This is a SQL expression and not a value, so it is concatenated into the
                // statement text instead of being passed as a parameter: the server's current
                // time, or NULL to clear the date.
                string dateToAssign = (setDateNow) ? "GETDATE()" : "NULL";

                string strUpdate = "UPDATE [EntityAgentDevice] SET LastAssign = " + dateToAssign + " " +
                                   "WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @dsAgentKey";

                // An empty entity key becomes -1, which matches no real row, so the UPDATE then
                // changes nothing. Int32.Parse throws on a non-numeric key and the outer catch
                // handles it.
                Microsoft.Data.SqlClient.SqlParameter[] prms = new[]
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@dsAgentKey", SqlDbType.Int) { Value = dsAgentKey },
                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = (string.IsNullOrEmpty(Default.vEntity_Key)) ? -1 : Int32.Parse(Default.vEntity_Key) }
                };

                // The database row is updated before the cache is touched, so if the lookup below
                // throws, the database change has already been sent.
                MetaDataSystem.ExecuteNonQuery(strUpdate, 
                                                MetaDataSystem.SQLCommandTimeoutSeconds, 
                                                MetaDataSystem.LogOn, 
                                                MetaDataSystem.RetryCommand_On, 
                                                prms);

                // Only the clearing path (setDateNow false) toggles the cached flag. An enabled
                // device becomes disabled and a disabled one becomes enabled, and either way the
                // flag marks that a log entry is due.
                bool updateHasWorked = false;
                if (!setDateNow)
                {
                    // The dictionary indexer throws KeyNotFoundException when dsAgentKey has no
                    // cached device; that exception lands in the catch below.
                    if (DSUtil.dicAgentDeviceList[dsAgentKey].Enabled)
                    {
                        DSUtil.dicAgentDeviceList[dsAgentKey].Enabled = false;
                        updateHasWorked = true;
                    }
                    else if (!DSUtil.dicAgentDeviceList[dsAgentKey].Enabled)
                    {
                        DSUtil.dicAgentDeviceList[dsAgentKey].Enabled = true;
                        updateHasWorked = true;
                    }
                }
                // The log reports the state after the toggle, so "Activate: OFF" means the device
                // was enabled before this call.
                if (updateHasWorked)
                {
                    Default.DSUtilLog($"{DSSecurity.User_UserName}," +
                                      $"{Environment.NewLine}Last Assign Date updated--> AgentKey: {dsAgentKey}, " +
                                      $"{Environment.NewLine}Activate: {(DSUtil.dicAgentDeviceList[dsAgentKey].Enabled ? "ON" : "OFF")}, " +
                                      $"{Environment.NewLine}dateToAssign: {dateToAssign}",
                        "",
                        DSConstantArea.ETLExecutableName,
                        100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the calling line number and full exception details, and
                // the method returns normally.
                Default.DSUtilLog("[DS ERROR: 6009." + DSToolkitBase.LineNumber() + "] UpdateLastAssignDate - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, false, false, 0, 0);
            }



        }

        /// <summary>
        /// Method responsable for populate the Dictionary with the Datasources from
        /// metadata.
        /// </summary>
        public static void FillDictionaryDatasource(int dsKey)
        {
            try
            {
                // The string starts with DSConstantArea.SQLDATEFORMAT ahead of the SELECT. The
                // column order matters because the reader below reads most fields by position. For
                // example, position 29 is PasswordE and 33 is AgentDevice_Key. Position 28 is an
                // empty string when the interface is active, otherwise MetadataDictionary.
                // UpdateMDictionary is shifted by the entity time zone in minutes and then
                // formatted as ISO 126 text with the 'T' replaced by a space. Timeout values of
                // 1000 or more are divided by 1000, so 30000 becomes 30, 45 stays 45, and NULL
                // becomes -1. The WHERE clause ends with "AND " and is completed below.
                string strSQL = string.Format(@"
                                {0}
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
                                    {1},
                                    COALESCE([PasswordE],''),COALESCE([AuthenticationType],0),
                                    Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{2},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary],
                                    COALESCE([DeviceFullName],''),
                                    COALESCE([AgentDevice_Key],-1),
									Entity_Key,
                                    CAST(COALESCE([AllowUnsafeDownload],0) AS INT) as AllowUnsafeDownload,
                                    COALESCE([CsvFlatFile],0),
                                    CASE WHEN COALESCE([Timeout],-1) >= 1000 THEN [Timeout]/1000 ELSE COALESCE([Timeout],-1) END as [Timeout],
                                    COALESCE([ToolTip],'') as ToolTip,
                                    COALESCE([SqlConnString],'') as SqlConnString,
                                    COALESCE([TrustServerCertificate],0) as TrustServerCertificate,
                                    COALESCE([Encrypt],0) as Encrypt,
                                    COALESCE([ClientId],'') as ClientId,
                                    COALESCE([SecretId],'') as SecretId,
                                    COALESCE([DefaultForTypeID],0) as DefaultForTypeID,
                                    COALESCE([ApiExMainJson],'') as ApiExMainJson,
                                    COALESCE([ApiExColumnsJson],'') as ApiExColumnsJson
                                FROM 
                                    [DataSource] WITH (NOLOCK)
                                    WHERE Enabled = 1 AND TagIn = 1 AND ",
                    DSConstantArea.SQLDATEFORMAT,
                    DSConstantArea.IsActiveInterface ? "''" : "COALESCE(MetadataDictionary,'')",
                    Default.vEntity_TimeZone);


                // A positive dsKey loads that single data source by its key alone, without the
                // entity filter. Zero or a negative value loads every enabled source of the
                // current entity.
                if (dsKey > 0)
                {
                    strSQL += string.Format(@" DataSource_Key = {0}", dsKey);
                }
                else
                {
                    // Uses the @Entity_Key parameter added to the command below.
                    strSQL += " Entity_Key = @Entity_Key";

                    // An explicit data source id list narrows the entity-wide load. It is cleaned
                    // by ToIdList, so only integer ids reach the SQL text.
                    if (!string.IsNullOrEmpty(LstDataSourceId))
                    {
                        strSQL += " AND DataSource_Key  in (" + ToIdList(LstDataSourceId) + ") ";
                    }

                    // A statement id list applies only when no data source id list is given. It
                    // keeps the sources used by the enabled, tagged statements of the entity that
                    // are in the list.
                    if (!string.IsNullOrEmpty(LstStatementId) && string.IsNullOrEmpty(LstDataSourceId))
                    {
                        strSQL += " AND DataSource_Key  in (SELECT Distinct stm.DataSource_Key\r\n                                FROM Statement stm WITH (NOLOCK)\r\n                                WHERE stm.Enabled = 1 AND\r\n                                stm.Entity_Key = @Entity_Key" + @" AND 
                                stm.TagIn = 1 AND 
                                stm.StatementID in (" + ToIdList(LstStatementId) + ")) ";
                    }
                }
                // CommandTimeout 0 tells ADO.NET to wait with no time limit, so a slow metadata
                // query is never cut off by the client.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();
                    // create new sqlcommand object
                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(strSQL, connection) { CommandTimeout = 0 })
                    {
                        // A null entity key is sent as DBNull. The parameter is added even when
                        // the query does not reference @Entity_Key (the dsKey > 0 case).
                        command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.NVarChar) { Value = (object)Default.vEntity_Key ?? DBNull.Value });
                        // The inner catch covers reading rows. Data sources stored before a
                        // failing row stay in the dictionary.
                        try
                        {
                            // execute command & read the rows
                            using (var dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    string passEncrypted;
                                    bool passwordEncrypted = true;

                                    string password = String.Empty, odbcdns = String.Empty, passwordCrypto = String.Empty;

                                    // The encrypted password column is tried first. If decryption
                                    // gives an empty string, the plain Password column (position
                                    // 3) is used instead.
                                    passwordCrypto = dataReader.GetValue(29).ToString();

                                    // The flag is reset for each row, because PSDecrypt takes it
                                    // by ref and its final value becomes vDataSource_PwdLocked.
                                    passwordEncrypted = true;
                                    passEncrypted =
                                        new RENBELIXCrypto().PSDecrypt(passwordCrypto, ref passwordEncrypted);
                                    password = string.IsNullOrEmpty(passEncrypted)
                                        ? dataReader.GetValue(3).ToString()
                                        : passEncrypted;
                                    odbcdns = dataReader.GetValue(0).ToString();


                                    // Numeric columns go through ToString and Int32.Parse. The
                                    // COALESCE defaults in the query keep most of them non-null.
                                    // Name fills both the name and the alias.
                                    DSDatasource ds = new DSDatasource
                                    {
                                        vDataSource_ServerName = dataReader["ServerName"].ToString(),
                                        vDataSource_DBName = dataReader.GetValue(1).ToString(),
                                        vDataSource_Username = dataReader.GetValue(2).ToString(),
                                        vDataSource_Password = password,
                                        vDataSource_PwdLocked = passwordEncrypted,
                                        vDataSource_TypeID = Int32.Parse(dataReader.GetValue(4).ToString()),
                                        vDataSource_ODBC_DNS = dataReader.GetValue(5).ToString(),
                                        vDataSource_ExcelFilePath = dataReader.GetValue(6).ToString(),
                                        vDataSource_ExcelFileVersion = Int32.Parse(dataReader.GetValue(7).ToString()),
                                        vDataSource_OURL = dataReader.GetValue(8).ToString(),
                                        vDataSource_OSchema = dataReader.GetValue(9)?.ToString().Trim(),
                                        vDataSource_ORead = Int32.Parse(dataReader.GetValue(10).ToString()),
                                        vDataSource_OPause = Int32.Parse(dataReader.GetValue(11).ToString()),
                                        vDataSource_FileHeader = Int32.Parse(dataReader.GetValue(12).ToString()),
                                        vDataSource_CsvFilePath = dataReader.GetValue(13).ToString(),
                                        vDataSource_CsvFileHeader = Int32.Parse(dataReader.GetValue(14).ToString()),
                                        vDataSource_CsvFileType = Int32.Parse(dataReader.GetValue(15).ToString()),
                                        vDataSource_CsvFileDelimiter = dataReader.GetValue(16).ToString(),
                                        vDataSource_Key = Int32.Parse(dataReader.GetValue(17).ToString()),
                                        vDataSource_Name = dataReader.GetValue(18).ToString(),
                                        vDataSource_Alias = dataReader.GetValue(18).ToString(),
                                        vDataSource_Schema = dataReader.GetValue(19).ToString(),
                                        vDataSource_isDW = Int32.Parse(dataReader.GetValue(20).ToString()) == 1,
                                        vDataSource_AccessFilePath = dataReader.GetValue(21).ToString(),
                                        vDataSource_AccessFileVersion = Int32.Parse(dataReader.GetValue(22).ToString()),
                                        vDataSource_DelimiterLeftChar = dataReader.GetValue(23).ToString(),
                                        vDataSource_DelimiterRightChar = dataReader.GetValue(24).ToString(),
                                        vDataSource_DelimiterTableName = Int32.Parse(dataReader.GetValue(25).ToString()),
                                        vDataSource_DelimiterColumnName = Int32.Parse(dataReader.GetValue(26).ToString()),
                                        vDataSource_GSpredsheetID = dataReader.GetValue(27).ToString(),
                                        vDataSource_DictionaryMetadada = dataReader.GetValue(28).ToString(),
                                        vDataSource_AutenticationType = Int32.Parse(dataReader.GetValue(30).ToString()),
                                        vDataSource_UpdateMDic = dataReader.GetValue(31).ToString(),
                                        vDataSource_DeviceFullName = dataReader.GetValue(32).ToString(),
                                        vDataSource_AgentDevice_Key = Int32.Parse(dataReader.GetValue(33).ToString()),
                                        vDataSource_AllowUnsafeDownload = dataReader.GetInt32(35) == 1,
                                        vDataSource_CsvFlatFile = Int32.Parse(dataReader.GetValue(36).ToString()),
                                        vDataSource_Timeout =
                                            string.IsNullOrEmpty(dataReader["Timeout"].ToString()) ||
                                            Int32.Parse(dataReader["Timeout"].ToString()) == -1
                                                ? DSDatasource.Timeout
                                                : Int32.Parse(dataReader["Timeout"].ToString()),
                                        vDataSource_ToolTip = dataReader["ToolTip"].ToString()
                                    };

                                    // The current entity key is overwritten with each row's
                                    // Entity_Key, so after a load it holds the entity of the last
                                    // row read.
                                    Default.vEntity_Key = dataReader["Entity_Key"].ToString();

                                    // Called once for every row read.
                                    RefreshControl.ClearResult();

                                    // The device full name from metadata is replaced by the
                                    // resolved name when that name exists as a device or differs
                                    // from DSUtil.CommandLine.
                                    var lDeviceName = DSUtil.DSWSFullName(ds.vDataSource_AgentDevice_Key);

                                    if (DSUtil.ExistsAnyDSWS(lDeviceName) || lDeviceName != DSUtil.CommandLine)
                                    {
                                        ds.vDataSource_DeviceFullName = lDeviceName;
                                    }

                                    // A key of -1 means no agent device is assigned. The source
                                    // then falls back to the master agent, and this overrides the
                                    // name resolved just above.
                                    if (ds.vDataSource_AgentDevice_Key == -1)
                                    {
                                        ds.vDataSource_DeviceFullName =
                                            DSUtil.DSGetAgentMasterFullName(DSConstantArea.IsActiveInterface &&
                                                                            Default.vEntity_LocalExecution);
                                        ds.vDataSource_AgentDevice_Key =
                                            DSUtil.DSGetAgentMasterKey(DSConstantArea.IsActiveInterface &&
                                                                       Default.vEntity_LocalExecution);
                                    }

                                    // An empty user name clears the password, so the connection
                                    // string built next carries no password.
                                    if (ds.vDataSource_Username != null &&
                                        string.IsNullOrEmpty(ds.vDataSource_Username))
                                    {
                                        ds.vDataSource_Password = "";
                                    }

                                    string odbcCreatedConString = String.Empty;
                                    // Built from the fields set so far. The SQL connection string,
                                    // certificate, encryption, client, secret, default-type and
                                    // API JSON fields are assigned only after this call.
                                    odbcCreatedConString =
                                        DSToolkit.MountConnectionStrings(ds);

                                    ds.vDataSource_ConnectionStrings = odbcCreatedConString;
                                    ds.vDataSource_SqlConString = dataReader["SqlConnString"].ToString();
                                    // TrustServerCertificate is true only when the column's text
                                    // is exactly "1". Encrypt and DefaultForTypeID are parsed as
                                    // integers.
                                    ds.vDataSource_TrustServerCertificate =
                                        dataReader["TrustServerCertificate"].ToString() == "1";
                                    ds.vDataSource_Encrypt = int.Parse(dataReader["Encrypt"].ToString());
                                    ds.vDataSource_ClientID = dataReader["ClientId"].ToString();
                                    var pSecretIid = dataReader["SecretId"].ToString();
                                    ds.vDataSource_SecretID = pSecretIid;
                                    ds.vDataSource_DefaultForTypeID = int.Parse(dataReader["DefaultForTypeID"].ToString());
                                    ds.vDataSource_ApiExMainJson = dataReader["ApiExMainJson"].ToString();
                                    ds.vDataSource_ApiExColumnsJson = dataReader["ApiExColumnsJson"].ToString();

                                    // The indexer replaces any existing entry with the same key,
                                    // so reloading a source overwrites its cached settings.
                                    Default.dicDataSource[ds.vDataSource_Key] = ds;
                                    // The output schema is derived from the source's own Schema.
                                    // When that is empty, DSDataWarehouse.DefaultSchemaName_Out is
                                    // used instead.
                                    Default.dicDataSource[ds.vDataSource_Key].vDataSource_Out_Schema =
                                        DSDataWarehouse.DSWhatIsMySchemaName(
                                            !string.IsNullOrEmpty(Default.dicDataSource[ds.vDataSource_Key]
                                                .vDataSource_Schema)
                                                ? Default.dicDataSource[ds.vDataSource_Key].vDataSource_Schema
                                                    .ToString()
                                                : DSDataWarehouse.DefaultSchemaName_Out);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reader errors are logged with the calling line number and are not
                            // rethrown.
                            Default.DSUtilLog(
                                $"[DS ERROR: ERL 321 {DSToolkitBase.LineNumber()}] - {ex.Message}",
                                Default.GetExceptionInformation(ex),
                                DSConstantArea.ETLExecutableName,
                                1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the row loop, such as building the query text or
                // opening the connection.
                Default.DSUtilLog(
                    $"DS Error [ 1563,{DSToolkitBase.LineNumber()}] {ex.Message}",
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName,
                    1, false, DSLog.bDebug_on, false, true, 0, 0);
            }
        }

        /// <summary>
        /// Turns a user-supplied id list into a comma-separated list of integers for an SQL IN
        /// clause. Entries are split on ';' or ',', trimmed, and dropped unless they parse as int.
        /// For example, "3; 7,x, ,12" becomes "3,7,12": the "x" and the blank entry are removed.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", ids.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => id.Trim())
                .Where(id => int.TryParse(id, out _)));
        }
    }
}
