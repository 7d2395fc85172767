/*
 * Sets up the job scheduler window on load and keeps its notification text and job list in step
 * with the stored job states. Loading fills the labels, the table tree root and the batch grid,
 * and loads all jobs. It creates and saves a job when none exist, fills the analytics service
 * selector, and may run or monitor a job when a UI code was passed. GetJobsState keeps a cached
 * status word for each job in dicJobsStateSS. When a job's word changes, it sets ReLoadAll and
 * toRefreshJobState and reloads jobs, and DisplayJobNotificationAction then rebuilds the batch
 * list once and clears both flags. The _suppress flags are set before programmatic tree and grid
 * changes and cleared near the end of loading.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Web.UI;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using Control = System.Windows.Forms.Control;
using DataGrid = System.Windows.Forms.DataGrid;
using DataGridViewTextBoxColumn = System.Windows.Forms.DataGridViewTextBoxColumn;
using GroupBox = System.Windows.Forms.GroupBox;
using ImageList = System.Windows.Forms.ImageList;
using Label = System.Windows.Forms.Label;
using ListBox = System.Windows.Forms.ListBox;
using MenuItem = System.Windows.Forms.MenuItem;
using Panel = System.Windows.Forms.Panel;
using RadioButton = System.Windows.Forms.RadioButton;
using TextBox = System.Windows.Forms.TextBox;
using Timer = System.Windows.Forms.Timer;
using ToolTip = System.Windows.Forms.ToolTip;
using ds.tools.lib;
using DDL = EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public partial class DSJobs : Form
    {
        /// <summary>
        /// Rebuilds DynNotificationText from the watchdog session data, the watchdog notice and the
        /// first job's online flag. It calls GetJobsState on every run, so it also refreshes the
        /// status cache and may trigger a reload before deciding whether to rebuild the batch list.
        /// </summary>
        private void DisplayJobNotificationAction()
        {
            DynNotificationText = string.Empty;
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Active))
            {
                lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
                lNotification.ForeColor = Color.DarkRed;
                lNotification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                // The value "_" keeps the bold red styling but adds no session text. Any other
                // value reports the DSCharOccur result for ';' plus one as the number of other
                // sessions.
                if (DSInstanceControl.WatchDog_Active != "_")
                {
                    DynNotificationText = string.Format("Other sessions open: {0}. ", DSToolkitBase.DSCharOccur(DSInstanceControl.WatchDog_Active, ';') + 1);
                }
                else
                {
                    DynNotificationText = "";
                }

                // The notice is appended after any session text and switches the label back to
                // regular weight, overriding the bold style set just above.
                if (!string.IsNullOrEmpty( DSInstanceControl.WatchDog_Notify))
                {
                    lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
                    lNotification.ForeColor = Color.DarkRed;
                    lNotification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    DynNotificationText =  DynNotificationText +  DSInstanceControl.WatchDog_Notify;
                }
            }

            List<DSJobStatus> _js = GetJobsState();

            // Only the first entry is checked, against the string "0"; the empty list returned
            // after a failed poll adds no offline warning.
            if (_js.Count > 0 && _js[0].IsOnline == "0")
            {
                DynNotificationText += " Master Device status appear to be offline!";
            }

            //Se houver alguma alteração o Refresh é atualizado

            if (toRefreshJobState)
            {
                // Both flags are cleared before the rebuild, so only a later state change seen by
                // GetJobsState requests another rebuild.
                ReLoadAll = toRefreshJobState = false;
                List<string> _ns = new List<string>();
                foreach (DSJobStatus j in _js)
                {
                    _ns.Add(GetStatusWord(j));
                }
                Build_BatchList();
            }

            // The tooltip shows the raw WatchDog_Active value, including "_" or an empty string.
            toolTipBtn.SetToolTip(lNotification, DSInstanceControl.WatchDog_Active );
        }

        /// <summary>
        /// Order matters here: jobs are loaded before the grid is built, the grid is built before
        /// rows are selected, and LoadMod stays true while the change handlers run during setup.
        /// </summary>
        private void DSMScheduler_Load(object sender, EventArgs e)
        {
            // ThisDeviceWork is called when no agent devices are known yet, and again below when
            // the writing device name is still empty.
            if (DSUtil.dicAgentDeviceList.Count == 0) { DDL.MainConnector.DataWarehouse.ThisDeviceWork(); }

            lVersion.Text = Default.gAppCnstETLTopVrsn;
            DSTimers.AsyncUICntrlUserWatchDog_SetArea(4);

            bool _addjobOnly = false;
            cMarkServer.Text = "Mark this machine as agent server for all jobs.";

            lDWDisplay.Text = "Data Warehouse: [" + DSDataWarehouse.ServerName.Trim() + "].[" + DSDataWarehouse.DBName.Trim() + "]";
            toolTipBtn.SetToolTip(lDWDisplay, "SQL Instance: " + DSDataWarehouse.ServerName.Trim()
                                                  + "\r\nDB Name: " + DSDataWarehouse.DBName.Trim()
                                                  + "             \r\nDefault schema: " + DSConstantArea.EnvrmDSDWShm + ", "
                                                  + (DSDataWarehouse.MultiTenant ? "Multi-Tenant" : "Single-Tenant")
                                                  + "\r\nPK: " + DSDataWarehouse.Key);

            // The tree check handlers are suppressed from here because nodes are added and checked
            // in code during loading.
            _suppressCtrlTVNodesAfterCheck = _suppressCtrlTVRootAfterCheck = true;

            Refresht2.Text = "";
            lSteps.Text = "Job 1 Step";
            Default.gAppFlagLockAtivate = false;

            Size = new Size(983, 614);
            CtrlTVRoot.ImageList = imageList1;
            CtrlTVNodes.ImageList = imageList1;
            tSearch.Visible = false;

            TreeNode rootNode = CtrlTVRoot.Nodes.Add("All Data Warehouse Tables (including new ones)");
            rootNode.ImageIndex = 0;
            rootNode.SelectedImageIndex = rootNode.ImageIndex;
            // The tag holds the numeric Section category as a string, marking this node as the
            // section root.
            rootNode.Tag = ((int)DSTreeNodeCategory.Section).ToString(); //Section

            if (string.IsNullOrEmpty( DDL.MainConnector.DataWarehouse.WritingDeviceName))
            {
                DDL.MainConnector.DataWarehouse.ThisDeviceWork();
            }

            if (Default.iAgentProtocol > 0 && !AgentActive) { AgentActive = true; }

            LoadAllJobs();

            // An empty schedule list means there are no jobs, so one is created now. Later the
            // root node is checked, the default steps are applied and the new job is saved.
            if (Default.vRefreshSchedule_Name_RefreshSch.Count == 0)//new job
            {
                _addjobOnly = true;
                Create_Job();
            }

            BatchList.ClearSelection();

            tWinUser.Text = DSSecurity.WTS_User;
            tWinPass.Text = DSSecurity.WTS_Password;

            Batch_Name = new DataGridViewTextBoxColumn();
            Build_BatchList();

            if (Default.vEntity_License != 8)
            {
                lNotification.Text = "";
            }

            _suppressCtrlTVNodesAfterCheck = _suppressCtrlTVRootAfterCheck = _suppressBatchListSelectionChanged = true;

            BatchList.MultiSelect = false;
            BatchList.AllowUserToResizeColumns = true;
            BatchList.BackgroundColor = Color.White;
            BatchList.RowHeadersVisible = false;
            BatchList.Visible = true;
            BatchList.ColumnHeadersVisible = false;

            BatchList.Rows[0].Selected = true;
            BatchList.CurrentCell = BatchList[0, 0];

            _suppressCtrlTVNodesAfterCheck = _suppressCtrlTVRootAfterCheck = true;

            LoadMod = true;
            // These handlers run with LoadMod set, which lets them tell setup calls apart from
            // user actions.
            rLTRPC_CheckedChanged(sender, e);
            BatchList_changer(sender, e);
            lResale.Text = Default.sInterface_footnote.ToString().Trim();

            Default.gAppFlagLockAtivate = true;
            Save_done();

            BatchList.Size = new Size(480, 451);
            pWts.Location = new Point(3, 188);
            pAddItens.Location = new Point(0, 0);
            pAddItens.Size = new Size(473, 451);
            panel12.Visible = true;

            LoadMod = false;

            if (_addjobOnly)
            {
                _suppressCtrlTVNodesAfterCheck = _suppressCtrlTVRootAfterCheck = true;
                CtrlTVRoot.Nodes[0].Checked = true;

                List<string> sJobStepFCD = new List<string>(dftJobStep_FCheckd);
                // The default checked steps are joined and split again, giving a string array that
                // is stored for the currently selected grid row.
                lJobStep_Checkd[BatchList.CurrentRow.Index] = string.Join(";", sJobStepFCD).Split(';');

                BatchList_changer(sender, e);
                Save_pending();
               
               
            }

            if (!Default.DSADMMODE) { CtrlBtDeployTableau.Visible = false; }

            String FormatText = null;
            int Protocol = 0;
            try
            {
                // The query returns "key;alias". Splitting on ';' gives Protocol from the first
                // part and the display alias from the second. Any failure is swallowed: a null
                // result leaves FormatText null, while a result with no ';' keeps the whole string
                // and Protocol stays 0.
                FormatText = DDL.MainConnector.MetaDataSystem.ExecuteScalar_Obj(
                        "SELECT distinct COALESCE(STR(AnalyticsSettings.Analytics_Key),'') +';'+ COALESCE(AnalyticsSettings.Alias,'') " +
                        " FROM Entity WITH (NOLOCK) \r\n" +
                        "                        INNER JOIN AnalyticsSettings WITH (NOLOCK) ON Entity.Analytics_Key = AnalyticsSettings.Analytics_Key WHERE Entity.Entity_Key = "
                        + int.Parse(Default.vEntity_Key)
                        , 0
                        )?.ToString();

                var parts = FormatText.Split(';');

                FormatText = parts[1].ToString();
                Protocol = int.Parse(parts[0].ToString());
            }
            catch { }

            AServer.Items.Clear();

            // With no alias the selector shows "no service enabled". Protocol -1 shows "Disabled",
            // below 3 shows "Default(alias)", and otherwise "Customized(alias)". For example,
            // "3;Main" yields "Customized(Main)".
            if (string.IsNullOrEmpty(FormatText)) { AServer.Items.Add("no service enabled"); AServer.SelectedIndex = 0; }
            else
            {
                if (Protocol == -1)
                {
                    AServer.Items.Add("Disabled");
                }
                else
                {
                    if (Protocol < 3)
                    {
                        AServer.Items.Add("Default(" + FormatText + ")");
                    }
                    else
                    {
                        AServer.Items.Add("Customized(" + FormatText + ")");
                    }
                }
                AServer.SelectedIndex = 0;
            }

            TableauURL.Text = "Tableau Server:";

            tAgentMonitor.Enabled = true;

            // "load" runs the active job and "agent" opens the Agent Monitor. Any other code exits
            // with 006, and a missing active job key exits with 005.
            if (!string.IsNullOrEmpty(Default.ArgUICode))
            {
                // A job created during this load is saved before the command runs, so the job
                // exists when it is started or monitored.
                if (_addjobOnly) { Save_Job(sender, e); }

                Location = new Point(Location.X + 100, Location.Y + 100);

                if (Default.ArgUICode == "load")
                {
                    if (string.IsNullOrEmpty(DDL.LoadControl.RefreshControl.Job_Key_Active)) { Default.ETLExit(000, 005); }

                    Text = "ETL+ Job " + DDL.LoadControl.RefreshControl.Job_Key_Active + " " + Default.vEntity_EntityID;
                    Location = new Point(Location.X + 100, Location.Y + 100);

                    DSTimers.AsyncUICntrlUserWatchDog_Off();
                    RefreshUIDisplay.DSTskDispPerc = "0%";
                    RefreshUIDisplay.DSTskEvCpLine = " ";
                    RefreshUIDisplay.DSTskTitleSup = "Job " + DDL.LoadControl.RefreshControl.Job_Key_Active;

                    tProcessing_Tick(sender, e);

                    // Every row whose job key matches the active key, ignoring surrounding spaces,
                    // is selected and run, and rows with an empty schedule name are skipped.
                    for (int i = 0; i < Default.vRefreshSchedule_Name_RefreshSch.Count; i++)
                    {
                        if (Default.vRefreshSchedule_Name_RefreshSch[i].ToString() != "" &&
                            Default.vRefreshSchedule_Job_Key[i].ToString().Trim() == DDL.LoadControl.RefreshControl.Job_Key_Active.ToString().Trim())
                        {
                            // Each match shifts the window by 8 pixels per row index, added to the
                            // two 100-pixel shifts above; a match at row 2 moves it a further 16
                            // pixels right and down.
                            Location = new Point(Location.X + (i > 0 ? i * 8 : 0), Location.Y + (i > 0 ? i * 8 : 0));
                            BatchList.Rows[i].Selected = true;
                            BatchList.CurrentCell = BatchList[0, i];

                            bRunAgentNow_Click(sender, e);
                        }
                    }
                }
                else if (Default.ArgUICode == "agent")
                {
                    bRunMonitorAgent_Click(sender, e);
                }
                else
                {
                    Default.ETLExit(000, 006);
                }
            }

            // Selection returns to the first row and suppression is lifted before
            // BatchList_changer, so that call and later user changes reach the handlers.
            CurrentRow_Index = 0;
            _suppressCtrlTVRootAfterCheck = _suppressCtrlTVNodesAfterCheck = _suppressBatchListSelectionChanged = false;
            BatchList.Rows[CurrentRow_Index].Selected = true;
            BatchList.CurrentCell = BatchList[0, CurrentRow_Index];
           
            label39.Text = Default.vEntity_TimeZoneLabel;
            BatchList_changer(sender, e);

           
            // A newly created job is saved here whether or not a UI code was given, so it may be
            // saved twice when one was.
            if (_addjobOnly == true)
            {
                Save_Job(sender, e);
            }


            if (Default.vEntity_License == 8)
            {
                ControlUIBlockUse();
            }

            // The background service is started without being awaited and runs until _cts is
            // cancelled; the notification timer starts after it.
            _ = System.Threading.Tasks.Task.Run(() => BackgroundService(_cts.Token));
            tNotificationandAccessControl.Start();

            
            
            SetPropertiesJob();
        }

      

        /// <summary>
        /// Polls the stored job states for the current entity. It returns the list, or an empty
        /// list when the poll yields null, and returns an empty list when an exception is thrown
        /// during the poll. Its side effects on the cache and the refresh flags are what
        /// DisplayJobNotificationAction relies on.
        /// </summary>
        private List<DSJobStatus> GetJobsState()
        {

            List<DSJobStatus> _DSJobStatus = new List<DSJobStatus>();

            try
            {
                
                #region State checking
                _DSJobStatus = DSJobStatus.GetJobsState(DDL.MainConnector.MetaDataSystem.ConnectionStrings, int.Parse(Default.vEntity_Key), Default.vEntity_TimeZoneLabel, false);

                if (_DSJobStatus != null)
                {
                    foreach (DSJobStatus j in _DSJobStatus)
                    {
                        string _state = GetStatusWord(j);

                        // A job seen for the first time only records its status word and does not
                        // trigger a reload. Each later change updates the cache, sets both flags
                        // and calls LoadAllJobs inside the loop, so several changed jobs cause
                        // several reloads.
                        if (dicJobsStateSS.ContainsKey(j.Job_Key))
                        {
                            if (dicJobsStateSS[j.Job_Key] != _state)
                            {
                                dicJobsStateSS[j.Job_Key] = _state;

                                ReLoadAll = toRefreshJobState = true;

                                LoadAllJobs();
                            }
                        }
                        else
                        {
                            dicJobsStateSS.Add(j.Job_Key, _state);
                        }
                    }
                }
                else
                {
                    // A null result becomes an empty list so callers can test Count and index
                    // safely.
                    _DSJobStatus = new List<DSJobStatus>();
                }
                #endregion

            }
            catch (Exception _ex)
            {
                // Errors are logged rather than rethrown. The method then returns the list as last
                // assigned, which is empty if the poll itself failed.
                Default.DSUtilLog(string.Format(" [DS ERROR : {0} ] GetJobsState - Critical Error.", DSToolkitBase.LineNumber(579)), _ex.Message,
                    DSC.DSConstantArea.ETLExecutableName, 1, true, false, false, false);
            }

            return _DSJobStatus;
        }
    }
}
