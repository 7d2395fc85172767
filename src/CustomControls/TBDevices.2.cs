/*
 * Settings tab that lists the agent devices tied to the current entity in the metadata database
 * and lets the user edit them. The constructor fills dgvAgentDefault through LoadClientDevices
 * and, when IsPelvoTorUser is set, dgvDSDevices through LoadPelvoTorDevices, then records the
 * loaded state with SaveInitialValues so that ValueChanged can compare against it. Edits to
 * master, alias and host/port wait for bSave_Click, which writes the dgvDSDevices links first,
 * then each dgvAgentDefault row, and also updates DSUtil's cached device list and master globals.
 * Activation toggles, dgvDSDevices link clicks and the context-menu actions write to the database
 * at once. Handlers share mouseLocation, set by CellMouseEnter, and dicAgentVersion, which is
 * keyed by grid row index.
 */
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static EvveRo.RENBELIX.DSSecurity;

namespace EvveRo.CustomControls
{   
    public partial class TBDevices : TabBase
    {
        /// <summary>
        /// Loads client devices first, then the second grid, and records initial values last so the
        /// freshly loaded grids are the baseline for HasChanges. If anything inside the try throws,
        /// SaveInitialValues is skipped and the error is only logged.
        /// </summary>
        public TBDevices()
        {
            InitializeComponent();
            
            try
            {
                LoadClientDevices();

                // dgvDSDevices is created hidden by the designer, so only this branch ever shows
                // it.
                if (IsPelvoTorUser)
                {
                    LoadPelvoTorDevices();
                    this.dgvDSDevices.Visible = true;
                }
                else
                {
                    // Without the PelvoTor grid, the main grid takes over its space. The height of
                    // 145 becomes 290, ending at y 294, just above the Save button at y 303.
                    this.dgvAgentDefault.Height *= 2;
                }


                //End of all processing
                SaveInitialValues(this);

            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_100,{0}]  Failed when Load tab Grids! \n {1}", 
                    DSToolkitBase.LineNumber(45), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }

        }  


