/*
 * Edits one MySQL datasource entry taken from Default.dicDataSource, then stores it in the
 * metadata database and in that in-memory cache. On load, DataS_Load copies the entry into the
 * controls and splits its stored "host:port" server name into two boxes. The database list comes
 * from information_schema on a live MySQL connection built from the current controls. It is filled
 * on first focus, on the Enter key or through the refresh button. Save and Connect both pass Save
 * to CTBase.ExecuteSaveRoutine. Save checks the alias and then calls SaveDsMySql, which runs one
 * SQL Server batch that inserts or updates the row and mirrors the result into the cache, while
 * static flags on Default are read and reset along the way.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Drawing;
using System.Data;
using Npgsql;
using MySql.Data.MySqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;

namespace EvveRo
{
    /// <summary>
    /// Configuration window for creating the MySQL as a DS(datasource) from [metadata] to be used in this ETL 
    /// </summary>
    public class CTDataSMySql : Form
    {
        /// <summary>
        /// Released in Dispose when not null; InitializeComponent does not assign it.
        /// </summary>
        IContainer components;
        Label label6;
        Button bCancel;
        Label lblPort;
        Label FTitle;
        PictureBox pictureBox1;
        TextBox tServerName;
        Label label1;
        Panel panel1;
        ComboBox cDBName;
        Label lResale;
        Button bSave;
        Button BSkip;
        Button bConnect;
        Label FTitle2;
        Label FTitle3;
        Button bRefresh;
        CheckBox chkSchema;
        Label label2;
        TextBox tDNS;
        Button bhelp;
        TextBox tPort;
        CustomControls.ChangeDsButton changeDsButton1;
        CustomControls.StandardLogin loginComponent;
        CustomControls.DSComboDevices cbAgent;
        Label lSchema;
        TextBox tSchema;

        /// <summary>
        /// The entry being edited; the constructors load it from Default.dicDataSource, and
        /// SaveDsMySql replaces it with a new object when a new row is inserted.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Default constructor for class 
        /// </summary>
        public CTDataSMySql()
        {
            InitializeComponent();

            // Key 0 reaches the save query as @vDataSource_Key, so unless an enabled row has key 0
            // the batch takes its INSERT branch; DataS_Load also hides the change-datasource
            // button for key 0.
            this.currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Constructor for an existing datasource key
        /// </summary>
        public CTDataSMySql(int dsKey)
        {
            InitializeComponent();

            this.currDataSource = Default.dicDataSource[dsKey];
        }

        /// <summary>
        /// Returns the database connection string formated
        /// </summary>
        /// <returns></returns>
        private string GetConnectionMySQL()
        {
            try
            {
                // Example: server "db1", port "3306", user "etl", database "sales" gives
                // "Server=db1;Port=3306;Uid=etl;Pwd=...;Database=sales;". With no selected
                // database SelectedIndex is -1, indexing Items throws, and the catch returns an
                // empty string.
                return @"Server=" + this.tServerName.Text.Trim() + @";Port=" + this.tPort.Text.Trim() 
                    + @";Uid=" + this.loginComponent.Username.Trim() + @";Pwd=" + this.loginComponent.Password.Trim() + @";" +
                            @"Database=" + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + @";";
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Cleared while the controls are filled and set back to true as the last step of the
            // load.
            Default.gAppFlagLockAtivate = false;

            this.cbAgent.SelectedValue = this.currDataSource.vDataSource_AgentDevice_Key.ToString();
            this.loginComponent.IsPadLocked = this.currDataSource.vDataSource_PwdLocked;

            // "db1:3307" splits into ["db1","3307"], and "db1:" into ["db1",""], which falls back
            // to port 3306 below.
            string[] ParamsURL = currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');

            try 
	        {	        
                this.tServerName.Text = ParamsURL[0];
                // With no colon the array has one element, so index 1 throws; the empty catch
                // keeps the server name already set and leaves the port box as it was.
                this.tPort.Text = string.IsNullOrEmpty(ParamsURL[1]) ? "3306" : ParamsURL[1];
            }
            catch { }

            this.tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            this.loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
            this.loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();

            // In multi-tenant mode the checkbox is disabled and keeps its designer state
            // (unchecked), so the schema box below is disabled too.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;
            if (chkSchema.Enabled)
            {
                try
                {
                    chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;
                }
            }

            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // The schema text is loaded even when the checkbox is off; SaveDsMySql ignores it
            // unless the box is checked.
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();

            // A stored database name becomes the only list item and is selected, so
            // GetConnectionMySQL works without first querying the server.
            if (!string.IsNullOrEmpty(currDataSource.vDataSource_DBName))
            {
                this.cDBName.Items.Clear();
                cDBName.Items.Add(currDataSource.vDataSource_DBName);

                if (cDBName.Items.Count > 0)
                {
                    int index = cDBName.Items.IndexOf(currDataSource.vDataSource_DBName);
                    cDBName.SelectedIndex = index;
                }
            }
            else
            {
                this.bRefresh.Visible = true;
            }

            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Install/config mode shows Connect and Skip, moves Skip into Save's place, hides Save
            // and Back, and swaps the large title for the two wizard titles.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                this.bConnect.Visible = true;
                this.BSkip.Visible = true;

                this.BSkip.Location = this.bSave.Location;
                this.bSave.Visible = false;
                this.bCancel.Visible = false;

                FTitle.Visible = false; 
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = @"Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }

            changeDsButton1.RemoveCurrentDSoption();
            // The change button shows only when no change is pending (changeDataSource < 0) and
            // the entry already has a saved key; the pending value is then reset to -1.
            changeDsButton1.Visible = (Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0);
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// Function to close this personalization properly.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            // When a datasource change is pending, CopyNoPK is called on it with currDataSource
            // and the pending reference is cleared before closing.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }

            this.Close();
        }

        /// <summary>
        /// Complement to get the database list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            // Queries only while the list is empty, so a list already holding the stored name is
            // not refreshed here; use Enter or the refresh button for that.
            if (cDBName.Items.Count == 0)
            {
                string connectionString;

                try
                {
                    connectionString = GetConnectionMySQL();
                }
                catch (Exception)
                {
                    connectionString = string.Empty;
                }

                try
                {
                    using (MySqlConnection conn = new MySqlConnection(connectionString))
                    {
                        conn.Open();
                        // 0 = No timeout. 
                        // https://dev.mysql.com/doc/dev/connector-net/6.9/html/P_MySql_Data_MySqlClient_MySqlCommand_CommandTimeout.htm
                        MySqlCommand command = new MySqlCommand(@"SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') ORDER BY TABLE_SCHEMA", conn);
                        command.CommandTimeout = 0;

                        MySqlDataReader OdbcSReader = command.ExecuteReader();

                        while (OdbcSReader.Read())
                        {
                            cDBName.Items.Add(OdbcSReader.GetValue(0).ToString());
                        }

                        conn.Close();
                        // After a successful fill the combo only accepts listed names; any
                        // connection or query failure lands in the catch and empties the list.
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

        private void Connect_Click(object sender, EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this, () =>
            {
                // Connects the entry by its current key with the Monitor activity code; the second
                // lambda supplies Save to the routine.
                DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor);
                return;
            }, () => { return Save(); });
        }

        /// <summary>
        /// Function to save and close this configuration screen.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this, () =>
            {
                return;
            }, () => { return Save(); });
        }

        protected int Save()
        {
            // 0 means nothing was saved; otherwise SaveDsMySql's key is returned.
            int result = 0;
            // None keeps the form open when validation fails.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                this.DialogResult = DialogResult.None;
                return result;
            }

            // Reset before the attempt; the catch below marks it Unavailable unless
            // Default.ConfirmReturn is set.
            this.currDataSource.vDataSource_Status = DataSourceStatus.None;

            //In case that the field is a combobox and show a message DataSourceException as we're not able to connect
            if (cDBName.Items.Count == 0 &&
               !string.IsNullOrEmpty(cDBName.Text.ToString()))
            {
                // A typed name with an empty list becomes the sole item and is selected, because
                // GetConnectionMySQL and the @DBName parameter both read Items[SelectedIndex].
                cDBName.Items.Add(cDBName.Text.ToString());
                cDBName.SelectedIndex = 0;
            }

            //Now, let's check if we are able to connect. So we may save our source.
            try
            {
                // Any exception from the save, such as the database call or parsing the agent key,
                // is shown to the user with its message and leaves result at 0.
                result = SaveDsMySql(GetConnectionMySQL());
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                if (!Default.ConfirmReturn)
                {
                    currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                }

                MessageBox.Show(
                    "The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message,
                    this.Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return result;
        }

        /// <summary>
        /// Function to save the ServerName connection string on the database. The parameters are IP:port
        /// </summary>
        /// <returns></returns>
        private int SaveDsMySql(string sDataSource_ConnectionStrings)
        {
            // The alias is stored as both Name and Alias; sSchema stays null when the checkbox is
            // off, which becomes DBNull in SQL and null in the cache.
            string sDWCommit_DsSourceName = this.tDNS.Text.Trim();
            string sSchema = this.chkSchema.Checked ? this.tSchema.Text : null;

            //check locks
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog(@"These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, string.Empty,
                        DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
                        DSConstantArea.ComandLineAtive, true, 0, 0);
                return 0;
            }

            //Write Log
            Default.DSUtilLog(
                    DSSecurity.User_UserName + @",Source saved: " + sDWCommit_DsSourceName + @" - " + DSTimers.GALVAZAActivateName,
                    string.Empty, DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on,
                    DSConstantArea.ComandLineAtive, false, 0, 0);

            // Runs on the metadata SQL Server, not MySQL. It stamps the session row by RunID and
            // the entity's saved-at and editor, then looks up an enabled row with the given key.
            // Example: key 0 finds nothing, @DS_Key stays 0, a row with TypeID 8 is inserted, and
            // SCOPE_IDENTITY returns the new key (say 57). Key 12 on an enabled row updates it and
            // returns 12, while a disabled row 12 gets a new row inserted.
            string query = @"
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

            // The database gets the encrypted password as PasswordE, while the cached entry below
            // keeps the plain text from the login control.
            string CryptoPassword = loginComponent.EncryptPassword();
            // int.Parse throws on a non-numeric agent value; the designer default "-1" parses.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // ServerName is stored as "host:port", the same form DataS_Load splits again, and
            // DBName becomes DBNull when nothing is selected.
            SqlParameter[] parameters =
                    {
                        new SqlParameter(@"@vDataSource_Key", SqlDbType.Int)            {Value = currDataSource.vDataSource_Key},
                        new SqlParameter(@"@Entity_Key", SqlDbType.Int)                 {Value = Default.vEntity_Key},
                        new SqlParameter(@"@Username", SqlDbType.VarChar)               {Value = this.loginComponent.Username.Trim()},
                        new SqlParameter(@"@DsSourceName", SqlDbType.NChar, 200)        {Value = sDWCommit_DsSourceName},
                        new SqlParameter(@"@ServerName", SqlDbType.VarChar)             {Value = this.tServerName.Text.Trim() + @":" + this.tPort.Text.Trim() },
                        new SqlParameter(@"@DBName", SqlDbType.VarChar)                 {Value = ( this.cDBName.SelectedIndex < 0 ? (object)DBNull.Value : this.cDBName.Items[this.cDBName.SelectedIndex].ToString() ) },
                        new SqlParameter(@"@Schema", SqlDbType.VarChar)                 {Value = sSchema != null ? (object)sSchema : DBNull.Value },
                        new SqlParameter(@"@CryptoPassword", SqlDbType.VarChar)         {Value = CryptoPassword },
                        new SqlParameter(@"@DeviceName", SqlDbType.VarChar, 200)		{Value = DSUtil.DSWSFullName(dsAgentKey)},
						new SqlParameter(@"@AgentKey", SqlDbType.Int)					{Value = dsAgentKey},
                        new SqlParameter(@"@RunID", SqlDbType.VarChar)                  {Value = string.Empty + DSConstantArea.EnvrmProcessID},
                        new SqlParameter(@"@EditingUser", SqlDbType.VarChar)            {Value = Default.vUser_Key.Trim()},
                        new SqlParameter(@"@OwnerId", SqlDbType.VarChar)                {Value = string.Empty + DSConstantArea.OwnerId},
                    };
            // Convert.ToInt32 turns the decimal from SCOPE_IDENTITY into an int and a null result
            // into 0.
            int myID = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(query, parameters));

            //INSERT OR FIND EXISTENS
            if (myID != 0)
            {
                // A key missing from the cache means a fresh insert: a new entry is built, added
                // and made current, so a later save from this form passes that key and takes the
                // UPDATE branch.
                if (!Default.dicDataSource.ContainsKey(myID))
                {
                    DSDatasource _tmp = new DSDatasource()
                    {
                        vDataSource_TypeID = 8,
                        vDataSource_ServerName = this.tServerName.Text.Trim() + @":" + this.tPort.Text.Trim(),
                        vDataSource_DBName = this.cDBName.SelectedIndex >= 0 ? this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() : string.Empty,
                        vDataSource_Username = this.loginComponent.Username.Trim(),
                        vDataSource_Password = this.loginComponent.Password.Trim(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_PwdLocked = this.loginComponent.LockEnabled,
                        vDataSource_Key = myID,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : @"")
                    };

                    //let's add if don't exists
                    Default.dicDataSource.Add(myID, _tmp);
                    currDataSource = _tmp;
                }
                else//it's exists so let's update
                {
                    // An existing key is edited in place through DSToolkit using the current key,
                    // which matches myID whenever the UPDATE branch ran; Out_Schema is cleared
                    // here instead of computed.
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (DSDatasource dtsAux) =>
                    {
                        dtsAux.vDataSource_TypeID = 8;                                  // Type of datasource 
                        dtsAux.vDataSource_ServerName = this.tServerName.Text.Trim() + @":" + this.tPort.Text.Trim();
                        if (cDBName.SelectedIndex >= 0) dtsAux.vDataSource_DBName = this.cDBName.Items[cDBName.SelectedIndex].ToString().Trim();
                        else dtsAux.vDataSource_DBName = string.Empty;
                        dtsAux.vDataSource_Username = this.loginComponent.Username.Trim();
                        dtsAux.vDataSource_Password = this.loginComponent.Password.Trim();
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_PwdLocked = this.loginComponent.LockEnabled;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                }

                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return myID;
            }
            else
            {
                // Reached when the batch returns 0 or null, so no key can be cached.
                MessageBox.Show(
                    "The connection failed. Please check the credentials",
                    this.Text.ToString(),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return 0;
            }
        }

        /// <summary>
        /// Function to achieve the databases list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
            // Remembers the selected name so it can be reselected after the list reloads; IndexOf
            // gives -1 if it vanished, which clears the selection.
            var DBBefore = string.Empty;
            if (this.cDBName.SelectedIndex >= 0)
            {
                DBBefore = this.cDBName.Items[cDBName.SelectedIndex].ToString();
            }

            if (e.KeyData == Keys.Return)
            {
                // The string includes the selected database, so without a selection it is empty
                // and the open fails into the catch, clearing the list.
                string connectionString = GetConnectionMySQL();

                try
                {
                    using (MySqlConnection conn = new MySqlConnection(connectionString))
                    {
                        conn.Open();
                        // 0 = No timeout.
                        MySqlCommand command = new MySqlCommand(@"SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables 
                                                            WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') 
                                                            ORDER BY TABLE_SCHEMA", conn);
                        command.CommandTimeout = 0;

                        // Cleared only after the connection opens, so the list mirrors the server
                        // exactly.
                        this.cDBName.Items.Clear();

                        MySqlDataReader vMySQLReader = command.ExecuteReader();

                        while (vMySQLReader.Read())
                        {
                            cDBName.Items.Add(vMySQLReader.GetValue(0).ToString());
                        }

                        conn.Close();
                        command.Dispose();
                        cDBName.DropDownStyle = ComboBoxStyle.DropDownList;
                        cDBName.Refresh();
                        if (!string.IsNullOrEmpty(DBBefore) && cDBName.Items.Count > 0)
                        {
                            int inde = cDBName.Items.IndexOf(DBBefore);
                            cDBName.SelectedIndex = inde;
                        }
                    }
                }
                catch (Exception)
                {
                    cDBName.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Function to close this configuration screen.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            // Sets ConfigNavgate to 2 (DataS_Load resets it to 0) and closes without saving.
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // Reuses the Enter-key path with a synthetic Return key.
            cDBName_KeyDown(sender, new KeyEventArgs(Keys.Return));
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the alias still holds the default new-source name, picking a non-blank
            // database copies that name into the alias.
            if (tDNS.Text.Contains(Default.SDataSource_NewName) && cDBName.SelectedItem.ToString().Trim() != String.Empty) tDNS.Text = cDBName.SelectedItem.ToString();
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Starts the help address through the shell, which opens it in the default handler.
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(@"https://kb.example/ds/etl-for-mysql");
            process.StartInfo = startInfo;
            process.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // "DW" in any letter case is reserved: a message is shown and Save and Connect are
            // disabled; any other text enables them again.
            if (this.tDNS.Text.ToUpper().Equals(@"DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + @" Alias is a reserved word, please choice another one.", @"Info",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
                return;
            }

            EnableDisableButtons(true);
        }

        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            // Checking with an empty schema pre-fills it from the alias; unchecking clears it, so
            // the save sends NULL.
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            if (chkSchema.Checked && tSchema.Text.Trim() == String.Empty)
                tSchema.Text = this.tDNS.Text;
            else if (!chkSchema.Checked)
                tSchema.Text = String.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container's components before the base form cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls, then wires Load to DataS_Load and the combo's Enter,
        /// KeyDown and SelectedIndexChanged to the list handlers; Skip and the wizard titles start
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CTDataSMySql));
            this.label6 = new Label();
            this.bCancel = new Button();
            this.lblPort = new Label();
            this.FTitle = new Label();
            this.tServerName = new TextBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.pictureBox1 = new PictureBox();
            this.cDBName = new ComboBox();
            this.lResale = new Label();
            this.bSave = new Button();
            this.BSkip = new Button();
            this.bConnect = new Button();
            this.FTitle2 = new Label();
            this.FTitle3 = new Label();
            this.bRefresh = new Button();
            this.chkSchema = new CheckBox();
            this.label2 = new Label();
            this.tDNS = new TextBox();
            this.bhelp = new Button();
            this.tPort = new TextBox();
            this.cbAgent = new CustomControls.DSComboDevices();
            this.loginComponent = new CustomControls.StandardLogin();
            this.changeDsButton1 = new CustomControls.ChangeDsButton();
            this.lSchema = new Label();
            this.tSchema = new TextBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(4, 239);
            this.label6.Name = "label6";
            this.label6.Size = new Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new Point(149, 310);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new EventHandler(this.bCancel_Click);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new Point(59, 168);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new Size(29, 13);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Port:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.FTitle.ForeColor = SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.MySQL24x24;
            this.FTitle.ImageAlign = ContentAlignment.MiddleLeft;
            this.FTitle.Location = new Point(128, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new Size(153, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "MySQL";
            this.FTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new Point(92, 142);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(18, 146);
            this.label1.Name = "label1";
            this.label1.Size = new Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.ControlLightLight;
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Location = new Point(-4, 301);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new Point(-4, 64);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // cDBName
            // 
            this.cDBName.FormattingEnabled = true;
            this.cDBName.Location = new Point(92, 236);
            this.cDBName.Name = "cDBName";
            this.cDBName.Size = new Size(271, 21);
            this.cDBName.TabIndex = 5;
            this.cDBName.SelectedIndexChanged += new EventHandler(this.cDBName_SelectedIndexChanged);
            this.cDBName.Enter += new EventHandler(this.comboBox1_Enter);
            this.cDBName.KeyDown += new KeyEventHandler(this.cDBName_KeyDown);
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new Point(4, 335);
            this.lResale.Name = "lResale";
            this.lResale.Size = new Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // bSave
            // 
            this.bSave.Location = new Point(228, 310);
            this.bSave.Name = "bSave";
            this.bSave.Size = new Size(75, 23);
            this.bSave.TabIndex = 7;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new EventHandler(this.Save_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new Point(149, 310);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new Size(75, 23);
            this.BSkip.TabIndex = 61;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new EventHandler(this.BSkip_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new Point(308, 310);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new Size(75, 23);
            this.bConnect.TabIndex = 62;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new EventHandler(this.Connect_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
            this.FTitle2.Location = new Point(4, 124);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new Size(105, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "MySQL Database";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.FTitle3.ForeColor = SystemColors.ControlText;
            this.FTitle3.Location = new Point(2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new Size(406, 29);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd MySQL ";
            this.FTitle3.TextAlign = ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // bRefresh
            // 
            this.bRefresh.Image = global::EvveRo.Properties.Resources.list_refresh;
            this.bRefresh.Location = new Point(363, 235);
            this.bRefresh.Margin = new Padding(2);
            this.bRefresh.Name = "bRefresh";
            this.bRefresh.Size = new Size(23, 23);
            this.bRefresh.TabIndex = 66;
            this.bRefresh.Click += new EventHandler(this.bRefresh_Click);
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new Point(308, 75);
            this.chkSchema.Name = "chkSchema";
            this.chkSchema.Size = new Size(65, 17);
            this.chkSchema.TabIndex = 93;
            this.chkSchema.Text = "Schema";
            this.chkSchema.UseVisualStyleBackColor = true;
            this.chkSchema.CheckedChanged += new EventHandler(this.chkSchema_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new Point(55, 77);
            this.label2.Name = "label2";
            this.label2.Size = new Size(32, 13);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new Point(92, 73);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new Size(209, 20);
            this.tDNS.TabIndex = 91;
            this.tDNS.TextChanged += new EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = FlatStyle.Flat;
            this.bhelp.ForeColor = SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new Point(319, 1);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new EventHandler(this.bhelp_Click);
            // 
            // tPort
            // 
            this.tPort.Location = new Point(92, 164);
            this.tPort.MaxLength = 6;
            this.tPort.Name = "tPort";
            this.tPort.Size = new Size(52, 20);
            this.tPort.TabIndex = 194;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new Point(38, 261);
            this.cbAgent.Margin = new Padding(4);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new Size(400, 29);
            this.cbAgent.TabIndex = 198;
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.IsPadLocked = false;
            this.loginComponent.Location = new Point(4, 187);
            this.loginComponent.LockEnabled = false;
            this.loginComponent.Margin = new Padding(4);
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new Size(386, 49);
            this.loginComponent.TabIndex = 197;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = DataSource_Type.MYSQL;
            this.changeDsButton1.Location = new Point(372, 3);
            this.changeDsButton1.Margin = new Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new Size(23, 23);
            this.changeDsButton1.TabIndex = 195;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new Point(10, 102);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new Size(80, 13);
            this.lSchema.TabIndex = 209;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new Point(92, 98);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new Size(209, 20);
            this.tSchema.TabIndex = 208;
            // 
            // CTDataSMySql
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(401, 364);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.loginComponent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.tPort);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bRefresh);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.cDBName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tServerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSMySql";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - MySQL";
            this.Load += new EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
