/*
 * Shows the enabled data warehouse connections from the metadata database in a grid and, on save,
 * writes the chosen warehouse's key onto the current entity and copies its settings into the
 * shared DSDataWarehouse state. FillDwGrid fills both the grid table and DWlist using the same
 * composite ID string, which the narrow ID column carries. Selecting a row stores that ID in
 * selectedDW, and the confirm, modify and update steps use it to look up the record. When either
 * environment flag is off, the load handler hides the form and runs the add-or-modify and
 * save-or-cancel steps without user input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public class CTDataWarehouse : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label2;
        private Button bNew;
        private Button bModify;
        private Button bConfirm;
        private Button bCancel;

        private PictureBox pictureBox2;
        private Label lResale;
        private Panel panel1;
        private DataGridView dgDWS;

        /// <summary>
        /// Keyed by the display ID built in FillDwGrid, so a selected grid row maps back to its
        /// full record; when two rows build the same ID, only the first is kept.
        /// </summary>
        public Dictionary<string, StDataWarehouse> DWlist = new Dictionary<string, StDataWarehouse>();
        /// <summary>
        /// Empty when no row is selected, in which case every DWlist[selectedDW] lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public string selectedDW = String.Empty;

        public CTDataWarehouse()
        {
            InitializeComponent();
        }

        private void CTDataWarehouse_Load(object sender, EventArgs e)
        {
            DSTimers.AsyncUICntrlUserWatchDog_SetArea(5);
            FillDwGrid();
            // Unattended path: FillDwGrid has already run, so its binding has selected the active
            // warehouse's row; a Key of "1" opens the add dialog, any other key opens modify, and
            // ConfirmReturn as left afterwards picks save or cancel.
            if (!DSConstantArea.EnvrmDominio_on || !DSConstantArea.UIADM_on)
            {
                this.Hide();

                if (DSDataWarehouse.Key == "1")
                    bNew_Click(sender, e);
                else
                    bModify_Click(sender, e);

                if ((Default.ConfirmReturn))
                    bConfirm_Click(sender, e);
                else
                    bCancel_Click(sender, e);
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch. For example, key 7 with an empty schema and MultiTenant
        /// 0 gets the ID "7  -  srv  -  db  -  &lt;Entity ID&gt;  -  Only - Tenant".
        /// </summary>
        private void FillDwGrid()
        {
            const string qrs = @"SELECT DataWarehouse_key, ServerName, DBName,[Schema], Username,[PasswordE],COALESCE(AuthenticationType,0) as AuthenticationType ,[Enabled],[MultiTenant]  
                             FROM DataWarehouse WHERE Enabled = 1 ORDER BY ServerName, DBName,[Schema]";

            // Cleared so that a reload after add or modify does not keep entries for rows that no
            // longer qualify.
            if (DWlist.Count > 0)
                DWlist.Clear();

            DataTable dW = new DataTable();
            dW.Columns.Add("ID");
            dW.Columns.Add("DataWarehouse_key");
            dW.Columns.Add("ServerName");
            dW.Columns.Add("DBName");
            dW.Columns.Add("Schema");
            dW.Columns.Add("MultiTenant");

            using (SqlConnection sqcon = new SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                sqcon.Open();

                SqlCommand sqcmd = new SqlCommand(qrs, sqcon);

                SqlDataReader dWCursor = sqcmd.ExecuteReader();
                while (dWCursor.Read())
                {
                    string ID = (dWCursor["DataWarehouse_key"]?.ToString() + "  -  " + dWCursor["ServerName"]?.ToString() +
                                 "  -  " + dWCursor["DBName"]?.ToString() +
                                 "  -  " + (dWCursor["Schema"].ToString() == String.Empty ? "<Entity ID>" : dWCursor["Schema"].ToString()) +
                                 "  -  " + (dWCursor["MultiTenant"].ToString() == "1" ? "Multi - Tenant" : "Only - Tenant"));

                    bool fl_Crypt_Upgrade = true;
                    // The password is decrypted once here, and the plain value travels in the
                    // record into DSDataWarehouse.Password.
                    string passwD_Iv = new DSCCrypto().PSDecrypt(dWCursor["PasswordE"].ToString().Trim(), ref fl_Crypt_Upgrade);

                    if (!DWlist.ContainsKey(ID))
                    {
                        // COALESCE in the query turns a NULL AuthenticationType into 0, so
                        // int.Parse always receives a number from this column.
                        StDataWarehouse dwData = new StDataWarehouse
                        {
                            DataWarehouse_key = dWCursor["DataWarehouse_key"].ToString(),
                            ServerName = dWCursor["ServerName"].ToString(),
                            DBName = dWCursor["DBName"].ToString(),
                            Schema = dWCursor["Schema"].ToString(),
                            Username = dWCursor["Username"].ToString(),
                            Password = passwD_Iv,
                            AuthenticationType = int.Parse(dWCursor["AuthenticationType"].ToString()),
                            Enabled = dWCursor["Enabled"].ToString(),
                            MultiTenant = dWCursor["MultiTenant"].ToString()
                        };

                        DataRow dRow = dW.NewRow();
                        dRow["ID"] = ID;
                        dRow["DataWarehouse_key"] = dwData.DataWarehouse_key;
                        dRow["ServerName"] = dwData.ServerName;
                        dRow["DBName"] = dwData.DBName;
                        dRow["Schema"] = dwData.Schema;
                        // The grid shows Yes/No, while the record keeps the raw "1" that
                        // UpdateCurrentDwData tests.
                        dRow["MultiTenant"] = dwData.MultiTenant.Equals("1") ? "Yes" : "No";
                        dW.Rows.Add(dRow);

                        DWlist.Add(ID, dwData);
                    }
                }
                sqcon.Close();

                // Binding raises DataBindingComplete, which reselects the row of the currently
                // active warehouse.
                dgDWS.DataSource = dW;
            }
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
        }


        /// <summary>
        /// Doubles single quotes in both values before formatting them into the UPDATE. When
        /// ExecuteNonQuery returns false, it logs DW501 and returns, leaving the form open and
        /// ConfirmReturn unchanged.
        /// </summary>
        private void bConfirm_Click(object sender, EventArgs e)
        {
            const string qCMD = @"UPDATE [Entity] SET [DataWarehouse_Key] = '{0}' WHERE [Entity_key] = '{1}'";
            try
            {
                if (!DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(string.Format(qCMD, (DWlist[selectedDW].DataWarehouse_key ?? "").Replace("'", "''"), Default.vEntity_Key.ToString().Trim().Replace("'", "''"))))
                {
                    Default.DSUtilLog("[DS ERROR: DW501] Data Warehouse (" + DWlist[selectedDW].DBName + ") exchange failed.", "", Default.gAppCnstETLProdNam, 1);
                    return;
                }

                // Both connectors get ControlTableCreate set before UpdateCurrentDwData activates
                // the new warehouse.
                bool controleTabR = true;
                DSC.DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = controleTabR;
                DSC.DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = controleTabR;

                // This must come before the log call, because the log reads the server and
                // database from the freshly updated DSDataWarehouse.
                UpdateCurrentDwData();

                Default.DSUtilLog(DSSecurity.User_UserName + ",Data Warehouse selected: [" +
                            DSDataWarehouse.ServerName + "].[" + DSDataWarehouse.DBName + "]", "", Default.gAppCnstETLProdNam, 100, true);

                // This tells the caller, including the unattended load path, that a warehouse was
                // saved.
                Default.ConfirmReturn = true;
                Close();
            }
            catch (Exception sqle)
            {
                // A missing selection (KeyNotFoundException) or a database error ends up here as a
                // message box, and the form stays open.
                MessageBox.Show(sqle.Message);
            }
        }

        /// <summary>
        /// Copies the selected record into the static DSDataWarehouse, where MultiTenant "1"
        /// becomes true, then refreshes the footnote and activates the warehouse. The GetDevice
        /// task is started and not awaited, so this method returns before it finishes.
        /// </summary>
        private void UpdateCurrentDwData()
        {
            DSDataWarehouse.DBName = DWlist[selectedDW].DBName;
            DSDataWarehouse.Username = DWlist[selectedDW].Username;
            DSDataWarehouse.Password = DWlist[selectedDW].Password;
            DSDataWarehouse.DBName = DWlist[selectedDW].DBName;
            DSDataWarehouse.ServerName = DWlist[selectedDW].ServerName;
            DSDataWarehouse.Schema_BaseName = DWlist[selectedDW].Schema;
            DSDataWarehouse.Key = DWlist[selectedDW].DataWarehouse_key;
            DSDataWarehouse.AutenticationType = DWlist[selectedDW].AuthenticationType;
            DSDataWarehouse.MultiTenant = DWlist[selectedDW].MultiTenant == "1";

            Default.DSGetInterface_footnote();

            Default.ActivateDataWarehouse();

            var t = new System.Threading.Tasks.Task(() => DSInfo.GetDevice(true));
            t.Start();
        }

        /// <summary>
        /// Hides this form while the modal dialog is open and reloads so a new record appears. It
        /// shows itself again only when both flags are on, which keeps it hidden for the unattended
        /// load sequence.
        /// </summary>
        private void bNew_Click(object sender, EventArgs e)
        {
            this.Hide();
            CTDataWSQL newDW = new CTDataWSQL();
            newDW.ShowDialog();
            FillDwGrid();
            if (DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on)
                this.Show();
        }

        private void bModify_Click(object sender, EventArgs e)
        {
            this.Hide();
            try
            {
                // The dialog receives the selected record to edit. ConfirmReturn is reset first so
                // that only the dialog can set it, and any exception, such as an empty selection,
                // is swallowed so the list still reloads.
                CTDataWSQL newDW = new CTDataWSQL() {DW_Updating = DWlist[selectedDW.ToString()]};
                Default.ConfirmReturn = false;
                newDW.ShowDialog();
            }
            catch
            {
            }
            FillDwGrid();
            if (DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on)
                this.Show();

            // Reapplies the edited record to the shared state; by this point the reload's binding
            // has reselected the active warehouse's row.
            if (Default.ConfirmReturn)
                UpdateCurrentDwData();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void dgDWS_SelectionChanged(object sender, EventArgs e)
        {

            // Save is enabled only while a real row is selected, and selectedDW follows it,
            // becoming empty otherwise.
            bConfirm.Enabled = !(dgDWS.SelectedRows.Count == 0) && !(dgDWS.SelectedRows[0].Index < 0);
            selectedDW = bConfirm.Enabled ? dgDWS.SelectedRows[0].Cells["ID"].Value.ToString() : "";
        }

        private void dgDWS_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // The ID cell is kept only as the lookup key, so it is shrunk to 2 px (below the default
            // minimum width of 5, which would refuse it).
            dgDWS.Columns["ID"].MinimumWidth = 2;
            dgDWS.Columns["ID"].Width = 2;
            // The first row whose key equals the active DSDataWarehouse.Key is selected. If none
            // matches, the grid keeps its default selection.
            foreach (DataGridViewRow dr in dgDWS.Rows)
            {
                if (dr.Cells["DataWarehouse_key"].Value.ToString().Equals(DSDataWarehouse.Key))
                {
                    dr.Selected = true;
                    // Mono then moves the selection to the list position: the current cell takes it along.
                    dgDWS.CurrentCell = dr.Cells["DataWarehouse_key"];
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout. AcceptButton maps Enter to save, CancelButton maps Escape to
        /// cancel, and the grid allows only one read-only row to be selected at a time.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataWarehouse));
            this.label2 = new System.Windows.Forms.Label();
            this.bNew = new System.Windows.Forms.Button();
            this.bModify = new System.Windows.Forms.Button();
            this.bConfirm = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dgDWS = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(2, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(740, 29);
            this.label2.TabIndex = 24;
            this.label2.Text = "Data Warehouse List";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bNew
            // 
            this.bNew.Location = new System.Drawing.Point(526, 319);
            this.bNew.Name = "bNew";
            this.bNew.Size = new System.Drawing.Size(66, 23);
            this.bNew.TabIndex = 25;
            this.bNew.Text = "Add New";
            this.bNew.UseVisualStyleBackColor = true;
            this.bNew.Click += new System.EventHandler(this.bNew_Click);
            // 
            // bModify
            // 
            this.bModify.Location = new System.Drawing.Point(600, 319);
            this.bModify.Name = "bModify";
            this.bModify.Size = new System.Drawing.Size(66, 23);
            this.bModify.TabIndex = 26;
            this.bModify.Text = "Modify";
            this.bModify.UseVisualStyleBackColor = true;
            this.bModify.Click += new System.EventHandler(this.bModify_Click);
            // 
            // bConfirm
            // 
            this.bConfirm.Location = new System.Drawing.Point(673, 319);
            this.bConfirm.Name = "bConfirm";
            this.bConfirm.Size = new System.Drawing.Size(66, 23);
            this.bConfirm.TabIndex = 27;
            this.bConfirm.Text = "Save";
            this.bConfirm.UseVisualStyleBackColor = true;
            this.bConfirm.Click += new System.EventHandler(this.bConfirm_Click);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(453, 319);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(66, 23);
            this.bCancel.TabIndex = 28;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(2, 52);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(740, 4);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 41;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            this.pictureBox2.WaitOnLoad = true;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 314);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 82;
            this.lResale.Text = "Resales";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(5, 304);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(735, 1);
            this.panel1.TabIndex = 81;
            // 
            // dgDWS
            // 
            this.dgDWS.AllowUserToAddRows = false;
            this.dgDWS.AllowUserToDeleteRows = false;
            this.dgDWS.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgDWS.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgDWS.BackgroundColor = System.Drawing.Color.White;
            this.dgDWS.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgDWS.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgDWS.Location = new System.Drawing.Point(1, 56);
            this.dgDWS.MultiSelect = false;
            this.dgDWS.Name = "dgDWS";
            this.dgDWS.ReadOnly = true;
            this.dgDWS.RowHeadersVisible = false;
            this.dgDWS.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgDWS.Size = new System.Drawing.Size(744, 242);
            this.dgDWS.TabIndex = 84;
            this.dgDWS.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgDWS_DataBindingComplete);
            this.dgDWS.SelectionChanged += new System.EventHandler(this.dgDWS_SelectionChanged);
            // 
            // CTDataWarehouse
            // 
            this.AcceptButton = this.bConfirm;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(744, 353);
            this.Controls.Add(this.dgDWS);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bConfirm);
            this.Controls.Add(this.bModify);
            this.Controls.Add(this.bNew);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataWarehouse";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Warehouse List";
            this.Load += new System.EventHandler(this.CTDataWarehouse_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgDWS)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
