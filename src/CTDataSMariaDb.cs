/*
 * Edits or creates a MariaDB data source record that lives in Default.dicDataSource and in the
 * DataSource table of the metadata database. On load the record's fields are copied into the
 * controls, with the stored "host:port" server string split into two boxes. The database combo is
 * filled from information_schema over a MySqlConnection built from the current fields, either when
 * the combo gains focus with an empty list or on Enter or the refresh button. Save and Connect
 * both go through Save, which checks the alias, builds the connection string and calls
 * SaveDsMariaDb. SaveDsMariaDb runs one SQL batch that inserts or updates the row and returns its
 * key, then mirrors the values into the in-memory record; a key of 0 keeps the form open.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using MySql.Data.MySqlClient;

namespace EvveRo
{
    public partial class CTDataSMariaDb : Form
    {
        /// <summary>
        /// The record being edited. SaveDsMariaDb replaces it with a new object when the saved key
        /// is not yet in the dictionary, so later saves from the same form send that new key.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        #region Construtor and Initialize

        /// <summary>
        /// Opens on the entry stored under key 0. With key 0 the save batch finds no matching row
        /// and inserts one, and DataS_Load keeps the change-type button hidden.
        /// </summary>
        public CTDataSMariaDb()
        {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataSMariaDb(int dsKey)
        {
            InitializeComponent();
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Default.gAppFlagLockAtivate stays false while the controls are being filled and is
            // set back to true as the last step of this method.
            Default.gAppFlagLockAtivate = false;

            // AgentDivece Selection
            this.cbAgent.SelectedValue = this.currDataSource.vDataSource_AgentDevice_Key.ToString();

            this.loginComponent.IsPadLocked = this.currDataSource.vDataSource_PwdLocked;
            // The server name is stored as "host:port". For example, "db1:3307" gives host "db1"
            // and port "3307", while "db1" or "db1:" gives port "3306". Split always returns at
            // least one element, so index 0 exists.
            string[] sConnection = this.currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');

            try
            {
                this.tServerName.Text = sConnection[0];
                // The length test is evaluated first, so sConnection[1] is read only when the
                // string contained a colon.
                this.tPort.Text = sConnection.Length < 2 || string.IsNullOrEmpty(sConnection[1]) ? "3306" : sConnection[1];
            }
            catch
            {
            }

            this.tDNS.Text = this.currDataSource.vDataSource_Name.ToString().Trim();
            this.loginComponent.Username = this.currDataSource.vDataSource_Username.ToString().Trim();
            this.loginComponent.Password = this.currDataSource.vDataSource_Password.ToString().Trim();
            // In multi-tenant mode the schema box is disabled and keeps its initial unchecked
            // state. When checked, SaveDsMariaDb stores the alias as the schema name.
            this.checkBox1.Enabled = !DSDataWarehouse.MultiTenant;
            if (this.checkBox1.Enabled)
            {

                try
                {
                    this.checkBox1.Checked = !String.IsNullOrEmpty(this.currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {

                    checkBox1.Checked = false;
                }
            }

            // The stored database name is added as the only item so it shows as selected without
            // contacting the server. Because the list is then non-empty, comboBox1_Enter will not
            // query the server; Enter or the refresh button reloads the full list.
            if (!string.IsNullOrEmpty(this.currDataSource.vDataSource_DBName))
            {
                this.cDBName.Items.Clear();
                this.cDBName.Items.Add(this.currDataSource.vDataSource_DBName);
                if (this.cDBName.Items.Count > 0)
                {
                    // Right after the single Add, IndexOf finds the name at index 0.
                    int i = this.cDBName.Items.IndexOf(this.currDataSource.vDataSource_DBName);
                    this.cDBName.SelectedIndex = i;
                }
            }
            else
            {
                this.bRefresh.Visible = true;
            }

            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();

            // Install Mode
            if (Default.gAppFlagInstall_Config_Mode)
            {
                // In install mode Skip takes Save's place on screen, Back is hidden, Connect is
                // shown, and the large title names the source system.
                this.bConnect.Visible = true;
                this.BSkip.Visible = true;
                this.BSkip.Location = this.bSave.Location;
                this.bSave.Visible = false;
                this.bCancel.Visible = false;
                this.FTitle.Visible = false;
                this.FTitle2.Visible = true;
                this.FTitle3.Visible = true;
                this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                this.FTitle3.Location = new Point(0, 22);

            }

            // The change-type button is shown only when no change is pending (changeDataSource
            // below 0) and the record has a non-zero key.
            this.changeDsButton1.RemoveCurrentDSoption();
            this.changeDsButton1.Visible = Default.changeDataSource < 0 && (this.currDataSource.vDataSource_Key != 0);

            //End Muttable 
            Default.changeDataSource = -1;
            // changeDataSource is reset only after the visibility test has read it. ConfigNavgate
            // starts at 0; Connect, Save and Skip set it to 2, and Back leaves it at 0.
            Default.ConfigNavgate = 0;

            Default.gAppFlagLockAtivate = true;
        }

        #endregion Construtor and Initialize

        /// <summary>
        /// Builds the string from trimmed fields. Host db1, port 3306, user u, password p and
        /// database sales give "Server=db1;Port=3306;Uid=u;Pwd=p;Database=sales;". With no selected
        /// item, Items[-1] throws and an empty string is returned.
        /// </summary>
        private string GetConnectionMariaDb()
        {
            try
            {


                return "Server=" + this.tServerName.Text.Trim()
                    + ";Port=" + this.tPort.Text.Trim()
                    + ";Uid=" + this.loginComponent.Username.Trim()
                    + ";Pwd=" + this.loginComponent.Password.Trim()
                    + ";Database=" + this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() + ";";
            }
            catch (Exception)
            {

                return string.Empty;
            }

        }

        /// <summary>
        /// If a data source change is pending, Default.dataSourceToChange.CopyNoPK is called with
        /// the current record, and the field is then cleared so this happens once.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }

            this.Close();
        }

        /// <summary>
        /// Runs on focus, but only while the list is empty. It lists every schema that has tables,
        /// leaving out information_schema, sys, mysql and performance_schema, sorted by name.
        /// </summary>
        private void comboBox1_Enter(object sender, EventArgs e)
        {
            if (this.cDBName.Items.Count == 0)
            {
                string con;
                try
                {
                    con = GetConnectionMariaDb();
                }
                catch (Exception)
                {

                    con = string.Empty;
                }
                {
                    try
                    {
                        using (MySqlConnection sqlConnection = new MySqlConnection(con))
                        {
                            sqlConnection.Open();
                            MySqlCommand sqlCommand = new MySqlCommand(@"SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') ORDER BY TABLE_SCHEMA", sqlConnection);
                            // With MySqlCommand, a CommandTimeout of 0 means the query waits
                            // without a time limit.
                            sqlCommand.CommandTimeout = 0;
                            MySqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                            while (sqlDataReader.Read())
                            {
                                this.cDBName.Items.Add(sqlDataReader.GetValue(0).ToString());
                            }
                            sqlConnection.Close();

                            // DropDown style keeps the box editable, so a name can still be typed
                            // instead of picked.
                            this.cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                            this.cDBName.Refresh();
                        }
                    }
                    catch (Exception)
                    {

                        // On any failure the list is emptied, so the next focus tries the query
                        // again.
                        this.cDBName.Items.Clear();
                    }
                }
            }

        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // ValidateChildren runs the Validating handlers of the child controls; a false result
            // leaves the form open and nothing is saved.
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                // Save returns the saved key, or 0 when nothing was saved; then the form stays open.
                int vKey = this.Save();
                if (vKey == 0) return;
                // Connect runs only after a successful save, using the key the save returned.
                DSDatasource.Connect(vKey);
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void Save_Click(object sender, EventArgs e)
        {
            // Same path as Connect_Click without opening a connection: save, then close with OK
            // only when a non-zero key came back.
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                if (this.Save() == 0) return;
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Returns the saved key or 0. Every path that writes nothing returns 0, so the calling
        /// handler does not close the form.
        /// </summary>
        private int Save()
        {
            int result = 0;

            //Check Agent
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(this.tDNS.Text.Trim(), this.currDataSource))
            {
                // Resetting DialogResult to None keeps the form open after a failed alias or agent
                // check.
                this.DialogResult = DialogResult.None;
                return result;
            }

            // The status is reset before the attempt; the catch below may set it to Unavailable.
            this.currDataSource.vDataSource_Status = DataSourceStatus.None;

            // PAD - WITHOUT SEARCH
            if ((this.cDBName.Items.Count == 0) && (!String.IsNullOrEmpty(this.cDBName.Text.ToString())))
            {
                // A name typed without loading the list is added and selected, so
                // GetConnectionMariaDb and the @DBName parameter both pick it up.
                this.cDBName.Items.Add(this.cDBName.Text.ToString());
                this.cDBName.SelectedIndex = 0;
            }

            try
            {
                // An empty string from GetConnectionMariaDb is stored as is; SaveDsMariaDb does
                // not open this connection.
                string sDataSourceConnectionStrings = this.GetConnectionMariaDb();
                result = this.SaveDsMariaDb(sDataSourceConnectionStrings);

                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;

            }
            catch (Exception e)
            {
                // Any exception from the save, such as a failed SQL call or an agent key that is
                // not numeric, lands here. The status becomes Unavailable only when
                // Default.ConfirmReturn is false.
                if (!Default.ConfirmReturn)
                    this.currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;

                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + e.Message
                    , Text.ToString(), MessageBoxButtons.OK
                    , MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }

            return result;
        }

        /// <summary>
        /// Writes the row and updates the in-memory record, returning the key or 0. When the schema
        /// box is checked, the alias doubles as the schema; otherwise the schema is null and is
        /// written as DBNull.
        /// </summary>
        private int SaveDsMariaDb(string sDataSource_ConnectionStrings)
        {
            int result = 0;
            string sDWCommit_DsSourceName = this.tDNS.Text.Trim();
            string sSchema = this.checkBox1.Checked ? (sDWCommit_DsSourceName) : null;

            // While the watchdog block text is set, the attempt is only logged and 0 is returned
            // before the failure message further down, so no dialog appears.
            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, "
                                    + DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam, 39,
                                    DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
                    DSConstantArea.ComandLineAtive, true);
                return result;
            }

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: "
                                    + sDWCommit_DsSourceName + " - "
                                    + DSTimers.GALVAZAActivateName,
                                    "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on,
                DSConstantArea.ComandLineAtive);

            // One batch stamps the session and entity rows, then looks for an enabled DataSource
            // row with the given key. If none is found (key 0, an unknown key or a disabled row),
            // a row with TypeID 12 is inserted and SCOPE_IDENTITY is returned. Otherwise that row
            // is updated and the same key is returned: key 5 enabled returns 5, key 0 returns the
            // new identity.
            string commandText = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() WHERE Entity_Key = @Entity_Key;
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt,DeviceFullName,AgentDevice_Key,TagIn,[LineOwnerID])  
                    VALUES(@Entity_Key,'MariaDb',12 , 1, @Username,@CryptoPassword,@DsSourceName,@ServerName,@DBName,@Schema,getdate(),getdate(),@DeviceName, @AgentKey,1,@OwnerId)
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource] 
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'MariaDb',[TypeID] = 12 ,[Enabled] = 1 ,[Username] = @Username, 
                        [PasswordE] = @CryptoPassword ,[Name] = @DsSourceName,[ServerName] = @ServerName,
                        [DBName] = @DBName, [Schema] = @Schema,UpdatedAt = getdate(), 
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId
						Where [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";

            // The database receives only the encrypted password; the in-memory record below keeps
            // the plain trimmed text.
            string passwordEncrypt = this.loginComponent.EncryptPassword();
            // The device key comes from the combo's SelectedValue string, which the designer sets
            // to "-1". A value that is not numeric throws here and is reported by Save's catch as
            // a connection failure.
            int dsAgentKey = int.Parse(this.cbAgent.SelectedValue.ToString());

            // Entity_Key falls back to -1 when Default.vEntity_Key is empty. ServerName is written
            // in the same "host:port" form that DataS_Load splits, and DBName becomes DBNull when
            // nothing is selected.
            SqlParameter[] parameters =
            {
                new SqlParameter("@vDataSource_Key", SqlDbType.Int){Value = this.currDataSource.vDataSource_Key},
                new SqlParameter("@Entity_Key", SqlDbType.Int){Value = int.Parse(String.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key)},
                new SqlParameter("@Username", SqlDbType.VarChar){Value = this.loginComponent.Username.Trim() },
                new SqlParameter("@DsSourceName",SqlDbType.NChar,200){Value = sDWCommit_DsSourceName},
                new SqlParameter("@ServerName", SqlDbType.VarChar){Value = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim()},
                new SqlParameter("@DBName", SqlDbType.VarChar){Value = this.cDBName.SelectedIndex < 0? (object)DBNull.Value : this.cDBName.Items[this.cDBName.SelectedIndex].ToString()},
                new SqlParameter("@Schema", SqlDbType.VarChar){Value = sSchema ?? (object)DBNull.Value},
                new SqlParameter("@CryptoPassword", SqlDbType.VarChar){Value = passwordEncrypt},
                new SqlParameter("@DeviceName", SqlDbType.VarChar,200){Value = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey)},
                new SqlParameter("@AgentKey", SqlDbType.Int){Value = dsAgentKey},
                new SqlParameter("@RunID", SqlDbType.VarChar){Value = Convert.ToString(DSConstantArea.EnvrmProcessID)},
                new SqlParameter("@EditingUser", SqlDbType.VarChar){Value = Default.vUser_Key.Trim()},
                new SqlParameter("@OwnerId", SqlDbType.VarChar){Value = Convert.ToString(DSConstantArea.OwnerId)},
            };

            //Save Datasource
            result = Convert.ToInt32(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(commandText, parameters));

            //Update current datasource
            if (result != 0)
            {
                // A key not yet in the dictionary, which is the insert case, gets a new record
                // that also becomes currDataSource. A known key is edited in place.
                if (!Default.dicDataSource.ContainsKey(result))
                {
                    // TypeID 12 matches the value the SQL batch writes for MariaDB.
                    DSDatasource oNewDatasource = new DSDatasource()
                    {
                        vDataSource_TypeID = 12  //MariaDb,
                       ,
                        vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim()
                       ,
                        vDataSource_DBName = this.cDBName.SelectedIndex >= 0 ? this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim() : string.Empty
                       ,
                        vDataSource_Username = this.loginComponent.Username.Trim()
                       ,
                        vDataSource_Password = this.loginComponent.Password.Trim()
                       ,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings
                       ,
                        vDataSource_Key = result
                       ,
                        vDataSource_Name = sDWCommit_DsSourceName
                       ,
                        vDataSource_Schema = sSchema
                       ,
                        vDataSource_Alias = sDWCommit_DsSourceName
                       ,
                        vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey)
                       ,
                        vDataSource_AgentDevice_Key = dsAgentKey
                       ,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!String.IsNullOrEmpty(sSchema) ? sSchema.Trim() : "")

                    };
                    Default.dicDataSource.Add(result, oNewDatasource);
                    this.currDataSource = oNewDatasource;
                }
                else
                {
                    // The update goes through DSToolkit.DSDatasourceEdit for the current key,
                    // which in the update case equals the key the batch returned.
                    DSToolkit.DSDatasourceEdit(this.currDataSource.vDataSource_Key,
                        dtsAux =>
                        {
                            dtsAux.vDataSource_TypeID = 12  //MariaDb,
                            ;
                            dtsAux.vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim();

                            // With no selected item the database name is stored as an empty string
                            // rather than null.
                            if (this.cDBName.SelectedIndex >= 0)
                                dtsAux.vDataSource_DBName = this.cDBName.Items[this.cDBName.SelectedIndex].ToString().Trim();
                            else
                                dtsAux.vDataSource_DBName = string.Empty;

                            dtsAux.vDataSource_Username = this.loginComponent.Username.Trim();
                            dtsAux.vDataSource_Password = this.loginComponent.Password.Trim();
                            dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                        });

                }
                // After either branch, the data source updated-at stamp and the device's
                // last-assign date are refreshed.
                CTBase.SetUpdatedAt_byDSource();
                //Updates Metadata for all Devices if Needed
                DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);

                return result;

            }

            // Reached when the batch returned 0; ExecuteScalar returning null also ends here,
            // because Convert.ToInt32(null) is 0.
            MessageBox.Show("The connection failed. Please check the credentials"
                   , Text.ToString(), MessageBoxButtons.OK
                   , MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

            return 0;
        }

        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
            // The current selection is remembered so it can be restored after the list is
            // reloaded.
            string sDBBefore = string.Empty;
            if (cDBName.SelectedIndex >= 0)
                sDBBefore = this.cDBName.Items[this.cDBName.SelectedIndex].ToString();

            if (e.KeyData == Keys.Return)
            {
                string sCon = this.GetConnectionMariaDb();

                {
                    try
                    {
                        using (MySqlConnection sqlConnection = new MySqlConnection(sCon))
                        {
                            sqlConnection.Open();
                            MySqlCommand sqlCommand = new MySqlCommand(
                                @"SELECT DISTINCT TABLE_SCHEMA FROM information_schema.tables 
                                                            WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') 
                                                            ORDER BY table_name"
                                    , sqlConnection);
                            sqlCommand.CommandTimeout = 0;
                            // The list is cleared before reading, so the reload replaces the items
                            // instead of adding to them; the catch clears it again on failure.
                            this.cDBName.Items.Clear();
                            MySqlDataReader sqlDataReader = sqlCommand.ExecuteReader();
                            while (sqlDataReader.Read())
                            {
                                this.cDBName.Items.Add(sqlDataReader.GetValue(0).ToString());
                            }
                            sqlConnection.Close();
                            sqlCommand.Dispose();

                            this.cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                            this.cDBName.Refresh();

                            if (!String.IsNullOrEmpty(sDBBefore) &&
                                this.cDBName.Items.Count > 0)
                            {
                                // If the old name is no longer listed, IndexOf returns -1 and the
                                // selection is cleared.
                                int i = this.cDBName.Items.IndexOf(sDBBefore);
                                this.cDBName.SelectedIndex = i;
                            }
                        }
                    }
                    catch (Exception)
                    {

                        this.cDBName.Items.Clear();
                    }
                }
            }

        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Marks the step as finished without saving; DialogResult is left unchanged.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // Reuses the Enter-key reload path by passing a synthetic Return key.
            this.cDBName_KeyDown(sender, new KeyEventArgs(Keys.Return));
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the alias still contains the default new-source name, picking a non-blank
            // database renames the alias to that database. The change then passes through
            // tDNS_TextChanged.
            if (this.tDNS.Text.Contains(Default.SDataSource_NewName))
            {
                if (this.cDBName.SelectedItem.ToString().Trim() != string.Empty)
                    this.tDNS.Text = this.cDBName.SelectedItem.ToString();
            }

        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Starts the help page through a Process with only the page address set in StartInfo.
            System.Diagnostics.Process wikyPage = new System.Diagnostics.Process();
            wikyPage.StartInfo = new System.Diagnostics.ProcessStartInfo("https://help.example/etl-for-MySQL");
            wikyPage.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The check ignores case: "dw" or "Dw" block saving, while "DW1" passes. Save and
            // Connect stay disabled until the text changes to an allowed value.
            if (this.tDNS.Text.ToUpper().Equals("DW"))
            {

                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one."
    , "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
                return;
            }
            EnableDisableButtons(true);

        }

        private void EnableDisableButtons(bool _enabled = false)
        {
            // Save and Connect are always switched together; the parameter defaults to false,
            // which disables both.
            this.bSave.Enabled = _enabled;
            this.bConnect.Enabled = _enabled;
        }

        protected delegate void DoSomethig();
    }
}
