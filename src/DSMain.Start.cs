/*
 * Start-up and notification logic of the main form. The constructor creates three timers: a 2.5 s
 * UI-thread timer for notifications and access control, a 2.5 s thread-pool timer for
 * process-execution display, and a 300 ms query-highlight timer. It also builds the target-schema
 * menu. DSMain_Load sizes and centres the window, resets edit state, then branches on
 * Default.ArgUICode. In the interactive branch it starts fire-and-forget tasks that fill the
 * trees, load statement columns and run BackgroundService. BackgroundService recomputes the
 * notification text on the UI thread every 2 s and enqueues it in _messageQueue, which
 * TNotificationandAccessControl_Tick drains into lNotification. The remaining handlers change a
 * table's output schema, refresh data sources and react to double-clicks on the source tree.
 */
namespace EvveRo
{
    using EvveRo.CustomControls;
    using EvveRo.RENBELIX;
    using EvveRo.RENBELIX.DatabaseObjects;
    using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
    using EvveRo.RENBELIX.DatabaseObjects.MetaData;
    using EvveRo.RENBELIX.Model;
    using ds.tools.lib;
    using Microsoft.ApplicationInsights;
    using Microsoft.ApplicationInsights.DataContracts;
    using Microsoft.ApplicationInsights.Extensibility;
    using MySqlX.XDevAPI.Relational;
    using System;
    using System.Threading;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Timers;
    using System.Windows.Forms;
    using static EvveRo.DSMain;
    using System.Threading.Tasks;

    public partial class DSMain : Form
    {
        private CheckBox bringJobs { get; set; }
        /// <summary>
        /// Starts true. Programmatic changes to the DW tree selection in this file are wrapped in
        /// DisableTwDWTablesSelectRun and EnableTwDWTablesSelectRun, with the re-enable in a
        /// finally block.
        /// </summary>
        public bool tvwDWTablesSelectRun {get; set;} = true;

        public bool cOptionSelectedIndexChangedRun { get; set; } = true;

        public bool _IsCreatingNewDWobject { get; set; }
        /// <summary>
        /// -1 means no statement is selected; DisplayNotificationAction treats only values above
        /// zero as a real selection.
        /// </summary>
        private int SelectedStatementID { get; set; } = -1;


        /// <summary>
        /// Passed as text to SetCardToDWnode when a table's target schema is changed.
        /// </summary>
        private int LlControl = 1;

        private bool MenuMoreIcons = true;


        /// <summary>
        /// Filled in DSMain_Load from lCentral.Text.
        /// </summary>
        private string sWTitle = String.Empty;

        private Dictionary<int, List<string>> QlStatement_ExtractFields = new Dictionary<int, List<string>>();
        /// <summary>
        /// Built by AssignSchemasDropDown. Key 1 holds the default output schema, and every other
        /// key is the key of the first data source that produced that schema name.
        /// </summary>
        private Dictionary<int, string> dicSchemas = new Dictionary<int, string>();
        /// <summary>
        /// Its token is handed to BackgroundService; a cancellation ends that polling loop.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Filled by BackgroundService on a thread-pool thread and drained on the UI thread by
        /// TNotificationandAccessControl_Tick, so it must be a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<string> _messageQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// When "Show the full parameters set", clone the tree and show it.
        /// </summary>
        private TreeViewFast clonedTreeView { get; set; } = new TreeViewFast();

        private string[] nodesFound = new string[] { "", "0" };
        /// <summary>
        /// Every 300 ms it raises TQueryHighlight_Tick on the UI thread once started.
        /// </summary>
        private readonly System.Windows.Forms.Timer tQueryHighlight = new System.Windows.Forms.Timer();

