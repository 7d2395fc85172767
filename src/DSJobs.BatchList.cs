/*
 * Builds and drives the job grid of the DSJobs form and the commands that start, stop, enable and
 * disable a job. Build_BatchList lays the form out for expanded or collapsed mode, then fills one
 * grid row per named schedule entry from the parallel vRefreshSchedule arrays and the job states
 * from GetJobsState. The click handlers use the selected row's index to read back into those same
 * arrays, write requests into the AgentProtocol, DealingProtocol, DealingRequest and Job tables,
 * and then refresh the shown status. AgentRequestParameters supplies the shared SQL parameters for
 * a row to the run and kill queries. Run and Kill first save a pending job edit, while Enable and
 * Disable stop with a prompt while one is pending.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Globalization;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;
using Microsoft.Identity.Client;
using EvveRo.RENBELIX;
using Newtonsoft.Json;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Clears the grid and refills it from the schedule arrays, and writes each entry's status
        /// into vRefreshSchedule_StatusRunning, which the click handlers read later. The layout is
        /// set first from DsplExpand, then the job rows are added, and last the previous selection
        /// is restored.
        /// </summary>
        private void Build_BatchList()
        {
            // The flag is raised before the rows are cleared and lowered only after the rows and
            // the selection are rebuilt; SetStatusSelectionChanged is then called once, directly,
            // at the end.
            _suppressBatchListSelectionChanged = true;
            BatchList.DataSource = null;
            BatchList.Rows.Clear();
            BatchList.Refresh();
            // Alerts
            string[] ssType = { "" };
            string[] ssSMTP = { "" };
            byte[] ssSendType = { 1 };
            bCreatShot.Visible = false; //Create Shortcut
            bAgent.Visible = false; // Hide the "Agent In Use" button

            // Grid Columns..
            BatchList.Columns["pk"].Width = 25;
            BatchList.Columns["pk"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            BatchList.Columns["pk"].ReadOnly = true;

            BatchList.Columns["Status"].Width = 50;
            BatchList.Columns["Status"].ReadOnly = true;

            BatchList.Columns["Batch_Name"].ReadOnly = false;

            BatchList.Columns["Loadx"].Width = 50;
            BatchList.Columns["Loadx"].ReadOnly = true;

            BatchList.Columns["IconControl"].Width = 16;

            BatchList.Columns["Start"].Width = 100;

            // Expanded mode widens the grid to 957 pixels and shows the TNext and TLast columns,
            // but hides the control panel with its step and action buttons; collapsed mode narrows
            // the grid to 480 pixels and shows them again.
            if (DsplExpand)
            {
                BatchList.Size = new System.Drawing.Size(957, this.BatchList.Size.Height);
                pCtrl.Location = new Point(488, 17); // Control Panel ...
                
                lSteps.Location = new System.Drawing.Point(654, -2);
                // These four shifts are relative: each expanded rebuild moves the step buttons 40
                // pixels right of where they are now, while the collapsed branch puts them back at
                // the fixed X positions 200, 222, 247 and 272.
                bToTop.Location = new System.Drawing.Point(bToTop.Location.X + 40, bToTop.Location.Y);
                bUpArrow.Location = new System.Drawing.Point(bUpArrow.Location.X + 40, bUpArrow.Location.Y);
                bDownArrow.Location = new System.Drawing.Point(bDownArrow.Location.X + 40, bDownArrow.Location.Y);
                bToDown.Location = new System.Drawing.Point(bToDown.Location.X + 40, bToDown.Location.Y);

                label36.Visible = true;
                label38.Visible = true;

                BatchList.Columns["Start"].Visible = true;
                BatchList.Columns["Batch_Name"].Width = 205;
                BatchList.Columns["Start"].Width = 299;
                BatchList.Columns["TNext"].Visible = true; ;
                BatchList.Columns["TLast"].Visible = true; ;
                BatchList.Columns["TDevice"].Visible = false;

                pCtrl.Visible = false; // Control Panel..
                CtrlBtDeployTableau.Visible = false;
                CtrlBtAdd.Visible = false;
                CtrlBtDel.Visible = false;
                CtrlBtRun.Visible = false;
                CtrlBtCopy.Visible = false;
                lSteps.Visible = false;
                bToTop.Visible = false;
                bUpArrow.Visible = false;
                bDownArrow.Visible = false;
                bToDown.Visible = false;

                this.button8.Image = global::EvveRo.Properties.Resources.job_collapse;
                toolTipBtn.SetToolTip(this.button8, "Collapse");
            }
            else
            {
                BatchList.Size = new System.Drawing.Size(480, this.BatchList.Size.Height);

                pCtrl.Location = new Point(488, 17); // Control Panel ...
                // With bApply enabled the panel takes the grid's height less 2 pixels; otherwise
                // it gets the fixed size of 473 by 451.
                if (bApply.Enabled) {
                    pCtrl.Size = new Size(pCtrl.Size.Width, this.BatchList.Size.Height - 2);
                } else {
                    pCtrl.Size = new Size(473, 451); // Control Panel ...
                }
                lSteps.Location = new System.Drawing.Point(492, -2);
                bToTop.Location = new System.Drawing.Point(200, bToTop.Location.Y);
                bUpArrow.Location = new System.Drawing.Point(222, bUpArrow.Location.Y);
                bDownArrow.Location = new System.Drawing.Point(247, bDownArrow.Location.Y);
                bToDown.Location = new System.Drawing.Point(272, bToDown.Location.Y);

                label36.Visible = false;
                label38.Visible = false;

                BatchList.Columns["Start"].Visible = true;
                BatchList.Columns["Batch_Name"].Width = 205;
                BatchList.Columns["Start"].Width = 299;
                BatchList.Columns["TNext"].Visible = false; ;
                BatchList.Columns["TLast"].Visible = false; ;
                BatchList.Columns["TDevice"].Visible = false;

                this.button8.Image = global::EvveRo.Properties.Resources.job_expand;
                toolTipBtn.SetToolTip(this.button8, "Expand");

                pCtrl.Visible = true; // Control Panel..
                CtrlBtAdd.Visible = true;
                CtrlBtDel.Visible = true;
                CtrlBtRun.Visible = true;
                CtrlBtCopy.Visible = true;
                lSteps.Visible = true;
                bToTop.Visible = true;
                bUpArrow.Visible = true;
                bDownArrow.Visible = true;
                bToDown.Visible = true;

                // AgentRefresh_Enabled is called only in collapsed mode.
                AgentRefresh_Enabled();
            }
            // These settings apply after either branch, so Start ends at 306 and Batch_Name at 160
            // whatever the branch set, and label38 is shown in both modes.
            label38.Visible = true;
            BatchList.Columns["Start"].Width = 306;
            BatchList.Columns["Batch_Name"].Width = 160;
            BatchList.Columns["TNext"].Width = 119;
            BatchList.Columns["TLast"].Width = 118;

            List<string> _ = new List<string>();
            // Builds one status word per job state. A schedule row takes the word of the state
            // with its job key, as a job with several protocol rows has several states.
            List<DSJobStatus> retValues = GetJobsState();
            // Words are added in the order of retValues, so an index found in retValues reads the
            // matching word from this list.
            _ = new List<string>();
            foreach (DSJobStatus job in retValues)
            {
                _.Add(GetStatusWord(job));
            }

            CultureInfo ci = new CultureInfo("en-US");
            // With an empty schedule list qtd is -1 and the loop adds no row.
            int qtd = Default.vRefreshSchedule_Name_RefreshSch.Count - 1;

            // Entries with an empty name get no row, so a grid row index equals the schedule index
            // z only while every earlier entry has a name; the handlers below index the schedule
            // arrays by the grid row.
            for (int z = 0; z <= qtd; z++)
            {
                //Adiciona linhas na grade

                if (Default.vRefreshSchedule_Name_RefreshSch[z].ToString() != "")
                {
                    string Status = "";
                    // A schedule row without a state shows "D R T".
                    int iState = retValues.FindIndex(j => j.Job_Key == Default.vRefreshSchedule_Job_Key[z].ToString().Trim());
                    if (iState >= 0)
                    {
                        // Only the text before the first '|' of the word is shown; a word without
                        // '|' is used whole.
                        Status = _[iState].Split('|')[0];
                    }
                    else
                    {
                        Status = "D R T";
                    }
                    // The status is stored by schedule index z, which is where bCheck_Click_1 and
                    // mKill_Click read it back.
                    vRefreshSchedule_StatusRunning[z] = Status;
                    // The agent key must parse as an integer. A key of 0 means no agent: the next
                    // run shows "-", the flag column gets 0 and the icon is Agent_WTS. A positive
                    // key shows the next run and an enabled or disabled agent icon chosen by
                    // vRefreshSchedule_Enabled.
                    int Agent = int.Parse(vRefreshSchedule_AgentKey[z].ToString());
                    // Values follow the grid's column order, starting with job key, status icon,
                    // status word, load type and name. A load type of 0 shows "Default", any other
                    // number "Forced Load All". The start text is shortened step by step: "Start
                    // 08:00 , recurs every 2 hours." loses "Start " to give "08:00 , recurs every
                    // 2 hours.", then becomes "08:00, every 2 hours.", and ends as "08:00, every
                    // 2h.".
                    List<object> _theRow = new List<object>() {
                        Default.vRefreshSchedule_Job_Key[z].ToString().Trim(),
                        (Status == "WTS" ? Resources.WTS2 :
                            global::EvveRo.Properties.Resources.Agent2_White),
                        Status,
                        (int.Parse(vRefreshSchedule_RefreshLoadType[z].ToString()) == 0 ? "Default" : "Forced Load All"),
                        Default.vRefreshSchedule_Name_RefreshSch[z].ToString().Trim(),
                        vRefreshSchedule_StartAt[z].ToString().Trim().Replace("Start ", "")
                        .Replace(" , recurs every ", ", every ").Replace("Repeat every ", "Repeat ").Replace(" hours.", "h."),
                        vRefreshSchedule_LastRun[z].ToString().Trim(),
                        (Agent ==0? "-": vRefreshSchedule_NextRun[z].ToString()),
                        vRefreshSchedule_DeviceName[z].ToString().Trim(),
                        Agent == 0 ? 0 : 1,
                        System.Convert.ToByte(vRefreshSchedule_Enabled[z].ToString()),
                        (Agent == 0 ? Resources.Agent_WTS :
                        (System.Convert.ToByte(vRefreshSchedule_Enabled[z].ToString()) == 1
                            ? Resources.Agent_Enabled
                            : Resources.Agent_Disabled)),
                        Resources.Batch_ID_Run,
                        Resources.AddBatch,
                        Resources.DeleteBatch,
                        Resources.CreateShortcut
                    };
                    // The row holds one value more than the grid has columns: WinForms drops the extra
                    // value, Mono would add a cell for it without a column, so only the columns' count is given.
                    int iRow = BatchList.Rows.Add(_theRow.GetRange(0, Math.Min(_theRow.Count, BatchList.ColumnCount)).ToArray());
                    // A row turns green when the third character of its status is 'E'. Only a
                    // schedule entry with a name has a row, so the row added for it is colored.
                    if (vRefreshSchedule_StatusRunning[z].ToString().Substring(2, 1) == "E")
                    {
                        // The test reads the third character, so a status word needs at least
                        // three; the fallback "D R T" has 'R' there and keeps the default color. A
                        // green row shows yellow text while selected.
                        BatchList.Rows[iRow].DefaultCellStyle.ForeColor = System.Drawing.Color.Green;
                        BatchList.Rows[iRow].DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Yellow;
                    }
                }
            }

            // Row 0 is not reselected, because the test is for greater than zero; CurrentRow_Index
            // must also be below the new row count, or the row indexer throws.
            if (CurrentRow_Index > 0)
            {
                this.BatchList.Rows[CurrentRow_Index].Selected = true;
                this.BatchList.CurrentCell = this.BatchList[0, CurrentRow_Index];
            }
            _suppressBatchListSelectionChanged = false;
            SetStatusSelectionChanged();
        }

        /// <summary>
        /// Starts the selected job either on this machine or through a remote agent, after
        /// recording the request in AgentProtocol. The local path runs when the row's agent key
        /// names a device here. Otherwise a remote request is written only for an enabled job with
        /// a positive agent key.
        /// </summary>
        private void bRunAgentRemote_Click(object sender, EventArgs e)
        {
            // A pending job edit (StatementStatus above zero) is saved before the run request is
            // built.
            if (StatementStatus > 0)
            {
                this.Save_Job(sender, e);
            }

            // With agent protocol 0, the agent monitor tick runs once here, synchronously, before
            // the new instance is created.
            if (Default.iAgentProtocol == 0)
            {
                tAgentMonitor_Tick(sender, e);
            }

            string instanceID;
            long newProcessRunId;

            // The forced run ID is cleared before NewInstance. The instance ID and the process run
            // ID made here go into the command text, the AgentProtocol row and the progress
            // monitor.
            DSC.DSInstanceControl.RunIDInstance_Force = string.Empty;
            instanceID = DSC.DSInstanceControl.NewInstance(true).Trim();
            newProcessRunId = DSC.DSInstanceControl.CreateInstance(true);

            // The master device is the default, and a positive agent key on the row replaces it.
            // SetDeviceWork then gives the key actually used, and its full name replaces the
            // master name only when that key is above zero.
            int deviceKey = DSUtil.MasterDevicePK;
            string deviceName = DSUtil.MasterDeviceName;

            int row = BatchList.CurrentRow.Index;

            if (!string.IsNullOrEmpty(vRefreshSchedule_AgentKey[row].ToString().Trim()) &&
                (int)vRefreshSchedule_AgentKey[row] > 0)
            {
                deviceKey = int.Parse(vRefreshSchedule_AgentKey[row].ToString().Trim());
            }

            deviceKey = DSC.DatabaseObjects.MainConnector.DataWarehouse.SetDeviceWork(deviceKey, DSUtil.DSWSFullName(deviceKey));
            if (deviceKey > 0)
            {
                deviceName = DSUtil.DSWSFullName(deviceKey);
            }

            // For an instance "A1", this gives "-fi A1 " without async mode; with async mode, "
            // -async " and the thread limit follow.
            string idOpt = "-fi " + instanceID + " " + (DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "");

            //Deactivate Refresh agents monitor...
            DSC.DSTimers.AsyncUICntrlUserWatchDog_Off();

            // The watchdog is off from here on. The local path, the catch and both remote branches
            // switch it back on before leaving.
            try
            {
                // The local test uses the row's own agent key, not the key returned by
                // SetDeviceWork.
                if (Default.IsDeviceHere(int.Parse(vRefreshSchedule_AgentKey[row].ToString()), Default.vEntity_LocalExecution))
                {
                    DSC.DSSocket.StartProgressMonitor(
                        instanceID,
                        newProcessRunId,
                        int.Parse(vRefreshSchedule_AgentKey[row].ToString()),
                        $"Job {Default.vRefreshSchedule_Job_Key[row]}",
                        0);

                    // The request command adds "-dk" with the device key and a line tag only when
                    // bForceWriteLocalFile is set. The command passed to StartDsInstance below
                    // leaves that part out.
                    SqlParameter[] localParameters = AgentRequestParameters(row,
                        $@"-e {Default.vEntity_EntityID} -j {Default.vRefreshSchedule_Job_Key[row]}{(DSLog.bForceWriteLocalFile ? $@" -dk {deviceKey} R{DSToolkitBase.LineNumber(5644)}" : "")} {idOpt}",
                        instanceID, deviceName);

                    // The local request row is written with Status 1 and Enabled 1, and the job is
                    // then started directly through StartDsInstance.
                    DSC.DatabaseObjects.MainConnector.MetaDataSystem
                        .ExecuteNonQuery($@"
                                INSERT INTO [AgentProtocol]
                                  ([Entity_Key],[Job_Key],[User_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],[DeviceName],[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
                                      Values( @Entity_Key,@Job_Key,@User_Key,@EntityID,Getdate(),Getdate(),
                                        {(int)RequestCode.AgentExecutedByUser},@RequestCommand,@RefreshRunID ,
                                        @DeviceName,{deviceKey},{1}, {1},@LineOwnerID);",
                            DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                            DSC.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                            DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                            localParameters, false);

                    DSWinOperatingSystem.StartDsInstance(
                        $@"-e {Default.vEntity_EntityID} -j {Default.vRefreshSchedule_Job_Key[row]} {idOpt}", "", "");
                    Default.DSUtilLog(
                        $@"{DSSecurity.User_UserName}: Job {Default.vRefreshSchedule_Job_Key[row]}, Run requested via the Agent.", "",
                        DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                    DSC.DSTimers.AsyncUICntrlUserWatchDog_On();
                    return;
                }
            }
            catch
            {
                // Any failure on the local path is swallowed and ends the handler, so no remote
                // request is tried after it.
                DSC.DSTimers.AsyncUICntrlUserWatchDog_On();
                return;
            }

            // A remote request is written only when the row's enabled flag is "1" and its agent
            // key is positive; otherwise the handler only switches the watchdog back on.
            if (vRefreshSchedule_Enabled[row].ToString() == "1" && int.Parse(vRefreshSchedule_AgentKey[row].ToString()) > 0)
            {
                // A version mismatch on a remote device is only logged as a warning, and the
                // request is still written.
                if (!Default.IsDeviceHere(deviceKey, Default.vEntity_LocalExecution) && !DSUtil.isETLandServiceVersionEqual(deviceKey, DSConstantArea.ETLVersion))
                {
                    Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber(5680)} ] Remote process skip, Device({deviceName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", "",
                                DSConstantArea.ETLExecutableName, 39, true, false, false);
                }

                SqlParameter[] remoteParameters = AgentRequestParameters(row,
                    $@"-e {Default.vEntity_EntityID} -j {Default.vRefreshSchedule_Job_Key[row]}{(DSLog.bForceWriteLocalFile ? $@" -dk {deviceKey} R{DSToolkitBase.LineNumber(5689)}" : "")} {idOpt}",
                    instanceID, deviceName);

                // Unlike the local insert, this row starts with Status 0. The same batch then
                // reads back the newest AgentProtocol_Key for this entity, job and request code,
                // and that key is kept as the run's control ID.
                int RefreshRunID = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(
                    $@"
                                INSERT INTO [AgentProtocol]
                                  ([Entity_Key],[Job_Key],[User_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],[DeviceName],[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
                                      Values( @Entity_Key,@Job_Key,@User_Key,@EntityID,Getdate(),Getdate(),
                                        {(int)RequestCode.AgentExecutedByUser},@RequestCommand,@RefreshRunID ,
                                        @DeviceName,{deviceKey},{0}, {1},@LineOwnerID);
                                    Select AgentProtocol_Key FROM [AgentProtocol]  WITH (NOLOCK) Where Entity_Key = @Entity_Key and 
                                        Job_Key = @Job_Key and RequestCode = {(int)RequestCode.AgentExecutedByUser} ORDER BY AgentProtocol_Key DESC",
                    remoteParameters);

                Default.DSUtilLog(
                    $@"{DSSecurity.User_UserName}: Job {Default.vRefreshSchedule_Job_Key[row]}, Run requested via the Agent.", "",
                    DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                // The transfer is logged only when the resolved device differs from the device of
                // this environment.
                if (DSConstantArea.EnvrmDeviceKey != deviceKey)
                {
                    Default.DSUtilLog($@"Transfering execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {deviceName}({deviceKey})",
                        $@"-e {Default.vEntity_EntityID} -j {Default.vRefreshSchedule_Job_Key[row]}{(DSLog.bForceWriteLocalFile ? $@" -dk {deviceKey} R{DSToolkitBase.LineNumber(5697)}" : "")} {idOpt} ",
                        DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on, false, false);
                }

                DSC.DSSocket.StartProgressMonitor(
                        instanceID,
                        newProcessRunId,
                        deviceKey,
                        $"Job {Default.vRefreshSchedule_Job_Key[row]}",
                        0);
                // The return code is stored at CurrentRow_Index, while the run ID goes to the grid
                // row index row.
                vRefreshSchedule_ReturnCodeStatus[CurrentRow_Index] = 1;
                vRefreshSchedule_RunnigControl[row] = RefreshRunID;

                // The states are read again after the insert, so the status and next-run values
                // include the new request.
                List<DSJobStatus> retValues = GetJobsState();

                RefreshStatusAndNextRun(retValues);
                UpdateStatusList(row, retValues);

                DSC.DSTimers.AsyncUICntrlUserWatchDog_On();
                this.RefreshCount = 11;
            }
            else
            {
                DSC.DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// Stops the selected job. One SQL batch finds the newest live process run of the job,
        /// marks it killed in AgentProtocol, DealingProtocol and DealingRequest, and returns its
        /// ID, or 0 if none was found. With an ID, a kill request row is queued for each known
        /// agent device; without one, the job's pending agent requests are marked failed.
        /// </summary>
        private void mKill_Click(object sender, EventArgs e)
        {
            if (StatementStatus > 0)
            {
                this.Save_Job(sender, e);
            }

            // Any exception in the stop sequence is swallowed, including one from a job key that
            // does not parse, and it skips the rest of the status update.
            try
            {
                int selectedRow = BatchList.CurrentRow.Index;
                // Only a positive job key is handled. Each query gets its parameters from
                // AgentRequestParameters for this same row.
                if (int.Parse(Default.vRefreshSchedule_Job_Key[selectedRow].ToString()) > 0)
                {
                    // JOB
                    long processRunID = long.Parse(DSC.DatabaseObjects.MainConnector.MetaDataSystem
                        .ExecuteScalar_Obj($@"
                          DECLARE @ProcessRunID bigint  = 0;

						SELECT TOP 1 
							@ProcessRunID = [ProcessRunID]
							FROM [DealingProtocol] WITH (NOLOCK)
								WHERE 
									[ObjectType] = {(int)ObjectType.Jobs} AND 
                                    [ObjectID] = @Job_Key AND 
									Entity_Key = @Entity_Key  AND 
                                    [Status] IN ({(int)JobStatus.processing}, {1}) AND  
									[PID] IS NOT NULL and [End_This_PID] IS NULL
								ORDER BY [ProcessRunID] DESC;

						IF ISNULL(@ProcessRunID, 0) = 0
						BEGIN
							SELECT TOP 1 
								@ProcessRunID = [ProcessRunID]
								FROM [AgentProtocol] WITH (NOLOCK)
								WHERE 
									Job_Key = @Job_Key AND 
									Entity_Key = @Entity_Key AND 
                                    [Status] IN ({0}, {1} ,{(int)JobStatus.requested}) AND
									[PID] IS NOT NULL and [End_This_PID] IS NULL
								ORDER BY [ProcessRunID] DESC;
						END

						IF ISNULL(@ProcessRunID, 0) <> 0
						BEGIN
							UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [End_This_PID] = [PID],End_All_PID = {1},  
                                                    [Comment] = NULL, [Return] = 'Killed',
														[ReturnCode] = {(int)StatusValue.Kill}, LastRefreshBg = null, [ReceivedAt_DT] = Getdate()
									From [AgentProtocol] WITH (ROWLOCK, UPDLOCK) WHERE 
										[ProcessRunID] = @ProcessRunID;
                            
                            UPDATE [DealingProtocol]  WITH (ROWLOCK, UPDLOCK) SET [End_This_PID] = [PID],End_All_PID = {1},  
													Status = {(int)JobStatus.failed}, 
                                                    [Return] = 'Killed',
													[ReturnCode] = {(int)StatusValue.Kill}, [ReceivedAt_DT] = Getdate()
									From [DealingProtocol] WITH (ROWLOCK, UPDLOCK) WHERE 
											ProcessRunID = @ProcessRunID;

							UPDATE [DealingRequest] WITH (ROWLOCK, UPDLOCK)
							SET 
									[End_This_PID] = Executor_PID,End_All_PID = {1},
                                Status = {0}, 
                                [ReturnCommand] = 'Operation Aborted By User (Kill)!',
									[ReturnCode] = {(int)StatusValue.Kill}
								WHERE 
									[ProcessRunID] = @ProcessRunID;

						END
                        
                Select @ProcessRunID", 0, AgentRequestParameters(selectedRow, "", "", "")).ToString());

                    if (processRunID > 0)
                    {
                        try
                        {
                            string cmd = "";

                            // One insert is added per entry of dicAgentDeviceList, and all are
                            // sent as one batch with request code 8 and the command "-e <EntityID>
                            // -k <run ID> -mkz 101".
                            foreach (KeyValuePair<int, DSWindowsDevice> device in DSUtil.dicAgentDeviceList)
                            {
                                int executorPk = device.Key;
                                // Any positive device key is replaced by the master device key,
                                // while keys of zero or below stay as they are. For example,
                                // devices 0, 5 and 7 with master 3 give rows for devices 0, 3 and
                                // 3.
                                if (device.Key > 0)
                                {
                                    executorPk = DSUtil.MasterDevicePK;
                                }

                                cmd +=
                                    $@"
							Insert into [AgentProtocol]
							  ([Entity_Key],[Job_Key],[User_Key],[EntityID]
								  ,[RequestCode] ,[RequestCommand]
								  ,[ReceivedAt_DT],[UpdatedAt],[CreatedAt],[LastRun_DT],[NextRun_DT],[ProcessRunID],[Comment]
								  ,[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
							  VALUES (@Entity_Key,@Job_Key,@User_Key,@EntityID
								  ,{8},'-e ' + @EntityID + ' -k {processRunID}  -mkz 101'
								  ,Getdate(),Getdate(),Getdate(),Getdate(),Getdate(),{processRunID},'Process hunter, capture #{processRunID}'
								  ,{executorPk},{0}, {1},@LineOwnerID);";
                            }

                            // A failure while queuing the kill rows is swallowed, so the status
                            // update below still runs.
                            DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(cmd,
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                AgentRequestParameters(selectedRow, "", "", ""), false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // With no live run, each not-yet-ended request of the job in the ready, 1
                        // or requested state is marked failed with the kill return code and left
                        // enabled.
                        DSC.DatabaseObjects.MainConnector.MetaDataSystem
                            .ExecuteNonQuery($@"
                                UPDATE[AgentProtocol] 
                                    SET [End_This_PID] = [PID],End_All_PID = {1},  
                                    [Enabled] = {1}, Status = {(int)JobStatus.failed}  , [Comment] = 'Operation Aborted By User (Kill)!',
                                    ReturnCode = {(int)StatusValue.Kill}, LastRefreshBg = null 
                                    -- ,[NextRun_DT] = Getdate()-10,   [ReceivedAt_DT] = Getdate()
                                    From [AgentProtocol] WITH(ROWLOCK, UPDLOCK) 
                                        WHERE
                                            Entity_Key = @Entity_Key and  
                                            [End_This_PID] is null and
                                            Job_Key = @Job_Key and 
                                            [Status] IN ({(int)JobStatus.ready}, {1} ,{(int)JobStatus.requested});",
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                                AgentRequestParameters(selectedRow, "", "", ""), false);
                    }

                    // The return code is stored at CurrentRow_Index, while the rest of this block
                    // uses selectedRow.
                    vRefreshSchedule_ReturnCodeStatus[CurrentRow_Index] = (int)JobStatus.failed;

                    List<DSJobStatus> retValues = GetJobsState();
                    // The status is reloaded from the database only when a live run was found and
                    // states came back. Otherwise the cell shows the status already held in
                    // vRefreshSchedule_StatusRunning.
                    if (processRunID > 0 && retValues != null && retValues.Count > 0)
                    {
                        RefreshStatusAndNextRun(retValues);
                        UpdateStatusList(selectedRow, retValues);
                    }

                    this.BatchList["Status", selectedRow].Value = vRefreshSchedule_StatusRunning[CurrentRow_Index];
                    this.RefreshCount = 11;

                    // Only after a real kill is the run control cleared and tEndJobMonitor
                    // started.
                    if (processRunID > 0)
                    {
                        vRefreshSchedule_RunnigControl[selectedRow] = 0;
                        this.tEndJobMonitor.Enabled = true;
                    }

                    Default.DSUtilLog(
                        $@"{DSSecurity.User_UserName}: Job {Default.vRefreshSchedule_Job_Key[selectedRow]}, Stop requested via Desktop UI.", "",
                        DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                } 


            }
            catch
            {
            }
        }

        /// <summary>
        /// Enables the selected job in the Job table, recomputes its next start and refreshes the
        /// status. A pending edit (StatementStatus 1) makes it prompt and stop instead.
        /// </summary>
        private void mEnabled_Click(object sender, EventArgs e)
        {
            if (StatementStatus == 1)
            {
                MessageSavePrevious();
                return;
            }
            // The in-memory flag is set before the update runs, so it stays set even if the query
            // fails.
            vRefreshSchedule_Enabled[BatchList.CurrentRow.Index] = 1;
            string query = $@"
                             UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [Enabled] = {1} 
                                            WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;";

            // An empty entity key becomes -1 instead of failing in int.Parse.
            SqlParameter[] sqlParameterArray = new SqlParameter[3]
            {
                new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) {
                Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) {
                Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index] },
                new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int){
                Value = vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] }
            };
            DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(query,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                sqlParameterArray, false);

            // The next start is recomputed only when enabling; mDisable_Click does not call this.
            DSC.DatabaseObjects.LoadControl.RefreshControl.JobScheduleNextStart(Default.vEntity_Key.ToString(),
                Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString(), 0);

            RefreshJobStatus();
        }

        /// <summary>
        /// Disables the job and, in the same batch, every AgentProtocol row of the job, which
        /// includes requests still waiting for an agent. A pending edit makes it prompt and stop,
        /// as in mEnabled_Click.
        /// </summary>
        private void mDisable_Click(object sender, EventArgs e)
        {
            if (StatementStatus == 1)
            {
                MessageSavePrevious();
                return;
            }

            vRefreshSchedule_Enabled[BatchList.CurrentRow.Index] = 0;
            string query = $@"
                             UPDATE [Job] SET [Enabled] = {0} 
                                            WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key
                             UPDATE [AgentProtocol] SET [Enabled] = {0}
                                             From [AgentProtocol] WITH (ROWLOCK, UPDLOCK) WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key";

            SqlParameter[] sqlParameterArray = new SqlParameter[3]
            {
                new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) {
                Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) {
                Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index] },
                new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int){
                Value = vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] }
            };
            DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(query,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                sqlParameterArray, false);

            RefreshJobStatus();
        }

        /// <summary>
        /// Prepares and shows the context menu for the selected row. A status beginning with "RUN",
        /// in any case, enables Kill; any other status enables Run, but only while an agent is
        /// active. Enable or Disable is then offered according to the row's enabled flag.
        /// </summary>
        private void bCheck_Click_1(object sender, EventArgs e)
        {
            mAControl.Items["mRun"].Enabled = mAControl.Items["mKill"].Enabled = false;
            // Substring(0, 3) needs a status of at least three characters. The status is read at
            // CurrentRow_Index, while the enabled flag below is read at the grid's current row.
            if (AgentActive && vRefreshSchedule_StatusRunning[CurrentRow_Index].ToString().Substring(0, 3).ToUpper() != "RUN")
            {
                mAControl.Items["mRun"].Enabled = true;
            }

            if (vRefreshSchedule_StatusRunning[CurrentRow_Index].ToString().Substring(0, 3).ToUpper() == "RUN")
            {
                mAControl.Items["mKill"].Enabled = true;
            }

            mAControl.Items["mEnabled"].Enabled = mAControl.Items["mDisable"].Enabled = false;
            // mRun and mKill are then hidden and set enabled, whatever the tests above decided.
            // runJobViaAgent and endJobViaAgent copy that state after the menu is shown, so they
            // are enabled as well.
            mAControl.Items["mRun"].Visible = false; // Default Widows support
            mAControl.Items["mRun"].Enabled = true;
            mAControl.Items["mKill"].Visible = false; // Default Widows support
            mAControl.Items["mKill"].Enabled = true;

            // Show Enabled or Disable commands
            if (vRefreshSchedule_Enabled[BatchList.CurrentRow.Index].ToString() == "1")
            {
                mAControl.Items["mDisable"].Enabled = true;
            }
            else
            {
                mAControl.Items["mEnabled"].Enabled = true;
            }

            b_Rename.Enabled = true;


            mAControl.Show(Cursor.Position);
            runJobViaAgent.Enabled = mAControl.Items["mRun"].Enabled;
            endJobViaAgent.Enabled = mAControl.Items["mKill"].Enabled;
        }

        /// <summary>
        /// Builds the parameters shared by the run and kill queries for a schedule row: entity key,
        /// job key, user key, entity ID, request command, refresh run ID, device name and owner ID.
        /// An empty entity key gives -1, and an empty user key gives "0". A null command, run ID or
        /// device name becomes an empty string. The kill queries pass empty strings for these
        /// three.
        /// </summary>
        private SqlParameter[] AgentRequestParameters(int row, string requestCommand, string refreshRunID, string deviceName)
        {
            return new SqlParameter[]
            {
                new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) {
                Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) {
                Value = Default.vRefreshSchedule_Job_Key[row] },
                new SqlParameter("@User_Key", System.Data.SqlDbType.Int) {
                Value = string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key },
                new SqlParameter("@EntityID", System.Data.SqlDbType.NVarChar) {
                Value = System.Convert.ToString((object)Default.vEntity_EntityID) },
                new SqlParameter("@RequestCommand", System.Data.SqlDbType.NVarChar) {
                Value = requestCommand ?? "" },
                new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar) {
                Value = refreshRunID ?? "" },
                new SqlParameter("@DeviceName", System.Data.SqlDbType.NVarChar) {
                Value = deviceName ?? "" },
                new SqlParameter("@LineOwnerID", System.Data.SqlDbType.NVarChar) {
                Value = System.Convert.ToString((object)DSConstantArea.OwnerId) }
            };
        }
    }
}
