/*
 * Shows every enabled data source of the current entity in a grid, each with a type icon and a
 * device combo column, and lets the user choose which agent device runs it. The constructor fills
 * the grid through LoadDataSources and records a baseline with SaveInitialValues. Edits go through
 * dgvAgents_CellValueChanged into ValueChanged, which marks the Save button and the DataSource
 * settings flag. bSave_Click writes every row's device choice to the DataSource table and to
 * Default.dicDataSource. It then reloads the rows with RefreshDgvAgentsByDatasources and takes a
 * new baseline, while the device list comes from the shared DSUtil.dicAgentDeviceList.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using ds.tools.lib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    /// <summary>
    /// Object to show datasource devices. 
    /// </summary>
    public partial class TBAgentControl : TabBase
    {
        /// <summary>
        /// Suffix added to the alias of the local device in the device combo column, so that device
        /// stands out from the rest.
        /// </summary>
        public static readonly string THIS_DEVICE = "(This device)";

        /// <summary>
        /// InitializeComponent is not called here. LoadDataSources runs it first inside its try
        /// block, so a designer failure is also shown in the message box instead of leaving the
        /// constructor as an exception.
        /// </summary>
        public TBAgentControl()
        {
            LoadDataSources();
        }

        public void LoadDataSources()
        {
            try
            {
                InitializeComponent();
                LoadDgvAgentsByDatasources();
                // The baseline is taken after the grid is filled, so HasChanges compares later
                // edits against the loaded rows rather than an empty grid.
                SaveInitialValues(this);
                // A freshly loaded tab starts with no pending change recorded for the DataSource
                // settings entry.
                Default.dicTabSettingsChange[TabSettings.DataSource] = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR: Agent 2,{0}] - Failed when load tab Grids! \n{1}", DSToolkitBase.LineNumber(), ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Rebinds the grid to a fresh read of the entity's enabled data sources after a save. It
        /// reuses the device combo column that LoadDgvAgentsByDatasources added, so it must only
        /// run after that method, and the alias list inside that column is not rebuilt. Any failure
        /// goes back to the caller, where bSave_Click reports it.
        /// </summary>
        private void RefreshDgvAgentsByDatasources()
        {
            string query = @"SELECT DISTINCT
								DataSource_Key, Name as DataSource, TypeID, COALESCE(AgentDevice_Key,-1) AgentDevice_Key 
							  FROM 
							  DataSource 
							  WHERE 
								Entity_Key = @entityKey AND Enabled = 1";

            DataTable dtAgents = new DataTable();
            dtAgents.Columns.Add("DataSource_Key", typeof(int));
            dtAgents.Columns.Add("DataSource", typeof(string));
            dtAgents.Columns.Add("TypeID", typeof(string));
            dtAgents.Columns.Add("AgentDevice_Key", typeof(int));
            dtAgents.Columns.Add("ObjectIcon", typeof(System.Drawing.Bitmap));

            try
            {
                //Open connection
                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    conn.Open();

                    // 1. Instantiate the command
                    Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(query, conn);
                    // A null entity key is sent as DBNull, and the equality filter then matches no
                    // rows, which leaves an empty grid.
                    cmd.Parameters.AddWithValue("@entityKey", (object)Default.vEntity_Key ?? DBNull.Value);

                    // 3. Call Execute reader to get query results
                    Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        dtAgents.Rows.Add(rdr["DataSource_Key"], rdr["DataSource"].ToString().Trim(),
                        rdr["TypeID"], rdr["AgentDevice_Key"].ToString().Trim());
                    }
                }

                dgvAgents.DataSource = dtAgents;
                // ObjectIcon holds Bitmaps, so binding generates an image column for it. That
                // column is moved to the front as a narrow icon column with no header.
                dgvAgents.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgents.Columns["ObjectIcon"].Width = 18;
                dgvAgents.Columns["ObjectIcon"].HeaderText = null;

                foreach (DataRow row in dtAgents.Rows)
                {
                    // Icons are written into the bound DataTable after binding, and the grid shows
                    // them through the binding. TypeID must parse as an int, otherwise the whole
                    // refresh fails.
                    row["ObjectIcon"] = GetImageFromResource(int.Parse(row["TypeID"].ToString()));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // 20200928 [VERSION2]
        private void LoadDgvAgentsByDatasources()
        {
            // With no devices cached, ThisDeviceWork is called before the device list below is
            // read.
            if (DSUtil.dicAgentDeviceList.Count==0)
            {
                 DSC.DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
            }

            // Unbinding first clears the previous rows while the new tables are built.
            dgvAgents.DataSource = null;
            dgvAgents.Refresh();

            string query = @"SELECT DISTINCT
								DataSource_Key, Name as DataSource, TypeID, COALESCE(AgentDevice_Key,-1)  as AgentDevice_Key
							  FROM 
							  DataSource 
							  WHERE 
								Entity_Key = @entityKey AND Enabled = 1";

            DataTable dtDataSources = new DataTable();
            dtDataSources.Columns.Add("DataSource_Key", typeof(int));
            dtDataSources.Columns.Add("DataSource", typeof(string));
            dtDataSources.Columns.Add("TypeID", typeof(string));
            dtDataSources.Columns.Add("AgentDevice_Key", typeof(int));
            dtDataSources.Columns.Add("ObjectIcon", typeof(System.Drawing.Bitmap));

            try
            {

                using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    conn.Open();

                    // 1. Instantiate the command
                    Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(query, conn);
                    cmd.Parameters.AddWithValue("@entityKey", (object)Default.vEntity_Key ?? DBNull.Value);

                    // 3. Call Execute reader to get query results
                    Microsoft.Data.SqlClient.SqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        // AgentDevice_Key arrives as trimmed text, and the int column converts it
                        // on insert. The query's COALESCE turns an unassigned source into -1.
                        // ObjectIcon stays empty until the icons are filled in after binding.
                        dtDataSources.Rows.Add(rdr["DataSource_Key"], rdr["DataSource"].ToString().Trim(),
                        rdr["TypeID"], rdr["AgentDevice_Key"].ToString().Trim());
                    }
                }

                dgvAgents.VirtualMode = true;

                DataTable dt = new DataTable();
                dt.Columns.Add("Alias", typeof(string));
                dt.Columns.Add("AgentDevice_Key", typeof(int));

                foreach (KeyValuePair<int, DSAgentDevice> devObjct in DSUtil.dicAgentDeviceList.Where(v => v.Value.Enabled))
                {
                    // IsDeviceHere decides which device is the local one, and that device gets the
                    // THIS_DEVICE suffix.
                    if (Default.IsDeviceHere(devObjct.Value.AgentDevice_Key, true))
                    {
                        dt.Rows.Add(devObjct.Value.Alias + " " + THIS_DEVICE, devObjct.Key);
                    }
                    else
                    {
                        dt.Rows.Add(devObjct.Value.Alias, devObjct.Key);
                    }
                }

                // A combo cell can only show a grid value that matches an AgentDevice_Key in dt. A
                // value with no match, such as -1 when no device has that key, is reported through
                // dgvAgents_DataError.
                DataGridViewComboBoxColumn dgvcbTieInCol = new DataGridViewComboBoxColumn()
                {
                    DataPropertyName = "AgentDevice_Key",
                    ValueMember = "AgentDevice_Key",
                    DisplayMember = "Alias",
                    HeaderText = "Device Name",
                    Name = "AgentDevice_Key",
                    DropDownWidth = 160,
                    Width = 190,
                    MaxDropDownItems = 3,
                    FlatStyle = FlatStyle.Flat,
                    DataSource = dt
                };

                // 7o - add row to datagridview in settings
                dgvAgents.Columns.Add(dgvcbTieInCol);

                // The combo column already names AgentDevice_Key as its DataPropertyName, so
                // binding uses it instead of generating a text column. The designer columns
                // DataSource_Key and DataSource are bound the same way, while TypeID and
                // ObjectIcon get generated columns.
                dgvAgents.DataSource = dtDataSources;
                dgvAgents.Columns["DataSource"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvAgents.Columns["AgentDevice_Key"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                dgvAgents.Columns["DataSource"].DataPropertyName = "DataSource";
                dgvAgents.Columns["AgentDevice_Key"].DataPropertyName = "AgentDevice_Key";
                // TypeID is only needed to pick the icon and DataSource_Key only for saving, so
                // both stay hidden.
                dgvAgents.Columns["TypeID"].Visible = false;
                dgvAgents.Columns["DataSource_Key"].Visible = false;

                dgvAgents.Columns["ObjectIcon"].DisplayIndex = 0;
                dgvAgents.Columns["ObjectIcon"].Width = 18;
                dgvAgents.Columns["ObjectIcon"].HeaderText = null;
                
                foreach (DataRow row in dtDataSources.Rows)
                {
                    row["ObjectIcon"] = GetImageFromResource(int.Parse(row["TypeID"].ToString()));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Context is a flags value, so each equality test shows its box only when the context is
        /// exactly that one flag. Only a ConstraintException gets error text on its row and cell
        /// and has its throw switched off.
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

        //  20200928 [VERSION2]
        private System.Drawing.Image GetImageFromResource(int typeId)
        {
            System.Drawing.Bitmap image = null;

            // The integer TypeID is cast to DataSource_Type. A value with no case returns null,
            // which leaves the icon cell empty.
            switch ((DataSource_Type)typeId)
            {
                case DataSource_Type.ORACLE:
                    image = Resources.Oracle16x16;
                    break;
                case DataSource_Type.POSTGRES:
                    image = Resources.Postgres16x16;
                    break;
                case DataSource_Type.MYSQL:
                    image = Resources.MySQL16x16;
                    break;
                case DataSource_Type.MSSQL:
                    image = Resources.SQL_16x16;
                    break;
                case DataSource_Type.ODBC:
                    image = Resources.ODBC_16x16;
                    break;
                case DataSource_Type.ODATA:
                    image = Resources.OData_16x16;
                    break;
                case DataSource_Type.EXCEL:
                    image = Resources.Excel_16x16;
                    break;
                case DataSource_Type.CSV:
                    image = Resources.CSV_16x16;
                    break;
                case DataSource_Type.ACCESS:
                    image = Resources.MsAccess_16x16;
                    break;
                case DataSource_Type.GSHEET:
                    image = Resources.GoogleSheet_16x16;
                    break;
                case DataSource_Type.CLICKUP:
                    image = Resources.Clickup_16x16;
                    break;
                case DataSource_Type.MARIADB:
                    image = Resources.MariaDB16x16;
                    break;
                case DataSource_Type.SQLITE:
                    image = Resources.SQLite16x16;
                    break;
            }
            return image;
        }

        // 20200928 [VERSION2]
        private void bSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The watchdog is paused for the whole save and turned back on in finally, even
                // when a row fails.
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                foreach (DataGridViewRow row in dgvAgents.Rows)
                {
                    // Every row is written, whether or not it changed. A device key of -1 stores
                    // the path "Master", and any other key is resolved to a full name through
                    // DSUtil.DSAgentFullName.
                    int datasourceKey = Convert.ToInt32(row.Cells["DataSource_Key"].Value.ToString());
                    string devicePath = int.Parse(row.Cells["AgentDevice_Key"].Value.ToString()) == -1 ? "Master" :
                      DSUtil.DSAgentFullName(int.Parse(row.Cells["AgentDevice_Key"].Value.ToString()));

                    int agent = int.Parse(row.Cells["AgentDevice_Key"].Value.ToString());

                    // The in-memory entry is updated before the database. A data source key
                    // missing from Default.dicDataSource throws here and stops the loop.
                    Default.dicDataSource[datasourceKey].IsDeviceHere = Default.IsDeviceHere(agent, true);
                    Default.dicDataSource[datasourceKey].vDataSource_DeviceFullName = devicePath;
                    Default.dicDataSource[datasourceKey].vDataSource_AgentDevice_Key = agent;

                    string sqlstat = @"UPDATE [DataSource] 
									   SET AgentDevice_Key = @dsAgentKey, DeviceFullName = @DeviceFullName
								       WHERE DataSource_Key = @dsKey";
                    Microsoft.Data.SqlClient.SqlParameter[] param = new Microsoft.Data.SqlClient.SqlParameter[]
                    {
                        new Microsoft.Data.SqlClient.SqlParameter("@dsAgentKey",SqlDbType.Int){Value =agent },
                        new Microsoft.Data.SqlClient.SqlParameter("@dsKey",SqlDbType.Int){Value =datasourceKey },
                        new Microsoft.Data.SqlClient.SqlParameter("@DeviceFullName",SqlDbType.NVarChar, 50){Value =devicePath }
                    };

                    // Each row is its own UPDATE, so rows handled before a failure stay saved both
                    // in the table and in memory.
                    DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sqlstat, DSConstantArea.DefaultCommandTimeout, true, true, param, false);

                    Default.DSUtilLog(string.Format("{0},\r\nUpdate Datasource set Agent Device --> AgentKey: {1},\r\nEntity Key: {2},\r\nDataSource Key: {3},\r\nDeviceFullName: {4}", DSSecurity.User_UserName, agent, Default.vEntity_Key, datasourceKey, devicePath),
                        "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                    DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(agent, true);
                }

                // Once all rows are saved, the writing device name is cleared and ThisDeviceWork
                // runs again before the grid is reloaded from the database.
                DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName = "";
                DSC.DatabaseObjects.MainConnector.DataWarehouse.ThisDeviceWork();
                RefreshDgvAgentsByDatasources();
                ResetToInitialState(bSave, TabSettings.DataSource);

                // Taking the baseline again makes the saved values the new point of comparison for
                // ValueChanged.
                SaveInitialValues(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR: Agent 1,{0}] - Failed when save tab Agent Devices! \n{1}", DSToolkitBase.LineNumber(), ex.Message),
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        /// The first time HasChanges finds a difference, this adds an asterisk to the Save caption
        /// and raises the DataSource change flag. When the edits match the baseline again, the
        /// button and the DataSource entry are passed to ResetToInitialState.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            if (HasChanges(this))
            {
                // This check stops repeated edits from adding more asterisks, and the flag is set
                // only on that first change.
                if (!bSave.Text.Contains("*"))
                {
                    bSave.Text += "*";
                    Default.dicTabSettingsChange[TabSettings.DataSource] = true;
                }
            }
            else
            {
                ResetToInitialState(bSave, TabSettings.DataSource);
            }
        }

        /// <summary>
        /// Every committed cell edit, including a new device choice, goes through the same change
        /// check.
        /// </summary>
        private void dgvAgents_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            ValueChanged(sender, e);
        }
    }
}
