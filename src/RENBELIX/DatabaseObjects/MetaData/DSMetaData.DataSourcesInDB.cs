/*
 * Loads the enabled data source definitions for the current entity from the metadata database and
 * stores them in Default.dicDataSource, keyed by DataSource_Key. The filter is built first: from
 * LstDataSourceId if it is set, otherwise from LstStatementId through a subquery on Statement.
 * Each row becomes a DSDatasource: strings are trimmed, the password is decrypted, the agent
 * device is resolved against the master device, and the output schema is derived. ToKeyList
 * reduces both id lists to integer tokens before they are put into SQL. Failures are logged and
 * not rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    partial class DSMetaData
    {
        /// <summary>
        /// function to get the datasource object that was configurad it in framework metadata.
        /// </summary>
        public static void GetDataSourcesInDB()
        {
            // An empty filter means every enabled, TagIn data source of the entity is loaded.
            string datasourcesStatement = "";
            // An explicit data source list has priority over the statement list.
            if (!string.IsNullOrEmpty(LstDataSourceId)) datasourcesStatement = $" AND DataSource_Key  in (" + ToKeyList(LstDataSourceId) + ") ";
            // Used only when no data source ids are given. It selects the data sources referenced
            // by the entity's enabled, TagIn statements whose StatementID is in the list.
            if (!string.IsNullOrEmpty(LstStatementId) && string.IsNullOrEmpty(LstDataSourceId)) datasourcesStatement =
                    $" AND DataSource_Key  in (SELECT Distinct stm.DataSource_Key\r\n" +
                    $"                                FROM Statement stm WITH (NOLOCK)\r\n" +
                    $"                                WHERE \r\n" +
                    $"                                stm.Entity_Key = {Default.vEntity_Key} AND \r\n" +
                    $"                                stm.Enabled = 1 AND\r\n" +
                    $"                                stm.TagIn = 1 AND \r\n" +
                    $"                                stm.StatementID in (" + ToKeyList(LstStatementId) + ")) ";
            // Connection, SQL and parse errors from any row all land in the catch below, which
            // ends the load at that point.
            try
            {
                // Clearing happens before the query runs. If the load fails, the dictionary stays
                // empty or holds only the rows read before the error.
                Default.dicDataSource.Clear();
                // Column positions must match the ordinals read below (0 to 35) and the named
                // reads that follow. COALESCE supplies defaults so GetInt32 never meets NULL. {0}
                // is an empty string when IsActiveInterface is set, otherwise MetadataDictionary.
                // {1} shifts UpdateMDictionary by vEntity_TimeZone minutes before style 126
                // formatting, and the 'T' is then replaced by a space. {2} is the entity key and
                // {3} is the filter. Timeout values of 1000 or more are divided by 1000 with
                // integer division, so 30000 becomes 30 and 1500 becomes 1. Smaller values are
                // kept, and NULL becomes -1.
                string query = string.Format("SELECT \r\n" +
                "                                [ServerName],  --0\r\n" +
                "                                [DBName], --1 \r\n" +
                "                                [Username], --2\r\n" +
                "                                [Password], --3\r\n" +
                "                                [TypeID],\r\n" +
                "                                [DNS],\r\n" +
                "                                [ExcelFilePath],\r\n" +
                "                                COALESCE([ExcelFileVersion],0),\r\n" +
                "                                [OURL],\r\n" +
                "                                [OSchema],\r\n" +
                "                                COALESCE([ORead],2000),\r\n" +
                "                                COALESCE([OPause],2000),\r\n" +
                "                                COALESCE([FileHeader],1),\r\n" +
                "                                [CsvFilePath] ,\r\n" +
                "                                COALESCE([CsvFileHeader],1),\r\n" +
                "                                COALESCE([CsvFileType],0),\r\n" +
                "                                COALESCE([CsvFileDelimiter],''),\r\n" +
                "                                DataSource_Key, \r\n" +
                "                                Name,\r\n" +
                "                                [Schema], \r\n" +
                "                                COALESCE(isDW,0),\r\n" +
                "                                [AccessFilePath],\r\n" +
                "\t\t\t\t\t\t\t\tCOALESCE([AccessFileVersion],0),\r\n" +
                "                                COALESCE([DelimiterLeftChar],'['),\r\n" +
                "                                COALESCE([DelimiterRightChar],']'),\r\n" +
                "                                CAST(COALESCE([DelimiterTableName],1) AS INT),\r\n" +
                "                                CAST(COALESCE([DelimiterColumnName],1) AS INT),\r\n" +
                "                                GSpredsheetID,\r\n" +
                "                                {0},\r\n" +
                "                                COALESCE([PasswordE],''),\r\n" +
                "                                COALESCE([AuthenticationType],0),\r\n" +
                "                                Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{1},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary],\r\n" +
                "                                COALESCE([DeviceFullName],''),\r\n" +
                "\t\t\t\t\t\t\t\tCOALESCE([AgentDevice_Key],-1),\r\n" +
                "                                CAST(COALESCE([AllowUnsafeDownload],0) AS INT) as AllowUnsafeDownload,\r\n" +
                "                                COALESCE([CsvFlatFile],0),\r\n" +
                "                                CASE WHEN COALESCE([Timeout],-1) >= 1000 THEN [Timeout]/1000 ELSE COALESCE([Timeout],-1) END as [Timeout],\r\n" +
                "                                COALESCE([ToolTip],'') as ToolTip,\r\n" +
                "                                COALESCE([SqlConnString],'') as SqlConnString,\r\n" +
                "                                COALESCE([TrustServerCertificate],0) as TrustServerCertificate,\r\n" +
                "                                COALESCE([Encrypt],0) as Encrypt,\r\n" +
                "                                COALESCE([ClientId],'') as ClientId,\r\n" +
                "                                COALESCE([SecretId],'') as SecretId,\r\n" +
                "                                COALESCE([DefaultForTypeID],0) as DefaultForTypeID,\r\n" +
                "                                COALESCE([ApiExMainJson],'') as ApiExMainJson,\r\n" +
                "                                COALESCE([ApiExColumnsJson],'') as ApiExColumnsJson\r\n" +
                "                             FROM \r\n" +
                "                                [DataSource] WITH (NOLOCK)\r\n" +
                "                             WHERE \r\n" +
                "                                   Entity_Key = {2}{3} AND Enabled = 1 AND TagIn = 1 \r\n" +
                "                                     \r\n" +
                "                             Order by Name", DSConstantArea.IsActiveInterface ? "''" : "COALESCE(MetadataDictionary,'')", Default.vEntity_TimeZone, Default.vEntity_Key, datasourcesStatement);
                // The using block closes and disposes the connection on every exit path, including
                // exceptions.
                using (SqlConnection ConnMetaDatabase = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    ConnMetaDatabase.Open();
                    //Load DataSource
                    SqlCommand myCommand = new SqlCommand(query, ConnMetaDatabase);
                    // A CommandTimeout of 0 lets the query run with no time limit.
                    myCommand.CommandTimeout = 0;
                    // The outer using disposes the same command object created above.
                    using (SqlCommand cmDC = myCommand)
                    {
                        // SequentialAccess requires columns to be read in ascending ordinal order.
                        // The initializer reads 0 to 35 in order, and the named reads after it go
                        // from Timeout (36) through ApiExColumnsJson (45) in order. Reordering any
                        // read, or reading a column twice, would fail.
                        using (SqlDataReader dr = cmDC.ExecuteReader(CommandBehavior.SequentialAccess))
                        {
                            // The master device name and key are read once and serve as the
                            // fallback for every row.
                            var DeviceName = DSUtil.MasterDeviceName;
                            var DevicePK = DSUtil.MasterDevicePK;
                            while (dr.Read())
                            {
                                // Holds the lock flag passed by ref to PSDecrypt.
                                bool pwdLocked = false;
                                // Each nullable string column maps to null on NULL and is
                                // otherwise trimmed. Column 3 (Password) only sets the lock flag,
                                // which is true when its trimmed text is "1". The value stored as
                                // the password comes from PasswordE (29). Column 28 is read
                                // without a null check because both branches of {0} return
                                // non-null text.
                                var ds = new DSDatasource()
                                {
                                    vDataSource_ServerName = dr.IsDBNull(0) ? null : dr.GetString(0)?.Trim() ?? string.Empty,
                                    vDataSource_DBName = dr.IsDBNull(1) ? null : dr.GetString(1)?.Trim() ?? string.Empty,
                                    vDataSource_Username = dr.IsDBNull(2) ? null : dr.GetString(2)?.Trim() ?? string.Empty,
                                    vDataSource_PwdLocked = (dr.IsDBNull(3) ? null : dr.GetString(3)?.Trim() ?? string.Empty) == "1",
                                    vDataSource_TypeID = dr.GetInt32(4),
                                    vDataSource_ODBC_DNS = dr.IsDBNull(5) ? null : dr.GetString(5)?.Trim() ?? string.Empty,
                                    vDataSource_ExcelFilePath = dr.IsDBNull(6) ? null : dr.GetString(6)?.Trim() ?? string.Empty,
                                    vDataSource_ExcelFileVersion = dr.GetInt32(7),
                                    vDataSource_OURL = dr.IsDBNull(8) ? null : dr.GetString(8)?.Trim() ?? string.Empty,
                                    vDataSource_OSchema = dr.IsDBNull(9) ? null : dr.GetString(9)?.Trim() ?? string.Empty,
                                    vDataSource_ORead = dr.GetInt32(10),
                                    vDataSource_OPause = dr.GetInt32(11),
                                    vDataSource_FileHeader = dr.GetInt32(12),
                                    vDataSource_CsvFilePath = dr.IsDBNull(13) ? null : dr.GetString(13)?.Trim() ?? string.Empty,
                                    vDataSource_CsvFileHeader = dr.GetInt32(14),
                                    vDataSource_CsvFileType = dr.GetInt32(15),
                                    vDataSource_CsvFileDelimiter = dr.IsDBNull(16) ? null : dr.GetString(16)?.Trim() ?? string.Empty,
                                    vDataSource_Key = dr.GetInt32(17),
                                    vDataSource_Name = dr.IsDBNull(18) ? null : dr.GetString(18)?.Trim() ?? string.Empty,
                                    vDataSource_Schema = dr.IsDBNull(19) ? null : dr.GetString(19)?.Trim() ?? string.Empty,
                                    vDataSource_isDW = dr.GetInt32(20) == 1,
                                    vDataSource_AccessFilePath = dr.IsDBNull(21) ? null : dr.GetString(21)?.Trim() ?? string.Empty,
                                    vDataSource_AccessFileVersion = dr.GetInt32(22),
                                    vDataSource_DelimiterLeftChar = dr.IsDBNull(23) ? null : dr.GetString(23)?.Trim() ?? string.Empty,
                                    vDataSource_DelimiterRightChar = dr.IsDBNull(24) ? null : dr.GetString(24)?.Trim() ?? string.Empty,
                                    vDataSource_DelimiterTableName = dr.GetInt32(25),
                                    vDataSource_DelimiterColumnName = dr.GetInt32(26),
                                    vDataSource_GSpredsheetID = dr.IsDBNull(27) ? null : dr.GetString(27)?.Trim() ?? string.Empty,
                                    vDataSource_DictionaryMetadada = dr.GetString(28),
                                    vDataSource_Password = dr.IsDBNull(29) ? null : dr.GetString(29)?.Trim() ?? string.Empty,
                                    vDataSource_AutenticationType = dr.GetInt32(30),
                                    vDataSource_UpdateMDic = dr.IsDBNull(31) ? null : dr.GetString(31)?.Trim() ?? string.Empty,
                                    vDataSource_DeviceFullName = dr.IsDBNull(32) ? null : dr.GetString(32)?.Trim() ?? string.Empty,
                                    vDataSource_AgentDevice_Key = dr.GetInt32(33),
                                    vDataSource_AllowUnsafeDownload = dr.GetInt32(34) == 1,
                                    vDataSource_CsvFlatFile = dr.GetInt32(35),
                                };
                                // The alias starts out equal to the name.
                                ds.vDataSource_Alias = ds.vDataSource_Name;
                                var sTimeout = dr["Timeout"].ToString(); 
                                // A missing value or -1 falls back to DSDatasource.Timeout; any
                                // other value is used in seconds. Text that int.Parse cannot parse
                                // throws, and the rest of the load stops.
                                ds.vDataSource_Timeout = string.IsNullOrEmpty(sTimeout) || int.Parse(sTimeout) == -1 ? DSDatasource.Timeout : int.Parse(sTimeout);
                                ds.vDataSource_ToolTip = dr["ToolTip"].ToString();
                                //Password
                                pwdLocked = ds.vDataSource_PwdLocked;
                                // PSDecrypt receives the encrypted PasswordE text and may change
                                // the lock flag through ref. That flag is then written back to the
                                // object.
                                string vDataSource_Password = new RENBELIXCrypto().PSDecrypt(ds.vDataSource_Password, ref pwdLocked);
                                ds.vDataSource_PwdLocked = pwdLocked;
                                // A null or empty decryption result is normalized to an empty
                                // string.
                                ds.vDataSource_Password = string.IsNullOrEmpty(vDataSource_Password) ? "" : vDataSource_Password;
                               //Fields Not Use on Framework
                                string _ConnectionStrings = string.Empty;
                                // The connection string is left empty at this point.
                                ds.vDataSource_ConnectionStrings = _ConnectionStrings;
                                // The full name of the agent device is looked up from the stored
                                // agent key. That name is kept only if such an agent exists and it
                                // is not the command-line name. Otherwise the row is assigned to
                                // the master device name and key.
                                var DvName = DSUtil.DSWSFullName(ds.vDataSource_AgentDevice_Key);
                                if (DSUtil.ExistsAnyDSWS(DvName) && DvName != DSUtil.CommandLine)
                                {
                                    //EvveRo is on for that data source.
                                    ds.vDataSource_DeviceFullName = DvName;
                                }
                                else
                                {
                                    ds.vDataSource_DeviceFullName = DeviceName;
                                    ds.vDataSource_AgentDevice_Key = DevicePK;
                                }
                                // Rows with TypeID 13 skip this pairing step and keep the device
                                // values set above.
                                if (ds.vDataSource_TypeID != 13)
                                {
                                    // If the resolved name equals the master name but the key
                                    // differs (and the key is not -1), the key is moved to the
                                    // master key.
                                    if (ds.vDataSource_AgentDevice_Key != -1 && ds.vDataSource_DeviceFullName == DeviceName && ds.vDataSource_AgentDevice_Key != DevicePK)
                                    {
                                        ds.vDataSource_AgentDevice_Key = DevicePK; ;
                                    }
                                    // This is the reverse case: the master key with another name
                                    // gets the master name. After both checks, the master name and
                                    // the master key always appear together.
                                    if (ds.vDataSource_AgentDevice_Key == DevicePK && ds.vDataSource_DeviceFullName != DeviceName) ds.vDataSource_DeviceFullName = DeviceName;
                                }
                                // Runs after the device adjustments so the check uses the final
                                // agent key.
                                ds.IsDeviceHere = Default.IsDeviceHere(ds.vDataSource_AgentDevice_Key, true);
                                // A literal "null" in any case, after trimming, is treated as no
                                // schema.
                                if (string.IsNullOrEmpty(ds.vDataSource_Schema) || ds.vDataSource_Schema.Trim().ToLower() == "null")
                                {
                                    ds.vDataSource_Schema = "";
                                }
                                // In single-tenant mode the output schema is derived from the
                                // row's schema, or from DefaultSchemaName_Out when the schema is
                                // empty. In multi-tenant mode it is always the default.
                                if (!DSDataWarehouse.MultiTenant)
                                {
                                    ds.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(string.IsNullOrEmpty(ds.vDataSource_Schema) ? DSDataWarehouse.DefaultSchemaName_Out : ds.vDataSource_Schema.ToString()?.Trim() ?? string.Empty);
                                }
                                else
                                {
                                    ds.vDataSource_Out_Schema = DSDataWarehouse.DefaultSchemaName_Out;
                                }
                                // Named reads continue in column order, as SequentialAccess
                                // requires.
                                ds.vDataSource_SqlConString = dr["SqlConnString"].ToString();
                                // The flag is true only when the value's text is exactly "1".
                                ds.vDataSource_TrustServerCertificate = dr["TrustServerCertificate"].ToString() == "1";
                                // int.Parse relies on COALESCE having replaced NULL with 0;
                                // non-numeric text would throw.
                                ds.vDataSource_Encrypt = int.Parse(dr["Encrypt"].ToString());
                                ds.vDataSource_ClientID = dr["ClientId"].ToString();
                                ds.vDataSource_SecretID = dr["SecretId"].ToString();
                                ds.vDataSource_DefaultForTypeID = int.Parse(dr["DefaultForTypeID"].ToString());
                                ds.vDataSource_ApiExMainJson = dr["ApiExMainJson"].ToString();
                                ds.vDataSource_ApiExColumnsJson = dr["ApiExColumnsJson"].ToString();
                                // The indexer adds the entry or overwrites it, so a repeated key
                                // keeps the last row read. Rows arrive ordered by Name.
                                Default.dicDataSource[ds.vDataSource_Key] = ds;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Logs the message and exception details under the ETL executable name. The caller
                // gets no exception and sees only whatever is in dicDataSource.
                Default.DSUtilLog($"[DS ERROR: ERL 320 {DSToolkitBase.LineNumber(2912)}] - {e.Message}", Default.GetExceptionInformation(e), DSConstantArea.ETLExecutableName);
            }
        }

        /// <summary>
        /// Turns a ';' or ',' separated id list into a comma list of integer tokens for an SQL IN
        /// clause. Empty entries are dropped, tokens are trimmed, and any token int.TryParse
        /// rejects is discarded. For example, " 3; 5,,x ,7" becomes "3,5,7". The result is an empty
        /// string when no token is an integer.
        /// </summary>
        private static string ToKeyList(string ids)
        {
            // Serves only as the out target of TryParse; its value is never used.
            int key;
            return string.Join(",", ids.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => int.TryParse(s, out key)));
        }
    }
}
