/*
 * Lists the enabled data warehouse definitions from the metadata database in a read-only grid,
 * lets the user add or edit one through a modal dialog, and saves the selected one as the current
 * entity's warehouse. FillDwGrid builds a composite display ID for each row and uses it both as
 * the hidden grid column and as the key of DWlist. Selecting a row copies that ID into selectedDW,
 * which the save and update paths use to look up the entry in DWlist. On a successful save the
 * entry is copied into the static DSDataWarehouse settings. The code then either starts a local
 * instance or queues a request for the warehouse's writing device.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using ds.tools.lib;
using System.Threading.Tasks;
using System.Data.Common;

namespace EvveRo.CustomControls
{
    public partial class TBDataWarehouse : UserControl
    {
        public TBDataWarehouse()
        {
            // Must run before FillDwGrid, which assigns dgDWS.DataSource.
            InitializeComponent();

            DSTimers.AsyncUICntrlUserWatchDog_SetArea(5);
            // The list is loaded during construction with no try block, so a connection or query
            // failure here propagates out of the constructor.
            FillDwGrid();
        }
        /// <summary>
        /// Rebuilds DWlist and a fresh DataTable on every call; runs at construction and after each
        /// add or modify dialog closes.
        /// </summary>
        private void FillDwGrid()
        {
            string sSql = @"SELECT 
							   DataWarehouse_Key
							  ,ServerName
							  ,DBName
							  ,[Schema]
							  ,Username
							  ,Password
							  ,AWS_SecurityGroup
							  ,Enabled
							  ,MultiTenant
							  ,UpdatedAt
							  ,CreatedAt
							  ,PasswordE
							  ,COALESCE(AuthenticationType,0) AS AuthenticationType
							  ,AgentDevice_Key
							  ,DeviceFullName
						  FROM [DataWarehouse] 
						  WHERE 
							Enabled = 1 
						  ORDER BY ServerName, DBName, [Schema]";

            if (DWlist.Count > 0)
            {
                // Clearing keeps DWlist in step with the new table, so entries from an earlier
                // load do not remain after an edit.
                DWlist.Clear();
            }

            DataTable dt = new DataTable();

            // The ID column carries the same string used as the DWlist key; DataBindingComplete
            // hides it, and the selection handlers read it back.
            dt.Columns.Add("ID");
            dt.Columns.Add("DataWarehouse_key");
            dt.Columns.Add("ServerName");
            dt.Columns.Add("DBName");
            dt.Columns.Add("Schema");
            dt.Columns.Add("MultiTenant");

            using (SqlConnection sqlConn = new SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                sqlConn.Open();
                SqlCommand cmd = new SqlCommand(sSql, sqlConn);
                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // An empty schema is shown as "<Entity ID>" only inside the ID; the stored
                    // Schema and the grid's Schema column keep the empty value.
                    string wSchema = (dr["Schema"].ToString() == string.Empty ? "<Entity ID>" : dr["Schema"].ToString());
                    // Example: key 7, server SRV1, database Sales, empty schema and MultiTenant
                    // "1" give "7  -  SRV1  -  Sales  -  <Entity ID>  -  Multi - Tenant".
                    string ID = $"{(dr["DataWarehouse_key"])?.ToString() + "  -  " + 
                                   (dr["ServerName"])?.ToString() + "  -  " + 
                                   (dr["DBName"])?.ToString()     + "  -  " + 
                                   wSchema                        + "  -  " +
                                   (dr["MultiTenant"].ToString() == "1" ? "Multi - Tenant" : "Only - Tenant")
                                   }";

                    bool success = true;
                    // The password kept in the entry comes from decrypting the PasswordE column.
                    string dPassword = new DSCCrypto().PSDecrypt(dr["PasswordE"].ToString().Trim(), ref success);

                    // A row whose ID repeats an earlier one is skipped, so only the first in ORDER
                    // BY order reaches the grid and the dictionary.
                    if (!DWlist.ContainsKey(ID))
                    {
                        // The query's COALESCE turns a null AuthenticationType into 0 before
                        // int.Parse. An empty DeviceFullName falls back to the agent master name,
                        // and an empty AgentDevice_Key becomes 0.
                        StDataWarehouse wDW = new StDataWarehouse
                        {
                            DataWarehouse_key = dr["DataWarehouse_key"].ToString(),
                            ServerName = dr["ServerName"].ToString(),
                            DBName = dr["DBName"].ToString(),
                            Schema = dr["Schema"].ToString(),
                            Username = dr["Username"].ToString(),
                            Password = dPassword,
                            AuthenticationType = int.Parse(dr["AuthenticationType"].ToString()),
                            Enabled = dr["Enabled"].ToString(),
                            MultiTenant = dr["MultiTenant"].ToString(),
                            DeviceFullName = !string.IsNullOrEmpty(dr["DeviceFullName"].ToString()) ? dr["DeviceFullName"].ToString() : DSUtil.DSGetAgentMasterFullName(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution),
                            AgentDevice_Key = !string.IsNullOrEmpty(dr["AgentDevice_Key"].ToString()) ? int.Parse(dr["AgentDevice_Key"].ToString()) : 0
                        };

                        DataRow drx = dt.NewRow();
                        drx["ID"]                   = ID;
                        drx["DataWarehouse_key"]    = wDW.DataWarehouse_key;
                        drx["ServerName"]           = wDW.ServerName;
                        drx["DBName"]               = wDW.DBName;
                        drx["Schema"]               = wDW.Schema;  
                        // The grid shows Yes/No, while wDW keeps the raw value that
                        // UpdateCurrentDwData compares with "1".
                        drx["MultiTenant"]          = wDW.MultiTenant.Equals("1") ? "Yes" : "No";

                        dt.Rows.Add(drx);

                        DWlist.Add(ID, wDW);
                    }
                }
                sqlConn.Close();

                // Binding raises DataBindingComplete, which hides the ID column and reselects the
                // active warehouse.
                dgDWS.DataSource = dt;
            }
        }

        /// <summary>
        /// Relies on selectedDW being a key in DWlist; the selection handler enables this button
        /// only when a row is selected.
        /// </summary>
        private void bConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                string sql = @"UPDATE [Entity] SET [DataWarehouse_Key] = @DataWarehouse_key  WHERE [Entity_key] = @Entity_Key";

                // An empty entity key is sent as -1, so the UPDATE targets Entity_key -1.
                SqlParameter[] parameters =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)},
                    new SqlParameter("@DataWarehouse_key", SqlDbType.Int) {Value = int.Parse(DWlist[selectedDW].DataWarehouse_key)}
                };

                // On failure, the DW501 message is logged and the method returns before any global
                // setting changes.
                if (!DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sql, DSConstantArea.DefaultCommandTimeout, true, true, parameters))
                {
                    Default.DSUtilLog("[DS ERROR: DW501] Data Warehouse (" + DWlist[selectedDW].DBName + ") exchange failed.", "", Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                    return;
                }
                else
                {
                    DSC.DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = true;
                    DSC.DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = true;

                    // Applied before the log and the device check below, because both read the new
                    // DSDataWarehouse values.
                    UpdateCurrentDwData();

                    Default.DSUtilLog(DSSecurity.User_UserName + ",Data Warehouse selected: [" + DSDataWarehouse.ServerName + "].[" + DSDataWarehouse.DBName + "]", "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                    // If the writing device is this machine, the instance is started directly with
                    // "-e <EntityID> -b". Otherwise the same argument string is queued in
                    // AgentProtocol for that device.
                    if (Default.IsDeviceHere(DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK, Default.vEntity_LocalExecution))
                    {
                        Default.StartDsInstance($"-e {Default.vEntity_EntityID} -b");
                    }
                    else
                    {
                        string sparameter = $"-e {Default.vEntity_EntityID} -b";
                        // IF NOT EXISTS stops a second pending Process request with Job_Key 0 for
                        // the same entity. Enum values and the device key are inlined as integers,
                        // while entity and device names go in as parameters.
                        string SqlCase1 = $@"
                    IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [Entity_Key] = @Entity_Key and Job_Key = 0 and 
									[RequestCode] = {(Int32)agentProtocol.RequestCode.Process} and Status = {(Int32)agentProtocol.Status.pending}) 
					   INSERT INTO [AgentProtocol]
                              ([Entity_Key],[Job_Key],[EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],[AgentDevice_Key],[DeviceName],[Status],[Enabled])
                              Values( @Entity_Key,0,@EntityID,Getdate(),Getdate(),{(Int32)agentProtocol.RequestCode.Process},@sparameter,null ,{DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK},
									@WritingDeviceName,{(Int32)agentProtocol.Status.pending}, {(Int32)agentProtocol.Enable.Enabled});";

                        SqlParameter[] P =
                        {
                            new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) {Value=Default.vEntity_EntityID },
                            new SqlParameter("@Entity_Key", SqlDbType.Int) {Value=(string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key))  },
                            new SqlParameter("@sparameter", SqlDbType.NVarChar, sparameter.Length) {Value=sparameter},
                            new SqlParameter("@WritingDeviceName", SqlDbType.NVarChar, 200){ Value=DSC.DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName}
                        };

                        // The result is discarded, so a failed insert does not stop the log or the
                        // ConfirmReturn flag below.
                        _ = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SqlCase1, DSConstantArea.DefaultCommandTimeout, true, true, P);

                    }

                    // Log the changes
                    Default.DSUtilLog($"{DSSecurity.User_UserName},\r\nSettings saved Data Warehouse--> DB Name: {DSDataWarehouse.DBName}, \r\nUsername: **, \r\nPassword: **, \r\nMulti-Tenant: {(DSDataWarehouse.MultiTenant ? "True" : "False")},\r\nServerName: {DSDataWarehouse.ServerName}, \r\nSchema: {DSDataWarehouse.Schema_BaseName},\r\nKey: {DSDataWarehouse.Key},\r\nAutentication Type: {DSDataWarehouse.AutenticationType},\r\nAgentKey: {DSDataWarehouse.DW_AgentKey},\r\nDevice FullName: {DSDataWarehouse.DW_DeviceFullName}", "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
                    // bModify_Click clears this flag before opening its dialog and checks it
                    // afterwards.
                    Default.ConfirmReturn = true;
                }

                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception bcex)
            {
                // Errors such as a KeyNotFoundException for an unmatched selectedDW or a failed
                // int.Parse end up in this message box.
                MessageBox.Show("[DSError] - On Confirm : " + bcex.Message);
            }
        }
        /// <summary>
        /// Copies the DWlist entry for selectedDW into the static DSDataWarehouse settings;
        /// MultiTenant becomes true only for the string "1".
        /// </summary>
        private void UpdateCurrentDwData()
        {
            try
            {
                DSDataWarehouse.DBName          = DWlist[selectedDW].DBName;
                DSDataWarehouse.Username        = DWlist[selectedDW].Username;
                DSDataWarehouse.Password        = DWlist[selectedDW].Password;
                DSDataWarehouse.ServerName      = DWlist[selectedDW].ServerName;
                DSDataWarehouse.Schema_BaseName = DWlist[selectedDW].Schema;
                DSDataWarehouse.Key             = DWlist[selectedDW].DataWarehouse_key;
                DSDataWarehouse.AutenticationType = DWlist[selectedDW].AuthenticationType;
                DSDataWarehouse.MultiTenant     = DWlist[selectedDW].MultiTenant == "1";
                DSDataWarehouse.DW_DeviceFullName = DWlist[selectedDW].DeviceFullName;
                DSDataWarehouse.DW_AgentKey = DWlist[selectedDW].AgentDevice_Key;

                // Runs only after every field above has been set.
                Default.DSGetInterface_footnote();
                Default.ActivateDataWarehouse();

                // The device lookup runs on a thread-pool thread so the UI does not wait, and this
                // catch block does not cover its exceptions.
                Task.Run(() => { DSInfo.GetDevice(true); });
            }
            catch (Exception udde)
            {
                MessageBox.Show("[DSError] - UpdateCurrentDwData: " + udde.Message);
            }
        }

        /// <summary>
        /// The dialog is modal, and the list is reloaded once it closes, whatever the dialog did.
        /// </summary>
        private void bNew_Click(object sender, EventArgs e)
        {
            CTDataWSQL wObj = new CTDataWSQL();
            wObj.ShowDialog();
            FillDwGrid();
            this.Show();
        }

        private void bModify_Click(object sender, EventArgs e)
        {
            // Reads the selected row directly rather than trusting selectedDW; with no selection
            // the empty string fails the check below.
            selectedDW = dgDWS.SelectedRows.Count > 0 ? dgDWS.SelectedRows[0].Cells["ID"].Value.ToString() : "";
            if (!DWlist.ContainsKey(selectedDW))
            {
                return;
            }

            CTDataWSQL wObj = new CTDataWSQL();
            wObj.DW_Updating = DWlist[selectedDW.ToString()];
            // Reset before the dialog so the check below reflects only what happens while the
            // dialog is open.
            Default.ConfirmReturn = false;
            wObj.ShowDialog();
            // The reload rebuilds DWlist with the edited values. Because an ID includes server,
            // database, schema and tenancy, the active warehouse's entry is found again by its key
            // after this step.
            FillDwGrid();
            if (DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on)
            {
                this.Show();
            }
            // The active warehouse is re-applied from the reloaded list, even if a different row
            // was edited. If no entry matches DSDataWarehouse.Key, nothing is re-applied, and
            // selectedDW keeps the ID of the edited row.
            if (Default.ConfirmReturn)
            {
                foreach (var kv in DWlist)
                {
                    if (kv.Value.DataWarehouse_key == DSDataWarehouse.Key)
                    {
                        selectedDW = kv.Key;
                        UpdateCurrentDwData();
                        break;
                    }
                }
            }
        }

        private void dgDWS_SelectionChanged(object sender, EventArgs e)
        {
            // Save stays disabled while no row is selected, for example after the grid is reloaded
            // without a match for the active key.
            bConfirm.Enabled = dgDWS.SelectedRows.Count > 0 && (dgDWS.SelectedRows[0].Index >= 0);

            // An empty string means no selection; bConfirm_Click cannot run in that state because
            // the button is disabled.
            selectedDW = bConfirm.Enabled ? dgDWS.SelectedRows[0].Cells["ID"].Value.ToString() : "";
        }

        /// <summary>
        /// Hides the ID column and selects the first row whose key equals DSDataWarehouse.Key. That
        /// selection raises SelectionChanged, which sets selectedDW and enables Save.
        /// </summary>
        private void dgDWS_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            dgDWS.Columns["ID"].Visible = false;

            foreach (DataGridViewRow dgwD in dgDWS.Rows)
            {
                if (dgwD.Cells["DataWarehouse_key"].Value.ToString().Equals(DSDataWarehouse.Key))
                {
                    dgwD.Selected = true;
                    break;
                }
            }
        }
    }
}
