/*
 * Edits one SQL Server data source record taken from Default.dicDataSource. Loading copies the
 * record into the controls. Save and Connect both go through CTBase.ExecuteSaveRoutine to Save,
 * which validates the alias and picks either the pasted connection string or one built from the
 * fields. SaveDsSqlServer then writes the row to the metadata database in one batch and mirrors
 * the values into the in-memory dictionary. The form shares currDataSource and several Default
 * flags (changeDataSource, ConfigNavgate, dataSourceToChange) with its callers. The Autentication
 * and tabProp handlers are detached while values are set in code, so loading does not trigger
 * their side effects.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.CustomControls;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public partial class CTDataSSQL : Form
    {
        /// <summary>
        /// Record being edited; the constructors set it from dicDataSource, and SaveDsSqlServer
        /// replaces it with a new object when a new row is inserted.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        public CTDataSSQL()
        {
            InitializeComponent();

            // Without a key, the form edits the entry stored under key 0.
            currDataSource = Default.dicDataSource[0];
        }

        public CTDataSSQL(int dsKey)
        {
            InitializeComponent();

            // dsKey selects which existing dictionary entry the form edits.
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Stays false only while this method fills the controls; it is set back to true at the
            // end of the load.
            Default.gAppFlagLockAtivate = false;

            tServerName.Text = currDataSource.vDataSource_ServerName.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();

            loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
            loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();

            // Type 0 matches the first Autentication item ("Windows Authentication"), for which
            // the login component is passed false; every other type activates it and restores the
            // stored pad-lock state.
            if (currDataSource.vDataSource_AutenticationType == 0)
            {
                loginComponent.ActivateLogin(false);
            }
            else
            {
                loginComponent.ActivateLogin(true);
                loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;
            }

            // When disabled, the checkbox keeps its designer default of unchecked, so the schema
            // box is disabled below as well.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;  // if is Multi Tenant cannot change schema.
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            
            // Read Schema parameter from Datasource model
            if (chkSchema.Enabled)
            {
                try
                {
                    // Any non-empty stored schema checks the box; if reading it throws, the box
                    // falls back to unchecked.
                    chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;
                }
            }

            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // Setting Checked above fires chkSchema_CheckedChanged, which copies the alias into an
            // empty schema box; this line overwrites that so the stored schema wins, with null
            // shown as empty.
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();

            tStringConn.Text = currDataSource.vDataSource_SqlConString.ToString().Trim();
            // The handler is detached so assigning the stored index does not call
            // SetAuthenticationMethod and undo the login state set above; the stored type must
            // fall within the eight list items.
            Autentication.SelectedIndexChanged -= Autentication_SelectedIndexChanged;
            Autentication.SelectedIndex = currDataSource.vDataSource_AutenticationType;
            Autentication.SelectedIndexChanged += Autentication_SelectedIndexChanged;

            // A saved database name seeds the combo with that single entry; the full server list
            // is loaded only through the refresh button.
            if (!string.IsNullOrEmpty(currDataSource.vDataSource_DBName))
            {
                cDBName.Items.Clear();
                cDBName.Items.Add(currDataSource.vDataSource_DBName);
                cDBName.SelectedIndex = 0;
            }
            else
            {
                bRefresh.Visible = true;
            }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();

            // In install/config mode, Back and Save are hidden, Skip takes Save's position,
            // Connect appears, and the large title is replaced by a "Connect to" title built from
            // the source system name.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bConnect.Visible = true;
                BSkip.Visible = true;
                BSkip.Location = bSave.Location;
                bSave.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location =  new System.Drawing.Point(0, 22);
            }

            // The change button shows only when no change is pending (changeDataSource below zero)
            // and the record is not the key-0 entry; the flag is then reset to -1.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;

            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;

            toolTipBtn.SetToolTip(bRefresh, "Reload DB list");

            // A stored connection string opens the second tab with the handler detached, because
            // tabProp_SelectedIndexChanged would overwrite the text with one generated from the
            // fields.
            if (tStringConn.Text.Trim() != string.Empty)
            {
                tabProp.SelectedIndexChanged -= tabProp_SelectedIndexChanged;
                tabProp.SelectedTab = tabProp.Controls[1] as TabPage;
                tabProp.SelectedIndexChanged += tabProp_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// If a pending change is recorded, CopyNoPK is called with the current record and the
        /// reference is cleared before closing.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }

            Close();
        }

        /// <summary>
        /// Returns the saved key, or 0 when validation fails, saving is blocked or the database
        /// call throws.
        /// </summary>
        private int Save()
        {
            int val = 0;

            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                // None keeps the form open when validation fails.
                DialogResult = DialogResult.None;
                return val;
            }

            // Status is reset before writing, whatever it was.
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            var sDataSource_ConnectionStrings = string.Empty;
            // A pasted string on the second tab takes precedence over the fields. Otherwise the
            // cast assumes the combo's item order matches SqlServerAutentication, and the password
            // passes through DSUnQuotMarks first.
            if (tStringConn.Text.Trim() != string.Empty)
            {
                sDataSource_ConnectionStrings = tStringConn.Text.Trim();
            }
            else
            {
sDataSource_ConnectionStrings = SqlServerConnBuilder.GetConnectionSqlServer(
    (SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex,
    tServerName.Text.Trim(), cDBName.Text.Trim(), loginComponent.Username.Trim(),
    Default.DSUnQuotMarks(loginComponent.Password.Trim()),
    ""
);
}

            // The flags below are reset whenever SaveDsSqlServer returns without throwing, even
            // when it returns 0; an exception only shows the warning and leaves val at 0.
            try
            {
                val = SaveDsSqlServer(sDataSource_ConnectionStrings);

                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception exp)
            {
                MessageBox.Show(string.Format("[DS ERROR : 0411.{0}] - The SQL Server connection failed. Please check the credentials: ", DSToolkitBase.LineNumber(161)) + DSConstantArea.gAppCstLineSkip + exp.Message, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return val;
        }

        /// <summary>
        /// Save the datasource to the metadata database.
        /// </summary>
        /// <param name="sDataSource_ConnectionStrings">The connections that will be used to save the datasource.</param>
        /// <returns>The new datasource key (vDataSource_Key).</returns>
        private int SaveDsSqlServer(string sDataSource_ConnectionStrings)
        {
            string sDWCommit_DsSourceName = tDNS.Text.Trim();

            // An unchecked box stores NULL in the Schema column rather than an empty string.
            string sSchema = chkSchema.Checked ? tSchema.Text : null;

            // A non-empty WatchDog_MkBlock blocks the save: the notice is logged and 0 is returned
            // before anything touches the database.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return 0;
            }

            // Only the encrypted form is written to the database; the in-memory record below keeps
            // the password as typed.
            string sDW__Password_Encrypt = loginComponent.EncryptPassword();

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

            // The batch touches the session and entity timestamps, then looks for an enabled row
            // with the given key. If none matches, the assignment SELECT leaves @DS_Key at 0, so a
            // missing or disabled row leads to an insert returning SCOPE_IDENTITY. Otherwise the
            // row is updated and its key returned. Example: key 0 always inserts.
            string _SQLExec = @"
                DECLARE @DS_Key INT = 0;
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = GETDATE(), [Page_Source_EditingUser] = @EditingUser, [UpdatedAt] = GETDATE() WHERE [Entity_Key] = @Entity_Key;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] WHERE [DataSource_Key] = @vDataSource_Key AND [Enabled] = 1;
                IF @DS_Key = 0
                BEGIN
                    INSERT INTO [DataSource] ([Entity_Key], [TypeDesc], [TypeID], [Enabled], [Username], [PasswordE], [Name], [ServerName], [DBName], [Schema], [CreatedAt], 
						[UpdatedAt], [AuthenticationType], DeviceFullName, AgentDevice_Key,[LineOwnerID],[SqlConnString])
                    VALUES (@Entity_Key, 'MS SQL Server', 0, 1, @Username, @CryptoPassword, @DsSourceName, @ServerName, @DBName, @Schema, GETDATE(), 
						GETDATE(), @AuthenticationType, @DeviceName, @AgentDevice_Key,@OwnerId,@SqlConnString);
                    SELECT SCOPE_IDENTITY() AS DataSource_Key;
                END
                ELSE
                BEGIN
                    UPDATE [DataSource]   
                    SET [Entity_Key] = @Entity_Key, [TypeDesc] = 'MS SQL Server', [TypeID] = 0, [Enabled] = 1, [Username] = @Username,
                    [PasswordE] = @CryptoPassword, [Name] = @DsSourceName, [ServerName] = @ServerName, [DBName] = @DBName,
                    [Schema] = @Schema, [UpdatedAt] = GETDATE(), [AuthenticationType] = @AuthenticationType, 
					[DeviceFullName] = @DeviceName, AgentDevice_Key = @AgentDevice_Key ,[LineOwnerID] = @OwnerId,[SqlConnString] = @SqlConnString 
						WHERE [DataSource_Key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_Key;
                END";
            // The device combo's value is a string key; its designer default is "-1".
            int dsAgentDeviceKey = int.Parse(cbAgent.SelectedValue.ToString());

            
            // An empty vEntity_Key becomes -1, and a null RunID or OwnerId becomes DBNull.
            // SqlConnString stores the textbox as typed, not the string built in Save.
            SqlParameter[] parametersDW =
            {
                 new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                new SqlParameter("@Username", SqlDbType.VarChar) { Value = loginComponent.Username.Trim() },
                new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
                new SqlParameter("@ServerName", SqlDbType.VarChar) { Value = tServerName.Text.Trim() },
                new SqlParameter("@DBName", SqlDbType.VarChar) { Value = cDBName.Text },
                new SqlParameter("@Schema", SqlDbType.VarChar) { Value = sSchema ?? (object)DBNull.Value },
                new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = sDW__Password_Encrypt },
                new SqlParameter("@AuthenticationType", SqlDbType.Int) { Value = Autentication.SelectedIndex },
                new SqlParameter("@DeviceName", SqlDbType.VarChar,200) {Value = DSUtil.DSWSFullName(dsAgentDeviceKey)},
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int){Value = dsAgentDeviceKey},
                new SqlParameter("@SqlConnString", SqlDbType.VarChar) { Value = tStringConn.Text },
                new SqlParameter("@RunID", SqlDbType.VarChar) { Value = (object)DSConstantArea.EnvrmProcessID ?? DBNull.Value },
                new SqlParameter("@EditingUser", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() },
                new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = (object)DSConstantArea.OwnerId ?? DBNull.Value }
            };
            // ExecuteScalar reads the final SELECT, the batch's only result set; Convert.ToInt32
            // accepts the decimal SCOPE_IDENTITY returns.
            int val = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(_SQLExec, parametersDW));
            if (val != 0)
            {
                // A key not yet in the dictionary gets a fresh record that becomes the current
                // one; an existing key is edited in place through DSDatasourceEdit, which also
                // clears vDataSource_Out_Schema.
                if (!Default.dicDataSource.ContainsKey(val))
                {
                    var ds = new DSDatasource
                    {
                        vDataSource_TypeID = 0,
                        vDataSource_ServerName = tServerName.Text.Trim(),
                        vDataSource_DBName = cDBName.Text,
                        vDataSource_Username = loginComponent.Username.Trim(),
                        vDataSource_Password = loginComponent.Password.Trim(),
                        vDataSource_AutenticationType = Autentication.SelectedIndex,
                        vDataSource_PwdLocked = loginComponent.LockEnabled,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = val,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentDeviceKey),
                        vDataSource_AgentDevice_Key = dsAgentDeviceKey,
                        vDataSource_SqlConString = tStringConn.Text
                    };
                    Default.dicDataSource.Add(val, ds);
                    currDataSource = ds;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(val, dtsAux =>
                    {
                        dtsAux.vDataSource_TypeID = 0;
                        dtsAux.vDataSource_ServerName = tServerName.Text.Trim();
                        dtsAux.vDataSource_DBName = cDBName.Text;
                        dtsAux.vDataSource_Username = loginComponent.Username.Trim();
                        dtsAux.vDataSource_Password = loginComponent.Password.Trim();
                        dtsAux.vDataSource_AutenticationType = Autentication.SelectedIndex;
                        dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentDeviceKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentDeviceKey;
                        dtsAux.vDataSource_SqlConString = tStringConn.Text;
                    });

                }

                // Both paths then refresh the data-source timestamp and the device's last-assign
                // date.
                CTBase.SetUpdatedAt_byDSource();
                MetaData.DSMetaData.UpdateLastAssignDate(dsAgentDeviceKey, true);
                return val;
            }            
            else
            {
                // A zero key from the batch is reported as a connection failure, and 0 is
                // returned.
                MessageBox.Show(string.Format("[DS ERROR : 0411.{0}] - The SQL Server connection failed. Please check the credentials", DSToolkitBase.LineNumber(276)), "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return 0;
        }

        /// <summary>
        /// Lists every database on the server into cDBName. The connection string is built with an
        /// empty database name, names are read alphabetically from sys.databases, and any failure
        /// silently leaves the list empty.
        /// </summary>
        private void FillDatasourcesDb(string sdbname)
        {
            try
            {
                var sConnectionString = SqlServerConnBuilder.GetConnectionSqlServer(
    (SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex,
    tServerName.Text.Trim(), "", loginComponent.Username.Trim(),
    Default.DSUnQuotMarks(loginComponent.Password.Trim()),
    ""
);
                cDBName.Items.Clear();
                using (SqlConnection sqlConnection = new SqlConnection(sConnectionString))
                {
                    sqlConnection.Open();
                    // A CommandTimeout of 0 lets the query wait without limit.
                    SqlCommand dcSQLCommand = new SqlCommand("SELECT name FROM sys.databases order by 1 ;", sqlConnection) { CommandTimeout = 0 };
                    SqlDataReader drLeitor = dcSQLCommand.ExecuteReader();

                    while (drLeitor.Read())
                    {
                        cDBName.Items.Add(drLeitor.GetValue(0).ToString());
                    }
                    sqlConnection.Close();
                    dcSQLCommand.Dispose();
                    // The combo switches to DropDown so a name can still be typed. When sdbname is
                    // given, it is selected by exact match; a name not found gives index -1 and
                    // clears the selection.
                    if (cDBName.Items.Count > 0)
                    {
                        if (cDBName.DropDownStyle != ComboBoxStyle.DropDown)
                        {
                            cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                        }
                        cDBName.Refresh();
                        if (!string.IsNullOrEmpty(sdbname))
                        {
                            int iIndex = cDBName.Items.IndexOf(sdbname);
                            cDBName.SelectedIndex = iIndex;
                        }
                    }
                }
            }
            catch (Exception)
            {
                cDBName.Items.Clear();
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Load set this to 0; 2 tells the caller the step was skipped, and the form closes
            // without saving.
            Default.ConfigNavgate = 2; // Skip Navegation.
            Close();
        }
        private void Connect_Click(object sender, EventArgs e)
        {
            // The action reads currDataSource when it runs, not at click time, so it sees the new
            // record if Save inserted one.
            CTBase.ExecuteSaveRoutine(this, delegate()
            {
                DSDatasource.Connect(currDataSource.vDataSource_Key,Add_Activity_Code.Monitor);
                                    },
                                () =>
                                {
                                    return Save();
                                }
                            );
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // Same routine as Connect, with an empty action, so only Save runs.
            CTBase.ExecuteSaveRoutine(this, () => { },
                                 () =>
                                 {
                                     return Save();
                                 }
                             );
        }

        private void bRefresh_Click(object sender, EventArgs e)
        {
            // An empty name means no entry is preselected after the reload.
            FillDatasourcesDb("");
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The alias follows the chosen database only while it still contains the
            // SDataSource_NewName placeholder. Example: a placeholder alias becomes "Sales" when
            // "Sales" is picked; a custom alias is never overwritten.
            if (tDNS.Text.Contains(Default.SDataSource_NewName) && cDBName.SelectedItem.ToString().Trim() != string.Empty)
            {
                tDNS.Text = cDBName.SelectedItem.ToString();
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the fixed help page for this data source type by starting a process on its
            // address.
            var process = new Process();
            process.StartInfo = new ProcessStartInfo(@"https://kb.product.example/ds/etl-for-ms-sql-server");
            process.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The check ignores case, so "dw" or "Dw" also shows the message and disables Save and
            // Connect until the alias changes.
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            } else
                EnableDisableButtons(true);
        }
        /// <summary>
        /// Called without an argument, it disables both buttons.
        /// </summary>
        private void EnableDisableButtons (bool _enabled =  false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        private void Autentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Passes the chosen index to the login component so its fields match the selected
            // method.
            this.loginComponent.SetAuthenticationMethod(Autentication.SelectedIndex);
        }

        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            // Checking with an empty box prefills the schema from the alias; unchecking clears it,
            // so a later save stores NULL.
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
            {
                tSchema.Text = tDNS.Text;
            }
            else if (!chkSchema.Checked)
            {
                tSchema.Text = string.Empty;
            }
        }

        private void tabProp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returning to the first tab clears both the pasted string and the in-memory
            // connection string, so Save builds one from the fields.
            if (tabProp.SelectedIndex == 0)
                currDataSource.vDataSource_ConnectionStrings = tStringConn.Text = "";
            else
            {
                // Opening the second tab regenerates the text from the current fields, replacing
                // any earlier edits there.
                tStringConn.Text = SqlServerConnBuilder.GetConnectionSqlServer(
    (SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex,
    tServerName.Text.Trim(), cDBName.Text.Trim(), loginComponent.Username.Trim(),
    Default.DSUnQuotMarks(loginComponent.Password.Trim()),
    ""
);
                currDataSource.vDataSource_ConnectionStrings = tStringConn.Text;
            }

        }
    }
}
