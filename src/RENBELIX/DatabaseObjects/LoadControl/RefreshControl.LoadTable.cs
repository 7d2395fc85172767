using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.Model;

using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using static EvveRo.RENBELIX.Model.DSToolkit;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    #region RefreshControl

    public static partial class RefreshControl
    {

        #region ToDoLoadTable

        /// <summary>
        /// Loads one table step. It hands a run of like steps to a remote agent or to parallel
        /// local instances and waits for them, or else loads the table here with up to four
        /// attempts per page block. The ref status leaves as 2 or -1, except for a handed-off
        /// step, which keeps the status it came in with.
        /// </summary>
        private static bool ToDoLoadTable(int IndxDicStep, ref int RefreshReturnStatus, ref string DSTaskbarItem)
        {
            // Holds the method's result and is read by the finally block to set the ref status; it
            // stays false until a RefreshTable call succeeds.
            var RefreshStepResult = false;

            // ElementAt walks the dictionary in enumeration order, so IndxDicStep is a position,
            // not a key. An index at or past Count throws here, before the try, so neither the
            // catch nor the finally block runs.
            var Refeshstep = DicRefreshSteps.ElementAt(IndxDicStep).Value;
            // The step's ObjectID keys the statement, and the statement's data-source key keys the
            // data source; a missing key throws KeyNotFoundException outside the try.
            var Statement = Default.dicStatement[Refeshstep.ObjectID];
            var dataSource = Default.dicDataSource[Statement.vStatement_DataSource_Key];

            try
            {
                // Stops the updated-line counter timer before routing; it is stopped again after
                // every RefreshTable attempt.
                DSTimers.RefreshUpdatedLineCounter.Stop();

                // Sources of type 13 skip this device check, and below they are always routed to
                // the master device.
                if (dataSource.vDataSource_TypeID != 13)
                {
                    // In structural-inspection mode, a step whose agent device is not this device
                    // is reported and returns true without loading. The finally block still runs,
                    // and since RefreshStepResult is false it sets the ref status to -1 unless
                    // SenseMarker is 2.
                    if ((StructuralInspector == true) && !Default.IsDeviceHere(dataSource.vDataSource_AgentDevice_Key))
                    {
                        SetMessageResult("The object " + Statement.vStatement_Name_Statement + " is not available on this device; please check its corresponding allocation.", true);
                        return true;
                    }
                }

                // Resets the shared job type and the statement's work load type before routing;
                // the local path later sets Work_JobType to -1 and Work_LoadType to the
                // statement's load type.
                Work_JobType = 0;
                Statement.Work_LoadType = "0";

                // SenseMarker 2 means an earlier call already claimed this step in a batch or
                // async run (see the loops below that set it to 2), so it returns false without
                // loading. The finally block keeps the ref status and then sets SenseMarker to 1.
                if (Refeshstep.SenseMarker == 2)
                {
                    ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
                    return false;
                }


                // Copies the statement's load type onto the step and clears the marker, so the
                // finally block sets the status from RefreshStepResult unless a hand-off sets the
                // marker back to 2.
                Refeshstep.Obj_LoadType = Statement.vStatement_LoadType;
                Refeshstep.SenseMarker = 0;
                // Counts attempts used; the retry loop starts from this value, and it resets to 0
                // after each completed page block.
                var LoadFailure = 0;
                // idto maps object IDs (as strings) that were handed off and are still awaited to
                // their start time; MonitorStackControl gets it by ref and drops finished entries.
                // idtogr holds the extra IDs folded into one grouped async request.
                var idto = new Dictionary<string, DateTime>();
                var idtogr = new Dictionary<string, DateTime>();

                // A frozen table returns false with a message carrying code 8235. SenseMarker is 0
                // here, so the finally block sets the ref status to -1.
                if (Statement.Work_Ctrl_isFreeze == 1)
                {
                    MergeMessageResult("|| 8235 " + Statement.vStatement_Name_Statement + ", This table is frozen.", false);
                    ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
                    return false;
                }

                // Steps that have no device name or no positive device key get one from
                // SetDeviceStep, which receives the step by ref.
                if (string.IsNullOrEmpty(Refeshstep.Device) || Refeshstep.DeviceKey <= 0)
                {
                    SetDeviceStep(ref Refeshstep);
                }

                // Chooses the output schema from the warehouse default, the data source's out
                // schema and the statement's target schema; the temp-table drops and retry log
                // lines below use it.
                DSDataWarehouse.TableSchemaName_Out = DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, dataSource.vDataSource_Out_Schema, Statement.TargetSchemaName);

                // RequestCommand carries the async command text between the branches.
                // AgentProtocol_Key, once nonzero, is passed to MonitorStackControl and
                // KillJobRemote.
                var RequestCommand = "";
                var AgentProtocol_Key = 0;

                var RemoteDevice = Refeshstep.Device;
                var DeviceKey = Refeshstep.DeviceKey;
                // A device key of -1, or a source of type 13, runs on the master device.
                if ((DeviceKey == -1) || (dataSource.vDataSource_TypeID == 13))
                {
                    DeviceKey = DSUtil.MasterDevicePK;
                    RemoteDevice = DSUtil.MasterDeviceName;
                }

                // Statements whose data-source key is 1 run on the warehouse's writing device,
                // overriding both choices above.
                if ((DeviceKey != DataWarehouse.WritingDevicePK) && (Statement.vStatement_DataSource_Key == 1))
                {
                    DeviceKey = DataWarehouse.WritingDevicePK;
                    RemoteDevice = DataWarehouse.WritingDeviceName;
                }


                // Steps bound for another device take the hand-off path; steps for this device go
                // to the async or local branch.
                if (DSConstantArea.EnvrmDeviceKey != DeviceKey)
                {

                    // A source that is not Connected is pinged first. A reachable agent resets the
                    // status to None, after a version warning if needed. An unreachable one marks
                    // the source Unavailable, which skips the hand-off and lets the step fall
                    // through to the local load, where the Unavailable check reports it.
                    if (dataSource.vDataSource_Status != DataSourceStatus.Connected)
                    {
                        if (DSSocket.RPingAgent(DeviceKey))
                        {
                            // A version mismatch only writes a warning; the hand-off still goes
                            // ahead.
                            if (!DSUtil.isETLandServiceVersionEqual(DeviceKey, DSConstantArea.ETLVersion))
                            {
                                Default.DSUtilLog(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", DSToolkitBase.LineNumber(), RemoteDevice), RequestCommand, DSConstantArea.ETLExecutableName, 80);
                            }
                            dataSource.vDataSource_Status = DataSourceStatus.None;
                        }
                        else
                        {
                            dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                            MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) offline.", DSToolkitBase.LineNumber(), RemoteDevice), false);
                        }
                    }

                    if (dataSource.vDataSource_Status != DataSourceStatus.Unavailable)
                    {
                        var idd = Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Key;
                        // id is the semicolon-separated list of object IDs sent to the agent,
                        // starting with this step.
                        var id = Refeshstep.ObjectID.ToString();
                        // Registers this step as awaited and marks it handed off; marker 2 makes
                        // the finally block leave the ref status alone.
                        idto.Add($"{Refeshstep.ObjectID}", DateTime.Now);
                        Refeshstep.SenseMarker = 2;

                        // ido counts the IDs in the batch, with this step as 1. The loop breaks
                        // once ido passes 20, which happens after the 20th extra ID, so one
                        // hand-off carries at most 21 IDs.
                        var ido = 1;
                        if (IndxDicStep < DicRefreshSteps.Count)
                        {
                            var dss = DicRefreshSteps.ElementAt(IndxDicStep).Value;
                            if (Refeshstep.ObjectType == dss.ObjectType)
                            {
                                // Scans the following steps in order and stops at the first one of
                                // another object type, or whose data source has a different agent
                                // device, so only a contiguous run is batched.
                                for (int j = IndxDicStep + 1; j < DicRefreshSteps.Count; j++)
                                {
                                    var dos = DicRefreshSteps.ElementAt(j).Value;
                                    if ((Refeshstep.ObjectType != dos.ObjectType) || dataSource.vDataSource_AgentDevice_Key != Default.dicDataSource[Default.dicStatement[dos.ObjectID].vStatement_DataSource_Key].vDataSource_AgentDevice_Key)
                                        break;

                                    try
                                    {
                                        // An ID already in idto is skipped, so no object appears
                                        // twice in the command; a failure while adding also just
                                        // skips that step.
                                        if (idto.ContainsKey($"{dos.ObjectID}"))
                                            continue;
                                        else
                                            idto.Add($"{dos.ObjectID}", DateTime.Now);
                                    }
                                    catch
                                    {
                                        continue;
                                    }

                                    // Each batched step is marked 2, so a later call for it
                                    // returns at the SenseMarker check near the top without
                                    // loading it again.
                                    id += $";{dos.ObjectID}";
                                    dos.SenseMarker = 2;
                                    // Records the hand-off text on each batched step.
                                    dos.Ret_MSNError = $"Transferring execution control {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to Device {RemoteDevice}({DeviceKey})";
                                    ido++;
                                    if (ido > 20)
                                        break;
                                }
                            }
                        }


                        // id always holds at least this step's ID, so this block runs on every
                        // hand-off.
                        if (!string.IsNullOrEmpty(id))
                        {
                            // Resets this run's load-log rows for every batched object to Status 1
                            // and Step 1, with timings, counts and criteria nulled, except rows
                            // excluded by NotInErrorStatus(). The semicolon list becomes the SQL
                            // IN list.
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
                                         [ObjectType] = {(int)DSTables.CommandTabs.Load} And
                                         [ObjectID] IN ({id.Replace(";", ",")}) And
                                         {NotInErrorStatus()} ;");



                            // Builds the agent arguments: -ls with the ID list and, in async mode,
                            // -async with the thread limit. For example, IDs 5;7 with a limit of 4
                            // give " -ls 5;7  -async 4".
                            var RemoteCommand = $" -ls {id} " + (DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "");
                            // An active job key is inserted as -js before -ls.
                            if (!string.IsNullOrEmpty(Job_Key_Active))
                            {
                                RemoteCommand = RemoteCommand.Replace("-ls", "-js " + Job_Key_Active + " -ls");
                            }

                            // A positive RefreshTypeLoadJob prefixes the ID list as type:IDs, for
                            // example " -ls 1:5;7 "; the ':' check stops it from being added
                            // twice.
                            if ((RefreshTypeLoadJob > 0) && !RemoteCommand.Contains(":"))
                            {
                                RemoteCommand = RemoteCommand.Replace(" -ls ", $" -ls {RefreshTypeLoadJob}:");
                            }

                            // When local log files are forced, the command is prefixed with -dk,
                            // the device key and an R-tagged line number.
                            if (DSLog.bForceWriteLocalFile)
                            {
                                RemoteCommand = $@"-dk {DeviceKey} R{DSToolkitBase.LineNumber()} {RemoteCommand}";
                            }

                            // Passes tracking on as -dtd when detailed, otherwise -dt. The
                            // Contains(" -dt") test also matches " -dtd", so at most one of them
                            // is added.
                            if ((DSLog.TrackerDet) && (!RemoteCommand.Contains(" -dt")))
                                RemoteCommand += " -dtd";
                            else if ((DSLog.Tracker) && (!RemoteCommand.Contains(" -dt")))
                                RemoteCommand += " -dt";

                            // Adds -dl for lockup logging, once.
                            if ((DSLog.Lockup) && (!RemoteCommand.Contains(" -dl")))
                                RemoteCommand += " -dl";

                            // An empty Job_Key_Active is sent as 0. A non-numeric one goes to
                            // the outer catch, and the step ends with status -1.
                            DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, true, (int)Trk.AgencyEvent.Events, 0, (int)DataService.Operations.TableRefresh, 0, (int)Trk.Types.GatewayProtocol, string.IsNullOrEmpty(Job_Key_Active) ? 0 : int.Parse(Job_Key_Active), DeviceKey, "", RemoteCommand, "-e " + Default.vEntity_EntityID);
                            // Only logs the hand-off; the command was already sent by
                            // StartProtocol.
                            Default.DSUtilLog(string.Format("Transferring execution control {0}({1}) to Device {2}({3})", DSConstantArea.EnvrmFullNam, DSConstantArea.EnvrmDeviceKey, RemoteDevice, DeviceKey), RequestCommand, DSConstantArea.ETLExecutableName, 250);

                        }


                        #region Loop wait


                        // With an active job, looks up the newest AgentProtocol row for this run,
                        // job and device, for the wait loop and KillJobRemote to use; without a
                        // job key AgentProtocol_Key stays 0.
                        if (AgentProtocol_Key == 0 && !string.IsNullOrEmpty(Job_Key_Active))
                        {
                            AgentProtocol_Key = MetaDataSystem.ExecuteScalar($@"
                     SELECT top 1 [AgentProtocol_Key] FROM [AgentProtocol]  WITH (NOLOCK) 
                            Where ProcessRunID = {DSInstanceControl.DSProcessRunID} and
							  		 		 ObjectID = {int.Parse(Job_Key_Active)} and
							  		 	     ObjectType = {(int)DSTables.CommandTabs.Jobs} and
                                             AgentDevice_Key  = {DeviceKey} 
                             Order by AgentProtocol_Key desc;");
                        }


                        // Kept empty, so the ClearAgentProtocol call further down does not fire if
                        // this step falls through to the local load.
                        RequestCommand = string.Empty;
                        if (!DSUtil.isETLandServiceVersionEqual(DeviceKey, DSConstantArea.ETLVersion))
                        {
                            Default.DSUtilLog(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", DSToolkitBase.LineNumber(), RemoteDevice), RequestCommand, DSConstantArea.ETLExecutableName, 80);
                        }


                        // Polls until idto is empty: each pass pings the agent, then
                        // MonitorStackControl removes finished IDs and returns the taskbar text.
                        while (idto.Count > 0)
                        {
                            // If the agent stops answering, each awaited object is reported
                            // offline through DSSocket.Update, and the remote job is killed when
                            // the device key is positive. Errors in that reporting are swallowed,
                            // so the clear and break always end the wait.
                            if (!DSSocket.RPingAgent(DeviceKey))
                            {
                                try
                                {
                                    // Appends the offline note to the step's ObjectName and uses
                                    // the new name as the taskbar text.
                                    DSTaskbarItem = Refeshstep.ObjectName += $"Remote process skip, Device({RemoteDevice}) offline.*3";
                                    foreach (var item in idto.ToList())
                                    {
                                        var objId = item.Key;
                                        // The idto keys are object IDs in string form and are
                                        // parsed back to int to look up each statement's type and
                                        // name.
                                        DSSocket.Update(1, RefreshReturnStatus, objId.ToString(), Default.dicStatement[int.Parse(objId.ToString())].vStatement_ObjectType.ToString(), Default.dicStatement[int.Parse(objId.ToString())].vStatement_Name_Statement + " - Remote process skip, Device(" + dataSource.vDataSource_DeviceFullName + ") offline.**");
                                    }

                                    if (DeviceKey > 0)
                                        KillJobRemote(DeviceKey, AgentProtocol_Key);

                                    MergeMessageResult(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) offline.", DSToolkitBase.LineNumber(), RemoteDevice), false);
                                }
                                catch { }

                                idto.Clear();
                                break;
                            }
                            DSTaskbarItem = MonitorStackControl(ref idto, ref Refeshstep, DeviceKey, RemoteDevice, AgentProtocol_Key);
                        }
                        // Logs the return of control after the wait, whether the agent finished or
                        // went offline.
                        Default.DSUtilLog(string.Format("Regaining execution control Device {0}({1})", DSConstantArea.EnvrmFullNam, DSConstantArea.EnvrmDeviceKey), "", DSConstantArea.ETLExecutableName, 80);

                        #endregion Loop wait
                    }


                    // After a hand-off the marker is normally still 2 and the step returns here.
                    // An offline source left it at 0, so that step falls through to the local
                    // load.
                    if (Refeshstep.SenseMarker == 2)
                    {
                        ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
                        // The bool is RefreshReturnStatus as it stands on entry, since nothing on
                        // this path changes it. finally keeps that status for the handed-off step
                        // and sets SenseMarker to 1.
                        return RefreshReturnStatus > 0;
                    }
                }
                else
                {
                    #region Async

                    // Async mode applies only when at least one more step follows this one; a last
                    // step is loaded here.
                    if (DSConstantArea.bAsyncMode && IndxDicStep + 1 < DicRefreshSteps.Count)
                    {
                        // When this step's own source is SQLite or DSAPI, the whole async branch
                        // is skipped and the step loads locally.
                        if (dataSource.vDataSource_TypeID != (int)DataSource_Type.n_SQLite && dataSource.vDataSource_TypeID != (int)DataSource_Type.n_DSAPI)
                        {
                            var idd = Default.dicDataSource[Statement.vStatement_DataSource_Key].vDataSource_Key;
                            var id = Refeshstep.ObjectID.ToString();
                            // Turns false at the first step with a different object type or
                            // warehouse flag, or at a warehouse step while instances are still
                            // pending. That step is not started, and the loop breaks after freeing
                            // a slot.
                            var AsyncWorking = true;

                            // Starts at the current step itself, so this step is also dispatched
                            // as an instance. The loop keeps at most DefaultAsyncThreadLimit
                            // instances in flight.
                            for (int i = IndxDicStep; i < DicRefreshSteps.Count; i++)
                            {
                                var steps = DicRefreshSteps.ElementAt(i).Value;
                                var dataSources = Default.dicDataSource[Default.dicStatement[steps.ObjectID].vStatement_DataSource_Key];
                                // Runs the garbage-collector helper once per scanned step.
                                Clear_Garbage_Collector();
                                if (Refeshstep.ObjectType != steps.ObjectType)
                                {
                                    AsyncWorking = false;
                                }
                                if (dataSource.vDataSource_isDW != dataSources.vDataSource_isDW)
                                {
                                    AsyncWorking = false;
                                }
                                // A warehouse step only starts when nothing else is pending; any
                                // outstanding instance stops async mode.
                                if (dataSources.vDataSource_isDW && idto.Count > 0)
                                {
                                    AsyncWorking = false;
                                }

                                // Steps already claimed by an earlier batch or instance are passed
                                // over.
                                if (AsyncWorking && steps.SenseMarker == 2)
                                    continue;

                                if (AsyncWorking && steps.SenseMarker != 2)
                                {

                                    #region rev1

                                    #region Batch

                                    // A SQLite or DSAPI step absorbs every following step of the
                                    // same type and the same data source into one request; for
                                    // example, IDs 8, 9 and 10 give " -ls 8;9;10". The extra IDs
                                    // go to idtogr, and i jumps to the last one taken.
                                    if (dataSources.vDataSource_TypeID == (int)DataSource_Type.n_SQLite || dataSources.vDataSource_TypeID == (int)DataSource_Type.n_DSAPI)
                                    {
                                        RequestCommand = $" -ls {steps.ObjectID}";
                                        for (int j = i + 1; j < DicRefreshSteps.Count; j++)
                                        {
                                            var dos = DicRefreshSteps.ElementAt(j).Value;
                                            var dsos = Default.dicDataSource[Default.dicStatement[dos.ObjectID].vStatement_DataSource_Key];
                                            if ((steps.ObjectType != dos.ObjectType) || dsos.vDataSource_Key != dataSources.vDataSource_Key)
                                                break;

                                            RequestCommand += $";{dos.ObjectID}";
                                            idtogr.Add($"{dos.ObjectID}", DateTime.Now);
                                            dos.SenseMarker = 2;
                                            i = j;
                                        }
                                        // The -fi flag with the old run ID leads the command.
                                        // Other source types get one single-ID request per step.
                                        RequestCommand = $"-fi {DSInstanceControl.RunIDInstance_Old.Trim()}" + RequestCommand;
                                    }
                                    else
                                    {
                                        RequestCommand = $"-fi {DSInstanceControl.RunIDInstance_Old.Trim()} -ls {steps.ObjectID}";
                                    }
                                    

                                    // Warehouse sources get the -dw flag.
                                    if (dataSources.vDataSource_isDW)
                                    {
                                        RequestCommand += $" -dw";
                                    }

                                    // An active job key is inserted as -js before -fi.
                                    if (!string.IsNullOrEmpty(Job_Key_Active))
                                    {
                                        RequestCommand = RequestCommand.Replace("-fi", "-js " + Job_Key_Active + " -fi");
                                    }

                                    // Same type:IDs prefix as in the hand-off command.
                                    if ((RefreshTypeLoadJob > 0) && !RequestCommand.Contains(":"))
                                    {
                                        RequestCommand = RequestCommand.Replace(" -ls ", $" -ls {RefreshTypeLoadJob}:");
                                    }

                                    // Same tracking and lockup flags as in the hand-off command.
                                    if ((DSLog.TrackerDet) && (!RequestCommand.Contains(" -dt")))
                                        RequestCommand += " -dtd";
                                    else if ((DSLog.Tracker) && (!RequestCommand.Contains(" -dt")))
                                        RequestCommand += " -dt";

                                    if ((DSLog.Lockup ) && (!RequestCommand.Contains(" -dl")))
                                        RequestCommand += " -dl";

                                    // RequestFind is the command without the entity prefix; as a
                                    // LIKE '%…%' pattern it finds earlier queued requests for the
                                    // same command.
                                    var RequestFind = RequestCommand;
                                    RequestCommand = "-e " + Default.vEntity_EntityID + " " + RequestCommand;

                                    // Deletes matching DealingProtocol rows in chunks until none
                                    // remain, then inserts one new request with Status 0.
                                    // string.Format fills {0} with the chunk size and {1} with the
                                    // agent device key.
                                    const string DeQueue = @"
                                 Declare @DeviceNameValue[nvarchar](200) = @DeviceName; 
                                 WHILE (1 = 1)
                                 BEGIN
                    	                Delete TOP({0}) FROM [DealingProtocol] WITH (ROWLOCK) 
                                         Where [RequestCode] = @RequestCode and 
                                             [Entity_Key] = @Entity_Key and 
                                             [RequestCommand] like @RequestFind;
                                     IF @@ROWCOUNT = 0
                                       BREAK;
                                 END
					                INSERT INTO [DealingProtocol]
						                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand],[AgentDevice_Key], [DeviceName], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
						                 (@Entity_Key,@EntityID,@DataSource_Key, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand,{1}, @DeviceName,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";

                                    // @Return is "S" followed by the step ID; @RequestCommand
                                    // carries the full command, including the entity prefix.
                                    var dsparam = new SqlParameter[]
                                    {
                                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value =int.Parse(Default.vEntity_Key)},
                                    new SqlParameter("@EntityID", SqlDbType.NVarChar,200) {Value = Default.vEntity_EntityID},
                                    new SqlParameter("@DataSource_Key", SqlDbType.Int) {Value = dataSource.vDataSource_Key},
                                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = DeviceKey},
                                    new SqlParameter("@DDeviceName", SqlDbType.NVarChar,200) {Value = DSConstantArea.EnvrmFullNam},
                                    new SqlParameter("@DeviceName", SqlDbType.NVarChar,200) {Value = RemoteDevice},
                                    new SqlParameter("@PID", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                                    new SqlParameter("@RefreshRunID", SqlDbType.NVarChar,200) {Value = DSInstanceControl.RunIDInstance_Old},
                                    new SqlParameter("@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                                    new SqlParameter("@Return", SqlDbType.NVarChar,200) {Value = $"S{steps.ObjectID}"},
                                    new SqlParameter("@RequestFind", SqlDbType.NVarChar,200) {Value = "%"+RequestFind+"%"},
                                    new SqlParameter("@RequestCode", SqlDbType.Int) {Value = (int)DataService.Operations.TableRefresh},
                                    new SqlParameter("@Enabled", SqlDbType.Int) {Value =1},
                                    new SqlParameter("@Status", SqlDbType.Int) {Value =0},
                                    new SqlParameter("@RequestCommand", SqlDbType.NVarChar) {Value = RequestCommand}
                                    };

                                    // SQLBlockSize1K sets the delete chunk size, and DeviceKey is
                                    // written as the AgentDevice_Key column.
                                    MetaDataSystem.ExecuteNonQuery(string.Format(DeQueue, SQLBlockSize1K, DeviceKey), paramCollection: dsparam);

                                    // Marks the step claimed, starts a local instance with the
                                    // full command line, and records its ID as awaited.
                                    steps.SenseMarker = 2;
                                    DSWinOperatingSystem.StartDsInstance(RequestCommand);
                                    idto.Add($"{steps.ObjectID}", DateTime.Now);

                                    #endregion

                                    #endregion rev1
                                }

                                // The first command sent sets AgentProtocol_Key through
                                // SetAgentProtocolKey; later commands leave it as it is.
                                if (AgentProtocol_Key == 0 && !string.IsNullOrEmpty(RequestCommand))
                                {
                                    AgentProtocol_Key = SetAgentProtocolKey(RequestCommand);
                                }
                                // Cleared on each pass, so a command is never reused for the next
                                // step or by the clean-up further down.
                                RequestCommand = string.Empty;

                                // Waits when the thread limit is reached, at the last step, or
                                // once async has ended, polling until idto changes size. For
                                // example, with a limit of 4 and four instances running, it waits
                                // until one finishes, then dispatches the next.
                                if ((DSConstantArea.DefaultAsyncThreadLimit == idto.Count) || (i == DicRefreshSteps.Count - 1) || !AsyncWorking)
                                {
                                    var contb = idto.Count;
                                    while (contb > 0 && idto.Count == contb)
                                    {
                                        DSTaskbarItem = MonitorStackControl(ref idto, ref Refeshstep, DeviceKey, RemoteDevice, AgentProtocol_Key);
                                    }

                                    // Once async has ended, the differing step is left for its own
                                    // call and the loop stops.
                                    if (!AsyncWorking)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (AgentProtocol_Key == 0 && !string.IsNullOrEmpty(RequestCommand))
                            {
                                AgentProtocol_Key = SetAgentProtocolKey(RequestCommand);
                            }
                            RequestCommand = string.Empty;

                            // Drains every remaining instance, then the grouped IDs in idtogr,
                            // before control returns.
                            while (idto.Count > 0)
                            {
                                DSTaskbarItem = MonitorStackControl(ref idto, ref Refeshstep, DeviceKey, RemoteDevice, AgentProtocol_Key);
                            }
                            while (idtogr.Count > 0)
                            {
                                DSTaskbarItem = MonitorStackControl(ref idtogr, ref Refeshstep, DeviceKey, RemoteDevice, AgentProtocol_Key);
                            }
                            Default.DSUtilLog(string.Format("Regaining execution control Device {0}({1})", DSConstantArea.EnvrmFullNam, DSConstantArea.EnvrmDeviceKey), "", DSConstantArea.ETLExecutableName, 80);


                            // When the current step was dispatched as an instance (marker 2), it
                            // returns without loading here, like a hand-off.
                            if (Refeshstep.SenseMarker == 2)
                            {
                                ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
                                return RefreshReturnStatus > 0;
                            }
                        }
                    }
                    #endregion Async
                }

                #region Inicio carregamentos

                try
                {
                    // Reports the step as started; a failure here is ignored, so loading still
                    // goes ahead.
                    DSSocket.Update(1, RefreshReturnStatus, Refeshstep.ObjectID.ToString(), Refeshstep.ObjectType.ToString(), Refeshstep.ObjectName);
                }
                catch { }

                // Starts the table ping timer for the local load.
                DSTimers.LoadPingTableON();

                #region Abort Final
                // With an active job, stamps its key on every ETL log row of this run that carries
                // a different key.
                if (!string.IsNullOrEmpty(Job_Key_Active))
                {
                    var query = $@"
                 UPDATE {Default.vMetaDataSystem_zLog_ETLName}
                    SET [Job_Key] = @Job_Key
                          WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID} and 
                                 [Job_Key] <> @Job_Key";

                    var dsparam = new SqlParameter[]
                    {
                        new SqlParameter("@RefreshRunID", SqlDbType.NVarChar) {Value = DSInstanceControl.RunIDInstance_Old},
                        new SqlParameter("@Job_Key", SqlDbType.NVarChar) {Value = Job_Key_Active}
                    };

                    MetaDataSystem.ExecuteNonQuery(query, paramCollection: dsparam);
                }

                // Removes agent-protocol rows whose command contains RequestCommand, when one is
                // set.
                if (!string.IsNullOrEmpty(RequestCommand))
                    DSSocket.ClearAgentProtocol("%" + RequestCommand + "%", (int)DataService.Operations.TableRefresh);

                #endregion Abort Final
                // Runs the garbage-collector helper before the access check and the load.
                Clear_Garbage_Collector();

                // Checks access for the statement and its associated tables with code "8";
                // ReleaseAccess_Allowed in the finally block releases it.
                CheckAllowed_access(Statement.vStatement_Key, Statement.vStatement_Name_Statement, Statement.TablesAssociates, "8");

                // Builds the connection string when none is stored. An empty result marks the
                // source Unavailable, and the block loop then reports error 0404 instead of
                // loading.
                if (string.IsNullOrEmpty(dataSource.vDataSource_ConnectionStrings))
                {
                    dataSource.vDataSource_ConnectionStrings = MountConnectionStrings(dataSource);
                }

                if (string.IsNullOrEmpty(dataSource.vDataSource_ConnectionStrings))
                {
                    dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                }

                // An abort already flagged skips all set-up and loading: the stored message is set
                // again, and the result stays false.
                var AbortedProcess = IsAbortProcess();
                if (AbortedProcess)
                {
                    SetMessageResult(ComandResult, ComandAbort);
                    RefreshStepResult = false;
                }
                else
                {
                    // Resets the paging state. The block page limit is rows per read times the
                    // block limit; for example, vDataSource_ORead 5000 with a block limit of 10
                    // gives 50000.
                    Odata_BlockCount = DSBulkCopy_RowCount = 0;
                    Odata_BlockLimit = Odata_DefaultBlockLimit;
                    Odata_RowPageLimit = dataSource.vDataSource_ORead;
                    Odata_BlockPageLimit = Odata_RowPageLimit * Odata_BlockLimit;

                    RefreshUIDisplay.DSTskTitleInf = Statement.vStatement_Name_Statement;

                    // Clears the shared date, count, offset and query-option strings, so nothing
                    // from the previous table carries over.
                    Default.DTBSDateSTARP =
                    Default.DSOdt_DTCNT =
                    dataSource.vDataSource_OdataLoadDSCharOffset =
                    DSConstantArea.gAppCstWannelist =
                    Odata_Query_Option =
                    string.Empty;

                    // Clears the statement's mapping work state; the next line resets every remap,
                    // skip and block-reading flag.
                    DSCMapping.ClearWork(Statement);

                    Statement.Work_Ctrl_Remapping = Statement.Work_Ctrl_RemapReset = Load_Initial = Load_ConstantAccuracy = Odata_ActiveSkipMode = Odata_ActiveBlock_to_Review = Odata_ActiveBlockReading = false;

                    // EOF and the external flag start true for the first read.
                    Odata_atExt = Odata_IsEOF = true;

                    // When no output table name is set, it is derived from the statement name with
                    // brackets and harps removed.
                    if (string.IsNullOrEmpty(DSDataWarehouse.TableName_Out))
                    {
                        DSDataWarehouse.TableName_Out = DSToolkitBase.DSUnWithoutHarps(DSToolkitBase.DSUnBracket(Statement.vStatement_Name_Statement));
                    }

                    Statement.Work_LoadType = Refeshstep.Obj_LoadType = Statement.vStatement_LoadType;

                    // For OData sources with an Upsert or User load type: a load job of type 1 is
                    // an initial load that drops the _Temp, _Temp2, _TempStamp and _TempClone
                    // tables if they exist and runs User as Upsert. Otherwise an empty target
                    // table also makes it an initial load.
                    if (IsOdata((DataSource_Type)dataSource.vDataSource_TypeID) && Odata_BlockCount == 0)
                    {
                        if (int.Parse(Refeshstep.Obj_LoadType) == (int)Statement_LoadType.Upsert ||
                            int.Parse(Refeshstep.Obj_LoadType) == (int)Statement_LoadType.User)
                        {
                            if (RefreshTypeLoadJob == 1)
                            {
                                Load_Initial = true;
                                DataWarehouse.ExecuteNonQuery(IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + $@"
                         DROP TABLE[{DSDataWarehouse.TableSchemaName_Out}].[{DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp"}];
                     " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp2") + $@"
                         DROP TABLE[{DSDataWarehouse.TableSchemaName_Out}].[{DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp2"}];
                     " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempStamp") + $@"
                         DROP TABLE[{DSDataWarehouse.TableSchemaName_Out}].[{DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempStamp"}]; 
                     " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempClone") + $@"
                         DROP TABLE[{DSDataWarehouse.TableSchemaName_Out}].[{DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_TempClone"}];");

                                if ((int.Parse(Refeshstep.Obj_LoadType) == (int)Statement_LoadType.User))
                                {
                                    Statement.Work_LoadType = ((int)Statement_LoadType.Upsert).ToString();
                                }
                            }
                            else
                            {
                                var namestep = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out);
                                var schmstep = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out.ToString());
                                if (DataWarehouse.DSCount(namestep, schmstep) == 0)
                                {
                                    Load_Initial = true;
                                }
                            }
                        }
                    }

                    // Sets the job type to -1 and clears the delta condition before the first
                    // RefreshTable call.
                    Work_JobType = -1;
                    Delta_Conditional_Source_Value = string.Empty;
                }
                #endregion Inicio carregamentos

                // rstep keeps the previous attempt's message for the retry log line.
                var rstep = string.Empty;
                var NextBlock = true;
                // Runs once per page block. A completed full block sets NextBlock and resets
                // LoadFailure, giving each block four attempts of its own.
                while (NextBlock)
                {
                    NextBlock = false;

                    if (!AbortedProcess)
                    {
                        #region Verifica Recursos / determina parametros

                        RefreshStepResult = false;
                        rstep = ComandResult;
                        ClearResult();

                        // An Unavailable source is not loaded unless VerifyOutdated returns true.
                        // The message is appended to the previous one, or else becomes error 0404.
                        if (dataSource.vDataSource_Status == DataSourceStatus.Unavailable && !DSDatasource.VerifyOutdated(Statement.vStatement_DataSource_Key))
                        {
                            var DSInformation = "There was an error communicating with the data source(" + dataSource.vDataSource_Name + "). Check your credentials and try again.If this error persists, contact your data base administrator.";
                            if (!string.IsNullOrEmpty(rstep))
                            {
                                MergeMessageResult(rstep + DSConstantArea.gAppCstLineSkip + DSInformation, false);
                            }
                            else
                            {
                                SetMessageResult(string.Format("[DS ERROR: 0404,{0}] {1}", DSToolkitBase.LineNumber(), DSInformation), true);
                            }

                            RefreshStepResult = false;
                        }
                        #endregion Verifica Recursos / determina parametros
                        else
                        {
                            // Up to four attempts (Step_p 0 to 3), counted on from LoadFailure,
                            // which rises each pass. A cancellation before an attempt ends the
                            // loop.
                            for (int Step_p = LoadFailure; Step_p < 4; Step_p++)
                            {

                                LoadFailure++;
                                try
                                {
                                    // ThrowIfCancellationRequested serves as a test: the catch
                                    // breaks out, and the finally logs the cancellation.
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch
                                {
                                    break;
                                }
                                finally
                                {
                                    if (Default.cancelToken.Token.IsCancellationRequested)
                                    {
                                        Default.DSUtilLog(" Is Cancellation Requested : " + Statement.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                                    }
                                }

                                #region Carregamento Tabela

                                // Label for the log line: "Retry # n", or "Next block of data"
                                // while block reading is active and no error is pending.
                                var rstmode = "Retry # " + Step_p.ToString().Trim();
                                if (Odata_ActiveBlockReading && string.IsNullOrEmpty(ComandResult))
                                {
                                    rstmode = "Next block of data";
                                }

                                // From the second attempt on, logs the previous and current
                                // messages and pauses for DefaultTimeThreadSleep. An error turns
                                // on remapping, and a repeated error or a third attempt also
                                // forces a mapping reset.
                                if (Step_p > 0)
                                {
                                    try
                                    {

                                        if (!string.IsNullOrEmpty(rstep))
                                        {
                                            Default.DSUtilLog($@"         {Statement.vStatement_Name_Statement}  {rstmode}  
                                        {rstep.Trim().Replace(DSConstantArea.gAppCstLineSkip, "")}
		        					   {Data_Source_Statement}
			        					   [{DSDataWarehouse.TableSchemaName_Out.ToString().Trim()}].[{DSDataWarehouse.TableName_Out}] ({Statement.Work_LoadTempStructure}", "_", DSConstantArea.ETLExecutableName, 20);
                                        }

                                        // A message containing Odata[0200] ends the attempts
                                        // without another RefreshTable call.
                                        if (ComandResult.Contains("Odata[0200]"))
                                        {
                                            break;
                                        }
                                        else if (!string.IsNullOrEmpty(ComandResult))
                                        {
                                            Default.DSUtilLog($@"         {Statement.vStatement_Name_Statement}  {rstmode}  
                                {ComandResult.Trim().Replace(DSConstantArea.gAppCstLineSkip, "")}
								   {Data_Source_Statement}
								   [{DSDataWarehouse.TableSchemaName_Out.ToString().Trim()}].[{DSDataWarehouse.TableName_Out}] ({Statement.Work_LoadTempStructure}", "_", DSConstantArea.ETLExecutableName, 20, true);
                                        }
                                        RefreshUIDisplay.DSTskEvCpLine = "         " + rstmode + " - " + Statement.vStatement_Name_Statement;

                                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                        if (!string.IsNullOrEmpty(ComandResult))
                                        {
                                            if (Statement.Work_Ctrl_Remapping || Step_p > 1)
                                            {
                                                Statement.Work_Ctrl_RemapReset = true;
                                            }
                                            Statement.Work_Ctrl_Remapping = true;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    // The first attempt starts with remapping off.
                                    Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = false;
                                }

                                // Structural inspection or an empty column list always forces a
                                // full remap.
                                if (StructuralInspector || (Statement.vStamentColumnsList.Count == 0))
                                {
                                    Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = true;
                                }

                                ClearResult();

                                // Gives the step the statement's stats key when the step has none.
                                if ((Statement.ObjectStats_Key > 0) && (Refeshstep.ObjectStats_Key == 0))
                                {
                                    Refeshstep.ObjectStats_Key = Statement.ObjectStats_Key;
                                }

                                // Runs the load; RefreshTable leaves any error in ComandResult,
                                // and that text drives the handling below.
                                RefreshStepResult = RefreshTable(Refeshstep.ObjectID, Refeshstep.ObjectName, Refeshstep.Obj_LoadType);

                                if (!string.IsNullOrEmpty(ComandResult))
                                {
                                    // On the fourth attempt, error 01052 or an invalid object name
                                    // flags an abort for the whole process.
                                    if (Step_p > 2)
                                    {
                                        if ((ComandResult.ToString().Contains("01052") && !IsAbortProcess()))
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
                                        // On earlier attempts without an abort, a message
                                        // containing "conver" turns on bDSLoadForceVMaxAll for the
                                        // rest of the process.
                                        if (!Default.bDSLoadForceVMaxAll && ComandResult.ToString().ToLower().Contains("conver"))
                                        {
                                            Default.bDSLoadForceVMaxAll = true;
                                        }
                                        // A column error, with no reset yet and VMax off, reverses
                                        // the column list and forces remapping.
                                        if (!Statement.Work_Ctrl_RemapReset && !Default.bDSLoadForceVMaxAll && ComandResult.ToString().ToLower().Contains("column"))
                                        {
                                            Statement.vStamentColumnsList.Reverse();
                                            Statement.Work_Ctrl_Remapping = Statement.Work_Ctrl_RemapReset = true;
                                        }
                                        // Any error left without a reset turns on mapping
                                        // verification for the next attempt.
                                        if (!Statement.Work_Ctrl_RemapReset)
                                        {
                                            Default.DSUtilLog("Enable column mapping verification.", "_", DSConstantArea.ETLExecutableName, 50);
                                            Statement.Work_Ctrl_RemapReset = Statement.Work_Ctrl_Remapping = true;
                                        }
                                        // MappingNativeTable can overwrite the message fields, so
                                        // the error text and critical flag are saved before it and
                                        // restored after it.
                                        if (Statement.Work_Ctrl_Remapping)
                                        {
                                            var ResultError = ComandResult;
                                            var SzCritical = ComandAbort;
                                            DSCMapping.MappingNativeTable(Statement);
                                            SetMessageResult(ResultError, SzCritical);
                                        }
                                    }
                                    else if (RefreshReturnStatus > 0)
                                    {
                                        // With an abort already flagged and a positive status,
                                        // retrying stops at once and the row count is cleared.
                                        RefreshReturnStatus = -1;
                                        DSBulkCopy_RowCount = 0;
                                        RefreshStepResult = false;
                                        break;
                                    }


                                    // A message containing 0303 or 0404 marks the source
                                    // Unavailable, so the result text shows the unavailable skip.
                                    if (dataSource.vDataSource_Status != DataSourceStatus.Unavailable)
                                    {
                                        if (ComandResult.ToString().Contains("0303") || ComandResult.ToString().Contains("0404"))
                                        {
                                            dataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                                        }
                                    }

                                    // A new abort ends the retries with the message merged.
                                    if (IsAbortProcess())
                                    {
                                        MergeMessageResult(ComandResult, ComandAbort);
                                        RefreshStepResult = false;
                                        break;
                                    }

                                    // From the third attempt on, an invalid column length error
                                    // turns VMax on, and Step_p-- repeats the same attempt number
                                    // once more. Because VMax then stays on, this happens at most
                                    // once while the flag remains set.
                                    if (!Default.bDSLoadForceVMaxAll && Step_p > 1 && ComandResult.ToString().ToLower().Contains("invalid") && ComandResult.ToString().ToLower().Contains("column") && ComandResult.ToString().ToLower().Contains("length"))
                                    {
                                        Default.bDSLoadForceVMaxAll = true;
                                        Step_p--;
                                        ClearResult();
                                    }

                                }

                                DSTimers.RefreshUpdatedLineCounter.Stop();
                                #endregion Carregamento Tabela

                                // Success ends the attempts; otherwise cancellation is checked
                                // again before the next try.
                                if (RefreshStepResult)
                                {
                                    break;
                                }
                                else
                                {
                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                    finally
                                    {
                                        if (Default.cancelToken.Token.IsCancellationRequested)
                                        {
                                            Default.DSUtilLog(" Is Cancellation Requested : " + Statement.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #region Final

                    {
                        // Clears the warehouse's direct command before building the result text.
                        DataWarehouse.Direct_Command = string.Empty;

                        string Load_Actions = "loaded";
                        // Pads the object name to ObjectSpace characters, so the status texts line
                        // up.
                        string space = DSVariableArea.DSFSpace(ObjectSpace - (Refeshstep.ObjectName.Length));


                        #region Final resultado

                        // In structural-inspection mode the text depends only on whether the ref
                        // status is 1 at this point.
                        if (StructuralInspector == true)
                        {
                            if (RefreshReturnStatus == 1)
                                DSTaskbarItem = Refeshstep.ObjectName + space + " Verified!";
                            else
                                DSTaskbarItem = Refeshstep.ObjectName + space + " Structural Failure!";
                        }
                        else if (ComandResult.ToString().Contains("8235") || (dataSource.vDataSource_Status == DataSourceStatus.Unavailable))
                        {
                            // Code 8235 (frozen table) or an Unavailable source gives a skip text,
                            // and the frozen message is cleared.
                            if (ComandResult.ToString().Contains("8235"))
                            {
                                Load_Actions = " Skip, This table is frozen.";
                                ClearResult();
                            }
                            else
                            {
                                Load_Actions = " Skip, This data source(" + dataSource.vDataSource_Name + ") Unavailable.";
                            }

                                DSTaskbarItem = Refeshstep.ObjectName + space + Load_Actions;

                        }
                        else
                        {

                            // Picks the verb from Load_TitleControl. Later checks win, so a title
                            // holding both "upsert" and "full" shows "loaded".
                            if (Load_TitleControl.ToLower().Contains("replace"))
                                Load_Actions = "replaced";

                            if (Load_TitleControl.ToLower().Contains("upsert"))
                                Load_Actions = "upserted";

                            if (Load_TitleControl.ToLower().Contains("append"))
                                Load_Actions = "appended";

                            if (Load_TitleControl.ToLower().Contains("*") || Load_TitleControl.ToLower().Contains("full"))
                                Load_Actions = "loaded";

                            try
                            {
                                // Cancellation here sets SenseMarker to -1 and returns false. The
                                // finally block then sets the status to -1 and the marker back to
                                // 1.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                Refeshstep.SenseMarker = -1;
                                ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
                                return false;
                            }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                {
                                    Default.DSUtilLog(" Is Cancellation Requested : " + Statement.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000, 0);
                                }
                            }

                            // A successful read that filled exactly Odata_BlockLimit blocks means
                            // more data may follow. The block is counted, the running total is
                            // shown and logged, LoadFailure is reset, and the outer loop goes
                            // round for the next block.
                            if ((Odata_ActiveBlockReading && Odata_BlockLimit == Parcial_BlockCounter) & RefreshStepResult)
                            {
                                Odata_BlockCount++;
                                if ((DSConstantArea.IsActiveInterface) && (!Odata_ActiveSkipMode))
                                {
                                    RefreshUIDisplay.DSTskTitleInf = string.Format("{0}{1}{2:#,##0} rows {3}", Refeshstep.ObjectName, DSConstantArea.gAppCstLineBreak, DSBulkCopy_RowCount, Load_Actions);
                                }
                                Default.DSUtilLog(string.Format("            End of Page Block {0}, partial total of {1:#,##0} rows {2}", Odata_BlockCount, DSBulkCopy_RowCount, Load_Actions), "_", DSConstantArea.ETLExecutableName, 39);

                                LoadFailure = 0;
                                NextBlock = true;
                                continue;
                            }
                            // With rows loaded and the interface active, the taskbar shows the row
                            // count and verb.
                            if (DSBulkCopy_RowCount > 0 & RefreshStepResult && DSConstantArea.IsActiveInterface)
                            {
                                DSTaskbarItem = string.Format("{0}{1}({2:#,##0} rows {3})", Refeshstep.ObjectName, space, DSBulkCopy_RowCount, Load_Actions);
                                RefreshReturnStatus = 2;
                            }
                            else if (!string.IsNullOrEmpty(ComandResult))
                            {
                                // When a message is present, the text shows the row count on
                                // success or "- Failure" otherwise.
                                DSTaskbarItem = Refeshstep.ObjectName + (RefreshStepResult ? $"{space}({DSBulkCopy_RowCount:#,##0} rows {Load_Actions})" : space + $"- Failure");
                                RefreshReturnStatus = RefreshStepResult ? 2 : -1;
                            }
                            else
                            {
                                // With no rows shown and no message, the default text still
                                // reports the row count, which may be 0.
                                DSTaskbarItem = string.Format("{0}{1}({2:#,##0} rows {3})", Refeshstep.ObjectName, space, DSBulkCopy_RowCount, Load_Actions);
                                RefreshReturnStatus = 2;
                            }
                        }

                        #endregion Final resultado

                    }
                    #endregion Final
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the statement name. RefreshStepResult keeps its
                // last value, so the finally block still decides the status.
                Default.DSUtilLog(" ToDo Load Table: " + Statement.vStatement_Name_Statement + " - Process failed! [" + ex.Message + "]", Default.GetExceptionInformation(ex));
            }
            finally
            {
                Clear_Garbage_Collector();
                // This overrides every status set earlier in the method, including the 2 and -1
                // set in the result block and the -1 set when an abort is already flagged: the ref
                // argument leaves as 2 on success and -1 otherwise. A step handed off to a remote
                // agent or async instance (SenseMarker still 2) keeps the status it came in with,
                // since the agent reports its own result. The early returns above have already
                // computed their bool from the value as it was before this line.
                if (Refeshstep.SenseMarker != 2)
                    RefreshReturnStatus = RefreshStepResult ? 2 : -1;
                // Only failures are written to the step's zLog_ObjectStats row, as the negative
                // status with the update time.
                if (Refeshstep.ObjectStats_Key > 0 && RefreshReturnStatus < 0)
                {
                    MetaDataSystem.ExecuteNonQuery(string.Format($@" 
                        -- DSSocket.Update ObjectStats Status(FINAL) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                Set  [UpdatedAt] = Getdate(), 
                                     [Status] = {RefreshReturnStatus} 
                                From [zLog_ObjectStats]  
                                    Where [zLog_ObjectStats_Key] = {Refeshstep.ObjectStats_Key};"), MetaDataSystem.SQLCommandTimeoutShortSeconds);
                }

                // Marks the step done for any later call, whatever path was taken, then releases
                // access for the statement and its associated tables.
                Refeshstep.SenseMarker = 1;
                ReleaseAccess_Allowed(Statement.vStatement_Key, DSInstanceControl.DSProcessRunID, Statement.TablesAssociates);
            }
            // Returns the result of the last RefreshTable attempt, or false when no load ran.
            return RefreshStepResult;
        }
        #endregion ToDoLoadTable
    }
    #endregion RefreshControl
}
