/*
 * Edits the SQL Server connection settings of one data warehouse record and writes them to the
 * metadata database. The caller sets DW_Updating before the form loads. A non-empty key puts the
 * form in edit mode; otherwise it creates a new record. Load copies the record into the controls.
 * The database-name combo is filled from the server's sys.databases list in edit mode, or left as
 * free text in new mode. Save or Update writes the DataWarehouse row and stamps the current Entity
 * row. Create now issues CREATE DATABASE on the target server and, if that succeeds, runs the same
 * save path.
 */
#region [SkyNet]

using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows.Forms;

#endregion [SkyNet]

namespace EvveRo
{
    /// <summary>
    /// Dialog for one SQL Server data warehouse connection. Load, the database-name handlers and
    /// the save handlers share the combo's items and text, plus the Newdatabase and Editdatabase
    /// fields.
    /// </summary>
    public class CTDataWSQL : Form
    {
        private System.ComponentModel.IContainer components;

        private Label label6;
        private Label lpassword;
        private Label lusername;
        private RadioButton AutenticationSQL;
        private RadioButton AutenticationW;
        private Button bCancel;
        private TextBox Password;
        private TextBox Username;
        private Label label3;
        private Label FTitle;
        private PictureBox pictureBox1;
        private TextBox tServerName;
        private Label label1;
        private Panel panel1;
        private ComboBox cDBName;
        private Button BSave;
        private Label FTitle2;
        private Button bRefresh;
        private TextBox tSchema;
        private Label label2;
        private CheckBox cPublic;
        private Label label4;
        private Button bCreatenow;
        private ComboBox Autentication;
        private Label label5;
        private CheckBox checkBox1;
        private DSComboDevices cbAgent;
        private DSComboDevices dsComboBox1;

        #region [Attributes]

        /// <summary>
        /// Record shown and saved by the form. It must be assigned before Load, because IsUpdating
        /// and DataS_Load dereference it without a null check.
        /// </summary>
        public StDataWarehouse DW_Updating { get; set; }
        public DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Placeholder text put into the database combo for a new warehouse. DatabaseConnect and
        /// bCreatenow_Click compare against it so the placeholder is never treated as a real name.
        /// </summary>
        private string Newdatabase = "New Database";
        /// <summary>
        /// Database name the user is working with. It is set from the combo text by CheckConnect,
        /// the double-click handler and the normalisation blocks. DatabaseConnect then looks for it
        /// in the server list in preference to DW_Updating.DBName.
        /// </summary>
        private string Editdatabase = string.Empty;

        #endregion [Attributes]

        #region [Function]

        /// <summary>
        /// Builds the controls, then takes entry 1 of Default.dicDataSource as the current data
        /// source. Any exception from that lookup, such as a missing key, is swallowed and leaves
        /// currDataSource null.
        /// </summary>
        public CTDataWSQL()
        {
            InitializeComponent();

            try
            {
                currDataSource = Default.dicDataSource[1];
            }
            catch
            {
            }
        }

