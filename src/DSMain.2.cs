/*
 * Starts a refresh of whatever is selected in the warehouse tree and configures the source panel
 * for a chosen data source. RefreshNow turns the selected node into refresh steps held in the
 * shared RefreshControl lists. A statement node yields one step; a data-source node yields one
 * step per unfrozen statement of that source. It then picks the executing device, creates a new
 * run instance and writes DealingProtocol rows, plus AgentProtocol rows for a remote device, in
 * one parameterized SQL batch. Finally it starts the instance locally or pings the remote agent.
 * Timers, tooltips and the user watchdog are paused during the run and restored in the finally
 * blocks, and the step lists are cleared there, so they only live for one call.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Linq;
using System.Timers;
using System.Data;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using CsvHelper.Configuration;
using System.Collections.Concurrent;
using ds.tools.lib;
using DSDatabaseObjects = EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    /// <summary>
    /// Actions numbered from 1; DSAMonitoring is compared with LlControl at the end of RefreshNow
    /// to decide whether the primary-key warning is shown.
    /// </summary>
    enum DSExecutableActions
    {
        DSAExecute = 1,
        DSACorrect = 2,
        DSAMonitoring = 3,
    }

    public partial class DSMain : Form
    {
        #region private void RefreshNow()
        /// <summary>
        /// Runs only its real work when Editmode is Refresh; in other modes it just saves pending
        /// edits and restores the UI. Early returns inside the outer try still run its finally
        /// block, but they skip the ControlUIBlockUse call at the end.
        /// </summary>
        private void RefreshNow()
        {
            if (tvwDWTables.SelectedNode == null)
            {
                // With nothing selected, the buttons are reset and the method leaves before any
                // timer is stopped, so nothing needs restoring.
                SetDWTButtonsState(false, false, false ,false ,false ,false, false,true,false, false);
                return;
            }
            // Tooltips and the notification timer are switched off for the run; the outer finally
            // switches both back on.
            toolTipBtn.Active = false;
            tNotificationandAccessControl.Stop();

            // The master device is only the starting value; it is replaced below by the warehouse
            // writing device and later by the device chosen for the steps.
            string wDeviceName = DSUtil.MasterDeviceName;
            int wDevice_key = DSUtil.MasterDevicePK;
            // A token cancelled by an earlier call, for example by the busy-source checks below,
            // is disposed and replaced so this run starts with a fresh token.
            if (Default.cancelToken.Token.IsCancellationRequested == true)
            {
                Default.cancelToken.Dispose();
                Default.cancelToken = new CancellationTokenSource();
            }
            // ThisDeviceWork is called when no writing device name is set yet, before that name is
            // read on the next line.
            if (string.IsNullOrEmpty (DSDatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName))
            {
                DSDatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
            }

            wDeviceName = DSDatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName; 
            // The key is looked up by name, so it follows whichever writing device name is current
            // at this point.
            wDevice_key = DSUtil.DSGetAgentKeybyName(wDeviceName);

            try
            {
                b_Upload.Enabled = false;
                TreeNode wNode = null;
                // Any exception while reading the selection re-enables the form and leaves; the
                // outer finally then restores timers and the watchdog.
                try
                {
                    if (tvwDWTables.SelectedNode == null)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    Enabled = true;
                    return;
                }

                // A level 0 node is a data source, and its Name holds the data source key used for
                // the busy check.
                if (tvwDWTables.SelectedNode.Level == 0)
                {
                    wNode = tvwDWTables.SelectedNode;
                    // If the data source still has a pending process, the user is told to wait,
                    // the shared token is cancelled and nothing is queued.
                    if (Default.VerifyIfDataSourceIsInAwait(int.Parse(wNode.Name)))
                    {
                        Default.DSUtilLog("There is a process in progress that must be completed before it starts up, wait and try in a few moments."
                            , "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, DSConstantArea.UIAtive, 0, 0);
                        Default.cancelToken.Cancel();
                        return;
                    }
                }
                else
                {
                    // A level 1 node is used as is, and a deeper node is replaced by its parent.
                    // Either way wNode sits at level 1, and wNode.Parent is the data-source node
                    // whose Name holds the key.
                    wNode = tvwDWTables.SelectedNode.Level== 1 ? tvwDWTables.SelectedNode: tvwDWTables.SelectedNode.Parent;
                    if (Default.VerifyIfDataSourceIsInAwait(int.Parse(wNode.Parent.Name)))
                    {
                        Default.DSUtilLog("There is a process in progress that must be completed before it starts up, wait and try in a few moments.",
                            "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true,
                            DSConstantArea.UIAtive, 0, 0);
                        Default.cancelToken.Cancel();
                        return;
                    }
                }
                // dsKey is a data source key for a level 0 selection and a statement ID otherwise;
                // the branches below parse it with that meaning.
                String dsKey = wNode.Name;

                ProcessExecutionNotificationDisplay();

                // The user watchdog stays off until the outer finally turns it back on, so it
                // cannot interfere while the refresh is being queued.
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                lTurnOffBuildColumnsList();
                // Edits are saved first when statements are pending or the form is in any mode
                // other than Refresh or Clear, so the refresh works on stored definitions.
                if (StatementStatus > 0 || (Editmode != (int)DSEditMode.Refresh && Editmode != (int)DSEditMode.Clear))
                {
                    bSaveAll();
                }

                try
                {
                    // PSaveAll runs only outside Refresh mode, and in that case the refresh body
                    // below is skipped.
                    DSInstanceControl.StartInstance();
                    if (Editmode != (int)DSEditMode.Refresh)
                    {
                        PSaveAll();
                    }
                    // Clears the active job key, the scheduled job keys and earlier results so no
                    // state from a previous run leaks into this one.
                    DSDatabaseObjects.LoadControl.RefreshControl.Job_Key_Active = string.Empty;
                    Default.vRefreshSchedule_Job_Key.Clear();
                    // The form position and size are copied into Default before the refresh
                    // starts.
                    Default.DSLocation = this.Location;
                    Default.DSFormSize = this.Size;

                    DSDatabaseObjects.LoadControl.RefreshControl.ClearResult();

                    Default.RefreshBat = false;
                    // Marks this run as a table-level refresh and not a batch refresh.
                    DSSecurity.iRefresh_Type = (int)RefreshType.Table;

                    string wRequestCommand = "";
                    long wProcessRunID;

                    // Only Refresh mode builds and dispatches steps; the five collections are
                    // emptied first because steps are appended to them below.
                    if (Editmode == (int)DSEditMode.Refresh)
                    {
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Name.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Type.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121ObjId.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Parameter.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Clear();

                        string wPrefix = string.Empty;
                        string wConfiguredName = string.Empty;
                        int wSelectedDataSourceKey = -1;

                        // With no data sources loaded, wSelectedDataSourceKey stays -1 and the
                        // whole dispatch block is skipped.
                        if (Default.dicDataSource.Count > 0)
                        {
                            try
                            {
                                // SelectedStatementID is reset to -1 and set to the statement ID
                                // only when a statement node is selected.
                                SelectedStatementID = -1;
                                if (tvwDWTables.SelectedNode.Level == 0)
                                {
                                    // The prefix is the trimmed data source alias plus a dot; for
                                    // a statement node the alias comes from the data source that
                                    // owns the statement.
                                    wPrefix = Default.dicDataSource[int.Parse(dsKey)].vDataSource_Alias.ToString().Trim() + ".";
                                    wSelectedDataSourceKey = int.Parse(dsKey);
                                }
                                else
                                {
                                    SelectedStatementID = int.Parse(dsKey);
                                    wPrefix = Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Alias.ToString().Trim() + ".";
                                    wSelectedDataSourceKey = Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key;
                                }
                            }
                            catch (Exception)
                            {
                                // A failed lookup throws before wSelectedDataSourceKey is
                                // assigned, so the key stays -1 and nothing is queued.
                                wPrefix = string.Empty;
                            }
                        }

                        if (wSelectedDataSourceKey != -1)
                        {
                            DSDatasource wDataSource = Default.dicDataSource[wSelectedDataSourceKey];
                            // The status is reset to None and the local-device flag is recomputed
                            // before the status is set again further down.
                            wDataSource.vDataSource_Status = DataSourceStatus.None;
                            wDataSource.IsDeviceHere = Default.IsDeviceHere(wDataSource.vDataSource_AgentDevice_Key, true);
                            var wRFMessage = "";
                            // A node with a parent is a single statement and gives one step. A
                            // level 0 node refreshes every statement of the data source.
                            if (wNode.Parent != null)
                            {
                                // The alias prefix is prepended unless the node text already
                                // starts with the prefix followed by another dot.
                                if (!wNode.Text.ToString().StartsWith(wPrefix + "."))
                                {
                                    wConfiguredName = wPrefix + wNode.Text;
                                }
                                else
                                {
                                    wConfiguredName = wNode.Text.ToString();
                                }
                                // The four RFSH121 lists are filled in parallel, so index i in
                                // each describes the same object; each add must keep them aligned.
                                DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Name.Add(wConfiguredName);
                                DSDatabaseObjects.LoadControl.RefreshControl.RFSH121ObjId.Add(wNode.Name);
                                DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Type.Add("1");
                                DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Parameter.Add(string.Empty);

                                // Each step is built as a checked table-type step with load type
                                // "0", an empty parameter and a zeroed return and error message.
                                DSRefeshsteps wDSRefeshsteps = new DSRefeshsteps();
                                wDSRefeshsteps.ObjectID = int.Parse(wNode.Name);
                                wDSRefeshsteps.ObjectType = (int)DSExecutionObject.DSETableName;
                                wDSRefeshsteps.ObjectName = wConfiguredName;
                                wDSRefeshsteps.Obj_Parameter = string.Empty;
                                wDSRefeshsteps.Obj_Checkd = true;
                                wDSRefeshsteps.Obj_LoadType = "0";
                                wDSRefeshsteps.Ret_MSNError = "";
                                wDSRefeshsteps.Return = 0;

                                // Setando os valores de Device aonde o proximo processo devera ser Executado
                                DSDatabaseObjects.LoadControl.RefreshControl.SetDeviceStep(ref wDSRefeshsteps);
                                // SetDeviceStep fills Device and DeviceKey on the step; those
                                // values become the target of this refresh.
                                wDeviceName = wDSRefeshsteps.Device;
                                wDevice_key = wDSRefeshsteps.DeviceKey;

                                // A key of -1 means no device was resolved, so the master device
                                // runs the refresh.
                                if (wDevice_key == -1)
                                {
                                    wDevice_key = DSUtil.MasterDevicePK;
                                    wDeviceName = DSUtil.MasterDeviceName;
                                }

                                try
                                {
                                    // The key joins the object type and ID as decimal text; for
                                    // example, type 1 and ID 42 give 142. If parsing or adding
                                    // throws, for instance when the joined digits exceed the int
                                    // range, the step is left out of the dictionary.
                                    DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Add(int.Parse($"{ wDSRefeshsteps.ObjectType }{ wDSRefeshsteps.ObjectID }"), wDSRefeshsteps);
                                }
                                catch {}
                                // ObjectMaxTitle keeps the longest step name seen; for example,
                                // names of 12 and 20 characters leave it at 20.
                                DSDatabaseObjects.LoadControl.RefreshControl.ObjectMaxTitle = Math.Max(DSDatabaseObjects.LoadControl.RefreshControl.ObjectMaxTitle, wDSRefeshsteps.ObjectName.Length);
                                // The secondary task title is empty for a single table and set to
                                // the data source text in the other branch.
                                DSDatabaseObjects.LoadControl.RefreshUIDisplay.DSTskTitleSup = string.Empty;

                                wRFMessage = $"Refresh { wDSRefeshsteps.ObjectName } table now";
                            } 
                            else {
                                DSDatabaseObjects.LoadControl.RefreshUIDisplay.DSTskTitleSup = wNode.Text.ToString();
                                wRFMessage = $"Refresh { wNode.Text } Datasource now";
                                // Keeps only statements whose data source key equals the selected
                                // key and orders them by statement name, so steps are queued
                                // alphabetically.
                                var wRefreshSteps = (Default.dicStatement
                                    .SelectMany(s => s.Value.vStatement_DataSource_Key == int.Parse(dsKey) ? new KeyValuePair<int, DSStatement>[] { s } : new KeyValuePair<int, DSStatement>[] { })
                                    .ToDictionary(kv => kv.Key, kv => kv.Value))
                                    .OrderBy(v => v.Value.vStatement_Name_Statement);
                                int iT = 0;
                                foreach (KeyValuePair<int, DSStatement> _Key in wRefreshSteps)
                                {
                                    try
                                    {
                                        // Frozen statements get no step; if reading the freeze
                                        // flag throws, the statement is kept.
                                        if (_Key.Value.Work_Ctrl_isFreeze == 1)
                                        {
                                            continue;
                                        }
                                    }
                                    catch {
                                    }
                                    // Uses the same prefix rule as the single-table branch: the
                                    // alias is added unless the name already starts with the
                                    // prefix and another dot.
                                    if (!_Key.Value.vStatement_Name_Statement.StartsWith(wPrefix + ".")){
                                        wConfiguredName = wPrefix + _Key.Value.vStatement_Name_Statement;
                                    } 
                                    else {
                                        wConfiguredName = _Key.Value.vStatement_Name_Statement;
                                    }    
                                    DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Name.Add(wConfiguredName);
                                    DSDatabaseObjects.LoadControl.RefreshControl.RFSH121ObjId.Add(_Key.Value.vStatement_ID);
                                    DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Type.Add("1");
                                    DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Parameter.Add(string.Empty);

                                    // The step fields match the single-table case except that the
                                    // object ID comes from the statement.
                                    DSRefeshsteps wDSRefeshsteps = new DSRefeshsteps
                                    {
                                        ObjectID = _Key.Value.vStatement_ID,
                                        ObjectType = (int)DSExecutionObject.DSETableName,
                                        ObjectName = wConfiguredName,
                                        Obj_Parameter = string.Empty,
                                        Obj_Checkd = true,
                                        Obj_LoadType = "0",
                                        Ret_MSNError = "",
                                        Return = 0
                                    };

                                    // Setando os valores de Device aonde o proximo processo devera ser Executado
                                    if (iT == 0 || string.IsNullOrEmpty(wDeviceName) || wDevice_key <= 0)
                                    {
                                        // The device is resolved only for the first step, or when
                                        // the last result gave no name or a key of zero or less.
                                        // Later steps reuse that device, so all steps of one
                                        // source normally go to the same device.
                                        DSDatabaseObjects.LoadControl.RefreshControl.SetDeviceStep(ref wDSRefeshsteps);
                                        wDeviceName = wDSRefeshsteps.Device;
                                        wDevice_key = wDSRefeshsteps.DeviceKey;
                                    }
                                    else
                                    {
                                        wDSRefeshsteps.Device = wDeviceName;
                                        wDSRefeshsteps.DeviceKey = wDevice_key;
                                    }
                                    
                                    // Falling back to the master device here also gives later
                                    // steps a positive key, so they skip SetDeviceStep.
                                    if (wDevice_key == -1)
                                    {
                                        wDevice_key = DSUtil.MasterDevicePK;
                                        wDeviceName = DSUtil.MasterDeviceName;
                                    }

                                    try
                                    {
                                        // Uses the same joined type-and-ID key as the single-table
                                        // case; a step whose Add throws is left out.
                                        DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Add(int.Parse($"{ wDSRefeshsteps.ObjectType }{ wDSRefeshsteps.ObjectID }"), wDSRefeshsteps);
                                    }
                                    catch {}
                                    DSDatabaseObjects.LoadControl.RefreshControl.ObjectMaxTitle = Math.Max(DSDatabaseObjects.LoadControl.RefreshControl.ObjectMaxTitle, wDSRefeshsteps.ObjectName.Length);
                                    iT++;
                                }
                            }

                            // This check also covers the case where the loop ran no steps and the
                            // device is still unresolved.
                            if (wDevice_key == -1)
                            {
                                wDevice_key = DSUtil.MasterDevicePK;
                                wDeviceName = DSUtil.MasterDeviceName;
                            }
                            // The selected node shows the refresh icon while the request is
                            // queued.
                            tvwDWTables.SelectedNode.SelectedImageIndex = DSMain.IconCode_Refresh;
                            tvwDWTables.SelectedNode.ImageIndex = DSMain.IconCode_Refresh;

                            // Forced run IDs and the process run ID are zeroed so the new instance
                            // below is not tied to a previous run.
                            DSInstanceControl.RunIDInstance_Force = string.Empty;
                            wProcessRunID = 0;
                            DSInstanceControl.DSProcessRunID_Force = DSInstanceControl.DSProcessRunID = wProcessRunID;

                            // The trimmed instance ID goes into the -fi argument, and the job log
                            // value is used as @ProcessRunID in the SQL.
                            string wRefreshRun_ID = DSInstanceControl.NewInstance();
                            string wEntity_instance = wRefreshRun_ID.Trim();
                            var wJobLog = DSInstanceControl.CreateInstance();

                            // In async mode the thread limit is appended with a leading space; for
                            // example, instance X and a limit of 4 give "-fi X  -async 4".
                            string wCommand = $"-fi {wEntity_instance} {(DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "")}";

                            // Socket tracking for this run is set up before any request is
                            // written, so progress can be reported against the run ID and job log.
                            DSSocket.InitializeObjectControl(wRefreshRun_ID, wJobLog);
                            string wReturn = "";
                            string wMetadataCommand = string.Empty;
                            if (wDataSource.vDataSource_Status == DataSourceStatus.Unavailable)
                            {
                                wDataSource.vDataSource_Status = DataSourceStatus.None;
                            }


                            // Without the debug monitor, progress monitoring starts before
                            // dispatch; with it, monitoring starts after the request is sent (see
                            // the end of this block).
                            if (!DSConstantArea.DebugMntrActive)
                            {
                                WebCommunication.StartProgressMonitor(wEntity_instance, wJobLog, wDevice_key, wRFMessage);
                            }

                            // Table refresh: step IDs are joined with semicolons. For example,
                            // steps 12 and 15 give wReturn "S12;15" and "-ls 12;15". A data-source
                            // node, or a table whose step failed to be added, falls to the else
                            // branch and gives "D7" and "-ld 7" for key 7.
                            if (DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Count > 0 && wNode.Parent != null)
                            {
                                foreach (KeyValuePair<int, DSRefeshsteps> _Key in DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps)
                                {
                                    wRequestCommand += _Key.Value.ObjectID.ToString() + ";";
                                }
                                wReturn = "S" + wRequestCommand.Trim(new char[] { ';' });
                                wRequestCommand = $"{ wCommand } -ls { wRequestCommand.Trim(new char[] { ';' }) }";
                            } else {
                                wReturn = $"D{ wSelectedDataSourceKey }";
                                wRequestCommand = $"{ wCommand } -ld {wSelectedDataSourceKey}";
                            }
                            // The local-or-remote decision depends on the target device, not on
                            // the machine that first handled the request.
                            bool wlProcessIsLocalhost = Default.IsDeviceHere(wDevice_key, true);
                            // The batch declares its variables, deletes earlier DealingProtocol
                            // rows with request code 8 for this entity whose command matches
                            // @RequestFind, then inserts the new row. The string-typed values come
                            // from the parameters built below.
                            string wDatabaseCommand = $@"
                                    Declare @Entity_Key Int = {Default.vEntity_Key},@Enabled Int = 1, @Status Int = 0, 
                                        @PID Int = {DSConstantArea.EnvrmProcessID},@AgentDevice_Key Int = {wDevice_key}, @ProcessRunID BigInt = {wJobLog}, 
                                        @RequestCode Int = 8, @DataSource_Key Int = {wSelectedDataSourceKey};

										Delete [DealingProtocol] FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind ;
						                INSERT INTO [DealingProtocol]
							                 ([Entity_Key], [EntityID], DataSource_Key,[Return],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],[Demandant_PID],[Demandant_DeviceName],RefreshRunID,ProcessRunID) values
							                 (@Entity_Key,@EntityID,@DataSource_Key, @Return,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand, @DeviceName,@AgentDevice_Key,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";

                            // When the data source has no dictionary metadata and is SQL Server or
                            // File, a second DealingProtocol row with the metadata request code is
                            // added. The source is then marked Busy and its dictionary set to an
                            // empty string.
                            if (string.IsNullOrEmpty(wDataSource.vDataSource_DictionaryMetadada))
                            {
                                if (wDataSource.vDataSource_TypeID == (int)DataSource_Type.SQLServer ||
                                    wDataSource.vDataSource_TypeID == (int)DataSource_Type.File)
                                {
                                    // The -dk argument with a line marker is included only when
                                    // local text logging is on.
                                    wMetadataCommand = $"-e {Default.vEntity_EntityID}{(DSLog.bWriteLocalTXT ? $" -dk {wDevice_key} R{DSToolkitBase.LineNumber(2016)}" : "")} -rd {wDataSource.vDataSource_Key} -fi {wEntity_instance}";
                                    wDatabaseCommand +=
                                        $@"
					            INSERT INTO [DealingProtocol]
						                 ([Entity_Key], [EntityID], DataSource_Key,[ReceivedAt_DT],[UpdatedAt],[CreatedAt], 
											[RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],[Demandant_PID],
											[Demandant_DeviceName],[RefreshRunID],ProcessRunID) values
						                 (@Entity_Key,@EntityID,@DataSource_Key,Getdate(),Getdate(),Getdate(),
											{(int)DSRequestedAction.DsMetadata},
										    @MetadataCommand,
											@DeviceName,@AgentDevice_Key,@Status,@PID,
											@DDeviceName,@RefreshRunID,@ProcessRunID);";

                                    wDataSource.vDataSource_Status = DataSourceStatus.Busy;
                                    wDataSource.vDataSource_DictionaryMetadada = string.Empty;
                                }
                            }
                            // For a remote device the command gets the same optional -dk prefix
                            // and an AgentProtocol row is queued for the agent.
                            if (!wlProcessIsLocalhost)
                            {
                                wRequestCommand = $"{(DSLog.bWriteLocalTXT ? $" -dk {wDevice_key} R{DSToolkitBase.LineNumber(2025)}" : "")} {wRequestCommand}";
                                // A version mismatch on an active agent is only logged here; the
                                // request is still written.
                                if (DSUtil.DSAgentActive(wDevice_key) && !DSUtil.DSAgentVersion(wDevice_key, DSConstantArea.version))
                                {
                                    Default.DSUtilLog(
                                        $"[Warning :  { DSToolkitBase.LineNumber(2028) } ] Remote process skip, Device({ wDeviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", "", Default.gAppCnstETLProdNam,
                                        IconCode_append, false, false, false, true, 0, 0);
                                }
                                // The AgentProtocol insert is skipped when an awaiting row with
                                // the same request code, device and matching command already
                                // exists, which prevents duplicate queued jobs.
                                wDatabaseCommand += $@"
                                        IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                                                        [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = {(int)DSStatus.Awaiting}) 
					                    INSERT INTO [AgentProtocol]
						                 ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID,[LineOwnerID]) values
						                 (@Entity_Key,@EntityID,0,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID,@LineOwnerID);";

                                // Logs the handover to the remote device together with the full
                                // command line that will be sent.
                                Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {wDeviceName}({wDevice_key})", $"-e {Default.vEntity_EntityID} {wRequestCommand}", Default.gAppCnstETLProdNam, 80, true, DSLog.bDebug_on, false, false, 0, 0);
                            }
                            // ==================================================================================
                            SqlParameter[] wPa_Builder =
                            {
                                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam },
                                new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200) { Value = wDeviceName },
                                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = wRefreshRun_ID },
                                new SqlParameter("@RequestCommand", SqlDbType.NVarChar) { Value = $"-e {Default.vEntity_EntityID} {wRequestCommand}" },
                                new SqlParameter("@Return", SqlDbType.NVarChar, 200) { Value = wReturn },
                                new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) { Value = $"%{wRequestCommand}%" },
                                new SqlParameter("@MetadataCommand", SqlDbType.NVarChar) { Value = wMetadataCommand },
                                new SqlParameter("@LineOwnerID", SqlDbType.NVarChar) { Value = $"{DSConstantArea.OwnerId}" }
                            };

                            // All deletes and inserts go to the metadata database in this single
                            // call, so they are written together before any instance is started.
                            DSDatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(wDatabaseCommand
                                , DSConstantArea.DefaultCommandTimeout, true, true, wPa_Builder, false);

                            // A local device starts the instance directly with the same command
                            // line that was stored in the protocol row.
                            if (wlProcessIsLocalhost)
                            {
                                Default.StartDsInstance($"-e {Default.vEntity_EntityID} {wRequestCommand}", wMasterDevice: "", wMasterRun: "");
                            }
                            else
                            {
                                // An unreachable agent marks the data source Unavailable, adds an
                                // offline warning that names DataSource or Table depending on -ld,
                                // and updates the run through DSSocket.
                                if (!DSSocket.PingAgent(wDevice_key))
                                {
                                    wDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                                    DSDatabaseObjects.LoadControl.RefreshControl.MergeMessageResult
                                        ($"[Warning : {DSToolkitBase.LineNumber(2132)}] Refresh {(wRequestCommand.Contains("-ld") ? "DataSource" : "Table")}, Remote process skip, Device({wDeviceName}) offline.", false);

                                    DSSocket.Update(Default.vEntity_Key, wEntity_instance, 10, -1, "", "", "", 0, DSUtil.DSGetAgentKeybyName(wDeviceName), "");
                                }

                                // A version mismatch also marks the source Unavailable; the
                                // Contains check adds the warning only once per result text.
                                if (!DSUtil.DSAgentVersion(wDevice_key, DSConstantArea.version))
                                {
                                    wDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                                    if (!DSDatabaseObjects.LoadControl.RefreshControl.ComandResult.Contains($"skip, Device({ wDeviceName }) not updated"))
                                    {
                                        DSDatabaseObjects.LoadControl.RefreshControl.MergeMessageResult
                                            ($"[Warning :  { DSToolkitBase.LineNumber(2140) } ] Remote process skip, Device({ wDeviceName }) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", false);
                                    }
                                }
                            }

                            // In debug-monitor mode, progress monitoring starts only after the
                            // request has been written and dispatched.
                            if (DSConstantArea.DebugMntrActive)
                            {
                                WebCommunication.StartProgressMonitor(wEntity_instance, wJobLog, wDevice_key, wRFMessage);
                            }
                        }
                    }
                }
                catch (Exception tE)
                {
                    // Any failure while queuing is shown to the user with error code 8802 and the
                    // upload button's text.
                    MessageBox.Show(b_Upload.Text.ToString() + " [DS ERROR : 8802." + DSToolkitBase.LineNumber(2154).ToString() + "] " + DSConstantArea.gAppCstLineSkip + tE.Message
                                , Default.gAppCnstETLProdNam, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    // Restarts both timers, empties the step lists and logs any accumulated result
                    // text before clearing it, so the next run starts empty.
                    try
                    {
                        tNotificationandAccessControl.Start();
                        tProcessExecutionNotification.Start();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Name.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Type.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121ObjId.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.RFSH121Parameter.Clear();
                        DSDatabaseObjects.LoadControl.RefreshControl.DicRefreshSteps.Clear();
                        if (string.IsNullOrEmpty(DSDatabaseObjects.LoadControl.RefreshControl.ComandResult) == false)
                        {
                            Default.DSUtilLog(DSDatabaseObjects.LoadControl.RefreshControl.ComandResult + " [RefreshNow]", "", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true, 0, 0);
                        }
                        DSDatabaseObjects.LoadControl.RefreshControl.ClearResult();

                        // For a statement node, a DSDesign is rebuilt for the level 1 node with
                        // the current primary-key and query text.
                        if (wNode.Parent != null)
                        {
                            DSDesign wDdp = new DSDesign
                            {
                                CurrentTreeNode = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent,
                                tPK = tPK.Text
                            };

                            DSDesign.tQueryProp = TQuery.Text;
                            DSDesign.SourceTableForDW = tvwSourceTables;
                            // The primary-key warning shows only in monitoring mode when the
                            // primary-key text is empty.
                            PKRequired.Visible = LlControl == (int)DSExecutableActions.DSAMonitoring && string.IsNullOrEmpty(wDdp.tPK);
                        }
                        b_Upload.Enabled = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // If anything escapes the inner handlers, the upload button is still re-enabled.
                b_Upload.Enabled = true;
            }
            finally
            {
                // Runs after every early return inside the try, so the form, tooltips,
                // notification timer and watchdog are always restored once they were paused.
                Enabled = true;
                toolTipBtn.Active = true;
                tNotificationandAccessControl.Start();
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            // Reached only when the method does not return early.
            ControlUIBlockUse();

        }
        #endregion

        /// <summary>
        /// Sets up the source panel for the given data source key; it needs a node selected in the
        /// source tree and returns without changes otherwise.
        /// </summary>
        private void ConfigUISource(int selectedDSkey)
        {
            try
            {
                lTurnOffBuildColumnsList();
                if (tvwSourceTables.SelectedNode == null)
                {
                    return;
                }
                // The data source type stored under the key chooses the configuration; a key that
                // is missing or fails to resolve throws and is logged below.
                Default.ConfigDTSource((DataSource_Type)Default.dicDataSource[selectedDSkey].vDataSource_TypeID, selectedDSkey);
                // The change flag is set only after configuration succeeds.
                DSVariableArea.HasDataSourceChange = true;
            }
            catch (Exception tE)
            {
                // Errors are logged with code 1888 and not shown in a dialog.
                Default.DSUtilLog("[DS ERROR: 1888] - " + tE.Message, "", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true, 0, 0);
                return;
            }
        }
    }
}
