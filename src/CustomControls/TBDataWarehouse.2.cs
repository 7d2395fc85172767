/*
 * Lists the enabled data warehouses from the metadata database in a grid, lets the user add or
 * edit one through a dialog, and makes the selected one the active warehouse of the current
 * entity. FillDwGrid reads the rows, builds a display ID string for each one, stores its
 * StDataWarehouse record in DWlist under that ID and binds a DataTable whose hidden ID column
 * holds the same string. selectedDW carries that ID from grid selection or bModify_Click into the
 * lookups. bConfirm_Click saves the choice on the Entity row, copies the record into the static
 * DSDataWarehouse through UpdateCurrentDwData, then either starts a local instance or queues a
 * metadata sync request for the warehouse's writing device.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    public partial class TBDataWarehouse : System.Windows.Forms.UserControl
    {
        


        /// <summary>
        /// Keyed by the display ID built in FillDwGrid. An empty or unknown selectedDW makes
        /// DWlist[selectedDW] throw, which bConfirm_Click and UpdateCurrentDwData catch and show in
        /// a message box.
        /// </summary>
        public Dictionary<String, StDataWarehouse> DWlist = new Dictionary<string, StDataWarehouse>();
        /// <summary>
        /// Empty means no row is selected; otherwise it holds the ID string of the chosen row.
        /// </summary>
        public string selectedDW = string.Empty;



        public TBDataWarehouse()
        {
            
            InitializeComponent();
            DSTimers.AsyncUICntrlUserWatchDog_SetArea(5);

            // The query runs as soon as the control is constructed, so the grid is filled before
            // it is first shown.
            this.FillDwGrid();
        }

        private void FillDwGrid()
        {
            
            // COALESCE turns a NULL AuthenticationType into 0 and a NULL SqlConnString into an
            // empty string, so the int.Parse and ToString calls below get usable values. Rows come
            // back sorted by server, database and schema, and the grid keeps that order.
            string t_sql = @"SELECT 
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
							  ,COALESCE(SqlConnString,'') AS SqlConnString	
						  FROM [DataWarehouse] 
						  WHERE 
							Enabled = 1 
						  ORDER BY ServerName, DBName, [Schema]";


            // Cleared on each reload so entries from an earlier load do not survive; the
            // ContainsKey check below only guards against duplicates within one read.
            if (this.DWlist.Count > 0)
            {
                this.DWlist.Clear();
            }

            // The grid table holds only display columns plus ID, so credentials stay in DWlist and
            // never reach the grid.
            DataTable dwt = new DataTable();
            dwt.Columns.Add("ID");
            dwt.Columns.Add("DataWarehouse_key");
            dwt.Columns.Add("ServerName");
            dwt.Columns.Add("DBName");
            dwt.Columns.Add("Schema");
            dwt.Columns.Add("MultiTenant");

            using (var conn = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                conn.Open();
                using (var command = new SqlCommand(t_sql, conn))
                {
                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Example: key 7, server SRV, database DW, empty schema and
                            // MultiTenant 1 give "7  -  SRV  -  DW  -  <Entity ID>  -  Multi -
                            // Tenant". Because the key is part of the string, two rows with the
                            // same ID are treated as one and the later row is skipped.
                            var product_ = dr["DataWarehouse_key"] + "  -  " + dr["ServerName"] + "  -  " + dr["DBName"] + "  -  " + (dr["Schema"].ToString() == string.Empty ? "<Entity ID>" : dr["Schema"].ToString()) + "  -  " + (dr["MultiTenant"].ToString() == "1" ? "Multi - Tenant" : "Only - Tenant");
                            var success_ = true;
                            // The record's Password is produced by decrypting the PasswordE
                            // column.
                            string SPwd = new DSCCrypto().PSDecrypt(dr["PasswordE"].ToString().Trim(), ref success_);
                            if (!this.DWlist.ContainsKey(product_))
                            {
                                // An empty DeviceFullName falls back to the agent master's full
                                // name, and an empty AgentDevice_Key becomes 0.
                                StDataWarehouse t_sty = new StDataWarehouse()
                                {
                                    DataWarehouse_key = dr["DataWarehouse_key"].ToString(),
                                    ServerName = dr["ServerName"].ToString(),
                                    DBName = dr["DBName"].ToString(),
                                    Schema = dr["Schema"].ToString(),
                                    Username = dr["Username"].ToString(),
                                    Password = SPwd,
                                    AuthenticationType = int.Parse(dr["AuthenticationType"].ToString()),
                                    Enabled = dr["Enabled"].ToString(),
                                    MultiTenant = dr["MultiTenant"].ToString(),
                                    DeviceFullName = (!string.IsNullOrEmpty(dr["DeviceFullName"].ToString()) ? dr["DeviceFullName"].ToString() : DSUtil.DSGetAgentMasterFullName(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution)),
                                    AgentDevice_Key = !string.IsNullOrEmpty(dr["AgentDevice_Key"].ToString()) ? int.Parse(dr["AgentDevice_Key"].ToString()) : 0,
                                    SqlConnString =  dr["SqlConnString"].ToString()
                                    
                                };


                                DataRow r = dwt.NewRow();
                                r["ID"] = product_;
                                r["DataWarehouse_key"] = t_sty.DataWarehouse_key;
                                r["ServerName"] = t_sty.ServerName;
                                r["DBName"] = t_sty.DBName;
                                r["Schema"] = t_sty.Schema;
                                // Only the text "1" is shown as Yes; anything else shows No.
                                r["MultiTenant"] = t_sty.MultiTenant.Equals("1") ? "Yes" : "No";
                                dwt.Rows.Add(r);
                                        // The grid row and the dictionary entry are added
                                        // together, so each grid row's ID has a matching DWlist
                                        // entry.
                                        DWlist.Add(product_, t_sty);
                            }

                        }
                    }
                }
                // Binding raises DataBindingComplete, which hides the ID column and reselects the
                // active warehouse's row, and selection changes update selectedDW.
                dgDWS.DataSource = dwt;
            }

        }

        

        /// <summary>
        /// Saves the selected warehouse on the entity, then activates it locally and has a sync
        /// run, either here or through an agent request.
        /// </summary>
        private void bConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                string sql_ = "UPDATE [Entity] SET [DataWarehouse_Key] = @DataWarehouse_key  WHERE [Entity_key] = @Entity_Key";
                SqlParameter[] spa_ = new SqlParameter[] { new SqlParameter("@Entity_Key",System.Data.SqlDbType.Int){
                        // A missing entity key is sent as -1.
                        Value =  (string.IsNullOrEmpty(Default.vEntity_Key) ? (int) -1 : int.Parse(Default.vEntity_Key)) } 
                        ,new SqlParameter("@DataWarehouse_key",System.Data.SqlDbType.Int){
                        Value =  int.Parse(DWlist[selectedDW].DataWarehouse_key)} } ;

                // When the update fails, the error is logged and the method returns before any
                // local warehouse state changes.
                if (!DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sql_, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, spa_))
                {
                    Default.DSUtilLog("[DS ERROR: DW501] Data Warehouse (" + DWlist[selectedDW].DBName + ") exchange failed.", "", DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return;
                }
                else { DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = true; DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = true; }
                // Runs after the successful update, so the log line and the device check below
                // read the newly selected warehouse's values.
                UpdateCurrentDwData();
                Default.DSUtilLog(DSSecurity.User_UserName + ",Data Warehouse selected: [" + DSDataWarehouse.ServerName + "].[" + DSDataWarehouse.DBName + "]", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                // If the writing device is this machine, a local instance is started with "-e
                // <EntityID> -b"; otherwise the same command is queued in AgentProtocol for the
                // agent on that device.
                if (Default.IsDeviceHere(DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK, Default.vEntity_LocalExecution))
                {

                    DSWinOperatingSystem.StartDsInstance("-e " + Default.vEntity_EntityID + " -b", "", "");
                 
                }
                else
                {
                    string t_comando = "-e " + Default.vEntity_EntityID + " -b"; 
                    // IF NOT EXISTS stops a second open sync request for the same entity with
                    // Job_Key 0 from being inserted. Enum codes and the device key are formatted
                    // into the SQL text, while the user-supplied values go in as parameters.
                    string q3_ = string.Format(@"
                    IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [Entity_Key] = @Entity_Key and Job_Key = 0 and 
								[RequestCode] = {0} and Status = {1}) 
					   INSERT INTO [AgentProtocol]
                              ([Entity_Key],[Job_Key],[User_Key], [EntityID],[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[RefreshRunID],[AgentDevice_Key],[DeviceName],[Status],[Enabled])
                              Values( @Entity_Key,0,@User_Key,@EntityID,Getdate(),Getdate(),{2},@sparameter,null ,{3},
									@WritingDeviceName,{4}, {5});", (int)RequestCodeType.RequestActionSyncMetadata, (int)AgentProtocol.RequestStatus.REQUEST_OPENED, (int)RequestCodeType.RequestActionSyncMetadata, DatabaseObjects.MainConnector.DataWarehouse.WritingDevicePK, (int)AgentProtocol.RequestStatus.REQUEST_OPENED, 1);
                    SqlParameter[] prm_ = new SqlParameter[]{     new SqlParameter("@EntityID",System.Data.SqlDbType.NVarChar, 200){
                        Value = Default.vEntity_EntityID},       
                        new SqlParameter("@Entity_Key",System.Data.SqlDbType.Int){
                        Value =  string.IsNullOrEmpty(Default.vEntity_Key) ? (int) -1 : int.Parse(Default.vEntity_Key)}   
                        ,new SqlParameter("@User_Key",System.Data.SqlDbType.NVarChar, 50){
                        Value =  string.IsNullOrEmpty(Default.vUser_Key) ? "0" : Default.vUser_Key}   
                        ,new SqlParameter("@sparameter",System.Data.SqlDbType.NVarChar, t_comando.Length){
                        Value =  t_comando}   
                        ,new SqlParameter("@WritingDeviceName",System.Data.SqlDbType.NVarChar, 200){
                        Value =  DatabaseObjects.MainConnector.DataWarehouse.WritingDeviceName}   
                    };
                    // This insert uses the default command timeout, not the connector's
                    // SQLCommandTimeoutSeconds.
                    DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(q3_, DSConstantArea.DefaultCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, prm_);

                }

                // Username and password are written as ** so credentials stay out of the log.
                Default.DSUtilLog(string.Format("{0},\r\nSettings saved Data Warehouse--> DB Name: {1}, \r\nUsername: **, \r\nPassword: **, \r\nMulti-Tenant: {2},\r\nServerName: {3}, \r\nSchema: {4},\r\nKey: {5},\r\nAutentication Type: {6},\r\nAgentKey: {7},\r\nDevice FullName: {8}", DSSecurity.User_UserName, DSDataWarehouse.DBName, DSDataWarehouse.MultiTenant ? "True" : "False", DSDataWarehouse.ServerName, DSDataWarehouse.Schema_BaseName, DSDataWarehouse.Key, DSDataWarehouse.AutenticationType, DSDataWarehouse.DW_AgentKey, DSDataWarehouse.DW_DeviceFullName), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                // ConfirmReturn is a shared flag; bModify_Click clears it before opening its
                // dialog and reads it afterwards.
                Default.ConfirmReturn = true;
                DSTimers.AsyncUICntrlUserWatchDog_On();


            }
            catch (Exception t_er)
            {
                MessageBox.Show("[DSError] - On Confirm : " + t_er.Message);
            }
        }

        /// <summary>
        /// Copies every field of the selected record into the static DSDataWarehouse, with
        /// MultiTenant "1" becoming true, then refreshes the interface footnote and activates the
        /// warehouse.
        /// </summary>
        private void UpdateCurrentDwData()
        {
            try
            {
                
                

                DSDataWarehouse.DBName = DWlist[selectedDW].DBName;
                DSDataWarehouse.Username = DWlist[selectedDW].Username;
                DSDataWarehouse.Password = DWlist[selectedDW].Password;
                DSDataWarehouse.ServerName = DWlist[selectedDW].ServerName;
                DSDataWarehouse.Schema_BaseName = DWlist[selectedDW].Schema;
                DSDataWarehouse.Key = DWlist[selectedDW].DataWarehouse_key;
                DSDataWarehouse.AutenticationType = DWlist[selectedDW].AuthenticationType;
                DSDataWarehouse.MultiTenant = DWlist[selectedDW].MultiTenant == "1";
                DSDataWarehouse.DW_DeviceFullName = DWlist[selectedDW].DeviceFullName;
                DSDataWarehouse.DW_AgentKey = DWlist[selectedDW].AgentDevice_Key;
                DSDataWarehouse.SqlConnString = DWlist[selectedDW].SqlConnString;
                Default.DSGetInterface_footnote();
                Default.ActivateDataWarehouse();

                // The device refresh runs on a thread-pool task, so the UI is not blocked, and
                // exceptions thrown inside it are not caught by this try block.
                Task.Run(() =>
                {
                    DSInfo.GetDevice(true);
                    }
                );

            }
            catch (Exception t_er)
            {
                MessageBox.Show("[DSError] - UpdateCurrentDwData: " + t_er.Message);

            }


        }

        /// <summary>
        /// Opens the editor dialog with no record, then reloads the grid so a newly added warehouse
        /// appears.
        /// </summary>
        private void bNew_Click(object sender, EventArgs e)
        {
            CTDataWSQL t_form = new CTDataWSQL();
            t_form.ShowDialog();
            this.FillDwGrid();
            this.Show();
        }

        private void bModify_Click(object sender, EventArgs e)
        {


            // Reads the hidden ID of the selected row; with no selection the string is empty and
            // the method returns at the ContainsKey check.
            this.selectedDW = this.dgDWS.SelectedRows.Count > 0 ? dgDWS.SelectedRows[0].Cells["ID"].Value.ToString() : "";
            if (!this.DWlist.ContainsKey(this.selectedDW)) { return; }
            CTDataWSQL t_form = new CTDataWSQL();
            // The record to edit is handed to the dialog through DW_Updating.
            t_form.DW_Updating = this.DWlist[this.selectedDW.ToString()];
            Default.ConfirmReturn = false;
            t_form.ShowDialog();
            // The grid is reloaded before ConfirmReturn is checked, so the loop below searches the
            // fresh entries.
            this.FillDwGrid();
            // The control is shown again only when both of these flags are set.
            if (DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on) { this.Show(); }
            // When the flag is set after the dialog, the active warehouse is reapplied from the
            // reloaded data, so changes to it reach DSDataWarehouse; selectedDW moves to the
            // active entry, which may differ from the one just edited.
            if (Default.ConfirmReturn)
            {
                // The active warehouse's entry is found again by its key, as its ID may have changed.
                foreach (var kv in this.DWlist)
                {
                    if (kv.Value.DataWarehouse_key == DSDataWarehouse.Key) { this.selectedDW = kv.Key; UpdateCurrentDwData(); break; }
                }
            }

        }

        private void dgDWS_SelectionChanged(object sender, EventArgs e)
        {
           
            // Save is enabled only while a row is selected; otherwise selectedDW is cleared to an
            // empty string.
            this.bConfirm.Enabled = dgDWS.SelectedRows.Count > 0 && dgDWS.SelectedRows[0].Index >= 0 ? true : false;
            this.selectedDW = this.bConfirm.Enabled ? dgDWS.SelectedRows.Cast<DataGridViewRow>().FirstOrDefault().Cells["ID"].Value.ToString() : "";
        }

        private void dgDWS_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // The ID column stays in the data as the DWlist key but is hidden from view.
            this.dgDWS.Columns["ID"].Visible = false;

            foreach (DataGridViewRow row in dgDWS.Rows)
            {
                // The first row whose key text equals the active warehouse key is selected.
                if (row.Cells["DataWarehouse_key"].Value.ToString().Equals(DSDataWarehouse.Key))
                {
                    row.Selected = true;
                    // Mono then moves the selection to the list position: the current cell takes it along.
                    dgDWS.CurrentCell = row.Cells["DataWarehouse_key"];
                    break;
                }
            }
            // Scrolls so the selected row is the first visible row.
            if (dgDWS.SelectedRows.Count > 0)
            { dgDWS.FirstDisplayedScrollingRowIndex = dgDWS.SelectedRows[0].Index; }

        }

    }
}
