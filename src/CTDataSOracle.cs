/*
 * Edits an Oracle data source: the form fills its controls from currDataSource on load, lets the
 * user pick a host/port/service connection or a TNS name, and writes the result to the metadata
 * database. Save and Connect both run Save, which checks the alias and required fields, builds a
 * connection string and calls SaveDsOracle. SaveDsOracle upserts the row, then either adds a new
 * DSDatasource to Default.dicDataSource or edits the existing entry. Connect then also calls
 * DSDatasource.Connect with the returned key. Static Default fields (ConfigNavgate,
 * changeDataSource, ConfirmReturn, gAppFlagLockAtivate) are set along the way for the surrounding
 * navigation.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.CustomControls;

namespace EvveRo
{
    public partial class CTDataSOracle : Form
    {
        /// <summary>
        /// this is a empty or request datasource
        /// </summary>
        public DSDatasource currDataSource { get; set; }
        /// <summary>
        /// Opens the form for a new data source
        /// </summary>
        public CTDataSOracle()
        {
            InitializeComponent();
            // A new source starts from the entry at key 0. That key is later sent as
            // @vDataSource_Key, so the upsert inserts a row unless an enabled row with that key
            // exists.
            currDataSource = Default.dicDataSource[0];
        }
        /// <summary>
        /// Opens the form for an existing data source
        /// </summary>
        /// <param name="dsKey">DS key</param>
        public CTDataSOracle(int dsKey)
        {
            InitializeComponent();
            // The key of an existing source is kept in currDataSource and sent to the upsert, so
            // saving updates that row instead of inserting one.
            currDataSource = Default.dicDataSource[dsKey];
        }

        public bool Inserting { get; set; }

        /// <summary>
        /// In TNS mode the service name field is used as the DATA SOURCE alias. Otherwise a full
        /// descriptor is built: host "db1", port "1521" and service "ORCL" give "Data
        /// Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=ORCL)));User
        /// Id=...". The password is wrapped in single quotes, and any exception yields an empty
        /// string.
        /// </summary>
        private string GetConnectionOracle()
        {
            try
            {
                if (rdbTNS.Checked)
                {
                    return "DATA SOURCE=" + tServiceName.Text.Trim() + ";" +
                           "USER ID=" + loginComponent.Username.Trim() + ";" +
                           "PASSWORD='" + loginComponent.Password.Trim() + "';" +
                           "PERSIST SECURITY INFO=True";
                }
                else
                {
                    return "Data Source=" +
                           "(DESCRIPTION=" +
                           "(ADDRESS=(PROTOCOL=TCP)(HOST=" + tServerName.Text.Trim() + ")(PORT=" + tPort.Text.Trim() + "))" +
                           "(CONNECT_DATA=(SERVICE_NAME=" + tServiceName.Text.Trim() + ")));" +
                           "User Id=" + loginComponent.Username.Trim() + ";Password='" + loginComponent.Password.Trim()
                           + "';PERSIST SECURITY INFO=True";
                }
            }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// When Default.dataSourceToChange is set, CopyNoPK is called on it with currDataSource,
        /// and the field is cleared so later forms do not see a pending change before this form
        /// closes.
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
        /// Carga os valoers no form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataS_Load(object sender, EventArgs e)
        {
            // The device combo holds its value as a string, so the key is converted; the designer
            // starts it at "-1".
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            // This lock flag is off while the controls are filled and is switched back on at the
            // end of this method.
            Default.gAppFlagLockAtivate = false;

            if (chkSchema.Enabled)
            {
                try
                {
                    // A null or empty stored schema leaves the box unchecked.
                    chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;
                }
            }

            if (currDataSource != null)
            {

                // SaveDsOracle stores ServerName as "host:port" in Default mode and as "TNS" in
                // TNS mode. Splitting on ':' turns "db1:1521" into ["db1","1521"], which selects
                // Default mode. "TNS" gives a single element, which selects TNS mode and clears
                // host and port.
                var sServerName = currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');

                try
                {

                    var isDefault = sServerName.Length > 1 && !string.IsNullOrEmpty(sServerName[1]);

                    rdbDefault.Checked = isDefault;

                    // Both buttons are set explicitly: checking rdbDefault unchecks rdbTNS by
                    // itself, but unchecking rdbDefault does not check rdbTNS.
                    rdbTNS.Checked = !rdbDefault.Checked;

                    if (isDefault)
                    {
                        tServerName.Text = sServerName[0];
                        tPort.Text = string.IsNullOrEmpty(sServerName[1]) ? "3306" : sServerName[1];
                    }
                    else
                    {
                        tServerName.Text = string.Empty;
                        tPort.Text = string.Empty;
                    }

                    // Called directly because CheckedChanged only fires on a change. The designer
                    // starts with rdbDefault checked, so loading a Default-mode record raises no
                    // event.
                    EnableDisableTNS();
                }
                catch
                {

                }

                // A null alias shows as an empty box.
                tAlias.Text = currDataSource.vDataSource_Alias != null ?
                                        currDataSource.vDataSource_Alias.Trim()
                                        : "";
                loginComponent.Username = currDataSource.vDataSource_Username.Trim();
                loginComponent.Password = currDataSource.vDataSource_Password.Trim();
                loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;
                // Schema selection is disabled when the warehouse is multi-tenant.
                chkSchema.Enabled = !DSC.DSDataWarehouse.MultiTenant;
                tServiceName.Text = currDataSource.vDataSource_DBName.Trim();


            }
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // In install/config mode the form shows Connect and Skip in place of Save and Back,
            // moves Skip into Save's position, and replaces the title with one naming the source
            // system.
            if (Default.gAppFlagInstall_Config_Mode == true)
            {
                bConnect.Visible = true;
                BSkip.Visible = true;
                BSkip.Location = bSave.Location;

                bSave.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString() + "";
                FTitle3.Location = new Point(0, 22);
            }

            // The change-type button shows only when no change is in progress (changeDataSource
            // below 0) and the record is not the new-source entry with key 0. changeDataSource is
            // then reset to -1.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;

            Default.gAppFlagLockAtivate = true;

        }
        /// <summary>
        /// Only Default mode requires host and port; TNS mode needs just the service name field
        /// used in the connection string.
        /// </summary>
        private bool Validate(string textField)
        {
            if (rdbDefault.Checked)
            {
                if (string.IsNullOrEmpty(tServerName.Text.Trim()) || string.IsNullOrEmpty(tPort.Text.Trim()))
                {
                    MessageBox.Show("When a Default connection is checked, the server name and port fields must be filed!", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// bConnect has DialogResult OK in the designer, which would close a modal form on click.
        /// Setting None when Save returns 0 keeps the form open so the user can correct the input.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            if (ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                int dsKey = Save();
                if (dsKey == 0)
                {
                    DialogResult = DialogResult.None;
                    return;
                }
                // The connection uses the key returned by the save, so it runs only after the row
                // exists.
                DSDatasource.Connect(dsKey);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Same path as Connect_Click but without opening a connection.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            if (ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                if (Save() == 0)
                {
                    DialogResult = DialogResult.None;
                    return;
                }
                DialogResult = DialogResult.OK;
                Close();
            }

        }
        /// <summary>
        /// Saves the DataS.
        /// </summary>
        protected int Save()
        {

            // 0 means nothing was saved; both click handlers treat 0 as failure and keep the form
            // open.
            int iSave = 0;
            // Either the CTBase alias check or the host/port check can reject the input; a
            // rejection returns 0 before any status or database change.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tAlias.Text.Trim(), currDataSource)
                || !Validate(tAlias.Text.Trim()))
            {
                DialogResult = DialogResult.None;
                return iSave;
            }

            // Status is reset before the attempt and set to Unavailable if anything in the save
            // throws; the message then includes the exception text.
            currDataSource.vDataSource_Status = DataSourceStatus.None;

            try
            {
                string connectionStrings = GetConnectionOracle();
                iSave = SaveDsOracle(connectionStrings);

                // Reached whenever SaveDsOracle returns without throwing, including when it
                // returned 0.
                Default.ConfirmReturn = false;

                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return iSave;
        }

        /// <summary>
        /// Saves the Oracle data source in the metadata database
        /// </summary>
        /// <param name="sDataSource_ConnectionStrings"></param>
        /// <returns>The data source key, or 0 when nothing was saved</returns>
        private int SaveDsOracle(string sDataSource_ConnectionStrings)
        {
            int Out = 0;
            // The trimmed alias is written as both Name and Alias, and also as the schema name
            // when the box is checked.
            string sDWCommit_DsSourceName = tAlias.Text.Trim();

            // An unchecked box gives null, which is sent to the database as DBNull.
            string sSchema = chkSchema.Checked ? sDWCommit_DsSourceName : null;


            // A non-empty block string stops the save: the notice is logged and 0 is returned with
            // nothing written.
            if (!String.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " +
                    DSInstanceControl.CTL_UI_WDogNotify,
                    string.Empty, Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
                    DSConstantArea.ComandLineAtive, true, 0, 0);

                return Out; //waiting!

            }

            // Only the encrypted form from the login control goes into the PasswordE column.
            var encodedPassword = loginComponent.EncryptPassword();


            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: "
                + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName,
                String.Empty, Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on,
                DSConstantArea.ComandLineAtive, false, 0, 0);


            // One batch refreshes the session and entity timestamps, then upserts. A row counts as
            // existing only if its key matches and Enabled = 1; otherwise a new row is inserted
            // with TypeID 9 and 'Oracle', and SCOPE_IDENTITY gives its key. The update path returns
            // the key it was given.
            string SQL = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key; 
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt, DeviceFullName,AgentDevice_Key,TagIn,[LineOwnerID]) 
                    VALUES(@Entity_Key,'Oracle',9 , 1, @Username,@sCryptoPassword,@DsSourceName,@ServerName,@tServiceName,@sSchema,getdate(),getdate(), @DeviceName,@AgentKey,1,@OwnerId)
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource]   
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'Oracle',[TypeID] = 9,[Enabled] = 1 ,[Username] = @Username, 
                        [PasswordE] = @sCryptoPassword ,[Name] = @DsSourceName,[ServerName] = @ServerName,
                        [DBName] = @tServiceName, [Schema] = @sSchema,UpdatedAt = getdate(), 
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey,
						[LineOwnerID] = @OwnerId 
							Where [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";


            // int.Parse throws on a non-numeric device value; Save catches that and shows the
            // failure message.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // @ServerName uses the same "TNS" or "host:port" format that DataS_Load splits, for
            // example "db1" and "1521" give "db1:1521".
            SqlParameter[] oCmdParameters =
            {
                new SqlParameter("@vDataSource_Key", SqlDbType.Int) {Value = currDataSource.vDataSource_Key},
                new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = Default.vEntity_Key},
                new SqlParameter("@Username", SqlDbType.VarChar) {Value = loginComponent.Username.Trim()},
                new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) {Value = sDWCommit_DsSourceName},
                new SqlParameter("@ServerName", SqlDbType.VarChar) {Value = rdbTNS.Checked ? "TNS" : tServerName.Text.Trim() + ":" + tPort.Text.Trim()},
                new SqlParameter("@tServiceName", SqlDbType.VarChar) {Value = tServiceName.Text},
                new SqlParameter("@sSchema", SqlDbType.VarChar) {Value = (object) sSchema ?? DBNull.Value},
                new SqlParameter("@sCryptoPassword", SqlDbType.VarChar) {Value = encodedPassword},
                new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) {Value = DSUtil.DSAgentFullName(dsAgentKey)},
                new SqlParameter("@AgentKey", SqlDbType.Int) {Value = cbAgent.SelectedValue},
                new SqlParameter("@RunID", SqlDbType.VarChar) {Value = Convert.ToString(DSConstantArea.EnvrmProcessID) ?? string.Empty},
                new SqlParameter("@EditingUser", SqlDbType.VarChar) {Value = Default.vUser_Key.Trim()},
                new SqlParameter("@OwnerId", SqlDbType.VarChar) {Value = Convert.ToString(DSConstantArea.OwnerId) ?? string.Empty}
            };

            // Take the right @vDataSource_Key
            Out = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(SQL, oCmdParameters));
            // The insert branch returns SCOPE_IDENTITY and the update branch returns the key it
            // matched; Convert.ToInt32 turns a null scalar into 0, which falls through to the
            // failure message.
            if (Out != 0)
            {
                // A key not yet in the dictionary gets a new entry, and currDataSource is replaced
                // by it. A known key is edited in place instead.
                if (!Default.dicDataSource.ContainsKey(Out))
                {
                    var dataSource = new DSDatasource
                    {
                        vDataSource_TypeID = 9,
                        vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim(),
                        vDataSource_DBName = tServiceName.Text.Trim(),
                        vDataSource_Username = loginComponent.Username.Trim(),
                        vDataSource_Password = loginComponent.Password.Trim(),
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = loginComponent.LockEnabled,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = Out,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                    };
                    Default.dicDataSource.Add(Out, dataSource);
                    currDataSource = dataSource;
                }
                else
                {
                    // The edit goes through currDataSource's key, which equals Out on the update
                    // path. Unlike a new entry, it also clears Out_Schema.
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key,
                        (dtsAux) =>
                        {
                            dtsAux.vDataSource_TypeID = 9;
                            dtsAux.vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim();
                            dtsAux.vDataSource_DBName = tServiceName.Text.Trim();
                            dtsAux.vDataSource_Username = loginComponent.Username.Trim();
                            dtsAux.vDataSource_Password = loginComponent.Password.Trim();
                            dtsAux.vDataSource_AutenticationType = 0;
                            dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                            dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Out_Schema = String.Empty;
                            dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;

                        });
                }


                // Both branches then refresh the data source update time and the agent's
                // last-assign date before returning the key.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return Out;
            }

            // Reached only when the upsert returned 0.
            MessageBox.Show("The connection failed. Please check the credentials", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);


            return 0;
        }

        /// <summary>
        /// Sets the same navigation step as a save and closes without writing anything.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            Close();
        }

        /// <summary>
        /// Opens the Oracle help page in a separate process.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var startInfo = new ProcessStartInfo("https://kb.vendor.example/help/etl-for-oracle");
            var process = new System.Diagnostics.Process();
            process.StartInfo = startInfo;
            process.Start();
        }

        /// <summary>
        /// The alias "DW" is reserved in any letter case ("dw" becomes "DW"). Save and Connect stay
        /// disabled until the alias changes to another value.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tAlias.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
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

        private void rdbTNS_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisableTNS();
        }

        private void rdbDefault_CheckedChanged(object sender, EventArgs e)
        {
            EnableDisableTNS();
        }

        private void EnableDisableTNS()
        {
            // Host and port are editable only in Default mode. Both radio handlers call this
            // because any switch changes both buttons.
            tPort.Enabled = tServerName.Enabled = rdbDefault.Checked;

        }

        private void tServiceName_TextChanged(object sender, EventArgs e)
        {

            // Clearing the service name resets the alias to the new-source name plus "(Oracle)".
            // That raises tDNS_TextChanged, which re-enables Save and Connect.
            if (tServiceName.Text.Trim() == String.Empty)
            {
                tAlias.Text = Default.SDataSource_NewName + "(Oracle)";
            }
        }

        protected delegate void DoSomethig();
    }
}