        /// <summary>
        /// Edit mode means the record already has a key: a non-null, non-empty DataWarehouse_key. A
        /// null DW_Updating makes this throw.
        /// </summary>
        private bool IsUpdating()
        {
            return DW_Updating.DataWarehouse_key != null && DW_Updating.DataWarehouse_key != string.Empty;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Load handler. It copies DW_Updating into the controls and sets button states for edit or
        /// new mode. Any exception is logged and the form still opens with whatever was filled so
        /// far.
        /// </summary>
        private void DataS_Load(object sender, EventArgs e)
        {
            try
            {
                // The device selector is only shown and usable when UIADM_on is set.
                cbAgent.Visible = cbAgent.Enabled = DSC.DSConstantArea.UIADM_on;

                if (IsUpdating())
                {
                    FTitle.Text = "Modify Data Warehouse";
                    bRefresh.Enabled = true;
                    // In edit mode, refresh is on and create is off. Create is only turned back on
                    // once a database name is found missing on the server.
                    bCreatenow.Enabled = !bRefresh.Enabled;
                }
                else
                {
                    FTitle.Text = "New Data Warehouse";
                    bRefresh.Enabled = false;
                    bCreatenow.Enabled = false;
                }

                // Selecting index 0 first fires Autentication_SelectedIndexChanged at least once,
                // so the login fields get their enabled state even when the stored type is also 0.
                // The next assignment would then cause no change event.
                Autentication.SelectedIndex = 0;

                // Cleared while the controls are being filled and set back to true at the end of
                // the load, once the values are in place.
                Default.gAppFlagLockAtivate = false;

                Autentication.SelectedIndex = DW_Updating.AuthenticationType;

                tServerName.Text = DW_Updating.ServerName;
                Username.Text = DW_Updating.Username;
                Password.Text = DW_Updating.Password;
                tSchema.Text = DW_Updating.Schema;
                // The device comes from the global DSC.DSDataWarehouse.DW_AgentKey, not from
                // DW_Updating.
                cbAgent.SelectedValue = DSC.DSDataWarehouse.DW_AgentKey.ToString();
                
                if (!string.IsNullOrEmpty(DW_Updating.DBName) || !string.IsNullOrEmpty(cDBName.Text.Trim()))
                {
                    // Text already typed in the combo wins over the stored database name. For
                    // example, stored "Sales" with combo text "Sales2" uses "Sales2".
                    string vDBName = DW_Updating.DBName;
                    if (!string.IsNullOrEmpty(cDBName.Text.Trim()))
                    {
                        vDBName = cDBName.Text.Trim();
                    }
                    
                    cDBName.Items.Clear();
                    if (cDBName.Items.Count > 0)
                    {
                        int ind = cDBName.Items.IndexOf(vDBName);

                        if (ind >= 0)
                        {
                            cDBName.SelectedIndex = ind;
                        }
                        else
                        {
                            cDBName.Items.Add(vDBName);
                            cDBName.SelectedIndex = cDBName.Items.IndexOf(vDBName);
                            bCreatenow.Enabled = true;
                            MessageBox.Show("This database was not located on the server, to create it click on the create now button.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        // With the list empty, the chosen name is shown as plain combo text rather
                        // than as a selected item.
                        cDBName.Text = vDBName;
                    }
                }
                else
                {
                    // No stored or typed name means a new database: the combo shows the
                    // placeholder, has no selected item and stays editable.
                    bRefresh.Visible = true;

                    //Force to new database path
                    Checkbutton(Newdatabase);
                    cDBName.Items.Clear();
                    cDBName.Text = Newdatabase;
                    Editdatabase = cDBName.Text.Trim();
                    cDBName.SelectedIndex = -1;
                    cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                }
                
                // Only the exact string "1" counts as multi-tenant. Null, empty or any other value
                // leaves the box unchecked.
                cPublic.Checked = (DW_Updating.MultiTenant == "1");

                // In install/config mode the host drives the form, so Save, Back and the large
                // title are hidden and the smaller heading is shown instead.
                if (Default.gAppFlagInstall_Config_Mode)
                {
                    BSave.Visible = bCancel.Visible = FTitle.Visible = false;
                    FTitle2.Visible = true;
                }
                Default.ConfigNavgate = 0;

                Default.gAppFlagLockAtivate = true;

                // The record with key "1" opens read-only: Save and every connection field are
                // disabled.
                if (DW_Updating.DataWarehouse_key == "1")
                {
                    BSave.Enabled = false;
                    tServerName.Enabled = false;
                    Autentication.Enabled = false;
                    Username.Enabled = false;
                    Password.Enabled = false;
                    tSchema.Enabled = false;
                    cDBName.Enabled = false;
                    bRefresh.Enabled = false;
                    cPublic.Enabled = false;
                }

                // Under UIADM_on the multi-tenant flag cannot be changed, even on an editable
                // record.
                if (DSC.DSConstantArea.UIADM_on)
                {
                    label5.Enabled = cPublic.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Logging is the only reaction. The form is not closed and the user sees no
                // message box.
                Default.DSUtilLog("Error ETL - DataS_Load : " + ex.Message, ex.StackTrace, Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Insert path for a new warehouse, called from BSave_Click. It inserts the DataWarehouse
        /// row, reads back its identity and links it to the current Entity. Then it publishes the
        /// new key globally and records the device's last assignment.
        /// </summary>
        private void Save(object sender, EventArgs e)
        {
            //Save
            bool encriptar = true;
            // The password is stored only in the form returned by PSencrypt. An empty result is
            // written as NULL.
            DSCCrypto dscript = new DSCCrypto();
            string v = dscript.PSencrypt(Password.Text.Trim(), encriptar);

            // SCOPE_IDENTITY returns the key generated by this INSERT. ExecuteScalar hands it back
            // as ResultInsert, the key used below.
            string queryString =
                @"
                        INSERT INTO [DataWarehouse] 
							([ServerName],[DBName],[Schema],[Username],[Enabled],[MultiTenant],[PasswordE],AuthenticationType,[UpdatedAt],[CreatedAt],DeviceFullName, AgentDevice_Key) 
						VALUES(@ServerName, @DBName, @Schema, @Username, @Enabled, @MultiTenant, @PasswordE, @AuthenticationType,
								getdate(), getdate(),@DeviceFullName, @AgentDevice_Key); 
                                SELECT SCOPE_IDENTITY()";

            // An empty device selection makes this throw before anything is written. BSave_Click
            // shows the exception message and the form stays open.
            int iAgentKey = int.Parse(cbAgent.SelectedValue.ToString());

            // Blank schema, login and encrypted password become DBNull, so the columns hold NULL
            // rather than empty strings. Enabled is always 1. AuthenticationType is the combo
            // index, 0 to 7.
            SqlParameter[] args =
                {
                    new SqlParameter("@ServerName", SqlDbType.VarChar, 200) {Value = tServerName.Text.ToString().Trim()},
                    new SqlParameter("@DBName", SqlDbType.VarChar, 200) {Value = cDBName.Text.Trim()},
                    new SqlParameter("@Schema", SqlDbType.VarChar, 200)
                        { Value = (!string.IsNullOrEmpty(tSchema.Text.Trim()) ? tSchema.Text.Trim() : (object) DBNull.Value) },
                    new SqlParameter("@Username", SqlDbType.VarChar, 200)
                        { Value = (!string.IsNullOrEmpty(Username.Text.Trim()) ? Username.Text.Trim() : (object) DBNull.Value) },
                    new SqlParameter("@Enabled", SqlDbType.Bit) {Value = 1},
                    new SqlParameter("@MultiTenant", SqlDbType.Bit) {Value = cPublic.Checked ? 1 : 0 },
                    new SqlParameter("@PasswordE", SqlDbType.VarChar, 400)
                        { Value = (!string.IsNullOrEmpty(v.ToString().Trim()) ? v : (object) DBNull.Value) },
                    new SqlParameter("@AuthenticationType", SqlDbType.Int) {Value = Autentication.SelectedIndex},
                    new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) {Value = ds.tools.lib.DSUtil.DSAgentFullName(iAgentKey)},
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = iAgentKey}
                };

            // Runs on its own before the Entity update. If anything below fails, such as a
            // non-numeric vEntity_Key in int.Parse, the inserted row remains.
            int ResultInsert =
                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(queryString, args);

            //Update id do datawarehouse
            queryString =
                //Update na data do ultimo save
                @"UPDATE [Entity] SET DataWarehouse_Key = @DataWarehouse_Key,[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = @Page_Source_EditingUser,UpdatedAt = getdate() 
							  WHERE Entity_Key = @Entity_Key";
            // Links the current Entity, identified by Default.vEntity_Key, to the new warehouse
            // and stamps its save time and editing user.
            SqlParameter[] args2 =
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(Default.vEntity_Key)},
                    new SqlParameter("@DataWarehouse_Key", SqlDbType.Int)
                    {
                        Value = ResultInsert
                    },
                    new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) {Value = Default.vUser_Key.Trim()}
                };

            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(queryString,
                                                                                       EvveRo.RENBELIX
                                                                                            .DSConstantArea.
                                                                                            DefaultCommandTimeout,
                                                                                       true, true, args2, false);

            // Called only after both writes have been sent.
            CTBase.SetUpdatedAt_byDSource();

            // Publishes the new key as a string through the global DSDataWarehouse.Key.
            EvveRo.RENBELIX.DSDataWarehouse.Key = ResultInsert.ToString();

            EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(iAgentKey, true);

            // Writes an audit line with the user name and the server;database;schema triple.
            Default.DSUtilLog(DSSecurity.User_UserName + ",New Data Warehouse saved: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Text.Trim() + ";" + tSchema.Text.ToString().Trim(), "", EvveRo.Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, DSC.DSConstantArea.EnvrmDominio_on && DSC.DSConstantArea.UIADM_on, 0, 0);

            Close();
        }


        /// <summary>
        /// Edit path, called from BSave_Click when IsUpdating holds. Both UPDATE statements go to
        /// the server as one batch in a single ExecuteNonQuery call. The stored record is then
        /// re-activated by its existing key.
        /// </summary>
        private void Update(object sender, EventArgs e)
        {
            bool encriptar = true;
            var dscript = new DSCCrypto();
            // Encrypted the same way as in Save, so both paths store the same form of the
            // password.
            string v = dscript.PSencrypt(Password.Text.Trim(), encriptar);

            string queryString =
                @"UPDATE [DataWarehouse] SET [ServerName]=@ServerName,
                [DBName]=@DBName,
                [Schema] = @Schema, 
                [Username] = @Username,
                [PasswordE] = @PasswordE,
                [MultiTenant]= @MultiTenant,
				AuthenticationType = @AuthenticationType,
                [UpdatedAt] = getdate(), 
				DeviceFullName = @DeviceFullName, 
				AgentDevice_Key = @AgentDevice_Key
                WHERE DataWarehouse_Key=@DataWarehouse_Key; 
                UPDATE [Entity] SET DataWarehouse_Key = DataWarehouse_Key ,[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = @Page_Source_EditingUser,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key";

            // Same value rules as Save: blank schema, login and encrypted password become NULL.
            // The device key is parsed from cbAgent here and again for @AgentDevice_Key, so an
            // empty selection throws before any write.
            SqlParameter[] args =
                {
                    new SqlParameter("@ServerName", SqlDbType.VarChar, 200) {Value = tServerName.Text.ToString().Trim()},
                    new SqlParameter("@DBName", SqlDbType.VarChar, 200) {Value = cDBName.Text.Trim()},
                    new SqlParameter("@Schema", SqlDbType.VarChar, 200)
                        { Value = (!string.IsNullOrEmpty(tSchema.Text.Trim()) ? tSchema.Text.Trim() : (object) DBNull.Value) },
                    new SqlParameter("@Username", SqlDbType.VarChar, 200)
                        { Value = (!string.IsNullOrEmpty(Username.Text.Trim()) ? Username.Text.Trim() : (object) DBNull.Value) },
                    new SqlParameter("@Enabled", SqlDbType.Bit) {Value = 1},
                    new SqlParameter("@MultiTenant", SqlDbType.Bit) {Value = cPublic.Checked ? 1 : 0 },
                    new SqlParameter("@PasswordE", SqlDbType.VarChar, 400)
                        { Value = (!string.IsNullOrEmpty(v.ToString().Trim()) ? v : (object) DBNull.Value) },
                    new SqlParameter("@AuthenticationType", SqlDbType.Int) {Value = Autentication.SelectedIndex},
                    new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) {Value = ds.tools.lib.DSUtil.DSAgentFullName(int.Parse(cbAgent.SelectedValue))},
                    new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) {Value = DW_Updating.DataWarehouse_key},
                    new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) {Value = Default.vUser_Key.Trim()},
                    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) {Value = int.Parse(cbAgent.SelectedValue)},
                    new SqlParameter("@Entity_Key", SqlDbType.Int) {Value =  int.Parse(Default.vEntity_Key)}
                };

            // Both statements share one parameter array. @DataWarehouse_Key picks the row to
            // change and @Entity_Key the Entity row to stamp.
            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(queryString,
                                                                                       EvveRo.RENBELIX
                                                                                            .DSConstantArea.
                                                                                            DefaultCommandTimeout,
                                                                                       true, true,
                                                                                       args, false);

            CTBase.SetUpdatedAt_byDSource();

            // After the write, the edited warehouse is set and activated through Default so the
            // rest of the application picks up the new settings.
            Default.SetDataWarehouse(DW_Updating.DataWarehouse_key);
            Default.ActivateDataWarehouse();

            EvveRo.RENBELIX.DSDataWarehouse.Key = DW_Updating.DataWarehouse_key;

            Default.DSUtilLog(DSSecurity.User_UserName + ",Data Warehouse modified: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Text.Trim() + ";" + tSchema.Text.ToString().Trim(), "", EvveRo.Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, DSC.DSConstantArea.EnvrmDominio_on && DSC.DSConstantArea.UIADM_on, 0, 0);

            Close();
        }

        /// <summary>
        /// Builds the connection string from the current controls. The authentication index is cast
        /// straight to SqlServerAutentication, so the combo's item order must match that enum. Only
        /// a selected combo item is used as the database. Typed text with no selection gives "", a
        /// connection with no database name.
        /// </summary>
        private string MountConnString()
        {
            return ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer(
                (ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex,
                tServerName.Text.Trim(),
                cDBName.SelectedIndex >= 0 ? cDBName.Items[cDBName.SelectedIndex].ToString().Trim() : "",
                Username.Text.Trim(),
                Password.Text.Trim());
        }

        /// <summary>
        /// Enter turns typed text that is not in the list into a new selected item, then runs the
        /// connect logic.
        /// </summary>
        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                if (cDBName.SelectedIndex < 0 && cDBName.Text != "")
                {
                    cDBName.Items.Add(cDBName.Text);
                    cDBName.SelectedIndex = cDBName.Items.Count - 1;
                }
                CheckConnect();
            }
        }

