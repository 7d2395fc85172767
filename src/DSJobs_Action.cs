/*
 * Handles the job scheduling form's user actions: running the selected job now, refreshing and
 * auto-refreshing the job grid, enabling or disabling jobs, assigning an agent device and showing
 * notices about other open sessions. A run request starts from the selected grid row's agent key
 * and resolves the device that should execute it. It records a DealingProtocol row, then either
 * starts the job in this process or queues an AgentProtocol row for the remote device, and stores
 * the resulting protocol key back in the row's running-control slot. The handlers share per-row
 * arrays indexed by grid row (agent key, device name, enabled flag, job key) and form state such
 * as StatementStatus, ReLoadAll, LoadMod, CurrentRow_Index and RefreshCount. Two timers drive
 * refresh: tAgentRefresh counts RefreshCount down and reloads at zero, while
 * tNotificationandAccessControl follows the watchdog interval and reloads when the job state flag
 * is raised.
 */
using Google.Apis.Auth.OAuth2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Data.OleDb;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX;
using EvveRo.CustomControls;

namespace EvveRo
{ 
    public partial class DSJobs : Form
    {
        //----------------------------------------------------------------------------------------
        // Run Agent
        //----------------------------------------------------------------------------------------
        private void bRunAgentNow_Click(object sender, EventArgs e)
        {
            // The row index is read once here, and most later lookups in the per-row arrays use
            // this value.
            int CurrentRow = this.BatchList.CurrentRow.Index;

            // Updates the sessions notice before the run starts, so it reflects the state at the
            // moment of the click.
            this.DisplayNotification();

            try
            {
                // Get Agent Device from Map Nic
                if (DSUtil.dicAgentDeviceList.Count == 0)
                {
                    // Runs only while dicAgentDeviceList is empty; once it has entries, later
                    // clicks skip this call.
                    MainConnector.DataWarehouse.ThisDeviceWork();
                }

                // Save Pending a Change
                if (this.StatementStatus > 0)
                {
                    // Writes pending form changes before the run request is built, so the request
                    // is not made while the form still holds unsaved edits.
                    this.Save_Job(sender, e);
                }

                // RunRemotely
                if (String.IsNullOrEmpty(vRefreshSchedule_AgentKey[CurrentRow].ToString().Trim())) { vRefreshSchedule_AgentKey[CurrentRow] = - 1; }
                // The previous line turns an empty agent key into -1, so only an explicit 0
                // reaches this branch. 0 marks a job that runs through its WTS task only, and the
                // handler logs a message and returns before any device or protocol work.
                if (Int32.Parse(vRefreshSchedule_AgentKey[CurrentRow].ToString().Trim()) == 0)
                {
                    Default.DSUtilLog("This Job is set to run via WTS only. Either run it via its WTS task, or assign an Agent first to run via ETL+.",
                                        "",
                                        Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);
                    return;
                }

                // These master-device defaults stay in effect when the row's agent key is not
                // positive, for example the -1 used for an empty key.
                int ReqDevice_PK = DSUtil.MasterDevicePK;
                string DeviceName = DSUtil.MasterDeviceName;

                // Only a positive agent key overrides the master device. A key of 7 makes
                // ReqDevice_PK 7, while -1 leaves DSUtil.MasterDevicePK in place.
                if (!String.IsNullOrEmpty(vRefreshSchedule_AgentKey[CurrentRow].ToString().Trim()) &&
                    (int)vRefreshSchedule_AgentKey[CurrentRow] > 0)
                {
                    ReqDevice_PK = Int32.Parse(vRefreshSchedule_AgentKey[CurrentRow].ToString().Trim());
                }

                // ReqDevice_PK is replaced by whatever SetDeviceWork returns. Only a positive
                // result updates DeviceName; a zero or negative result keeps the master device
                // name for the messages below.
                ReqDevice_PK = MainConnector.DataWarehouse.SetDeviceWork(ReqDevice_PK, DSUtil.DSAgentFullName(ReqDevice_PK));
                if (ReqDevice_PK > 0)
                {
                    DeviceName = DSUtil.DSAgentFullName(ReqDevice_PK);
                }

                // This flag picks the branch further down. True starts the job in this process
                // through StartDsInstance; false writes an AgentProtocol row addressed to
                // ReqDevice_PK.
                bool bLocalExec = Default.IsDeviceHere(ReqDevice_PK, Default.vEntity_LocalExecution);

                // The run is refused only when the device is neither an active agent nor found by
                // IsDeviceHere with true. A device found here can run even when its agent is not
                // active.
                if (!DSUtil.DSAgentActive(ReqDevice_PK) && !Default.IsDeviceHere(ReqDevice_PK, true))
                {
                    Default.DSUtilLog("This job is configured to run on an Agent that is not currently available. " + 
                                        "Run it through another available agent or check the state of the corresponding server.",
                                       "",
                                        Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);

                    return;
                }

                // A version mismatch on an active remote agent only logs a warning. Unlike the
                // check above there is no return, so the request still goes ahead.
                if (!bLocalExec && DSUtil.DSAgentActive(ReqDevice_PK) && !DSUtil.DSAgentVersion(ReqDevice_PK, DSConstantArea.version))
                {
                    Default.DSUtilLog(
                        String.Format(
                        "[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.",
                            DSToolkitBase.LineNumber(5464),
                            DeviceName),
                        "",
                        Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);
                }

                string ProcessRunTimeID;

                // Desliga o Temporizador do WatchDog para evitar um controle concorrente por dois Jobs sendo executados no mesmo client
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                DSInstanceControl.RunIDInstance_Force = string.Empty; // Force Unique ID and tell to disable the Watchdog reset check
                // The reset and the NewInstance and CreateInstance calls below happen while the
                // watchdog timer is off. The finally block calls AsyncUICntrlUserWatchDog_On on
                // every exit from the try, including the early returns that come before the timer
                // was switched off.
                DSInstanceControl.ResetInstance();

                // Get new Instance ID
                ProcessRunTimeID = DSInstanceControl.NewInstance();
                // The trimmed ID goes into the command line and the progress monitor, while the
                // untrimmed ProcessRunTimeID is what @RefreshRunID receives in both inserts.
                string ProcessRunID = ProcessRunTimeID.Trim();

                // Prepara uma Instancia que valera para controlar o acesso ao Batch que sera executado
                long BatchRunID = DSInstanceControl.CreateInstance();

                // Builds the argument suffix shared by both protocol rows and the local start:
                // "-fi <run id>", plus " -async <limit>" when async mode is on. With run ID ABC
                // and a limit of 4 it reads "-fi ABC -async 4".
                string clp = "-fi " + ProcessRunID +
                               (DSConstantArea.bAsyncMode ? 
                                    String.Format(" -async {0}", DSConstantArea.DefaultAsyncThreadLimit) :
                                    "");
                // insert AgentProtocol
                SqlParameter[] parameters =
                {
                        new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int) { Value = vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] },
                        new SqlParameter("@EntityID", System.Data.SqlDbType.NVarChar, 200) {  Value = Default.vEntity_EntityID },
                        new SqlParameter("@MasterDeviceName", System.Data.SqlDbType.NVarChar, 200) { Value = DSUtil.MasterDeviceName },
                        new SqlParameter("@DDeviceName", System.Data.SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam},
                        new SqlParameter("@RequestCommand", System.Data.SqlDbType.NVarChar) { Value = string.Format("-e {0} -j {1} {2}", Default.vEntity_EntityID, Default.vRefreshSchedule_Job_Key[CurrentRow], clp) },
                        new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NChar, 50) { Value = ProcessRunTimeID },
                        new SqlParameter("@PID", System.Data.SqlDbType.Int) { Value = Int32.Parse(DSConstantArea.EnvrmProcessID) },
                        new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                        new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[CurrentRow] }
                };

                // The DELETE removes any earlier execute request for the same entity and job, so
                // after the INSERT one DealingProtocol row remains per pair. The INSERT selects
                // from Job, so nothing is written when the job key does not exist for the entity.
                // The numeric constants, the master device key, the Run status and BatchRunID are
                // formatted into the text; the names and command go in as parameters.
                string SSQLCmd = string.Format(@"
                             Delete [DealingProtocol] FROM [DealingProtocol] WITH (ROWLOCK) 
                                    Where [RequestCode] = {0} and 
                                            [Entity_Key] = @Entity_Key and 
                                            Job_Key = @Job_Key ;
                             INSERT INTO [DealingProtocol]
						    ([Entity_Key], [EntityID], [Job_Key],[ReceivedAt_DT],[UpdatedAt],[CreatedAt], 
                                    [RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],
                                    [Demandant_PID],[Demandant_DeviceName],[RefreshRunID] ,[ProcessRunID]) 
                               SELECT [Entity_Key],[EntityID], [Job_Key],Getdate(),Getdate(),Getdate(),
                                        {1},@RequestCommand,
                                        @MasterDeviceName,{2},{3},@PID,@DDeviceName,@RefreshRunID,{4}
                                FROM [Job] 
                                  where [Entity_Key] = @Entity_Key and Job_Key = @Job_Key;",
                                                                AgentCommand.Execute,
                                                                AgentCommand.Execute,
                                                                DSUtil.MasterDevicePK,
                                                                (int)JobAgent.Status.Run,
                                                                BatchRunID
                                                                );

                // Runs both statements as one command. If it throws, control jumps to the catch
                // block, so neither the progress monitor nor any start happens.
                MainConnector.MetaDataSystem.ExecuteNonQuery(SSQLCmd,
                    DSConstantArea.DefaultCommandTimeout,
                    true, true, parameters, false);

                // Prepara area para acompanhar o processamento
                Model.WebCommunication.StartProgressMonitor(
                                    ProcessRunID,
                                    BatchRunID,
                                    ReqDevice_PK,
                                    $"Job {Default.vRefreshSchedule_Job_Key[CurrentRow]}");


                // log it
                Default.DSUtilLog(String.Format("{0}: Job {1}, Run requested via the Agent.", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[CurrentRow]),
                                "",
                                Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, 
                                DSConstantArea.ComandLineAtive, false,
                                0, 0);

                // Local - tento executar ja!
                vRefreshSchedule_ReturnCodeStatus[CurrentRow_Index] = 1; // StateQ
                // Local runs start at once, using the same -e/-j arguments that were stored in
                // DealingProtocol. Remote runs only write an AgentProtocol row in this handler.
                if (bLocalExec)
                {
                    // The argument string matches @RequestCommand. For entity ENT, job 12 and run
                    // ID ABC with async mode off, it is "-e ENT -j 12 -fi ABC".
                    Default.StartDsInstance(String.Format("-e {0} -j {1} {2}", Default.vEntity_EntityID, Default.vRefreshSchedule_Job_Key[CurrentRow], clp));
                }
                else
                {
                    // Remoto
                    SSQLCmd =
                        string.Format(
                                    @"
                             IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [Entity_Key] = @Entity_Key and 
                                        Job_Key = @Job_Key and 
                                    [RequestCode] = {0} and Status = {1} ) 
					            INSERT INTO [AgentProtocol]
                                  ([Entity_Key],[Job_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],ProcessRunID,
                                        [DeviceName],[AgentDevice_Key],[Status],[Enabled],[LineOwnerID])
                                SELECT [Entity_Key],[Job_Key],[EntityID],Getdate(),Getdate(),{2},@RequestCommand,@RefreshRunID,@ProcessRunID,
                                    @MasterDeviceName,{3},{4},{5},@LineOwnerID
                                  FROM [Job] 
                                  where [Entity_Key] = @Entity_Key and Job_Key = @Job_Key;",
                                                        AgentCommand.Execute,
                                                        (int)JobAgent.Status.Run,
                                                        AgentCommand.Execute,
                                                        ReqDevice_PK,
                                                        (int)JobAgent.Status.Run,
                                                        1 //Enabled
                                                        );

                    // The statement built above skips the insert when an execute request with Run
                    // status is already queued for this entity and job, so repeated clicks do not
                    // stack rows. Unlike DealingProtocol, no earlier row is deleted. The new row
                    // carries ReqDevice_PK rather than the master device as AgentDevice_Key,
                    // Enabled = 1 and the owner ID.
                    SqlParameter[] parms =
                                    {
                                        new SqlParameter("@MasterDeviceName", System.Data.SqlDbType.NVarChar, 200) { Value = DSUtil.MasterDeviceName },
                                        new SqlParameter("@RequestCommand", System.Data.SqlDbType.NVarChar) { Value = string.Format("-e {0} -j {1} {2}", Default.vEntity_EntityID, Default.vRefreshSchedule_Job_Key[CurrentRow], clp) },
                                        new SqlParameter("@PID", System.Data.SqlDbType.Int) { Value = Int32.Parse(DSConstantArea.EnvrmProcessID) },
                                        new SqlParameter("@RefreshRunID", System.Data.SqlDbType.NVarChar, 200) { Value = ProcessRunTimeID },
                                        new SqlParameter("@ProcessRunID", System.Data.SqlDbType.BigInt) { Value = BatchRunID },
                                        new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                                        new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[CurrentRow] },
                                        new SqlParameter("@LineOwnerID", System.Data.SqlDbType.NVarChar) { Value = string.Format("{0}", DSConstantArea.OwnerId) }
                                    };

                    // When a matching Run row already exists, nothing is written and the lookup
                    // below returns that existing row's key.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(SSQLCmd,
                                                                DSConstantArea.DefaultCommandTimeout,
                                                                true, true, parms, false);
                   
                }

                // log it
                Default.DSUtilLog(String.Format("{0}: Job {1}, Run requested via UI.", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[CurrentRow]),
                                    "",
                                    Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false,
                                    0, 0);

                // Looks up the AgentProtocol key of the execute request for this entity and job.
                // For a local run this handler wrote no AgentProtocol row, so any key found comes
                // from a row that already existed.
                SSQLCmd = string.Format(@"
                                    Select AgentProtocol_Key FROM [AgentProtocol] Where Entity_Key = @Entity_Key and Job_Key = @Job_Key and RequestCode = {0}",
                        AgentCommand.Execute);

                SqlParameter[] keyParms =
                {
                        new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                        new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[CurrentRow] }
                };

                // Only a positive key is stored in the row's running-control slot; zero or less
                // leaves the previous value.
                int aProtocol_Key = MainConnector.MetaDataSystem.ExecuteScalar(SSQLCmd, keyParms);
                if (aProtocol_Key > 0) { vRefreshSchedule_RunnigControl[CurrentRow] = aProtocol_Key; }
            }
            catch (Exception ex_ro)
            {
                // Any failure in the run sequence is logged with the exception details instead of
                // reaching the form's event loop.
                Default.DSUtilLog("DS Error [0088 ] Run Agent Click error.",
                    Default.GetExceptionInformation(ex_ro).ToString(),
                    Default.gAppCnstETLProdNam, 1, true, ds.tools.lib.DSLog.bDebug_on);
            }
            finally
            {
                // Runs on every exit from the try, so the watchdog timer is switched back on even
                // after an early return or an exception.
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }

        }

        /// <summary>
        /// Marks a grid row as running. The status and jobStatus entry are read at
        /// CurrentRow_Index, but the cell text and colors are written to row IdSourceRow, and
        /// jobStatus must contain that index.
        /// </summary>
        private void UpdateStatusList(int IdSourceRow, List<DSJobStatus> jobStatus)
        {
            SetJobStatus(CurrentRow_Index, jobStatus[CurrentRow_Index]);
            this.BatchList["Status", IdSourceRow].Value = vRefreshSchedule_StatusRunning[CurrentRow_Index];
            this.BatchList.Rows[IdSourceRow].DefaultCellStyle.ForeColor = Color.Green;
            this.BatchList.Rows[IdSourceRow].DefaultCellStyle.SelectionForeColor = Color.Yellow;
        }

        //----------------------------------------------------------------------------------------
        // Refresh
        //----------------------------------------------------------------------------------------
        private void RefreshJobStatus_Click(object sender, EventArgs e)
        {
            // A full reload through LoadBatchAll happens only when ReLoadAll is set and
            // StatementStatus is 0. Otherwise Build_BatchList alone rebuilds the grid from the
            // data already held.
            if (ReLoadAll && StatementStatus == 0) { LoadBatchAll(); }
            Build_BatchList();
            // Restarts the countdown that tAgentRefresh_Tick decrements, giving eleven ticks
            // before the next automatic reload.
            RefreshCount = 11;
        }

        //----------------------------------------------------------------------------------------
        // Selection Control Grid
        //----------------------------------------------------------------------------------------
        private void BatchList_SelectionChanged(object sender, EventArgs e)
        {
            // Errors in this handler, such as a missing current row, are swallowed by the empty
            // catch, so selection changes never raise to the user.
            try
            {
                // Shows the selected job's pk cell; a pk of 42 gives "Job 42 Steps", and an empty
                // grid clears the label.
                if (this.BatchList.Rows.Count > 0) { lSteps.Text = string.Format("Job {0} Steps", this.BatchList.CurrentRow.Cells["pk"].Value); }
                else { lSteps.Text = ""; }

                if (this.BatchList.Rows.Count > 0)
                {
                    // The run handler, UpdateStatusList, SetStatusSelectionChanged and
                    // bDEnable_Click index the per-row arrays with this shared value.
                    this.CurrentRow_Index = BatchList.CurrentRow.Index;
                    this.SetStatusSelectionChanged();
                }
            }
            catch { }
        }
        /// <summary>
        /// Warns that earlier changes must be saved first, and shows nothing while LoadMod is true.
        /// </summary>
        private void MessageSavePrevious()
        {
            if (LoadMod)
                return;

            MessageBox.Show("Attention, this transaction requires you to save previous changes",
                                Text.ToString(), MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);

        }
        //----------------------------------------------------------------------------------------
        // Set Status Selection Changed
        //----------------------------------------------------------------------------------------
        private void SetStatusSelectionChanged()
        {
            // Returns early on an empty schedule list, so the array lookup below is not made
            // against empty data.
            if (Default.vRefreshSchedule_Name_RefreshSch.Count == 0)
                return;

            // The enabled flag is compared as text. "0" enables only the Enable button, and any
            // other value enables only Disable.
            if (vRefreshSchedule_Enabled[CurrentRow_Index].ToString() == "0")
            {
                toolEnabledJob.Enabled = true;
                toolDisableJob.Enabled = false; 
            }
            else
            {
                toolEnabledJob.Enabled = false;
                toolDisableJob.Enabled = true;
            }

            // The toolbar run and stop items copy the enabled state of the mRun and mKill menu
            // items instead of computing their own.
            runJobViaAgent.Enabled = mAControl.Items["mRun"].Enabled;
            endJobViaAgent.Enabled = mAControl.Items["mKill"].Enabled;

        }
        //----------------------------------------------------------------------------------------
        // auto refresh, contador de tempo de atualização.
        //----------------------------------------------------------------------------------------
        private void tAgentRefresh_Tick(object sender, EventArgs e)
        {
            try
            {
                // While StatementStatus is 1 (changes pending), the countdown is frozen, so no
                // automatic reload happens.
                if (StatementStatus == 1)
                    return;

                // Counts down from the 11 set by RefreshJobStatus_Click, so the label shows 10, 9,
                // and so on. On the tick that reaches 0, ReLoadAll is set, so the refresh also
                // runs LoadBatchAll.
                RefreshCount = RefreshCount - 1;
                Refresht2.Text = RefreshCount.ToString();
                if (RefreshCount <= 0)
                {
                    ReLoadAll = true;
                    Refresht2.Text = "";
                    RefreshJobStatus_Click(sender, e);
                    RefreshCount = 11;
                }
            }
            catch { }
        }
        private void bDEnable_Click(object sender, EventArgs e)
        {
            // Toggles the row: a flag of "1" disables the job, and any other value enables it.
            if (vRefreshSchedule_Enabled[CurrentRow_Index].ToString() == "1")
            {
                mDisable_Click(sender, e);
            }
            else
            {
                mEnabled_Click(sender, e);
            }
        }
        /// <summary>
        /// Saves pending changes, flips DsplExpand and rebuilds the grid so it is drawn in the
        /// other display mode.
        /// </summary>
        private void button8_Click_1(object sender, EventArgs e)
        {
            if (StatementStatus > 0)
            {
                this.Save_Job(sender, e);
            }


            if (DsplExpand == true) { DsplExpand = false; }
            else { DsplExpand = true; }

            Build_BatchList();
        }
        private void button13_Click(object sender, EventArgs e)
        {
            // Sends a log request through DSSocket; nothing is sent when the metadata connection
            // has failed.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata,
                                                "",
                                                Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);
                return;
            }                                               

            // Prepara uma Instancia que valera para controlar o acesso ao Batch que sera executado
            if (DSInstanceControl.DSProcessRunID == 0) { DSInstanceControl.DSProcessRunID = DSInstanceControl.CreateInstance(); }

            // The process run ID is created on the first click and reused after that. With ID 123,
            // the strings sent are "LOG123", "% 123%" and "-e <entity> -l 123".
            DSSocket.AddProtocol((int)DSSocket.ProtocolType.Log, 12, 0, 0, 0,
                                     DSConstantArea.EnvrmDeviceKey, DSConstantArea.EnvrmFullNam,
                                     string.Format("LOG{0}", DSInstanceControl.DSProcessRunID),
                                     string.Format("% {0}%", DSInstanceControl.DSProcessRunID),
                                     string.Format("-e {0} -l {1}", Default.vEntity_EntityID, DSInstanceControl.DSProcessRunID));

        }

        private void cEnabled_CheckedChanged(object sender, EventArgs e)
        {
            // Passes the current grid row index to bCheck_Click.
            bCheck_Click(BatchList.CurrentRow.Index);
        }

        private void cMarkServer_CheckedChanged(object sender, EventArgs e)
        {
            // With changes pending, the checkbox only shows the save warning and assigns nothing.
            if (StatementStatus == 1) { this.MessageSavePrevious(); return; }

            // Checking assigns every job in the list to the master device in the per-row arrays
            // only; no Job table update is made here. Unchecking changes nothing.
            if (cMarkServer.Checked)
            {
                for (int A = 0; A < Default.vRefreshSchedule_Name_RefreshSch.Count; A++)
                {
                    vRefreshSchedule_DeviceName[A] = DSUtil.MasterDeviceName;
                    vRefreshSchedule_AgentKey[A] = DSUtil.MasterDevicePK;
                }

                MainConnector.DataWarehouse.ThisDeviceWork();
            }
        }

        private void dtpStart_ValueChanged(object sender, EventArgs e)
        {
            // Save_pending always runs, but the date and time arrays are updated only in locked
            // mode.
            Save_pending();

            if (Default.gAppFlagLockedmode)
            {
                // The picked time is shifted back by the entity's time zone offset in minutes.
                // With an offset of 60, 10:30 on the picker is stored as 09:30, and a shift across
                // midnight also changes the stored date.
                DateTime wDate = this.dtpStart.Value.AddMinutes(-1 * Default.vEntity_TimeZone);
                vRefreshSchedule_Frequency_BgDate[BatchList.CurrentRow.Index] = wDate.ToString("yyyy-MM-dd");
                vRefreshSchedule_Frequency_BgTime[BatchList.CurrentRow.Index] = wDate.ToString("HH:mm:ss");
            }
        }

        // Expande/Colapsa os paineis superiores
        private void bRunMonitorAgent_Click_1(object sender, EventArgs e)
        {
            // Switches the control panel between a fixed height of 451 pixels and two pixels less
            // than the grid. Equal heights select the 451 layout.
            if (this.BatchList.Size.Height == this.pCtrl.Size.Height)
            {
                // Monitor 
                this.pCtrl.Size = new Size(this.pCtrl.Size.Width, 451);
            }
            else
            {
                // Input and Control
                this.pCtrl.Size = new Size(this.pCtrl.Size.Width, this.BatchList.Size.Height - 2);
            }

        }
        /// <summary>
        /// Same height toggle as bRunMonitorAgent_Click_1.
        /// </summary>
        private void button3_Click_1(object sender, EventArgs e)
        {
            if (this.BatchList.Size.Height == this.pCtrl.Size.Height)
            {
                // Monitor 
                this.pCtrl.Size = new Size(this.pCtrl.Size.Width, 451);
            }
            else
            {
                // Input and Control
                this.pCtrl.Size = new Size(this.pCtrl.Size.Width, this.BatchList.Size.Height - 2);
            }
        }

        //-----------------------------------------------------------------------------------------------------------
        // Agent Device
        //-----------------------------------------------------------------------------------------------------------
        private void cbAgent_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.cMarkServer.Visible = false;
                // AgentDeviceKey stays 0 unless the combo has items and the settings panel is
                // visible. In every other case the save step below treats the choice as no agent.
                int AgentDeviceKey = 0;

                // Descontainer the Node Control
                if (this.cbAgentJob.CmbDevices.Items.Count > 0)
                {
                    this.pCtrl.Size = new Size(this.pCtrl.Size.Width, 451);

                    // ocutar botton de aplicar
                    this.bApply.Enabled = false;
                    this.label42.Text = this.label40.Text = this.label41.Text = "";

                    this.bApply.Visible = this.label42.Visible = this.label40.Visible = this.label41.Visible = false;
                    this.label39.Visible = true;
                    this.label39.Text = Default.vEntity_TimeZoneLabel;

                    if (this.pSettings.Visible)
                    {
                        // A value that cannot be parsed as an int throws, and the empty catch at
                        // the end drops the whole change, including the save.
                        AgentDeviceKey = int.Parse(this.cbAgentJob.SelectedValue);

                        if (AgentDeviceKey == 0)
                        {
                            this.tWinPass.Visible = this.tWinUser.Visible = false;
                            this.label5.Visible = this.label8.Visible = false;
                        }
                        else
                        {
                            // Both branches hide the Windows user and password fields; only a
                            // non-zero agent also sets label45.
                            this.tWinPass.Visible = this.tWinUser.Visible = false;
                            this.label5.Visible = this.label8.Visible = false;
                            this.label45.Text = $"Agent - {DSUtil.MasterDeviceName}";

                        }




                    }
                    // redimensinar o controle
                    this.CtrlTVNodes.Size = new Size(this.CtrlTVNodes.Size.Width, this.pCtrl.Size.Height - 20);
                }

                // Save change
                if (LoadMod) return;

                // Key 0 clears the assignment. The row's device name and key are blanked,
                // Job.AgentDevice_Key is set to 0, and AgentProtocol rows with the subscribe code
                // for the job are deleted, at most SQLBlockSize1K rows per statement.
                if (AgentDeviceKey == 0)
                {
                    vRefreshSchedule_DeviceName[BatchList.CurrentRow.Index] = "";
                    vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] = 0;

                    string SSQLCmd = string.Format(@"
                            UPDATE [Job] SET 
                            AgentDevice_Key = 0 WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;

                                DELETE TOP({0})
                                FROM [AgentProtocol] WITH (ROWLOCK) 
                                    WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and RequestCode = {1};"
                                                                                                    , LoadControl.RefreshControl.SQLBlockSize1K,
                                                                                                            AgentCommand.Subscribe);

                    SqlParameter[] parameters =
                    {
                            new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) } ,
                            new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) { Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index]}
                    };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(SSQLCmd,
                        DSConstantArea.DefaultCommandTimeout,
                        true, true, parameters, false);

                    // UpdateLastAssignDate gets 0 in this branch and the chosen agent key in the
                    // other.
                    MetaData.DSMetaData.UpdateLastAssignDate(0);

                    // The refresh runs LoadBatchAll only if ReLoadAll is already set; otherwise it
                    // only rebuilds the grid.
                    this.RefreshJobStatus_Click(sender, e);

                }
                else
                {
                    // The row stores the agent's alias as its device name, not the full name that
                    // the run handler uses for messages.
                    int AgentKeyDevice = int.Parse(cbAgentJob.SelectedValue);
                    vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] = AgentKeyDevice;
                    vRefreshSchedule_DeviceName[BatchList.CurrentRow.Index] = DSUtil.DSAgentAlias(AgentKeyDevice);

                    string SSQLCmd = @"UPDATE [Job] 
                                    SET 
                                        AgentDevice_Key = @AgentDevice_Key
                            WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;";

                    SqlParameter[] parameters = {
                            new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) {Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)},
                            new SqlParameter("@Job_Key", System.Data.SqlDbType.Int) {Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index]},
                            new SqlParameter("@AgentDevice_Key", System.Data.SqlDbType.Int) {Value = AgentKeyDevice}
                    };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(SSQLCmd,
                        DSConstantArea.DefaultCommandTimeout,
                        true, true, parameters, false);

                    MetaData.DSMetaData.UpdateLastAssignDate(AgentKeyDevice);

                    // recalcula o proximo inicio
                    LoadControl.RefreshControl.JobScheduleNextStart(Default.vEntity_Key.ToString(),
                        Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString(), 0);

                    // Unlike the clearing branch, this one recalculates the job's next start
                    // before refreshing the grid.
                    this.RefreshJobStatus_Click(sender, e);
                }
            }
            catch { }
        }
        private void PathWork_Click(object sender, EventArgs e)
        {
            // PathWork_Click and bPath_Click open the same work directory; PathApp_Click opens the
            // application directory.
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathApp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryName);
        }

        private void bPath_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void ControlUIBlockUse()
        {
            // Disables every add, delete and copy control for the job grid and tree; nothing in
            // these handlers enables them again.
            this.bAdd.Enabled = this.bDelete2.Enabled = this.CtrlBtAdd.Enabled = this.CtrlBtDel.Enabled = this.toolStripDelete.Enabled = this.CtrlBtCopy.Enabled = this.CtrlBtDel.Enabled =
                this.menuSchGrid.Items["toolStripDeleteRB"].Enabled = this.menuSchGrid.Items["toolStripAddRB"].Enabled =
                this.mAControl.Items["deleteJobToolStripMenuItem1"].Enabled =  this.menuSchGrid.Items["toolStripDeleteRB"].Enabled
                = this.menuSchTree.Items["toolStripDelete"].Enabled = this.menuSchTree.Items["toolStripAddScript"].Enabled = false;

            // Hides the grid menu's toolMore item as part of the same block.
            this.menuSchGrid.Items["toolMore"].Visible = false;
        }
        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            {
                // The block is applied again on every tick while the license value is 8, even when
                // the method returns early below.
                if (Default.vEntity_License == 8) { ControlUIBlockUse(); }

                //-------------------------------------------------------------------
                if (DSTimers.GALVAZAActivate_ID != UIBlockUse.Job.ToString())
                    return;

                //------------------------------------------------------------------
                // Check Lock UI
                if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|") ||
                        DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Job}|"))
                {
                    // bSaveonly is disabled when "|Main|" or "|Job|" appears in the block string.
                    // It is not re-enabled here when the marker disappears.
                    bSaveonly.Enabled = false;
                }


                //-------------------------------------------------------------------

                // Reset Timer
                if (!DSTimers.AsyncUICntrlUserWatchDog.Enabled)
                {
                    // While the watchdog timer is off, as during a run request, this timer ticks
                    // at half the watchdog interval and skips the job-state work. Once the
                    // watchdog is on again, it matches that interval, for example 5000 ms while
                    // off and 10000 ms while on.
                    tNotificationandAccessControl.Interval = (int)DSTimers.AsyncUICntrlUserWatchDog.Interval / 2;
                    return;
                }
                else
                  if (tNotificationandAccessControl.Interval != (int)DSTimers.AsyncUICntrlUserWatchDog.Interval)
                {
                    tNotificationandAccessControl.Interval = (int)DSTimers.AsyncUICntrlUserWatchDog.Interval; 
                }

                // Jobs Running control
                DisplayNotification();
                // Job states are read on every tick, but the list is reloaded only when
                // toRefreshJobState is set.
                var jobStatus = GetJobsState();
                if (toRefreshJobState)
                {
                    // Both flags are cleared before reloading, so each raised flag causes one
                    // reload.
                    ReLoadAll = toRefreshJobState = false;
                    List<string> aStatus = new List<string>();
                    foreach (DSJobStatus status in jobStatus) { aStatus.Add(GetStatusWord(status)); }

                    LoadBatchAll();
                    Build_BatchList();
                }
            }
            catch { }
        }
        private void DisplayNotification()
        {
            // An empty session string clears the label. "_" leaves the session count blank but
            // still allows the notify text. Any other value counts ';' separators plus one, so
            // "a;b;c" shows "Other sessions open: 3. ".
            if (!String.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogActive))
            {
                lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                lNotification.ForeColor = Color.DarkRed;
                lNotification.TextAlign = ContentAlignment.MiddleCenter;

                if (DSInstanceControl.CTL_UI_WDogActive != "_")
                {
                    lNotification.Text = String.Format("Other sessions open: {0}. ",
                                                DSToolkitBase.DSCharOccur(DSInstanceControl.CTL_UI_WDogActive, ';') + 1);
                }
                else lNotification.Text = "";

                // Message Extra pos | 

                if (!String.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogNotify))
                {
                    // When notify text is present, the label switches to regular weight for its
                    // whole text, replacing the bold style set above.
                    lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                    lNotification.ForeColor = Color.DarkRed;
                    lNotification.TextAlign = ContentAlignment.MiddleCenter;

                    lNotification.Text = lNotification.Text + DSInstanceControl.CTL_UI_WDogNotify;
                }

            }
            else
            {
                lNotification.Text = "";
            }

            // The tooltip always holds the raw session string, even when the label text is empty.
            toolTipBtn.SetToolTip(lNotification, DSInstanceControl.CTL_UI_WDogActive);
        }
        private void bMenuRun_Click(object sender, EventArgs e)
        {
            // Opens the run menu at the mouse position with the remote-run item enabled; on a
            // failed metadata connection it only logs a message.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata,
                                                "",
                                                Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);
                return;
            }
            this.MenuRunAgent.Items["MRunAgentRemoto"].Enabled = true;
            this.MenuRunAgent.Show(Cursor.Position);
        }

        private void cbAgent_SelectedValueChanged(object sender, EventArgs e)
        {
            // Changing the agent combo's value marks the form as having pending changes through
            // Save_pending.
            this.Save_pending();
        }
        private void Repeat_task_MouseClick(object sender, MouseEventArgs e)
        {
            if (!LoadMod)
            {
                // Logs the state the checkbox shows after the click: unchecked logs "Disabled" and
                // checked logs "Enable". Nothing is logged while LoadMod is set.
                Default.DSUtilLog(string.Format("{0}, Job {1} Repeat_task.Checked: {2}",
                                            DSSecurity.User_UserName,
                                            Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index],
                                            !Repeat_task.Checked ? "Disabled" : "Enable"),
                                "",
                                Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false,
                                0, 0);

            }
        }

        private void cLoadType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the combo's selected index, so the stored value depends on the item order in
            // cLoadType, and -1 is stored when nothing is selected.
            vRefreshSchedule_RefreshLoadType[this.BatchList.CurrentRow.Index] = cLoadType.SelectedIndex;
        }

        private void MenuRunAgent_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void CtrlTVNodes_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Starts a move drag with the dragged tree item itself as data; DragEnter accepts any
            // drag as a move.
            DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void CtrlTVNodes_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }
    }// Class
}// Namespace
