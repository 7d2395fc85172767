/*
 * Lists the current entity's enabled jobs in a grid whose combo column picks the agent device for
 * each job, and writes the chosen device back to the Job and AgentProtocol tables.
 * LoadDgvAgentsByJobs builds the grid and adds the device combo column. RefreshDgvAgentsByJobs
 * reloads the rows after a save and relies on that column already being present. Device keys read
 * from the database are turned into display names with DeviceAlias, and bSave_Click turns them
 * back into keys with DeviceKey. Unsaved edits are marked by an asterisk on the Save button and by
 * the TabSettings.Job flag in Default.dicTabSettingsChange.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

using System.Runtime.Remoting.Contexts;
using EvveRo.RENBELIX;

using ds.tools.lib;



namespace EvveRo.CustomControls
{
    public partial class TBJobs : TabBase
    {
        /// <summary>
        /// Constructing the tab loads the grid at once; a failure is reported in a message box
        /// instead of escaping the constructor.
        /// </summary>
        public TBJobs()
        {
            LoadJobs();

        }

		/// <summary>
		/// Suffix added to the alias of the device that Default.IsDeviceHere reports as local, so
		/// the user can tell it apart in the device list.
		/// </summary>
		public static readonly string THIS_DEVICE = "(This device)";



		/// <summary>
		/// InitializeComponent runs inside the try, so a failure while building the controls, as
		/// well as while loading data, is shown as a message box. SaveInitialValues runs after the
		/// grid is filled, so its baseline includes the loaded device names, and the Job change
		/// flag is cleared last.
		/// </summary>
		public void LoadJobs()
        {
            try
            {
                InitializeComponent();
                LoadDgvAgentsByJobs();
                SaveInitialValues(this);
                Default.dicTabSettingsChange[TabSettings.Job] = false;
            }
            catch (Exception ex)
            {

                MessageBox.Show($"[DS ERROR: Agent 1,{DSC.DSToolkitBase.LineNumber()}] - Failed when load tab Jobs! \n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Reloads the rows after a save without touching the columns; it needs the combo column
        /// that LoadDgvAgentsByJobs added, since the alias lookup is done against Devices(dgvJobs).
        /// </summary>
        private void RefreshDgvAgentsByJobs()
        {
            // Unlike the query in LoadDgvAgentsByJobs, positive device keys are kept as they are;
            // only a NULL device becomes -1.
            string sql = @"SELECT DISTINCT
								Job_Key, Name_Job as Job, 
								COALESCE(j.AgentDevice_Key,-1) as AgentDevice_Key
							FROM 
								[Job] j 
							WHERE 
								j.Entity_Key = @Entity_Key AND j.[Enabled] = 1";

            DataTable dt = new DataTable();
            dt.Columns.Add("Job_Key", typeof(int));
            dt.Columns.Add("Job", typeof(string));
            // The device column is typed as string because each key is later overwritten with the
            // device's display text.
            dt.Columns.Add("AgentDevice_Key", typeof(string));


            try
            {
                using (SqlConnection connection = new SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    // An empty entity key is sent as -1; a value that is not an integer makes
                    // int.Parse throw, and that exception goes to the caller's handler.
                    command.Parameters.Add(new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vEntity_Key)? -1  : int.Parse(Default.vEntity_Key)});
                    SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        dt.Rows.Add(new object[] { dataReader["Job_Key"], dataReader["Job"].ToString().Trim(), dataReader["AgentDevice_Key"].ToString().Trim() });
                    }
                    
                }

                // Each key is swapped for the matching device name so it matches the combo
                // column's values, which are aliases.
                foreach (DataRow r in dt.Rows)
                    r["AgentDevice_Key"] = DeviceAlias(Devices(dgvJobs), r["AgentDevice_Key"]);
                dgvJobs.DataSource = dt;


            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        private void LoadDgvAgentsByJobs()
        {
            // The device dictionary is filled only when it is empty; later loads reuse whatever it
            // already holds.
            if (DSUtil.dicAgentDeviceList.Count == 0)
            {
                Default.GetAgentDevice();
            }


            // Clearing the data source drops the previously bound rows before the new table is
            // bound.
            dgvJobs.DataSource = null;
            dgvJobs.Refresh();


            // Any positive device key, and a NULL one, is shown as -1, while 0 and negative keys
            // pass through: 7 becomes -1, NULL becomes -1, and 0 stays 0.
            string sql = @"SELECT DISTINCT
								Job_Key, Name_Job as Job, 
								AgentDevice_Key = CASE 
											WHEN COALESCE(j.AgentDevice_Key,-1) > 0 THEN -1 
											ELSE COALESCE(j.AgentDevice_Key,-1)
											END
							FROM 
								[Job] j 
							WHERE 
								j.Entity_Key = @Entity_Key AND j.[Enabled] = 1";
            DataTable dt = new DataTable();
            dt.Columns.Add("Job_Key", typeof(int));
            dt.Columns.Add("Job", typeof(string));
            dt.Columns.Add("AgentDevice_Key", typeof(string));


            try
            {
                using (SqlConnection connection = new SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    command.Parameters.Add(new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vEntity_Key)? -1  : int.Parse(Default.vEntity_Key)});
                    SqlDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {

                        dt.Rows.Add(new object[] { dataReader["Job_Key"], dataReader["Job"].ToString().Trim(), dataReader["AgentDevice_Key"].ToString().Trim() });
                    }
                }

                // dt2 is the combo column's list: one row per device with a key of 0 or below,
                // plus a Command Line entry with key 0.
                DataTable dt2 = new DataTable();
                dt2.Columns.Add("Alias", typeof(string));
                dt2.Columns.Add("AgentDevice_Key", typeof(int));

                // The Command Line row is created here but is added to dt2 only after the loop.
                var newRow = dt2.NewRow();
                newRow.ItemArray = new object[] { "Command Line", 0 };

                foreach (KeyValuePair<int, DSAgentDevice> ag in DSUtil.dicAgentDeviceList)
                {
                    // Devices with a positive key are left out of the list, matching the query
                    // that shows every positive key as -1.
                    if (ag.Key > 0)
                        continue;

                    // The local device's alias gets THIS_DEVICE appended.
                    if (Default.IsDeviceHere(ag.Value.AgentDevice_Key, true))
                        dt2.Rows.Add(new object[] { ag.Value.Alias + " " + THIS_DEVICE, ag.Key });
                    else dt2.Rows.Add(new object[] { ag.Value.Alias, ag.Key });

                }

                // InsertAt puts Command Line second, after the first device; if dt2 is empty, a
                // position past the end simply appends the row.
                dt2.Rows.InsertAt(newRow, 1);


                // ValueMember and DisplayMember are both Alias, so a cell's value is the visible
                // name, not the key; MaxDropDownItems shows at most three entries in the open
                // list.
                DataGridViewComboBoxColumn comboBoxCol = new DataGridViewComboBoxColumn()
                {
                    DataPropertyName = "AgentDevice_Key",
                    ValueMember = "Alias",
                    DisplayMember = "Alias",
                    HeaderText = "Device Name",
                    Name = "AgentDevice_Key",
                    DropDownWidth = 160,
                    Width = 190,
                    MaxDropDownItems = 3,
                    FlatStyle = FlatStyle.Flat,
                    DataSource = dt2
                };

                // The column is added before the table is bound, and its name and DataPropertyName
                // match the table's AgentDevice_Key column, so that column binds to it.
                dgvJobs.Columns.Add(comboBoxCol);
                // Under Mono the combo cell keeps the text it shows as its value: the grid holds the
                // device's name, and bSave_Click turns it back into the key through dt2.
                foreach (DataRow r in dt.Rows)
                    r["AgentDevice_Key"] = DeviceAlias(Devices(dgvJobs), r["AgentDevice_Key"]);


                dgvJobs.DataSource = dt;

                // Both visible columns share the spare width.
                dgvJobs.Columns["Job"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvJobs.Columns["AgentDevice_Key"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dgvJobs.Columns["Job"].DataPropertyName = "Job";
                dgvJobs.Columns["AgentDevice_Key"].DataPropertyName = "AgentDevice_Key";
                dgvJobs.Columns["Job_Key"].Visible = false;

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Context is a flags value, so each == test matches only when that single flag is set
        /// alone; a combined context shows none of these boxes.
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



            // For a ConstraintException, the row and cell get error text and ThrowException is
            // cleared, so the grid does not raise it; other exceptions keep the default handling.
            if ((e.Exception) is ConstraintException)
            {
                DataGridView view = (DataGridView)sender;
                view.Rows[e.RowIndex].ErrorText = "an error";
                view.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = "an error";


                e.ThrowException = false;
            }
        }


        /// <summary>
        /// Saves every grid row, not only the edited ones. An exception on any row stops the loop
        /// and is shown in a message box, after the earlier rows have already been sent.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The user watchdog timer is switched off for the save and switched back on at the
                // end of the try.
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                foreach (DataGridViewRow row in dgvJobs.Rows)
                {
                    // The user cannot add rows (AllowUserToAddRows is false), so every row carries
                    // a Job_Key from the query.
                    int Job_Key = Convert.ToInt32(row.Cells["Job_Key"].Value.ToString());

                    // DeviceKey maps the cell's alias text back to a key, using the same device
                    // list that the alias came from.
                    int AgentDevice_Key = DeviceKey(Devices(dgvJobs), row.Cells["AgentDevice_Key"].Value);
                    // Key -1 is stored with the name "Master"; any other key takes its full name
                    // from DSUtil.DSAgentFullName.
                    string DeviceName = AgentDevice_Key == -1 ? "Master" : DSUtil.DSAgentFullName(AgentDevice_Key);


                    string sqlAgentsByJob = @$"
						UPDATE [Job] 
                              SET AgentDevice_Key = @AgentDevice_Key, 
                                DeviceName = @DeviceFullName 
                            WHERE [Entity_Key] = @Entity_Key And Job_Key = @Job_Key";

                    // All values go in as parameters; the entity key follows the same rule as the
                    // queries, where empty means -1.
                    SqlParameter[] parameters_sqlAgentsByJob = {
                                                new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200){Value = DeviceName},
                                                new SqlParameter("@AgentDevice_Key", SqlDbType.Int){Value = AgentDevice_Key},
                                                new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vEntity_Key)? -1  : int.Parse(Default.vEntity_Key)},
                                                new SqlParameter("@Job_Key", SqlDbType.Int){Value = Job_Key}
                                                        };

                    DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sqlAgentsByJob, DSConstantArea.DefaultCommandTimeout, true, true, parameters_sqlAgentsByJob);
                    

                    Default.DSUtilLog($"{DSC.DSSecurity.User_UserName},\r\nUpdate Job set Agent Device --> AgentKey: {AgentDevice_Key},\r\nEntity Key: {Default.vEntity_Key},\r\nJob: {Job_Key},\r\nDeviceFullName: {DeviceName}",
                                               "", Default.gAppCnstETLProdNam, 100, true,
                                               DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);




                    // Runs after this row's Job update. It moves this job's AgentProtocol rows
                    // to this row's device.
                    int MasterAgentKey = DSUtil.MasterDevicePK;

                    // Skipped when the chosen key equals DSUtil.MasterDevicePK, which leaves the
                    // AgentProtocol rows as they are.
                    if (AgentDevice_Key != MasterAgentKey)
                    {

                        // ROWLOCK and UPDLOCK ask SQL Server to lock by row and to hold update
                        // locks while the statement runs.
                        string sqlAgentsByJob2 = @$"
						UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK)
                            SET AgentDevice_Key = @AgentDevice_Key, 
                                DeviceName = @DeviceFullName  
							 From [AgentProtocol] WHERE [Entity_Key] = @Entity_Key And Job_Key = @Job_Key";

                        SqlParameter[] parameters_sqlAgentsByJob2 = {
                                                new SqlParameter("@DeviceFullName", SqlDbType.NVarChar, 200){Value = DeviceName},
                                                new SqlParameter("@AgentDevice_Key", SqlDbType.Int){Value = AgentDevice_Key},
                                                new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vEntity_Key)? -1  : int.Parse(Default.vEntity_Key)},
                                                new SqlParameter("@Job_Key", SqlDbType.Int){Value = Job_Key}
                                                                         };

                        DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sqlAgentsByJob2, DSConstantArea.DefaultCommandTimeout, true, true, parameters_sqlAgentsByJob2);

                        Default.DSUtilLog($"{DSC.DSSecurity.User_UserName},\r\nUpdate Agent Key where Job set to Master (Job) --> AgentKey: {AgentDevice_Key},\r\nEntity Key: {Default.vEntity_Key}",
                                    "", Default.gAppCnstETLProdNam, 100, true,
                                    DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

                    }

                    // Runs for every row, including rows whose device did not change.
                    DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(AgentDevice_Key,true);
                }


                // The device list is reloaded only when it is empty, before the refresh needs it
                // for the alias lookup.
                if (DSUtil.dicAgentDeviceList.Count == 0)
                {
                    Default.GetAgentDevice();
                }

                // After the refresh, ResetToInitialState and then SaveInitialValues run, so the
                // new baseline is taken from the reloaded grid.
                RefreshDgvAgentsByJobs();
                ResetToInitialState(this.bSave, TabSettings.Job);
                SaveInitialValues(this);
               
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }


            catch (Exception ex)
            {

                MessageBox.Show($"[DS ERROR: Agent 2,{DSC.DSToolkitBase.LineNumber()}] - Failed when save tab Agent Devices! \n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// On the first detected change, one asterisk is added to Save and the Job flag is set; the
        /// Contains check stops later edits from adding more. When HasChanges finds no difference,
        /// ResetToInitialState runs instead.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (HasChanges(this))
            {
                if (!bSave.Text.Contains("*"))
                {
                    bSave.Text = bSave.Text + "*";
                    Default.dicTabSettingsChange[TabSettings.Job] = true;
                }


            }
            else
            {
                ResetToInitialState(bSave, TabSettings.Job);
            }

        }

        /// <summary>
        /// Every cell value change goes through the shared ValueChanged check.
        /// </summary>
        private void dgvJobs_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            ValueChanged(sender, e);
        }
    }

}
