/*
 * Runs one refresh pass of the ETL process and prepares the device and agent context it runs
 * under. RefreshProcess opens the master warehouse connection, logs a start banner, and claims
 * this run's DealingRequest row by writing an in-progress code and its own process ID. It then
 * makes sure a warehouse connection string exists through ActivateDataWarehouse, runs
 * RefreshControl.RefreshTableAsync, executes pending, direct and closing warehouse commands, and
 * finally closes the socket and the master connection. SetAgentDevice and SetAgent write data
 * source and agent rows in the metadata database while the watchdog timer is paused.
 * ConfigureEnvironmentDevice and GetAgentDevice each fill the shared agent device dictionary once,
 * pick the master agent and hand it to the warehouse connector; they differ in the setup calls
 * they make and in how they react to failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Windows.Forms;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;

using ds.tools.lib;

using Microsoft.Data.SqlClient;



namespace EvveRo
{
    public static partial class Default
    {                        
        /// <summary>
        //  ETL  Process
        /// </summary>
        public static void RefreshProcess()
        {
            // The "[RL n]" tag holds the source line number from DSToolkitBase.LineNumber, which
            // pairs this entry with the closing "End" entry written at the end of the method.
            DSUtilLog("   Refresh Process [RL " + DSToolkitBase.LineNumber().ToString() + "]", "_", DSConstantArea.ETLExecutableName, 39, DSLog.bDebug_on, DSLog.bDebug_on, false, false, 0, 0);

            // Opens a master connection only when none exists, so one opened earlier is reused;
            // CloseMasterConnection at the end of this method closes it either way.
            if (DSDataWarehouse.Master_SqlConnection == null)
                DatabaseObjects.MainConnector.DataWarehouse.OpenMasterConnection();

            #region REFRESH START
            // The start banner is considered only when no forced run ID is set.
            if (string.IsNullOrEmpty(DSInstanceControl.RunIDInstance_Force))
            {
                // The first SELECT returns 1 when a job-type result row exists for this
                // ProcessRunID, and the UNION SELECT 0 makes sure the query returns a row even
                // when none matches. The values are formatted straight into the text.
                var ProcessRunID_check = string.Format(@"
                    SELECT 1 FROM {0} (NOLOCK) WHERE  
                             ProcessRunID = {1}  And 
                             ResultType = {2} 
                    UNION 
                    SELECT 0", vMetaDataSystem_zLog_ETLName, DSInstanceControl.DSProcessRunID, (int)Resutl_Type.job);

                // int.Parse throws on a non-numeric entity key, and this code sits outside any try
                // block, so such an exception leaves the method before the queue row is claimed.
                var commands_paramns = new SqlParameter[] 
                { 
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(DSSecurity.User_Select_Entity_Key) },
                    new SqlParameter("@RefreshRunID", SqlDbType.NChar, 50) { Value = DSInstanceControl.RunIDInstance_Force },
                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID }
                };

                // The banner is logged only when no job step ID is set, and then only when the
                // check below returns 0, meaning no job result is recorded for the run yet.
                if (string.IsNullOrEmpty(RefreshControl.Job_ID_Step))
                {
                    // The Replace collapses the gap an empty item leaves, e.g. "A, " + "" + ", B"
                    // gives "A, , B", which becomes "A, B".
                    if (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(ProcessRunID_check, commands_paramns) == 0)
                        DSUtilLog("             REFRESH START: " + (DSConstantArea.ETLExecutableName + ", " + DSinfo_SRVNAME + ", " + DSinfo_DBNAME + ", " + DSinfo_PJTNAME + ", " + GetRunningFrameworkVersion() + ", " + gAppCnstETLVerFull + ".").Replace(", ,", ","), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                }
            }
            #endregion            

            // Claims the queue row. ReturnCode becomes InProgress and Executor_PID gets this
            // process's ID, but only on rows of this run that are still unclaimed (Executor_PID
            // null) and whose code is null or below InProgress. A second executor that finds
            // Executor_PID already set updates nothing.
            var metaDataSystem_ProcessQueue = string.Format(@"
                        Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) SET [ReturnCode] = {0},Executor_PID = @Executor_PID,[UpdatedAt] = Getdate() 
                            From [DealingRequest] 
                                WHERE ProcessRunID = {1} AND 
                                        Executor_PID IS NULL AND
                                    (ReturnCode IS NULL OR ReturnCode < {2});", (int)ETL_Status.InProgress, DSInstanceControl.DSProcessRunID, (int)ETL_Status.InProgress);

            // @Executor_PID comes from EnvrmProcessID parsed as an int, and the UPDATE above
            // refers to it by name.
            var commandSqlParameters = new SqlParameter[]
            {
                new SqlParameter("@Entity_Instance", SqlDbType.NVarChar, 50) { Value = DSInstanceControl.RunIDInstance_Old.Trim() },
                new SqlParameter("@Executor_PID", SqlDbType.Int) { Value = int.Parse(DSConstantArea.EnvrmProcessID) }
            };

            // Runs with the metadata connector's own timeout, logging and retry settings.
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(metaDataSystem_ProcessQueue, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, commandSqlParameters);

            // Returning here, after the claim and before any warehouse work, skips the teardown at
            // the end of the method, so the socket and master connection stay open.
            if (RefreshControl.IsAbortProcess())
                return;

            try
            {
                // A missing server name triggers activation, which rebuilds the connection string
                // from the stored settings.
                if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                    ActivateDataWarehouse();

                // A second activation is tried when the string is still empty after the first
                // check.
                if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                    ActivateDataWarehouse();
                
                // An empty string at this point means no warehouse could be determined. Error 6060
                // is recorded and the method returns without the final teardown.
                if (string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
                {
                    RefreshControl.SetMessageResult("[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!");
                    return;
                }
            }
            catch(Exception ex)
            {
                // Exceptions thrown during activation store the same 6060 message with the
                // exception details and log it.
                RefreshControl.SetMessageResult("[DS ERROR: 6060] - Initialization failed, Entity(" + vEntity_Key + ") Indeterminate DataWarehouse!", false, GetExceptionInformation(ex));
                DSUtilLog(RefreshControl.ComandResult, GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                return;
            }

            try
            {
                try
                {
                    // A cancellation and any other refresh failure are logged under separate codes
                    // (777X, 777B) and are not rethrown, so the control, direct and close steps
                    // below still run.
                    RefreshControl.RefreshTableAsync();                    
                }
                catch (OperationCanceledException oex)
                {
                    DSUtilLog("[DS ERROR: 777X] - " + oex.Message, GetExceptionInformation(oex).ToString(), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                }
                catch (Exception exr)
                {
                    DSUtilLog("[DS ERROR: 777B] - " + exr.Message, GetExceptionInformation(exr), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                }

                // Runs whatever the outcome of the refresh above.
                RefreshControl.ReleaseAccess_Allowed();

                #region [ CONTROL ERROR ]
                // Any command text left on the master command is executed here. A failure merges
                // the execution error into the result and is then classified by its message.
                if (DSDataWarehouse.Master_SqlCommand != null && DSDataWarehouse.Master_SqlCommand.CommandText != "")
                {
                    if (!DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                    {
                        RefreshControl.MergeMessageResult(RefreshControl.Execute_Return_Error);

                        // A message that mentions both "definition" and "column", compared in
                        // lower case, counts as a table construction failure in the warehouse and
                        // marks the run to abort.
                        if (RefreshControl.ComandResult.ToLower().Contains("definition") && RefreshControl.ComandResult.ToLower().Contains("column"))
                        {
                            // Example: a line skip followed by "Table X..." becomes the line skip
                            // followed by "Construct failure on table in data warehouse. Table
                            // X...", with the contact text added at the end.
                            RefreshControl.SetMessageResult(RefreshControl.ComandResult.Replace(DSConstantArea.gAppCstLineSkip + "T", DSConstantArea.gAppCstLineSkip + "Construct failure on table in data warehouse. T") + "Contact support@vendor.example for assistance.", RefreshControl.ComandAbort);
                            DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, false);

                            // Clearing the text keeps the close step from running the failing
                            // statement again when no close command is set.
                            DSDataWarehouse.Master_SqlCommand.CommandText = string.Empty;
                        }
                        else if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure)
                        {
                            // Error 0901 is reported once. Setting ConnectionFailure stops the
                            // direct command below and the repeat report of 0903 in the close
                            // step.
                            RefreshControl.SetMessageResult("[DS ERROR : 0901] " + DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect);
                            DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, false);

                            DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure = true;
                        }
                    }
                }
                #endregion

                #region [ CONTROL - INTERFACE ]
                // The direct command runs only while the connection is not flagged as failed, and
                // its text first passes through DSDualBracket.
                if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure && !string.IsNullOrEmpty(DatabaseObjects.MainConnector.DataWarehouse.Direct_Command)) 
                {
                    DSDataWarehouse.Master_SqlCommand.CommandText = DSDualBracket(DatabaseObjects.MainConnector.DataWarehouse.Direct_Command, false);
                    if (!DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                    {
                        // On failure error 8803a is merged into the result; on success the
                        // accumulated result is cleared.
                        RefreshControl.MergeMessageResult("[DS ERROR : 8803a] - " + DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect);
                    }
                    else
                        RefreshControl.ClearResult();

                    // Reset so the direct command runs only once.
                    DatabaseObjects.MainConnector.DataWarehouse.Direct_Command = "";
                }
                #endregion

                DSUtilLog("      Writing log", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

                #region Close Log
                // A set close command replaces the text. Otherwise the text already on the master
                // command is executed, which may be an empty string after the cleanup above.
                if (RefreshControl.RefreshCloseCommand != "") DSDataWarehouse.Master_SqlCommand.CommandText = RefreshControl.RefreshCloseCommand;

                if (DSDataWarehouse.Master_SqlCommand != null)
                {
                    // A failed close adds error 0903 only when no connection failure has been
                    // flagged yet, and then sets the flag.
                    if (!DatabaseObjects.MainConnector.DataWarehouse.Execute(DSDataWarehouse.Master_SqlCommand, DSToolkitBase.LineNumber()))
                    {
                        RefreshControl.MergeMessageResult(RefreshControl.Execute_Return_Error);
                        if (!DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure)
                        {
                            RefreshControl.SetMessageResult("[DS ERROR : 0903] " + DatabaseObjects.MainConnector.DataWarehouse.Message_Unable_Connect);
                            DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, true, false);

                            DatabaseObjects.MainConnector.DataWarehouse.ConnectionFailure = true;
                        }
                    }
                }
                #endregion

                if (DSLog.bDebug_on && RefreshControl.ComandResult != "")
                    DSDebugMode(RefreshControl.ComandResult);
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged as 8803. The teardown after this
                // block still runs.
                DSUtilLog("Refresh Process[DS ERROR: 8803] " + DSConstantArea.gAppCstLineSkip + ex.Message, GetExceptionInformation(ex).ToString(), DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                if (DSLog.bDebug_on)
                    DSDebugMode("Refresh Process [DS ERROR : 8803] " + DSConstantArea.gAppCstLineSkip + ex.Message);
            }

            // Close Object Control Socket Connection
            DSSocket.CloseObjectControl();
            DSTskbrLGMode = -1;

            if (DSLog.bDebug_on)
                DSDebugMode("   End  [RL " + DSToolkitBase.LineNumber().ToString() + "]");

            if (DSLog.bDebug_on && RefreshControl.ComandResult != "")
                DSDebugMode(RefreshControl.ComandResult);

            DSUtilLog("   End  [RL " + DSToolkitBase.LineNumber().ToString() + "]", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

            // The final result is logged whenever it is not empty, whether or not debug mode is
            // on.
            if (!string.IsNullOrEmpty(RefreshControl.ComandResult))
                DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on);

            // Mail is refreshed only while a job key is active. The key is then cleared, so a
            // later pass does not send it again.
            if (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active))
            {
                DSMail.Refresh();
            }

            RefreshControl.Job_Key_Active = string.Empty;
            // Closes the master connection that was opened or reused at the start.
            DatabaseObjects.MainConnector.DataWarehouse.CloseMasterConnection();
        }

        public static void ActivateDataWarehouse()
        {
            try
            {
                // Clears the string and data source entry 1 first, so a failure further down
                // leaves an empty string. RefreshProcess reports that as error 6060.
                DSDataWarehouse.ConnectionStrings = string.Empty;
                dicDataSource.Remove(1);

                // The resolved schema name is stored both on the warehouse settings and in the
                // environment constants.
                var defaultSchemaName = DSDataWarehouse.DSWhatIsMySchemaName(DSDataWarehouse.Schema_BaseName);                
                DSDataWarehouse.DefaultSchemaName_Out = defaultSchemaName;

                DSConstantArea.EnvrmDSDWShm = defaultSchemaName;

                // With no warehouse key, the user's key is used, or "1" when that is empty too.
                // SetDataWarehouse then loads the settings for the chosen key.
                if (string.IsNullOrEmpty(DSDataWarehouse.Key))
                {
                    if (string.IsNullOrEmpty(vUser_DataWarehouse_Key)) 
                        vUser_DataWarehouse_Key = "1"; // Data default

                    DSDataWarehouse.Key = vUser_DataWarehouse_Key;

                    SetDataWarehouse(DSDataWarehouse.Key);
                }

                // An explicit connection string that is not just whitespace wins. Otherwise the
                // string is built from the authentication type, server, database, user name and a
                // password stripped of quote marks.
                if (DSDataWarehouse.SqlConnString != null && DSDataWarehouse.SqlConnString.Trim() != string.Empty)
                {
                    DSDataWarehouse.ConnectionStrings = DSDataWarehouse.SqlConnString;
                }
                else
                {
                    DSDataWarehouse.ConnectionStrings =
                        SqlServerConnBuilder.GetConnectionSqlServer(
                            (SqlServerConnBuilder.SqlServerAutentication)DSDataWarehouse.AutenticationType,
                            DSDataWarehouse.ServerName.Trim(),
                            DSDataWarehouse.DBName.Trim(),
                            DSDataWarehouse.Username.Trim(),
                            DSUnQuotMarks(DSDataWarehouse.Password.Trim()),
                            DSDataWarehouse.SqlConnString);

                    // An empty server name throws away the built string, so callers see an empty
                    // string.
                    if (string.IsNullOrEmpty(DSDataWarehouse.ServerName))
                        DSDataWarehouse.ConnectionStrings = string.Empty;
                }

                // Copied onto the connector so its later commands use the new string.
                DatabaseObjects.MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                
                AssignVirtualDw(false);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. Callers find out through the empty
                // ConnectionStrings.
                DSUtilLog("Activate DataWarehouse: " + ex.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
            }
        }

        public static void SetAgentDevice(int dsKey)
        {
            try
            {
                // The watchdog is paused during the update and turned on again afterwards only if
                // it was on before.
                var watchDogWasEnabled = DSInstanceControl.WatchDog_Enabled;
                if (watchDogWasEnabled)
                    DSTimers.AsyncUICntrlUserWatchDog_Off();

                // The device name comes from the data source entry for dsKey, and the agent key is
                // looked up from that name.
                var deviceFullName = dicDataSource[dsKey].vDataSource_DeviceFullName;
                
                var agentDevice_Key = DSUtil.DSGetAgentKeybyName(deviceFullName);
                
                // Writes the device name and agent key onto the DataSource row using parameters.
                var metaDataSystemUpdate = "UPDATE [DataSource]  SET [DeviceFullName] = @DeviceFullName, AgentDevice_Key = @AgentDevice_Key WHERE [DataSource_key] = @DataSource_key;";

                var commands_paramns = new SqlParameter[] 
                {
                    new SqlParameter("@DataSource_key", SqlDbType.Int) { Value = dsKey },
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agentDevice_Key },
                    new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200) { Value = deviceFullName }
                };

                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(metaDataSystemUpdate, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, commands_paramns); 

                // The log entry names the user, the data source key and the new device, written as
                // "name.agentKey".
                DSUtilLog(string.Format("{0},DataSource Key({1}) - change the default device to {2}.{3}", DSSecurity.User_UserName, dsKey, deviceFullName, agentDevice_Key), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                if (watchDogWasEnabled)
                    DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch { }
        }

        public static void SetAgent(string deviceName)
        {
            // Captured before the try block so the finally block can turn the watchdog back on
            // even when the insert fails.
            var watchDogWasEnabled = DSInstanceControl.WatchDog_Enabled;
            try
            {
                if (watchDogWasEnabled)
                    DSTimers.AsyncUICntrlUserWatchDog_Off();

                            #region Activation of the local Agent on this entity
                // Runs only when an entity key is set. The NOT EXISTS guard means repeated calls
                // for the same entity and device add no second row. A null EntityID or device name
                // is sent as an empty string, and new rows start with RemoteAccess, Status and
                // Enabled set to 1.
                if (!string.IsNullOrEmpty(vEntity_Key))
                {
                    var agentParameters = new SqlParameter[]
                    {
                        new SqlParameter("@Entity_Key", vEntity_Key),
                        new SqlParameter("@EntityID", (object)vEntity_EntityID ?? string.Empty),
                        new SqlParameter("@DeviceName", deviceName ?? string.Empty)
                    };

                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(@"-- Activation of the local Agent on this entity
                    If Not Exists(Select 1 from [Agent] WITH (NOLOCK) where [Entity_Key] = @Entity_Key and [DeviceName] = @DeviceName) 
                    INSERT INTO [Agent] ([Entity_Key],[EntityID],[DeviceName],[RemoteAccess],[Status],[Enabled])  VALUES(@Entity_Key, @EntityID, @DeviceName, 1, 1, 1)"
                    , DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, agentParameters);
                }
                            #endregion                
            }
            catch 
            {
                // Any failure is logged with the line number and is not rethrown.
                DSUtilLog(string.Format(" [DS ERROR : {0} ] SetAgent - Error when try to insert Agent.", DSToolkitBase.LineNumber()), "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            finally
            {
                if (watchDogWasEnabled)
                    DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }

        public static void ConfigureEnvironmentDevice()
        {
            #region [ WMI ]
            try
            {
                // Runs once per process, since a filled shared device list means setup has already
                // been done.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count > 0) return;

                if (ds.tools.lib.DSLog.bDebug_on)
                    DSUtilLog("ETL+ Determining the devices.", "", "Administrator login PelvoTor", 80, true, ds.tools.lib.DSLog.bDebug_on, ds.tools.lib.DSLog.bDebug_on);

                #endregion [ WMI ]                

                var deviceFullName = ds.tools.lib.DSUtil.DSDeviceFullName();
                // The user key defaults to 0 when empty. A non-numeric value makes int.Parse
                // throw, and the outer catch logs it.
                var deviceUserKey = !string.IsNullOrEmpty(vUser_Key) ? int.Parse(vUser_Key) : 0;

                var currentDeviceAgentKey = 0;
                bool shouldApplyDefaultConfig = true;

                // Returns the agent key for this device and whether the default configuration
                // should be applied. A key of 0 counts as a failed insert or update.
                RecoverAgentKeyForCurrentDevice(deviceFullName, deviceUserKey, out currentDeviceAgentKey, out shouldApplyDefaultConfig);
                
                if (currentDeviceAgentKey == 0)
                    throw new Exception("Error when insert or update AgenteDevice");

                // User grants and the entity agent are set up before the device dictionary is
                // loaded from the metadata connection.
                GrantEntityUserExists(deviceUserKey);
                NormalizeEntityAgent(currentDeviceAgentKey);

                #region Fill dic EntityAgents, and get Serece Version

                // The entity key is sent as 0 when none is set.
                var dicAgentDevicesResult = ds.tools.lib.DSWindowsDevice.PopulateDeviceDictionary(string.IsNullOrEmpty(vEntity_Key) ? 0 : int.Parse(vEntity_Key), DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings);

                try
                {
                    // A null or empty dictionary counts as an error. Any exception in this block
                    // is logged and then ends the process through ETLExit(0, 42).
                    if (IsDeviceDictionaryNullOrEmpty(dicAgentDevicesResult))
                        throw new Exception("Error in dictionary Devices to " + deviceFullName);

                    // The service version comes from this device's entry when it exists. Otherwise
                    // it is always reset to the ETL version.
                    if (dicAgentDevicesResult.ContainsKey(currentDeviceAgentKey))
                        DSConstantArea.ServiceVersion = dicAgentDevicesResult[currentDeviceAgentKey].ServiceVersion; // Version Target
                    else
                        DSConstantArea.ServiceVersion = DSConstantArea.ETLVersion;

                    InsertDefaultMasterAgentInDictionaryDevice(deviceUserKey, dicAgentDevicesResult);
                }
                catch (Exception ex)
                {
                    DSUtilLog(ex.Message ?? "", GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, DSConstantArea.IsActiveInterface);

                    ETLExit(0, 42);
                }

                #endregion Fill dic EntityAgents, and get Serece Version

                // The dictionary is published to the shared list before normalizing, which reads
                // the device context.
                ds.tools.lib.DSUtil.dicAgentDeviceList = dicAgentDevicesResult;
                NormalizeEnvironmentDevice(deviceFullName, deviceUserKey, currentDeviceAgentKey, shouldApplyDefaultConfig);

                // With an empty list, the process exits with 43 only when no interface is active.
                // With an interface active it carries on.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count == 0)
                {
                    DSUtilLog(string.Format(" [DS ERROR : {0}] GetAgentDevice - No Agent Device found.", DSToolkitBase.LineNumber()), "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                    if (!DSConstantArea.IsActiveInterface)
                        ETLExit(0, 43);
                }

                // The argument is true only when an interface is active and the entity runs
                // locally.
                ds.tools.lib.DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && vEntity_LocalExecution);

                // The chosen master device's key and name are passed to the warehouse connector as
                // its writing device.
                DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK = ds.tools.lib.DSUtil.MasterDevicePK;
                DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName = ds.tools.lib.DSUtil.MasterDeviceName;
            }
            catch (Exception ex)
            {
                // Critical errors are logged only, and the process is not ended here.
                DSUtilLog(string.Format(" [DS ERROR : {0}] GetAgentDevice - Critical Error.", DSToolkitBase.LineNumber()), GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
        }

        public static void GetAgentDevice()
        {
            #region WMI
            try
            {
                // Uses the same once-per-process guard as ConfigureEnvironmentDevice. Unlike that
                // method, it does not call GrantEntityUserExists or NormalizeEntityAgent.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count > 0) return;

                if (ds.tools.lib.DSLog.bDebug_on)
                    DSUtilLog("ETL+ Determining the devices.", "", "Administrator login PelvoTor", 80, true, ds.tools.lib.DSLog.bDebug_on, ds.tools.lib.DSLog.bDebug_on);

                #endregion [ WMI ]

                var deviceFullName = ds.tools.lib.DSUtil.DSDeviceFullName();
                var deviceUserKey = !string.IsNullOrEmpty(vUser_Key) ? int.Parse(vUser_Key) : 0;                
                var currentDeviceAgentKey = 0;
                bool shouldApplyDefaultConfig = true;

                // A key of 0 throws, and the outer catch logs the exception as a critical error.
                RecoverAgentKeyForCurrentDevice(deviceFullName, deviceUserKey, out currentDeviceAgentKey, out shouldApplyDefaultConfig);

                if (currentDeviceAgentKey == 0)
                    throw new Exception("Error when insert or update AgenteDevice");
                #region Fill dic EntityAgents, and get Serece Version

                var dicAgentDevicesResult = ds.tools.lib.DSWindowsDevice.PopulateDeviceDictionary(string.IsNullOrEmpty(vEntity_Key) ? 0 : int.Parse(vEntity_Key), DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings);

                try
                {
                    if (IsDeviceDictionaryNullOrEmpty(dicAgentDevicesResult))
                        throw new Exception("Error in dictionary Devices to " + deviceFullName);

                    // When this device has no entry, an existing service version is kept and the
                    // ETL version is used only if none is set yet.
                    if (dicAgentDevicesResult.ContainsKey(currentDeviceAgentKey))
                        DSConstantArea.ServiceVersion = dicAgentDevicesResult[currentDeviceAgentKey].ServiceVersion; // Version Target
                    else if (string.IsNullOrEmpty(DSConstantArea.ServiceVersion))
                        DSConstantArea.ServiceVersion = DSConstantArea.ETLVersion;

                    InsertDefaultMasterAgentInDictionaryDevice(deviceUserKey, dicAgentDevicesResult);
                }
                catch (Exception ex)
                {
                    // Errors are logged with code 6568 and the method carries on instead of
                    // exiting.
                    DSUtilLog(string.Format("[DS ERROR : 6568,{0}]{1}", DSToolkitBase.LineNumber(), ex.Message), GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, DSConstantArea.IsActiveInterface);
                }

                #endregion Fill dic EntityAgents, and get Serece Version

                // Stored even when the list failed above, unless it is null. An empty list is handled just below.
                if (dicAgentDevicesResult != null)
                    ds.tools.lib.DSUtil.dicAgentDeviceList = dicAgentDevicesResult;

                // Normalization is skipped only in DSADMMODE when the default configuration should
                // not be applied.
                if (shouldApplyDefaultConfig || !DSADMMODE)
                    NormalizeEnvironmentDevice(deviceFullName, deviceUserKey, currentDeviceAgentKey, shouldApplyDefaultConfig);

                // An empty list exits with 44 only when no interface is active.
                if (ds.tools.lib.DSUtil.dicAgentDeviceList.Count == 0)
                {
                    DSUtilLog(string.Format(" [DS ERROR : 6568,{0}] GetAgentDevice - No Agent Device found.", DSToolkitBase.LineNumber()), "", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                    if (!DSConstantArea.IsActiveInterface)
                        ETLExit(0, 44);
                }

                ds.tools.lib.DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && vEntity_LocalExecution);

                DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK = ds.tools.lib.DSUtil.MasterDevicePK;
                DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName = ds.tools.lib.DSUtil.MasterDeviceName;
            }
            catch (Exception ex)
            {
                DSUtilLog(string.Format(" [DS ERROR : {0}] GetAgentDevice - Critical Error.", DSToolkitBase.LineNumber()), GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }

            // Sits outside the try block, so the completion message is logged in debug mode even
            // after a critical error.
            if (ds.tools.lib.DSLog.bDebug_on)
                DSUtilLog("ETL+ Devices determined.", "", "Administrator login PelvoTor", 80, true, ds.tools.lib.DSLog.bDebug_on, ds.tools.lib.DSLog.bDebug_on);
        }

    }
}