        /// <summary>
        /// Only creates and configures the timers; none is started here, and
        /// tNotificationandAccessControl is started later in the interactive branch of DSMain_Load.
        /// </summary>
        public DSMain()
        {
            InitializeComponent();
            tNotificationandAccessControl = new System.Windows.Forms.Timer();
            // Unlike the Windows Forms timers, this System.Timers timer raises Elapsed on a
            // thread-pool thread, so its handler must marshal any control access with Invoke.
            tProcessExecutionNotification = new System.Timers.Timer();
            tNotificationandAccessControl.Interval = 2500;
            tProcessExecutionNotification.Interval = 2500;
            tQueryHighlight.Interval = 300;
            tNotificationandAccessControl.Tick += (s, ev) => { TNotificationandAccessControl_Tick(); };
            tProcessExecutionNotification.Elapsed += new ElapsedEventHandler(TProcessExecutionNotification_Elapsed);
            tQueryHighlight.Tick += TQueryHighlight_Tick;

            // The form is forced visible in normal state only when no UI code argument was given;
            // in the load, agent and log modes it keeps its designer state.
            if (string.IsNullOrEmpty(Default.ArgUICode))
            {
                WindowState = FormWindowState.Normal;
                Visible = true;
                this.Visible = true;
            }

            // Builds the schema menu once at construction; this must happen before the form is
            // used because tsmiTargetSchema_Click writes to MoreAction.DropDownItems[1].
            AssignSchemasDropDown();
        }

        /// <summary>
        /// Possible procedures in the future.
        /// </summary>
        private async void BackgroundService(CancellationToken token)
        {
            // The active-interface flag is checked once on entry; if it is false, the method
            // returns at once and never polls.
            if (DSConstantArea.IsActiveInterface)
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // On cancellation Task.Delay throws, the empty catch swallows it, and the
                        // loop condition then ends the loop. Any other exception is also swallowed
                        // and polling continues.
                        await Task.Delay(2000, token); // Polling 
                        // Despite its name this call is synchronous: Invoke blocks until the UI
                        // thread has run DisplayNotificationAction, so the enqueued text is the
                        // text computed in this pass.
                        DisplayNotificationAsync();
                        _messageQueue.Enqueue(DynNotificationText);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void DisplayNotificationAsync()
        {
            // InvokeRequired is true when called from BackgroundService's thread; Invoke then runs
            // the action on the UI thread and waits for it.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { DisplayNotificationAction(); }));
                return;
            }
            DisplayNotificationAction();
        }

