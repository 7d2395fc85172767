/*
 * Builds the settings window and keeps it in step with shared state in Default and DSTimers. The
 * constructor clears a "changed" flag for every TabSettings value, and Load then places one user
 * control on each tab page. Switching tabs reloads the job or data source lists whose flag is set,
 * and Back warns about any tab still flagged before rebuilding the environment tables. FormClosing
 * stops the local timer and, when ModifySetting is true and no watchdog block applies, saves the
 * notification settings. While the Settings area is active, a 500 ms timer keeps its interval
 * matched to the user watchdog timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public partial class DSSettings : Form
    {

        /// <summary>
        /// When true, FormClosing writes the notification settings to the Entity row before
        /// closing; it starts false.
        /// </summary>
        bool ModifySetting = false;

        #region New View

        private IContainer components;

        public DSSettings()
        {
            

            // Runs before InitializeComponent so every tab starts unchanged, even if the shared
            // dictionary still holds flags from an earlier instance; the if/else avoids the
            // duplicate-key exception that Add would throw.
            foreach (var o in Enum.GetValues(typeof(TabSettings)))
            {
                if (!Default.dicTabSettingsChange.ContainsKey((TabSettings)o)) Default.dicTabSettingsChange.Add((TabSettings)o, false);
                else Default.dicTabSettingsChange[(TabSettings)o] = false;
            }


            InitializeComponent();
        }

        private Panel panel1;
        private Label label2;
        private Label lResale;
        private Button bBack;
        private Label lVersion;
        private Button bhelp;
        private ContextMenuStrip MenuPath;
        private ToolStripMenuItem PathApp;
        private ToolStripMenuItem PathWork;
        private Timer tNotificationandAccessControl;


        #endregion
        /// <summary>
        /// The tab controls are created along with the form, so Load only has to dock them and wrap
        /// them in pages.
        /// </summary>
        private TabControl tabControlSettings;
        TBGeneral tBGeneral = new TBGeneral();
        TBAdvanced tBAdvanced = new TBAdvanced();
        TBDataWarehouse tbDataWarehouse = new TBDataWarehouse();
        TBDWClient tbDWClient = new TBDWClient();
        TBAbout tbAbout = new TBAbout();
        /// <summary>
        /// Public so code outside the form can reach the Data Sources tab directly.
        /// </summary>
        public TBAgentControl tbAgentControl = new TBAgentControl();
        TBDevices tbDevices = new TBDevices();
        TBJobs tbJobs = new TBJobs();

        /// <summary>
        /// Lets other code reload the Data Sources list without waiting for a tab switch.
        /// </summary>
        public void RefreshDataSourceTab()
        {
            tbAgentControl.LoadDataSources();
        }
        private void DSSettings_Load(object sender, EventArgs e)
        {
            Default.dicTabSettingsChange[TabSettings.Advanced] = false;
            lVersion.Text = Default.gAppCnstETLTopVrsn;

            RefreshFoot();


            tBGeneral.Dock = DockStyle.Fill;
            var tabGeneral = new TabPage { Text = @"General" }; tabGeneral.Controls.Add(tBGeneral);
            tabControlSettings.TabPages.Add(tabGeneral);

            // A user type above 90 gets the full TBDataWarehouse editor, while any other type gets
            // TBDWClient under the same caption. For example, type 91 gets TBDataWarehouse and
            // type 90 gets TBDWClient.
            if (Default.sUser_UserType > 90)
            {
                tbDataWarehouse.Dock = DockStyle.Fill;
                var tabDW = new TabPage { Text = @"Data Warehouse" }; tabDW.Controls.Add(tbDataWarehouse);
                tabControlSettings.TabPages.Add(tabDW);
            }
            else
            {
                tbDWClient.Dock = DockStyle.Fill;
                var tabDW = new TabPage { Name =@"Data Warehouse", Text = @"Data Warehouse" }; tabDW.Controls.Add(tbDWClient);
                tabControlSettings.TabPages.Add(tabDW);
            }


            // The order of the Add calls sets the tab order: General, Data Warehouse, Devices,
            // Data Sources, Jobs, Advanced, About.
            tbDevices.Dock = DockStyle.Fill; var tabDevices = new TabPage { Name = "Devices", Text = @"Devices" };
            tabDevices.Controls.Add(tbDevices); tabControlSettings.TabPages.Add(tabDevices);


            tbAgentControl.Dock = DockStyle.Fill; var tabAgentControl = new TabPage { Name ="Data Sources", Text = @"Data Sources" };
            tabAgentControl.Controls.Add(tbAgentControl); tabControlSettings.TabPages.Add(tabAgentControl);

            tbJobs.Dock = DockStyle.Fill; var tabJobs = new TabPage { Name = "Jobs", Text = @"Jobs" };
            tabJobs.Controls.Add(tbJobs); tabControlSettings.TabPages.Add(tabJobs);

            tBAdvanced.Dock = DockStyle.Fill; var tabAdvanced = new TabPage { Name = "Advanced", Text = @"Advanced" };
            tabAdvanced.Controls.Add(tBAdvanced); tabControlSettings.TabPages.Add(tabAdvanced);

            tbAbout.Dock = DockStyle.Fill;
            var tabAbout = new TabPage { Text = @"About" }; tabAbout.Controls.Add(tbAbout); tabControlSettings.TabPages.Add(tabAbout);

        }
        /// <summary>
        /// Public so the footnote label can be refreshed after the shared footnote value changes.
        /// </summary>
        public void RefreshFoot()
        {
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
        }

        private void Back_Click(object sender, EventArgs e)
        {
            // Holds the TabSettings enum names of the flagged tabs, joined with commas in the
            // warning, for example "Job,DataSource". It is filled only when Default.HasTabChange
            // is true.
            var labels = new List<string>();
            if (Default.HasTabChange)
            {
                foreach (var kvp in Default.dicTabSettingsChange)
                {
                    if (kvp.Value) labels.Add(kvp.Key.ToString());
                }
            }

            if (labels.Count > 0)
                if (MessageBox.Show(@"There are changes in tabs: " + string.Join(",", labels) + @" that are not saved, do you want close it anyway?", @"Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) return;

            // Reached only when nothing is flagged or the user answered Yes, so choosing No leaves
            // the watchdog and the tables untouched.
            DSTimers.AsyncUICntrlUserWatchDog_SetArea(2);

            // Both connectors get ControlTableCreate set to true just before
            // EnvironmentTablesBuilder runs, and the footnote is reloaded before the form closes.
            var useMRU = true;
            DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = useMRU;
            DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = useMRU;
            Default.EnvironmentTablesBuilder();
            Default.DSGetInterface_footnote();
            Close();
        }

        /// <summary>
        /// Forwards to TBGeneral so FormClosing can commit the subject and recipient fields as if
        /// focus had just left them.
        /// </summary>
        private void tSubject_Leave(object sender, EventArgs e)
        {
            tBGeneral.tSubject_Leave(sender, e);
        }

        private void tNotify_Leave(object sender, EventArgs e)
        {
            tBGeneral.tNotify_Leave(sender, e);
        }

        private void DSSettings_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Stopped first so that no tick runs while the form is closing.
            tNotificationandAccessControl.Stop();

            if (ModifySetting)
            {
                // If the block string holds the Main or Settings marker wrapped in pipes, the
                // change is only logged. The return also skips the AsyncUICntrlUserWatchDog_On
                // call at the end.
                if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Main}|") || DSInstanceControl.CTL_UI_WDogMkBlock.Contains($"|{UIBlockUse.Settings}|"))
                {
                    Default.DSUtilLog($"These changes cannot be saved because, {DSInstanceControl.CTL_UI_WDogNotify}", "", Default.gAppCnstETLProdNam, 39,
                                ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    return;
                }

                // The watchdog is off during the save, and the General-tab handlers run first so
                // DSMail holds the latest edits before the UPDATE reads them.
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                tSubject_Leave(sender, e);
                tNotify_Leave(sender, e);
                tBGeneral.cNotificationType_SelectedIndexChanged(sender, e);

                // With no recipient list, the notification type is stored as Disabled.
                if (DSMail.Email_List_Notification == "") DSMail.NotificationType = (int)ENotificationType.Disabled;
                // A single batch updates this process's session row and writes the subject,
                // recipients, type, save time and editing user to the entity. Single quotes in the
                // text values are doubled.
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE [RunID] = '{DSConstantArea.EnvrmProcessID}';
                    UPDATE [Entity] 
                            SET [EmailNotificationSubject]  = '{DSMail.NotificationSubject.ToString().Trim().Replace("'", "''")}',
                                [EmailNotification] = '{DSMail.Email_List_Notification.ToString().Trim().Replace("'", "''")}',
                                EmailNotificationType = {DSMail.NotificationType},
                                [Page_Setting_SavedAt] = Getdate(),
                                [Page_Setting_EditingUser] = {Default.vUser_Key.Trim()} ,UpdatedAt = getdate()
                                WHERE Entity_Key = {Default.vEntity_Key};", 0, true, true, null, false);

                Default.DSUtilLog($"{DSSecurity.User_UserName},Settings saved on closing", "", Default.gAppCnstETLProdNam , 100, true,
                                ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

                // UpdatedAt is read back only while Page_Setting_SavedAt equals UpdatedAt and this
                // user is the editing user, meaning no other write has changed the row since. The
                // value comes back as ISO-style text with a space in place of the T.
                if (!string.IsNullOrEmpty(Default.vEntity_Key))
                {
                    var tmpValue = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(DSConstantArea.SQLDATEFORMAT + $@"
                    SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt 
                        FROM Entity (nolock)
                            WHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = {Default.vEntity_Key} AND 
                                Page_Setting_SavedAt = UpdatedAt AND [Page_Setting_EditingUser] = {Default.vUser_Key.Trim()}", true, null);

                    // A null result leaves both cached timestamps as they were.
                    if (tmpValue != null) Default.vEntity_UpdatedAt = Default.vEntity_Page_Setting_SavedAt = tmpValue;
                }
            }

            // Runs after a save and also when ModifySetting is false.
            DSTimers.AsyncUICntrlUserWatchDog_On();
        }
        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the help page address through Process.Start.
            Process myprocess = new Process();
            ProcessStartInfo startinfo = new ProcessStartInfo("https://kb.pelvotor.com/ds/etl-settings-page");
            myprocess.StartInfo = startinfo;
            myprocess.Start();
        }

        private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
        {
            try
            { 
            // Does nothing unless Settings is the active watchdog area.
            if (DSTimers.GALVAZAActivate_ID != UIBlockUse.Settings.ToString()) return;
                // While the watchdog is disabled, this timer polls at half the watchdog interval,
                // for example 500 ms for a 1000 ms watchdog. Once the watchdog is enabled, the
                // interval is matched to it exactly, and any exception is swallowed so a failing
                // tick never escapes the UI thread.
                if (!DSTimers.AsyncUICntrlUserWatchDog.Enabled)
                { tNotificationandAccessControl.Interval = (int)DSTimers.AsyncUICntrlUserWatchDog.Interval / 2; return; }

            if (tNotificationandAccessControl.Interval != DSTimers.AsyncUICntrlUserWatchDog.Interval) 
                tNotificationandAccessControl.Interval = (int)DSTimers.AsyncUICntrlUserWatchDog.Interval;
            }
            catch { }
        }

        private void tabControlSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The indexers assume every TabSettings key exists, which the constructor guarantees.
            if (Default.dicTabSettingsChange[TabSettings.Job])
            {
                tbJobs.LoadJobs();
                tbJobs.Update();
            }
            if (Default.dicTabSettingsChange[TabSettings.DataSource])
            {
                tbAgentControl.LoadDataSources();
                tbAgentControl.Update();
            }
        }
    }
}
