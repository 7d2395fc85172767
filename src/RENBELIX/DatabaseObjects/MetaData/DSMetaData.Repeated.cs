/*
 * Turns a data source's type code and alias into a display type name and a short source name,
 * stamps or clears an agent device's last-assign date in the metadata database, and loads the
 * selected entity's metadata into shared static state. Load is the main routine: it reads the
 * enabled Entity row and copies its settings into Default, DSMail, DSConstantArea and DSSecurity.
 * When type is 0 it also resolves the user, agent devices, data sources, data warehouse and
 * statements. It then builds file and log names and, unless type is 1, saves parameters, loads
 * mail credentials and pages and restarts the watchdog. Every step writes process-wide static
 * fields, so later steps read values that earlier steps set and calls must not overlap.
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
        /// Statement ID handed to Default.RecoverStatementColumnsByStatementId during Load when the
        /// UI is not active; it is shared across the process and starts empty.
        /// </summary>
        public static string LstStatementId { get; set; } = string.Empty;

        /// <summary>
        /// Process-wide value that starts empty; this class only stores it.
        /// </summary>
        public static string LstDataSourceId { get; set; } = string.Empty;

        /// <summary>
        /// Process-wide value that starts empty; this class only stores it.
        /// </summary>
        public static string LstObjectId { get; set; } = string.Empty;

        /// <summary>
        /// Fills the two out strings from the source's type and alias and returns the same
        /// datasource object unchanged. A type with no case keeps both outputs at "Undefined", and
        /// a null alias passes through as null because every trim step checks for null first.
        /// </summary>
        public static DSDatasource SetTypeAndSourceName(DSDatasource datasource, out string sDWCommit_DataTypename, out string sDWCommit_DsSourceName)
        {
            // Both outputs must be assigned on every path, so they are preset here and any type
            // without a case stays "Undefined".
            sDWCommit_DataTypename = "Undefined"; sDWCommit_DsSourceName = "Undefined";
            switch ((DataSource_Type)datasource.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                    sDWCommit_DataTypename = "MS SQL Server";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.ODBC:
                    sDWCommit_DataTypename = "ODBC";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.ODATA:
                    sDWCommit_DataTypename = "OData";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.ToLower().Contains("https://"))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(7);

                    // Substring from IndexOf keeps the slash itself and everything after it, so
                    // the name becomes the part of the alias from that slash onward.
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"/"))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.IndexOf(@"/"));
                    break;
                case DataSource_Type.EXCEL:
                    sDWCommit_DataTypename = "MS Excel";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    // File-based sources keep only the file name: the text after the last
                    // backslash, then the text before the last dot. For example,
                    // "D:\Data\Sales.Q1.xlsx" gives "Sales.Q1".
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"\"))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf(@"\") + 1);

                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"."))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf(@"."));

                    break;
                case DataSource_Type.CSV:
                    sDWCommit_DataTypename = "Text CSV";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    // Same path and extension trimming as the Excel case, so "D:\In\orders.csv"
                    // gives "orders".
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"\"))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf(@"\") + 1);

                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"."))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf(@"."));

                    break;
                case DataSource_Type.ACCESS:
                    sDWCommit_DataTypename = "MS Access";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    // Same trimming as the Excel case; a name with no backslash or dot is left as
                    // it is.
                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"\"))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(sDWCommit_DsSourceName.LastIndexOf(@"\") + 1);

                    if (sDWCommit_DsSourceName != null && sDWCommit_DsSourceName.Contains(@"."))
                        sDWCommit_DsSourceName = sDWCommit_DsSourceName.Substring(0, sDWCommit_DsSourceName.LastIndexOf(@"."));
                    break;
                case DataSource_Type.POSTGRES:
                    sDWCommit_DataTypename = "Postgres";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.GSHEET:
                    sDWCommit_DataTypename = "Google Sheets";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.MYSQL:
                // MySQL and MariaDB share one display name.
                case DataSource_Type.MARIADB:
                    sDWCommit_DataTypename = "MySQL";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.ORACLE:
                    sDWCommit_DataTypename = "Oracle";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
                case DataSource_Type.SQLITE:
                    sDWCommit_DataTypename = "SQLite";
                    sDWCommit_DsSourceName = datasource.vDataSource_Alias;
                    break;
            }
            return datasource;
        }

        /// <summary>
        /// Sets or clears LastAssign for one agent device of the current entity. When clearing, it
        /// also flips that device's cached Enabled flag and logs the change. A dsAgentKey of -1
        /// means the master device, and errors are only logged, so callers never see an exception.
        /// </summary>
        public static void UpdateLastAssignDate(int dsAgentKey, bool setDateNow = true)
        {
            try
            {
                // -1 is replaced with DSUtil.MasterDevicePK before the key is used in either the
                // SQL or the cached device list.
                if (dsAgentKey == -1) dsAgentKey = DSUtil.MasterDevicePK;
                // Only the two fixed texts GETDATE() or NULL are placed in the SQL string; both
                // keys go in as parameters.
                string dateToAssign = setDateNow ? "GETDATE()" : "NULL";
                // The WHERE clause limits the update to the row that links the current entity to
                // this device.
                string sSQLpdt = "UPDATE [EntityAgentDevice] SET LastAssign = " + dateToAssign + " WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @dsAgentKey";
                var parms = new Microsoft.Data.SqlClient.SqlParameter[]
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@dsAgentKey", System.Data.SqlDbType.Int) { Value = dsAgentKey },
                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                };
                // The call is told to retry on error and to try, so a failed update is handled
                // inside ExecuteNonQuery. Any exception that still escapes is caught below.
                MainConnector.MetaDataSystem.ExecuteNonQuery(sSQLpdt, DSConstantArea.DefaultCommandTimeout, cntRetryOnError: true, doTry: true, parms);

                // Stays false when a date is being set, so only the clearing path produces a log
                // entry.
                bool isUpdated = false;

                // When clearing, the cached Enabled flag of the device is inverted: true becomes
                // false and false becomes true. The database update above does not depend on this
                // flag.
                if (!setDateNow)
                {
                    if (DSUtil.dicAgentDeviceList[dsAgentKey].Enabled)
                    { DSUtil.dicAgentDeviceList[dsAgentKey].Enabled = false; isUpdated = true; }
                    else if (!DSUtil.dicAgentDeviceList[dsAgentKey].Enabled)
                    { DSUtil.dicAgentDeviceList[dsAgentKey].Enabled = true; isUpdated = true; }
                }

                // The log line reports the flag after the flip, for example "OFF" when the device
                // had been enabled.
                if (isUpdated)
                    Default.DSUtilLog(string.Format("{0},\r\nLast Assign Date updated--> AgentKey: {1}, " +
                        "\r\nActivate: {2}, " +
                        "\r\ndateToAssign: {3}", DSSecurity.User_UserName, dsAgentKey,
                                                DSUtil.dicAgentDeviceList[dsAgentKey].Enabled ? "ON" : "OFF",
                                                dateToAssign), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            }
            catch (Exception ex)
            {
                // Any failure, including one in the cache lookup, ends here and is only logged.
                Default.DSUtilLog("[DS ERROR: 6009." + DSToolkitBase.LineNumber(1057).ToString() + "] UpdateLastAssignDate - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 60, true, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// Loads the current entity's metadata, retrying the whole read up to five times, and then
        /// finishes the shared setup. fillDataSource starts the instance and fills the data source
        /// dictionary. type 0 runs the full user, device, data source and warehouse setup. type 1
        /// skips saving parameters, mail credentials, pages and the watchdog restart. version, when
        /// given, overrides the stored statement date.
        /// </summary>
        public static void Load(bool fillDataSource, int type = 0, string version = "")
        {
            // Without an entity key nothing can be queried, and every step after this one depends
            // on it, so the method returns right away.
            if (string.IsNullOrEmpty(Default.vEntity_Key)) return;

            // The UI watchdog is paused while loading; the end of the method turns it back on
            // unless type is 1.
            if (DSInstanceControl.CTL_UI_WDogEnabled) DSTimers.AsyncUICntrlUserWatchDog_Off();

            // Preset to true; only the StatementColumn count further down, which runs when type is
            // not 1, can set it back to false.
            Default.DSCNTCONVETVERS = true;
            // Both values are cleared in one chained assignment, so a later empty check on the
            // warehouse connection string sees the reset value until the warehouse is activated
            // again.
            DSDataWarehouse.ConnectionStrings = Default.sInterface_footnote = string.Empty;
            Default.dicDataSource.Remove(1);
            // Disk and database size figures are reset to 0 for the newly loaded entity.
            DSInfo.HDSizeMB = DSInfo.DBUsedMB = 0;

            if (fillDataSource) DSInstanceControl.StartInstance();

            // Up to five attempts. A failing step sets a message and continues, and every attempt
            // after the first waits DefaultTimeThreadSleep before it starts.
            for (int iCntResult = 0; iCntResult < 5; iCntResult++)
            {
                if (iCntResult > 0)
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                // The message from the previous attempt is cleared, because success at the end of
                // the pass is judged by RefreshControl.ComandResult being empty.
                RefreshControl.ClearResult();

                try
                {
                    // One connection serves both the entity query and the user query of the
                    // attempt, and it is disposed when the attempt ends.
                    using (var sqlConn = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            sqlConn.Open();
                            // A successful open resets the shared failure flag, so a later failure
                            // is reported again.
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception ex)
                        {
                            // Only the first failure while the flag is false is reported, and it
                            // ends the program through ETLExit; if the flag is already set, the
                            // attempt goes on without reporting.
                            if (!MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                // Setting the flag before the report keeps repeated failures from
                                // reporting again.
                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                                RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + Default.gAppCnstMessIPv4Metadata
                                        + ";\r\n\t\t\t\t\t\t\t" + ex.Message, false);

                                Default.DSUtilLog(RefreshControl.ComandResult + " [Load#1]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                Default.ETLExit();
                            }
                        }

                        // In SqlClient a CommandTimeout of 0 means no time limit, so the entity
                        // and user queries can run as long as they need.
                        using (var sqlComm = new Microsoft.Data.SqlClient.SqlCommand(@"", sqlConn) { CommandTimeout = 0 })
                        {
                            try
                            {
                                // Builds one batch: the SQLDATEFORMAT text, then a SELECT of the
                                // enabled entity row. Column 10 is the hour difference between the
                                // server clock and this machine's clock, column 11 is the server's
                                // offset from UTC in hours, and column 33 defaults to the minute
                                // difference to this machine's time. The label is embedded with
                                // single quotes doubled, and the key is parsed to an int so only
                                // digits reach the SQL.
                                sqlComm.CommandText = string.Format(@"
                                {0}
                                SELECT Top 1 
                                    [Name_Entity],--0
                                    [EntityID],--1
                                    [URL],--2
                                    [SourceSystem] ,--3
                                    [EntityEmailUsername] ,--4
                                    [EmailNotificationSubject] ,--5
                                    Replace(convert(char(23), [StatementDate], 126),'T',' ') ,--6
                                    [Phone] ,--7
                                    [EmailNotification],--8
                                    COALESCE([DebugLevel],0), --9
                                    DATEDIFF ( HH, GETDATE() ,convert(datetime, '{1:yyyy-MM-dd HH:mm:ss.fff}')), --10
                                    DATEDIFF ( HH, GETUTCDATE() ,GETDATE()), --11
                                    COALESCE([0_EntityID],0), --12
                                    COALESCE(EmailNotificationType,0), --13
                                    [MetadataETLVersion], --14
                                    COALESCE(ETL_License,''), --15
                                    Replace(convert(char(23), [Page_ETL_SavedAt], 126),'T',' '), --16
                                    Replace(convert(char(23), [Page_Source_SavedAt], 126),'T',' '), --17
                                    Replace(convert(char(23), [Page_Job_SavedAt], 126),'T',' '), --18
                                    Replace(convert(char(23), [Page_Setting_SavedAt], 126),'T',' '), --19
                                    Replace(convert(char(23), [Page_ClientInfo_SavedAt], 126),'T',' '),  -- 20
                                    Replace(convert(char(23), [UpdatedAt], 126),'T',' '), --21
                                    COALESCE(SetTruncateTable, 0) AS SetTruncateTable, --22
                                    COALESCE(SetColumnEntityId, 0) AS SetColumnEntityId,   --23
                                    COALESCE(SetColumnUnionId, 0) AS SetColumnUnionId, --24
                                    COALESCE(SetColumnTransformedId, 0) AS SetColumnTransformedId, --25
                                    COALESCE(SetTableTransformed, 0) AS SetTableTransformed, --26
                                    COALESCE(Locked, 0) as Locked, --27
                                    User_Owner_Key, --28
                                    COALESCE(Analytics_Key, 0) as Analytics_Key, --29
                                    COALESCE(AnalyticsB_Key, 0) as AnalyticsB_Key, --30
                                    0 as LocalExecution, --31
                                    COALESCE(Timeout, -1) as Timeout, --32
                                    COALESCE(TimeZoneUI_AddMinutes, CEILING(DATEDIFF(MINUTE, GETDATE(), '{2}'))) as TimeZone, --33
                                    COALESCE(TimeZoneUI_Label, '{3}') as TimeZoneUI_Label --34
                                FROM Entity 
                                WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = {4}",
                                        DSConstantArea.SQLDATEFORMAT,
                                        DateTime.Now,
                                        DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                                        Default.vEntity_TimeZoneLabel?.Replace("'", "''"),
                                        int.Parse(Default.vEntity_Key));

                                // Cleared before reading so that a missing or disabled entity
                                // leaves it empty, which the check after the query treats as "not
                                // found".
                                Default.vEntity_EntityID = string.Empty;
                                // The reader is read by position, so the numbered column comments
                                // in the SELECT must stay in step with the GetValue indexes below.
                                using (SqlDataReader dataSQLReader = sqlComm.ExecuteReader())
                                {
                                    Default.vEntity_LoadedAt = string.Empty;
                                    while (dataSQLReader.Read())
                                    {
                                        Default.vEntity_Name_Entity = dataSQLReader.GetValue(0).ToString().Trim();

                                        Default.vEntity_EntityID = dataSQLReader.GetValue(1).ToString().Trim();
                                        Default.vEntity_URL = dataSQLReader.GetValue(2).ToString().Trim();
                                        Default.vEntity_SourceSystem = dataSQLReader.GetValue(3).ToString().Trim();

                                        DSMail.Email_list_UserMasters = dataSQLReader.GetValue(4).ToString().Trim();

                                        DSMail.NotificationSubject = dataSQLReader.GetValue(5).ToString().Trim();

                                        // A non-empty version argument replaces the stored
                                        // StatementDate. It is reparsed into the same "yyyy-MM-dd
                                        // HH:mm:ss.fff" shape that column 6 produces by replacing
                                        // the "T" of style 126 with a space.
                                        Default.vEntity_Version =string.IsNullOrEmpty(version) ? dataSQLReader.GetValue(6).ToString().Trim() : DateTime.Parse(version).ToString("yyyy-MM-dd HH:mm:ss.fff");
                                        Default.vEntity_Phone = dataSQLReader.GetValue(7).ToString().Trim();

                                        DSMail.Email_List_Notification = dataSQLReader.GetValue(8).ToString().Trim();

                                        // A debug level that is already nonzero is kept; only a
                                        // level of 0 is replaced by the entity's DebugLevel, which
                                        // COALESCE turns into 0 when it is NULL.
                                        if (string.IsNullOrEmpty(DSConstantArea.Active_Debug_Level.ToString()) || DSConstantArea.Active_Debug_Level == 0) 
                                            DSConstantArea.Active_Debug_Level =  int.Parse(dataSQLReader.GetValue(9).ToString());

                                        // Hours between server time and this machine's time as
                                        // computed in SQL; for example, a server two hours behind
                                        // this machine gives 2.
                                        Default.vEntity_UserDiffGMT2SRV = int.Parse(dataSQLReader.GetValue(10).ToString());
                                        Default.vEntity_UserDiffGMTDefault = int.Parse(dataSQLReader.GetValue(11).ToString());

                                        DSMail.NotificationType = int.Parse(dataSQLReader.GetValue(13).ToString());

                                        Default.vEntity_MetadataETLVersion = dataSQLReader.GetValue(14).ToString().Trim();

                                        // The license text is trimmed and lower-cased before the
                                        // match, so "DA " and "da" both map to the same member.
                                        string str = dataSQLReader.GetValue(15).ToString().Trim().ToLower();
                                        switch (str)
                                        {
                                            case "da":
                                                Default.vEntity_License = (int)License.PelvoTor;
                                                break;
                                            case "va":
                                                Default.vEntity_License = (int)License.RalviTo;
                                                break;
                                            case "di":
                                                Default.vEntity_License = (int)License.Calreno;
                                                break;
                                            case "ad":
                                                Default.vEntity_License = (int)License.JalteNo;
                                                break;
                                            case "pr":
                                                Default.vEntity_License = (int)License.MivoFen;
                                                break;
                                            case "en":
                                                Default.vEntity_License = (int)License.AlriLin;
                                                break;
                                            case "li":
                                                Default.vEntity_License = (int)License.DsLightTrial;
                                                break;
                                            case "ru":
                                                Default.vEntity_License = (int)License.RuleBased;
                                                break;
                                            // Any text outside the listed codes, including the
                                            // COALESCE result for a NULL license, sets the license
                                            // to 0.
                                            default:
                                                Default.vEntity_License = 0;
                                                break;
                                        }

                                        Default.vEntity_ETL_SavedAt = dataSQLReader.GetValue(16).ToString().Trim();

                                        Default.vEntity_Source_SavedAt = dataSQLReader.GetValue(17).ToString().Trim();
                                        Default.vEntity_Job_SavedAt = dataSQLReader.GetValue(18).ToString().Trim();
                                        Default.vEntity_Page_Setting_SavedAt = dataSQLReader.GetValue(19).ToString().Trim();
                                        Default.vEntity_ClientInfo_SavedAt = dataSQLReader.GetValue(20).ToString().Trim();
                                        Default.vEntity_UpdatedAt = dataSQLReader.GetValue(21).ToString().Trim();

                                        // Columns 22 to 26 are COALESCE'd to 0 in SQL, so each
                                        // flag is true only when the stored value is exactly 1.
                                        DSConstantArea.TruncateTable_on = int.Parse(dataSQLReader.GetValue(22).ToString()) == 1;
                                        DSConstantArea.Activate_ColumnEntityId = int.Parse(dataSQLReader.GetValue(23).ToString()) == 1;
                                        DSConstantArea.Activate_ColumnUnionId = int.Parse(dataSQLReader.GetValue(24).ToString()) == 1;
                                        DSConstantArea.Activate_ColumnTransformedId = int.Parse(dataSQLReader.GetValue(25).ToString()) == 1;
                                        DSConstantArea.Activate_TableTransformed = int.Parse(dataSQLReader.GetValue(26).ToString()) == 1;

                                        Default.vEntity_Locked = int.Parse(dataSQLReader.GetValue(27).ToString()) == 1;
                                        
                                        Default.vEntity_User_Owner_Key = int.Parse(dataSQLReader.GetValue(28).ToString());

                                        // Column 29 is already COALESCE'd to 0 in SQL, so the
                                        // value read here is never a database NULL.
                                        var analyticsSettings = dataSQLReader.GetValue(29);
                                        if (analyticsSettings != null || analyticsSettings.ToString().Trim() != "")
                                        {
                                            var analyticsKey = int.Parse(dataSQLReader.GetValue(29).ToString());
                                            // A stored -1 means no choice has been saved yet. A
                                            // default is picked from the license, RalviTo getting
                                            // the variant without OpenAS, and written back so
                                            // later loads read that value.
                                            if (analyticsKey == -1)
                                            {
                                                Default.vEntity_AnalyticsSettings_Tableau = Default.vEntity_License == (int)License.RalviTo ? (int)AnalyticsSettings.SemiPrivateAnalystWithout_OpenAS : (int)AnalyticsSettings.SemiPrivateAnalystWith_OpenAS;

                                                // Save
                                                string sQl = "UPDATE [Entity] SET Analytics_Key = @Analytics_Key WHERE Entity_Key = @Entity_Key;";
                                                var parms = new Microsoft.Data.SqlClient.SqlParameter[]
                                                {
                                                    new Microsoft.Data.SqlClient.SqlParameter("@Analytics_Key", System.Data.SqlDbType.Int) { Value = Default.vEntity_AnalyticsSettings_Tableau },
                                                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = Default.vEntity_Key }
                                                };
                                                // The write-back goes through MetaDataSystem's own
                                                // call with retry while this reader is still open.
                                                MainConnector.MetaDataSystem.ExecuteNonQuery(sQl, DSConstantArea.DefaultCommandTimeout, cntRetryOnError: true, doTry: true, parms);
                                            }
                                            else
                                            {
                                                Default.vEntity_AnalyticsSettings_Tableau = analyticsKey;
                                            }
                                        }
                                        else
                                        {
                                            Default.vEntity_AnalyticsSettings_Tableau = int.Parse(dataSQLReader.GetValue(29).ToString());
                                        }

                                        if (dataSQLReader.GetValue(30) != null || analyticsSettings.ToString().Trim() != "")
                                        {
                                            Default.vEntity_AnalyticsSettings_PowerBI = int.Parse(dataSQLReader.GetValue(30).ToString());
                                        }

                                        // The SELECT returns the constant 0 for this column, so
                                        // vEntity_LocalExecution is always false after this read.
                                        Default.vEntity_LocalExecution = int.Parse(dataSQLReader.GetValue(31).ToString()) == 1;                                        
                                        // A timeout of -1, which is also the COALESCE value for
                                        // NULL, falls back to
                                        // DSConstantArea.DefaultCommandTimeout; for example, a
                                        // stored 300 is used as 300.
                                        Default.vEntity_Timeout = string.IsNullOrEmpty(dataSQLReader.GetValue(32).ToString()) || int.Parse(dataSQLReader.GetValue(32).ToString()) == -1 ? DSConstantArea.DefaultCommandTimeout : int.Parse(dataSQLReader.GetValue(32).ToString());

                                        // These two columns are read by alias rather than by
                                        // position.
                                        Default.vEntity_TimeZone = int.Parse(dataSQLReader["TimeZone"].ToString());
                                        Default.vEntity_TimeZoneLabel = dataSQLReader["TimeZoneUI_Label"].ToString();

                                        // Only the first row is used, matching TOP 1 in the query.
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                RefreshControl.SetMessageResult("[DS ERROR: 1751] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                                Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                // A failed entity read moves on to the next attempt; this skips
                                // the success check at the end of the pass.
                                continue;
                            }

                            // An empty EntityID means the query returned no enabled row for the
                            // key.
                            if (string.IsNullOrEmpty(Default.vEntity_EntityID))
                            {
                                RefreshControl.SetMessageResult("[DS ERROR: 4404] - Initialization failed, Entity(" + Default.vEntity_Key + ") not found!", false);
                                Default.DSUtilLog(RefreshControl.ComandResult + " [Load#2]", "", Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                continue;
                            }

                            // Only type 0 resolves the user, devices, data sources, warehouse,
                            // statements and file names.
                            if (type == 0)
                            {
                                // Called here with the current base name and again after the loop,
                                // once Schema_BaseName may have been set from the entity ID.
                                DSDataWarehouse.SetDefaultSchemaName_Out();
                                try
                                {
                                    // Builds an IN list from the entity's master e-mail list:
                                    // quotes are doubled and ";" and "," both become "','", so
                                    // "a@x;b@y" becomes 'a@x','b@y'. A known vUser_Key narrows the
                                    // match, and the first row by UserType is taken.
                                    sqlComm.CommandText = $@"
                                    SELECT top 1 [User].UserName, [User].UserToken,[User].User_Key FROM [Entity]  
                                        INNER JOIN [User] ON RTRIM(UserName) IN ('{DSMail.Email_list_UserMasters.Replace("'", "''").Replace(";", ",").Replace(",", "','")}') 
                                            WHERE Entity.Enabled = 1 and Entity.Entity_Key =" + int.Parse(Default.vEntity_Key)
                                            + $" {(string.IsNullOrEmpty(Default.vUser_Key) ? "" : " And [User].User_Key = " + int.Parse(Default.vUser_Key.Trim()))} Order by UserType;";

                                    using (SqlDataReader dataSQLReader = sqlComm.ExecuteReader())
                                    {
                                        while (dataSQLReader.Read())
                                        {
                                            // Token and name are filled only when still empty, so
                                            // values already held in DSSecurity win; the user key
                                            // is always overwritten by the row.
                                            if (string.IsNullOrEmpty(DSSecurity.User_UserToken)) DSSecurity.User_UserToken = dataSQLReader.GetValue(1).ToString().Trim();
                                            if (string.IsNullOrEmpty(DSSecurity.User_UserName)) DSSecurity.User_UserName = dataSQLReader.GetValue(0).ToString().Trim();
                                            Default.vUser_Key = dataSQLReader.GetValue(2).ToString().Trim();
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    RefreshControl.SetMessageResult("[DS ERROR: 1752] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#2]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                    continue;
                                }

                                // Reset to avoid wrong infomation
                                Default.DSinfo_PJTNAME = Default.DSinfo_SRVNAME = string.Empty;

                                // When ArgUICode is "log", the device, data source, warehouse and
                                // statement setup is skipped.
                                if (Default.ArgUICode != "log")
                                {
                                    // The agent device list is loaded once and reused while it has
                                    // entries.
                                    if (DSUtil.dicAgentDeviceList.Count == 0)
                                        Default.GetAgentDevice();

                                    // Because vEntity_LocalExecution is false after the entity
                                    // read, the flag passed here is false.
                                    DSUtil.DSSetMasterAgentKeyAndName(Default.DSADMMODE && Default.vEntity_LocalExecution);

                                    try
                                    {
                                        // With fillDataSource the full data source dictionary is
                                        // filled; otherwise only GetDataSourcesInDB runs.
                                        if (fillDataSource)
                                            Default.FillDictionaryDatasource();
                                        else
                                            Model.DSToolkit.GetDataSourcesInDB();
                                    }
                                    catch (Exception ex)
                                    {
                                        RefreshControl.SetMessageResult("[DS ERROR: 1753] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                                        Default.DSUtilLog(RefreshControl.ComandResult + " [Load#3]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                        continue;
                                    }

                                    // A message set inside GetDataWarehouseBase is kept; the
                                    // generic message is used only when none was set.
                                    if (!Default.GetDataWarehouseBase())
                                    {
                                        if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                                            RefreshControl.SetMessageResult("[DS ERROR: 1754] - Initialization failed, Entity(" + Default.vEntity_Key + ")", false);

                                        Default.DSUtilLog(RefreshControl.ComandResult + " [Load#4]", "", Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                        continue;
                                    }

                                    try
                                    {
                                        // An empty server name triggers a second lookup, falling
                                        // back to key "1" if that fails, before SetDataWarehouse
                                        // applies the key.
                                        if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                                        {
                                            if (!Default.GetDataWarehouseBase()) DSDataWarehouse.Key = "1";
                                            Default.SetDataWarehouse(DSDataWarehouse.Key);
                                        }

                                        // The statement dictionary is emptied first so
                                        // FillDictionaryStatement does not mix in entries from an
                                        // earlier load.
                                        Default.dicStatement.Clear();

                                        // The warehouse is activated before the statements are
                                        // read, and the shared command is passed on for that read.
                                        Default.ActivateDataWarehouse();

                                        Default.FillDictionaryStatement(sqlComm);

                                        // The selected entity in DSSecurity follows the loaded
                                        // entity and feeds the shortcut and task names built
                                        // below.
                                        DSSecurity.User_Select_Entity_Key = Default.vEntity_Key;
                                        DSSecurity.User_Select_Entity_Id = Default.vEntity_Name_Entity;

                                        // Without the UI, the columns of LstStatementId are
                                        // restored, and device information is gathered on a
                                        // background task that Load does not wait for.
                                        if (!DSConstantArea.UIAtive)
                                        {
                                            Default.RecoverStatementColumnsByStatementId(LstStatementId);

                                            Task.Run(() => { DSInfo.GetDevice(); });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        RefreshControl.SetMessageResult("[DS ERROR: 1755] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                                        Default.DSUtilLog(RefreshControl.ComandResult + " [Load#5]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                        continue;
                                    }
                                }

                                // ThisDeviceWork runs here only when no writing device is recorded
                                // yet; after the loop it is always run again.
                                if (string.IsNullOrEmpty(MainConnector.DataWarehouse.WritingDeviceName))
                                    MainConnector.DataWarehouse.ThisDeviceWork();

                                try
                                {
                                    Default.DSinfo_ClientSite = Default.vEntity_EntityID;
                                    Default.DSinfo_ClientSiteName = Default.vEntity_Name_Entity;
                                    // The shortcut name is the executable path without ".exe" plus
                                    // the entity ID; for example, a path ending in "Tool.exe" with
                                    // entity "ACME" gives "Tool_ACME_RunTime.lnk" in the same
                                    // folder.
                                    Default.FileNmShrtCt = Application.ExecutablePath.Replace(".exe", "") + "_" + DSSecurity.User_Select_Entity_Id.ToString().Trim() + "_RunTime.lnk";
                                    Default.FileNmShrtCE = Default.PathDirectoryWork + @"\Refresh " + DSSecurity.User_Select_Entity_Id.ToString().Trim() + ".lnk";

                                    // A scheduled task name that is already set is kept.
                                    if (string.IsNullOrEmpty(Default.DS_Site_SchTskName))
                                        Default.DS_Site_SchTskName = "PelvoTor Refresh " + DSSecurity.User_Select_Entity_Id.ToString().Trim();

                                    // The client copies of the About and Agreement files insert "
                                    // " plus the client site before ".txt", so "About.txt" becomes
                                    // "About ACME.txt".
                                    Default.FileCliAbout = Default.FileTClAbout.Replace(".txt", " " + Default.DSinfo_ClientSite + ".txt");
                                    Default.FileClIAgree = Default.FileTCIAgree.Replace(".txt", " " + Default.DSinfo_ClientSite + ".txt");

                                    Default.Create_AGREEMENT();

                                    DSLog.DSDebugvalidate();
                                }
                                catch (Exception ex)
                                {
                                    RefreshControl.SetMessageResult("[DS ERROR: 1756]  - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#6]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                    continue;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything the inner handlers do not, including a failure to create
                    // the connection, and moves on to the next attempt.
                    RefreshControl.SetMessageResult("[DS ERROR: 0400F] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + ex.Message, false);
                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#7]", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    continue;
                }

                // An empty message means the attempt succeeded and the loop stops. A message on
                // the fifth attempt (index 4) is logged and ends the program. Attempts that leave
                // through continue skip this check.
                if (string.IsNullOrEmpty(RefreshControl.ComandResult)) break;
                else if (iCntResult >= 4)
                {
                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#8]", "", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    Default.ETLExit();
                }
            }

            // Set to 1 when the log file path changes, which triggers the start-of-instance log
            // lines below.
            int iFlagCreateLogProcess = 0;
            try
            {
                // These are set again after the loop, so they hold the latest entity values even
                // when the type 0 block did not run.
                Default.DSinfo_ClientSite = Default.vEntity_EntityID;
                Default.DSinfo_ClientSiteName = Default.vEntity_Name_Entity;

                // Name log file by Entity_ID + Job ID + instance ID 
                // this work with allow multiple Entity processing
                string sDSinfo_ClientSite = string.IsNullOrEmpty(Default.DSinfo_ClientSite) ? "" :
                    (string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? Default.DSinfo_ClientSite
                    : (string.IsNullOrEmpty(Default.DSinfo_ClientSite)
                            ? (RefreshControl.Job_Key_Active.ToString().Trim() + "_" + DSInstanceControl.RunIDInstance_Old.ToString().Trim()).Replace("__", "_")
                                : Default.DSinfo_ClientSite));

                // Both paths are compared after "\\" is collapsed to "\"; a mismatch means this
                // entity needs a different log file than the one now in use.
                if (Default.FileNmAttLOG.Replace(@"\\", @"\") != (Default.PathDirectoryWork + @"\Log " + sDSinfo_ClientSite + ".txt").Replace(@"\\", @"\"))
                    iFlagCreateLogProcess = 1;

                // GetFilenames receives the site text, which equals the entity ID whenever one is
                // set and is empty otherwise.
                Default.GetFilenames(sDSinfo_ClientSite);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 6," + DSToolkitBase.LineNumber(372).ToString() + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, false);
            }

            // Activated again after the loop so the warehouse is active even when type is not 0 or
            // the setup block was skipped.
            Default.ActivateDataWarehouse();

            // The start line is written only from the UI, with debug on, and only when the log
            // file changed.
            if (!DSConstantArea.ComandLineAtive && DSLog.bDebug_on)
            {
                if (iFlagCreateLogProcess > 0)
                {
                    Default.DSUtilLog("Start ETL+ Instance: " + Default.DSinfo_ClientSite + " - ADM User Interface (" + Default.gAppCnstETLProdNam.ToString() + ", " + Default.gAppCnstETLVersion.ToString() + ")", DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, false, true, false, false);
                }
            }

            // The else belongs to the innermost if: with an active job the message is
            // "Initializing Metadata", without one it is "Load Metadata".
            if (DSLog.bDebug_on)
                if (DSConstantArea.ComandLineAtive || iFlagCreateLogProcess > 0)
                    if (string.IsNullOrEmpty(RefreshControl.Job_Key_Active.ToString()))
                        Default.DSUtilLog("   Load Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() + ")", DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
                    else
                        Default.DSUtilLog("Initializing Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() + ")", DSConstantArea.gAppCstLineTrace, Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, false);


            // In multi-tenant mode, or when no base name exists yet, the schema base name is the
            // trimmed entity ID; the output schema name is then recomputed from it.
            if (DSDataWarehouse.MultiTenant || string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName)) DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
            DSDataWarehouse.SetDefaultSchemaName_Out();

            // Releases the lock for the loaded entity key once metadata is in place.
            Default.User_UnLock(Default.vEntity_Key);

            if (type != 1)
            {
                // Connection strings were cleared at the start, so an empty value here means no
                // warehouse activation has stored one during this load.
                if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    Default.ActivateDataWarehouse();

                DSCParameters.SaveParameters();

                // The conversion flag stays true only while the entity has no StatementColumn
                // rows; for example, a count of 12 sets it to false.
                if (MainConnector.MetaDataSystem.ExecuteScalar("SELECT Count(1) as Total " +
                                         " FROM [StatementColumn]  WITH (NOLOCK)" +
                                         " WHERE Entity_Key = " + int.Parse(Default.vEntity_Key), null) == 0)
                    Default.DSCNTCONVETVERS = true;
                else
                    Default.DSCNTCONVETVERS = false;
            }

            // The entity key is parsed to an int for this call, as in the queries above.
            Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));

            // Covers paths that skipped the device loading in the type 0 block.
            if (DSUtil.dicAgentDeviceList.Count == 0)
                Default.GetAgentDevice();

            // The writing device name is cleared so ThisDeviceWork always records it again for
            // this load.
            MainConnector.DataWarehouse.WritingDeviceName = "";
            MainConnector.DataWarehouse.ThisDeviceWork();

            Default.EnvironmentTablesBuilder();

            // gInterface_footnote Text
            Default.DSGetInterface_footnote();

            // type 1 stops here, so mail credentials, pages and the watchdog restart are left out
            // for it.
            if (type != 1)
            {
                DSMail.LoadCredentialMail();

                Default.GetDTPages();

                // Turns the watchdog back on after the switch-off at the start, only when it is
                // not already enabled.
                if (!DSInstanceControl.CTL_UI_WDogEnabled) DSTimers.AsyncUICntrlUserWatchDog_On();
            }

            // Records the active debug level once loading has finished, only while debug logging
            // is on.
            if (DSLog.bDebug_on)
                Default.DSUtilLog(string.Format("ETL+ Turned on the debug engine"
                                    + " Level({0}).", DSConstantArea.Active_Debug_Level)
                                    , ""
                                    , "Administrator login PelvoTor", 80, true, DSLog.bDebug_on, false, false);
        }

    }
}