        /// <summary>
        /// Rebuilds DynNotificationText from the watchdog state and the master device status,
        /// restyles lNotification, and processes a pending dealing-protocol request, keeping the DW
        /// tree selection.
        /// </summary>
        private void DisplayNotificationAction()
        {
            // Under license 8, if the label already shows the watchdog notice (compared trimmed
            // and case-insensitively), the pass stops early so that message stays on screen.
            if (Default.vEntity_License == 8)
            {
                if (!string.IsNullOrEmpty(EvveRo.RENBELIX.DSInstanceControl.WatchDog_Notify) 
                    && lNotification.Text.Trim().ToLower() == EvveRo.RENBELIX.DSInstanceControl.WatchDog_Notify.Trim().ToLower())
                {
                    return;
                }
            }
            if (DSConstantArea.IsActiveInterface)
            {
                // The text is rebuilt from scratch on every pass.
                DynNotificationText = string.Empty;
                if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Active))
                {
                    lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
                    lNotification.ForeColor = System.Drawing.Color.DarkRed;
                    lNotification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                    if (DSInstanceControl.WatchDog_Active != "_")
                    {
                        // The count is the number of ';' separators plus one, so "a;b;c" reports 3
                        // sessions. A value of exactly "_" skips this part.
                        DynNotificationText += string.Format("Other sessions open: {0}. ", DSToolkitBase.DSCharOccur(DSInstanceControl.WatchDog_Active, ';') + 1);
                    }
                    if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Notify))
                    {
                        lNotification.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
                        lNotification.ForeColor = System.Drawing.Color.DarkRed;
                        lNotification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                        DynNotificationText += DSInstanceControl.WatchDog_Notify;
                        // The notice is consumed once shown, unless the license is 8. That is why
                        // the early return above can keep it visible in that case.
                        if (Default.vEntity_License != 8)
                        {
                            DSInstanceControl.WatchDog_Notify = "";
                        }
                    }
                }
                else if ((lNotification.ForeColor) == Color.DarkRed)
                {
                    DynNotificationText = string.Empty;
                }

                // This check runs whether or not a watchdog is active, so the offline warning can
                // be the only text.
                if (!DSWindowsDevice.IsAgentDeviceOnline(DSUtil.MasterDevicePK, MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    DynNotificationText += "Master Device status appear to be offline!";
                }

                toolTipBtn.SetToolTip(lNotification, DSInstanceControl.WatchDog_Active);

                // While the label starts with "refreshed", all text built above, including the
                // offline warning, is discarded for this pass.
                if (lNotification.Text.StartsWith("refreshed"))
                {
                    DynNotificationText = string.Empty;
                }

                DSDealingProtocol p = PopulateDealingProtocol();

                // A request is handled only with a positive key and a request code other than 9.
                // Code 7 refreshes a data source. Code 8 reloads tables for object type 11 or a
                // data source for type 14. Any other code skips the switch but still reverts icons
                // and restores the selection.
                if (p.DealingProtocol_Key > 0 && p.RequestCode != 9)
                {
                    // Only a positive current selection is remembered for restoring. If nothing is
                    // selected, SelectedStatementID takes LastSelectedStatementID, but
                    // lastSelectedID stays -1. For example, Selected -1 and Last 42 gives Selected
                    // 42 with no reselection below.
                    int lastSelectedID = -1;
                    if (SelectedStatementID > 0)
                    {
                        lastSelectedID = SelectedStatementID;
                    }
                    if (SelectedStatementID < 0 && LastSelectedStatementID > 0)
                    {
                        SelectedStatementID = LastSelectedStatementID;
                    }

                    switch (p.RequestCode)
                    {
                        case 7:
                            lNotification.Text += " Source metadata refreshed.";
                            GetReturnDataSource(p);
                            break;
                        case 8:
                            switch (p.ObjectType)
                            {
                                case 11:
                                    GetReturnTables(p);
                                    break;
                                case 14:
                                    GetReturnDataSource(p);
                                    break;
                            }
                            break;
                    }

                    // Nodes whose only child is the loading placeholder have never been expanded
                    // and are skipped.
                    foreach (TreeNode n in tvwDWTables.Nodes)
                    {
                        if (!(n.Nodes.Count == 1 && n.Nodes[0].Text == DSMain.LOADING_TEXT_NODE))
                            revertEditedIcon(n);
                    }

                    p.DealingProtocol_Key = 0;
                    if (lastSelectedID > 0)
                    {
                        LastSelectedStatementID = lastSelectedID; SelectedStatementID = lastSelectedID;
                        // The selection is set from code, so it is wrapped in the disable/enable
                        // pair. The finally block re-enables it even if GetTreeNodeStatement
                        // throws.
                        DisableTwDWTablesSelectRun();
                        try
                        {
                            tvwDWTables.SelectedNode = GetTreeNodeStatement(LastSelectedStatementID);
                            if (tvwDWTables.SelectedNode != null)
                            {
                                // Highlight colours are painted on the node so the restored
                                // selection is visible even when the tree lacks focus.
                                tvwDWTables.SelectedNode.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Highlight);
                                tvwDWTables.SelectedNode.ForeColor = System.Drawing.Color.White;
                            }
                        }
                        finally
                        {
                            EnableTwDWTablesSelectRun();
                        }
                    }
                }
            }
        }

        private void DSMain_Load(object sender, EventArgs e)
        {
            // The height starts at 600 and is then clamped to the working area less 100. For
            // example, a working height of 680 gives 580.
            Size = new System.Drawing.Size(Size.Width, 600);
            lNotification.Text = string.Empty;
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            bCloneSource.Visible = false;
            if (Screen.PrimaryScreen.WorkingArea.Height - 100 < base.Size.Height)
            {
                Size = new System.Drawing.Size(Size.Width, Screen.PrimaryScreen.WorkingArea.Height - 100);
            }

            Default.ConfigNavgate = 0; // 0  qtde de telas 
            Default.gAppFlagLockAtivate = false;
            Default.gAppFlagInstall_Config_Mode = false;

            Ptblprev.Location = new System.Drawing.Point(0, 0);
            // The search controls are hidden while the log type panel is shown; tSearch is then
            // hidden unconditionally a few lines later.
            bSearch.Visible = !fLogType.Visible;
            tSearch.Visible = !fLogType.Visible;

            tvwSourceTables.ImageList = TreeViewFastImageList;
            tvwDWTables.ImageList = TreeViewFastImageList;

            tSearch.Visible = false;
            // Edit mode passes through EditSaved while the screen is cleared and ends as unedited
            // before Edit_display draws it.
            Editmode = EditSaved;
            RedrawMain();
            TQuery.Text = lSchemaname.Text = String.Empty;
            ClearUpdatedate_SelectedIndex();
            cOptionValue.Items.Clear();
            sWTitle = lCentral.Text;
            AllClearNodes();
            Editmode = unedited;
            Edit_display();
            Editmode = unedited;
            if (tvwSourceTables.SelectedNode == null)
            {
                SetDSButtonsState(false, false, false, false, false);
            }
            TQuery.Enabled = false;
            pLtype.Enabled = false;
            if (tvwDWTables.GetNodeCount(false) > 0)
                tvwDWTables.Nodes[0].EnsureVisible();

            // Select Debug Mode
            try
            {
                // A debug level beyond the list selects the last item; for example, 3 items with
                // level 5 gives index 2. The change handler is then called directly because
                // setting SelectedIndex from code here does not go through user interaction.
                if (Debugmode.Items.Count > DSConstantArea.Active_Debug_Level)
                {
                    Debugmode.SelectedIndex = DSConstantArea.Active_Debug_Level;
                }
                else
                {
                    Debugmode.SelectedIndex = Debugmode.Items.Count - 1;
                }
                Debugmode_SelectedIndexChanged(sender, e);
            }
            catch
            {
            }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            SetLabelDWMain();
            cOptionValue.Text = string.Empty;
            try
            {
                // "load" and "agent" open the job manager, "log" the log view and "" runs the
                // interactive start-up. Any other value, including null, ends the program through
                // ETLExit.
                switch (Default.ArgUICode)
                {
                    case "load":
                    case "agent":
                        // Load as clicking the button PLUS
                        bOpenDSJob_Click(sender, e);
                        break;
                    case "log":
                        Location = new System.Drawing.Point(Location.X + 100, Location.Y + 100);
                        bLog_Click(sender, e);
                        break;
                    case "":
                        try
                        {
                            // Disabled for the whole interactive start-up and re-enabled in the
                            // finally block, even if an exception ends the branch early.
                            DisableTwDWTablesSelectRun();

                            // find one load Data point.
                            IsParse = false;
                            bParse_Click(sender, e);

                            DSVariableArea.HasDataSourceChange = true;
                            // Start-up button state for the DW tree, with only the sixth to eighth
                            // buttons enabled.
                            SetDWTButtonsState(false, false, false, false, false, true, true, true, false, false, false, false);

                            #region TESTING FOR CONVERT
                            // A statement column missing from the metadata triggers the version
                            // conversion before the trees are loaded.
                            if (DSInstanceControl.MissingStatementColumn)
                            {
                                lNotification.Text = "Starting a convert from version " + Default.gAppCnstETLVerFull;
                                RefreshUIDisplay.DSTskEvCpLine = String.Empty;
                                ConvertVersion();
                            }
                            #endregion

                            // These tasks are started without awaiting, so Load finishes while
                            // they run concurrently, and their exceptions are not observed here.
                            // LoadStatementColumns marshals its work back to the UI thread.
                            Task.Run(() => AddDataSourceNodesUsingDicDatasource());
                            Task.Run(() => AddAllDwNodes());
                            DSTimers.AsyncUICntrlUserWatchDog_Clock();
                            Task.Run(() => LoadStatementColumns());

                            Task.Run(() => DSTimers.AsyncUICntrlEnableTableItems_OnTimedEvent());
                            Task.Run(() => BackgroundService(_cts.Token));
                            SqlSyntaxHighlighter.Apply(TQuery);
                            // The notification timer is started only in the interactive branch;
                            // the other modes never drain _messageQueue.
                            tNotificationandAccessControl.Start();
                            // Without a master device, a warning naming the user and entity is
                            // logged, but start-up continues.
                            if (DSUtil.NoMasterSelected)
                            {
                                Default.DSUtilLog(DSSecurity.User_UserName + ", PelvoTor support's editing of Entity : " + Default.vEntity_EntityID
                                    + " metadata. "
                                    + "\r\nWarning, No master device has been selected. For proper operation, this mechanism must be configured appropriately.",
                                    "", EvveRo.RENBELIX.DSConstantArea.ETLExecutableName, 1,
                                    true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(DSConstantArea.gAppCstLineSkip + ex.Message, DSConstantArea.ETLExecutableName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        finally
                        {
                            EnableTwDWTablesSelectRun();
                        }
                        break;
                    default:
                        Default.ETLExit(0, 10);
                        break;
                }
            }
            catch
            {
            }
            // The watchdog is switched on in every mode if it is not already enabled.
            if (!DSInstanceControl.WatchDog_Enabled)
            {
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            ControlUIBlockUse();
            DSInstanceControl.Object_TimerInterval = 5000;
        }

        /// <summary>
        /// This runs on a thread-pool thread. LoadPingTableON is called there, and the display is
        /// marshalled to the UI thread only after the form's handle exists; before that the display
        /// is skipped.
        /// </summary>
        private void TProcessExecutionNotification_Elapsed(System.Object sender, ElapsedEventArgs e)
        {
            DSTimers.LoadPingTableON();
            if (this.IsHandleCreated)
            {
                this.Invoke(new MethodInvoker(() => { ProcessExecutionNotificationDisplay(); }));
                return;
            }
        }

        /// <summary>
        /// The timer stops itself first so a long pass cannot overlap the next tick. The finally
        /// block decides whether it starts again, and it also runs after the early return for an
        /// inactive screen.
        /// </summary>
        private void TNotificationandAccessControl_Tick()
        {
            try
            {
                tNotificationandAccessControl.Stop();
                // Excuta apenas na tela ativa.
                if (DSTimers.GALVAZAActivate_ID != UIBlockUse.Main.ToString())
                {
                    return;
                }

                if (tNotificationandAccessControl.Enabled)
                {
                    if (DSInstanceControl.WatchDog_MkBlock.Contains("|" + UIBlockUse.Main + "|"))
                    {
                        if (Default.vEntity_License != 8)
                        {
                            Default.vEntity_License = 8;
                            ControlUIBlockUse();
                        }
                    }
                }
                // Every queued message is drained in one pass. Each one differing from the label
                // replaces it, so only the newest text remains visible. Invoke from the UI thread
                // runs the update at once.
                while (_messageQueue.TryDequeue(out string msg))
                {
                    // Processar a mensagem aqui
                    if (!lNotification.Text.Equals(msg))
                        this.Invoke(new Action(() =>
                            { lNotification.Text = msg; }
                        ));
                }

                return;
            }
            catch (Exception ex)
            {
                // On failure the watchdog clock is stopped and the error is logged; the finally
                // block below still decides whether this timer restarts.
                DSTimers.AsyncUICntrlUserWatchDog.Stop();
                Default.DSUtilLog(" [DS ERROR : " + DSToolkitBase.LineNumber(540).ToString()
                    + $" ] TNotificationandAccessControl_Elapsed - Critical Error."
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_allEdit,
                    true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                return;
            }
            finally
            {
                // The timer keeps running unless the license is 8 or the label contains "close" in
                // any letter case; in those cases it stays stopped.
                if (Default.vEntity_License != 8 && !lNotification.Text.ToLower().Contains("close"))
                {
                    tNotificationandAccessControl.Start();
                }
                else
                {
                    tNotificationandAccessControl.Stop();
                }
            }
        }

        /// <summary >
        /// Load all datasource tables
        /// </summary>
        /// <param name="tvw"></param>
        public static void LoadAllTableForDataSources(TreeViewFast tvw, int dsKey = 0)
        {
            Dictionary <int, GenericRoot> dicTables = LoadPlusDatasources(dsKey);  // Not Thread Safe
            foreach (KeyValuePair<int, GenericRoot> item in dicTables)
            {
                if (item.Value != null)
                {
                    // The ordering is lazy; Count() and the loop below each enumerate it.
                    IOrderedEnumerable<KeyValuePair<string, DsTable>> lstTables = item.Value.tables.OrderBy(v => v.Value.showName);
                    List<TreeNode> lstTreeNodeTables = new List<TreeNode>();
                    int iTableCount = lstTables.Count();
                    // A child count equal to the table count is taken as already loaded, and that
                    // data source is skipped.
                    if (tvw.Nodes[item.Key.ToString()].Nodes.Count == iTableCount)
                    {
                        continue;
                    }
                    tvw.Nodes[item.Key.ToString()].Nodes.Clear();
                    foreach (KeyValuePair<string, DsTable> table in lstTables)
                    {
                        // Each table name is appended to the shared progress text as it is added.
                        EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvTbLine += EvveRo.RENBELIX.DSConstantArea.gAppCstLineSkip + " " + table.Value.showName;
                        string tblName = DSToolkitBase.DSUnBracket(table.Value.showName);
                        // For example, "dbo.Orders" becomes "Orders". Replace removes every "dbo."
                        // in the name, not only the leading one.
                        if (tblName.StartsWith("dbo."))
                        {
                            tblName = tblName.Replace("dbo.", "");
                        }

                        // Type "T" uses image index 1. Any other type is parsed as an integer and
                        // mapped through the statement object type to its icon, so a non-numeric
                        // value throws FormatException.
                        int tableType = (table.Value.Type == "T") ? 1 : DSMain.GetStatementIcon(DSMain.GetStatementObjectType(int.Parse(table.Value.Type)));
                        // Uses the data source's own tooltip when set; otherwise it builds a card
                        // from the data source and the table count. Default.dicDataSource must
                        // hold this key.
                        string sToolTip = string.IsNullOrEmpty(Default.dicDataSource[item.Key].vDataSource_ToolTip) ? DSToolkit.GetDsCard(Default.dicDataSource[item.Key], iTableCount) : Default.dicDataSource[item.Key].vDataSource_ToolTip;

                        // The node text is the dictionary key, while Name holds the unbracketed
                        // name without "dbo.".
                        TreeNode tNode = new TreeNode(table.Key, tableType, tableType)
                        {
                            Name = tblName,
                            ToolTipText = sToolTip
                        };

                        lstTreeNodeTables.Add(tNode);
                    }

                    // All children are added in one AddRange call. The parent's tooltip count is
                    // corrected only when it contains exactly "Tables: 0", for example becoming
                    // "Tables: 12".
                    tvw.Nodes[item.Key.ToString()].Nodes.AddRange(lstTreeNodeTables.ToArray());
                    tvw.Nodes[item.Key.ToString()].ToolTipText = tvw.Nodes[item.Key.ToString()].ToolTipText.Replace("Tables: 0", $"Tables: {item.Value.tables.Count}");
                }
            }
        }

        /// <summary>
        /// Load new datasource
        /// </summary>
        /// <param name="dsKey"></param>
        /// <returns></returns>
        public static Dictionary<int, GenericRoot> LoadPlusDatasources(int dsKey = 0)
        {
            Dictionary<int, GenericRoot> dicTables = AddTableNodesUsingDicDatasource(dsKey);  // Not Thread Safe
            return dicTables;
        }

        /// <summary>
        /// The timer thread only starts a task; LoadStatementColumns then marshals the real work
        /// onto the UI thread.
        /// </summary>
        private void TLoadStatementColumnsClock_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Task.Run(() => LoadStatementColumns());
        }
        
        /// <summary >
        /// Load columns for datasource tables
        /// </summary>
        public void LoadStatementColumnsAction()
        {
            // All statement keys are sent as one semicolon-separated string, such as "3;7;9".
            // Nothing is requested when there are no statements.
            if (Default.dicStatement.Count > 0)
            {
                DSMetaData.RecoverStatementColumnsByStatementId(string.Join(";", Default.dicStatement.Keys));
            }
        }
        
        public void LoadStatementColumns()
        {

            // Called from a pool task at start-up, so the work is marshalled onto the UI thread
            // and this call waits for it.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { LoadStatementColumnsAction(); }));
                return;
            }
            LoadStatementColumnsAction();
        }
        
        private void AssignSchemasDropDown()
        {
            // The target-schema menu exists only when the warehouse is not multi-tenant.
            if (DSDataWarehouse.MultiTenant == false)
            {
                // A rebuild first removes the previous "Target Schema" item and clears dicSchemas,
                // so repeated calls do not duplicate entries.
                int iKey = MoreAction.DropDownItems.IndexOfKey("TargetSchema");
                if (iKey >= 0)
                {
                    MoreAction.DropDownItems.RemoveAt(iKey);
                    dicSchemas.Clear();
                }

                ToolStripMenuItem miTargetSchema = new ToolStripMenuItem()
                {
                    Image = Properties.Resources.schema,
                    ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None,
                    Name = "TargetSchema",
                    Text = "Target Schema"
                };

                // Inserted at index 1, which tsmiTargetSchema_Click relies on when it retitles
                // DropDownItems[1].
                MoreAction.DropDownItems.Insert(1, miTargetSchema);

                if (DSDataWarehouse.MultiTenant == false)
                {
                    dicSchemas.Add(1, DSDataWarehouse.DefaultSchemaName_Out);
                    foreach (KeyValuePair<int, DSDatasource> item in Default.dicDataSource)
                    {
                        if (item.Value.vDataSource_Name != null)
                        {
                            // As a side effect, each named data source gets its output schema
                            // recomputed from its own trimmed schema, or from the default when it
                            // has none.
                            item.Value.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(item.Value.vDataSource_Schema) ? item.Value.vDataSource_Schema.Trim() : DSDataWarehouse.DefaultSchemaName_Out);
                            // A schema name already present is skipped, so each name appears once
                            // under the first data source key that produced it. A source with the
                            // same name as the default is skipped too.
                            if (dicSchemas.ContainsValue(item.Value.vDataSource_Out_Schema) == false && dicSchemas.ContainsKey(item.Key) == false)
                            {
                                dicSchemas.Add(item.Key, item.Value.vDataSource_Out_Schema);
                            }
                        }
                    }

                    // Key 1 is set aside, the rest sorted by name, and the default re-added first.
                    // For example, default "dw" with sources "sales" and "hr" yields the menu
                    // order dw, hr, sales.
                    dicSchemas.Remove(1);
                    var sortedList = dicSchemas.OrderBy(key => key.Value).ToList();
                    dicSchemas.Clear();
                    dicSchemas.Add(1, DSDataWarehouse.DefaultSchemaName_Out);
                    foreach (var item in sortedList)
                    {
                        dicSchemas.Add(item.Key, item.Value);
                    }

                    foreach (KeyValuePair<int, string> item in dicSchemas)
                    {
                        // The click handler compares and stores sender.ToString(), which for a
                        // menu item is its Text, the schema name.
                        ToolStripMenuItem tsMi = new ToolStripMenuItem()
                        {
                            Image = Properties.Resources.schema,
                            ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None,
                            Name = item.Key.ToString() + item.Value,
                            Text = item.Value
                        };
                        tsMi.Click += new EventHandler(tsmiTargetSchema_Click);
                        miTargetSchema.DropDownItems.Add(tsMi);
                    }
                }

            }
        }

        /// <summary >
        /// Only for the tables/query of the DW loader (schema)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsmiTargetSchema_Click(object sender, EventArgs e)
        {
            try
            {
                // -1 means no DW statement is selected, and nothing happens.
                int iKey = GetStatementIDfromTvwDW(1);
                if (iKey == -1)
                {
                    return;
                }
                // The current schema comes from the working override if set, otherwise from the
                // saved target schema, otherwise from the data source's output schema.
                string sOldSchemaName = Default.dicDataSource[Default.dicStatement[iKey].vStatement_DataSource_Key].vDataSource_Out_Schema;
                if ((DSDataWarehouse.MultiTenant == false) && (string.IsNullOrEmpty(Default.dicStatement[iKey].Work_TargetSchemaName) == false))
                {
                    sOldSchemaName = Default.dicStatement[iKey].Work_TargetSchemaName;
                }
                else
                {
                    if ((DSDataWarehouse.MultiTenant == false) && (string.IsNullOrEmpty(Default.dicStatement[iKey].TargetSchemaName) == false))
                    {
                        sOldSchemaName = Default.dicStatement[iKey].TargetSchemaName;
                    }
                }

                // Choosing the schema already in effect does nothing.
                if (sOldSchemaName != sender.ToString())
                {
                    if (MessageBox.Show(string.Format("Would you like to change the output schema of this table from '{0}' to '{1}' ?",
                                                       sOldSchemaName,
                                                       sender), base.Text.ToString(), MessageBoxButtons.OKCancel,
                                                       MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        Default.dicStatement[iKey].Work_TargetSchemaName = sender.ToString();
                        // The first change keeps the prior schema in TargetSchemaName, while later
                        // changes only update the working value.
                        if (string.IsNullOrEmpty(Default.dicStatement[iKey].TargetSchemaName))
                        {
                            Default.dicStatement[iKey].TargetSchemaName = sOldSchemaName.ToString();
                        }
                        MoreAction.DropDownItems[1].Text = string.Format("Target Schema : {0}", sender);
                        if (Default.dicStatement[iKey].Work_UI_IsEditing == false)
                        {
                            Default.dicStatement[iKey].Work_UI_IsEditing = true;
                        }

                        // Marks the statement as edited so the change is saved with the other
                        // pending edits.
                        SetEditedTableRedDot(true);
                        StatementStatus = 1;
                        Edit_display();
                        // Refreshes the node card and passes the freeze flag as 1 or 0.
                        SetCardToDWnode(tvwDWTables.SelectedNode.Text, Default.dicStatement[iKey].vStatement_ID, LlControl.ToString(), (Default.dicStatement[iKey].Work_Ctrl_isFreeze == 1 ? 1 : 0), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Concat(new string[]
                {
                    " [DS ERROR - tsmiTargetSchema_Click line:(",
                    DSToolkitBase.LineNumber(724).ToString(),
                    ")] ",
                    DSConstantArea.gAppCstLineSkip,
                    ex.Message
                }
                ),
                DSConstantArea.ETLExecutableName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Centres the form on the screen-sized tile containing its current location. With width
        /// 1920, X 2000 and form width 800, integer division gives tile 2 and a new X of 2480.
        /// </summary>
        private void RedrawMain()
        {
            var width = Screen.PrimaryScreen.Bounds.Size.Width;
            var height = Screen.PrimaryScreen.Bounds.Size.Height;
            var x = Location.X / width + 1;
            var y = Location.Y / height + 1;
            Location = new Point(x * width - width + width / 2 - Size.Width / 2, y * height - height + height / 2 - Size.Height / 2);
        }
        /// <summary >
        /// This code initiates the Refresh of the two trees
        /// </summary >
        /// <param name="sender" ></param >
        /// <param name="e" ></param >
        private async void bConnect_Click(object sender, EventArgs e)
        {
            try
            {
                DSInstanceControl.StartInstance();
                Default.DSLocation = Location;
                Default.DSFormSize = Size;
                Default.vRefreshSchedule_Job_Key.Clear();

                StartDisplayAsync(1, $"Refresh Now ...", "");

                bSaveAllAsync();

                Default.ConfigNavgate = 0;
                DSConstantArea.ComandLineAtive = false;
                await Default.RefreshOnDemandAsync();
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(BRefreshNw.Text.ToString()
                    + " [DS ERROR : 8801." + DSToolkitBase.LineNumber(760).ToString() + "] "
                    + DSConstantArea.gAppCstLineSkip + ex.Message, DSConstantArea.ETLExecutableName, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }
            finally
            {
                Activate();
                Default.ConfigNavgate = 0;
                // A result of only whitespace is not shown.
                if (!string.IsNullOrEmpty(RefreshControl.ComandResult) && !string.IsNullOrEmpty(RefreshControl.ComandResult.Trim()))
                {
                    MessageBox.Show("" + RefreshControl.ComandResult, DSConstantArea.ETLExecutableName, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                }
                RefreshControl.ClearResult();
                Activate();
                Default.vRefreshSchedule_Job_Key.Clear();
                Edit_display();
            }
        }

        /// <summary>
        /// The menu item runs the same handler as the data source refresh button.
        /// </summary>
        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bDsRefresh_Click(sender, e);
        }

        private void ExecuteDataSourceRefreshMain(int dsKey)
        {
            // Unknown keys are ignored. For known ones the status is reset to None before a
            // refresh that is not awaited here.
            if (Default.dicDataSource.ContainsKey(dsKey))
            {
                Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.None;
                RefreshDataSourceAsync(dsKey);
            }
            // This check runs even for an unknown key and disables the data source buttons when no
            // source node is selected.
            if (tvwSourceTables.SelectedNode == null)
            {
                bDsAddTable.Enabled = false;
                SetDSButtonsState(false, false, false, false, false);
            }
        }

        private void tvwSourceTables_DoubleClick(object sender, EventArgs e)
        {
            // Without a metadata connection, the double-click only logs the failure.
            if (MainConnector.MetaDataSystem.ConnectionFailure == true)
            {
                Default.DSUtilLog($"{MainConnector.MetaDataSystem.Message_Unable_Connect}", "", DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true, 0, 0);
                return;
            }

            if ((Editmode == Edition) || (StatementModify == true))
            {
                // Pending edits must be confirmed first. Yes saves the selected DW statement,
                // whose node Name must parse as an integer, and stops if the form is still in edit
                // mode. No cancels the add.
                if (MessageBox.Show("Confirm changes and Add Table?", this.Text.ToString(), MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == Edition)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            // A root node is a data source and triggers its refresh; any other node, or no
            // selection, goes to ActDataSourceTree.
            if ((tvwSourceTables.SelectedNode != null) && (tvwSourceTables.SelectedNode.Parent == null))
            {
                bDsRefresh_Click(sender, e);
            }
            else
            {
                ActDataSourceTree(tvwSourceTables.SelectedNode, true, false);
            }
        }
    }
}