        #region Custom Domain Methods
        /// <summary>
        /// Reads every AgentDevice row of type 'D' and marks ForClient 1 when an EntityAgentDevice
        /// link exists for the current entity. The entity test sits in the LEFT JOIN's ON clause,
        /// so unlinked devices still come back with ForClient 0 rather than being filtered out.
        /// Setting DataSource replaces the previous table, so the method also serves as a refresh
        /// after link changes.
        /// </summary>
        private void LoadPelvoTorDevices()
        {
            string selectSql = @"SELECT DISTINCT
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

            // Column names match the DataPropertyName of the dgvDSDevices columns, which is how
            // each value reaches its grid column. ForClient is an int column, which the click
            // handler and ValidateDsDeviceIsCheckedForClient rely on.
            DataTable dt = new DataTable();
            dt.Columns.Add("AgentDevice_Key", typeof(int));
            dt.Columns.Add("ForClient", typeof(int));
            dt.Columns.Add("Alias", typeof(string));
            dt.Columns.Add("DeviceFullName", typeof(string));
            dt.Columns.Add("AgentPathPort", typeof(string));


            try
            {
                using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();

                    using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(selectSql, connection))
                    {
                        // Default.vEntity_Key is passed as it stands to an Int parameter; other
                        // methods in this class first test it with string.IsNullOrEmpty.
                        Microsoft.Data.SqlClient.SqlParameter[] dbParm = { new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key } };
                        cmd.Parameters.AddRange(dbParm);

                        using (Microsoft.Data.SqlClient.SqlDataReader sqlReader = cmd.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                // Values follow the column order added above; NetworkPath lands in
                                // AgentPathPort, and the text fields are trimmed.
                                dt.Rows.Add(new Object[]
                                {   sqlReader["AgentDevice_Key"],
                                    sqlReader["ForClient"],
                                    sqlReader["Alias"].ToString().Trim(),
                                    sqlReader["DeviceFullName"].ToString().Trim(),
                                    sqlReader["NetworkPath"].ToString().Trim(),
                                });
                            }
                        }
                    }
                }
                dgvDSDevices.DataSource = dt;
                dgvDSDevices.Refresh();

            }
            catch (Exception ex)
            {
                // Failures are only logged; the grid keeps whatever DataSource it had before.
                Default.DSUtilLog(string.Format("DS Error [TBDevices_110,{0}]  Failed when Load RalsaZa Devices! \n {1}", 
                    DSToolkitBase.LineNumber(104), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Builds the main grid from a UNION of five SELECTs with identical columns: the
        /// environment device (EnvrmDeviceKey) even when it has no link, every device linked to the
        /// entity, the linked ones that are default or assigned, and devices referenced by the
        /// entity's DataSource rows or Job rows. UNION drops identical rows, so a device returned
        /// by several branches appears once. IsOnline is 1 when LastRun plus AgentDeviceRefreshTime
        /// seconds is later than now; a null LastRun is replaced by tomorrow and so counts as
        /// online. With a refresh time of 60, LastRun 30 seconds ago gives 1 and 90 seconds ago
        /// gives 0.
        /// </summary>
        private void LoadClientDevices()
        {
            // Only AgentDeviceRefreshTime is interpolated into the SQL text; the two keys travel
            // as parameters.
            string selectSql = string.Format($@"SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                                       
				COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
                ad.ETLVersion,
				COALESCE(ad.ServiceVersion,ad.ETLVersion) as ServiceVersion,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
			FROM [AgentDevice] ad
            LEFT JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key AND ea.Entity_Key = @Entity_Key
            WHERE ad.AgentDevice_Key = @AgentDevice_Key
            UNION
            SELECT 
				ad.AgentDevice_Key,
				ad.AgentType,                                                                                                                                                                                     
				COALESCE(ea.IsDefault, 0) as IsDefault,
				ad.DeviceFullName,
				COALESCE(ad.NetworkPath,'') as AgentPathPort, 
				ad.ExePath as DevicePath,
				ad.Alias,
				ad.ETLVersion,
				COALESCE(ad.ServiceVersion,ad.ETLVersion) as ServiceVersion,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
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
                ad.ETLVersion,
				COALESCE(ad.ServiceVersion,ad.ETLVersion) as ServiceVersion,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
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
                ad.ETLVersion,
                COALESCE(ad.ServiceVersion,ad.ETLVersion) as ServiceVersion,
                CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
				CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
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
                ad.ETLVersion,
				COALESCE(ad.ServiceVersion,ad.ETLVersion) as ServiceVersion,
	            CASE WHEN ea.LastAssign IS NOT NULL THEN 1 ELSE 0 END as LastAssign,
	            CASE WHEN (DATEADD(ss, {DSConstantArea.AgentDeviceRefreshTime}, COALESCE(ad.LastRun,GETDATE()+1)) > GETDATE()) THEN 1  ELSE 0  END  as IsOnline
            FROM [AgentDevice] ad
            LEFT JOIN [EntityAgentDevice] ea on ad.AgentDevice_Key = ea.AgentDevice_Key 
            INNER JOIN [Job] j on j.Entity_Key = @Entity_Key AND ad.AgentDevice_Key = j.AgentDevice_Key and j.Entity_Key = ea.Entity_Key");

            // AgentType is a string column that receives the text "True" or "False", and IsOnline
            // receives "0" or "1"; later code compares these exact strings. ObjectIcon and DSIcon
            // have no designer column, yet the code after binding looks them up by name in
            // dgvAgentDefault.Columns, so it depends on the grid generating columns for them from
            // this table.
            DataTable dt = new DataTable();
            dt.Columns.Add("AgentDevice_Key", typeof(int));
            dt.Columns.Add("AgentType", typeof(string));
            dt.Columns.Add("IsDefault", typeof(bool));
            dt.Columns.Add("Alias", typeof(string));
            dt.Columns.Add("AgentPathPort", typeof(string));
            dt.Columns.Add("DeviceFullName", typeof(string));
            dt.Columns.Add("DevicePath", typeof(string));
            dt.Columns.Add("IsOnline", typeof(string));
            dt.Columns.Add("LastAssign", typeof(bool));
            dt.Columns.Add("ObjectIcon", typeof(Bitmap));
            dt.Columns.Add("DSIcon", typeof(Bitmap));

            try
            {
                using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();

                    using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(selectSql, connection))
                    {
                        Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                        {
                            new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = DSConstantArea.EnvrmDeviceKey },
                            new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                        };
                        cmd.Parameters.AddRange(dbParm);

                        using (Microsoft.Data.SqlClient.SqlDataReader sqlReader = cmd.ExecuteReader())
                        {
                            int count = 0;
                            // dicAgentVersion is rebuilt with keys 0, 1, 2 in read order, the same
                            // order rows are added to dt. The master-click and mouse-move handlers
                            // index it by grid row index, which only matches while grid rows keep
                            // this order.
                            dicAgentVersion.Clear();
                            while (sqlReader.Read())
                            {
                                var agent_key = int.Parse(sqlReader["AgentDevice_Key"].ToString());

                                // AgentType becomes a bool that is stored as text: 'C' gives
                                // "False" and any other type, such as 'D', gives "True". The two
                                // Bitmap columns are left empty here and filled after binding.
                                dt.Rows.Add(new Object[]
                                {   agent_key,
                                    sqlReader["AgentType"].ToString() != "C",
                                    sqlReader["IsDefault"],
                                    sqlReader["Alias"],
                                    sqlReader["AgentPathPort"],
                                    sqlReader["DeviceFullName"],
                                    sqlReader["DevicePath"],
                                    sqlReader["IsOnline"].ToString(),
                                    sqlReader["LastAssign"]
                                });
                                
                                // Each device's ETL and service versions are kept for the version
                                // tooltip shown in dgvAgentDefault_MouseMove.
                                var value = new DSWindowsDevice
                                {
                                    ETLVersion = sqlReader["ETLVersion"].ToString(),
                                    ServiceVersion = sqlReader["ServiceVersion"].ToString(),
                                    AgentDevice_Key = agent_key,
                                    IsDefault = sqlReader["IsDefault"].ToString() == "1"
                                };
                                dicAgentVersion.Add(count, value);
                                count++;
                            }
                        }
                    }
                }

                // For users other than PelvoTor users, vendor-hosted devices show placeholder text
                // containing "private" instead of their address, port and path.
                // Agent_Installation_Update sends any value containing "private" as an empty
                // string.
                if (!IsPelvoTorUser)
                {
                    dgvAgentDefault.Columns["AgentType"].Visible = false;

                    foreach (var row in dt.Rows)
                    {
                        // "True" here means the device type was not 'C', following the conversion
                        // made while reading.
                        if ((row as DataRow)["AgentType"].ToString() == "True")
                        {
                            (row as DataRow)["DeviceFullName"] = "DS private address";
                            (row as DataRow)["AgentPathPort"] = "DS private port";
                            (row as DataRow)["DevicePath"] = "DS private path";
                        }
                    }
                }
                
                // After binding, the icon columns are placed first and fourth in display order;
                // HeaderText null leaves the status-icon header blank.
                dgvAgentDefault.DataSource = dt;
                dgvAgentDefault.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgentDefault.Columns["ObjectIcon"].Width = 18;
                dgvAgentDefault.Columns["ObjectIcon"].HeaderText = null;
                dgvAgentDefault.Columns["DSIcon"].DisplayIndex = 3;
                dgvAgentDefault.Columns["DSIcon"].Width = 60;
                dgvAgentDefault.Columns["DSIcon"].HeaderText = "DSCloud";

                // Icons are set on the bound DataRows, so the grid shows them without rebinding.
                // IsOnline "1" gives the green marker and anything else the red one; AgentType
                // "True" gives the check image and "False" a 1x1 bitmap.
                foreach (var row in dt.Rows)
                {
                    (row as DataRow)["ObjectIcon"] = GetImageFromResource(int.Parse((row as DataRow)["IsOnline"].ToString()));
                    (row as DataRow)["DSIcon"] = GetImageForDSDevice((row as DataRow)["AgentType"].ToString());
                }


            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_120,{0}]  Failed when Load Client Devices! \n {1}", 
                    DSToolkitBase.LineNumber(281), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }

        }

        /// <summary>
        /// Shows a message box for each known error context. For a ConstraintException it puts
        /// error text on the row and the cell and sets ThrowException to false, so the grid does
        /// not raise the exception.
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

            if ((e.Exception) is ConstraintException)
            {
                DataGridView view = (DataGridView)sender;
                view.Rows[e.RowIndex].ErrorText = "an error";
                view.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = "an error";

                e.ThrowException = false;
            }
        }

        /// <summary>
        /// Maps the parsed IsOnline value: 1 gives the green marker, any other number the red one.
        /// </summary>
        private Image GetImageFromResource(int isonline)
        {
            Bitmap result;

            if (isonline == 1)
                result = Resources.nav_plain_green;
            else
                result = Resources.nav_plain_red;

            return result;
        }

        /// <summary>
        /// Returns the check image only for the exact text "True"; every other value gets a new 1x1
        /// bitmap, and cmsAgentDefault_Opening uses that 1x1 size to decide whether the context
        /// menu is enabled.
        /// </summary>
        private Image GetImageForDSDevice(string isforclient)
        {
            Bitmap result;

            if (isforclient == "True")
                result = Resources.CheckedGreen;
            else
                result = new Bitmap(1, 1);

            return result;
        }

        /// <summary>
        /// Order matters: the dgvDSDevices links are written first, then the master key is worked
        /// out, then every dgvAgentDefault row is written, whether it changed or not. An exception
        /// jumps straight to the log, so the steps after the failing one do not run.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                //Insert or delete this PelvoTor device in accord with the marked option.
                DealDSDevicesToEntity();

                //Update all agents
                var defAgentKey = -1;
                // defAgentKey stays -1 when no row is checked. IsDefault is a bool column built
                // from COALESCE(..., 0), so the cast has a value to unbox.
                foreach (DataGridViewRow row in dgvAgentDefault.Rows)
                {
                    // If several rows are marked, the last one wins.
                    if ((bool)row.Cells["IsDefault"].Value)
                    {
                        defAgentKey = Convert.ToInt32(row.Cells["AgentDevice_Key"].Value);
                    }
                }
                // Every row is written, not only the changed ones. Agent_Installation_Update logs
                // and swallows its own errors, so one failing row does not stop the rest.
                foreach (DataGridViewRow row in dgvAgentDefault.Rows)
                {
                    Agent_Installation_Update(row, defAgentKey);
                }

                // With no master chosen, the global master key is cleared here; when one is
                // chosen, Agent_Installation_Update has already set it.
                if (defAgentKey == -1)
                {
                    DSUtil.MasterDevicePK = -1;
                }

                MainConnector.DataWarehouse.ThisDeviceWork();

                Default.DSGetInterface_footnote();
                // Walks up from the tab to its TabControl and casts that control's parent to
                // DSSettings to refresh its footer; the cast throws if that parent is another
                // type.
                if (Parent != null && Parent.Parent != null)
                {
                    if (Parent.Parent is TabControl tabs)
                    {
                        ((DSSettings)tabs.Parent).RefreshFoot();
                    }
                }
                
                // The saved values become the new baseline, so the next HasChanges compares
                // against what was just written.
                ResetToInitialState(bSave, TabSettings.Device);
                SaveInitialValues(this);

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_130,{0}] Failed when save tab Agent Devices! \n {1}", 
                    DSToolkitBase.LineNumber(380), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }

        }

        /// <summary>
        /// Runs over every PelvoTor device row on each save. A checked row gets a link to the
        /// entity only when none exists, with IsDefault 0 and a new GUID token that expires one day
        /// later. An unchecked row has its link for this entity deleted. An exception stops the
        /// remaining rows and is only logged.
        /// </summary>
        private void DealDSDevicesToEntity()
        {
            try
            {
                foreach (DataGridViewRow row in dgvDSDevices.Rows)
                {
                    string insertSQLCommand = string.Empty;
                    // Login holds the device key read from the hidden DSAgentDevice_Key column.
                    var Alias = row.Cells["DSDeviceFullName"].Value.ToString();
                    var Login = int.Parse(row.Cells["DSAgentDevice_Key"].Value.ToString());

                    // ValidateDsDeviceIsCheckedForClient is called twice per row, here to choose
                    // the SQL and again below to choose the log text; nothing in between changes
                    // the cell.
                    if (ValidateDsDeviceIsCheckedForClient(row))
                    {
                        insertSQLCommand = @"IF NOT EXISTS(SELECT AgentDevice_Key 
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
                    }
                    else
                    {
                        insertSQLCommand = "DELETE FROM [EntityAgentDevice] WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key";
                    }

                    // A fresh token is made for every row; the DELETE statement does not use it.
                    string Token = Guid.NewGuid().ToString();

                    Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                    {
						new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = Login },
						new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
						new Microsoft.Data.SqlClient.SqlParameter("@Token", SqlDbType.VarChar, 255) { Value = Token },
					};

                    MainConnector.MetaDataSystem.ExecuteNonQuery(insertSQLCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);

                    if (ValidateDsDeviceIsCheckedForClient(row))
                    {
                        Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tDeal DSDevices To Entity INSERT--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2}"
                            , DSSecurity.User_UserName
                            , Login
                            , Default.vEntity_Key), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                    }
                    else
                    {
                        Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tDeal DSDevices To Entity DELETE--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2}"
                            , DSSecurity.User_UserName
                            , Login
                            , Default.vEntity_Key), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                    }

                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_200,{0}] General failure when DealDSDevicesToEntity! \n {1}", 
                    DSToolkitBase.LineNumber(447), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// True only when the cell's text is "1". The value is either the int read by
        /// LoadPelvoTorDevices or the string "1" put back by dgvDSDevices_CellContentClick, and
        /// both print as "1". DSForClient is read-only in the designer, so clicking never toggles
        /// it directly.
        /// </summary>
        private static bool ValidateDsDeviceIsCheckedForClient(DataGridViewRow dgvr)
        {
            return dgvr.Cells["DSForClient"].Value.ToString() == "1";
        }

        /// <summary>
        /// Writes one dgvAgentDefault row: the link's IsDefault for this entity, then the device's
        /// NetworkPath, AgentType and Alias, and for the master row it also re-points AgentProtocol
        /// rows. Then it updates the cached DSUtil.dicAgentDeviceList entry. Exceptions are logged
        /// and swallowed so bSave_Click moves on to the next row.
        /// </summary>
        public void Agent_Installation_Update(DataGridViewRow dgvr, int KeyOfDefaultAgent)
        {
            try
            {
                int keyOfCurrentAgent = Convert.ToInt32(dgvr.Cells["AgentDevice_Key"].Value);
                int isDefault;
                bool result = false;
                // Both UPDATEs run as one batch; the first changes only this entity's link, the
                // second changes the shared AgentDevice row.
                var updateCommand = @"UPDATE [EntityAgentDevice] WITH (ROWLOCK, UPDLOCK)
									SET IsDefault = @IsDefault
									WHERE 
										[AgentDevice_Key] = @AgentDevice_Key AND [Entity_Key] = @Entity_Key;

								  UPDATE [AgentDevice] WITH (ROWLOCK, UPDLOCK)
									SET 
										[NetworkPath] = @NetworkPath, [AgentType] = @AgentType, [Alias] = @Alias
									WHERE 
										AgentDevice_Key = @AgentDevice_Key;
								   ";

                // Only the row whose key equals the chosen master gets 1 and every other row gets
                // 0. Because every device linked to the entity is loaded into the grid, a full
                // save leaves at most one link of the entity marked as default.
                if (keyOfCurrentAgent == KeyOfDefaultAgent)
                {
                    isDefault = 1;
                    updateCommand +=
                        @"UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
									SET 
										[AgentDevice_Key] = @AgentDevice_Key
									 From [AgentProtocol]  WHERE 
										[Entity_Key] = @Entity_Key AND [RequestCode] = 2
										AND Job_Key IN (SELECT Job_Key FROM [Job] WHERE [AgentDevice_Key] <> 0 and [Entity_Key] = @Entity_Key);";
                }
                else
                {
                    isDefault = 0;
                }

                // A real value such as "host:5000" is kept unchanged; only the placeholder text is
                // turned into an empty string.
                string newPathPort = dgvr.Cells["AgentPathPort"].Value.ToString().Contains("private") ? "" : dgvr.Cells["AgentPathPort"].Value.ToString();
                string newPath = dgvr.Cells["DevicePath"].Value.ToString().Contains("private") ? "" : dgvr.Cells["DevicePath"].Value.ToString();

                // AgentType reverses the load-time conversion: the text "True" is saved as 'D' and
                // "False" as 'C'.
                Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                {
						new Microsoft.Data.SqlClient.SqlParameter("@IsDefault", SqlDbType.Bit) { Value = isDefault },
						new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = keyOfCurrentAgent },
						new Microsoft.Data.SqlClient.SqlParameter("@ExePath", SqlDbType.VarChar, 200) { Value = newPath },
						new Microsoft.Data.SqlClient.SqlParameter("@NetworkPath", SqlDbType.VarChar, 200) { Value = newPathPort },
						new Microsoft.Data.SqlClient.SqlParameter("@AgentType", SqlDbType.VarChar, 1) { Value = (dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C") },
						new Microsoft.Data.SqlClient.SqlParameter("@Alias", SqlDbType.VarChar, 200) { Value = dgvr.Cells["Alias"].Value },
						new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
					};

                result = MainConnector.MetaDataSystem.ExecuteNonQuery(updateCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);

                Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\t\t\t\t\t\tAgent Installation Update--> AgentKey: {1},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {2},\r\n\t\t\t\t\t\t\t\t\t\tAlias: {3},\r\n\t\t\t\t\t\t\t\t\t\tAgent Type: {4},\r\n\t\t\t\t\t\t\t\t\t\tNetworkPath: {5},\r\n\t\t\t\t\t\t\t\t\t\tExePath:  {6},\r\n\t\t\t\t\t\t\t\t\t\tEntity Key: {7},\r\n\t\t\t\t\t\t\t\t\t\tIs Master: {8}"
                    , User_UserName
                    , keyOfCurrentAgent
                    , Default.vEntity_Key
                    , dgvr.Cells["Alias"].Value
                    , dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C"
                    , newPathPort
                    , newPath
                    , Default.vEntity_Key
                    , isDefault), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

                // A false result raises an exception so the catch below logs it and the cached
                // device list is not touched for this row.
                if (!result)
                {
                    throw new Exception("Error updating Agent Installation");
                }

                //Include or update in the Device list...
                var device = DSUtil.dicAgentDeviceList[keyOfCurrentAgent];

                // When the lookup by key gives null and the list has entries, the device is
                // searched for again by key.
                if (device == null && DSUtil.dicAgentDeviceList.Count > 0)
                {
                    device = DSUtil.dicAgentDeviceList.FirstOrDefault(v => v.Key == keyOfCurrentAgent).Value;
                }

                device.DeviceFullName = dgvr.Cells["DeviceFullName"].Value.ToString();
                device.IsDefault = (isDefault == 1);
                device.Alias = dgvr.Cells["Alias"].Value.ToString();
                device.ExePath = newPath;
                device.NetworkPath = newPathPort;
                device.AgentType = dgvr.Cells["AgentType"].Value.ToString() == "True" ? "D" : "C";

                // For the master row the globals are updated, and AgentProtocol rows with
                // RequestCode 2 for the entity's jobs assigned to key -1 are re-pointed to this
                // device. Key -1 with the name "Master" is what TransferPendingJobsToDefault
                // writes, so transferred jobs end up on the new master here.
                if (isDefault == 1)
                {
                    DSUtil.MasterDevicePK = keyOfCurrentAgent;
                    DSUtil.MasterDeviceName = device.DeviceFullName;

                    Microsoft.Data.SqlClient.SqlParameter[] masterParm =
                    {
                        new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                    };

                    MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(@"
						UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
						   SET 
							  [AgentDevice_Key] = {0}
						  From [AgentProtocol]  WHERE 
						  RequestCode = {1} AND [Entity_Key] = @Entity_Key AND
						  Job_Key IN (SELECT Job_Key FROM [Job] WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = -1)", keyOfCurrentAgent, 2)
                    , DSConstantArea.DefaultCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, masterParm);

                    Default.DSUtilLog(string.Format("{0},\r\n\t\t\t\t\tUpdate Agent Key where Job set to Master (Devices) --> AgentKey: {1},\r\n\t\t\t\t\tEntity Key: {2}"
                        , DSSecurity.User_UserName
                        , keyOfCurrentAgent
                        , Default.vEntity_Key), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                }


                // The edited device is written back into the cache, or added when its key is not
                // there yet.
                if (DSUtil.dicAgentDeviceList.ContainsKey(device.AgentDevice_Key))
                    DSUtil.dicAgentDeviceList[device.AgentDevice_Key] = device;
                else
                    DSUtil.dicAgentDeviceList.Add(keyOfCurrentAgent, device);

            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_140,{0}] General failure when Updating Installation or AgentDevices! \n {1}", 
                    DSToolkitBase.LineNumber(566), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Column 3 (AgentType) is skipped; every other click commits the edit first so the clicked
        /// checkbox shows its new state. Then one action is picked by column: master, activation,
        /// or, when the Windows service is installed, start or stop from the status icon.
        /// ValueChanged runs after any click.
        /// </summary>
        private void dgvAgentDefault_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {

                DataGridView dgv = (DataGridView)sender;
                DataGridViewRow dgvr = dgv.Rows[e.RowIndex];

                if (e.ColumnIndex != 3)
                {
                    dgv.EndEdit();

                    var agent_Key = int.Parse((dgvr.Cells["AgentDevice_Key"]).Value.ToString());

                    if (UserChangeTheMasterDevice(e))
                    {
                        DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex];

                        // When the master checkbox is clicked, the in-memory default flags are
                        // changed here; the database changes only on Save.
                        if (checkCell.Selected)
                        {

                            DataGridViewCheckBoxCell chkIsEtlAgent = (DataGridViewCheckBoxCell)dgvr.Cells[8];

                            // Only the clicked row ends up as master. Every other row is set to
                            // false, and dicAgentVersion is updated by the same row index.
                            foreach (DataGridViewRow dr in dgvAgentDefault.Rows)
                            {
                                if (dr.Index == e.RowIndex)
                                {
                                    dr.Cells["IsDefault"].Value = true;
                                    checkCell.Selected = true;
                                    dicAgentVersion[dr.Index].IsDefault = true;
                                }
                                else
                                {
                                    dr.Cells["IsDefault"].Value = false;
                                    checkCell.Selected = false;
                                    dicAgentVersion[dr.Index].IsDefault = false;
                                }
                            }
                        }
                    }
                    else if (UserChangeActivationState(e))
                    {
                        // FormattedValue is read after EndEdit, so isMarked is the state the user
                        // just set. The steps run in this order: warn about the master, offer a
                        // job transfer, adjust protocols, stamp LastAssign. All of them reach the
                        // database or the user right away, without Save.
                        bool isMarked = (bool)((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).FormattedValue;

                        WarnUserIsDeactivatingMasterDevice(isMarked, agent_Key);

                        AskUserIfChangeTasksToMaster(isMarked, agent_Key);

                        AdjustAgentProtocolsBehavior(isMarked, agent_Key);

                        DSMetaData.UpdateLastAssignDate(agent_Key, isMarked);
                    }
                    else if (Default.DSWinServiceInstalled)
                    {
                        // The status icon works as a toggle: clicking a red (offline) row starts
                        // the service and clicking a green one stops it. These calls take no
                        // device key.
                        if(UserTryToWakeUpAgentService(e, dgvr))
                        {
                            DSWindowsServiceControl.StartWindowsService(false);
                        }
                        else if(UserTryToStopAgentService(e, dgvr))
                        {
                            DSWindowsServiceControl.StopWindowsService();
                        }
                    }

                }

                ValueChanged(sender, e);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(String.Format("DS Error [TBDevices_150,{0}]  Failed when click Agent! \n {1}", 
                    DSToolkitBase.LineNumber(636), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// True when the status icon of a row with IsOnline "0" is clicked.
        /// </summary>
        private bool UserTryToWakeUpAgentService(DataGridViewCellEventArgs e, DataGridViewRow row)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns["ObjectIcon"].Index && row.Cells["IsOnline"].Value.ToString() == "0";
        }

        /// <summary>
        /// True when the status icon of a row with IsOnline "1" is clicked.
        /// </summary>
        private bool UserTryToStopAgentService(DataGridViewCellEventArgs e, DataGridViewRow row)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns["ObjectIcon"].Index && row.Cells["IsOnline"].Value.ToString() == "1";
        }

        private bool UserTryToKillAllETLplusExecutions(DataGridViewCellEventArgs e, DataGridViewRow row)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns["DSIcon"].Index;
        }

        /// <summary>
        /// Columns are found by name, so these checks keep working if the designer changes the
        /// column order.
        /// </summary>
        private bool UserChangeActivationState(DataGridViewCellEventArgs e)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns["LastAssign"].Index;
        }

        private bool UserChangeTheMasterDevice(DataGridViewCellEventArgs e)
        {
            return e.ColumnIndex == this.dgvAgentDefault.Columns["IsDefault"].Index;
        }

        /// <summary>
        /// Only informs the user; the deactivation still goes ahead in the calling handler.
        /// </summary>
        private static void WarnUserIsDeactivatingMasterDevice(bool isMarked, int dsAgentKey)
        {
            if (!isMarked && dsAgentKey == DSUtil.MasterDevicePK)
            {
                MessageBox.Show(
                        @"Deactivating the Master device prevents many tasks from running such as Jobs.", 
                        @"Deactivating Master Device", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// A busy device that is not the master can hand its DataSource and Job rows to the master;
        /// a busy master only gets a notice, and only when local execution is off. AgentInUse runs
        /// its count query again for each condition it is evaluated in.
        /// </summary>
        private void AskUserIfChangeTasksToMaster(bool isMarked, int dsAgentKey)
        {
            if (!isMarked && AgentInUse(dsAgentKey) && dsAgentKey != DSUtil.MasterDevicePK)
            {
                if (MessageBox.Show(
                        @"This Device has some responsabilities, do you want transfer them to Master?", 
                        @"Deactivate busy Device", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    TransferPendingJobsToDefault(dsAgentKey);
                }
            }
            else if (!isMarked && AgentInUse(dsAgentKey) && dsAgentKey == DSUtil.MasterDevicePK && !Default.vEntity_LocalExecution)
            {
                MessageBox.Show(
                        @"The Master device have some tasks running and/or scheduled in this Entity. Set another device to be the master or Enable the Local Execution, in advanced tab settings!", 
                        @"Deactivating busy Master Device", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Activating reschedules the next start of every enabled job of the entity that has a
        /// non-zero AgentDevice_Key, not only this device's jobs. Deactivating deletes this
        /// device's AgentProtocol rows for the entity.
        /// </summary>
        private static void AdjustAgentProtocolsBehavior(bool isMarked, int dsAgentKey)
        {
            Microsoft.Data.SqlClient.SqlParameter[] dbParm =
            {
                new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = dsAgentKey },
            };

            if (isMarked)
            {
                var protocols = MetadataSystemBase.ExecReaderToList<int>(@"SELECT Job_Key FROM [Job] WHERE Entity_Key = @Entity_Key AND AgentDevice_Key <> 0 AND Enabled = 1", MainConnector.MetaDataSystem.ConnectionStrings, FillJobKeyList, dbParm);

                foreach (var jkey in protocols)
                {
                    RefreshControl.JobScheduleNextStart(Default.vEntity_Key, jkey.ToString());
                }
            }
            else
            {
                MainConnector.MetaDataSystem.ExecuteNonQuery(@"DELETE FROM [AgentProtocol] 
									WHERE Entity_Key = @Entity_Key AND AgentDevice_Key = @AgentDevice_Key;"
                , MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);
            }
        }

        /// <summary>
        /// Row mapper for ExecReaderToList: an empty Job_Key gives 0, and a value that fails to
        /// parse is logged and also gives 0.
        /// </summary>
        private static object FillJobKeyList(IDataReader reader)
        {
            int result = 0;

            try
            {
                if (!string.IsNullOrEmpty(reader[@"Job_Key"].ToString()))
                {
                    result = int.Parse(reader[@"Job_Key"].ToString());
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($" [DS ERROR : {DSToolkitBase.LineNumber(722)} ] FillJobKeyList - Critical Error.", ex.Message, DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }

            return result;
        }

        /// <summary>
        /// Acts on the row last hovered, taken from mouseLocation, not on the selected row. The
        /// master (as reported by DSGetAgentMasterKey) cannot be deleted, and a busy device needs
        /// its work moved to the master first. Only this entity's AgentProtocol and
        /// EntityAgentDevice rows are removed, each by a single DELETE TOP statement with no loop,
        /// and both grids are then reloaded.
        /// </summary>
        private void deleteAgentDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (mouseLocation.RowIndex >= 0)
                {
                    int keyOfAgentSelected = Convert.ToInt32(dgvAgentDefault.Rows[mouseLocation.RowIndex].Cells["AgentDevice_Key"].Value);

                    if (MessageBox.Show("Do you want to delete this Device?", "Delete Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        if (DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution) == keyOfAgentSelected)
                        {
                            MessageBox.Show("You can't delete the Master Device! Change another device to Master before delete it.", "Delete Agent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        else if (AgentInUse(keyOfAgentSelected))
                        {
                            if (MessageBox.Show("This Device has some responsabilities, do you want transfer them to Master?", "Delete busy Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                return;
                            }
                            TransferPendingJobsToDefault(keyOfAgentSelected);
                        }

                        var deleteCommand = string.Format(@"
                                        DELETE TOP({0}) 
                                        FROM [AgentProtocol] WITH (ROWLOCK)
                                        WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;

                                        DELETE TOP({1})
                                        FROM [EntityAgentDevice] WITH (ROWLOCK)
                                        WHERE AgentDevice_Key = @AgentDevice_Key AND Entity_Key = @Entity_Key;"
                                        , RefreshControl.SQLBlockSize1K
                                        , RefreshControl.SQLBlockSize1K);
                        Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                        {
                            new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                            new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = keyOfAgentSelected },
                        };

                        MainConnector.MetaDataSystem.ExecuteNonQuery(deleteCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);

                        Default.DSUtilLog(string.Format("{0},\r\nAgent Device delete--> AgentKey: {1}"
                            , DSSecurity.User_UserName
                            , keyOfAgentSelected), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

                        if (IsPelvoTorUser)
                            LoadPelvoTorDevices();
                        LoadClientDevices();
                    }

                    ValueChanged(sender, e);

                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_160,{0}]  Failed when deleting a Agent Device! \n {1}"
                    , DSToolkitBase.LineNumber(782), ex.Message)
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Moves the entity's DataSource and Job rows from the given device to key -1, giving data
        /// sources the device name "Master". The same change is made in Default.dicDataSource, and
        /// the cached device is marked disabled once any data source matched. ExecuteScalar is used
        /// only to run the UPDATE batch.
        /// </summary>
        private void TransferPendingJobsToDefault(int adeviceKey)
        {
            try
            {
                string updateCommand = @"UPDATE [DataSource]  
										SET AgentDevice_Key = @AgentKeyTo, 
										DeviceFullName = @DeviceName
									WHERE DataSource_Key IN (SELECT DataSource_Key
									  FROM [DataSource] WHERE AgentDevice_Key = @AgentKeyFrom AND Entity_key = @Entity_Key);
								  UPDATE [Job] 
										SET AgentDevice_Key = @AgentKeyTo 
											--DeviceName = @DeviceName
									WHERE Job_Key IN (SELECT Job_Key
									  FROM [Job] WHERE AgentDevice_Key = @AgentKeyFrom AND Entity_key = @Entity_Key)";

                Microsoft.Data.SqlClient.SqlParameter[] parms =
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@AgentKeyFrom", SqlDbType.Int) { Value = adeviceKey },
                    new Microsoft.Data.SqlClient.SqlParameter("@AgentKeyTo", SqlDbType.Int) { Value = -1 },
                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                    new Microsoft.Data.SqlClient.SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = "Master" }
                };
                
                MetadataSystemBase.ExecuteScalar(updateCommand, MainConnector.MetaDataSystem.ConnectionStrings, parms);

                foreach (var item in Default.dicDataSource)
                {
                    if (item.Value.vDataSource_AgentDevice_Key == adeviceKey)
                    {
                        item.Value.vDataSource_AgentDevice_Key = -1;
                        item.Value.vDataSource_DeviceFullName = "Master";
                        DSUtil.dicAgentDeviceList[adeviceKey].Enabled = false; ;
                    }
                }

                Default.DSUtilLog(string.Format("{0},\r\nTransfer Pending Jobs To Master --> Agent Key From: {1},\r\nAgent Key To: -1,\r\nDevice Name: Master"
                    , DSSecurity.User_UserName
                    , adeviceKey), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_170,{0}]  Failed when Transfer Pending Jobs To Default! \n {1}", 
                    DSToolkitBase.LineNumber(828), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Adds up the DataSource and Job rows of the entity that use the device; for example 2
        /// data sources and 1 job give 3, which means in use. Any error is logged and reported as
        /// not in use.
        /// </summary>
        private bool AgentInUse(int adeviceKey)
        {
            try
            {
                string checkCommand = @"SELECT (SELECT Count(1) as Total
									FROM [DataSource] D WHERE D.AgentDevice_Key = @AgentDevice_Key AND D.Entity_Key = @Entity_Key) +
									(SELECT Count(1) as Total
									FROM [Job] J WHERE J.AgentDevice_Key = @AgentDevice_Key AND J.Entity_Key = @Entity_Key)";

                Microsoft.Data.SqlClient.SqlParameter[] parms =
                {
                    new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = adeviceKey },
                    new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key }
                };

                int count = MetadataSystemBase.ExecuteScalar(checkCommand, MainConnector.MetaDataSystem.ConnectionStrings, parms);

                return (count > 0);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_180,{0}]  Failed when check if Agent is in use! \n {1}", 
                    DSToolkitBase.LineNumber(850), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }

            return false;
        }

        /// <summary>
        /// Remembers the last cell the mouse entered; the context-menu handlers use its RowIndex.
        /// </summary>
        private void dgvAgentDefault_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            this.mouseLocation = e;
        }

        /// <summary>
        /// Adds a single asterisk to the Save text and marks the Device tab as changed while
        /// HasChanges sees a difference from the recorded values; otherwise the tab is reset to its
        /// initial state.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (HasChanges(this))
            {
                if (!bSave.Text.Contains("*"))
                {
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
        /// Because the checkbox is read-only, the stored value decides the action. 0 creates the
        /// link for this entity at once; 1 removes it after the master and in-use checks. Both
        /// grids are then reloaded and the cached device list is cleared before
        /// Default.ConfigureEnvironmentDevice is called.
        /// </summary>
        private void dgvDSDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex >= 0)
                {
                    DataGridView dgv = (DataGridView)sender;
                    DataGridViewRow dgvr = dgv.Rows[e.RowIndex];

                    if (e.ColumnIndex == this.dgvDSDevices.Columns["DSForClient"].Index)
                    {
                        dgv.EndEdit();
                        DataGridViewCheckBoxCell checkboxChecked = (DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex];

                        int agent_key = Convert.ToInt32(dgvr.Cells["DSAgentDevice_Key"].Value);

                        // The cast to int holds because LoadPelvoTorDevices stores ForClient in an
                        // int column. Unlike DealDSDevicesToEntity, this insert also stamps
                        // LastAssign, so the new link starts out activated.
                        if ((int)checkboxChecked.Value == 0)
                        {
                            var insertSQLCommand = @" IF NOT EXISTS(SELECT AgentDevice_Key 
											   FROM [EntityAgentDevice] WITH (NOLOCK) WHERE Entity_Key = @Entity_Key and AgentDevice_Key = @AgentDevice_Key)
											begin
												INSERT INTO 
													[EntityAgentDevice]
														(IsDefault,Entity_Key,AgentDevice_Key,Token,ExpiresTokenDate,LastRun, LastAssign)
													VALUES
														(0, @Entity_Key ,@AgentDevice_Key ,@Token ,GETDATE()+1 ,GETDATE(),GETDATE());
											end";

                            Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                            {
								new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agent_key },
								new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
								new Microsoft.Data.SqlClient.SqlParameter("@Token", SqlDbType.VarChar, 200) { Value = Guid.NewGuid().ToString() },
							};

                            MainConnector.MetaDataSystem.ExecuteNonQuery(insertSQLCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);
                        }
                        else
                        {
                            // The master key here is DSUtil.MasterDevicePK, the value bSave_Click
                            // and Agent_Installation_Update keep up to date.
                            if (agent_key == DSUtil.MasterDevicePK)
                            {
                                MessageBox.Show("You can't disable this PelvoTor device, it's the Master Device! Change another device to master before disabled it.", "Disable DS Agent", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                ((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).Value = "1"; //Mark as is
                                return;
                            }
                            else if (AgentInUse(agent_key))
                            {
                                if (MessageBox.Show("This Device has some responsabilities, do you want transfer them to Master?", "Disable Agent", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                {
                                    ((DataGridViewCheckBoxCell)dgvr.Cells[e.ColumnIndex]).Value = "1"; //Mark as is
                                    return;
                                }
                                TransferPendingJobsToDefault(agent_key);
                            }

                            // Deletes in blocks of SQLBlockSize1K rows, each block in its own
                            // transaction, until a pass removes nothing. If the block size were
                            // 1000, 2500 matching rows would go as 1000, 1000, 500, then a pass of
                            // 0 that breaks the loop.
                            var deleteSQLCommand = $@" 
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

                            Microsoft.Data.SqlClient.SqlParameter[] dbParm =
                            {
								new Microsoft.Data.SqlClient.SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agent_key },
								new Microsoft.Data.SqlClient.SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
							};

                            MainConnector.MetaDataSystem.ExecuteNonQuery(deleteSQLCommand, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, dbParm);
                        }
                    }

                    // ValueChanged runs before the reloads, so the comparison sees the grid as it
                    // stood after the click.
                    ValueChanged(sender, e);
                    LoadPelvoTorDevices();
                    LoadClientDevices();
                    DSUtil.dicAgentDeviceList.Clear();
                    Default.ConfigureEnvironmentDevice();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [TBDevices_190,{0}]  Failed when click Agent Default grid! \n {1}", 
                    DSToolkitBase.LineNumber(972), ex.Message), 
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }

        }

        /// <summary>
        /// Shows the hovered row's versions as "ETL / service", with the ETL version padded to 12
        /// characters, so "1.2.3" gets seven leading spaces. Column 2 (the master checkbox) and
        /// non-row areas hide the tooltip. The tooltip's x offset is 764 when the control three
        /// parents up sits at an x below 80, and -170 otherwise.
        /// </summary>
        private void dgvAgentDefault_MouseMove(object sender, MouseEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            Point mpoint = e.Location;
            var hittest = dgv.HitTest(mpoint.X, mpoint.Y);

            if (hittest.RowIndex >= 0 && hittest.ColumnIndex != 2)
            {
                int agentnode = Convert.ToInt32(dgv.Rows[hittest.RowIndex].Cells["AgentDevice_Key"].Value);



                var el = Parent.Parent.Parent;
                int lx = el.Location.X < 80 ? 764 : -170;
                string msg = dicAgentVersion[hittest.RowIndex].ETLVersion.PadLeft(12) + " / " + dicAgentVersion[hittest.RowIndex].ServiceVersion;

                this.toolTipVersion.Show(msg, this, lx, mpoint.Y);
            }
            else
            {
                this.toolTipVersion.Hide(this);
            }

        }

        /// <summary>
        /// Asks before sending the "-k" command. The local path is chosen when the environment
        /// device is here, checked with EnvrmDeviceKey rather than the selected key; otherwise the
        /// command goes through DSSocket with the selected device's key.
        /// </summary>
        private void KillAlltoolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                int row = this.mouseLocation.RowIndex;

                if (row >= 0)
                {
                    int keyOfAgentSelected = Convert.ToInt32(dgvAgentDefault.Rows[row].Cells["AgentDevice_Key"].Value);

                    if (MessageBox.Show("Do you want to kill all instances executing in the selected device?", "Kill All ETL+", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        if (Default.IsDeviceHere(DSConstantArea.EnvrmDeviceKey, Default.vEntity_LocalExecution))
                        {
                            DSWinOperatingSystem.StartDsInstance("-k", "", "");
                        }
                        else
                        {
                            DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, false, 1, 0, 9, 0, 16, 0, keyOfAgentSelected, "", "-k", "", "");
                        }
                    }

                    ValueChanged(sender, e);

                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format(@"DS Error [TBDevices_169,{0}]  Failed when send kill command -  {1}"
                    , DSToolkitBase.LineNumber(1030), ex.Message)
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// The whole menu is enabled only when the hovered row's DSIcon is the 1x1 bitmap, which
        /// GetImageForDSDevice gives to type 'C' devices. If the cell holds no bitmap, the menu's
        /// previous Enabled state is kept. The update item is shown only when UIADM_on is set.
        /// </summary>
        private void cmsAgentDefault_Opening(object sender, CancelEventArgs e)
        {
            if (dgvAgentDefault.CurrentCell != null && this.mouseLocation != null && this.mouseLocation.RowIndex >= 0)
            {
                int row = this.mouseLocation.RowIndex;
                int col = this.dgvAgentDefault.Columns["DSIcon"].Index;

                var bmp = this.dgvAgentDefault.Rows[row].Cells[col].Value as Bitmap;

                if (bmp != null)
                {
                    this.cmsAgentDefault.Enabled = bmp.Width == 1 && bmp.Height == 1;
                }
            }
            this.updateThisDeviceToolStripMenuItem.Visible = DSConstantArea.UIADM_on;
        }

        /// <summary>
        /// Same flow as the kill command but sends "-u" with a different protocol code, again
        /// choosing the local path from EnvrmDeviceKey.
        /// </summary>
        private void updateThisDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                int row = this.mouseLocation.RowIndex;

                if (row >= 0)
                {
                    int keyOfAgentSelected = Convert.ToInt32(dgvAgentDefault.Rows[row].Cells["AgentDevice_Key"].Value);

                    if (MessageBox.Show("Do you want to update to the latest version of ETL+ and the Agent Service on the selected device?", "Update Version", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        if (Default.IsDeviceHere(DSConstantArea.EnvrmDeviceKey, Default.vEntity_LocalExecution))
                        {
                            DSWinOperatingSystem.StartDsInstance("-u", "", "");
                        }
                        else
                        {
                            DSSocket.StartProtocol(DSInstanceControl.DSProcessRunID, false, 1, 0, 9, 0, 15, 0, keyOfAgentSelected, "", "-u", "", "");
                        }
                    }

                    ValueChanged(sender, e);

                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format(@"DS Error [TBDevices_169,{0}]  Failed when send kill command -  {1}"
                    , DSToolkitBase.LineNumber(1086), ex.Message)
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false);
            }
        }
        #endregion
    }
}