        /// <summary>
        /// Focusing the combo loads databases only when the list is empty, so an existing list is
        /// not re-queried on every focus.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (cDBName.Items.Count == 0)
            {
                CheckConnect();
            }
        }

        /// <summary>
        /// Reduces the combo to the single name given and selects it. Refresh is disabled and
        /// Create now enabled, so the name can be created as a new database.
        /// </summary>
        private void Checkbutton(string selement)
        {
            cDBName.Items.Clear();

            cDBName.Items.Add(selement);
            cDBName.SelectedIndex = 0;


            bRefresh.Enabled = false;
            bCreatenow.Enabled = !bRefresh.Enabled;
        }

        /// <summary>
        /// Lists the server's databases into the combo and selects the wanted one. If the wanted
        /// name is not on the server, it is appended and Create now is offered.
        /// </summary>
        private void DatabaseConnect()
        {
            // Built before the combo is reshaped below, so the connection uses whatever database
            // item is selected at this moment.
            string strConn = MountConnString();

            if (cDBName.Items.Count == 0)
            {
                if (cDBName.Text.Trim() != "")
                {
                    cDBName.Items.Clear();
                    // Typed text other than the placeholder becomes Editdatabase and the combo's
                    // only item.
                    if (cDBName.Text.Trim() != Newdatabase)
                    {
                        Editdatabase = cDBName.Text.Trim();
                        Checkbutton(Editdatabase);
                    }
                }
            }

            if (cDBName.Items.Count == 1)
            {
                cDBName.SelectedIndex = 0;
            }

            bRefresh.Enabled = true;
            bCreatenow.Enabled = !bRefresh.Enabled;

            try
            {
                using (SqlConnection conn = new SqlConnection(strConn))
                {
                    // Cleared before opening, so a failed connection leaves an empty list.
                    cDBName.Items.Clear();
                    conn.Open();
                    // A CommandTimeout of 0 lets the listing wait without limit.
                    SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases order by 1 ;", conn);
                    cmd.CommandTimeout = 0;
                    SqlDataReader dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        cDBName.Items.Add(dr.GetValue(0).ToString());
                    }
                    conn.Close();
                    cDBName.Refresh();
                    if (cDBName.Items.Count > 0)
                    {
                        cDBName.SelectedIndex = 0;
                        // Editdatabase, when set, takes priority over the stored DBName. For
                        // example, with Editdatabase "Sales" and a server returning master, model,
                        // msdb and tempdb, "Sales" is not found. It is appended at index 4,
                        // selected, and Create now is enabled with a notice.
                        string vDBName = DW_Updating.DBName;

                        if (!string.IsNullOrEmpty(Editdatabase.Trim()))
                        {
                            vDBName = Editdatabase.Trim();
                        }
                        
                        int ind = cDBName.Items.IndexOf(vDBName);

                        if (ind >= 0)
                        {
                            cDBName.SelectedIndex = ind;
                        }
                        else
                        {
                            cDBName.Items.Add(vDBName);
                            cDBName.SelectedIndex = cDBName.Items.IndexOf(vDBName);

                            bCreatenow.Enabled = true;
                            MessageBox.Show("This database was not located on the server, to create it click on the create now button.", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the list is emptied and the error is logged with full exception
                // information.
                cDBName.Items.Clear();

                if (cDBName.SelectedIndex == -1)
                    Default.DSUtilLog("The connection failed. Please check the credentials: " + DSC.DSConstantArea.gAppCstLineSkip + ex.Message, EvveRo.Default.GetExceptionInformation(ex).ToString(), EvveRo.Default.gAppCnstETLProdNam, 1, true, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Routes a database refresh by mode. Edit mode queries the server. New mode never contacts
        /// the server: it keeps the typed name, or the placeholder when blank, as editable free
        /// text with no list items.
        /// </summary>
        private void CheckConnect()
        {
            if (IsUpdating())
            {
                DatabaseConnect();
            }
            else
            {
                if (string.IsNullOrEmpty(cDBName.Text))
                {
                    cDBName.Text = Newdatabase;
                }
                Editdatabase = cDBName.Text.Trim();

                // Checkbutton enables Create now. The list it builds is then cleared, so only the
                // combo text remains.
                Checkbutton(Editdatabase);
                cDBName.Items.Clear();
                cDBName.Text = cDBName.Text;
                cDBName.SelectedIndex = -1;
                cDBName.DropDownStyle = ComboBoxStyle.DropDown;
            }
        }

        /// <summary>
        /// Save button handler. It dispatches to Update or Save by mode, then sets ConfirmReturn
        /// and closes. Any exception from either path is shown in a message box and the form stays
        /// open with ConfirmReturn unchanged.
        /// </summary>
        private void BSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A typed name with an empty list becomes the single selected item before the save
                // path runs.
                if (cDBName.Items.Count == 0 && cDBName.Text.Trim() != "")
                {
                    cDBName.Items.Clear();
                    cDBName.Items.Add(cDBName.Text.Trim());
                    cDBName.SelectedIndex = 0;
                }

                if (IsUpdating())
                {
                    Update(sender, e);
                }
                else
                {
                    Save(sender, e);
                }

                Default.ConfirmReturn = true;

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Double-clicking makes the current text the working database name and enables Create now
        /// for it.
        /// </summary>
        private void cDBName_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Editdatabase = cDBName.Text.Trim();
            Checkbutton(Editdatabase);
        }

        /// <summary>
        /// Reloads the database list, then drops it open when rows came back, which only the
        /// edit-mode server query produces.
        /// </summary>
        private void bRefresh_Click(object sender, EventArgs e)
        {
            cDBName.Items.Clear();
            CheckConnect();
            if (cDBName.Items.Count > 0)
            {
                cDBName.DroppedDown = true;
            }
        }

        /// <summary>
        /// Creates the database on the target server when it does not already exist, then saves
        /// through BSave_Click. Any failure is logged and returns without saving.
        /// </summary>
        private void bCreatenow_Click(object sender, EventArgs e)
        {
            // Built before the combo is normalised below, so the connection targets the database
            // item selected at this point, or none.
            string strConn = MountConnString();

            if (cDBName.Items.Count == 0)
            {
                if (cDBName.Text.Trim() != "")
                {
                    cDBName.Items.Clear();
                    if (cDBName.Text.Trim() != Newdatabase)
                    {
                        Editdatabase = cDBName.Text.Trim();
                        Checkbutton(Editdatabase);
                    }
                }
            }

            using (SqlConnection conn = new SqlConnection(strConn))
            {
                try
                {
                    conn.Open();

                    try
                    {
                        // Inside brackets, "]" is doubled so the name stays one identifier. For
                        // example, "a]b" gives "CREATE DATABASE [a]]b]; ALTER DATABASE [a]]b] SET
                        // RECOVERY SIMPLE". With nothing selected, the Items lookup throws and
                        // lands in the MD401 handler.
                        SqlParameter[] parameter =
                            {
                                new SqlParameter("@name", SqlDbType.NVarChar) {Value = cDBName.Items[cDBName.SelectedIndex].ToString().Trim()},
                                new SqlParameter("@command", SqlDbType.NVarChar)
                                {
                                    Value = "CREATE DATABASE [" + cDBName.Items[cDBName.SelectedIndex].ToString().Trim().Replace("]", "]]") +
                                            "]; ALTER DATABASE [" + cDBName.Items[cDBName.SelectedIndex].ToString().Trim().Replace("]", "]]") +
                                            "] SET RECOVERY SIMPLE"
                                }
                            };

                        // The existence check runs on the server against master.sys.databases. The
                        // DDL runs only when no database has that name, so repeated clicks do not
                        // fail on an existing database.
                        SqlCommand readCommand =
                            new SqlCommand(
                                @"IF NOT EXISTS (SELECT name FROM master.sys.databases 
								WHERE name = @name)  
                                EXECUTE(@command);", conn);
                        readCommand.CommandTimeout = 0;
                        readCommand.Parameters.AddRange(parameter);

                        readCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Failures after the connection opened, including the command itself, are
                        // reported as MD401 and stop before saving.
                        Default.DSUtilLog("[DS ERROR: MD401] Connection authentication failed. Check the authentication configuration, or the server may be unavailable. Click Save and try again later..", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true, 0, 0);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Failure to open the connection is reported as MD410 and also stops before
                    // saving.
                    Default.DSUtilLog("[DS ERROR: MD410] Connection authentication failed. Check the authentication configuration, or the server may be unavailable. Click Save and try again later..", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true, 0, 0);
                    return;
                }
            }
            // Reached only when the create step did not throw, so the record is saved with the new
            // database name.
            BSave_Click(sender, e);
        }

        /// <summary>
        /// Enables the login fields by authentication item. Index 2 ("Microsoft Entra MFA") enables
        /// the Username box but not Password. Indexes 1 and 3 (SQL Server and Entra Password)
        /// enable both. Every other index disables both. Save and Update still write whatever text
        /// the fields hold.
        /// </summary>
        private void Autentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (Autentication.SelectedIndex)
            {
                case 2:
                    lusername.Enabled = Password.Enabled = false;
                    lpassword.Enabled = Username.Enabled = true;
                    break;
                case 1:
                case 3:
                    lusername.Enabled = lpassword.Enabled = Username.Enabled = Password.Enabled = true;
                    break;
                default:
                    lusername.Enabled = lpassword.Enabled = Username.Enabled = Password.Enabled = false;
                    break;
            }
        }

        #endregion [Function]


        #region [Designer]

        /// <summary>
        /// Clean Resources.
        /// </summary>
        /// <param name="disposing">Determines if managed resources shold ne released.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The controls themselves are released
            // by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataWSQL));
            this.label6 = new System.Windows.Forms.Label();
            this.lpassword = new System.Windows.Forms.Label();
            this.lusername = new System.Windows.Forms.Label();
            this.AutenticationSQL = new System.Windows.Forms.RadioButton();
            this.AutenticationW = new System.Windows.Forms.RadioButton();
            this.bCancel = new System.Windows.Forms.Button();
            this.Password = new System.Windows.Forms.TextBox();
            this.Username = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cDBName = new System.Windows.Forms.ComboBox();
            this.BSave = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bRefresh = new System.Windows.Forms.Button();
            this.tSchema = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cPublic = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.bCreatenow = new System.Windows.Forms.Button();
            this.Autentication = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.dsComboBox1 = new EvveRo.CustomControls.DSComboDevices();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 233);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // lpassword
            // 
            this.lpassword.AutoSize = true;
            this.lpassword.Location = new System.Drawing.Point(4, 176);
            this.lpassword.Name = "lpassword";
            this.lpassword.Size = new System.Drawing.Size(56, 13);
            this.lpassword.TabIndex = 50;
            this.lpassword.Text = "Password:";
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(4, 153);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(36, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "Login:";
            // 
            // AutenticationSQL
            // 
            this.AutenticationSQL.AutoSize = true;
            this.AutenticationSQL.Location = new System.Drawing.Point(170, 121);
            this.AutenticationSQL.Name = "AutenticationSQL";
            this.AutenticationSQL.Size = new System.Drawing.Size(99, 17);
            this.AutenticationSQL.TabIndex = 2;
            this.AutenticationSQL.TabStop = true;
            this.AutenticationSQL.Text = "MS SQL Server";
            this.AutenticationSQL.UseVisualStyleBackColor = true;
            // 
            // AutenticationW
            // 
            this.AutenticationW.AutoSize = true;
            this.AutenticationW.Location = new System.Drawing.Point(94, 121);
            this.AutenticationW.Name = "AutenticationW";
            this.AutenticationW.Size = new System.Drawing.Size(69, 17);
            this.AutenticationW.TabIndex = 1;
            this.AutenticationW.TabStop = true;
            this.AutenticationW.Tag = "";
            this.AutenticationW.Text = "Windows";
            this.AutenticationW.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(174, 346);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // Password
            // 
            this.Password.Enabled = false;
            this.Password.Location = new System.Drawing.Point(94, 173);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(293, 20);
            this.Password.TabIndex = 4;
            this.Password.UseSystemPasswordChar = true;
            // 
            // Username
            // 
            this.Username.Enabled = false;
            this.Username.Location = new System.Drawing.Point(94, 150);
            this.Username.Name = "Username";
            this.Username.Size = new System.Drawing.Size(293, 20);
            this.Username.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 41;
            this.label3.Text = "Authentication:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Location = new System.Drawing.Point(3, 13);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(415, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Data Warehouse";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(94, 95);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 98);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(7, 335);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(3, 55);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(415, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // cDBName
            // 
            this.cDBName.FormattingEnabled = true;
            this.cDBName.Location = new System.Drawing.Point(94, 230);
            this.cDBName.Name = "cDBName";
            this.cDBName.Size = new System.Drawing.Size(270, 21);
            this.cDBName.TabIndex = 5;
            this.cDBName.Enter += new System.EventHandler(this.comboBox1_Enter);
            this.cDBName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cDBName_KeyDown);
            this.cDBName.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.cDBName_MouseDoubleClick);
            // 
            // BSave
            // 
            this.BSave.Location = new System.Drawing.Point(255, 346);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(75, 23);
            this.BSave.TabIndex = 7;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            this.BSave.Click += new System.EventHandler(this.BSave_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(3, 73);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(128, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Microsoft SQL Server";
            this.FTitle2.Visible = false;
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new System.Drawing.Point(364, 229);
            this.bRefresh.Margin = new System.Windows.Forms.Padding(2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new System.Drawing.Size(23, 22);
            this.bRefresh.TabIndex = 66;
            this.bRefresh.Click += new System.EventHandler(this.bRefresh_Click);
            // 
            // tSchema
            // 
            this.tSchema.Location = new System.Drawing.Point(94, 204);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(293, 20);
            this.tSchema.TabIndex = 67;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 207);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 68;
            this.label2.Text = "Schema:";
            // 
            // cPublic
            // 
            this.cPublic.AutoSize = true;
            this.cPublic.Checked = true;
            this.cPublic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cPublic.Location = new System.Drawing.Point(94, 257);
            this.cPublic.Name = "cPublic";
            this.cPublic.Size = new System.Drawing.Size(15, 14);
            this.cPublic.TabIndex = 69;
            this.cPublic.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 257);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(69, 13);
            this.label4.TabIndex = 70;
            this.label4.Text = "Multi-Tenant:";
            // 
            // bCreatenow
            // 
            this.bCreatenow.Location = new System.Drawing.Point(336, 346);
            this.bCreatenow.Name = "bCreatenow";
            this.bCreatenow.Size = new System.Drawing.Size(75, 23);
            this.bCreatenow.TabIndex = 71;
            this.bCreatenow.Text = "Create now";
            this.bCreatenow.UseVisualStyleBackColor = true;
            this.bCreatenow.Click += new System.EventHandler(this.bCreatenow_Click);
            // 
            // Autentication
            // 
            this.Autentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Autentication.FormattingEnabled = true;
            this.Autentication.Items.AddRange(new object[] {
            "Windows Authentication",
            "SQL Server Authentication",
            "Microsoft Entra MFA",
            "Microsoft Entra Password",
            "Microsoft Entra Integrated",
            "Microsoft Entra Service Principal",
            "Microsoft Entra Managed Identity",
            "Microsoft Entra Default"});
            this.Autentication.Location = new System.Drawing.Point(94, 121);
            this.Autentication.Name = "Autentication";
            this.Autentication.Size = new System.Drawing.Size(294, 21);
            this.Autentication.TabIndex = 197;
            this.Autentication.SelectedIndexChanged += new System.EventHandler(this.Autentication_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Enabled = false;
            this.label5.Location = new System.Drawing.Point(285, 257);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(81, 13);
            this.label5.TabIndex = 199;
            this.label5.Text = "PelvoTor Cloud:";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Enabled = false;
            this.checkBox1.Location = new System.Drawing.Point(373, 257);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(15, 14);
            this.checkBox1.TabIndex = 198;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(39, 277);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.Size = new System.Drawing.Size(354, 29);
            this.cbAgent.TabIndex = 200;
            this.cbAgent.Visible = false;
            // 
            // dsComboBox1
            // 
            this.dsComboBox1.AgentLabel = "Device:";
            this.dsComboBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.dsComboBox1.HaveWTS = false;
            this.dsComboBox1.Location = new System.Drawing.Point(4, 277);
            this.dsComboBox1.Name = "dsComboBox1";
            this.dsComboBox1.SelectedText = "";
            this.dsComboBox1.Size = new System.Drawing.Size(386, 29);
            this.dsComboBox1.TabIndex = 200;
            // 
            // CTDataWSQL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(421, 372);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.Autentication);
            this.Controls.Add(this.bCreatenow);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cPublic);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.cDBName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lpassword);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.AutenticationSQL);
            this.Controls.Add(this.AutenticationW);
            this.Controls.Add(this.Password);
            this.Controls.Add(this.Username);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataWSQL";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Data Warehouse - MS SQL Server";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion [Designer]
    }
}
