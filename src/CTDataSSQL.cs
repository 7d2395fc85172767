/*
 * Drives the MS SQL Server data source dialog. It loads one cached DSDatasource into the controls
 * and can fill the database list from the server's sys.databases. On Save or Connect it upserts
 * the DataSource row in the metadata store with a single batch and mirrors the result into
 * Default.dicDataSource. The authentication combo's index is used three ways: it picks the login
 * fields' mode, it is cast to SqlServerAutentication when building connection strings, and it is
 * stored as AuthenticationType. The install configuration mode swaps the Save/Back buttons for
 * Connect/Skip and alters navigation through Default.ConfigNavgate.
 */
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public partial class CTDataSSQL : Form
    {
        /// <summary>
        /// The data source being edited. A save that inserts a new row replaces this with the newly
        /// cached entry, so later reads see the new key.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        public CTDataSSQL()
        {
            InitializeComponent();
            // With no key given, the form edits the cache entry stored under key 0.
            // SaveDsSqlServer uses that key to mean "no enabled row", so saving it inserts a new
            // row.
            currDataSource = Default.dicDataSource[0];
        }
        public CTDataSSQL(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // The lock flag is cleared for the whole load and set back to true at the end, so the
            // field assignments below happen with it off.
            Default.gAppFlagLockAtivate = false;

            tServerName.Text = currDataSource.vDataSource_ServerName.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
            loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();
            // Type 0 is the first combo item, Windows Authentication, which needs no username or
            // password. Every other type turns the login fields on and restores the saved padlock
            // state.
            if (currDataSource.vDataSource_AutenticationType == 0)
            {
                loginComponent.ActivateLogin(false);
            }
            else
            {
                loginComponent.ActivateLogin(true);
                loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;
            }
            // In multi-tenant warehouses the schema option cannot be changed. Otherwise the box is
            // ticked when a schema was saved; on save, a ticked box stores the alias as the
            // schema.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            if (chkSchema.Enabled)
            {
                try
                {
                    chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception) { chkSchema.Checked = false; }
            }

            // The hidden radio buttons get fixed values. The visible combo below carries the real
            // authentication type.
            AutenticationW.Checked = true;
            AutenticationSQL.Checked = false;
            // The handler is detached while the saved index is applied, so loading does not call
            // SetAuthenticationMethod and override the login state set above.
            Autentication.SelectedIndexChanged -= new System.EventHandler(Autentication_SelectedIndexChanged);
            Autentication.SelectedIndex = currDataSource.vDataSource_AutenticationType;
            Autentication.SelectedIndexChanged += new System.EventHandler(Autentication_SelectedIndexChanged);

            // With a saved database, the list holds only that one name until the user refreshes
            // it. Without one, the refresh button is shown so the list can be loaded.
            if (!string.IsNullOrEmpty(currDataSource.vDataSource_DBName))
            {
                cDBName.Items.Clear();
                cDBName.Items.Add(currDataSource.vDataSource_DBName);
                cDBName.SelectedIndex = 0;
            }
            else bRefresh.Visible = true;
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Install configuration mode offers Connect and Skip instead of Save and Back. Skip
            // takes Save's position, and the large title names the source system.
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
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }

            this.changeDsButton1.RemoveCurrentDSoption();
            // The change-source button shows only when no change is pending (changeDataSource < 0)
            // and this is not the key-0 entry. The flag is reset to -1 only after being read here.
            this.changeDsButton1.Visible = (Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0);
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;

            Default.gAppFlagLockAtivate = true;
            toolTipBtn.SetToolTip(bRefresh, "Reload DB list");
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // When a data source change is pending, CopyNoPK is called with this form's data
            // source and the pending reference is cleared before the form closes.
            if(Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        /// <summary>
        /// Returns the saved data source key, or 0 when validation fails, the save is blocked, no
        /// key comes back, or an exception is thrown. Callers treat 0 as failure and keep the
        /// dialog open.
        /// </summary>
        private int Save()
        {
            int dataSourceKey = 0;
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(this.tDNS.Text.Trim(), this.currDataSource))
            {
                // bSave and bConnect have DialogResult.OK set in the designer. Resetting it to
                // None stops the click from closing the form.
                this.DialogResult = DialogResult.None;
                return dataSourceKey;
            }
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            // The connection string is built from the current controls with the selected database.
            // It is kept only in the cache entry; the database row stores its parts separately.
            string _newConnString = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex, tServerName.Text.Trim(), cDBName.Text.Trim(), loginComponent.Username.Trim(), loginComponent.Password.Trim());
            try
            {
                dataSourceKey = SaveDsSqlServer(_newConnString);
                // These flags are also reset when SaveDsSqlServer returns 0 without throwing, for
                // example when the save is blocked.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            return dataSourceKey;
        }

        private int SaveDsSqlServer(string sDataSource_ConnectionStrings)
        {
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // When Schema is ticked, the alias becomes the schema name. Otherwise null is written
            // as DBNull.
            string sSchema = chkSchema.Checked ? sDWCommit_DsSourceName  : null;

            // A non-empty block message stops the save before anything is written. The reason is
            // logged and 0 is returned, with no message box from this method.
            if (!string.IsNullOrEmpty( DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return 0;
            }

            // The database receives the encrypted password, while the cache entries below keep the
            // plain password from the login control.
            string sCryptoPassword = this.loginComponent.EncryptPassword();

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

            #region ::#region SQL Commandd ::

            // The batch first touches the session and entity rows, then sets @DS_Key only when an
            // enabled row has the given key. So a key of 0, an unknown key or a disabled row all
            // take the INSERT branch, which returns SCOPE_IDENTITY. An enabled match is updated in
            // place and its own key is returned.
            const string sql = @"
                DECLARE @DS_Key INT = 0;
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = GETDATE(), [Page_Source_EditingUser] = @EditingUser, [UpdatedAt] = GETDATE() WHERE [Entity_Key] = @Entity_Key;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] WHERE [DataSource_Key] = @vDataSource_Key AND [Enabled] = 1;
                IF @DS_Key = 0
                BEGIN
                    INSERT INTO [DataSource] ([Entity_Key], [TypeDesc], [TypeID], [Enabled], [Username], [PasswordE], [Name], [ServerName], [DBName], [Schema], [CreatedAt], 
						[UpdatedAt], [AuthenticationType], DeviceFullName, AgentDevice_Key,[LineOwnerID])
                    VALUES (@Entity_Key, 'MS SQL Server', 0, 1, @Username, @CryptoPassword, @DsSourceName, @ServerName, @DBName, @Schema, GETDATE(), 
						GETDATE(), @AuthenticationType, @DeviceName, @AgentKey, @OwnerId);
                    SELECT SCOPE_IDENTITY() AS DataSource_Key;
                END
                ELSE
                BEGIN
                    UPDATE [DataSource]   
                    SET [Entity_Key] = @Entity_Key, [TypeDesc] = 'MS SQL Server', [TypeID] = 0, [Enabled] = 1, [Username] = @Username,
                    [PasswordE] = @CryptoPassword, [Name] = @DsSourceName, [ServerName] = @ServerName, [DBName] = @DBName,
                    [Schema] = @Schema, [UpdatedAt] = GETDATE(), [AuthenticationType] = @AuthenticationType, 
					[DeviceFullName] = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId 
						WHERE [DataSource_Key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_Key;
                END";
            #endregion
            // The device combo's value defaults to "-1" in the designer. It is parsed here and
            // used both as AgentKey and to look up DeviceFullName.
            int dsAgentKey = int.Parse(this.cbAgent.SelectedValue.ToString());
            SqlParameter[] sqlParams = new SqlParameter[14]
            {
                new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse( string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" :  Default.vEntity_Key) },
                new SqlParameter("@Username", SqlDbType.VarChar) { Value = loginComponent.Username.Trim() },
                new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
                new SqlParameter("@ServerName", SqlDbType.VarChar) { Value = tServerName.Text.Trim() },
                new SqlParameter("@DBName", SqlDbType.VarChar) { Value = cDBName.Text },
                new SqlParameter("@Schema", SqlDbType.VarChar) { Value = sSchema == null ? DBNull.Value : (object)sSchema },
                new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = sCryptoPassword },
                new SqlParameter("@AuthenticationType", SqlDbType.Int) { Value = Autentication.SelectedIndex },
                new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey) },
                new SqlParameter("@AgentKey", SqlDbType.Int) { Value = dsAgentKey },
                new SqlParameter("@RunID", SqlDbType.VarChar) { Value = DSConstantArea.EnvrmProcessID.ToString() },
                new SqlParameter("@EditingUser", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() },
                new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = DSConstantArea.OwnerId.ToString() }
            };
            // The batch returns either SCOPE_IDENTITY from the insert or the updated key.
            // Convert.ToInt32 handles both numeric types. For example, saving the key-0 entry
            // inserts a row and might return 57.
            int dsKey = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sql, sqlParams));

            if (dsKey != 0)
            {
                // A key not yet cached means a row was just inserted, such as 57 in the example
                // above. It is added to the dictionary and becomes currDataSource, so a second
                // save updates it instead of inserting again.
                if (!Default.dicDataSource.ContainsKey(dsKey))
                {
                    //** New DataSource
                    DSDatasource dts = new DSDatasource()
                    {
                        vDataSource_TypeID = 0,
                        vDataSource_ServerName = tServerName.Text.Trim(),
                        vDataSource_DBName = cDBName.Text,
                        vDataSource_Username = loginComponent.Username.Trim(),
                        vDataSource_Password = loginComponent.Password.Trim(),
                        vDataSource_AutenticationType = Autentication.SelectedIndex,
                        vDataSource_PwdLocked = loginComponent.LockEnabled,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,

                        vDataSource_Key = dsKey,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey
                    };
                    Default.dicDataSource.Add(dsKey, dts);
                    currDataSource = dts;
                }
                else
                {
                    // Edit Datasource
                    DSToolkit.DSDatasourceEdit(dsKey, dtsAux =>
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
                        dtsAux.vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSAgentFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                }
                // Both timestamp updates run only after a non-zero key, so a failed save touches
                // neither.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return dsKey;
            }

            // Reached only when the batch returns 0.
            MessageBox.Show("The connection failed. Please check the credentials", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return 0;
        }



        /// <summary>
        /// Works only when the list is empty. It switches the combo to editable DropDown style and,
        /// if a name is given, adds it as the single selected item.
        /// </summary>
        private void RefreshDropDownContent(string sdbname)
        {
            if (this.cDBName.Items.Count == 0)
            {
                if (cDBName.DropDownStyle != ComboBoxStyle.DropDown)
                    cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                if (!string.IsNullOrEmpty(sdbname))
                {
                    cDBName.Items.Add(sdbname);
                    cDBName.SelectedIndex = 0;
                }
                cDBName.Refresh();
            }
        }
        private void FillDatasourcesDb(string sdbname)
        {
            try
            {

                // The server-level connection uses an empty database name, since only the database
                // catalog is needed.
                string strConn = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)Autentication.SelectedIndex, tServerName.Text.Trim(), "", loginComponent.Username.Trim(), loginComponent.Password.Trim());
                // The list is cleared before connecting, so a failed connection leaves it empty
                // rather than stale.
                this.cDBName.Items.Clear();

                using (SqlConnection conn = new SqlConnection(strConn))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases order by 1 ;", conn);
                    // A timeout of 0 lets the catalog query wait without limit.
                    cmd.CommandTimeout = 0;
                    SqlDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                        cDBName.Items.Add(rd.GetValue(0).ToString());
                    conn.Close();
                    cmd.Dispose();

                    if (cDBName.Items.Count > 0)
                    {
                        if (cDBName.DropDownStyle != ComboBoxStyle.DropDown)
                            cDBName.DropDownStyle = ComboBoxStyle.DropDown;
                        cDBName.Refresh();

                        // If the wanted name is missing, IndexOf returns -1 and the selection is
                        // cleared. The refresh button passes "", so no item is selected after a
                        // reload.
                        if (!string.IsNullOrEmpty(sdbname))
                        {
                            int i = cDBName.Items.IndexOf(sdbname);
                            cDBName.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any error, such as a rejected login or an unreachable server, just leaves the
                // list empty and shows no message.
                cDBName.Items.Clear();
            }
        }

        private void cDBName_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // ConfigNavgate = 2 is also set by Connect and Save before saving, so skipping leaves
            // the same navigation value as a completed step.
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            if (this.ValidateChildren())
            {
                    // The navigation value is set before Save, so it stays set even when the save
                    // fails and the form remains open.
                    Default.ConfigNavgate = 2;
                    // Save returns 0 on any failure; then nothing is connected and the form stays open.
                    int dsKey = Save();
                    if (dsKey == 0)
                    {
                        this.DialogResult = DialogResult.None;
                        return;
                    }
                    // The connection opens only after the save returned a real key, using that key
                    // rather than currDataSource.
                    DSDatasource.Connect(dsKey);
                    this.DialogResult = DialogResult.OK;
                    this.Close();
            }
        }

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

        private void bRefresh_Click(object sender, EventArgs e)
        {
            FillDatasourcesDb("");
        }

        private void cDBName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The alias follows the selected database only while it still contains the default
            // new-source name. A user-chosen alias is never overwritten. The assignment also
            // triggers the reserved-word check in tDNS_TextChanged.
            if (tDNS.Text.Contains(Default.SDataSource_NewName) && cDBName.SelectedItem.ToString().Trim() != string.Empty)
            {
                tDNS.Text = cDBName.SelectedItem.ToString();
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            Process p = new System.Diagnostics.Process();
            p.StartInfo = new ProcessStartInfo("https://help.example/etl-for-ms-sql-server");
            p.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The comparison ignores case, so "dw" and "Dw" are refused as well. Save and Connect
            // stay disabled until the alias changes.
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons();
            }
            else
                EnableDisableButtons(true);
        }

        /// <summary>
        /// With no argument, both buttons are disabled; pass true to enable them.
        /// </summary>
        void EnableDisableButtons(bool _enabled = false)
        {
            this.bSave.Enabled = _enabled;
            this.bConnect.Enabled = _enabled;
        }

        private void Autentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index maps straight to the login mode. The same index is cast to
            // SqlServerAutentication and stored as AuthenticationType, so the order of the combo
            // items must match that enum.
            loginComponent.SetAuthenticationMethod(Autentication.SelectedIndex);
        }
    }
}
