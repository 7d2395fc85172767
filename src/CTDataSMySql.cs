/*
 * Edits one MySQL datasource record held in Default.dicDataSource. On load the form splits the
 * stored "host:port" server name into the host and port boxes, fills in the alias, credentials,
 * schema flag and database name, and switches to an install layout when
 * Default.gAppFlagInstall_Config_Mode is set. Database names are read from the MySQL server's
 * information_schema into the combo, with the system schemas left out. Save and Connect both run
 * Save, which validates the alias and then calls SaveDsMySql; that method writes the record to the
 * metadata SQL Server database in one batch, gets the key back and mirrors the values into the
 * in-memory dictionary. A key of 0 means nothing was stored, and both buttons then keep the dialog
 * open.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using System.Drawing;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using MySql.Data.MySqlClient;
using Microsoft.Data.SqlClient;

namespace EvveRo
{
    public partial class CTDataSMySql : Form
    {
        /// <summary>
        /// Edits the datasource stored under key 0 in Default.dicDataSource.
        /// </summary>
        public CTDataSMySql()
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Edits the datasource stored under dsKey; the Load handler later copies its fields into
        /// the controls built by InitializeComponent.
        /// </summary>
        public CTDataSMySql(int dsKey)
        {
            
            InitializeComponent();

            currDataSource = Default.dicDataSource[dsKey];


        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Held false while the controls are being filled and set back to true as the last step
            // of this handler.
            Default.gAppFlagLockAtivate = false;
            // Interface setup as needed.
            this.cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            this.loginComponent.IsPadLocked = this.currDataSource.vDataSource_PwdLocked;
            // Worked example: "db.local:3307" splits into host "db.local" and port "3307";
            // "db.local:" gives an empty second part, so the port becomes "3306"; "db.local" has
            // no second part, so indexing it throws, the catch swallows it and the port box stays
            // empty.
            string[] sDataSplit = currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');
            try
            {
                //Server name = Host name + ":" + Port          
                this.tServerName.Text = sDataSplit[0];
                this.tPort.Text = String.IsNullOrEmpty(sDataSplit[1])? "3306": sDataSplit[1];
            }
            catch { }
            this.tDNS.Text = this.currDataSource.vDataSource_Name.ToString().Trim();
            this.loginComponent.Username = this.currDataSource.vDataSource_Username.ToString().Trim();
            this.loginComponent.Password = this.currDataSource.vDataSource_Password.ToString().Trim();

            // The schema checkbox can be used only when the warehouse is not multi-tenant;
            // otherwise it keeps its designer state, which is unchecked.
            this.checkBox1.Enabled = !DSDataWarehouse.MultiTenant;
            if (this.checkBox1.Enabled)
            {
                try
                {
                    // Checked exactly when the stored record already has a schema name.
                    this.checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    this.checkBox1.Checked = false;
                }
            }

            // A stored database name becomes the only item in the combo and is selected. Because
            // comboBox1_Enter queries the server only when the list is empty, the full list then
            // comes only from Enter or the refresh button.
            if (!string.IsNullOrEmpty(this.currDataSource.vDataSource_DBName))
            {
                this.cDBName.Items.Clear();
                this.cDBName.Items.Add(this.currDataSource.vDataSource_DBName);
                if (this.cDBName.Items.Count > 0)
                {
                    int sel = this.cDBName.Items.IndexOf(this.currDataSource.vDataSource_DBName);
                    this.cDBName.SelectedIndex = sel;
                }
            }
            else
            {
                this.bRefresh.Visible = true;
            }

            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Install mode: Connect and Skip are shown, Save and Back are hidden, and the large
            // centred title replaces the logo title.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                // Install Interface Lock
                this.bConnect.Visible = true;
                this.BSkip.Visible = true;
                // Skip takes the place of the hidden Save button, since both use the same size.
                this.BSkip.Location = this.bSave.Location;
                this.bSave.Visible = false;
                this.bCancel.Visible = false;
                this.FTitle.Visible = false;
                this.FTitle2.Visible = true;
                this.FTitle3.Visible = true;
                // Example: if Default.vEntity_SourceSystem is "Sales", the title reads "Connect to
                // your Sales".
                this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                this.FTitle3.Location = new Point(0, 22);
            }

            // The switch-datasource button is shown only when no change is pending
            // (Default.changeDataSource negative) and the record key is not 0; the pending value
            // is then reset to -1 so it applies to this one opening only.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = (Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0) ? true : false;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }


        /// <summary>
        /// Builds the MySQL connection string from the current field values. With no database
        /// selected, SelectedIndex is -1, the Items indexer throws, and the catch returns an empty
        /// string. Example: host "db", port "3306", user "u" and database "sales" give
        /// "Server=db;Port=3306;Uid=u;Pwd=…;Database=sales;".
        /// </summary>
        private string GetConnectionMySQL()
        {
            try
            {
                return $"Server={ tServerName.Text.Trim() };Port={ tPort.Text.Trim() };Uid={ loginComponent.Username.Trim() };Pwd={ loginComponent.Password.Trim() };Database={ cDBName.Items[cDBName.SelectedIndex].ToString().Trim() };";

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// When a datasource change is pending, calls CopyNoPK on Default.dataSourceToChange with
        /// this record, then clears it so it is not applied again; the form then closes without
        /// setting DialogResult.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        /// <summary>
        /// Fills the database list only the first time, while it is still empty.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (this.cDBName.Items.Count == 0)
            {
                string sDataSource_ConnectionStrings;
                try
                {
                    sDataSource_ConnectionStrings = GetConnectionMySQL();
                }
                catch (Exception)
                {
                    sDataSource_ConnectionStrings = string.Empty;
                }
                try
                {
                    // Any failure while opening or reading clears the list, so the next Enter
                    // tries again.
                    using (MySqlConnection conn = new MySqlConnection(sDataSource_ConnectionStrings))
                    {
                        conn.Open();
                        // System schemas are excluded by comparing lowercase names; a
                        // CommandTimeout of 0 puts no time limit on the query.
                        MySqlCommand cmd = new MySqlCommand("SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') ORDER BY TABLE_SCHEMA", conn)
                        {
                            CommandTimeout = 0
                        };
                        MySqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            cDBName.Items.Add(dr.GetValue(0).ToString());
                        }
                        conn.Close();
                        // After a successful fill the combo becomes DropDownList, so only names
                        // returned by the server can be chosen.
                        cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        cDBName.Refresh();
                    }
                }
                catch (Exception)
                {
                    cDBName.Items.Clear();
                }
            }
        }

        /// <summary>
        /// The designer gives bConnect DialogResult.OK, so a click would close a modal form; that
        /// is why the failure path below resets DialogResult to None.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            // Save may show its own failure message and return 0; then nothing is connected and
            // the dialog stays open.
            if (this.ValidateChildren())
            {
                // Set before Save so the navigation value is in place whether or not the save
                // succeeds.
                Default.ConfigNavgate = 2;
                int dsKey = Save();
                if (dsKey == 0)
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
                // Connects using the key that Save returned, which is the key of a newly inserted
                // row when one was created.
                DSDatasource.Connect(dsKey);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Follows the same pattern as Connect_Click but does not connect; bSave also carries
        /// DialogResult.OK from the designer.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                if (Save() == 0)
                {
                    this.DialogResult = DialogResult.None;
                    return;
                }
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Returns the stored datasource key, or 0 when validation fails, the save is blocked, or
        /// the database write throws or returns no key.
        /// </summary>
        protected int Save()
        {
            int Return = 0;

            // If the alias fails validation, the record is left untouched and 0 is returned.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                this.DialogResult = DialogResult.None;
                return Return;
            }

            // The status is reset before the attempt and set to Unavailable in the catch when
            // Default.ConfirmReturn is false.
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            /* Alguns metodos salvam as configurações sem ter pesquisa o combo.
                  A variavel vDataSource_DBName fica com o valor null.  Isto causa problemas de comparação entre
                  amabiente de qualidade e producao. 
               */
            if (this.cDBName.Items.Count == 0 && !string.IsNullOrEmpty(this.cDBName.Text.ToString()))
            {
                // A name typed into the empty combo becomes its only item and is selected, so that
                // GetConnectionMySQL and the DBName parameter both see it.
                this.cDBName.Items.Add(cDBName.Text.ToString());
                this.cDBName.SelectedIndex = 0;
            }
            
            try
            {
                // Any exception from SaveDsMySql, such as a non-numeric device value or a metadata
                // database error, lands in the catch below and is shown to the user.
                Return = SaveDsMySql(GetConnectionMySQL());
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                if (!Default.ConfirmReturn)
                {
                    currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                }
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message,
                    Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            return Return;
        }

        /// <summary>
        /// Writes the form values to the metadata database through MainConnector.MetaDataSystem and
        /// then updates the in-memory dictionary. The connection string argument is only stored; no
        /// MySQL connection is opened here.
        /// </summary>
        private int SaveDsMySql(string sDataSource_ConnectionStrings)
        {
            string sDWCommit_DsSourceName = this.tDNS.Text.Trim();
            // When the schema box is checked, the schema name is the alias itself; otherwise the
            // schema is null.
            string sSchema = this.checkBox1.Checked ? sDWCommit_DsSourceName : null;
            // While the watchdog block text is set, the attempt is logged and 0 is returned
            // without a message box.
            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog($"These changes cannot be saved because, {DSInstanceControl.CTL_UI_WDogNotify}", "",
                Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return 0;
            }
            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName  + " - " + DSTimers.GALVAZAActivateName, "", Default.gAppCnstETLProdNam, 100, true,
DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            // The batch first refreshes the session and entity timestamps. It then looks for an
            // enabled row with @vDataSource_Key. If none is found, @DS_Key stays 0 and a new MySQL
            // row with TypeID 8 is inserted and its identity returned; otherwise that row is
            // updated and its key returned. A key of 0, or a disabled row, therefore leads to an
            // insert.
            const string sSQLComm = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() WHERE Entity_Key = @Entity_Key;
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt,DeviceFullName,AgentDevice_Key,TagIn,[LineOwnerID])  
                    VALUES(@Entity_Key,'MySQL',8 , 1, @Username,@CryptoPassword,@DsSourceName,@ServerName,@DBName,@Schema,getdate(),getdate(),@DeviceName, @AgentKey,1,@OwnerId)
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource]   
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'MySQL',[TypeID] = 8 ,[Enabled] = 1 ,[Username] = @Username, 
                        [PasswordE] = @CryptoPassword ,[Name] = @DsSourceName,[ServerName] = @ServerName,
                        [DBName] = @DBName, [Schema] = @Schema,UpdatedAt = getdate(), 
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId
							Where [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";

            // The database receives the encrypted password, while the in-memory object below keeps
            // the plain text typed into the login control.
            string sCryptoPassword = this.loginComponent.EncryptPassword();
            // int.Parse throws if the device value is not numeric; the designer's starting value
            // is "-1".
            int dsAgentKey = int.Parse(this.cbAgent.SelectedValue.ToString());
            SqlParameter[] parameters = new SqlParameter[13];
            parameters[0] = new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key };
            parameters[1] = new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key };
            parameters[2] = new SqlParameter("@Username", SqlDbType.VarChar) { Value = this.loginComponent.Username.Trim() };
            parameters[3] = new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName };
            // Joins host and port into the same "host:port" form that DataS_Load splits apart.
            parameters[4] = new SqlParameter("@ServerName", SqlDbType.VarChar) { Value = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim() };
            // With no database selected, NULL is stored in the database, while the in-memory copy
            // gets an empty string.
            parameters[5] = new SqlParameter("@DBName", SqlDbType.VarChar) { Value = (this.cDBName.SelectedIndex < 0 ? (object)DBNull.Value : this.cDBName.Items[this.cDBName.SelectedIndex].ToString()) };
            parameters[6] = new SqlParameter("@Schema", SqlDbType.VarChar) { Value = (sSchema == null ? (object)System.DBNull.Value : sSchema) };
            parameters[7] = new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = sCryptoPassword };
            parameters[8] = new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = DSUtil.DSAgentFullName(dsAgentKey) };
            parameters[9] = new SqlParameter("@AgentKey", SqlDbType.Int) { Value = dsAgentKey };
            parameters[10] = new SqlParameter("@RunID", SqlDbType.VarChar) { Value = Convert.ToString((object)DSConstantArea.EnvrmProcessID) };
            parameters[11] = new SqlParameter("@EditingUser", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() };
            parameters[12] = new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = Convert.ToString((object)DSConstantArea.OwnerId) };
            // The batch returns an identity or an existing key; Convert.ToInt32 turns a null
            // result into 0, which is treated as a failure below.
            int DataSource_key = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sSQLComm, parameters));
            if (DataSource_key != 0)
            {
                // An unknown key gets a new object that is added to the dictionary and becomes
                // currDataSource. A known key is edited in place through
                // DSToolkit.DSDatasourceEdit, which uses currDataSource.vDataSource_Key, not the
                // returned key.
                if (!Default.dicDataSource.ContainsKey(DataSource_key))
                {
                    DSDatasource dstAux = new DSDatasource()
                    {
                        vDataSource_TypeID = 8,
                        vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim(),
                        vDataSource_DBName = this.cDBName.SelectedIndex >= 0 ? this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() : string.Empty,
                        vDataSource_Username = this.loginComponent.Username.Trim(),
                        vDataSource_Password = this.loginComponent.Password.Trim(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_PwdLocked = this.loginComponent.LockEnabled,
                        vDataSource_Key = DataSource_key,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : "")
                    };
                    Default.dicDataSource.Add(DataSource_key, dstAux);
                    currDataSource = dstAux;
                }
                else
                {         
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, delegate (DSDatasource dtsAux)
                    {
                        dtsAux.vDataSource_TypeID = 8;
                        dtsAux.vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim();
                        if (this.cDBName.SelectedIndex >= 0)
                        {
                            dtsAux.vDataSource_DBName = this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim();
                        }
                        else
                        {
                            dtsAux.vDataSource_DBName = string.Empty;
                        }
                        dtsAux.vDataSource_Username = this.loginComponent.Username.Trim();
                        dtsAux.vDataSource_Password = this.loginComponent.Password.Trim();
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_PwdLocked = this.loginComponent.LockEnabled;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        // When an existing entry is edited, the output schema is reset to empty.
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                }
                // Runs after either path: it refreshes the datasource timestamps and the
                // assignment date of the chosen device.
                CTBase.SetUpdatedAt_byDSource();
                MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return DataSource_key;
            }
            else
            {
                MessageBox.Show("The connection failed. Please check the credentials",
                  Text.ToString(),
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

            }
            return 0;
        }
        /// <summary>
        /// Reloads the database list only on Return, keeping the current selection by name. The
        /// connection string uses the currently selected database, so with nothing selected
        /// GetConnectionMySQL returns an empty string and opening fails into the catch, which
        /// clears the list.
        /// </summary>
        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
            string sSelDbName = string.Empty;
            if (cDBName.SelectedIndex >= 0)
            {
                sSelDbName = cDBName.Items[cDBName.SelectedIndex].ToString();
            }
            if (e.KeyData == Keys.Return)
            {
                string sDataSource_ConnectionStrings = GetConnectionMySQL();
                try
                {
                    using (MySqlConnection conn = new MySqlConnection(sDataSource_ConnectionStrings))
                    {
                        conn.Open();
                        MySqlCommand cmd = new MySqlCommand(@"SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables 
                                                            WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') 
                                                            ORDER BY TABLE_SCHEMA", conn)
                        {
                            CommandTimeout = 0
                        };

                        // The old items are cleared only after the connection opens, so a failure
                        // to connect still reaches the catch, which clears them too.
                        cDBName.Items.Clear();
                        MySqlDataReader dr = cmd.ExecuteReader();

                        while (dr.Read())
                        {
                            cDBName.Items.Add(dr.GetValue(0).ToString());
                        }
                        conn.Close();
                        cmd.Dispose();
                        cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        cDBName.Refresh();
                        if (!string.IsNullOrEmpty(sSelDbName))
                        {
                            if (cDBName.Items.Count > 0)
                            {
                                // IndexOf returns -1 when the previously selected name is no
                                // longer listed, which leaves nothing selected.
                                int sel = this.cDBName.Items.IndexOf(sSelDbName);
                                this.cDBName.SelectedIndex = sel;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    cDBName.Items.Clear();
                }
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Closes with ConfigNavgate set to 2 and writes nothing.
            Default.ConfigNavgate = 2;
            this.Close();
        }
        private void bRefresh_Click(object sender, EventArgs e)
        {
            // Keys.Enter and Keys.Return have the same value, so this takes the reload branch of
            // cDBName_KeyDown.
            this.cDBName_KeyDown(sender, new KeyEventArgs(Keys.Enter));
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the alias still contains the default new-datasource name, choosing a database
            // copies its name into the alias; for example, an alias "New source" becomes "sales".
            if (tDNS.Text.Contains(Default.SDataSource_NewName) && cDBName.SelectedItem.ToString().Trim() != string.Empty)
                tDNS.Text = cDBName.SelectedItem.ToString();
        }
        private void bhelp_Click(object sender, EventArgs e) => Process.Start(new ProcessStartInfo("https://help.example/docs/etl-for-mysql"));
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The alias "DW" is reserved in any letter case: "dw" shows the message and disables
            // Save and Connect. Because this runs on every keystroke, typing "DWX" shows the
            // message at "DW" and enables the buttons again at "DWX".
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
             MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                EnableDisableButtons(false);
            }
            else
                EnableDisableButtons(true);
        }
        /// <summary>
        /// With no argument, both Save and Connect are disabled.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }
    }
}
