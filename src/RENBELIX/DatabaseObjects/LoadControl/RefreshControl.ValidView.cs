/*
 * Runs one entry of DicRefreshSteps, chosen by its position, either by handing it to another
 * process or by loading it directly. When the statement's resolved device is a remote agent, the
 * step is batched with the following steps that share its object type and agent. Their
 * zLog_ObjectStats rows are reset, the run is started on the agent through DSSocket, and
 * MonitorStackControl is polled until nothing is outstanding. On the local device in async mode,
 * separate instances are launched through DealingProtocol rows and StartDsInstance, limited by
 * DefaultAsyncThreadLimit. Otherwise RefreshTable is tried up to four times, with mapping flags
 * adjusted between tries from ComandResult, and the outcome is written to DSTaskbarItem and
 * RefreshReturnStatus.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;


namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Returns true after a successful direct load, for a structural-inspection skip, and for a
        /// delegated batch that leaves RefreshReturnStatus above zero. It returns false for frozen,
        /// already-launched or cancelled steps and for failed loads. Below, RefreshReturnStatus is
        /// set to 2 for success and to -1 for failure, and DSTaskbarItem receives the status line
        /// shown for the step.
        /// </summary>
        private static bool ToDoValidView(int IndxDicStep, ref int RefreshReturnStatus, ref string DSTaskbarItem)
        {
            // tgStatus holds the result of RefreshTable. The finally block turns a true value into
            // RefreshReturnStatus 2, and it stays false on every path that never reaches the load.
            bool tgStatus = false;
            DSRefeshsteps DSRefeshSteps;
            DSStatement DSStatement;
            DSDatasource DSDatasource;
            KeyValuePair<int, DSRefeshsteps> DicStepByIndex;

            // ElementAt walks the dictionary in enumeration order, so IndxDicStep is a position,
            // not a key. This read and the two dictionary lookups after it sit outside the try, so
            // an index past the end or a missing statement or data source key throws straight to
            // the caller, and the release in finally never runs.
            DicStepByIndex = DicRefreshSteps.ElementAt(IndxDicStep);
            DSRefeshSteps = DicStepByIndex.Value;
            DSStatement = Default.dicStatement[DSRefeshSteps.ObjectID];
            DSDatasource = Default.dicDataSource[DSStatement.vStatement_DataSource_Key];
            // Maps each object ID started elsewhere, as a string, to the time it was added. The
            // waiting loops below keep calling MonitorStackControl until this dictionary is empty.
            Dictionary<string, DateTime> dicActiveRunID_Items; 
            // Holds read-type steps that were folded into another step's command line. It is
            // drained separately after the main launch loop.
            Dictionary<string, DateTime> LoadDicActiveRunID_Items; 
            // These are read again after SetDeviceStep, because that call may fill in the device
            // of a step that had none.
            string DeviceName = DSRefeshSteps.Device;
            int AgentDevice_Key = DSRefeshSteps.DeviceKey;

            try
            {
                // Stops the line-counter timer before any work; it is stopped again after every
                // load attempt in the retry loop.
                DSTimers.RefreshUpdatedLineCounter.Stop();
                // In structural-inspection mode, a statement whose data source belongs to another
                // agent device is not inspected here. The method returns true with a message, and
                // the finally block still marks the step and releases its access.
                if (StructuralInspector && (!Default.IsDeviceHere(DSDatasource.vDataSource_AgentDevice_Key, true)))
                {
                    SetMessageResult("The object " + DSStatement.vStatement_Name_Statement + " is not available on this device; please check its corresponding allocation.", true);
                    return true;
                }

                // Job type and work load type are reset to "0" before any early return, so every
                // skip below leaves them at that value.
                Work_JobType = 0; 
                DSStatement.Work_LoadType = "0";
                // SenseMarker 2 is the mark set on steps already included in a batch that another
                // step launched, in the remote and async blocks below. Such a step only gives up
                // its access here and returns false.
                if (DSRefeshSteps.SenseMarker == 2) 
                {
                    ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates);
                    return false;
                }

                // SenseMarker goes back to 0 so that a value of 2 after the dispatch blocks means
                // this call launched the step itself.
                DSRefeshSteps.Obj_LoadType = DSStatement.vStatement_LoadType;
                DSRefeshSteps.SenseMarker = 0;
                // Declared here so that the retry loop can run as for (; Cycle < 4; ...) and so
                // that Cycle can be moved back inside that loop.
                int Cycle = 0;
                dicActiveRunID_Items = new Dictionary<string, DateTime>();
                LoadDicActiveRunID_Items = new Dictionary<string, DateTime>(); 
                // A frozen statement is never loaded. The message is merged into the shared
                // result, access is released and false is returned.
                if (DSStatement.Work_Ctrl_isFreeze == 1)
                {
                    MergeMessageResult("|| 8235 " + DSStatement.vStatement_Name_Statement + ", This table is frozen.", false);
                    ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates);
                    return false;
                }

                // A step with no device name, or with a device key of zero or less, gets its
                // device from SetDeviceStep.
                if (string.IsNullOrEmpty(DSRefeshSteps.Device) || DSRefeshSteps.DeviceKey <= 0)
                {
                    SetDeviceStep(ref DSRefeshSteps);
                }

                // *****************************************************************
                DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, DSDatasource.vDataSource_Out_Schema, DSStatement.TargetSchemaName);

                #region Async Mode...
                // DeviceProtocol holds the command line passed to a launched instance. Here it
                // stays empty and is only passed to the log calls.
                string DeviceProtocol = "";
                // Stays 0 until the agent protocol row is found. MonitorStackControl and
                // KillJobRemote receive whatever value it holds.
                int vAgentProtocolKey = 0;
                DeviceName = DSRefeshSteps.Device;
                AgentDevice_Key = DSRefeshSteps.DeviceKey;
                // A device key of -1 is replaced by the master device's key and name.
                if (AgentDevice_Key == -1)
                {
                    AgentDevice_Key = DSUtil.MasterDevicePK;
                    DeviceName = DSUtil.MasterDeviceName;
                }
                // Statements on data source key 1 always run on the data warehouse's writing
                // device, which overrides the step's own device.
                if (AgentDevice_Key != DataWarehouse.WritingDevicePK && DSStatement.vStatement_DataSource_Key == 1)
                {
                    AgentDevice_Key = DataWarehouse.WritingDevicePK;
                    DeviceName = DataWarehouse.WritingDeviceName;
                }

                // Comparing the resolved device with this environment's device key chooses the
                // branch: another device gets a remote hand-off, and this device either fans out
                // or loads the step itself.
                if (DSConstantArea.EnvrmDeviceKey != AgentDevice_Key)
                {
                    #region Skip remote Agent offline...

                    // The agent is pinged only when the data source is not already Connected. A
                    // reply resets the status to None, so the hand-off goes ahead even after a
                    // failed version check, which only logs a warning. No reply marks the source
                    // Unavailable, which skips the hand-off. The step then falls through to the
                    // common path, where the unavailable source is reported.
                    if (DSDatasource.vDataSource_Status != DataSourceStatus.Connected)
                    {
                        if (DSSocket.RPingAgent(AgentDevice_Key))
                        {
                            if (!DSUtil.isETLandServiceVersionEqual(AgentDevice_Key, DSConstantArea.ETLVersion))
                            {
                                Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({DeviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", DeviceProtocol, DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);
                            }
                            DSDatasource.vDataSource_Status = DataSourceStatus.None;
                        }
                        else
                        {
                            DSDatasource.vDataSource_Status = DataSourceStatus.Unavailable;
                            MergeMessageResult($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({DeviceName}) offline.", false);
                        }
                    }
                    // ActiveRunID starts with this step's own object ID, and later IDs are
                    // appended after semicolons. SenseMarker 2 records that this call is handing
                    // the step off.
                    if (DSDatasource.vDataSource_Status != DataSourceStatus.Unavailable)
                    {
                        var vDataSourceKey = Default.dicDataSource[DSStatement.vStatement_DataSource_Key].vDataSource_Key;
                        string ActiveRunID = DSRefeshSteps.ObjectID.ToString();
                        dicActiveRunID_Items.Add($"{DSRefeshSteps.ObjectID}", DateTime.Now);
                        DSRefeshSteps.SenseMarker = 2;

                        // TotalTables counts the current step as 1. Followers are only scanned
                        // when the very next step has the same ObjectType.
                        int TotalTables = 1;
                        int nxtIndex = IndxDicStep + 1;
                        if (nxtIndex < DicRefreshSteps.Count)
                        {
                            DicStepByIndex = DicRefreshSteps.ElementAt(nxtIndex);
                            DSRefeshsteps DSRtStep = DicStepByIndex.Value;
                            if (DSRefeshSteps.ObjectType == DSRtStep.ObjectType)
                            {
                                // Following steps join the batch while they keep the same
                                // ObjectType and their data source sits on the same agent device
                                // as the current one. The first step that differs ends the batch.
                                for (int AsynIndex = nxtIndex; AsynIndex < DicRefreshSteps.Count; AsynIndex++)
                                {
                                    DicStepByIndex = DicRefreshSteps.ElementAt(AsynIndex);
                                    DSRefeshsteps dr = DicStepByIndex.Value;
                                    if (DSRefeshSteps.ObjectType != dr.ObjectType || DSDatasource.vDataSource_AgentDevice_Key != Default.dicDataSource[Default.dicStatement[dr.ObjectID].vStatement_DataSource_Key].vDataSource_AgentDevice_Key)
                                    {
                                        break;
                                    }

                                    // Each follower is added to the ID list and to the tracked
                                    // dictionary, marked with SenseMarker 2, and given the
                                    // transfer note in Ret_MSNError. Dictionary.Add throws on an
                                    // object ID already tracked, and that ends in the outer catch.
                                    ActiveRunID += $";{dr.ObjectID}";
                                    dr.SenseMarker = 2;
                                    TotalTables++;
                                    dicActiveRunID_Items.Add($"{dr.ObjectID}", DateTime.Now);
                                    dr.SenseMarker = 2;
                                    dr.Ret_MSNError = $"Transferring execution control {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to Device {DeviceName}({AgentDevice_Key})";
                                    // The loop stops once the count passes 20, so one hand-off
                                    // carries at most 21 IDs. For example, current ID 12 plus 20
                                    // followers gives TotalTables 21 and ends the scan.
                                    if (TotalTables > 20)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(ActiveRunID))
                        {
                            #region Reuse Virtual Process...
                            // Before the agent starts, the batch's zLog_ObjectStats rows for this
                            // process run and object type 7 are reset to status 1 and step 1, with
                            // all timings and row counts cleared. Rows are further limited by the
                            // condition that NotInErrorStatus() returns. The IN list swaps
                            // semicolons for commas, so "12;15" becomes "12,15".
                            MetaDataSystem.ExecuteNonQuery($@"
                                         UPDATE [dbo].[zLog_ObjectStats]
                                            SET [Status] = 1
	                                           ,[Step] = 1
                                               ,[DTBegin] = null
                                               ,[DTSPrepare] = null
                                               ,[DTSLoad] = null
                                               ,[DTSAdequacy] = null
                                               ,[DTSTransformation] = null
                                               ,[DTSProcessed] = null
                                               ,[DTEnd] = null
                                               ,[RecCount] = null
                                               ,[RowsBefore] = null
                                               ,[RowsDeleted] = null
                                               ,[RowsUpdated] = null
                                               ,[RowsKept] = null
                                               ,[RowsInserted] = null
                                               ,[RowsAfter] = null
                                               ,[RefreshCriteria] = null
                                                where  ProcessRunID = {DSInstanceControl.DSProcessRunID} and
                                                         [ObjectType] = 7 And
                                                         [ObjectID] IN ({ActiveRunID.Replace(";", ",")}) And
                                                         {NotInErrorStatus()} ;",
                                  MetaDataSystem.SQLCommandTimeoutSeconds,
                                  MetaDataSystem.LogOn,
                                  MetaDataSystem.RetryCommand_On);

                            string RemoteLoad;
                            // Builds the agent's command line from the ID list. For example, IDs
                            // "12;15" with async mode on and a limit of 4 give " -ls 12;15  -async
                            // 4"; without async mode only " -ls 12;15 " remains.
                            RemoteLoad = $" -ls {ActiveRunID} {(DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "")}";
                            if (!string.IsNullOrEmpty(Job_Key_Active))
                            {
                                // An active job key is inserted before -ls. For example, job "5"
                                // turns the example above into " -js 5 -ls 12;15  -async 4".
                                RemoteLoad = RemoteLoad.Replace(" -ls", " -js " + Job_Key_Active + " -ls");
                            }
                            // A positive RefreshTypeLoadJob is written as a prefix on the first
                            // ID, for example " -ls 3:12;15". The step is skipped when the command
                            // already contains a colon.
                            if (RefreshTypeLoadJob > 0 && !RemoteLoad.Contains(":"))
                            {
                                RemoteLoad = RemoteLoad.Replace(" -ls ", $" -ls {RefreshTypeLoadJob}:");
                            }
                            if (DSLog.bForceWriteLocalFile)
                            {
                                // With forced local-file logging, the device key and an "R" marker
                                // followed by the current line value are put in front of the
                                // command.
                                RemoteLoad = $"-dk {AgentDevice_Key} R{DSToolkitBase.LineNumber()} {RemoteLoad}";
                            }
                            // Only one tracker flag is added, and the detailed one wins over the
                            // plain one. Contains(" -dt") also matches " -dtd", so neither is
                            // added twice. The -dl flag is added independently.
                            if (DSLog.TrackerDet && !RemoteLoad.Contains(" -dt"))
                            {
                                RemoteLoad += " -dtd";
                            }
                            else if (DSLog.Tracker && !RemoteLoad.Contains(" -dt"))
                            {
                                RemoteLoad += " -dt";
                            }
                            if (DSLog.Lockup && !RemoteLoad.Contains(" -dl"))
                            {
                                RemoteLoad += " -dl";
                            }
                            #region Start remote process...
                            // Starts the run on the agent with the built command and the entity
                            // argument. An empty job key is sent as 0, and a non-numeric key makes
                            // int.Parse throw into the outer catch.
                            DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, true, 1, 0, 8, 0,
                                                   18, string.IsNullOrEmpty(Job_Key_Active) ? 0 : int.Parse(Job_Key_Active), AgentDevice_Key, "", RemoteLoad, $"-e {Default.vEntity_EntityID}", "");

                            Default.DSUtilLog($"Transferring execution control {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to Device {DeviceName}({AgentDevice_Key})", DeviceProtocol, DSConstantArea.ETLExecutableName, 250, true, DSLog.bDebug_on);
                            #endregion
                            #endregion
                            #region Start Monitoring...
                            // Looks up the newest AgentProtocol_Key for this process run, the job
                            // key, object type 18 and the agent device. The key is then handed to
                            // every MonitorStackControl and KillJobRemote call in this branch.
                            if (vAgentProtocolKey == 0)
                            {
                                vAgentProtocolKey = MetaDataSystem.ExecuteScalar($@"
                                     SELECT top 1 [AgentProtocol_Key] FROM [AgentProtocol]  WITH (NOLOCK) 
                                            Where ProcessRunID = {DSInstanceControl.DSProcessRunID} and
							  		 		 ObjectID = {Job_Key_Active} and
									         ObjectType = 18 and
                                                  AgentDevice_Key  = {AgentDevice_Key} 
                                         Order by AgentProtocol_Key desc;");
                            }
                            #endregion

                            #region Monitoring Load...
                            DeviceProtocol = string.Empty;
                            // The version check is repeated after the start. A mismatch is logged
                            // but does not stop the monitoring.
                            if (!DSUtil.isETLandServiceVersionEqual(AgentDevice_Key, DSConstantArea.ETLVersion))
                            {
                                Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({DeviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", DeviceProtocol, DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);
                            }

                            // Each pass pings the agent before polling. The loop ends only when
                            // the dictionary is empty, either through MonitorStackControl or
                            // through the offline branch below.
                            while (dicActiveRunID_Items.Count > 0)
                            {
                                // When the agent stops answering, every outstanding object is
                                // reported through DSSocket.Update with an offline note. For a
                                // positive device key, KillJobRemote is called once per
                                // outstanding object. A warning is then merged and the dictionary
                                // is cleared, which ends the loop.
                                if (!DSSocket.RPingAgent(AgentDevice_Key))
                                {
                                    try
                                    {
                                        // The compound assignment appends the offline note to the
                                        // step's ObjectName as well as setting DSTaskbarItem.
                                        DSTaskbarItem = DSRefeshSteps.ObjectName += $"Remote process skip, Device({DeviceName}) offline.*3";
                                        foreach (KeyValuePair<string, DateTime> entrada in dicActiveRunID_Items.ToList())
                                        {
                                            string ObjectID = entrada.Key;
                                            DSSocket.Update(1, RefreshReturnStatus, ObjectID.ToString(), Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_ObjectType.ToString(),
                                                            Default.dicStatement[int.Parse(ObjectID.ToString())].vStatement_Name_Statement +
                                                                $" - Remote process skip, Device({DSDatasource.vDataSource_DeviceFullName}) offline.**");
                                            if (AgentDevice_Key > 0)
                                            {
                                                // Stack, about to drop your service...
                                                KillJobRemote(AgentDevice_Key, vAgentProtocolKey);
                                            }
                                        }

                                        MergeMessageResult($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({DeviceName}) offline.", false);
                                    }
                                    catch
                                    {
                                        // If the offline reporting throws, continue skips the
                                        // Clear and the poll. The next pass pings again with the
                                        // same outstanding items.
                                        continue;
                                    }
                                    dicActiveRunID_Items.Clear();
                                }
                                // MonitorStackControl receives the dictionary and the step by ref
                                // and returns the status text shown for the step.
                                DSTaskbarItem = MonitorStackControl(ref dicActiveRunID_Items, ref DSRefeshSteps, AgentDevice_Key, DeviceName, vAgentProtocolKey);
                            }

                            // Logged after the wait loop ends, once the dictionary is empty.
                            Default.DSUtilLog($"Regaining execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey})", "", DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);
                            #endregion
                        }
                    }
                    // SenseMarker 2 means this call handed the step off, so the direct load below
                    // is skipped and the result is whether RefreshReturnStatus ended above zero.
                    // If the agent was offline, the marker is still 0 and the step takes the
                    // direct path instead.
                    if (DSRefeshSteps.SenseMarker == 2)
                    {
                        ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates);
                        return RefreshReturnStatus > 0;
                    }
                    #endregion
                }
                else
                {
                    #region Load framework (passing commands)...
                    // The local fan-out runs only in async mode, only when at least one step
                    // follows, and only when the current data source is neither Read nor
                    // DriveRead. Otherwise the step is loaded directly below.
                    if (DSConstantArea.bAsyncMode 
                        && (IndxDicStep + 1) < DicRefreshSteps.Count
                        && (DSDatasource.vDataSource_TypeID != (int)eDataSourceProcess.Read && DSDatasource.vDataSource_TypeID != (int)eDataSourceProcess.DriveRead))
                    {
                        var vDataSourceKey = Default.dicDataSource[DSStatement.vStatement_DataSource_Key].vDataSource_Key;
                        string ActiveRunID = DSRefeshSteps.ObjectID.ToString();

                        // The walk starts at the current step itself, so it is launched the same
                        // way as the steps that follow. Clear_Garbage_Collector runs once per
                        // visited step.
                        for (int AsynIndex = IndxDicStep; AsynIndex < DicRefreshSteps.Count; AsynIndex++)
                        {
                            DicStepByIndex = DicRefreshSteps.ElementAt(AsynIndex);
                            DSRefeshsteps dr = DicStepByIndex.Value;
                            DSDatasource DSDts = Default.dicDataSource[Default.dicStatement[dr.ObjectID].vStatement_DataSource_Key];
                            Clear_Garbage_Collector();
                            // A step belongs to the current batch when it has the same ObjectType
                            // and the same isDW flag. A data warehouse step joins only while
                            // dicActiveRunID_Items is empty, so it is launched only when nothing
                            // else from this walk is being tracked.
                            bool SameOrigin = true;
                            if (DSRefeshSteps.ObjectType != dr.ObjectType)
                            {
                                SameOrigin = false;
                            }
                            if (DSDatasource.vDataSource_isDW != DSDts.vDataSource_isDW)
                            {
                                SameOrigin = false;
                            }
                            if (DSDts.vDataSource_isDW && dicActiveRunID_Items.Count > 0)
                            {
                                SameOrigin = false;
                            }
                            // Steps already launched, whether earlier in this walk or by an
                            // earlier call, are passed over.
                            if (SameOrigin && dr.SenseMarker == 2)
                            {
                                continue;
                            }

                            if (SameOrigin)
                            {
                                string LoadProcessBase;
                                // For Read or DriveRead sources, the following consecutive steps
                                // with the same ObjectType and data source key are folded into
                                // this step's -ls list. They are tracked in
                                // LoadDicActiveRunID_Items and marked 2, and AsynIndex jumps past
                                // them so the walk does not launch them again. For example, step
                                // 40 followed by 41 and 42 on the same source gives " -ls
                                // 40;41;42".
                                if (DSDts.vDataSource_TypeID == (int)eDataSourceProcess.Read || 
                                    DSDts.vDataSource_TypeID == (int)eDataSourceProcess.DriveRead)
                                {
                                    LoadProcessBase =  $" -ls {dr.ObjectID}";
                                    for (int TbIndex = (AsynIndex+1); TbIndex < DicRefreshSteps.Count; TbIndex++)
                                    {
                                        DicStepByIndex = DicRefreshSteps.ElementAt(TbIndex);
                                        DSRefeshsteps dr1 = DicStepByIndex.Value;
                                        DSDatasource DSDts1 = Default.dicDataSource[Default.dicStatement[dr1.ObjectID].vStatement_DataSource_Key];

                                        if (dr.ObjectType != dr1.ObjectType || DSDts1.vDataSource_Key != DSDts.vDataSource_Key)
                                        {
                                            break;
                                        }
                                        LoadProcessBase += $";{dr1.ObjectID}";
                                        LoadDicActiveRunID_Items.Add($"{dr1.ObjectID}", DateTime.Now);
                                        dr1.SenseMarker = 2;
                                        AsynIndex = TbIndex;
                                    }

                                    // The old instance run ID goes in front. With run ID "R1", the
                                    // example above becomes "-fi R1 -ls 40;41;42".
                                    LoadProcessBase = $"-fi {DSInstanceControl.RunIDInstance_Old.Trim()}" + LoadProcessBase;
                                }
                                else
                                {
                                    LoadProcessBase = $"-fi {DSInstanceControl.RunIDInstance_Old.Trim()} -ls {dr.ObjectID}";
                                }

                                // Data warehouse steps get the -dw flag.
                                if (DSDts.vDataSource_isDW)
                                    LoadProcessBase += " -dw";

                                if (!string.IsNullOrEmpty(Job_Key_Active))
                                {
                                    // Replacing "-fi" inserts the job key before it. For example,
                                    // job "5" gives "-js 5 -fi R1 -ls 40;41;42".
                                    LoadProcessBase = LoadProcessBase.Replace("-fi", "-js " + Job_Key_Active + " -fi");
                                }
                                // The RefreshTypeLoadJob prefix follows the same colon rule as in
                                // the remote command.
                                if (RefreshTypeLoadJob > 0 && !LoadProcessBase.Contains(":"))
                                {
                                    LoadProcessBase = LoadProcessBase.Replace(" -ls ", $" -ls {RefreshTypeLoadJob}:");
                                }
                                if (DSLog.TrackerDet && !LoadProcessBase.Contains(" -dt"))
                                {
                                    LoadProcessBase += " -dtd";
                                }
                                else if (DSLog.Tracker && !LoadProcessBase.Contains(" -dt"))
                                {
                                    LoadProcessBase += " -dt";
                                }
                                if (DSLog.Lockup && !LoadProcessBase.Contains(" -dl"))
                                {
                                    LoadProcessBase += " -dl";
                                }

                                // The entity argument is put in front of the load base. This same
                                // string is stored in DealingProtocol, passed to StartDsInstance
                                // and later to SetAgentProtocolKey.
                                DeviceProtocol = $"-e {Default.vEntity_EntityID} {LoadProcessBase}";

                                #region Start interface instance...
                                // Deletes earlier DealingProtocol rows for this entity and request
                                // code whose command contains this load base. It deletes
                                // SQLBlockSize1K rows per pass until a pass removes none, then
                                // inserts a fresh row with status 0 that carries the command, the
                                // requesting process ID and both device names. The agent device
                                // key is written into the text instead of being passed as a
                                // parameter.
                                string cmdInsertDealing = $@"
                                 Declare @vDeviceName[nvarchar](200) = @DeviceName; 
                                 WHILE (1 = 1)
                                 BEGIN
                    	                Delete TOP({SQLBlockSize1K}) FROM [DealingProtocol] WITH (ROWLOCK) 
                                         Where [RequestCode] = @RequestCode and 
                                             [Entity_Key] = @Entity_Key and 
                                             [RequestCommand] like @RequestFind;
                                     IF @@ROWCOUNT = 0
                                       BREAK;
                                 END
					                INSERT INTO [DealingProtocol]
						                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
						                 (@Entity_Key,@EntityID,@DataSource_Key, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,{AgentDevice_Key}, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";
                                // @RequestFind wraps the load base in percent signs, so LIKE
                                // matches it anywhere in a stored command. @Return is "S" followed
                                // by the object ID, for example "S40". A non-numeric vEntity_Key
                                // makes int.Parse throw into the outer catch.
                                SqlParameter[] cmdInsertCmdParams =
                                {
                                        new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                                        new SqlParameter("@EntityID", SqlDbType.NVarChar,200) {Value = Default.vEntity_EntityID},
                                        new SqlParameter("@DataSource_Key", SqlDbType.Int) {Value = DSDatasource.vDataSource_Key},
                                        new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = AgentDevice_Key},
                                        new SqlParameter("@DDeviceName", SqlDbType.NVarChar,200) {Value = DSConstantArea.EnvrmFullNam},
                                        new SqlParameter("@DeviceName", SqlDbType.NVarChar,200) {Value = DeviceName},
                                        new SqlParameter("@PID", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200) {Value = DSInstanceControl.RunIDInstance_Old},
                                        new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                                        new SqlParameter("@Return", SqlDbType.NVarChar,200) {Value = $"S{dr.ObjectID}"},
                                        new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) {Value = $"%{LoadProcessBase}%"},
                                        new SqlParameter("@RequestCode", SqlDbType.Int) {Value = 8},
                                        new SqlParameter("@Enabled", SqlDbType.Int) {Value = 1},
                                        new SqlParameter("@Status", SqlDbType.Int) {Value = 0},
                                        new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = DeviceProtocol}
                                };

                                MetaDataSystem.ExecuteNonQuery(cmdInsertDealing,
                                    MetaDataSystem.SQLCommandTimeoutSeconds,
                                    MetaDataSystem.LogOn,
                                    MetaDataSystem.RetryCommand_On,
                                    cmdInsertCmdParams);
                                #endregion

                                // The step is marked as launched, the local instance is started
                                // with DeviceProtocol, and its ID is tracked. Dictionary.Add
                                // throws on an ID already tracked.
                                dr.SenseMarker = 2;
                                DSWinOperatingSystem.StartDsInstance(DeviceProtocol);
                                dicActiveRunID_Items.Add($"{dr.ObjectID}", DateTime.Now);
                            }

                            // The first non-empty DeviceProtocol resolves vAgentProtocolKey
                            // through SetAgentProtocolKey. Clearing DeviceProtocol afterwards
                            // means a skipped step never reuses the previous command.
                            if (vAgentProtocolKey == 0 && !string.IsNullOrEmpty(DeviceProtocol))
                            {
                                vAgentProtocolKey = SetAgentProtocolKey(DeviceProtocol);
                            }
                            DeviceProtocol = string.Empty;
                            // Launches are throttled here. The loop waits when the tracked count
                            // reaches DefaultAsyncThreadLimit, at the last step, or when a step of
                            // another origin is met. It blocks until MonitorStackControl changes
                            // the tracked count: with a limit of 4 and four running, it waits
                            // until the count is no longer 4. When nothing is tracked, it does not
                            // wait at all.
                            if (DSConstantArea.DefaultAsyncThreadLimit == dicActiveRunID_Items.Count ||
                                AsynIndex == (DicRefreshSteps.Count - 1) ||
                                !SameOrigin)
                            {
                                int NXLoadTables = dicActiveRunID_Items.Count;
                                while (NXLoadTables > 0 && dicActiveRunID_Items.Count == NXLoadTables)
                                {
                                    DSTaskbarItem = MonitorStackControl(ref dicActiveRunID_Items, ref DSRefeshSteps, AgentDevice_Key, DeviceName, vAgentProtocolKey);
                                }
                                // A step of another origin ends the walk after that wait and is
                                // not launched here.
                                if (!SameOrigin)
                                {
                                    break;
                                }
                            }
                        }

                        // After the walk, the tracked instances are drained first and then the
                        // folded read-type steps, each until its dictionary is empty.
                        if (vAgentProtocolKey == 0 && !string.IsNullOrEmpty(DeviceProtocol))
                        {
                            vAgentProtocolKey = SetAgentProtocolKey(DeviceProtocol);
                        }
                        DeviceProtocol = string.Empty;
                        while (dicActiveRunID_Items.Count > 0)
                        {
                            DSTaskbarItem = MonitorStackControl(ref dicActiveRunID_Items, ref DSRefeshSteps, AgentDevice_Key, DeviceName, vAgentProtocolKey);
                        }

                        while (LoadDicActiveRunID_Items.Count > 0)
                        {
                            DSTaskbarItem = MonitorStackControl(ref LoadDicActiveRunID_Items, ref DSRefeshSteps, AgentDevice_Key, DeviceName, vAgentProtocolKey);
                        }

                        // Logged once both dictionaries have been drained.
                        Default.DSUtilLog($"Regaining execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey})", "", DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);

                        // As in the remote branch, a step launched by this call returns here with
                        // the state of RefreshReturnStatus, without being loaded directly.
                        if (DSRefeshSteps.SenseMarker == 2)
                        {
                            ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates);
                            return RefreshReturnStatus > 0;
                        }
                    }

                    #endregion
                }
                #endregion

                // *****************************************************************
                try
                {
                    // Reports the step to DSSocket before the direct load. Any failure here is
                    // ignored.
                    DSSocket.Update(1, RefreshReturnStatus, DSRefeshSteps.ObjectID.ToString(), DSRefeshSteps.ObjectType.ToString(), DSRefeshSteps.ObjectName);
                }
                catch
                {
                }

                DSTimers.LoadPingTableON();

                // When a job key is active, every row of the ETL log table for this process run
                // that carries a different Job_Key is given this one.
                if (!string.IsNullOrEmpty(Job_Key_Active))
                {
                    var vcmd = $@"
                 UPDATE {Default.vMetaDataSystem_zLog_ETLName}
                    SET [Job_Key] = @Job_Key
                          WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                 [Job_Key] <> @Job_Key";
                    SqlParameter[] dtParams =
                    {
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@Job_Key", SqlDbType.NVarChar) {Value = Job_Key_Active}
                    };

                    MetaDataSystem.ExecuteNonQuery(vcmd,
                        MetaDataSystem.SQLCommandTimeoutSeconds,
                        MetaDataSystem.LogOn,
                        MetaDataSystem.RetryCommand_On,
                        dtParams);
                }


                // Clears agent protocol entries matching DeviceProtocol when a command string is
                // still set at this point.
                if (!string.IsNullOrEmpty(DeviceProtocol))
                {
                    DSSocket.ClearAgentProtocol($"%{DeviceProtocol}%", 8, 0, 0, 0);
                }

                Clear_Garbage_Collector();
                // Access for the statement and its associated tables is checked before loading.
                // The finally block releases it on every exit.
                CheckAllowed_access(DSStatement.vStatement_Key, DSStatement.vStatement_Name_Statement, DSStatement.TablesAssociates, "8");

                // A missing connection string is built from the data source. If it is still empty,
                // the source is marked Unavailable, which leads to the error message below instead
                // of a load.
                if (string.IsNullOrEmpty(DSDatasource.vDataSource_ConnectionStrings))
                {
                    DSDatasource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(DSDatasource);
                }
                if (string.IsNullOrEmpty(DSDatasource.vDataSource_ConnectionStrings))
                {
                    DSDatasource.vDataSource_Status = DataSourceStatus.Unavailable;
                }

                // An abort that is already pending skips the load and only keeps its message.
                if (IsAbortProcess())
                {
                    SetMessageResult(ComandResult, ComandAbort);
                    tgStatus = false;
                }
                else
                {
                    #region Loop define here
                    // ***********************************************************
                    // *********** Down loop  ************************************
                    // ***********************************************************																										
                    Odata_BlockCount = DSBulkCopy_RowCount = 0;
                    // The block page limit is rows per page times the number of blocks. For
                    // example, a read size of 1000 with a block limit of 10 gives 10000.
                    Odata_BlockLimit = Odata_DefaultBlockLimit;
                    Odata_RowPageLimit = DSDatasource.vDataSource_ORead;
                    Odata_BlockPageLimit = Odata_RowPageLimit * Odata_BlockLimit;

                    RefreshUIDisplay.DSTskTitleInf = DSStatement.vStatement_Name_Statement;
                    // This chained assignment sets each of these shared strings to empty in one
                    // statement.
                    Default.DTBSDateSTARP = DSDatasource.vDataSource_OdataLoadDSCharOffset = Default.DSOdt_DTCNT = DSConstantArea.gAppCstWannelist = Odata_Query_Option = string.Empty;
                    DSCMapping.ClearWork(DSStatement);
                    // Mapping and paging flags start false for this statement, while the
                    // end-of-data flags below start true.
                    DSStatement.Work_Ctrl_Remapping = DSStatement.Work_Ctrl_RemapReset = Odata_ActiveSkipMode = Odata_ActiveBlock_to_Review = Odata_ActiveBlockReading = Load_Initial = Load_ConstantAccuracy = false;
                    Odata_atExt = Odata_IsEOF = true;
                    if (string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
                    {
                        // When no target table name is set, it is derived from the statement name
                        // passed through DSUnBracket and DSUnWithoutHarps.
                        DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(DSStatement.vStatement_Name_Statement, false));
                    }

                    // The work load type is restored from the statement, replacing the "0" set at
                    // the start, and Work_JobType becomes -1 for the direct load.
                    DSStatement.Work_LoadType = DSRefeshSteps.Obj_LoadType = DSStatement.vStatement_LoadType;
                    Work_JobType = -1;

                    Delta_Conditional_Source_Value = string.Empty;
                    #endregion

                    tgStatus = false;

                    // Saves the result text from before ClearResult. It is merged into the
                    // unavailable-source error and logged on every retry.
                    var dPreviousMessage = ComandResult;
                    ClearResult();

                    // An unavailable source is not loaded unless VerifyOutdated returns true for
                    // its key. The error is merged with any earlier message, or set on its own
                    // with the code 0404.
                    if (DSDatasource.vDataSource_Status == DataSourceStatus.Unavailable &&
                        !DSDatasource.VerifyOutdated(DSStatement.vStatement_DataSource_Key))
                    {
                        string msg = $"There was an error communicating with the data source({DSDatasource.vDataSource_Name}). Check your credentials and try again." +
                                    $"If this error persists, contact your data base administrator.";
                        if (!string.IsNullOrEmpty(dPreviousMessage))
                        {
                            MergeMessageResult(dPreviousMessage + DSConstantArea.gAppCstLineSkip + msg, false);
                        }
                        else
                        {
                            SetMessageResult($"[DS ERROR: 0404,{DSToolkitBase.LineNumber()}] {msg}", true);
                        }
                        tgStatus = false;
                    }
                    else
                    {
                        // Runs at most four attempts, with Cycle going from 0 to 3, unless the
                        // column-length rule further down moves Cycle back once.
                        for (; Cycle < 4; Cycle++)
                        {
                            // ThrowIfCancellationRequested throws once cancellation is requested,
                            // and the catch leaves the loop. The finally block logs the
                            // cancellation either way.
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { break; }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                {
                                    Default.DSUtilLog($" Is Cancellation Requested : {DSStatement.vStatement_Name_Statement} - Process failed! ",
                                                                "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                }
                            }

                            // *******************************************************
                            // report event loop out
                            var retryResult = "Retry # " + Cycle.ToString().Trim();
                            // Retries are labelled "Retry # n". When block reading is active and
                            // no error is set, the label is "Next block of data" instead.
                            if (Odata_ActiveBlockReading && string.IsNullOrEmpty(ComandResult))
                            {
                                retryResult = "Next block of data";
                            }

                            #region The construction log
                            // Only retries log the previous and current messages together with the
                            // statement, the source statement and the target table. A result
                            // containing "Odata[0200]" ends the loop without another attempt.
                            if (Cycle > 0)
                            {
                                try
                                {
                                    if (!string.IsNullOrEmpty(dPreviousMessage))
                                    {
                                        Default.DSUtilLog($@"         {DSStatement.vStatement_Name_Statement}  {retryResult}  
                                        {dPreviousMessage.Trim().Replace(DSConstantArea.gAppCstLineSkip, "")}
							        			   {Data_Source_Statement}
					        					   [{DSDataWarehouse.TableSchemaName_Out.ToString().Trim()}].[{DSDataWarehouse.TableName_Out}] ({DSStatement.Work_LoadTempStructure}",
                                            "_", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);
                                    }

                                    if (ComandResult.Contains("Odata[0200]"))
                                    {
                                        break;
                                    }
                                    if (!string.IsNullOrEmpty(ComandResult))
                                    {
                                        Default.DSUtilLog($@"         {DSStatement.vStatement_Name_Statement}  {retryResult}  
                                {ComandResult.Trim().Replace(DSConstantArea.gAppCstLineSkip, "")}
								   {Data_Source_Statement}
								   [{DSDataWarehouse.TableSchemaName_Out.ToString().Trim()}].[{DSDataWarehouse.TableName_Out}] ({DSStatement.Work_LoadTempStructure}",
                                            "_", DSConstantArea.ETLExecutableName, 20, true, DSLog.bDebug_on);
                                    }

                                    RefreshUIDisplay.DSTskEvCpLine = $"         {retryResult} - {DSStatement.vStatement_Name_Statement}";
                                    // Pauses DefaultTimeThreadSleep milliseconds between attempts.
                                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                    // *******************************************************

                                    #region Rebuilding...
                                    if (!string.IsNullOrEmpty(ComandResult))
                                    {
                                        // A failed attempt turns Remapping on for the next try. A
                                        // further failure, or any failure from Cycle 2 on, also
                                        // sets RemapReset. For example, a failure on cycle 0 makes
                                        // cycle 1 set Remapping, and another failure makes cycle 2
                                        // set RemapReset. Exceptions in this logging block are
                                        // swallowed, so the retry still goes ahead.
                                        if (DSStatement.Work_Ctrl_Remapping || Cycle > 1)
                                        {
                                            DSStatement.Work_Ctrl_RemapReset = true;
                                        }
                                        DSStatement.Work_Ctrl_Remapping = true;
                                    }
                                    #endregion
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                #region default...
                                // The first attempt always starts with both mapping flags off.
                                DSStatement.Work_Ctrl_Remapping = DSStatement.Work_Ctrl_RemapReset = false;
                                #endregion
                            }
                            #endregion

                            #region Structural
                            // Structural inspection, or a statement with no known columns, forces
                            // both flags on for every attempt.
                            if (StructuralInspector || DSStatement.vStamentColumnsList.Count == 0)
                            {
                                DSStatement.Work_Ctrl_Remapping = DSStatement.Work_Ctrl_RemapReset = true;
                            }
                            #endregion

                            ClearResult();
                            // The step takes the statement's ObjectStats_Key when it has none of
                            // its own.
                            if (DSStatement.ObjectStats_Key > 0 && DSRefeshSteps.ObjectStats_Key == 0)
                            {
                                DSRefeshSteps.ObjectStats_Key = DSStatement.ObjectStats_Key;
                            }

                            #region make load
                            // The load itself. A true result ends the retry loop after the checks
                            // below.
                            tgStatus = RefreshTable(DSRefeshSteps.ObjectID, DSRefeshSteps.ObjectName, DSRefeshSteps.Obj_LoadType);
                            #endregion

                            #region Remapping 
                            if (!string.IsNullOrEmpty(ComandResult))
                            {
                                // On the last attempt, a result containing "01052", or "invalid
                                // object name" in any letter case, sets the abort flag.
                                if (Cycle > 2)
                                {
                                    if (ComandResult.ToString().Contains("01052") && !IsAbortProcess())
                                    {
                                        SetAbortProcess();
                                    }
                                    if (ComandResult.ToString().ToLower().Contains("invalid object name") && !IsAbortProcess())
                                    {
                                        SetAbortProcess();
                                    }
                                }
                                else if (!IsAbortProcess())
                                {
                                    // On earlier attempts, any text containing "conver" switches
                                    // on the shared bDSLoadForceVMaxAll flag. This method never
                                    // turns that flag off.
                                    if (!Default.bDSLoadForceVMaxAll &&
                                        ComandResult.ToString().ToLower().Contains("conver"))
                                    {
                                        Default.bDSLoadForceVMaxAll = true;
                                    }
                                    // A "column" error, while no reset is pending and the force
                                    // flag is off, reverses the column list and sets both mapping
                                    // flags.
                                    if (!DSStatement.Work_Ctrl_RemapReset &&
                                        !Default.bDSLoadForceVMaxAll &&
                                        ComandResult.ToString().ToLower().Contains("column"))
                                    {
                                        DSStatement.vStamentColumnsList.Reverse();
                                        DSStatement.Work_Ctrl_Remapping = DSStatement.Work_Ctrl_RemapReset = true;
                                    }
                                    // Any other error still sets both flags, so after this block
                                    // RemapReset is always true.
                                    if (!DSStatement.Work_Ctrl_RemapReset)
                                    {
                                        Default.DSUtilLog($"Enable column mapping verification.", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        DSStatement.Work_Ctrl_Remapping = DSStatement.Work_Ctrl_RemapReset = true;
                                    }

                                    // ComandResult and ComandAbort are saved before
                                    // MappingNativeTable and restored afterwards with
                                    // SetMessageResult. The next cycle therefore still logs and
                                    // acts on this attempt's error.
                                    if (DSStatement.Work_Ctrl_Remapping)
                                    {
                                        var _msg = ComandResult;
                                        var _abt = ComandAbort;
                                        DSCMapping.MappingNativeTable(DSStatement, true);
                                        SetMessageResult(_msg, _abt);
                                    }
                                }
                                else if (RefreshReturnStatus > 0)
                                {
                                    // An abort found before the last attempt turns a positive
                                    // status into -1, zeroes the row count and stops retrying.
                                    RefreshReturnStatus = -1;
                                    DSBulkCopy_RowCount = 0;
                                    tgStatus = false;
                                    break;
                                }

                                if (DSDatasource.vDataSource_Status != DataSourceStatus.Unavailable)
                                {
                                    // A result containing "0303" or "0404" marks the source
                                    // Unavailable, so the final report shows it as unavailable.
                                    if (
                                    ComandResult.ToString().Contains("0303") ||
                                    ComandResult.ToString().Contains("0404")
                                    )
                                    {
                                        DSDatasource.vDataSource_Status = DataSourceStatus.Unavailable;
                                    }
                                }
                                // A pending abort merges its message and ends the retries as a
                                // failure.
                                if (IsAbortProcess())
                                {
                                    MergeMessageResult(ComandResult, ComandAbort);
                                    tgStatus = false;
                                    break;
                                }
                                // From Cycle 2 on, an error mentioning invalid, column and length,
                                // with the force flag still off, turns the flag on and steps Cycle
                                // back by one. The loop's increment then repeats the same number:
                                // at 3 it goes to 2 and back to 3, which gives one extra try. Once
                                // the flag is on, this rule cannot fire again.
                                if (!Default.bDSLoadForceVMaxAll &&
                                    Cycle > 1 &&
                                    (ComandResult.ToString().ToLower().Contains("invalid") &&
                                            ComandResult.ToString().ToLower().Contains("column") &&
                                            ComandResult.ToString().ToLower().Contains("length"))
                                   )
                                {
                                    Default.bDSLoadForceVMaxAll = true;
                                    Cycle -= 1;
                                    ClearResult();
                                }
                            }
                            #endregion

                            DSTimers.RefreshUpdatedLineCounter.Stop();
                            // Success ends the loop. Otherwise cancellation is checked again
                            // before the next attempt.
                            if (tgStatus)
                            {
                                break;
                            }
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { break; }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                {
                                    Default.DSUtilLog($" Is Cancellation Requested : {DSStatement.vStatement_Name_Statement} - Process failed! ",
                                                                "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                }
                            }
                        }
                    }
                }
                // Cleared after every path that reaches this point, including skipped loads.
                DataWarehouse.Direct_Command = string.Empty;

                #region Report Result...
                // The name is padded by passing ObjectSpace minus the name length to DSFSpace, for
                // example 20 for a 10-character name with ObjectSpace 30.
                String Message = "loaded";
                String LenSpace = DSVariableArea.DSFSpace(ObjectSpace - DSRefeshSteps.ObjectName.Length);

                if (StructuralInspector)
                {
                    // In structural-inspection mode, "Verified!" is shown only when
                    // RefreshReturnStatus is 2.
                    if (RefreshReturnStatus == 2)
                    {
                        DSTaskbarItem = DSRefeshSteps.ObjectName + LenSpace + " Verified!";
                    }
                    else
                    {
                        DSTaskbarItem = DSRefeshSteps.ObjectName + LenSpace + " Structural Failure!";
                    }
                }
                else if (ComandResult.ToString().Contains("8235")  || DSDatasource.vDataSource_Status == DataSourceStatus.Unavailable)
                {
                    if (ComandResult.ToString().Contains("8235"))
                    {
                        Message = " Skip, This table is frozen.";
                        ClearResult();
                    }
                    else
                    {
                        Message = " Skip, This data source(" + DSDatasource.vDataSource_Name + ") Unavailable.";
                    }
                    DSTaskbarItem = DSRefeshSteps.ObjectName + LenSpace + Message;
                }
                else
                {
                    // The keyword checks run in order, so a later match wins, and "*" or "full"
                    // always ends with "loaded". For example, "Full append" first gives "appended"
                    // and then "loaded".
                    if (Load_TitleControl.ToLower().Contains("replace")) Message = "replaced";
                    if (Load_TitleControl.ToLower().Contains("upsert")) Message = "upserted";
                    if (Load_TitleControl.ToLower().Contains("append")) Message = "appended";
                    if (Load_TitleControl.ToLower().Contains("*") || Load_TitleControl.ToLower().Contains("full")) Message = "loaded";

                    // Cancellation at this point marks the step -1, releases its access and
                    // returns false. The finally block still runs afterwards.
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { DSRefeshSteps.SenseMarker = -1; ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates); return false; }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                        {
                            Default.DSUtilLog($" Is Cancellation Requested : {DSStatement.vStatement_Name_Statement} - Process failed! ",
                                                        "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        }
                    }

                    // The single & evaluates both sides, which changes nothing here. Status 2 with
                    // a row count such as "(12,345 rows upserted)" needs rows above zero, a
                    // successful load and an active interface.
                    if (DSBulkCopy_RowCount > 0 & tgStatus && DSConstantArea.IsActiveInterface)
                    {
                        DSTaskbarItem = string.Format("{0}{1}({2:#,##0} rows {3})", DSRefeshSteps.ObjectName, LenSpace, DSBulkCopy_RowCount, Message);
                        RefreshReturnStatus = 2;
                    }
                    else if (!string.IsNullOrEmpty(ComandResult))
                    {
                        // When an error text remains, a failed load shows "- Failure" with status
                        // -1, and a successful one shows its row count with status 2.
                        DSTaskbarItem = DSRefeshSteps.ObjectName + ((!tgStatus) ? LenSpace + "- Failure" : LenSpace + "(" + DSBulkCopy_RowCount.ToString("#,##0") + " rows " + Message + ")");
                        RefreshReturnStatus = (tgStatus) ? 2 : -1;
                    }
                    else
                    {
                        // With no error text, the row line and status 2 are written whatever
                        // tgStatus holds.
                        DSTaskbarItem = string.Format("{0}{1}({2:#,##0} rows {3})", DSRefeshSteps.ObjectName, LenSpace, DSBulkCopy_RowCount, Message);
                        RefreshReturnStatus = 2;
                    }
                }
                #endregion
            }
            catch (Exception E)
            {
                // An exception is logged with its details and not rethrown, so the method returns
                // tgStatus as it stood when the exception was thrown.
                Default.DSUtilLog($" ToDo Load Table: {DSStatement.vStatement_Name_Statement} - Process failed! [{E.Message}]", Default.GetExceptionInformation(E), 
                                            DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            finally
            {
                // Runs on every exit from the try, including the early returns, whose return
                // values are already fixed. A successful load sets status 2, the step's
                // SenseMarker becomes 1, and the statement's access is released.
                if (tgStatus)
                {
                    RefreshReturnStatus = 2;
                }
                DSRefeshSteps.SenseMarker = 1;
                ReleaseAccess_Allowed(DSStatement.vStatement_Key, DSInstanceControl.DSProcessRunID, DSStatement.TablesAssociates);
            }

            return tgStatus;
        }
    }
}
