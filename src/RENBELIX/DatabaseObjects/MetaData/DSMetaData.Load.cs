/*
 * Loads the metadata for the current entity from the metadata database and sets the process-wide
 * state that later loading and execution steps read. ClearLstParameters empties the statement,
 * object, data source and load-time filters. Load opens a fresh connection on each of up to five
 * attempts and calls LoadBaseEntity. For type 0 it resolves the acting user, the agent devices,
 * the data sources, the data warehouse and the statements. For type 1 it resolves the user from
 * the current process run. Afterwards it sets up log file names, the schema, the devices and the
 * footnote, and it may end the process through ETLExit when the connection keeps failing or the
 * device may not run the job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    internal partial class DSMetaData
    {
        #region | Parameters |

        /// <summary>
        /// Resets the filter fields read by Load to empty strings. An empty LstStatementId lets
        /// Load query the active job's steps again on the next call.
        /// </summary>
        public static void ClearLstParameters()
        {
            // All four fields share this single empty value.
            string s = string.Empty;
            LstObjectId = s;
            LstDataSourceId = s;
            LstStatementId = s;
            Default.vEntity_LoadedAt = s;
        }

        #endregion

        #region | Metadata |

        /// <summary>
        /// Load Metadata
        /// </summary>
        /// <param name="fillDataSource">Fill data source dictionary</param>
        /// <param name="type">0-> Load, 1-> Execute, 2-> not used</param>
        public static void Load(bool fillDataSource = true, int type = 0, string version = "", bool VerifyUser = false)
        {
            // Start of the elapsed time reported through LineTracker at the end of the post-loop
            // setup.
            var startTime = DateTime.Now;
            // With no entity key, nothing is reset or loaded and no shared state is touched.
            if (string.IsNullOrEmpty(Default.vEntity_Key))
            {
                return;
            }
            if (DSLog.bDebug_on)
            {
                Default.DSUtilLog("Start of the entity load...", "", "Administrator login PelvoTor", 80, true, DSLog.bDebug_on, false, false, 0, 0);
            }
            if (DSInstanceControl.WatchDog_Enabled)
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();
            }
            // Starts as true and is recomputed after the loop from a row count of StatementColumn
            // for the entity, but only when type is not 1.
            DSInstanceControl.MissingStatementColumn = true;
            // The footnote is cleared here and rebuilt by DSGetInterface_footnote as the last step
            // of Load.
            DSDataWarehouse.ConnectionStrings = Default.sInterface_footnote = string.Empty;
            // Drops the data source keyed 1. After the loop, ActivateDataWarehouse is called again
            // when that key is missing, and ForceMasterHere later indexes key 1 directly.
            Default.dicDataSource.Remove(1);
            DSInfo.HDSizeMB = DSInfo.DBUsedMB = 0;
            // StartInstance is only called when the caller also wants the data source dictionary
            // filled inside the loop.
            if (fillDataSource)
            {
                DSInstanceControl.StartInstance();
            }
            // Each pass is a full attempt with a fresh connection. A continue abandons the pass
            // and starts the next one. A pass that ends with ComandResult empty breaks out of the
            // loop as a success.
            for (var attempt = 0; attempt < 5; attempt++)
            {
                // The pause happens only between attempts, so the first attempt starts at once.
                if (attempt > 0)
                {
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                }
                // Clears the message from the previous attempt so that the success check after the
                // try reflects this attempt only.
                RefreshControl.ClearResult();
                SqlCommand command = null;
                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            sqlConnection.Open();
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception er01)
                        {
                            // The flag makes the error report and the exit request happen only on
                            // the transition into failure. It is cleared again as soon as an open
                            // succeeds.
                            if (!MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                                RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + MainConnector.MetaDataSystem.Message_Unable_Connect + ";\r\n\t\t\t\t\t\t\t" + er01.Message, false, Default.GetExceptionInformation(er01));
                                Default.DSUtilLog(RefreshControl.ComandResult + " [Load#1]", Default.GetExceptionInformation(er01), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                Default.ETLExit(0, 50);
                            }
                        }
                        // LoadBaseEntity receives the connection and the command by reference.
                        // Every later step uses command without creating one, so those steps
                        // depend on LoadBaseEntity having assigned it. A false result abandons the
                        // attempt.
                        if (LoadBaseEntity(sqlConnection, ref command, version))
                        {
                            // Any type other than 0 or 1 matches no case and does nothing beyond
                            // LoadBaseEntity.
                            switch (type)
                            {
                                case 0:
                                    DSDataWarehouse.SetDefaultSchemaName_Out();
                                    try
                                    {
                                        // The user lookup is skipped only when the ADM UI is on
                                        // and the user token, user name and user key are all
                                        // already set.
                                        if (!DSConstantArea.UIADM_on || string.IsNullOrEmpty(DSSecurity.User_UserToken) || string.IsNullOrEmpty(DSSecurity.User_UserName) || string.IsNullOrEmpty(Default.vUser_Key))
                                        {
                                            command.Parameters.Clear();
                                            command.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                                            // @vUser_Key is added only when a user key exists.
                                            // Each query text below refers to it only under the
                                            // same condition.
                                            if (!string.IsNullOrEmpty(Default.vUser_Key))
                                            {
                                                command.Parameters.AddWithValue("@vUser_Key", Default.vUser_Key);
                                            }
                                            // A dealing protocol key takes precedence over an
                                            // agent protocol key when both are positive. The key
                                            // is formatted into the SQL as a number, and the SQL
                                            // declares @User_Key with an initial value of 0.
                                            if (RefreshControl.DealingProtocolKey > 0 || RefreshControl.AgentProtocolKey > 0)
                                            {
                                                command.CommandText = @"
                                    Declare @User_Key int = 0;
                                    " + (RefreshControl.DealingProtocolKey > 0 ? string.Format(@"SELECT @User_Key = [User_Key]
                                        FROM[DealingProtocol]
                                        where[DealingProtocol_Key] = {0} ", RefreshControl.DealingProtocolKey) :
                                                         string.Format(@"SELECT @User_Key = [User_Key]
                                        FROM [AgentProtocol] 
                                        where [AgentProtocol_Key] = {0}", RefreshControl.AgentProtocolKey)) + @"

                                    SELECT top 1 [User].UserName, [User].UserToken,[User].User_Key FROM[Entity]
                                        INNER JOIN[User] ON [User].User_Key = @User_Key
                                            WHERE Entity.Enabled = 1 and Entity.Entity_Key = @Entity_Key
                                                Order by UserType; ";
                                            }
                                            else
                                            {
                                                // A user name that appears in the master e-mail list
                                                // is matched by its trimmed name, with single quotes
                                                // doubled. When a user key is known, the join uses
                                                // @vUser_Key instead.
                                                if (!string.IsNullOrEmpty(DSSecurity.User_UserName) && DSMail.Email_list_UserMasters.Contains(DSSecurity.User_UserName))
                                                {
                                                    command.CommandText = @"
                                    SELECT top 1[User].UserName, [User].UserToken,[User].User_Key FROM[Entity]
                                        INNER JOIN[User] ON " + (string.IsNullOrEmpty(Default.vUser_Key) ? @"TRIM([User].UserName)  = '" + DSSecurity.User_UserName.Trim().Replace("'", "''") + @"'"
                                                                                 : @" [User].User_Key = @vUser_Key") + @" 
                                            WHERE Entity.Enabled = 1 and Entity.Entity_Key = @Entity_Key
                                                Order by UserType; ";
                                                }
                                                else
                                                {
                                                    // Turns the master list into a SQL IN list by
                                                    // doubling quotes, mapping ';' to ',' and then ','
                                                    // to "','". For example, "u1;u2" becomes "u1,u2",
                                                    // then "u1','u2", and finally IN ('u1','u2'). Spaces
                                                    // after a separator stay in the quoted names.
                                                    command.CommandText = @"
                                    SELECT top 1 [User].UserName, [User].UserToken,[User].User_Key FROM [Entity]  
                                        INNER JOIN [User] ON TRIM(UserName) IN ('" + DSMail.Email_list_UserMasters.Replace("'", "''").Replace(";", ",")
                                                           .Replace(",", "','") + @"') 
                                            WHERE Entity.Enabled = 1 and Entity.Entity_Key = @Entity_Key " +
                                                                    (string.IsNullOrEmpty(Default.vUser_Key) ? "" : " And [User].User_Key = @vUser_Key") +
                                                                    " Order by UserType;";
                                                }
                                            }
                                            using (SqlDataReader drb = command.ExecuteReader())
                                            {
                                                // Only the first row counts, and every query above
                                                // already uses top 1 ordered by UserType. When no
                                                // row is found, the user values stay as they were.
                                                while (drb.Read())
                                                {
                                                    // The token and the name are filled only when empty,
                                                    // so values that were already set survive. The user
                                                    // key is always overwritten from the row.
                                                    if (string.IsNullOrEmpty(DSSecurity.User_UserToken))
                                                    {
                                                        DSSecurity.User_UserToken = drb.GetValue(1).ToString().Trim();
                                                    }
                                                    if (string.IsNullOrEmpty(DSSecurity.User_UserName))
                                                    {
                                                        DSSecurity.User_UserName = drb.GetValue(0).ToString().Trim();
                                                    }
                                                    Default.vUser_Key = drb.GetValue(2).ToString().Trim();
                                                    break;
                                                }
                                            }
                                            command.Parameters.Clear();
                                        }

                                    }
                                    catch (Exception er02)
                                    {
                                        RefreshControl.SetMessageResult("[DS ERROR: 1752] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + er02.Message, false, Default.GetExceptionInformation(er02));
                                        Default.DSUtilLog(RefreshControl.ComandResult + " [Load#2]", Default.GetExceptionInformation(er02), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                        // The message is left in ComandResult, and the next
                                        // attempt starts again from a new connection and
                                        // LoadBaseEntity.
                                        continue;
                                    }

                                    Default.DSinfo_PJTNAME = Default.DSinfo_SRVNAME = string.Empty;
                                    // When ArgUICode is "log", case 0 ends after the user lookup.
                                    // The devices, data sources, data warehouse, statements and
                                    // file names below are not set up on that path.
                                    if (Default.ArgUICode != "log")
                                    {
                                        // The agent device list is loaded only once. The same
                                        // check appears again after the loop and at the very end
                                        // of Load.
                                        if (DSUtil.dicAgentDeviceList.Count == 0)
                                        {
                                            Default.GetAgentDevice();
                                        }
                                        // The argument is true only for an active interface
                                        // running locally. The warehouse's writing device is then
                                        // copied from the master device that this call sets.
                                        DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution);
                                        MainConnector.DataWarehouse.WritingDevicePK = DSUtil.MasterDevicePK;
                                        MainConnector.DataWarehouse.WritingDeviceName = DSUtil.MasterDeviceName;
                                        // Job steps are queried only for an active job and only
                                        // when no statement filter has been set yet, for example
                                        // after ClearLstParameters.
                                        if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active) && string.IsNullOrEmpty(LstStatementId))
                                        {
                                            try
                                            {
                                                command.Parameters.Clear();
                                                command.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                                                command.Parameters.AddWithValue("@Job_Key", RefreshControl.Job_Key_Active);
                                                // When the job's AllTables value is 0, the query
                                                // returns the job's enabled steps' Statement_ID
                                                // values joined with ', ', for example "12, 15".
                                                // Otherwise it returns ''. The status and type
                                                // values are formatted into the text as literals. If
                                                // no Job row matches, @AllTables stays 0. STRING_AGG
                                                // over no rows gives NULL, and DBNull.ToString()
                                                // turns that into an empty string.
                                                command.CommandText = string.Format(@"
                                                Declare @AllTables int = 0;
                                                SELECT @AllTables = [AllTables]
                                                            FROM [Job] WITH (NOLOCK) 
                                                                WHERE Entity_Key = @Entity_Key 
                                                                 and [Job_Key] = @Job_Key
                                                                   and Status = {0}
                                                if @AllTables = 0
                                                    SELECT  STRING_AGG([Statement_ID], ', ') AS PID FROM [JobStep] WITH (NOLOCK) 
                                                         Where Entity_Key = @Entity_Key
                                                            and [Job_Key] = @Job_Key
                                                            and Status = {1} and 
                                                                (type = {2} or    
                                                                    type = {3} or 
                                                                    type = {4}) 
                                                            and  [Enabled] = 1 ;
                                                else  Select '';", 0,
                                                                    0,
                                                                    1,
                                                                    7,
                                                                    10);
                                                using (SqlDataReader drb = command.ExecuteReader())
                                                {
                                                    // The query returns a single row, so only the first
                                                    // value is read.
                                                    while (drb.Read())
                                                    {
                                                        LstStatementId = drb.GetValue(0).ToString().Trim();
                                                        break;
                                                    }
                                                }
                                                command.Parameters.Clear();
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        // A failure here leaves LstStatementId unchanged, because
                                        // the catch below is empty and the code carries on.
                                        try
                                        {
                                            // Passing true fills the data source dictionary.
                                            // Passing false only reads the data sources stored in
                                            // the database.
                                            if (fillDataSource)
                                                FillDictionaryDatasource(0);
                                            else GetDataSourcesInDB();
                                        }
                                        catch (Exception er03)
                                        {
                                            RefreshControl.SetMessageResult("[DS ERROR: 1753] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + er03.Message, false, Default.GetExceptionInformation(er03));
                                            Default.DSUtilLog(RefreshControl.ComandResult + " [Load#3]", Default.GetExceptionInformation(er03), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            continue;
                                        }
                                        // A false result is a retryable failure. A message is
                                        // added only when none is set already, so the success
                                        // check after the try cannot treat the attempt as clean.
                                        if (!Default.GetDataWarehouseBase())
                                        {
                                            if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                                            {
                                                RefreshControl.SetMessageResult("[DS ERROR: 1754] - Initialization failed, Entity(" + Default.vEntity_Key + ")", false, "");
                                            }
                                            Default.DSUtilLog(RefreshControl.ComandResult + " [Load#4]", "", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            continue;
                                        }
                                        try
                                        {
                                            // With no server name, the base is read again. If that
                                            // also fails, the key falls back to "1" before
                                            // SetDataWarehouse is applied.
                                            if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                                            {
                                                if (!Default.GetDataWarehouseBase())
                                                {
                                                    DSDataWarehouse.Key = "1";
                                                }
                                                Default.SetDataWarehouse(DSDataWarehouse.Key);

                                            }
                                            // The statements are cleared before the warehouse is
                                            // activated and FillDictionaryStatement runs, so the
                                            // dictionary holds only this attempt's statements.
                                            Default.dicStatement.Clear();
                                            Default.ActivateDataWarehouse();
                                            FillDictionaryStatement(command, "", "");

                                            // When any loaded statement has object type 10, a
                                            // placeholder data source with key -1 is added. Its
                                            // name and alias end with " - SQL Script", and it is
                                            // bound to the master device. Its empty connection
                                            // fields mean it does not describe a real server.
                                            if (Default.dicStatement.Any(s => s.Value.vStatement_ObjectType == 10))
                                            {
                                                DSDatasource dsinfo = new DSDatasource
                                                {
                                                    vDataSource_TypeID = -1,
                                                    vDataSource_ServerName = string.Empty,
                                                    vDataSource_DBName = string.Empty,
                                                    vDataSource_Username = string.Empty,
                                                    vDataSource_Password = string.Empty,
                                                    vDataSource_AutenticationType = 0,
                                                    vDataSource_DictionaryMetadada = "",
                                                    vDataSource_UpdateMDic = "",
                                                    vDataSource_ConnectionStrings = "",
                                                    vDataSource_Key = -1,
                                                    vDataSource_PwdLocked = false,
                                                    vDataSource_Name = DSConstantArea.EnvrmDSDWNam + " - SQL Script",
                                                    vDataSource_Schema = "",
                                                    vDataSource_Alias = DSConstantArea.zDWlabel + " - SQL Script",
                                                    vDataSource_isDW = false,
                                                    vDataSource_DeviceFullName = DSUtil.MasterDeviceName,
                                                    vDataSource_AgentDevice_Key = DSUtil.MasterDevicePK
                                                };
                                                // Dictionary.Add throws if key -1 is already
                                                // present. The catch below would then turn that into
                                                // a retry.
                                                Default.dicDataSource.Add(-1, dsinfo);
                                            }
                                            DSSecurity.User_Select_Entity_Key = Default.vEntity_Key;
                                            DSSecurity.User_Select_Entity_Id = Default.vEntity_EntityID;
                                            if (!DSConstantArea.IsActiveInterface)
                                            {
                                                // The statement filter from the job-step query above
                                                // limits which statement columns are recovered. This
                                                // runs only without an active interface.
                                                RecoverStatementColumnsByStatementId(LstStatementId);
                                            }
                                        }
                                        catch (Exception er04)
                                        {
                                            RefreshControl.SetMessageResult("[DS ERROR: 1755] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + er04.Message, false, Default.GetExceptionInformation(er04));
                                            Default.DSUtilLog(RefreshControl.ComandResult + " [Load#5]", Default.GetExceptionInformation(er04), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            continue;
                                        }
                                        // ThisDeviceWork is called here only when the master
                                        // device left no writing device name.
                                        if (string.IsNullOrEmpty(MainConnector.DataWarehouse.WritingDeviceName))
                                        {
                                            MainConnector.DataWarehouse.ThisDeviceWork();
                                        }
                                        try
                                        {
                                            Default.DSinfo_ClientSite = Default.vEntity_EntityID;
                                            Default.DSinfo_ClientSiteName = Default.vEntity_Name_Entity;

                                            // Builds shortcut paths from the entity id. For
                                            // example, an executable "C:\App\Tool.exe" with entity
                                            // id "E01" gives "C:\App\Tool_E01_RunTime.lnk".
                                            // Replace removes every ".exe" in the path, not just
                                            // the extension.
                                            Default.FileNmShrtCt = Application.ExecutablePath.Replace(".exe", "") + "_" + DSSecurity.User_Select_Entity_Id.ToString().Trim() + "_RunTime.lnk";
                                            Default.FileNmShrtCE = Default.PathDirectoryWork + "\\Refresh " + DSSecurity.User_Select_Entity_Id.ToString().Trim() + ".lnk";

                                            // An existing scheduled task name is kept. Only an
                                            // empty one gets the default built from a fixed prefix
                                            // and the entity id.
                                            if (string.IsNullOrEmpty(Default.DS_Site_SchTskName))
                                            {
                                                Default.DS_Site_SchTskName = "PelvoTor Refresh " + DSSecurity.User_Select_Entity_Id.ToString().Trim();
                                            }

                                            // Inserts the client site before the extension. For
                                            // example, "About.txt" with site "E01" becomes "About
                                            // E01.txt". Every ".txt" in the template name is
                                            // replaced.
                                            Default.FileCliAbout = Default.FileTClAbout.Replace(".txt", @" " + Default.DSinfo_ClientSite + ".txt");
                                            Default.FileClIAgree = Default.FileTCIAgree.Replace(".txt", @" " + Default.DSinfo_ClientSite + ".txt");
                                            Default.Create_AGREEMENT();
                                            // Create_AGREEMENT runs after both client file names
                                            // are set, and the debug check runs last.
                                            DSLog.DSDebugvalidate();
                                        }
                                        catch (Exception er05)
                                        {
                                            RefreshControl.SetMessageResult("[DS ERROR: 1756]  - Initialization failed, Entity(" + Default.vEntity_Key + ")" + er05.Message, false, Default.GetExceptionInformation(er05));
                                            Default.DSUtilLog(RefreshControl.ComandResult + " [Load#6]", Default.GetExceptionInformation(er05), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            continue;
                                        }
                                    }
                                    break;
                                case 1:
                                    // Runs only for a positive process run id when the caller
                                    // asked for user verification. Without both, case 1 only keeps
                                    // the result of LoadBaseEntity.
                                    if (DSInstanceControl.DSProcessRunID > 0 & VerifyUser)
                                    {
                                        // The user is reset to placeholders first: the name "local
                                        // agent service", the key "-1" and an empty token. These
                                        // survive when the query returns no row.
                                        DSSecurity.User_UserName = DSSecurity.User_UserToken = string.Empty;
                                        Default.vUser_Key = "-1";
                                        DSSecurity.User_UserName = "local agent service";
                                        command.Parameters.Clear();
                                        command.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                                        // Both placeholders receive the same run id. The agent
                                        // protocol is read first, and the dealing protocol only
                                        // when no user was found there, meaning @User_Key is still
                                        // 0.
                                        command.CommandText = string.Format(@"
                                    Declare @User_Key int = 0;
                                    SELECT @User_Key = [User_Key]
                                          FROM [AgentProtocol]
                                          Where 
                                              [ProcessRunID] = {0}
                                    if(@User_Key = 0)
                                        SELECT @User_Key = [User_Key]
                                          FROM [DealingProtocol]
                                          Where 
                                              [ProcessRunID] = {1}
                                    SELECT top 1 [User].UserName, [User].UserToken,[User].User_Key FROM[Entity]
                                        INNER JOIN[User] ON [User].User_Key = @User_Key
                                            WHERE Entity.Enabled = 1 and Entity.Entity_Key = @Entity_Key
                                                Order by UserType; ", DSInstanceControl.DSProcessRunID, DSInstanceControl.DSProcessRunID);
                                        using (SqlDataReader dr = command.ExecuteReader())
                                        {
                                            while (dr.Read())
                                            {
                                                // Unlike case 0, all three user values are
                                                // overwritten from the row.
                                                DSSecurity.User_UserToken = dr.GetValue(1).ToString().Trim();
                                                DSSecurity.User_UserName = dr.GetValue(0).ToString().Trim();
                                                Default.vUser_Key = dr.GetValue(2).ToString().Trim();
                                                break;
                                            }
                                        }
                                        command.Parameters.Clear();
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (Exception er08)
                {
                    RefreshControl.SetMessageResult("[DS ERROR: 0400F] - Initialization failed, Entity(" + Default.vEntity_Key + ")" + er08.Message, false, Default.GetExceptionInformation(er08));
                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#7]", Default.GetExceptionInformation(er08), DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    continue;
                }
                // An attempt counts as successful only when it finished without leaving a message
                // in ComandResult.
                if (string.IsNullOrEmpty(RefreshControl.ComandResult))
                {
                    break;
                }
                // On the fifth attempt (index 4), a remaining message is logged and ETLExit is
                // requested with code 51. Earlier attempts sleep and retry instead.
                if (attempt >= 4)
                {
                    Default.DSUtilLog(RefreshControl.ComandResult + " [Load#8]", "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    Default.ETLExit(0, 51);
                }
            }
            var widthLog = 0;

            // Type 1 skips this whole setup. For it, Load only ensures the agent device list and
            // rebuilds the footnote.
            if (type != 1)
            {
                try
                {
                    Default.DSinfo_ClientSite = Default.vEntity_EntityID;
                    Default.DSinfo_ClientSiteName = Default.vEntity_Name_Entity;
                    // The value equals the client site when one is set and is empty otherwise.
                    // Every branch of the nested conditions gives one of these two results.
                    var sInstance = string.IsNullOrEmpty(Default.DSinfo_ClientSite) ? "" : string.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? Default.DSinfo_ClientSite : string.IsNullOrEmpty(Default.DSinfo_ClientSite) ? (RefreshControl.Job_Key_Active.ToString().Trim() + "_" + DSInstanceControl.RunIDInstance_Old.ToString().Trim()).Replace("__", "_") : Default.DSinfo_ClientSite;
                    // Both paths have doubled backslashes collapsed before the comparison. For
                    // example, a work path "C:\W" with instance "E01" is compared as "C:\W\Log
                    // E01.txt". A difference sets widthLog, which means the log file is changing
                    // and the start-up log lines below should be written.
                    if (Default.FileNmAttLOG.Replace("\\\\", "\\") != (Default.PathDirectoryWork + "\\Log " + sInstance + ".txt").Replace("\\\\", "\\"))
                    {
                        widthLog = 1;
                    }
                    Default.GetFilenames(sInstance);
                }
                catch (Exception er09)
                {
                    Default.DSUtilLog("[DS ERROR: ERL 6," + DSToolkitBase.LineNumber().ToString() + "] - " + er09.Message, Default.GetExceptionInformation(er09), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, false, 0, 0);
                }
                // Restores the data source keyed 1 when it is still absent, because it was removed
                // at the start and the type 0 path may not have added it back.
                if (!Default.dicDataSource.ContainsKey(1))
                {
                    Default.ActivateDataWarehouse();
                }

                // The start line is written only for a non-command-line run that forces a local
                // log file and has just switched log files.
                if (!DSConstantArea.ComandLineAtive && DSLog.bForceWriteLocalFile && widthLog > 0)
                {
                    Default.DSUtilLog("Start ETL+ Instance: " + Default.DSinfo_ClientSite
                                    + " - ADM User Interface (" + DSConstantArea.ETLExecutableName + ", " + Default.gAppCnstETLVersion + ")", "_", DSConstantArea.ETLExecutableName, 1, false, true, false, false, 0, 0);
                }

                if (DSLog.bDebug_on)
                {
                    if (DSConstantArea.ComandLineAtive || widthLog > 0)
                    {
                        // Whether the active job key is empty decides which of the two debug
                        // messages is logged.
                        if (string.IsNullOrEmpty(RefreshControl.Job_Key_Active.ToString()))
                        {
                            Default.DSUtilLog("   Load Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() + ")", "_",
                                DSConstantArea.ETLExecutableName, 39, false,
                                DSLog.bDebug_on, false, false, 0, 0);
                        }
                        else
                        {
                            Default.DSUtilLog("Initializing Metadata (" + Default.vEntity_Name_Entity.ToString().Trim() +
                                              ")", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on,
                                false, false, 0, 0);
                        }
                    }
                }

                // In a multi-tenant warehouse, an empty schema base name defaults to the entity
                // id. This must happen before SetDefaultSchemaName_Out runs on the next line.
                if (DSDataWarehouse.MultiTenant && string.IsNullOrEmpty(DSDataWarehouse.Schema_BaseName))
                {
                    DSDataWarehouse.Schema_BaseName = Default.vEntity_EntityID.ToString().Trim();
                }
                DSDataWarehouse.SetDefaultSchemaName_Out();
                Default.User_UnLock(Default.vEntity_Key);
                // The entity key must parse as an integer here and on the next call. The flag
                // becomes true only when no StatementColumn rows exist for the entity.
                DSInstanceControl.MissingStatementColumn = MainConnector.MetaDataSystem.ExecuteScalar(@"SELECT Count(1) as Total " +
                    " FROM [StatementColumn]  WITH (NOLOCK) WHERE Entity_Key = " + int.Parse(Default.vEntity_Key), null) == 0;
                Default.vEntity_zEntityAttribute.GetZEntityAtribute(int.Parse(Default.vEntity_Key));
                if (DSUtil.dicAgentDeviceList.Count == 0)
                {
                    Default.GetAgentDevice();
                }

                // The writing device name is cleared, so ThisDeviceWork always runs with an empty
                // name at this point, unlike the conditional call inside the loop.
                MainConnector.DataWarehouse.WritingDeviceName = "";
                MainConnector.DataWarehouse.ThisDeviceWork();
                Default.EnvironmentTablesBuilder();
                DSMail.LoadCredentialMail();
                Default.GetDTPages();
                // Moves the master role to this environment's device. The old master loses
                // IsDefault, the writing device, master key and name, and data source 1 all take
                // this device's key and name, and the device is marked as default when it is in
                // the list.
                if (DSUtil.ForceMasterHere)
                {
                    //remove current master
                    if (DSUtil.MasterDevicePK > 0)
                    {
                        DSUtil.dicAgentDeviceList[DSUtil.MasterDevicePK].IsDefault = false;
                    }
                    //change master
                    var masterKey = DSConstantArea.EnvrmDeviceKey;
                    MainConnector.DataWarehouse.WritingDevicePK = masterKey;
                    DSUtil.MasterDevicePK = masterKey;
                    var masterName = DSConstantArea.EnvrmFullNam;
                    MainConnector.DataWarehouse.WritingDeviceName = masterName;
                    DSUtil.MasterDeviceName = masterName;
                    Default.dicDataSource[1].vDataSource_AgentDevice_Key = DSUtil.MasterDevicePK;
                    Default.dicDataSource[1].vDataSource_DeviceFullName = DSUtil.MasterDeviceName;
                    if (DSUtil.dicAgentDeviceList.ContainsKey(DSConstantArea.EnvrmDeviceKey))
                    {
                        DSUtil.dicAgentDeviceList[DSConstantArea.EnvrmDeviceKey].IsDefault = true;
                    }
                }

                // A job run without a step id may only proceed on the master device. On any other
                // device, a warning is logged and ETLExit is requested with code 52.
                if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active) && string.IsNullOrEmpty(RefreshControl.Job_ID_Step)
                    && DSConstantArea.EnvrmDeviceKey != DSUtil.MasterDevicePK)
                {
                    Default.DSUtilLog("Warning: This device(" + DSConstantArea.EnvrmFullNam +
                                    ") is not enabled to perform this process. Check the list of devices and their privileges.", "",
                                    DSConstantArea.ETLExecutableName, 1, true, false, false, false,0,0);
                    Default.ETLExit(0, 52);
                }
                if (DSLog.bDebug_on)
                {
                    Default.DSUtilLog($"ETL+ Turned on the debug engine Level({DSConstantArea.Active_Debug_Level}).", "", DSConstantArea.ETLExecutableName,
                                80, true, DSLog.bDebug_on, false, false, 0, 0);
                }

                // Reports the milliseconds elapsed since startTime, formatted with no decimals.
                DSSocket.LineTracker($@"       Load Entity Metadata  
                                                                        {DateTime.Now.Subtract(startTime).TotalMilliseconds:0}ms", DSToolkitBase.LineNumber(), false);
            }
            // This also covers type 1 and the "log" path, where the earlier loads were skipped.
            if (DSUtil.dicAgentDeviceList.Count == 0)
            {
                Default.GetAgentDevice();
            }

            // Rebuilds the footnote that was cleared at the start, whatever the type.
            Default.DSGetInterface_footnote();
        }

        #endregion
    }
}
