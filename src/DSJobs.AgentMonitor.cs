/*
 * Handles the agent and scheduling side of the DSJobs job grid. Two timers check whether an agent
 * protocol is active and adjust their own polling. A countdown timer reloads the job list through
 * RefreshJobStatus. Run buttons send socket requests and record the AgentProtocol run number.
 * Agent, schedule and enable controls write to the Job and AgentProtocol tables or to the per-row
 * vRefreshSchedule_* lists. Most handlers are gated on shared form state: they return while
 * StatementStatus is Progress, use CurrentRow_Index or the grid's current row as the list index,
 * or skip themselves when their _suppress* flag is set by code that fills the controls.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using System.Net.NetworkInformation;
using System.Management;


using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.ComponentModel;
using System.Collections.Generic;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using System.IO;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Polls for an active agent protocol and switches between fast (1 s) and slow (60 s)
        /// polling. The grid is rebuilt only when AgentActive changes state, not on every tick.
        /// </summary>
        private void tAgentMonitor_Tick(object sender, EventArgs e)
        {
            try
            {
            
                // Skipped while a statement is in progress, so polling cannot rebuild the grid
                // under an edit.
                if (StatementStatus == LoadStatementStatus.Progress) return;

                // Reset before the device check so that any positive value afterwards comes from
                // ThisDeviceWork. When the device list is already filled, nothing in this method
                // sets it, so the inactive branch runs.
                Default.iAgentProtocol = 0;
                if (DSUtil.dicAgentDeviceList.Count==0) MainConnector.DataWarehouse.ThisDeviceWork();  

                // Entering the active state slows polling to once a minute and refreshes the grid
                // once. Later ticks that stay active change nothing.
                if (Default.iAgentProtocol > 0) 
                {
                    if (!AgentActive)
                    {
                        AgentActive = true;
                        tAgentMonitor.Interval = 60000;//1 Minuto
                        RefreshJobStatus();
                    }
                }
                else if (Default.iAgentProtocol == 0)
                {
                    // Leaving the active state refreshes the grid once. The interval is reset to
                    // one second on every inactive tick, whether or not the state changed.
                    if (AgentActive)
                    {
                        AgentActive = false;
                        RefreshJobStatus();
                    }
                    tAgentMonitor.Interval = 1000;//1 segundos
                
                }
                //Enable / Disable Menu
                toolRunJobAgent.Enabled = toolDisableJob.Enabled = endJobViaAgent.Enabled = AgentActive;
                // The agent run and end items mirror the Enabled state of the matching mAControl
                // context-menu items, which overrides the line above for endJobViaAgent.
                runJobViaAgent.Enabled = mAControl.Items["mRun"].Enabled;
                endJobViaAgent.Enabled = mAControl.Items["mKill"].Enabled;
           }
            catch
            { };
        }

        /// <summary>
        /// One-shot timer: it clears the end-request PID columns for the current entity, then
        /// disables itself and refreshes the grid.
        /// </summary>
        private void tEndJobMonitor_Tick(object sender, EventArgs e)
        {
            try
            {

                // Waits while a statement is in progress. The timer stays enabled, so the clear is
                // retried on the next tick.
                if (StatementStatus == LoadStatementStatus.Progress) return;

                string strSQL = @"
                                Update [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                   SET [End_This_PID] = NULL,	
                                        [End_All_PID] = NULL   
                                       From [AgentProtocol]  WHERE Entity_Key = @Entity_Key;";

                // An empty entity key is sent as -1 instead of failing in int.Parse.
                SqlParameter[] oParameter ={ 
                    new SqlParameter("@Entity_Key", SqlDbType.Int){Value = (string.IsNullOrEmpty(Default.vEntity_Key)? -1: int.Parse(Default.vEntity_Key))}
                };


                MainConnector.MetaDataSystem.ExecuteNonQuery(strSQL, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, oParameter);

                // Reached only if the update did not throw. On an exception the catch swallows it
                // and the timer stays enabled, so the update is attempted again on the next tick.
                tEndJobMonitor.Enabled = false;
                RefreshJobStatus();
             }
            catch
            { };

        }

        /// <summary>
        /// In any UI mode other than "agent", this starts a separate instance with "-e
        /// &lt;EntityID&gt; -ui agent" and stops. In agent mode it reshapes the grid menu for
        /// monitoring and starts the one-second refresh countdown.
        /// </summary>
        private void bRunMonitorAgent_Click(object sender, EventArgs e)
        {

            //Save if in Edition mode.
            if (StatementStatus > LoadStatementStatus.Ready) Save_Job(sender, e);


            // The comparison is exact and case-sensitive, so only the literal "agent" UI code
            // takes the monitoring branch.
            if (Default.ArgUICode != "agent")
            {
                DSWinOperatingSystem.StartDsInstance("-e " + Default.vEntity_EntityID + " -ui agent", "", "");
                return;
            }
            else
            {

                // Hides the run, properties, more and enable/disable items and shows only the
                // end-via-agent item.
                menuSchGrid.Items["toolRunJobAgent"].Visible = false;
                menuSchGrid.Items["toolProperties"].Visible = false;
                menuSchGrid.Items["toolMore"].Visible = false;
                menuSchGrid.Items["toolEnabledJob1"].Visible = false;
                menuSchGrid.Items["toolDisabledJob1"].Visible = false;
                menuSchGrid.Items["endJobViaAgent1"].Visible = true;
                // One tick per second drives the RefreshCount countdown in tAgentRefresh_Tick.
                tAgentRefresh.Interval = 1000;
                tAgentRefresh.Enabled = true;
                //Agent Tab
                label2.Text = "Agent";
                RefreshJobStatus();
            }
  
        }

        /// <summary>
        /// Requests a run of the selected job. It validates the agent assignment, target
        /// availability and the Enabled flag, sends a JobRun socket request, then stores the
        /// AgentProtocol key of the request in vRefreshSchedule_RunnigControl for that row.
        /// </summary>
        private void bRunAgentNow_Click(object sender, EventArgs e)
        {

            //Check Index
            int rowIndex = BatchList.CurrentRow.Index;

            try
            {

                // Loads this device's information first if the device list is still empty, so the
                // availability checks below have data.
                if (DSUtil.dicAgentDeviceList.Count == 0) MainConnector.DataWarehouse.ThisDeviceWork();
                //Save if in Edition mode.
                if (StatementStatus > LoadStatementStatus.Ready) Save_Job(sender, e);

                //Agent Key
                if (string.IsNullOrEmpty(vRefreshSchedule_AgentKey[rowIndex].ToString().Trim())) vRefreshSchedule_AgentKey[rowIndex] = -1;
                // A blank agent key was just turned into -1 so int.Parse succeeds. Only an exact 0
                // means WTS-only, and that case is logged and the method returns without sending a
                // request.
                if (int.Parse(vRefreshSchedule_AgentKey[rowIndex].ToString().Trim()) == 0) 
                {

                    Default.DSUtilLog("This Job is set to run via WTS only. Either run it via its WTS task, or assign an Agent first to run via ETL+."
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.Job_Processing);
                    
                    return;

                }

                // The target starts as the master device. bWkEnvrm stays true only on the
                // environment branch; otherwise it records whether the target is this machine.
                int iTarget = DSUtil.MasterDevicePK;
                string sTarget = DSUtil.MasterDeviceName;
                bool bWkEnvrm = true;

                if (int.Parse(vRefreshSchedule_AgentKey[rowIndex].ToString().Trim()) == 0)
                    iTarget = DSConstantArea.EnvrmDeviceKey;
                else
                    bWkEnvrm = Default.IsDeviceHere(iTarget, Default.vEntity_LocalExecution);

                // For a positive key the display name used in later messages is replaced with the
                // full service name of that device.
                if (iTarget > 0) sTarget = DSUtil.DSWSFullName(iTarget);

                // The run is refused only when the target's service is inactive and the device is
                // also not this machine. Either condition alone is enough to continue.
                if (!(DSUtil.isDSWSActive(iTarget)) && !(Default.IsDeviceHere(iTarget, true)))
                {

                    Default.DSUtilLog("This job is configured to run on an Agent that is not currently available. Run it through another available agent or check the state of the corresponding server."
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.Job_Processing);

                    return;

                }

                // The version check applies only to non-local targets. A mismatch is logged as a
                // warning and the run still goes ahead.
                if (!bWkEnvrm)
                {
                    //Verifica se a versão é a mesma entre os ETLs para finalixar 
                    if ((DSUtil.isDSWSActive(iTarget) && !(DSUtil.isETLandServiceVersionEqual(iTarget, DSConstantArea.ETLVersion))))
                    {
                        Default.DSUtilLog(string.Format("[Warning :  {0} ] Remote process skip, Device({1}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", DSToolkitBase.LineNumber(), sTarget)
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.Job_Processing, true, false, false, false);
                    }
                }
                
                // Anything other than the string "1" counts as disabled and stops the request.
                if (vRefreshSchedule_Enabled[rowIndex].ToString() != "1")
                {
                    Default.DSUtilLog(string.Format("This Job ({0}) is currently disabled. Check the corresponding execution status.", Default.vRefreshSchedule_Name_RefreshSch[rowIndex])
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.Job_Processing);
                    return;

                }

                // The user watchdog is paused during the request. The finally block turns it back
                // on for every exit from the try, including the early returns above that never
                // paused it.
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                //Limpa formando para não causar erros
                DSInstanceControl.RunIDInstance_Force = string.Empty;

                //Request To Start
                int uiControl = Default.IsDeviceHere(iTarget, Default.vEntity_LocalExecution) ? 3 : 1;
                // uiControl is 3 when the target is this device and 1 otherwise. The same value
                // selects the log text ("via UI" or "via the Agent") and is passed to
                // StartProtocol.
                if (uiControl == 1)
                    Default.DSUtilLog(string.Format("{0}: Job {1}, Run requested via the Agent.", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[rowIndex])
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.User_Activity, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                else
                    Default.DSUtilLog(string.Format("{0}: Job {1}, Run requested via UI.", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[rowIndex])
                                               , ""
                                               , DSConstantArea.ETLExecutableName
                                               , (int)ProcessCode.User_Activity, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);


                // Extra argument for the agent side, e.g. job key 42 gives "-j 42".
                string sExtraAgent = string.Format("-j {0}", Default.vRefreshSchedule_Job_Key[rowIndex]);
                // Sends a remote Job request with the JobRun command for this job key to iTarget,
                // with the entity passed as "-e <EntityID>" and "Job <key>" as the label.
                DSSocket.StartProtocol(DSInstanceControl.CreateInstance(true), true, uiControl, (int)JobRequestType.Remote, (int)SocketRequestCode.Job, 0, (int)SocketRequestCommand.JobRun
                    , int.Parse(Default.vRefreshSchedule_Job_Key[rowIndex].ToString()), iTarget, "", sExtraAgent, "-e " + Default.vEntity_EntityID, string.Format("Job {0}", Default.vRefreshSchedule_Job_Key[rowIndex]));

                //Get Running Number.
                int RunNumber = MainConnector.MetaDataSystem.ExecuteScalar(string.Format(@"
                                    Select AgentProtocol_Key FROM [AgentProtocol] 
                                            Where Entity_Key = {0} and 
                                                    Job_Key = {1} and 
                                                    RequestCode = {2}"
                                         , int.Parse(Default.vEntity_Key), int.Parse(Default.vRefreshSchedule_Job_Key[rowIndex].ToString()), (int)SocketRequestCode.Job), null);


                // Only a positive key is stored. A 0 or negative scalar result leaves the row's
                // previous running-control value untouched.
                if (RunNumber > 0) vRefreshSchedule_RunnigControl[rowIndex] = RunNumber;
            }
            catch (Exception ex)
            {
                // Any failure in the sequence is logged with code 0088 instead of being rethrown
                // to the UI.
                Default.DSUtilLog("DS Error [0088 ] Run Agent Click error."
                                          , Default.GetExceptionInformation(ex)
                                          , DSConstantArea.ETLExecutableName
                                          , (int)ProcessCode.Error, true, DSLog.bDebug_on, false, false);
            }
            finally
            {
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }

        }

        /// <summary>
        /// The status values come from the state of the job at CurrentRow_Index, while the grid
        /// row written is IdSourceRow.
        /// </summary>
        private void UpdateStatusList(int IdSourceRow, List<ds.tools.lib.DSJobStatus> jobStatus)
        {
            // List.Find returns null when no status has a matching trimmed job key, so
            // SetJobStatus can receive null.
            SetJobStatus(CurrentRow_Index, jobStatus.Find(j => j.Job_Key == Default.vRefreshSchedule_Job_Key[CurrentRow_Index].ToString().Trim()));

            BatchList["Status", IdSourceRow].Value = vRefreshSchedule_StatusRunning[CurrentRow_Index];
            // Rows written here are drawn green, with yellow text when selected.
            BatchList.Rows[IdSourceRow].DefaultCellStyle.ForeColor = Color.Green;
            BatchList.Rows[IdSourceRow].DefaultCellStyle.SelectionForeColor = Color.Yellow;
        }

        /// <summary>
        /// Reloads all jobs only when a reload was requested and no edit is pending. The grid is
        /// rebuilt in every case and the countdown restarts at 11. ReLoadAll is not cleared here.
        /// </summary>
        private void RefreshJobStatus()
        {

            // With StatementStatus other than Ready, the reload is deferred and the grid is
            // rebuilt from the data already loaded.
            if (ReLoadAll && StatementStatus == LoadStatementStatus.Ready) LoadAllJobs();

            Build_BatchList();
            RefreshCount = 11;
        }

        private void BatchList_SelectionChanged(object sender, EventArgs e)
        {
            // Skipped while code changes the selection itself.
            if (_suppressBatchListSelectionChanged) return;

            try
            {
                // The step-panel title uses the "pk" cell of the current row. It is blanked when
                // the grid is empty.
                if (BatchList.Rows.Count > 0)
                    lSteps.Text = string.Format("Job {0} Step", BatchList.CurrentRow.Cells["pk"].Value);
                else
                    lSteps.Text = "";


                if (BatchList.Rows.Count > 0)
                {
                    // CurrentRow_Index is the index that the status, enable and agent handlers use
                    // into the vRefreshSchedule_* lists.
                    CurrentRow_Index = BatchList.CurrentRow.Index;
                    SetStatusSelectionChanged();
                }
            }catch { }
        }

        /// <summary>
        /// Shows the save-first prompt, but stays silent while LoadMod is set.
        /// </summary>
        private void MessageSavePrevious()
        {
            if (LoadMod) return;
            MessageBox.Show("Attention, this transaction requires you to save previous changes", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

        }

        /// <summary>
        /// Sets the enable and disable buttons from the selected job's Enabled flag and mirrors the
        /// agent menu items.
        /// </summary>
        private void SetStatusSelectionChanged()
        {

            // Returns when no jobs are loaded, so CurrentRow_Index is never used on empty lists.
            if (Default.vRefreshSchedule_Name_RefreshSch.Count == 0) return;

            // Only the string "0" counts as disabled here. Any other value, including blank,
            // leaves Disable available.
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

            runJobViaAgent.Enabled = mAControl.Items["mRun"].Enabled;
            endJobViaAgent.Enabled = mAControl.Items["mKill"].Enabled;

        }

        /// <summary>
        /// Countdown shown in Refresht2. With a one-second interval and RefreshCount starting at
        /// 11, the display runs 10, 9, …, 0, and the 11th tick triggers a full reload.
        /// </summary>
        private void tAgentRefresh_Tick(object sender, EventArgs e)
        {

            try
            {
                    
                // The countdown pauses while a statement is in progress.
                if (StatementStatus == LoadStatementStatus.Progress) return;

                RefreshCount--;
                Refresht2.Text = RefreshCount.ToString();

                if (RefreshCount <= 0)
                {
                    // Requests a full reload. RefreshJobStatus honours it only when
                    // StatementStatus is Ready.
                    ReLoadAll = true;
                    Refresht2.Text = "";
                    RefreshJobStatus();
                    RefreshCount = 11;
                };

            }
            catch
            { };

        }

        /// <summary>
        /// Toggles the current job's enabled state: a value of "1" routes to the disable handler,
        /// anything else to the enable handler.
        /// </summary>
        private void bDEnable_Click(object sender, EventArgs e)
        {
            if (vRefreshSchedule_Enabled[CurrentRow_Index].ToString() == "1")
                mDisable_Click(sender, e);
            else
                mEnabled_Click(sender, e);
               

        }

        /// <summary>
        /// Saves pending edits, then flips the expanded display mode and rebuilds the grid with it.
        /// </summary>
        private void button8_Click_1(object sender, EventArgs e)
        {

            //Save if in Edition mode.
            if (StatementStatus > LoadStatementStatus.Ready) Save_Job(sender, e);

            DsplExpand = !DsplExpand;
            Build_BatchList();
        }

        private void button13_Click(object sender, EventArgs e)
        {
            DSLogControl.ShowLogPreview();
        }

        /// <summary>
        /// Forwards to the enable toggle for the grid's current row unless the change came from
        /// code.
        /// </summary>
        private void cEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressCEnabledCheckedChanged) return;

            bCheck_Click(BatchList.CurrentRow.Index);
        }

        /// <summary>
        /// While a statement is in progress the user is asked to save first and nothing changes.
        /// </summary>
        private void cMarkServer_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressCMarkServerCheckedChanged) return;

            if (StatementStatus == LoadStatementStatus.Progress)
            {

                MessageSavePrevious();
                return;
            }


            //Mark's as Server
            if (cMarkServer.Checked)
            {

                // Checking the box assigns the master device to every job in the in-memory lists.
                // The database is not written here. Unchecking the box has no effect.
                for (int i = 0; i < Default.vRefreshSchedule_Name_RefreshSch.Count; i++)
                {
                    vRefreshSchedule_DeviceName[i] = DSUtil.MasterDeviceName;
                    vRefreshSchedule_AgentKey[i] = DSUtil.MasterDevicePK;
                }

                MainConnector.DataWarehouse.ThisDeviceWork();
            }
        }

        private void dtpStart_ValueChanged(object sender, EventArgs e)
        {
            if (_suppressDtpStartValueChanged) return;

            // The change is marked pending before the locked-mode check, so it is recorded in both
            // modes.
            Save_pending();

           if(!Default.gAppFlagLockedmode) return;
           // Stored values are shifted back by the entity time zone in minutes. For example, a
           // zone of 60 and a picker value of 2024-01-01 10:30 store "2024-01-01" and "09:30:00".
           DateTime dt = dtpStart.Value.AddMinutes((-1) * Default.vEntity_TimeZone);
           vRefreshSchedule_Frequency_BgDate[BatchList.CurrentRow.Index] = dt.ToString("yyyy-MM-dd");
           vRefreshSchedule_Frequency_BgTime[BatchList.CurrentRow.Index] = dt.ToString("HH:mm:ss");

            
      
        }

        /// <summary>
        /// Resizes the control panel: when its height equals the grid's it grows to 451; otherwise
        /// it is set to the grid height minus 2.
        /// </summary>
        private void bRunMonitorAgent_Click_1(object sender, EventArgs e)
        {

            if (BatchList.Size.Height == pCtrl.Size.Height)
                pCtrl.Size = new Size(pCtrl.Size.Width, 451);
            else
                pCtrl.Size = new Size(pCtrl.Size.Width, BatchList.Size.Height - 2);
        }

        /// <summary>
        /// Same resize rule as the agent-monitor button, bound to a different control.
        /// </summary>
        private void button3_Click_1(object sender, EventArgs e)
        {

            if (BatchList.Size.Height == pCtrl.Size.Height)
                pCtrl.Size = new Size(pCtrl.Size.Width, 451);
            else
                pCtrl.Size = new Size(pCtrl.Size.Width, BatchList.Size.Height - 2);
        }

        /// <summary>
        /// Applies the agent chosen for the selected job. The settings panel layout is reset first.
        /// Unless LoadMod is set, the choice is persisted: 0 clears the agent and deletes its
        /// schedule requests, and any other device key is written to the Job row and the next start
        /// is recalculated.
        /// </summary>
        private void cbAgent_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
                // These resets always run, so the panel returns to the same state whatever the
                // selection.
                cMarkServer.Visible = false;
                int iTarget = 0;
  
                if (cbAgentJob.CmbDevices.Items.Count > 0)
                {

                    //Resize
                    pCtrl.Size = new Size(pCtrl.Size.Width, 451);

                    bApply.Enabled = false;
                    label40.Text = label41.Text = label42.Text = "";
                    label40.Visible =
                    label41.Visible =
                    label42.Visible =
                    bApply.Visible = false;
                  
                    label39.Visible = true;
                    label39.Text = Default.vEntity_TimeZoneLabel;

                    // iTarget is read from the combo only while the settings panel is visible.
                    // Otherwise it stays 0 and the code below takes the local branch.
                    if (pSettings.Visible)
                    {
                        //Prevent from Change selection index in case it's a fresh pannel.

                        iTarget = int.Parse(cbAgentJob.SelectedValue);
                        if (iTarget == 0)
                        {
                            // Both branches hide the Windows credential fields. A non-zero agent
                            // additionally relabels the panel with the master device name.
                            label8.Visible = label5.Visible = tWinUser.Visible = tWinPass.Visible = false;
                        }
                        else
                        {
                            label8.Visible = label5.Visible = tWinUser.Visible = tWinPass.Visible = false;

                            label45.Text = string.Format("Agent - {0}", DSUtil.MasterDeviceName);
                        }
                    }

                    // The step tree is kept 18 pixels shorter than the panel.
                    CtrlTVNodes.Size = new Size(CtrlTVNodes.Size.Width, pCtrl.Size.Height - 18);

                }

                //Prevent from Saving Parameter if label Agent has changed.
                if (LoadMod == true) return;

                // Local target: the in-memory agent is cleared, and the Job row is set to device
                // 0.
                if (iTarget == 0)
                {
                    vRefreshSchedule_DeviceName[BatchList.CurrentRow.Index] = string.Empty;
                    vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] = 0;

                    //Local Target:
                    string strSQL = string.Format(@"
                            UPDATE [Job] SET 
                            AgentDevice_Key = 0 WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key;

                                DELETE TOP({0})
                                FROM [AgentProtocol] WITH (ROWLOCK) 
                                    WHERE Entity_Key = @Entity_Key and Job_Key = @Job_Key and RequestCode = {1};"
                                    , RefreshControl.SQLBlockSize1K
                                    , (int)SocketRequestCode.Schedule);

                    SqlParameter[] oParameter ={ 
                                   new SqlParameter("@Entity_Key", SqlDbType.Int){Value = (string.IsNullOrEmpty(Default.vEntity_Key)? -1: int.Parse(Default.vEntity_Key))}
                                  ,new SqlParameter("@Job_Key", SqlDbType.Int){Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index]}
                                  };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(strSQL, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, oParameter); 

                    // Records the assignment date for device 0.
                    DSMetaData.UpdateLastAssignDate(0, true);  
                    RefreshJobStatus();

                }
                else
                {

                    // The selected value is parsed again and is the key written below.
                    int iDevice = int.Parse(cbAgentJob.SelectedValue);
                    vRefreshSchedule_AgentKey[BatchList.CurrentRow.Index] = iDevice;
                    // The display name is the device alias, not the master device name.
                    vRefreshSchedule_DeviceName[BatchList.CurrentRow.Index] = DSUtil.DSWSAlias(iDevice);



                    string strSQL = @"
                                    UPDATE [Job] 
                                    SET 
                                        AgentDevice_Key = @AgentDevice_Key
                                    WHERE Entity_Key = @Entity_Key and 
                                            Job_Key = @Job_Key;";

                    SqlParameter[] oParameter ={ 
                                   new SqlParameter("@Entity_Key", SqlDbType.Int){Value = (string.IsNullOrEmpty(Default.vEntity_Key)? -1: int.Parse(Default.vEntity_Key))}
                                  ,new SqlParameter("@Job_Key", SqlDbType.Int){Value = Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index]}
                                  ,new SqlParameter("@AgentDevice_Key", SqlDbType.Int){Value = iDevice}
                                  };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(strSQL, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, oParameter);

                    DSMetaData.UpdateLastAssignDate(iDevice, true);
                    // Recalculates the job's next scheduled start after the agent change.
                    RefreshControl.JobScheduleNextStart(Default.vEntity_Key.ToString(),  Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString(), 0);
                    RefreshJobStatus();

                }
            }
            catch { };
        }

        private void PathWork_Click(object sender, EventArgs e)
        {
            // Opens the work directory in Explorer.
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        private void PathApp_Click(object sender, EventArgs e)
        {
            // Opens the application directory in Explorer.
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryName);
        }

        private void bPath_Click(object sender, EventArgs e)
        {
            // Opens the work directory in Explorer, the same as PathWork_Click.
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }

        /// <summary>
        /// Disables every add, delete and copy control in the buttons and grid, tree and job menus,
        /// and hides the grid's "more" item. The chained assignment sets all of them to false.
        /// </summary>
        private void ControlUIBlockUse()
        {

            bAdd.Enabled = bDelete2.Enabled =
            CtrlBtAdd.Enabled =
            CtrlBtDel.Enabled =
            toolStripDelete.Enabled =
            CtrlBtCopy.Enabled =
            CtrlBtDel.Enabled =
            menuSchGrid.Items["toolStripDeleteRB"].Enabled =
            menuSchGrid.Items["toolStripAddRB"].Enabled =
            mAControl.Items["deleteJobToolStripMenuItem1"].Enabled =
            menuSchGrid.Items["toolStripDeleteRB"].Enabled = false;


            menuSchTree.Items["toolStripAddScript"].Enabled =
                menuSchTree.Items["toolStripDelete"].Enabled = false;

            menuSchGrid.Items["toolMore"].Visible = false;
        }


        private void bMenuRun_Click(object sender, EventArgs e)
        {
            // Stops and logs the standard connection message when the metadata connection has been
            // marked failed.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect
                                          , ""
                                          , DSConstantArea.ETLExecutableName
                                          , (int)ProcessCode.Job_Processing);
                return;
            }

            // Sends a CopyFiles request with argument "-fc" to the master device before the run
            // menu is shown.
            DSSocket.StartProtocol(0, false, (int)JobRequestType.Remote, (int)OpenUI.AFunction, (int)SocketRequestCode.Job, 0, (int)SocketRequestCommand.CopyFiles, 0, DSUtil.MasterDevicePK, "", "-fc", "", "");

            MenuRunAgent.Items["MRunAgentRemoto"].Enabled = true;
            // The run menu pops up at the mouse position with its remote item enabled.
            MenuRunAgent.Show(Cursor.Position);

        }

        private void cbAgent_SelectedValueChanged(object sender, EventArgs e)
        {
            // Any agent value change marks the job as having pending changes.
            Save_pending();
        }

        /// <summary>
        /// Logs the repeat-task toggle as user activity, "Disabled" when unchecked and "Enable"
        /// when checked, unless LoadMod is set.
        /// </summary>
        private void Repeat_task_MouseClick(object sender, MouseEventArgs e)
        {
            if (!LoadMod)
                Default.DSUtilLog(string.Format("{0}, Job {1} Repeat_task.Checked: {2}", DSSecurity.User_UserName, Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index], (!Repeat_task.Checked) ? "Disabled" : "Enable")
                    , ""
                    , DSConstantArea.ETLExecutableName
                    , (int)ProcessCode.User_Activity, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
        }
     

        #region Like explorer File Drag n Drop

        private void MenuRunAgent_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Starts a move drag carrying the tree node itself.
        /// </summary>
        private void CtrlTVNodes_ItemDrag(object sender, ItemDragEventArgs e)
        {
            DoDragDrop(e.Item, DragDropEffects.Move);
        }

        /// <summary>
        /// Every drag entering the tree is accepted as a move.
        /// </summary>
        private void CtrlTVNodes_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Moves the dropped node to the target node's position among the root nodes. The position
        /// depends on direction: dragging index 0 onto index 3 places it after the target (the
        /// target shifts to 2 once the node is removed, and the insert uses 3), while dragging 3
        /// onto 1 places it before.
        /// </summary>
        private void CtrlTVNodes_DragDrop(object sender, DragEventArgs e)
        {
            // Drop coordinates arrive in screen space and are converted to tree coordinates before
            // the hit test.
            Point targetPoint =
                CtrlTVNodes.PointToClient(new Point(e.X, e.Y));

            TreeNode targetNode = CtrlTVNodes.GetNodeAt(targetPoint);

            TreeNode draggedNode = (TreeNode)e.Data.GetData(
                typeof(TreeNode));

            // Dropping on empty space or onto the node itself leaves the order unchanged.
            if (!draggedNode.Equals(targetNode) && targetNode != null)
            {

                int targetIndex = targetNode.Index;

                draggedNode.Remove();
                CtrlTVNodes.Nodes.Insert(targetIndex, draggedNode);
            }

            // Steps are renumbered and the job is marked pending even when no move happened.
            RefreshStepsAfterMove();
            Save_pending();
        }

        /// <summary>
        /// When the save button text contains an asterisk, the run button is disabled for
        /// DatasPumpOut, FlowAPI or Files nodes. Other node types and other button text leave it as
        /// it was.
        /// </summary>
        private void DisableRunForCloudRefresh(TreeNode node)
        {
            if (bSaveonly.Text.Contains("*"))
            {

                if (ObjectKeytoType(node.Tag.ToString()) == (int)JobFlowType.DatasPumpOut
                    || ObjectKeytoType(node.Tag.ToString()) == (int)JobFlowType.FlowAPI
                     || ObjectKeytoType(node.Tag.ToString()) == (int)JobFlowType.Files)
                {
                    CtrlBtRun.Enabled = false;
                }
            }
        }

        #endregion

        #region Run missed jobs

        private void cLoadType_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            if (_suppressCLoadTypeSelectedIndexChanged) return;

            // Stores the selected load-type index for the current row and marks the job pending.
            vRefreshSchedule_RefreshLoadType[BatchList.CurrentRow.Index] = cLoadType.SelectedIndex;
            Save_pending();
        }
       #endregion

        /// <summary>
        /// Modifica o flag utilizado para habilitar job do sechduelr
        /// </summary>
        /// <param name="index"></param>
        public void bCheckSchedule_Click(int index)
        {
            // Flips the schedule flag in memory and in the Job table, then recalculates the next
            // start. Turning it off also deletes the job's Schedule rows from AgentProtocol;
            // turning it on only updates the flag.
            string strSQL = string.Empty;
            // Only the string "1" counts as on, so any other value switches the flag to 1.
            if (vRefreshSchedule_EnableSchedule[index].ToString() == "1")
            {
                vRefreshSchedule_EnableSchedule[index] = 0;
                // Values are formatted into the SQL text and no parameters are passed. An empty
                // entity key becomes -1.
                strSQL = string.Format(@"
                                UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [EnableSchedule] = {0}
                                    WHERE  
                                        Entity_Key =  {1} and 
                                        Job_Key = {2};
                                DELETE 
                                    FROM [AgentProtocol] WITH (ROWLOCK) 
                                    WHERE 
                                        Entity_Key =  {3} and 
                                        Job_Key = {4} and 
                                        [RequestCode] = {5};"
                                , 0
                                , string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)
                                , Default.vRefreshSchedule_Job_Key[index]
                                , string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)
                                , Default.vRefreshSchedule_Job_Key[index]
                                , (int)SocketRequestCode.Schedule);

            }
            else
            {
                vRefreshSchedule_EnableSchedule[index] = 1;
                strSQL = string.Format(@"
                             UPDATE [Job] WITH (ROWLOCK, UPDLOCK) SET [EnableSchedule] = {0} 
                                            WHERE 
                                               Entity_Key = {1} and 
                                               Job_Key = {2}"
                                , 1
                                , string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)
                                , Default.vRefreshSchedule_Job_Key[index] );

            }

            MainConnector.MetaDataSystem.ExecuteNonQuery(strSQL, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, null);

            RefreshControl.JobScheduleNextStart(Default.vEntity_Key, Default.vRefreshSchedule_Job_Key[index].ToString(), 0);

        }

        private void cSchedule_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressCScheduleCheckedChanged) return;

            // Forwards to the schedule toggle for the grid's current row unless the change came
            // from code.
            bCheckSchedule_Click(BatchList.CurrentRow.Index);
        }

        private void cRunMissedJobs_CheckedChanged(object sender, EventArgs e)
        {
            if (_suppressCRunMissedJobsCheckedChanged) return;
          
            // Flips the in-memory flag only, without writing to the database. Any value other than
            // "1" becomes 1.
            if (vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index].ToString() == "1")
                vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index] = 0;
            else
                vRefreshSchedule_RunMissedJobs[BatchList.CurrentRow.Index] = 1;

        }

        private void bShowServerTime_Click(object sender, EventArgs e)
        {

            // Reads the database server's clock, not the local one.
            string data = MainConnector.MetaDataSystem.ExecuteScalar_String("SELECT GETDATE()", true, null);

            // The text is parsed with the current culture and shown in 12-hour form, e.g. 14:05
            // appears as "02:05 PM".
            MessageBox.Show(string.Format("Current Server Time is: {0:MMM dd, yyyy hh:mm tt}", DateTime.Parse(data)), Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

        }

        /// <summary>
        /// Disposes the designer components container when disposing is true, then defers to the
        /// Form base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
