/*
 * Lets the user assign each enabled data source of the current entity to an agent device (or to
 * "Master") in a grid, then writes those choices back to the DataSource table. The constructor
 * builds the designer controls and loads the grid from a SQL query, adding a combo column whose
 * items are "Master" plus the enabled devices. A snapshot of the loaded values is kept so that
 * edits mark the Save button with "*" and set the tab's change flag. Saving writes every row to
 * the database and to the in-memory data source dictionary, then reloads the grid and takes a new
 * snapshot.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using Microsoft.Data.SqlClient;

namespace EvveRo.CustomControls
{
    public partial class TBAgentControl : TabBase
    {
        /// <summary>
        /// Suffix appended to the alias of the device whose key equals
        /// DSConstantArea.EnvrmDeviceKey, so with alias "Laptop" the combo shows "Laptop (This
        /// device)".
        /// </summary>
        public static readonly string THIS_DEVICE = "(This device)";

	    public TBAgentControl()
        {
            LoadDataSources();
        }

        /// <summary>
        /// InitializeComponent must run before the grid is filled, because dgvAgents and its
        /// designer columns only exist after it. Any failure, including one from building the
        /// controls, is shown in a message box and not rethrown. The control may then be only
        /// partly built.
        /// </summary>
        public void LoadDataSources()
        {
            try
            {
                InitializeComponent();
                LoadDgvAgentsByDatasources();
                // The snapshot is taken after the grid is bound, so HasChanges compares later
                // edits against the loaded values rather than an empty grid.
                SaveInitialValues(this);
                Default.dicTabSettingsChange[TabSettings.DataSource] = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"[DS ERROR: Agent 2,{DSToolkitBase.LineNumber()}] - Failed when load tab Grids! \n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reloads the grid after a save without rebuilding the device combo column that
        /// LoadDgvAgentsByDatasources added; device keys are turned into names through
        /// Devices(dgvAgents) instead of a freshly built list.
        /// </summary>
        private void RefreshDgvAgentsByDatasources()
        {
            // COALESCE turns a data source with no agent device into -1, the key that the device
            // list gives to "Master".
            string sql = @"SELECT DISTINCT
									DataSource_Key, Name as DataSource, TypeID, COALESCE(AgentDevice_Key,-1) AgentDevice_Key 
							  FROM 
							  DataSource 
							  WHERE 
									Entity_Key = @Entity_Key AND Enabled = 1";

            DataTable dt = new DataTable();
            dt.Columns.Add("DataSource_Key", typeof(int));
            dt.Columns.Add("DataSource", typeof(string));
            dt.Columns.Add("TypeID", typeof(string));
            // Typed as string, not int, so the column can hold the device name that replaces the
            // key after the query.
            dt.Columns.Add("AgentDevice_Key", typeof(string));
            dt.Columns.Add("ObjectIcon", typeof(Bitmap));

            try
            {
                using (SqlConnection connection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();

                    using (SqlCommand cmdText = new SqlCommand(sql, connection))
                    {
                        cmdText.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                        using (SqlDataReader rs = cmdText.ExecuteReader())
                        {
                            while (rs.Read())
                            {
                                // Four values fill the first four columns; ObjectIcon stays null
                                // until the table is bound and the icons are set below.
                                dt.Rows.Add(
                                    rs["DataSource_Key"],
                                    rs["DataSource"].ToString().Trim(),
                                    rs["TypeID"],
                                    rs["AgentDevice_Key"].ToString().Trim()
                                );
                            }
                        }
                    }
                }

                foreach (DataRow r in dt.Rows)
                    r["AgentDevice_Key"] = DeviceAlias(Devices(dgvAgents), r["AgentDevice_Key"]);
                dgvAgents.DataSource = dt;

                // The Bitmap column of the table appears in the grid as an image column;
                // DisplayIndex 0 puts the icon first and the narrow width fits a 16x16 image.
                dgvAgents.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgents.Columns["ObjectIcon"].Width = 18;
                dgvAgents.Columns["ObjectIcon"].HeaderText = null;

                foreach (DataRow row in dt.Rows)
                {
                    // TypeID is stored as text, so it is parsed back to an int; a value that is
                    // not a number throws here and the exception is rethrown to the caller.
                    row["ObjectIcon"] = GetImageFromResource(int.Parse(row["TypeID"].ToString()));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        private void LoadDgvAgentsByDatasources()
        {
            // When no agent devices are known yet, ThisDeviceWork is called before the combo list
            // below is built from DSUtil.dicAgentDeviceList.
            if (DSUtil.dicAgentDeviceList.Count == 0)
            {
                DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
            }
            // Clearing the binding first drops any table bound earlier before the columns are set
            // up again.
            dgvAgents.DataSource = null;
            dgvAgents.Refresh();


            // Same query as in RefreshDgvAgentsByDatasources, so both paths load identical rows
            // and apply the same -1 rule for "Master".
            string sql = @"SELECT DISTINCT
									DataSource_Key, Name as DataSource, TypeID, COALESCE(AgentDevice_Key,-1)  as AgentDevice_Key
							  FROM 
							  DataSource 
							  WHERE 
									Entity_Key = @Entity_Key AND Enabled = 1";

            DataTable dt = new DataTable();
            dt.Columns.Add("DataSource_Key", typeof(int));
            dt.Columns.Add("DataSource", typeof(string));
            dt.Columns.Add("TypeID", typeof(string));
            dt.Columns.Add("AgentDevice_Key", typeof(string));
            dt.Columns.Add("ObjectIcon", typeof(Bitmap));

            try
            {
                using (SqlConnection connection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    connection.Open();

                    using (SqlCommand cmdText = new SqlCommand(sql, connection))
                    {
                        cmdText.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                        using (SqlDataReader rs = cmdText.ExecuteReader())
                        {
                            while (rs.Read())
                            {
                                dt.Rows.Add(
                                    rs["DataSource_Key"],
                                    rs["DataSource"].ToString().Trim(),
                                    rs["TypeID"],
                                    rs["AgentDevice_Key"].ToString().Trim()
                                );
                            }
                        }
                    }
                }

                dgvAgents.VirtualMode = true;

                // Items for the device combo: Alias is both what is shown and what the cell
                // stores, while AgentDevice_Key keeps the numeric key for each name.
                var dtAgentList = new DataTable();
                dtAgentList.Columns.Add("Alias", typeof(string));
                dtAgentList.Columns.Add("AgentDevice_Key", typeof(int));
                // "Master" always comes first with key -1, matching the COALESCE default in the
                // query.
                dtAgentList.Rows.Add("Master", -1);

                // Only enabled devices are offered; a data source assigned to a disabled device
                // has no matching item in this list.
                foreach (var device in DSUtil.dicAgentDeviceList.Where(v => v.Value.Enabled))
                {
                    if (device.Value.AgentDevice_Key == DSConstantArea.EnvrmDeviceKey)
                    {
                        dtAgentList.Rows.Add(device.Value.Alias + " " + THIS_DEVICE, device.Key);
                    }
                    else
                    {
                        dtAgentList.Rows.Add(device.Value.Alias, device.Key);
                    }
                }
                
                // Under Mono the combo cell keeps the text it shows as its value: the grid holds the
                // device's name, and bSave_Click turns it back into the key through this list.
                foreach (DataRow r in dt.Rows)
                    r["AgentDevice_Key"] = DeviceAlias(dtAgentList, r["AgentDevice_Key"]);
                // The column is added before the table is bound, and its name and DataPropertyName
                // both match the table's AgentDevice_Key column, so the device names fill this
                // combo. MaxDropDownItems limits the open list to three visible entries.
                DataGridViewComboBoxColumn commboBox = new DataGridViewComboBoxColumn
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
                    DataSource = dtAgentList
                };
                dgvAgents.Columns.Add(commboBox);
                dgvAgents.DataSource = dt;

                // DataSource and device columns share whatever width is left after the fixed-width
                // columns.
                dgvAgents.Columns["DataSource"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvAgents.Columns["AgentDevice_Key"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvAgents.Columns["DataSource"].DataPropertyName = "DataSource";
                dgvAgents.Columns["AgentDevice_Key"].DataPropertyName = "AgentDevice_Key";
                // TypeID is only needed to choose the icon and DataSource_Key only to find the row
                // when saving, so both are hidden.
                dgvAgents.Columns["TypeID"].Visible = false;
                dgvAgents.Columns["DataSource_Key"].Visible = false;


                dgvAgents.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgents.Columns["ObjectIcon"].Width = 18;
                dgvAgents.Columns["ObjectIcon"].HeaderText = null;

                foreach (DataRow row in dt.Rows)
                {
                    row["ObjectIcon"] = GetImageFromResource(int.Parse(row["TypeID"].ToString()));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Each check compares the whole Context value, so a box appears only when the context is
        /// exactly that single value.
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

            // Only a ConstraintException is marked on the row and cell and has ThrowException set
            // to false explicitly.
            if ((e.Exception) is ConstraintException)
            {
                DataGridView view = (DataGridView)sender;
                view.Rows[e.RowIndex].ErrorText = "an error";
                view.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = "an error";

                e.ThrowException = false;
            }
        }

        /// <summary>
        /// Maps a data source type number to its 16x16 icon; a number that matches none of the
        /// cases returns null and the icon cell stays empty.
        /// </summary>
        private Image GetImageFromResource(int typeId)
        {
            Bitmap img = null;
            switch ((DataSource_Type)typeId)
            {
                case DataSource_Type.ORACLE:
                    img = Resources.Oracle16x16;
                    break;
                case DataSource_Type.POSTGRES:
                    img = Resources.Postgres16x16;
                    break;
                case DataSource_Type.MYSQL:
                    img = Resources.MySQL16x16;
                    break;
                case DataSource_Type.MSSQL:
                    img = Resources.SQL_16x16;
                    break;
                case DataSource_Type.ODBC:
                    img = Resources.ODBC_16x16;
                    break;
                case DataSource_Type.ODATA:
                    img = Resources.OData_16x16;
                    break;
                case DataSource_Type.EXCEL:
                    img = Resources.Excel_16x16;
                    break;
                case DataSource_Type.CSV:
                    img = Resources.CSV_16x16;
                    break;
                case DataSource_Type.ACCESS:
                    img = Resources.MsAccess_16x16;
                    break;
                case DataSource_Type.GSHEET:
                    img = Resources.GoogleSheet_16x16;
                    break;
                case DataSource_Type.CLICKUP:
                    img = Resources.Clickup_16x16;
                    break;
                // Extract_API sources have no icon of their own and get the help2 image.
                case DataSource_Type.Extract_API:
                    img = Resources.help2;
                    break;
                case DataSource_Type.MARIADB:
                    img = Resources.MariaDB16x16;
                    break;
                case DataSource_Type.SQLITE:
                    img = Resources.SQLite16x16;
                    break;
            }
            return img;
        }

        /// <summary>
        /// The watchdog is switched off for the whole save and switched back on both after success
        /// and in the catch block.
        /// </summary>
        private void bSave_Click(object sender, EventArgs e)
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                // Every row is written whether or not it was edited. If a row fails, the rows
                // handled before it stay saved and the rest are skipped.
                foreach (DataGridViewRow row in dgvAgents.Rows)
                {
                    int dsKey = Convert.ToInt32(row.Cells["DataSource_Key"].Value.ToString());
                    // Translates the combo cell's device name back into its numeric key; -1 means
                    // "Master" and gets that literal full name instead of a DSWSFullName lookup.
                    int dsAgentKey = DeviceKey(Devices(dgvAgents), row.Cells["AgentDevice_Key"].Value);
                    string dsDeviceFullName = dsAgentKey == -1 ? "Master" : DSUtil.DSWSFullName(dsAgentKey);

                    // The in-memory entry is updated before the database row; a DataSource_Key
                    // missing from Default.dicDataSource throws here and lands in the catch.
                    Default.dicDataSource[dsKey].IsDeviceHere = Default.IsDeviceHere(dsAgentKey, true);
                    Default.dicDataSource[dsKey].vDataSource_DeviceFullName = dsDeviceFullName;
                    Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key = dsAgentKey;

                    string sqlUpdateDataSourceDevice = "UPDATE [DataSource]  SET AgentDevice_Key = @dsAgentKey, DeviceFullName = @DeviceFullName WHERE DataSource_Key = @dsKey";

                    SqlParameter[] parameters_new = new[] {
                            new SqlParameter("@dsAgentKey", System.Data.SqlDbType.Int) { Value = dsAgentKey},
                            new SqlParameter("@dsKey", System.Data.SqlDbType.Int) {Value = dsKey},
                            new SqlParameter("@DeviceFullName", System.Data.SqlDbType.NVarChar, 50) { Value = dsDeviceFullName }
                    };
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sqlUpdateDataSourceDevice, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, parameters_new);
                    Default.DSUtilLog($"{DSSecurity.User_UserName},\r\nUpdate Datasource set Agent Device --> AgentKey: {dsAgentKey},\r\nEntity Key: {Default.vEntity_Key},\r\nDataSource Key: {dsKey},\r\nDeviceFullName: {dsDeviceFullName}", "", DSConstantArea.ETLExecutableName);

                    DSMetaData.UpdateLastAssignDate(dsAgentKey);
                }

                // After all rows are stored, WritingDeviceName is cleared and ThisDeviceWork is
                // run again before the grid reloads.
                DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName = "";
                DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();

                // The grid is reloaded before the new snapshot is taken, so the snapshot matches
                // what the database now holds.
                RefreshDgvAgentsByDatasources();

                ResetToInitialState(bSave, TabSettings.DataSource);
                SaveInitialValues(this);

                DSTimers.AsyncUICntrlUserWatchDog_On();

            }
            catch (Exception ex)
            {
                MessageBox.Show($"[DS ERROR: Agent 1,{DSToolkitBase.LineNumber()}] - Failed when save tab Agent Devices! \n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// Marks the Save button with a single "*" and sets the tab's change flag the first time a
        /// difference from the snapshot appears. When the values match the snapshot again,
        /// ResetToInitialState is called.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (HasChanges(this))
            {
                if (!bSave.Text.Contains("*"))
                {
                    bSave.Text += "*";
                    Default.dicTabSettingsChange[TabSettings.DataSource] = true;
                }
            }
            else
                ResetToInitialState(bSave, TabSettings.DataSource);
        }

        private void dgvAgents_CellValueChanged(object sender, DataGridViewCellEventArgs e) => ValueChanged(sender, e);

        /// <summary>
        /// Sets every row to -1, the key "Master" has in the device list; each assignment raises
        /// CellValueChanged, so the Save button gets its "*", but nothing is stored until Save is
        /// clicked.
        /// </summary>
        private void bResetMaster_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dgvAgents.Rows)
                row.Cells["AgentDevice_Key"].Value = -1;
        }
    }
}
