/*
 * Edits the SQL Server connection settings of one data warehouse record and writes them to the
 * metadata database. DataS_Load copies DW_Updating into the controls, and a non-empty key puts the
 * form in modify mode rather than add mode. BSave_Click then calls either Update, which rewrites
 * the row and stamps the entity, or Save, which inserts a row and links the current entity to the
 * new key. The database combo holds either a server listing from sys.databases (modify mode only)
 * or a single typed name, and bCreatenow creates a missing database before saving. The two tabs
 * are kept in step through tStrConn and the globals in DSDataWarehouse and Default.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using EvveRo.RENBELIX;
using ds.tools.lib;

namespace EvveRo
{
    public partial class CTDataWSQL : Form
    {
        /// <summary>
        /// Must be assigned before the form loads, because DataS_Load and IsUpdating read it
        /// without a null check. A non-empty DataWarehouse_key switches the whole form to modify
        /// mode.
        /// </summary>
        public StDataWarehouse DW_Updating { get; set; }

        /// <summary>
        /// Placeholder shown in the database combo for a new warehouse. DatabaseConnect and
        /// bCreatenow_Click compare against it so the placeholder is never remembered as a real
        /// name.
        /// </summary>
        private string Newdatabase = "New Database";
        /// <summary>
        /// Last database name the user typed, double-clicked or confirmed. After a server listing,
        /// DatabaseConnect reselects this name ahead of DW_Updating.DBName.
        /// </summary>
        private string Editdatabase = string.Empty;

        public CTDataWSQL()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a key that is neither null nor empty counts: "7" gives true, "" gives false. The
        /// result chooses Update over Save, decides whether the database name goes into the built
        /// connection string, and decides whether CheckConnect contacts the server.
        /// </summary>
        private bool IsUpdating()
        {
            return DW_Updating.DataWarehouse_key != null && DW_Updating.DataWarehouse_key != string.Empty;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            try
            {
                // The device picker is shown and usable only when UIADM_on is set.
                cbAgent.Visible = cbAgent.Enabled = DSConstantArea.UIADM_on;

                if (this.IsUpdating())
                {
                    FTitle.Text = "Modify Data Warehouse";
                    bRefresh.Enabled = true;
                    // Create-now is always set to the opposite of refresh, so in modify mode
                    // refresh is on and create is off.
                    bCreatenow.Enabled = !bRefresh.Enabled;

                    // A null stored string becomes empty. Any non-empty value makes the end of
                    // this method open the connection-string tab.
                    tStrConn.Text = DSDataWarehouse.SqlConnString != null ? DSDataWarehouse.SqlConnString.Trim() : string.Empty;
                }
                else
                {
                    FTitle.Text = "New Data Warehouse";
                    bRefresh.Enabled = false; bCreatenow.Enabled = false;
                    tStrConn.Text = "";
                }

                // Resetting to the first entry means that a different stored type raises
                // Autentication_SelectedIndexChanged on the next line, which enables the matching
                // login and password fields.
                Autentication.SelectedIndex = 0;

                Default.gAppFlagLockAtivate = false; //to not check the authentication 
                Autentication.SelectedIndex = DW_Updating.AuthenticationType;
                tServerName.Text = DW_Updating.ServerName;
                Username.Text = DW_Updating.Username;
                Password.Text = DW_Updating.Password;
                tSchema.Text = DW_Updating.Schema;
                // The device comes from the global DSDataWarehouse.DW_AgentKey, not from
                // DW_Updating.
                cbAgent.SelectedValue = DSDataWarehouse.DW_AgentKey.ToString();

                // Text already typed in the combo takes precedence over the stored DBName as the
                // name to display.
                if (!string.IsNullOrEmpty(DW_Updating.DBName) || !string.IsNullOrEmpty(cDBName.Text.Trim()))
                {
                    string _Data = DW_Updating.DBName;

                    if (!string.IsNullOrEmpty(cDBName.Text.Trim()))
                        _Data = cDBName.Text.Trim();

                    cDBName.Items.Clear();

                    if (cDBName.Items.Count > 0)
                    {
                        int _iDwName = cDBName.Items.IndexOf(_Data);

                        if (_iDwName >= 0)
                            cDBName.SelectedIndex = _iDwName;
                        else
                        {
                            cDBName.Items.Add(_Data);
                            cDBName.SelectedIndex = cDBName.Items.IndexOf(_Data);
                            bCreatenow.Enabled = true;

                            MessageBox.Show("This database was not located on the server, to create it click on the create now button.", Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                        cDBName.Text = _Data;
                }
                else
                {
                    bRefresh.Visible = true;
                    // New-warehouse path: Checkbutton leaves refresh off and create on, then the
                    // list is emptied and the selection removed so the placeholder remains as
                    // free, editable text.
                    Checkbutton(Newdatabase);
                    cDBName.Items.Clear();
                    cDBName.Text = this.Newdatabase;
                    this.Editdatabase = cDBName.Text.Trim();
                    cDBName.SelectedIndex = -1;
                    cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                }

                // MultiTenant is held as a string, and only exactly "1" ticks the box.
                cPublic.Checked = DW_Updating.MultiTenant == "1";

                // In install/config mode the save, back and large-title controls are hidden and
                // the smaller FTitle2 heading is shown instead.
                if (Default.gAppFlagInstall_Config_Mode)
                {
                    BSave.Visible = bCancel.Visible = FTitle.Visible = false;
                    FTitle2.Visible = true;
                }

                Default.ConfigNavgate = 0;
                Default.gAppFlagLockAtivate = true; // to  check the authentication fields

                // The record with key "1" is displayed read-only: saving and every connection
                // field are disabled.
                if (DW_Updating.DataWarehouse_key == "1")
                {
                    BSave.Enabled = false;
                    tServerName.Enabled = false; Autentication.Enabled = false; Username.Enabled = false;
                    Password.Enabled = false; tSchema.Enabled = false; cDBName.Enabled = false;
                    bRefresh.Enabled = false; cPublic.Enabled = false;
                }

                // When UIADM_on is set, the multi-tenant option is locked whatever the record
                // holds.
                if (DSConstantArea.UIADM_on)
                {
                    label5.Enabled = cPublic.Enabled = false;
                }

                if (tStrConn.Text.Trim() != string.Empty) //This causes the tabPage1 form fields to not be updated.
                {
                    // The handler is detached while tab 1 is selected in code, so
                    // tabProp_SelectedIndexChanged does not rebuild the string from the fields and
                    // overwrite the stored one. It is reattached straight afterwards.
                    this.tabProp.SelectedIndexChanged -= tabProp_SelectedIndexChanged;

                    this.tabProp.SelectedTab = this.tabProp.Controls[1] as TabPage; //Tab strConn is always at index 1
                    this.tabProp.SelectedIndexChanged += tabProp_SelectedIndexChanged;
                }
            }
            catch (Exception ex)
            {
                // Load errors are only logged, and the form still opens with whatever fields were
                // filled before the failure.
                Default.DSUtilLog("Error ETL - DataS_Load : " + ex.Message, ex.StackTrace, DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Inserts an enabled DataWarehouse row and reads its new identity through SCOPE_IDENTITY,
        /// then points the entity in Default.vEntity_Key at that key. The password is encrypted
        /// with PSencrypt in hex mode before storage.
        /// </summary>
        private void Save(object sender, EventArgs e)
        {
            bool gAppCryptHexa_on = true; DSCCrypto dSCCrypto = new DSCCrypto();
            string sPasswordE = dSCCrypto.PSencrypt(Password.Text.Trim(), gAppCryptHexa_on);

            string c = @"
                        INSERT INTO [DataWarehouse] 
							([ServerName],[DBName],[Schema],[Username],[Enabled],[MultiTenant],[PasswordE],AuthenticationType,[UpdatedAt],[CreatedAt],DeviceFullName, AgentDevice_Key, SqlConnString) 
						VALUES(@ServerName, @DBName, @Schema, @Username, @Enabled, @MultiTenant, @PasswordE, @AuthenticationType,
								getdate(), getdate(),@DeviceFullName, @AgentDevice_Key, @SqlConnString); 
                                SELECT SCOPE_IDENTITY()";

            // cbAgent.SelectedValue must parse as an int, and its designer default is "-1". A
            // parse failure throws before any SQL runs, and BSave_Click's catch logs it.
            int agentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // Empty schema, username or encrypted password are stored as NULL rather than as an
            // empty string.
            SqlParameter[] sqlParameter = {
					    new SqlParameter("@ServerName", SqlDbType.VarChar, 200) { Value = tServerName.Text.ToString().Trim()},
					    new SqlParameter("@DBName", SqlDbType.VarChar, 200) { Value = cDBName.Text.Trim()},
					    new SqlParameter("@Schema", SqlDbType.VarChar, 200) { Value = (!string.IsNullOrEmpty(tSchema.Text.Trim())) ? tSchema.Text.Trim() : (object)DBNull.Value},
					    new SqlParameter("@Username", SqlDbType.VarChar, 200) { Value = (!string.IsNullOrEmpty(Username.Text.Trim())) ? Username.Text.Trim() : (object)DBNull.Value},
					    new SqlParameter("@Enabled", SqlDbType.Bit) { Value = 1},
					    new SqlParameter("@MultiTenant", SqlDbType.Bit) { Value = (cPublic.Checked == true ? 1 : 0)},
					    new SqlParameter("@PasswordE", SqlDbType.VarChar, 400) { Value = (!string.IsNullOrEmpty(sPasswordE.ToString().Trim())) ? sPasswordE : (object)DBNull.Value},
					    new SqlParameter("@AuthenticationType", SqlDbType.Int) { Value = Autentication.SelectedIndex},
					    new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = DSUtil.DSWSFullName(agentKey)},
					    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = agentKey},
					    new SqlParameter("@SqlConnString", SqlDbType.VarChar) { Value = tStrConn.Text}

            };

            // The scalar identity becomes the warehouse key used both for the entity link and as
            // the active DSDataWarehouse.Key.
            int dwKey = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(c, sqlParameter);

            c = @"UPDATE [Entity] SET DataWarehouse_Key = @DataWarehouse_Key,[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = @Page_Source_EditingUser,UpdatedAt = getdate() 
							  WHERE Entity_Key = @Entity_Key";

            // The entity key is parsed only after the INSERT has run. A non-numeric vEntity_Key
            // therefore throws with the new row already inserted but not linked to the entity.
            sqlParameter = new SqlParameter[] {
					    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse(Default.vEntity_Key)},
					    new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = dwKey},
					    new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) { Value = Default.vUser_Key.Trim()}
            };
            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(c, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, sqlParameter);

            CTBase.SetUpdatedAt_byDSource();

            DSDataWarehouse.Key = dwKey.ToString();

            // Records a new assignment date for the chosen device after the row and the link
            // exist.
            DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(agentKey, true);
            Default.DSUtilLog(DSSecurity.User_UserName + ",New Data Warehouse saved: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Text.Trim() + ";" + tSchema.Text.ToString().Trim(), string.Empty, DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on, 0, 0);

            Close();
        }

        /// <summary>
        /// A single batch updates the DataWarehouse row chosen by DW_Updating.DataWarehouse_key and
        /// stamps the save time and editing user on the current entity.
        /// </summary>
        private void Update(object sender, EventArgs e)
        {
            bool gAppCryptHexa_on = true; DSCCrypto dSCCrypto = new DSCCrypto();
            string sPasswordE = dSCCrypto.PSencrypt(Password.Text.Trim(), gAppCryptHexa_on);

            SqlParameter[] sqlParameters = {
					    new SqlParameter("@ServerName", SqlDbType.VarChar, 200) { Value = tServerName.Text.ToString().Trim()},
					    new SqlParameter("@DBName", SqlDbType.VarChar, 200) { Value = cDBName.Text.Trim()},
					    new SqlParameter("@Schema", SqlDbType.VarChar, 200) { Value = (!string.IsNullOrEmpty(tSchema.Text.Trim())) ? tSchema.Text.Trim() : (object)DBNull.Value},
					    new SqlParameter("@Username", SqlDbType.VarChar, 200) { Value = (!string.IsNullOrEmpty(Username.Text.Trim())) ? Username.Text.Trim() : (object)DBNull.Value},
					    new SqlParameter("@Enabled", SqlDbType.Bit) { Value = 1},
					    new SqlParameter("@MultiTenant", SqlDbType.Bit) { Value = (cPublic.Checked == true ? 1 : 0)},
					    new SqlParameter("@PasswordE", SqlDbType.VarChar, 400) { Value = (!string.IsNullOrEmpty(sPasswordE.ToString().Trim())) ? sPasswordE : (object)DBNull.Value},
					    new SqlParameter("@AuthenticationType", SqlDbType.Int) { Value = Autentication.SelectedIndex},
					    new SqlParameter("@DeviceFullName", SqlDbType.VarChar, 200) { Value = DSUtil.DSWSFullName(int.Parse(cbAgent.SelectedValue))},
					    new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = DW_Updating.DataWarehouse_key},
					    new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) { Value = Default.vUser_Key.Trim()},
					    new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value = int.Parse(cbAgent.SelectedValue)},
					    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Int32.Parse(Default.vEntity_Key)},
					    new SqlParameter("@SqlConnString", SqlDbType.VarChar) { Value = tStrConn.Text}
            };


            DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(@"UPDATE [DataWarehouse] SET 
					[ServerName] = @ServerName,
					[DBName] = @DBName,
					[Schema] = @Schema, 
					[Username] = @Username,
					[PasswordE] = @PasswordE,
					[MultiTenant]= @MultiTenant,
					AuthenticationType = @AuthenticationType,
					[UpdatedAt] = getdate(), 
					DeviceFullName = @DeviceFullName, 
					AgentDevice_Key = @AgentDevice_Key,
					SqlConnString = @SqlConnString
                WHERE DataWarehouse_Key = @DataWarehouse_Key; 
                UPDATE [Entity] SET DataWarehouse_Key = DataWarehouse_Key ,[Page_Source_SavedAt] = Getdate() ,[Page_Source_EditingUser] = @Page_Source_EditingUser,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key", DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, sqlParameters);


            CTBase.SetUpdatedAt_byDSource();
            //Ativate  Data Warehouse New information
            Default.SetDataWarehouse(DW_Updating.DataWarehouse_key);
            Default.ActivateDataWarehouse();
            DSDataWarehouse.Key = DW_Updating.DataWarehouse_key;
            Default.DSUtilLog(DSSecurity.User_UserName + ",Data Warehouse modified: " + tServerName.Text.ToString().Trim() + ";" + cDBName.Text.Trim() + ";" + tSchema.Text.ToString().Trim(), string.Empty, DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, DSConstantArea.EnvrmDominio_on && DSConstantArea.UIADM_on, 0, 0);

            Close();

        }

        /// <summary>
        /// Builds the string from the selected authentication index cast to the builder's enum, the
        /// server, the login, the password passed through DSUnQuotMarks, and the current tStrConn
        /// text. The database name is passed only in modify mode; a new warehouse gets an empty
        /// name.
        /// </summary>
        private string MountConnString()
        {
            //Mount the connection string

            string connString = SqlServerConnBuilder.GetConnectionSqlServer((SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex,
                                                        tServerName.Text.Trim(), (IsUpdating() ? cDBName.Text.Trim() : ""), Username.Text.Trim(),
                                                        Default.DSUnQuotMarks(Password.Text.Trim()), tStrConn.Text);

            return connString;
        }

        /// <summary>
        /// Parses the text in tStrConn and overwrites the property-tab fields with the result. Save
        /// and Update read only those fields, so this is how an edited string reaches the database
        /// row.
        /// </summary>
        private void Unmount_StrConn(out string sServerName, out string sDBName, out string sUsername, out string sPassword, out int iAuthType)
        {
            SqlServerConnBuilder.UnMountConnectionSqlServer(tStrConn.Text.Trim(), out sServerName, out sDBName, out sUsername, out sPassword, out iAuthType);

            Autentication.SelectedIndex = iAuthType;
            tServerName.Text = sServerName;
            cDBName.Text = sDBName;
            Username.Text = sUsername;
            Password.Text = sPassword;
        }

        /// <summary>
        /// Return on a typed name that is not yet listed appends it, selects it, and then runs
        /// CheckConnect.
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
        /// Entering an empty combo triggers CheckConnect, which in modify mode lists the server's
        /// databases.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (cDBName.Items.Count == 0)
                CheckConnect();
        }

        /// <summary>
        /// Replaces the list with one selected entry and puts the buttons in "not on server" state:
        /// refresh off, create on.
        /// </summary>
        private void Checkbutton(string selement)
        {
            this.cDBName.Items.Clear();
            this.cDBName.Items.Add(selement);
            this.cDBName.SelectedIndex = 0;
            this.bRefresh.Enabled = false; bCreatenow.Enabled = !bRefresh.Enabled;
        }

        private void DatabaseConnect()
        {
            string connString = MountConnString();

            // With an empty list but typed text, the typed name is remembered and made the sole
            // entry. The placeholder is excluded, so it never becomes Editdatabase.
            if (this.cDBName.Items.Count == 0 && this.cDBName.Text.Trim() != "")
            {
                this.cDBName.Items.Clear();
                if (this.cDBName.Text.Trim() != this.Newdatabase)
                {
                    this.Editdatabase = this.cDBName.Text.Trim();
                    Checkbutton(this.Editdatabase);
                }
            }

            if (this.cDBName.Items.Count == 1)
                this.cDBName.SelectedIndex = 0;

            // Refresh on and create off is the default after a listing; create is re-enabled only
            // when the wanted name is missing from the server.
            this.bRefresh.Enabled = true; bCreatenow.Enabled = !bRefresh.Enabled;

            try
            {
                using (SqlConnection databaseConnection = new SqlConnection(connString))
                {
                    // The list is cleared before opening, so a failed connection leaves it empty.
                    this.cDBName.Items.Clear();
                    databaseConnection.Open();
                    // A CommandTimeout of 0 lets the listing wait without a time limit.
                    SqlDataReader reader = (new SqlCommand("SELECT name FROM sys.databases order by 1 ;", databaseConnection) { CommandTimeout = 0 }).ExecuteReader();

                    while (reader.Read())
                        this.cDBName.Items.Add(reader.GetValue(0).ToString());
                    databaseConnection.Close();
                    this.cDBName.Refresh();

                    if (this.cDBName.Items.Count > 0)
                    {
                        this.cDBName.SelectedIndex = 0;

                        // Reselects Editdatabase, falling back to DW_Updating.DBName. For example,
                        // with list {master, sales} and "sales" wanted, index 1 is chosen; with
                        // "dw2" wanted, it is appended, selected, create is enabled and the
                        // message is shown.
                        string _Data = DW_Updating.DBName;

                        if (!string.IsNullOrEmpty(this.Editdatabase.Trim()))
                            _Data = this.Editdatabase.Trim();

                        int _iDwName = this.cDBName.Items.IndexOf(_Data);

                        if (_iDwName >= 0)
                            this.cDBName.SelectedIndex = _iDwName;
                        else
                        {
                            this.cDBName.Items.Add(_Data);
                            this.cDBName.SelectedIndex = this.cDBName.Items.IndexOf(_Data);
                            bCreatenow.Enabled = true;

                            MessageBox.Show("This database was not located on the server, to create it click on the create now button.", Text.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the list is emptied and the error is logged when nothing is selected.
                this.cDBName.Items.Clear();

                if (this.cDBName.SelectedIndex == -1)
                    Default.DSUtilLog(@"[DS ERROR : 0414." + DSToolkitBase.LineNumber(389) + "] - The DW connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// In modify mode the server is queried. Otherwise there is no server contact: an empty
        /// name becomes the placeholder, the name is remembered, and the list is emptied so only
        /// free text remains, with Checkbutton's button state kept.
        /// </summary>
        private void CheckConnect()
        {
            if (IsUpdating())
            {
                DatabaseConnect();
                return;
            }

            if (string.IsNullOrEmpty(this.cDBName.Text))
                this.cDBName.Text = Newdatabase;

            this.Editdatabase = this.cDBName.Text.Trim();
            Checkbutton(this.Editdatabase);
            this.cDBName.Items.Clear();
            this.cDBName.Text = cDBName.Text;
            this.cDBName.SelectedIndex = -1;          
            this.cDBName.DropDownStyle = ComboBoxStyle.DropDown;
        }

        private void BSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A typed name with no list becomes the single selected item, so the later
                // bCreatenow code can index it.
                if (this.cDBName.Items.Count == 0 && this.cDBName.Text.Trim() != "")
                {
                    this.cDBName.Items.Clear();
                    this.cDBName.Items.Add(this.cDBName.Text.Trim());
                    this.cDBName.SelectedIndex = 0;
                }

                // From the string tab, the string is parsed into the fields and kept as
                // SqlConnString. From the property tab, the stored string is cleared, so the row
                // is saved with an empty SqlConnString.
                if (tabProp.SelectedIndex == 1) //Tab ConnString 
                {
                    Unmount_StrConn(out string sServerName_s, out string sDBName_s, out string sUsername_s, out string sPassword_s, out int iAuthType_s);
                }
                else
                    DSDataWarehouse.SqlConnString = tStrConn.Text = "";

                //Save the information to the MetaData database.
                if (IsUpdating())
                    Update(sender, e);
                else
                    Save(sender, e);

                // This is reached only if Save or Update completed. On an exception the error is
                // logged and the form stays open.
                Default.ConfirmReturn = true;
                this.Close();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: MD420] Save DW failed. Check the authentication configuration, or the server may be unavailable. Try again later..", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
            }
        }

        /// <summary>
        /// Double-clicking turns the current text into the single selected entry and sets create
        /// on, refresh off.
        /// </summary>
        private void cDBName_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.Editdatabase = this.cDBName.Text.Trim();
            Checkbutton(this.Editdatabase);
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            this.cDBName.Items.Clear();
            CheckConnect();
            // The dropdown opens only when CheckConnect produced items, which happens only in
            // modify mode with a reachable server.
            if (this.cDBName.Items.Count > 0)
                this.cDBName.DroppedDown = true;
        }

        private void bCreatenow_Click(object sender, EventArgs e)
        {
            string connString = MountConnString();

            // Same typed-name handling as DatabaseConnect, so a selected item exists for the
            // command below.
            if (this.cDBName.Items.Count == 0 && this.cDBName.Text.Trim() != "")
            {
                this.cDBName.Items.Clear();
                if (this.cDBName.Text.Trim() != this.Newdatabase)
                {
                    this.Editdatabase = this.cDBName.Text.Trim();
                    Checkbutton(this.Editdatabase);
                }
            }

            using (SqlConnection databaseConnection = new SqlConnection(connString))
            {
                try
                {
                    databaseConnection.Open();
                    // Reading Items[SelectedIndex] throws when nothing is selected; that happens
                    // inside the try, so it is logged and nothing is saved.
                    SqlParameter[] param = {new SqlParameter("@name",SqlDbType.NVarChar)
                                                {Value = this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim()},
                                           new SqlParameter("@command",System.Data.SqlDbType.NVarChar)
                                                {Value = "CREATE DATABASE [" + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim().Replace("]", "]]") +
                                                        "]; " +  "ALTER DATABASE [" + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim().Replace("]", "]]") +
                                                        "] SET RECOVERY SIMPLE"}};

                    // The dynamic command runs only when master.sys.databases has no database of
                    // that name, so an existing database is left untouched.
                    SqlCommand cmd = new SqlCommand(
@"IF NOT EXISTS (SELECT name FROM master.sys.databases 
								WHERE name = @name)  
                                EXECUTE(@command);", databaseConnection)
                    { CommandTimeout = 0 };
                    cmd.Parameters.AddRange(param);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog("[DS ERROR: MD410] Connection authentication failed. Check the authentication configuration, or the server may be unavailable. Click Save and try again later..", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                    return;
                }
            }
            // The normal save runs whether or not the database was created here; a failed
            // connection returns earlier without saving.
            BSave_Click(sender, e);
        }

        /// <summary>
        /// Indexes follow the designer list: 0 Windows, 1 SQL Server, 2 Entra MFA, 3 Entra
        /// Password, 4 to 7 other Entra modes. The index itself is stored as AuthenticationType, so
        /// reordering the list changes the meaning of saved rows.
        /// </summary>
        private void Autentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (Autentication.SelectedIndex)
            {
                case 1: //SQL Autentication
                    Username.Enabled = lpassword.Enabled = Password.Enabled = lusername.Enabled = true;
                    break;
                // MFA needs only a login, so the password field is disabled.
                case 2: //MFA Autentication
                    Username.Enabled = lusername.Enabled = true;
                    Password.Enabled = lpassword.Enabled = false;
                    break;
                case 3: //PASS Autentication 
                    Username.Enabled = lusername.Enabled = true;
                    Password.Enabled = lpassword.Enabled = true;
                    break;
                // Windows and the remaining Entra modes (index 4 to 7) take neither a login nor a
                // password.
                default:
                    Password.Enabled = lpassword.Enabled = false;
                    Username.Enabled = lusername.Enabled = false;
                    break;
            }
        }

        private void tabProp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returning to the property tab discards the string both in the box and in
            // DSDataWarehouse, so the fields alone decide what is saved.
            if (tabProp.SelectedIndex == 0) //Tab Props
            {
                DSDataWarehouse.SqlConnString = tStrConn.Text = "";
            }
            else
            {
                //Next Page - Initialize ConnString
                string strConn = MountConnString();

                // Moving to the string tab builds the string from the fields (with the current
                // tStrConn text passed in as well) and stores it in both globals. Parsing it back
                // then brings the fields in line with it.
                tStrConn.Text = DSDataWarehouse.ConnectionStrings = DSDataWarehouse.SqlConnString = strConn;

                Unmount_StrConn(out string sServer, out string sDB, out string sUser, out string sPass, out int iAuthType);
            }
        }
    }
}
