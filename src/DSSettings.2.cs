/*
 * Builds the settings window and handles leaving it. The constructor clears every tab's "changed"
 * flag in Default.dicTabSettingsChange. Load then adds the tab pages, but only General and About
 * get their controls at once. The other pages start empty and are filled the first time they are
 * selected, with _tabLoaded recording which positions are done. Back asks for confirmation if any
 * tab flag is still set, rebuilds the environment and closes. Closing then writes the notification
 * settings to the Entity row when ModifySetting is set, unless the watchdog reports a block.
 */
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSSettings : Form
    {
        #region INIT
        #region LoadForm
        private bool ModifySetting;
        /// <summary>
        /// Indexed by tab position (SelectedIndex), not by TabSettings value. An entry turns true
        /// after the page's first selection, so each user control is created once.
        /// </summary>
        private readonly bool[] _tabLoaded; // cache loaded status

        public DSSettings()
        {
            // Every TabSettings value gets an entry reset to false, so the dictionary can be
            // reused across openings without stale "unsaved" flags.
            foreach (TabSettings tabSettings in Enum.GetValues(typeof(TabSettings)))
            {
                if (!Default.dicTabSettingsChange.ContainsKey(tabSettings))
                {
                    Default.dicTabSettingsChange.Add(tabSettings, false);
                }
                else
                {
                    Default.dicTabSettingsChange[tabSettings] = false;
                }
            }
            InitializeComponent();
            // Sized from the dictionary after it has one key per TabSettings value.
            _tabLoaded = new bool[Default.dicTabSettingsChange.Count];
        }

        /// <summary>
        /// Form Design
        /// </summary>
        private void DSSettings_Load(object sender, EventArgs e)
        {
            // Clears the Advanced flag again on load, after the constructor reset.
            Default.dicTabSettingsChange[TabSettings.Advanced] = false;

            // Current Version
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            RefreshFoot();

            // General ---------------------------
            tBGeneral.Dock = DockStyle.Fill;
            // The General and About pages get no Name, so the switch in
            // tabControlSettings_SelectedIndexChanged matches neither; their controls are the
            // fields added here.
            var tpGeneral = new TabPage
            {
                Text = "General",
            };
            tpGeneral.Controls.Add(tBGeneral);
            tabControlSettings.TabPages.Add(tpGeneral);

            
            // Data Warehouse ------------------------------------
            // User with permissions to build the Data Warehouse
            if (Default.sUser_UserType > 90)
            {
                // The page is the same in both branches. The user type is checked again on first
                // selection to choose between TBDataWarehouse and TBDWClient.
                var tpDW = new TabPage
                {
                    Name = "Data Warehouse",
                    Text = "Data Warehouse"
                };
                tabControlSettings.TabPages.Add(tpDW);
            }
            else
            {
                var tpDWClient = new TabPage
                {
                    Name = "Data Warehouse",
                    Text = "Data Warehouse"
                };
                tabControlSettings.TabPages.Add(tpDWClient);
            }

            // Devices ------------------------------------
            var tpDevices = new TabPage
            {
                Name = "Devices",
                Text = "Devices"
            };
            tabControlSettings.TabPages.Add(tpDevices);

            // Sources -----------
            var tpSources = new TabPage
            {
                Name = "Data Sources",
                Text = "Data Sources"
            };
            tabControlSettings.TabPages.Add(tpSources);

            // Jobs -----------

            var tpAgents = new TabPage
            {
                Name = "Jobs",
                Text = "Jobs"
            };
            tabControlSettings.TabPages.Add(tpAgents);

            // Advanced page;
            var tpAdvanced = new TabPage
            {
                Name = "Advanced",
                Text = "Advanced"
            };
            tabControlSettings.TabPages.Add(tpAdvanced);

            
            // ABOUT -----------
            tbAbout.Dock = DockStyle.Fill;
            var tpAbout = new TabPage
            {
                Text = "About"
            };
            tpAbout.Controls.Add(tbAbout);
            tabControlSettings.TabPages.Add(tpAbout);

        }
        #endregion LoadForm

        #endregion

        #region Actions

        #region RefreshFoot

        /// <summary>
        /// Refresh DataWarehouse footnote
        /// </summary>
        public void RefreshFoot()
        {
            // Shows the footnote trimmed; Back_Click reloads it through
            // Default.DSGetInterface_footnote before closing.
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
        }

        #endregion RefreshFoot

        /// <summary>
        /// Exit and save some values based on this previous saved screen data
        /// </summary>
        private void Back_Click(object sender, EventArgs e)
        {
            var tabNotSaved = new List<string>();
            // The per-tab flags are only read when Default.HasTabChange is set, so without it the
            // prompt is skipped.
            if (Default.HasTabChange)
            {
                foreach (KeyValuePair<TabSettings, bool> item in Default.dicTabSettingsChange)
                {
                    if (item.Value)
                        tabNotSaved.Add(item.Key.ToString());
                }
            }

            if (tabNotSaved.Count > 0)
            {
                // Answering No returns with the window still open and none of the steps below run.
                if (MessageBox.Show($"There are changes in tabs: {string.Join(",", tabNotSaved)} that are not saved, do you want close it anyway?", "Warning",
                                 MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    return;
            }

            DSTimers.AsyncUICntrlUserWatchDog_SetArea(2);
            bool retryOption = true;
            // Both connectors get ControlTableCreate set to true before
            // Default.EnvironmentTablesBuilder runs.
            DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = retryOption;
            DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = retryOption;
            //-- redefine the DW Environment
            Default.EnvironmentTablesBuilder();
            Default.DSGetInterface_footnote();
            // Close raises DSSettings_FormClosing, which does the save.
            Close();
        }

        #endregion

        #region Input validation

        /// <summary>
        /// Sanitize some form fields
        /// </summary>
        private void tSubject_Leave(object sender, EventArgs e)
        {
            // Forwards to the General tab control, which holds the field logic; FormClosing calls
            // this too before saving.
            tBGeneral.tSubject_Leave(sender, e);
        }

        private void tNotify_Leave(object sender, EventArgs e)
        {
            tBGeneral.tNotify_Leave(sender, e);
        }

        #endregion

        #region Form Close
        private void DSSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The 2500 ms timer is stopped first so its tick cannot run during the save.
            tNotificationandAccessControl.Stop(); //Notification Control Internal loop
            // ModifySetting is read here but never assigned in this class, so this branch depends
            // on its default value.
            if (ModifySetting)
            {
                // WatchDog Blocked?

                if (DSInstanceControl.WatchDog_MkBlock.Contains(string.Format("|{0}|", UIBlockUse.Main)) || DSInstanceControl.WatchDog_MkBlock.Contains(string.Format("|{0}|", UIBlockUse.Settings)))
                {
                    // The block markers are pipe-delimited names, such as "|Main|" or "|Settings|"
                    // for UIBlockUse values. The return skips AsyncUICntrlUserWatchDog_On at the
                    // end, and e.Cancel is not set, so the window still closes without saving.
                    Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return;
                }

                DSTimers.AsyncUICntrlUserWatchDog_Off();
                // Save 
                tSubject_Leave(sender, e);
                tNotify_Leave(sender, e);
                // These three calls copy the General tab values into DSMail before the empty-list
                // check and the SQL below read them.
                tBGeneral.cNotificationType_SelectedIndexChanged(sender, e); // Email_List_Notification refresh with leave



                // NotificationType;  // 0 = Custon email list, 1= Access Email List, 2 = don't notify    ...       NotificationSubject

                // Disable Email Notification
                if (DSMail.Email_List_Notification == "")
                {
                    // With no recipients, the stored type is forced to 2 whatever was selected.
                    DSMail.NotificationType = 2;
                }



                // Subject and recipient list have single quotes doubled so they stay inside their
                // SQL string literals. Both GETDATE() calls in the Entity UPDATE return the same
                // value within one statement, so Page_Setting_SavedAt equals UpdatedAt, which the
                // recheck query depends on.
                var sqlComandWithNoReturn = $@"
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE [RunID] = '{DSConstantArea.EnvrmProcessID}';
                    UPDATE [Entity] 
                            SET [EmailNotificationSubject]  = '{DSMail.NotificationSubject.ToString().Trim().Replace("'", "''")}',
                                [EmailNotification] = '{DSMail.Email_List_Notification.ToString().Trim().Replace("'", "''")}',
                                EmailNotificationType = {DSMail.NotificationType},
                                [Page_Setting_SavedAt] = Getdate(),
                                [Page_Setting_EditingUser] = {Default.vUser_Key.Trim()} ,UpdatedAt = getdate()
                                WHERE Entity_Key = {Default.vEntity_Key};";


                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sqlComandWithNoReturn, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On);
                // Logged whether or not the UPDATE changed a row.
                Default.DSUtilLog(DSSecurity.User_UserName + ",Settings saved on closing", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                string strEntity_PageSettingSavedAt;

                // Recheck UpdateAt
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    // Conversion style 126 gives the ISO form with a 'T' between date and time,
                    // which is replaced by a space. A row is found only if it is enabled, still
                    // has SavedAt equal to UpdatedAt and was saved by this user. A later change by
                    // anyone makes the query return null.
                    strEntity_PageSettingSavedAt = EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(DSConstantArea.SQLDATEFORMAT + @"
                    SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                        FROM Entity (nolock)
                            WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = " + Default.vEntity_Key + @" AND 
                                Page_Setting_SavedAt = UpdatedAt AND [Page_Setting_EditingUser] = " + Default.vUser_Key.Trim());
                    // On null the cached timestamps keep their previous values.
                    if (strEntity_PageSettingSavedAt != null)
                        Default.vEntity_UpdatedAt = Default.vEntity_Page_Setting_SavedAt = strEntity_PageSettingSavedAt;
                }
            }

            // Reached when ModifySetting is false or the save finished, but not after the blocked
            // return above.
            DSTimers.AsyncUICntrlUserWatchDog_On();
        }
        #endregion Form Close

        #region Help
        private void bhelp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            // The help page is opened by starting a process on the URL.
            pro.StartInfo = new System.Diagnostics.ProcessStartInfo("https://help.example/etl-settings-page");
            pro.Start();
        }
        #endregion

        #region Notification
        #region Blocking Tmer

        #region Notification Timer
        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            {
                // The comparison result is discarded. The catch keeps any exception from reading
                // DSTimers.GALVAZAActivate_ID from escaping the timer tick.
                _ = DSTimers.GALVAZAActivate_ID != UIBlockUse.Settings.ToString();
            }
            catch { }
        }
        #endregion

        #endregion
        #endregion Notification

        #region EventsTabLoaded

        private void tabControlSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = tabControlSettings.SelectedIndex;
            // Pages already built are left as they are, so switching back keeps their controls and
            // state.
            if (_tabLoaded[idx]) return;

            // Create UserControl on demand
            switch (tabControlSettings.SelectedTab.Name)
            {
                case "Data Warehouse":
                    // Same user type threshold as in DSSettings_Load: above 90 gets the full
                    // warehouse control, others the client control.
                    if(Default.sUser_UserType > 90)
                    {
                        var dw = new TBDataWarehouse
                        {
                            Dock = DockStyle.Fill
                        };
                        tabControlSettings.TabPages[idx].Controls.Add(dw);
                    }
                    else
                    {
                        var dw = new TBDWClient
                        {
                            Dock = DockStyle.Fill
                        };
                        tabControlSettings.TabPages[idx].Controls.Add(dw);
                    }
                    break;
                case "Devices":
                    var sources = new TBDevices
                    {
                        Dock = DockStyle.Fill
                    };
                    tabControlSettings.TabPages[idx].Controls.Add(sources);
                    break;
                case "Advanced":
                    var advanced = new TBAdvanced
                    {
                        Dock = DockStyle.Fill
                    };
                    tabControlSettings.TabPages[idx].Controls.Add(advanced);
                    break;
                // The "Data Sources" page gets TBAgentControl and the "Jobs" page gets TBJobs.
                case "Data Sources":
                    var agents = new TBAgentControl
                    {
                        Dock = DockStyle.Fill
                    };
                    tabControlSettings.TabPages[idx].Controls.Add(agents);
                    break;
                case "Jobs":
                    var agents2 = new TBJobs
                    {
                        Dock = DockStyle.Fill
                    };
                    tabControlSettings.TabPages[idx].Controls.Add(agents2);
                    break;
            }

            // Set even when no case matched, as for General and About, so the switch runs at most
            // once per position.
            _tabLoaded[idx] = true;
        }
        #endregion EventsTabLoaded
    }
}
