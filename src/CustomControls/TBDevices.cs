/*
 * Shows the agent devices tied to the current entity (Default.vEntity_Key) in two grids and writes
 * the user's choices back to the metadata database. The constructor fills dgvAgentDefault through
 * LoadClientDevices and, only when IsPelvoTorUser is true, fills dgvDSDevices through
 * LoadPelvoTorDevices. It then snapshots the control with SaveInitialValues so ValueChanged can
 * mark unsaved edits on the Save button. Linking, unlinking, activating, deleting and transferring
 * jobs to the master key -1 hit the database as soon as the user clicks. Master and alias edits
 * wait for bSave_Click, which runs DealDSDevicesToEntity and then Agent_Installation_Update for
 * each row, keeping DSUtil's shared device dictionary and master key in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;


namespace EvveRo.CustomControls
{
    /// <summary>
    /// Change tracking comes from the unqualified calls SaveInitialValues, HasChanges and
    /// ResetToInitialState, which this class does not declare. Together they decide whether bSave
    /// shows an asterisk and whether the Device entry in Default.dicTabSettingsChange is set.
    /// </summary>
    public class TBDevices : TabBase
    {
        public static readonly string THIS_DEVICE = "(This device)";

        /// <summary>
        /// Replaced on every CellMouseEnter of dgvAgentDefault. The context-menu delete therefore
        /// acts on the last cell the pointer entered, not on the selected row.
        /// </summary>
        private DataGridViewCellEventArgs mouseLocation;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.DataGridView dgvAgentDefault;
        private CustomCheckBoxColumn customCheckBoxColumn1;
        private System.Windows.Forms.ContextMenuStrip cmsAgentDefault;
        private System.Windows.Forms.ToolStripMenuItem deleteAgentDeviceToolStripMenuItem;
        private System.Windows.Forms.DataGridView dgvDSDevices;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTipVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAgentDevice_Key;
        private System.Windows.Forms.DataGridViewCheckBoxColumn DSForClient;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAlias;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSDeviceFullName;
        private System.Windows.Forms.DataGridViewTextBoxColumn DSAgentPathPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn AgentDevice_Key;
        private System.Windows.Forms.DataGridViewTextBoxColumn IsOnline;
        private CustomCheckBoxColumn IsDefault;
        private System.Windows.Forms.DataGridViewCheckBoxColumn AgentType;
        private System.Windows.Forms.DataGridViewTextBoxColumn Alias;
        private System.Windows.Forms.DataGridViewTextBoxColumn DeviceFullName;
        private System.Windows.Forms.DataGridViewTextBoxColumn AgentPathPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn DevicePath;
        private CustomCheckBoxColumn LastAssign;

        /// <summary>
        /// Keyed by reader order 0, 1, 2 and so on, not by device key. The tooltip and the
        /// master-toggle code index it with grid row indices, so both assume the grid rows are
        /// still in the order LoadClientDevices read them. It is cleared and refilled on every
        /// reload.
        /// </summary>
        public Dictionary<int, DSAgentDevice> dicAgentVersion = new Dictionary<int, DSAgentDevice>();

        public TBDevices()
        {
            // Must run before the loaders, because they bind data to the grids and look up columns
            // by name, and those columns only exist once the designer code has created them.
            InitializeComponent();

            try
            {
                // Load devices Client
                LoadClientDevices();

                // Load devices DS
                if (IsPelvoTorUser)
                {
                    // The device grid starts hidden in the designer and is shown only here, so
                    // users for whom IsPelvoTorUser is false never see it or its click handler.
                    LoadPelvoTorDevices();
                    dgvDSDevices.Visible = true;
                }
                // In order to put the grid with the same height as the Left Tab, when there are no Grids above 
                else
                {
                    // Doubling the height fills the space the hidden lower grid would use. For
                    // example, the designer height of 145 becomes 290.
                    dgvAgentDefault.Height *= 2;
                }

                // The snapshot is taken after both grids are filled, so the loaded data counts as
                // the unchanged state, and HasChanges reports only edits the user makes later.
                SaveInitialValues(this);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the tab is still built, possibly with
                // empty grids, and the snapshot step above is skipped when a load fails.
                Default.DSUtilLog(String.Format("DS Error [TBDevices_100,{0}]  Failed when Load tab Grids! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                  Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        private void LoadPelvoTorDevices()
        {
            // Lists every type 'D' device. ForClient is 1 when the left join finds an
            // EntityAgentDevice row for the current entity and 0 when it does not, and DISTINCT
            // collapses any repeated rows. Only five of the selected columns are copied into the
            // table below.
            string pStr_cmd__Load_dsDevices
           = @"SELECT DISTINCT
							CASE WHEN COALESCE(ea.AgentDevice_Key,0) = 0 THEN 0 ELSE 1 END as ForClient,
							ad.AgentDevice_Key
							,ad.User_Key
							,ad.ExePath
							,ad.NetworkPath
							,ad.AgentType
							,ad.LastRun
							,ad.DeviceFullName
							,ad.Alias
							,ad.Enabled
						FROM [AgentDevice] ad
						LEFT JOIN [EntityAgentDevice] ea ON ad.AgentDevice_Key = ea.AgentDevice_Key and ea.Entity_Key = @Entity_Key 
						WHERE ad.AgentType = 'D'"; 

            // Column names match the DataPropertyName values of the dgvDSDevices columns, so
            // binding fills DSAgentDevice_Key, DSForClient, DSAlias, DSDeviceFullName and
            // DSAgentPathPort. ForClient is typed int because the click handler casts the cell
            // value to int.
            DataTable pDataTable = new DataTable();
            pDataTable.Columns.Add("AgentDevice_Key", typeof(int));
            pDataTable.Columns.Add("ForClient", typeof(int));
            pDataTable.Columns.Add("Alias", typeof(string));
            pDataTable.Columns.Add("DeviceFullName", typeof(string));
            pDataTable.Columns.Add("AgentPathPort", typeof(string));

            try
            {
                // The connection is disposed at the end of the using block, and the reader is only
                // used inside it, so all rows are copied into the DataTable before the connection
                // closes.
                using (SqlConnection pSqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    pSqlConnection.Open();
                    SqlCommand pSqlCommand = new SqlCommand(pStr_cmd__Load_dsDevices, pSqlConnection);
                    SqlParameter[] lSqlParameters =
                    {
                          new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key }
                    };
                    pSqlCommand.Parameters.AddRange(lSqlParameters);

                    SqlDataReader pSqlDataReader = pSqlCommand.ExecuteReader();

                    while (pSqlDataReader.Read())
                    {
                        // NetworkPath is stored in the AgentPathPort column, and the three text
                        // values are trimmed, so padding in the database does not show in the
                        // grid.
                        pDataTable.Rows.Add(pSqlDataReader["AgentDevice_Key"],
                            pSqlDataReader["ForClient"],
                            pSqlDataReader["Alias"].ToString().Trim(),
                            pSqlDataReader["DeviceFullName"].ToString().Trim(),
                              pSqlDataReader["NetworkPath"].ToString().Trim());
                    }
                }

                // Rebinding replaces any earlier table, which lets the click and delete handlers
                // call this method again to refresh the grid.
                dgvDSDevices.DataSource = pDataTable;
                dgvDSDevices.Refresh();
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, so the grid keeps whatever data source it
                // had before the call.
                Default.DSUtilLog(String.Format("DS Error [TBDevices_110,{0}]  Failed when Load RalsaZa Devices! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        private void LoadClientDevices()
        {
            // Five SELECTs are joined by UNION, which also drops exact duplicate rows. They
            // collect this machine's device (@AgentDevice_Key) whether or not it is linked, every
            // device linked to the entity, linked master or activated devices, and devices used by
            // the entity's data sources or jobs. IsOnline is 1 when LastRun plus the refresh
            // seconds is still in the future. With 60 seconds, a LastRun 30 seconds ago gives 1
            // and one 90 seconds ago gives 0. A null LastRun counts as tomorrow, so it always
            // gives 1.
            string pStr_cmd__Load_agentDevices = string.Format(@"SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                       COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.Version,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {0}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
            LEFT JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
            WHERE ad.AgentDevice_Key = @AgentDevice_Key
            UNION
            SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                                                     COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.Version,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {1}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
		    INNER JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
			UNION
            SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                           COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.Version,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {2}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
		    INNER JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
            WHERE COALESCE(ea.IsDefault, 0) = 1 OR ea.LastAssign IS NOT NULL
			UNION 
			SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,
				COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.Version,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {3}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
			LEFT JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key 
		    INNER JOIN [DataSource] d on d.Entity_Key = @Entity_Key AND ad.AgentDevice_Key = d.AgentDevice_Key and d.Entity_Key = ea.Entity_Key
            UNION
            SELECT 
	            ad.AgentDevice_Key,
	            ad.AgentType,
	            COALESCE(ea.IsDefault, 0) as IsDefault,
	            ad.DeviceFullName,
	            COALESCE(ad.NetworkPath,'') as AgentPathPort, 
	            ad.ExePath as DevicePath,
	            ad.Alias,
                ad.Version,
	            CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
	            CASE WHEN (DATEADD(ss, {4}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
            FROM [AgentDevice] ad
            LEFT JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key 
            INNER JOIN [Job] j on j.Entity_Key = @Entity_Key AND ad.AgentDevice_Key = j.AgentDevice_Key and j.Entity_Key = ea.Entity_Key", DSConstantArea.AgentDeviceRefreshTime, DSConstantArea.AgentDeviceRefreshTime, DSConstantArea.AgentDeviceRefreshTime, DSConstantArea.AgentDeviceRefreshTime
            , DSConstantArea.AgentDeviceRefreshTime);

            // AgentType is a string column, but it receives a bool below, so it holds "True" or
            // "False". IsOnline holds "1" or "0" as text. The two Bitmap columns have no matching
            // designer column and are filled after binding.
            DataTable pDtable__Devices = new DataTable();
            pDtable__Devices.Columns.Add("AgentDevice_Key", typeof(int));
            pDtable__Devices.Columns.Add("AgentType", typeof(string));
            pDtable__Devices.Columns.Add("IsDefault", typeof(int));
            pDtable__Devices.Columns.Add("Alias", typeof(string));
            pDtable__Devices.Columns.Add("AgentPathPort", typeof(string));
            pDtable__Devices.Columns.Add("DeviceFullName", typeof(string));
            pDtable__Devices.Columns.Add("DevicePath", typeof(string));
            pDtable__Devices.Columns.Add("IsOnline", typeof(string));
            pDtable__Devices.Columns.Add("LastAssign", typeof(int));
            pDtable__Devices.Columns.Add("ObjectIcon", typeof(Bitmap));
            pDtable__Devices.Columns.Add("DSIcon", typeof(Bitmap));

            try
            {
                using (SqlConnection pSqlConnection = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    pSqlConnection.Open();
                    SqlCommand pSqlCommand = new SqlCommand(pStr_cmd__Load_agentDevices, pSqlConnection);
                    // @AgentDevice_Key feeds only the first SELECT, so the device whose key is
                    // DSConstantArea.EnvrmDeviceKey is listed even when it has no link to the
                    // entity.
                    SqlParameter[] lSqlParameters =
                    {
                          new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = DSConstantArea.EnvrmDeviceKey },
                          new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key }
                    };
                    pSqlCommand.Parameters.AddRange(lSqlParameters);

                    SqlDataReader pSqlDataReader = pSqlCommand.ExecuteReader();
                    int pAgentDevice_Key;
                    int i = 0;
                    // Clearing first keeps the dictionary keys in step with the new row order.
                    // Without it, Add would throw on key 0 during a reload.
                    dicAgentVersion.Clear();
                    while (pSqlDataReader.Read())
                    {
                        // Parsing through ToString turns the key into an int that is used both for
                        // the table row and for the DSAgentDevice entry.
                        pAgentDevice_Key = Int32.Parse(pSqlDataReader["AgentDevice_Key"].ToString());

                        // An AgentType of "D" gives true and is stored as "True"; a "C" gives
                        // "False". Every later check compares against the text "True", and saving
                        // turns it back into "D" or "C".
                        pDtable__Devices.Rows.Add(pAgentDevice_Key,
                           pSqlDataReader["AgentType"].ToString() != "C",
                           pSqlDataReader["IsDefault"],
                           pSqlDataReader["Alias"],
                           pSqlDataReader["AgentPathPort"],
                           pSqlDataReader["DeviceFullName"],
                           pSqlDataReader["DevicePath"],
                           pSqlDataReader["IsOnline"].ToString(),
                           pSqlDataReader["LastAssign"]
                            );

                        // IsDefault is true only when the value prints as "1", so any other value,
                        // including 0, counts as not the master.
                        DSAgentDevice dev = new DSAgentDevice() { Version = pSqlDataReader["Version"].ToString(), AgentDevice_Key = pAgentDevice_Key, IsDefault = pSqlDataReader["IsDefault"].ToString() == "1" };
                        dicAgentVersion.Add(i, dev);
                        i++;
                    }
                }

                // The AgentType column is hidden and rows whose type is "True" get placeholder
                // text instead of their real address, port and path.
                if (!IsPelvoTorUser)
                {
                    dgvAgentDefault.Columns["AgentType"].Visible = false;
                    //Changing the DS Cloud address to private do DS
                    foreach (DataRow pDataRow in pDtable__Devices.Rows)
                    {
                        // For users who are not PelvoTor users, cloud devices show placeholder
                        // text instead of their address. Agent_Installation_Update looks for the
                        // word "private" to write an empty string instead of the placeholder, so
                        // these texts must keep that word.
                        if (pDataRow["AgentType"].ToString() == "True")
                        {
                            pDataRow["DeviceFullName"] = @"DS private address";
                            pDataRow["AgentPathPort"] = @"DS private port";
                            pDataRow["DevicePath"] = @"DS private path";
                        }
                    }
                }

                // Binding adds ObjectIcon and DSIcon as grid columns named after the table
                // columns, because the designer defines no column for them. That is why they can
                // only be configured after this line.
                dgvAgentDefault.DataSource = pDtable__Devices;
                // ObjectIcon becomes a narrow, untitled first column for the online dot.
                // DisplayIndex changes only the on-screen order, so the column's Index, which the
                // click handlers compare against, stays at its position in the collection.
                dgvAgentDefault.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgentDefault.Columns["ObjectIcon"].Width = 18;
                dgvAgentDefault.Columns["ObjectIcon"].HeaderText = null;

                dgvAgentDefault.Columns["DSIcon"].DisplayIndex = 3;
                dgvAgentDefault.Columns["DSIcon"].Width = 60;
                dgvAgentDefault.Columns["DSIcon"].HeaderText = "DSCloud";

                // Icons are written into the bound table after binding, so the grid shows them
                // through its data source. IsOnline "1" gives the green image and anything else
                // the red one. AgentType "True" gives the check image and anything else a blank
                // 1×1 bitmap.
                foreach (DataRow pDataRow in pDtable__Devices.Rows)
                {
                    pDataRow["ObjectIcon"] = GetImageFromResource(Int32.Parse(pDataRow["IsOnline"].ToString()));
                    pDataRow["DSIcon"] = GetImageForDSDevice(pDataRow["AgentType"].ToString());
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_120,{0}]  Failed when Load Client Devices! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }
        #region DataGridEvents

        /// <summary>
        /// Shows one message box for each error context that matches. For a ConstraintException it
        /// also puts error text on the row and cell and sets ThrowException to false, so the grid
        /// does not rethrow. Any other exception keeps the grid's default handling.
        /// </summary>
        private void dgvAgents_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Context == DataGridViewDataErrorContexts.Commit)
            {
                MessageBox.Show("Commit error");
            }
            if (e.Context == DataGridViewDataErrorContexts.CurrentCellChange)
            {
                MessageBox.Show("Cell change");
            }
            if (e.Context == DataGridViewDataErrorContexts.Parsing)
            {
                MessageBox.Show("parsing error");
            }
            if (e.Context == DataGridViewDataErrorContexts.LeaveControl)
            {
                MessageBox.Show("leave control error");
            }

            if (e.Exception is ConstraintException)
            {
                DataGridView view = (DataGridView)sender;
                view.Rows[e.RowIndex].ErrorText = "an error";
                view.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = "an error";

                e.ThrowException = false;
            }
        }
        /// <summary>
        /// Returns the green image only for exactly 1. Any other value, 0 included, gives the red
        /// image.
        /// </summary>
        private Image GetImageFromResource(int isonline)
        {
            Bitmap returnResult;
            if (isonline == 1)
                returnResult = Resources.nav_plain_green;
            else
                returnResult = Resources.nav_plain_red;

            return returnResult;
        }
        /// <summary>
        /// The parameter is the AgentType text "True" or "False". The blank 1×1 bitmap keeps the
        /// cell from showing a missing-image glyph.
        /// </summary>
        private Image GetImageForDSDevice(string isforclient)
        {
            Bitmap returnResult;
            if (isforclient == "True")
                returnResult = Resources.CheckedGreen;
            else
                returnResult = new Bitmap(1, 1);

            return returnResult;
        }
        #endregion DataGridEvents
        #region Save

        /// <summary>
        /// The steps are ordered. Entity links for the lower grid are written first. The master key
        /// is then found so that each row update can compare against it. The shared state and
        /// footer are refreshed last, and then the snapshot is reset so the asterisk goes away.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The watchdog is switched off for the duration of the save and switched back on
                // at the end of the try block. On an exception the catch only logs, and the
                // watchdog is not switched on again.
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                DealDSDevicesToEntity();

                // If several rows have IsDefault "1", the last one in grid order wins. If none has
                // it, masterKey stays -1 and every row is saved as non-master. For example, rows
                // with keys 4 and 9 both marked give masterKey 9.
                int masterKey = -1;

                foreach (DataGridViewRow dgvr in dgvAgentDefault.Rows)
                {
                    if (dgvr.Cells["IsDefault"].Value.ToString() == @"1")
                        masterKey = Convert.ToInt32(dgvr.Cells["AgentDevice_Key"].Value);
                }

                // Every row is saved, changed or not, and each call compares its own key with
                // masterKey to set IsDefault to 1 or 0.
                foreach (DataGridViewRow dgvr in dgvAgentDefault.Rows)
                {
                    Agent_Installation_Update(dgvr, masterKey);
                }

                // With no row chosen as master, the shared master key is cleared to -1. When a
                // master is chosen, Agent_Installation_Update has already set it.
                if (masterKey == -1)
                    DSUtil.MasterDevicePK = -1;

                // Both calls come after the database and DSUtil updates, so whatever they read
                // sees the newly saved devices.
                MainConnector.DataWarehouse.ThisDeviceWork(); 
                Default.DSGetInterface_footnote();

                // Refresh footer
                if (Parent != null && Parent.Parent != null)
                {
                    // The footer refresh reaches two parents up to a TabControl and casts its
                    // parent to DSSettings. When the tab is hosted any other way, the as-cast
                    // gives null and the step is skipped.
                    TabControl settings = Parent.Parent as TabControl;
                    if (settings != null) ((DSSettings)settings.Parent).RefreshFoot();
                }

                // Resetting the button and retaking the snapshot makes the saved values the new
                // baseline for HasChanges.
                ResetToInitialState(bSave, TabSettings.Device);
                SaveInitialValues(this);
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_130,{0}] Failed when save tab Agent Devices! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                    Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        /// <summary>
        /// Add or remove devices to entity
        /// </summary>
        private void DealDSDevicesToEntity()
        {
            // Runs only over dgvDSDevices rows. When that grid is hidden it still holds whatever
            // LoadPelvoTorDevices bound, and for users where IsPelvoTorUser is false that is
            // nothing.
            try
            {
                string agentAlias;
                int Aagent_Key;

                // Each row becomes its own database call. If one call fails, the catch below ends
                // the loop and the remaining rows are left as they were.
                foreach (DataGridViewRow dgvr in dgvDSDevices.Rows)
                {
                    string cmd = string.Empty;
                    agentAlias = dgvr.Cells["DSDeviceFullName"].Value.ToString();
                    Aagent_Key = int.Parse(dgvr.Cells["DSAgentDevice_Key"].Value.ToString());

                    // A checked ForClient inserts a non-master link with a one-day token expiry,
                    // only if no link exists yet. An unchecked one deletes the link. Running Save
                    // twice therefore leaves the same result.
                    if (ValidateDsDeviceIsCheckedForClient(dgvr))
                        cmd = @"IF NOT EXISTS(SELECT AgentDevice_Key 
									FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @AgentDevice_Key)
									INSERT INTO 
										[EntityAgentDevice]
											(IsDefault
											,Entity_Key
											,AgentDevice_Key
											,Token
											,ExpiresTokenDate
											,LastRun)
										VALUES
											(0
											,@Entity_Key
											,@AgentDevice_Key
											,@Token
											,GETDATE()+1
											,GETDATE());";
                    else
                        cmd = @"DELETE FROM [EntityAgentDevice] WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key";

                    // A new GUID is made for every row, and the DELETE command simply ignores the
                    // @Token parameter.
                    string tokenDS = Guid.NewGuid().ToString();

                    SqlParameter[] parameter = {
                                     new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = Aagent_Key },
                                     new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key },
                                     new SqlParameter("@Token", SqlDbType.VarChar,255){ Value = tokenDS }
                                 };

                    // The result is not checked here, unlike in Agent_Installation_Update.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(cmd, DSConstantArea.DefaultCommandTimeout, true, true, parameter);

                    if (ValidateDsDeviceIsCheckedForClient(dgvr))
                        Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tDeal DSDevices To Entity INSERT--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2}"
                                , DSSecurity.User_UserName, Aagent_Key, Default.vEntity_Key)
                        , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                    else
                        Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tDeal DSDevices To Entity DELETE--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2}"
                                , DSSecurity.User_UserName, Aagent_Key, Default.vEntity_Key)
                            , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                }
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_200,{0}] General failure when DealDSDevicesToEntity! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                                   Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }
        /// <summary>
        /// ForClient comes from an int column, so a checked row prints as "1". Any other text,
        /// including "True", counts as unchecked.
        /// </summary>
        private static bool ValidateDsDeviceIsCheckedForClient(DataGridViewRow dgvr)
        {
            return dgvr.Cells["DSForClient"].Value.ToString() == "1";
        }
        /// <summary>
        ///  gets the row data to save into Entity
        /// </summary>
        /// <param name="dgvr"></param>
        public void Agent_Installation_Update(DataGridViewRow dgvr, int KeyOfDefaultAgent)
        {
            try
            {
                // The grid cell holds the key from LoadClientDevices. KeyOfDefaultAgent is -1 when
                // no row is master, and no real device key is -1 here, so every row then gets
                // pDefault 0.
                int keyOfCurrentAgent = Convert.ToInt32(dgvr.Cells["AgentDevice_Key"].Value);

                int pDefault = (keyOfCurrentAgent == KeyOfDefaultAgent ? 1 : 0);

                bool done = false;

                // Both statements run in one batch. The first sets the master flag on this
                // entity's link, and does nothing if there is no link. The second writes the
                // alias, network path and type to the device row, which affects every entity that
                // uses the device.
                string cmd = @"UPDATE [EntityAgentDevice] WITH (ROWLOCK, UPDLOCK)
									SET IsDefault = @IsDefault
									WHERE 
										[AgentDevice_Key] = @AgentDevice_Key AND [Entity_Key] = @Entity_Key;

								  UPDATE [AgentDevice] WITH (ROWLOCK, UPDLOCK)
									SET 
										[NetworkPath] = @NetworkPath, [AgentType] = @AgentType, [Alias] = @Alias
									WHERE 
										AgentDevice_Key = @AgentDevice_Key;
								   ";


                // Only for the master row, this repoints entity protocols with RequestCode 2 whose
                // job is assigned to key -1 at this device. The same repointing is issued again
                // further down.
                if (pDefault == 1)
                    cmd += string.Format(@"UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
									SET 
										[AgentDevice_Key] = @AgentDevice_Key
									 From [AgentProtocol]  WHERE 
										[Entity_Key] = @Entity_Key AND [RequestCode] = {0}
										AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE [AgentDevice_Key] = -1 and [Entity_Key] = @Entity_Key);"
                                        , 2);

                // Placeholder text from LoadClientDevices is saved as an empty string, and real
                // addresses are saved unchanged.
                string NetworkPath = dgvr.Cells["AgentPathPort"].Value.ToString().Contains("private") ? "" : dgvr.Cells["AgentPathPort"].Value.ToString();
                string ExePath = dgvr.Cells["DevicePath"].Value.ToString().Contains("private") ? "" : dgvr.Cells["DevicePath"].Value.ToString();


                // The entity key falls back to -1 when Default.vEntity_Key is empty, which matches
                // no entity row. AgentType is turned back from "True" or "False" into "D" or "C".
                SqlParameter[] parameter = {
                                       new SqlParameter("@IsDefault", SqlDbType.Bit){ Value = pDefault},
                                       new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = keyOfCurrentAgent },
                                       new SqlParameter("@ExePath", SqlDbType.VarChar,200){ Value =ExePath },
                                       new SqlParameter("@NetworkPath", SqlDbType.VarChar,200){ Value = NetworkPath },
                                       new SqlParameter("@AgentType", SqlDbType.VarChar,1){ Value = dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C" },
                                       new SqlParameter("@Alias", SqlDbType.VarChar,200){ Value =   dgvr.Cells["Alias"].Value},
                                       new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = string.IsNullOrEmpty(Default.vEntity_Key) ?  -1 :  int.Parse(Default.vEntity_Key) }
                                   };

                // The outcome is logged first and only then tested, so a failed update is still
                // written to the log before the exception below.
                done = MainConnector.MetaDataSystem.ExecuteNonQuery(cmd, DSConstantArea.DefaultCommandTimeout, true, true, parameter);

                Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tAgent Installation Update--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2},\r\n\t\t\t\t\t\t\t\t\t\tAlias: {3},\r\n\t\t\t\t\t\t\t\t\t\tAgent Type: {4},\r\n\t\t\t\t\t\t\t\t\t\tNetworkPath: {5},\r\n\t\t\t\t\t\t\t\t\t\tExePath:  {6},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {7},\r\n\t\t\t\t\t\t\t\t\t\tIs Master: {8}"
                        , DSSecurity.User_UserName, keyOfCurrentAgent, Default.vEntity_Key, dgvr.Cells["Alias"].Value, dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C", NetworkPath, ExePath, Default.vEntity_Key, pDefault)
                    , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

                // Throwing jumps to the catch, so on failure the DSUtil dictionary and master key
                // are left as they were.
                if (!done)
                    throw new Exception("Error updating Agent Installation");


                // This looks up the device by key. If the entry is null and the dictionary is not
                // empty, it is looked up again by searching for a matching key.
                DSAgentDevice deviceToUpdate = DSUtil.dicAgentDeviceList[keyOfCurrentAgent];
                if (deviceToUpdate == null && DSUtil.dicAgentDeviceList.Count > 0)
                    deviceToUpdate = DSUtil.dicAgentDeviceList.FirstOrDefault(v => v.Key == keyOfCurrentAgent).Value;

                // Mirrors the saved values into the shared device object, so other code that reads
                // DSUtil.dicAgentDeviceList sees the change without reloading.
                deviceToUpdate.DeviceFullName = dgvr.Cells["DeviceFullName"].Value.ToString();
                deviceToUpdate.IsDefault = pDefault == 1;
                deviceToUpdate.Alias = dgvr.Cells["Alias"].Value.ToString();
                deviceToUpdate.ExePath = ExePath;
                deviceToUpdate.NetworkPath = NetworkPath;
                deviceToUpdate.AgentType = dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C";

                // The shared master key and name are updated only for the master row. The
                // no-master case is handled by bSave_Click.
                if (pDefault == 1)
                {
                    DSUtil.MasterDevicePK = keyOfCurrentAgent;
                    DSUtil.MasterDeviceName = deviceToUpdate.DeviceFullName;

                    SqlParameter[] masterParameter = {
                                       new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = keyOfCurrentAgent },
                                       new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = string.IsNullOrEmpty(Default.vEntity_Key) ?  -1 :  int.Parse(Default.vEntity_Key) }
                                   };

                    // Jobs assigned to key -1, such as those moved by
                    // TransferPendingJobsToDefault, get their RequestCode 2 protocols pointed at
                    // the new master. This call passes 0 as its timeout argument, while the other
                    // calls pass DefaultCommandTimeout.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"
						UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
						   SET 
							  [AgentDevice_Key] = @AgentDevice_Key
						  From [AgentProtocol]  WHERE 
						  RequestCode = 2 AND [Entity_Key] = @Entity_Key AND
						  Job_Key IN (SELECT Job_Key FROM [Job] WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = -1)"
                             , 0, true, true, masterParameter);

                    Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\tUpdate Agent Key where Job set to Master (Devices) --> AgentKey: {1},\r\n\t\t\t\t\tEntity Key: {2}"
                            , DSSecurity.User_UserName, keyOfCurrentAgent, Default.vEntity_Key)
                        , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                }

                // Replaces the entry when the key exists and adds it when it does not, so the
                // dictionary ends up holding the updated object either way.
                if (DSUtil.dicAgentDeviceList.ContainsKey(deviceToUpdate.AgentDevice_Key))
                    DSUtil.dicAgentDeviceList[deviceToUpdate.AgentDevice_Key] = deviceToUpdate;
                else
                    DSUtil.dicAgentDeviceList.Add(keyOfCurrentAgent, deviceToUpdate);

            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_140,{0}] General failure when Updating Installation or AgentDevices! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                                   Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        #endregion Save
        #region EventHandler
        /// <summary>
        /// Runs after every content click in the upper grid. It picks one action by column: master
        /// toggle, activation toggle, or service start or stop from the ObjectIcon column.
        /// ValueChanged always runs afterwards so the asterisk follows the grid state.
        /// </summary>
        private void dgvAgentDefault_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView dgv = (DataGridView)sender;
                DataGridViewRow dgvr = dgv.Rows[e.RowIndex];

                // By the designer's column order, index 3 is AgentType, which is read-only and
                // triggers no action here.
                if (e.ColumnIndex != 3)
                {
                    // Committing the edit first makes the clicked checkbox's new state visible in
                    // Value and FormattedValue before the branches read it.
                    dgv.EndEdit();

                    if (UserChangeTheMasterDevice(e))
                    {
                        DataGridViewCheckBoxCell ch1 = (DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex];
                        // The loop below runs only when the clicked cell is selected. It makes the
                        // clicked row the only master and mirrors that into dicAgentVersion. For
                        // example, clicking row 2 of 4 leaves IsDefault "1" on row 2 and "0" on
                        // rows 0, 1 and 3. Nothing is written to the database until Save.
                        if (ch1.Selected)
                        {
                            DataGridViewCheckBoxCell ch2 = (DataGridViewCheckBoxCell)dgvr.Cells[8];
                            foreach (DataGridViewRow row in dgvAgentDefault.Rows)
                            {
                                if (row.Index == e.RowIndex)
                                {
                                    row.Cells["IsDefault"].Value = "1";
                                    ch1.Selected = true;
                                    dicAgentVersion[row.Index].IsDefault = true;
                                }
                                else
                                {
                                    row.Cells["IsDefault"].Value = "0";
                                    ch1.Selected = false;
                                    dicAgentVersion[row.Index].IsDefault = false;
                                }
                            }
                        }
                    }
                    else if (UserChangeActivationState(e))
                    {
                        // FormattedValue holds the state after the click. True means the device is
                        // being activated and false means it is being deactivated.
                        bool isMarked = (bool)((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).FormattedValue;
                        int dsAgentKey = Int32.Parse(((DataGridViewTextBoxCell)dgvr.Cells["AgentDevice_Key"]).Value.ToString());

                        // For a deactivation the order matters: warn about the master, offer to
                        // move jobs off it, drop its protocols, and then record the last-assign
                        // change. Activation skips the two prompts.
                        WarnUserIsDeactivatingMasterDevice(isMarked, dsAgentKey);

                        AskUserIfChangeTasksToMaster(isMarked, dsAgentKey);
                        
                        AdjustAgentProtocolsBehavior(isMarked, dsAgentKey);
                        DSMetaData.UpdateLastAssignDate(dsAgentKey, isMarked);
                    }
                    else if (UserTryToWakeUpAgentService(e, dgvr))
                    {
                        // A click on the status icon starts the service when the row shows offline
                        // ("0") and stops it when it shows online ("1"). The row is not reloaded,
                        // so the icon keeps its old state until the next load.
                        DSAgentServiceControl.StartWindowsService();
                    }
                    else if (UserTryToStopAgentService(e, dgvr))
                    {
                        DSAgentServiceControl.StopWindowsService();
                    }
                }

                ValueChanged(sender, e);
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_150,{0}]  Failed when click Agent! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                        Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        /// <summary>
        /// IsOnline is the "1" or "0" text that LoadClientDevices computed from LastRun.
        /// </summary>
        private bool UserTryToWakeUpAgentService(DataGridViewCellEventArgs e, DataGridViewRow row)
        {
            return e.ColumnIndex == dgvAgentDefault.Columns["ObjectIcon"].Index && row.Cells["IsOnline"].Value.ToString() == "0";

        }
        private bool UserTryToStopAgentService(DataGridViewCellEventArgs e, DataGridViewRow row)
        {
            return e.ColumnIndex == dgvAgentDefault.Columns["ObjectIcon"].Index && row.Cells["IsOnline"].Value.ToString() == "1";

        }
        /// <summary>
        /// Compares the clicked column's Index with the named column. Moving a column with
        /// DisplayIndex does not change its Index.
        /// </summary>
        private bool UserChangeActivationState(DataGridViewCellEventArgs e)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns[@"LastAssign"].Index;
        }
        private bool UserChangeTheMasterDevice(DataGridViewCellEventArgs e)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns[@"IsDefault"].Index;
        }
        /// <summary>
        /// Only informs the user and does not stop the deactivation that follows.
        /// </summary>
        private static void WarnUserIsDeactivatingMasterDevice(bool isMarked, int dsAgentKey)
        {
            if (!isMarked && dsAgentKey == DSUtil.MasterDevicePK)
            {
                MessageBox.Show(@"Deactivating the Master device prevents many tasks from running such as Jobs."
               , @"Deactivating Master Device", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// A busy non-master device gets a Yes/No offer to move its data sources and jobs to master
        /// key -1. A busy master gets an explanation instead, but only when local execution is off.
        /// In neither case is the deactivation itself stopped.
        /// </summary>
        private void AskUserIfChangeTasksToMaster(bool isMarked, int dsAgentKey)
        {
            if (!isMarked && AgentInUse(dsAgentKey) && dsAgentKey != DSUtil.MasterDevicePK)
            {
                if (
                    MessageBox.Show(@"This Device has some responsabilities, do you want transfer them to Master?"
                        , @"Deactivate busy Device", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                         == DialogResult.Yes)
                    TransferPendingJobsToDefault(dsAgentKey);
            }
            else if (!isMarked && AgentInUse(dsAgentKey) && dsAgentKey == DSUtil.MasterDevicePK && !Default.vEntity_LocalExecution)
            {
                MessageBox.Show(@"The Master device have some tasks running and/or scheduled in this Entity. Set another device to be the master or Enable the Local Execution, in advanced tab settings!"
                             , @"Deactivating busy Master Device", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Activation recomputes the next start of every enabled job in the entity that has a
        /// device key other than 0. Deactivation deletes all of this device's protocol rows for the
        /// entity.
        /// </summary>
        private static void AdjustAgentProtocolsBehavior(bool isMarked, int dsAgentKey)
        {
            if (isMarked)
            {
                SqlParameter[] lSqlParameters =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key }
                };

                // Each row goes through FillJobKeyList, so a bad or empty Job_Key becomes 0
                // instead of stopping the read.
                var listKeys = MetadataSystemBase.ExecReaderToList<int>("SELECT Job_Key FROM [Job] WHERE Entity_Key = @Entity_Key AND AgentDevice_Key <> 0 AND Enabled = 1"
                    , MainConnector.MetaDataSystem.ConnectionStrings, FillJobKeyList, lSqlParameters);

                foreach (int job_key in listKeys)
                {
                    // Keys are passed as text along with the entity key. The last argument, 0, is
                    // passed the same way for every job.
                    RefreshControl.JobScheduleNextStart(Default.vEntity_Key, job_key.ToString(),0);
                }
            }
            else
            {
                SqlParameter[] lSqlParameters =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key },
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = dsAgentKey }
                };

                MainConnector.MetaDataSystem.ExecuteNonQuery(

                     @"DELETE FROM [AgentProtocol] 
									WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @AgentDevice_Key;"
                                                 , DSConstantArea.DefaultCommandTimeout, true, true, lSqlParameters);
            }
        }
        /// <summary>
        /// Returns 0 when Job_Key is empty or cannot be parsed, after logging the parse failure.
        /// Callers cannot tell that 0 apart from a real key of 0.
        /// </summary>
        private static object FillJobKeyList(IDataReader reader)
        {
            int jobKey = 0;
            try
            {
                if(!string.IsNullOrEmpty(reader["Job_Key"].ToString()))
                    jobKey = Int32.Parse(reader["Job_Key"].ToString());
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format(" [DS ERROR : {0} ] FillJobKeyList - Critical Error.", DSToolkitBase.LineNumber())
                          , ex.Message, Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
            }
            return jobKey;
        }

        /// <summary>
        /// Deletes the device under the last hovered row from this entity only. The master is
        /// refused, a busy device needs its work moved to master first, and the grids are reloaded
        /// at the end.
        /// </summary>
        private void deleteAgentDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A negative row index means the pointer last entered a header cell, and nothing
                // is deleted.
                if (mouseLocation.RowIndex >= 0)
                {
                    int dsDevice_key = Convert.ToInt32(dgvAgentDefault.Rows[mouseLocation.RowIndex].Cells["AgentDevice_Key"].Value);
                    if (MessageBox.Show(@"Do you want to delete this Device?",
                        @"Delete Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // The master is looked up again from DSUtil instead of the grid, so the
                        // check holds even when the grid has unsaved master edits.
                        if (DSUtil.DSGetAgentMasterKey((DSConstantArea.UIADM_on && Default.vEntity_LocalExecution)) == dsDevice_key)
                        {
                            MessageBox.Show(@"You can't delete the Master Device! Change another device to Master before delete it.", @"Delete Agent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                       
                        // Answering No leaves everything as it was. Answering Yes moves the data
                        // sources and jobs to key -1 before the links are deleted.
                        if (AgentInUse(dsDevice_key))
                        {
                            if (MessageBox.Show(@"This Device has some responsabilities, do you want transfer them to Master?"
                                , @"Delete busy Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                return;
                            TransferPendingJobsToDefault(dsDevice_key);
                        }

                        //Deletando
                        string sqlCmd = $@"
                                    WHILE (1 = 1)
                                    BEGIN
                                        DELETE TOP({RefreshControl.SQLBlockSize1K}) 
                                        FROM [AgentProtocol] WITH (ROWLOCK)
                                        WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;

                                        IF @@ROWCOUNT = 0
                                            BREAK;
                                    END;

                                    WHILE (1 = 1)
                                    BEGIN
                                        DELETE TOP({RefreshControl.SQLBlockSize1K})
                                        FROM [EntityAgentDevice] WITH (ROWLOCK)
                                        WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;

                                        IF @@ROWCOUNT = 0
                                            BREAK;
                                    END;";

                        SqlParameter[] lSqlParameters =
                        {
                            new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key },
                            new SqlParameter("@AgentDevice_Key", SqlDbType.Int){ Value = dsDevice_key }
                        };

                        // Protocol rows are deleted before the entity links, in loops of
                        // SQLBlockSize1K rows each until a pass deletes nothing. The AgentDevice
                        // row itself is not deleted.
                        MainConnector.MetaDataSystem.ExecuteNonQuery(
                            sqlCmd,
                            DSConstantArea.DefaultCommandTimeout,
                            true, 
                            true, 
                            lSqlParameters);

                        Default.DSUtilLog(string.Format("{0},\r\nAgent Device delete--> AgentKey: {1}", DSSecurity.User_UserName, dsDevice_key)
                                    , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                        
                        // Reloading rebuilds both grids and dicAgentVersion, so row indices match
                        // again after a row disappears.
                        if (IsPelvoTorUser)
                            LoadPelvoTorDevices();
                        LoadClientDevices();
                    }
                    // Runs whether the user confirmed or not. After a delete the reloaded data
                    // usually differs from the snapshot, so the Save button gets its asterisk.
                    ValueChanged(sender, e);
                }
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_160,{0}]  Failed when deleting a Agent Device! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                        Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }
        /// <summary>
        /// Moves every data source and job of the device in this entity to key -1 with the name
        /// "Master". It then mirrors the change into Default.dicDataSource and disables the device
        /// in DSUtil's dictionary.
        /// </summary>
        private void TransferPendingJobsToDefault(int adeviceKey)
        {
            try
            {
                // The job update leaves the name column alone, because only DataSource has
                // DeviceFullName here.
                string cmd = @"UPDATE [DataSource]  
										SET AgentDevice_Key = @AgentKeyTo, 
										DeviceFullName = @DeviceName
									WHERE DataSource_Key IN (SELECT DataSource_Key
									  FROM [DataSource] WHERE AgentDevice_Key = @AgentKeyFrom AND Entity_key = @Entity_Key);
									  UPDATE [Job] 
										SET AgentDevice_Key = @AgentKeyTo 
											--DeviceName = @DeviceName
									WHERE Job_Key IN (SELECT Job_Key
									  FROM [Job] WHERE AgentDevice_Key = @AgentKeyFrom AND Entity_key = @Entity_Key)";

                // -1 is the key that Agent_Installation_Update and the master save code look for
                // when they point work at the chosen master.
                SqlParameter[] parameter = {
                                     new SqlParameter("@AgentKeyFrom", SqlDbType.Int){ Value = adeviceKey },
                                     new SqlParameter("@AgentKeyTo", SqlDbType.Int){ Value = -1 },
                                     new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = Default.vEntity_Key },
                                     new SqlParameter("@DeviceName", SqlDbType.VarChar,200){ Value = @"Master" }
                                 };

                // ExecuteScalar is used to run both updates, and its return value is ignored.
                MetadataSystemBase.ExecuteScalar(cmd, MainConnector.MetaDataSystem.ConnectionStrings, parameter);

                // Only cached data sources of the moved device are changed. The device is disabled
                // only when at least one cached data source used it, so a device with only jobs
                // stays enabled in DSUtil.
                foreach (var pair in Default.dicDataSource)
                {
                    if (pair.Value.vDataSource_AgentDevice_Key == adeviceKey)
                    {
                        pair.Value.vDataSource_AgentDevice_Key = -1;
                        pair.Value.vDataSource_DeviceFullName = @"Master";
                        DSUtil.dicAgentDeviceList[adeviceKey].Enabled = false;
                    }
                }

                Default.DSUtilLog(string.Format("{0},\r\nTransfer Pending Jobs To Master --> Agent Key From: {1},\r\nAgent Key To: -1,\r\nDevice Name: Master", DSSecurity.User_UserName, adeviceKey)
                            , "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            }

            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_170,{0}]  Failed when Transfer Pending Jobs To Default! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                                      Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }
        /// <summary>
        /// Counts the device's data sources plus its jobs in this entity. For example, 2 data
        /// sources and 0 jobs give 2, which means in use.
        /// </summary>
        private bool AgentInUse(int adeviceKey)
        {
            try
            {
                var cmd = "SELECT (SELECT Count(1) as Total\r\n" +
                "\t\t\t\t\t\t\t\t\tFROM [DataSource] D WHERE D.AgentDevice_Key = @AgentDevice_Key AND D.Entity_Key = @Entity_Key) +\r\n" +
                "\t\t\t\t\t\t\t\t\t(SELECT Count(1) as Total\r\n" +
                "\t\t\t\t\t\t\t\t\tFROM [Job] J WHERE J.AgentDevice_Key = @AgentDevice_Key AND J.Entity_Key = @Entity_Key)";

                SqlParameter[] parameter = { new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = adeviceKey },
                                             new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key } };

                // Any value above 0 means in use, so one data source or one job is enough.
                return MetadataSystemBase.ExecuteScalar(cmd, MainConnector.MetaDataSystem.ConnectionStrings, parameter) > 0;
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_180,{0}]  Failed when check if Agent is in use! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                                      Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
            // Reached only after a logged failure, so an error is treated as not in use and any
            // transfer prompt is skipped.
            return false;
        }
        /// <summary>
        /// Stores the whole event argument so the context-menu handler can read its RowIndex later.
        /// </summary>
        private void dgvAgentDefault_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            mouseLocation = e;
        }

        /// <summary>
        /// Compares the control with the snapshot from SaveInitialValues. Changes add one asterisk
        /// and set the Device flag. No changes restore the button through ResetToInitialState.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (HasChanges(this))
            {
                // Add *
                if (!bSave.Text.Contains(@"*"))
                {
                    // The Contains check keeps repeated edits from adding a second asterisk.
                    bSave.Text += "*";
                    Default.dicTabSettingsChange[TabSettings.Device] = true;
                }
            }
            else
            {
                ResetToInitialState(bSave, TabSettings.Device);
            }
        }

        /// <summary>
        /// Acts on the DS device grid straight away instead of waiting for Save. It links the
        /// device to the entity when it was unlinked and unlinks it otherwise, with master and busy
        /// checks. Then it reloads both grids and the shared device list.
        /// </summary>
        private void dgvDSDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex >= 0)
                {
                    DataGridView dgv = (DataGridView)sender;
                    DataGridViewRow dgvr = dgv.Rows[e.RowIndex];
                    // Clicks in any other column fall through to the refresh below without
                    // changing data.
                    if (e.ColumnIndex == dgvDSDevices.Columns["DSForClient"].Index)
                    {
                        // DSForClient is read-only, so the value read next is the state before the
                        // click: 0 means the device is currently unlinked.
                        dgv.EndEdit();

                        DataGridViewCheckBoxCell ch1 = (DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex];
                        int ADSDeviceKey = Convert.ToInt32(dgvr.Cells["DSAgentDevice_Key"].Value);

                        // The insert also sets LastAssign, so the new link is active, which the
                        // Save path's insert does not do.
                        if ((int)ch1.Value == 0)
                        {
                            string cmd = @" IF NOT EXISTS(SELECT AgentDevice_Key 
						   FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key)
							begin
								INSERT INTO 
									[EntityAgentDevice]
										(IsDefault,Entity_Key,AgentDevice_Key,Token,ExpiresTokenDate,LastRun, LastAssign)
									VALUES
										(0, @Entity_Key ,@AgentDevice_Key ,@Token ,GETDATE()+1 ,GETDATE(),GETDATE());
							end";

                            SqlParameter[] parameter = {new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = ADSDeviceKey },
                                                    new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                                                    new SqlParameter("@Token", SqlDbType.VarChar,200){ Value = Guid.NewGuid().ToString() }
                                                };

                            MainConnector.MetaDataSystem.ExecuteNonQuery(cmd, DSConstantArea.DefaultCommandTimeout, true, true, parameter);
                        }
                        else
                        {
                            // Unlinking the master is refused, the cell is set back to checked,
                            // and the method returns before the reload.
                            if (ADSDeviceKey == DSUtil.MasterDevicePK)
                            {
                                MessageBox.Show(@"You can't disable this PelvoTor device, it's the Master Device! Change another device to master before disabled it.", @"Disable DS Agent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).Value = "1";
                                return;
                            }

                            // Declining the transfer also returns before the reload, and the cell
                            // is set back to checked. Accepting moves the work to key -1 first.
                            if (AgentInUse(ADSDeviceKey))
                            {
                                if (MessageBox.Show(@"This Device has some responsabilities, do you want transfer them to Master?"
                                    , @"Disable Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                {
                                    ((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).Value = "1";
                                    return;
                                }
                                else
                                {
                                    TransferPendingJobsToDefault(ADSDeviceKey);
                                }
                            }
                            //Deletando
                            string cmd = $@" 
                                WHILE (1 = 1)
                                BEGIN
                                    BEGIN TRANSACTION;
                                        DELETE TOP({RefreshControl.SQLBlockSize1K}) FROM [EntityAgentDevice] WITH (ROWLOCK) WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;
                                        IF @@ROWCOUNT = 0
                                        BEGIN
                                            COMMIT TRANSACTION;
                                            BREAK;
                                        END
                                    COMMIT TRANSACTION;
                                END;";

                            SqlParameter[] parameter = { new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = ADSDeviceKey },
                                                    new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) }
                                                };

                          
                                // Deletes the links in SQLBlockSize1K-row batches, each in its own
                                // transaction, until a batch deletes nothing.
                                MainConnector.MetaDataSystem.ExecuteNonQuery(cmd, DSConstantArea.DefaultCommandTimeout, true, true, parameter);
                           
                        }
                    }
                    // Reloading both grids after the change shows the new link state and rebuilds
                    // dicAgentVersion. The later Default.GetAgentDevice call refreshes the shared
                    // device data.
                    ValueChanged(sender, e);
                    LoadPelvoTorDevices();
                    LoadClientDevices();

                    Default.GetAgentDevice();
                }
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_190,{0}]  Failed when click Agent Default grid! \n {1}", DSToolkitBase.LineNumber(), ex.Message),
                        Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam);
            }
        }

        /// <summary>
        /// Shows the version tooltip for the row under the pointer, except in the column at index
        /// 2, which by the designer's order is IsDefault. Outside rows the tooltip is hidden.
        /// </summary>
        private void dgvAgentDefault_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView dgw = (DataGridView)sender;
            Point coordinates = e.Location;


            DataGridView.HitTestInfo myHitTest = dgw.HitTest(coordinates.X, coordinates.Y);
            // RowIndex is -1 over headers and empty space, which hides the tooltip. The row index
            // is used directly as a key into dicAgentVersion.
            if (myHitTest.RowIndex >= 0 && myHitTest.ColumnIndex != 2)
            {
                int agent_key = Convert.ToInt32(dgw.Rows[myHitTest.RowIndex].Cells["AgentDevice_Key"].Value);
                // The horizontal position depends on where the control three parents up sits.
                // Below 80 the tooltip appears at 764, otherwise at -100, relative to this
                // control.
                int X = this.Parent.Parent.Parent.Location.X < 80 ? 764 : -100;

                // PadLeft(12) right-aligns the version text in a field of at least 12 characters.
                // For example, "1.2.3" gets seven leading spaces.
                this.toolTipVersion.Show(dicAgentVersion[myHitTest.RowIndex].Version.PadLeft(12), this, X, coordinates.Y);
            }
            else
                this.toolTipVersion.Hide(this);
        }

        #endregion EventHandler

        /// <summary>
        /// Disposes the container that holds the context menu and tooltip before the base class
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds both grids with fixed column sets whose DataPropertyName values match the
        /// DataTable columns the loaders create. It wires the click, mouse and menu handlers. The
        /// lower grid is left invisible until the constructor shows it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bSave = new System.Windows.Forms.Button();
            this.dgvAgentDefault = new System.Windows.Forms.DataGridView();
            this.AgentDevice_Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsOnline = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IsDefault = new CustomCheckBoxColumn();
            this.AgentType = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Alias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DeviceFullName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AgentPathPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DevicePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastAssign = new CustomCheckBoxColumn();
            this.cmsAgentDefault = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteAgentDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customCheckBoxColumn1 = new CustomCheckBoxColumn();
            this.dgvDSDevices = new System.Windows.Forms.DataGridView();
            this.DSAgentDevice_Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSForClient = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.DSAlias = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSDeviceFullName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DSAgentPathPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTipVersion = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentDefault)).BeginInit();
            this.cmsAgentDefault.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDSDevices)).BeginInit();
            this.SuspendLayout();
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(676, 303);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(91, 23);
            this.bSave.TabIndex = 1;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // dgvAgentDefault
            // 
            this.dgvAgentDefault.AllowUserToAddRows = false;
            this.dgvAgentDefault.AllowUserToDeleteRows = false;
            this.dgvAgentDefault.AllowUserToResizeColumns = false;
            this.dgvAgentDefault.AllowUserToResizeRows = false;
            this.dgvAgentDefault.BackgroundColor = System.Drawing.Color.White;
            this.dgvAgentDefault.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAgentDefault.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.AgentDevice_Key,
            this.IsOnline,
            this.IsDefault,
            this.AgentType,
            this.Alias,
            this.DeviceFullName,
            this.AgentPathPort,
            this.DevicePath,
            this.LastAssign});
            this.dgvAgentDefault.ContextMenuStrip = this.cmsAgentDefault;
            this.dgvAgentDefault.Location = new System.Drawing.Point(3, 4);
            this.dgvAgentDefault.MultiSelect = false;
            this.dgvAgentDefault.Name = "dgvAgentDefault";
            this.dgvAgentDefault.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvAgentDefault.RowHeadersVisible = false;
            this.dgvAgentDefault.RowHeadersWidth = 51;
            this.dgvAgentDefault.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvAgentDefault.Size = new System.Drawing.Size(764, 145);
            this.dgvAgentDefault.TabIndex = 8;
            this.dgvAgentDefault.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgentDefault_CellContentClick);
            this.dgvAgentDefault.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAgentDefault_CellMouseEnter);
            this.dgvAgentDefault.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dgvAgentDefault_MouseMove);
            // 
            // AgentDevice_Key
            // 
            this.AgentDevice_Key.DataPropertyName = "AgentDevice_Key";
            this.AgentDevice_Key.HeaderText = "AgentDevice_Key";
            this.AgentDevice_Key.MinimumWidth = 6;
            this.AgentDevice_Key.Name = "AgentDevice_Key";
            this.AgentDevice_Key.Visible = false;
            this.AgentDevice_Key.Width = 125;
            // 
            // IsOnline
            // 
            this.IsOnline.DataPropertyName = "IsOnline";
            this.IsOnline.HeaderText = "IsOnline";
            this.IsOnline.MaxInputLength = 1;
            this.IsOnline.MinimumWidth = 6;
            this.IsOnline.Name = "IsOnline";
            this.IsOnline.Visible = false;
            this.IsOnline.Width = 125;
            // 
            // IsDefault
            // 
            this.IsDefault.DataPropertyName = "IsDefault";
            this.IsDefault.HeaderText = "Master";
            this.IsDefault.Label = null;
            this.IsDefault.MinimumWidth = 6;
            this.IsDefault.Name = "IsDefault";
            this.IsDefault.Width = 50;
            // 
            // AgentType
            // 
            this.AgentType.DataPropertyName = "AgentType";
            this.AgentType.HeaderText = "DS Cloud";
            this.AgentType.MinimumWidth = 6;
            this.AgentType.Name = "AgentType";
            this.AgentType.ReadOnly = true;
            this.AgentType.Visible = false;
            this.AgentType.Width = 60;
            // 
            // Alias
            // 
            this.Alias.DataPropertyName = "Alias";
            this.Alias.HeaderText = "Alias";
            this.Alias.MinimumWidth = 6;
            this.Alias.Name = "Alias";
            this.Alias.Width = 260;
            // 
            // DeviceFullName
            // 
            this.DeviceFullName.DataPropertyName = "DeviceFullName";
            this.DeviceFullName.HeaderText = "Device Address";
            this.DeviceFullName.MinimumWidth = 6;
            this.DeviceFullName.Name = "DeviceFullName";
            this.DeviceFullName.ReadOnly = true;
            this.DeviceFullName.ToolTipText = "* - This device";
            this.DeviceFullName.Width = 200;
            // 
            // AgentPathPort
            // 
            this.AgentPathPort.DataPropertyName = "AgentPathPort";
            this.AgentPathPort.HeaderText = "Host/Port";
            this.AgentPathPort.MinimumWidth = 6;
            this.AgentPathPort.Name = "AgentPathPort";
            // 
            // DevicePath
            // 
            this.DevicePath.DataPropertyName = "DevicePath";
            this.DevicePath.HeaderText = "Device Path";
            this.DevicePath.MinimumWidth = 6;
            this.DevicePath.Name = "DevicePath";
            this.DevicePath.ReadOnly = true;
            this.DevicePath.Visible = false;
            this.DevicePath.Width = 160;
            // 
            // LastAssign
            // 
            this.LastAssign.DataPropertyName = "LastAssign";
            this.LastAssign.HeaderText = "Activate";
            this.LastAssign.Label = null;
            this.LastAssign.MinimumWidth = 6;
            this.LastAssign.Name = "LastAssign";
            this.LastAssign.Width = 70;
            // 
            // cmsAgentDefault
            // 
            this.cmsAgentDefault.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsAgentDefault.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteAgentDeviceToolStripMenuItem});
            this.cmsAgentDefault.Name = "cmsAgentDefault";
            this.cmsAgentDefault.Size = new System.Drawing.Size(181, 26);
            // 
            // deleteAgentDeviceToolStripMenuItem
            // 
            this.deleteAgentDeviceToolStripMenuItem.Name = "deleteAgentDeviceToolStripMenuItem";
            this.deleteAgentDeviceToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.deleteAgentDeviceToolStripMenuItem.Text = "Delete Agent Device";
            this.deleteAgentDeviceToolStripMenuItem.Click += new System.EventHandler(this.deleteAgentDeviceToolStripMenuItem_Click);
            // 
            // customCheckBoxColumn1
            // 
            this.customCheckBoxColumn1.DataPropertyName = "IsDefault";
            this.customCheckBoxColumn1.HeaderText = "Default?";
            this.customCheckBoxColumn1.Label = null;
            this.customCheckBoxColumn1.MinimumWidth = 6;
            this.customCheckBoxColumn1.Name = "customCheckBoxColumn1";
            this.customCheckBoxColumn1.Width = 50;
            // 
            // dgvDSDevices
            // 
            this.dgvDSDevices.AllowUserToAddRows = false;
            this.dgvDSDevices.AllowUserToDeleteRows = false;
            this.dgvDSDevices.AllowUserToResizeColumns = false;
            this.dgvDSDevices.AllowUserToResizeRows = false;
            this.dgvDSDevices.BackgroundColor = System.Drawing.Color.White;
            this.dgvDSDevices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDSDevices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DSAgentDevice_Key,
            this.DSForClient,
            this.DSAlias,
            this.DSDeviceFullName,
            this.DSAgentPathPort});
            this.dgvDSDevices.Location = new System.Drawing.Point(3, 172);
            this.dgvDSDevices.MultiSelect = false;
            this.dgvDSDevices.Name = "dgvDSDevices";
            this.dgvDSDevices.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvDSDevices.RowHeadersVisible = false;
            this.dgvDSDevices.RowHeadersWidth = 51;
            this.dgvDSDevices.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvDSDevices.Size = new System.Drawing.Size(509, 126);
            this.dgvDSDevices.TabIndex = 9;
            this.dgvDSDevices.Visible = false;
            this.dgvDSDevices.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDSDevices_CellContentClick);
            // 
            // DSAgentDevice_Key
            // 
            this.DSAgentDevice_Key.DataPropertyName = "AgentDevice_Key";
            this.DSAgentDevice_Key.HeaderText = "AgentDevice_Key";
            this.DSAgentDevice_Key.MinimumWidth = 6;
            this.DSAgentDevice_Key.Name = "DSAgentDevice_Key";
            this.DSAgentDevice_Key.Visible = false;
            this.DSAgentDevice_Key.Width = 125;
            // 
            // DSForClient
            // 
            this.DSForClient.DataPropertyName = "ForClient";
            this.DSForClient.HeaderText = "For Client";
            this.DSForClient.MinimumWidth = 6;
            this.DSForClient.Name = "DSForClient";
            this.DSForClient.ReadOnly = true;
            this.DSForClient.Width = 70;
            // 
            // DSAlias
            // 
            this.DSAlias.DataPropertyName = "Alias";
            this.DSAlias.HeaderText = "Alias";
            this.DSAlias.MinimumWidth = 6;
            this.DSAlias.Name = "DSAlias";
            this.DSAlias.Width = 164;
            // 
            // DSDeviceFullName
            // 
            this.DSDeviceFullName.DataPropertyName = "DeviceFullName";
            this.DSDeviceFullName.HeaderText = "Device Address";
            this.DSDeviceFullName.MinimumWidth = 6;
            this.DSDeviceFullName.Name = "DSDeviceFullName";
            this.DSDeviceFullName.ReadOnly = true;
            this.DSDeviceFullName.Width = 125;
            // 
            // DSAgentPathPort
            // 
            this.DSAgentPathPort.DataPropertyName = "AgentPathPort";
            this.DSAgentPathPort.HeaderText = "Host/Port";
            this.DSAgentPathPort.MinimumWidth = 6;
            this.DSAgentPathPort.Name = "DSAgentPathPort";
            this.DSAgentPathPort.Width = 140;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(254)));
            this.label1.Location = new System.Drawing.Point(3, 156);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "PelvoTor Device:";
            // 
            // toolTipVersion
            // 
            this.toolTipVersion.AutomaticDelay = 2000;
            this.toolTipVersion.AutoPopDelay = 20000;
            this.toolTipVersion.InitialDelay = 2000;
            this.toolTipVersion.ReshowDelay = 2000;
            this.toolTipVersion.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.toolTipVersion.ToolTipTitle = "Version";
            this.toolTipVersion.UseAnimation = false;
            this.toolTipVersion.UseFading = false;
            // 
            // TBDevices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvDSDevices);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.dgvAgentDefault);
            this.Controls.Add(this.label1);
            this.Name = "TBDevices";
            this.Size = new System.Drawing.Size(770, 335);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAgentDefault)).EndInit();
            this.cmsAgentDefault.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDSDevices)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
