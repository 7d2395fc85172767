/*
 * Edits one MS Access data source entry from Default.dicDataSource. On load the form copies the
 * entry's file path, password, alias, device and schema flag into the controls; Connect and Save
 * validate the children, then Save builds an ACE OLEDB connection string and SaveDstoAccess runs
 * one SQL batch that inserts or updates the DataSource row and returns its key. That key is
 * mirrored into the in-memory dictionary, and Connect passes it on to DSDatasource.Connect. For a
 * source with key 0, typing or browsing a file path rebuilds the alias from the file name. The
 * alias is checked against a reserved name to enable or disable Save and Connect, and the eye and
 * padlock buttons control password masking and locking.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.CustomControls;
using EvveRo.RENBELIX.Model;


namespace EvveRo
{
    public partial class CTDataAccess : Form
    {
        /// <summary>
        /// While false, unlocking in bPadlock_Click clears the password text before the box is
        /// enabled again, so a locked value is not shown again by unlocking.
        /// </summary>
        bool bDefaulteyeShow = false;

        /// <summary>
        /// Set together with bEye.Enabled on each padlock toggle, so it reads false while the
        /// password is locked.
        /// </summary>
        bool beyeShow { get; set; } = false;

        /// <summary>
        /// The entry being edited, taken from Default.dicDataSource at construction; after a first
        /// save it is replaced by the newly built entry.
        /// </summary>
        public DSDatasource currDataSource { get; set; }
        public CTDataAccess()
        {

            InitializeComponent();
            // Edits the entry stored under dictionary key 0.
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataAccess(int dsKey)
        {

            InitializeComponent();
            // dsKey picks the dictionary entry; InitializeComponent runs first so the controls
            // exist before Load reads into them.
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataAccess_Load(object sender, EventArgs e)
        {
            // The flag is cleared while the controls are filled and set again at the end of Load.
            Default.gAppFlagLockAtivate = false;
            // Setting FilePath.Text raises FilePath_TextChanged, which for a key-0 source
            // overwrites the alias box.
            FilePath.Text = currDataSource.vDataSource_AccessFilePath.Trim();
            txtPassword.Text = currDataSource.vDataSource_Password.Trim();
            // FileHeader is forced to 1 on every load, whatever was stored.
            currDataSource.vDataSource_FileHeader = 1;
            this.cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            // In multi-tenant mode the schema box is disabled and stays at its designer state,
            // unchecked.
            checkBox1.Enabled = !DSDataWarehouse.MultiTenant;
            if (checkBox1.Enabled)
            {

                try
                {
                    // Checked only when a non-empty schema name is stored.
                    checkBox1.Checked = string.IsNullOrEmpty(currDataSource.vDataSource_Schema) ? false : true;
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Runs after the path assignment, so the stored name wins over the alias derived from
            // the path; it also raises the reserved-name check in tDNS_TextChanged.
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            // Flag InstallconFig
            if (Default.gAppFlagInstall_Config_Mode == true)
            {
                // Install-config layout: Save takes Back's place, Skip takes Connect's place, Back
                // and Connect are hidden, and the large title gives way to a heading naming the
                // source system.
                BSkip.Visible = true;
                bSave.Visible = true;
                bSave.Location = bCancel.Location;
                BSkip.Location = bConnect.Location;
                bCancel.Visible = false;
                bConnect.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = ("Connect to your " + Default.vEntity_SourceSystem.ToString());

                FTitle3.Location = new Point(0, 22);
            }

            changeDsButton1.RemoveCurrentDSoption();
            // The change button shows only when no change is pending (changeDataSource below 0)
            // and the source already has a key.
            changeDsButton1.Visible = ((Default.changeDataSource < 0) && (currDataSource.vDataSource_Key != 0));
            // Both navigation values are reset after being read, so the next form starts from -1
            // and 0.
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // ValidateChildren runs the children's Validating handlers; nothing is saved unless
            // all of them pass.
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;

                // Saves first and passes the returned key on; 0 means nothing was stored and the form stays open.
                int dsKey = this.Save();
                if (dsKey == 0) { this.DialogResult = DialogResult.None; return; }
                // Uses the key returned by the batch, which for a new source is the
                // database-assigned key rather than the one the form opened with.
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
                // bSave carries DialogResult.OK from the designer, so resetting to None on a 0
                // result is what keeps the dialog open after a failed save.
                if (Save() == 0) { this.DialogResult = DialogResult.None; return; }
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Returns the stored DataSource key, or 0 when the alias check fails, when SaveDstoAccess
        /// returns 0, or when it throws; a thrown exception is caught here and shown.
        /// </summary>
        private int Save()
        {
            int result = 0;

            // When the alias check fails, nothing is written and 0 is returned.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                this.DialogResult = DialogResult.None;
                return result;
            }

            // The handler is detached while the cleaned path is written back, so the validated
            // alias is not rebuilt from the path.
            FilePath.TextChanged -= FilePath_TextChanged;
            // For example "C:/My%20Data/sales.accdb" becomes "C:/My Data/sales.accdb".
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            FilePath.TextChanged += FilePath_TextChanged;

            string connectionstring = "";
            if (connectionstring == "")
            {
                // With no password, "C:\d\a.mdb" gives "Provider=Microsoft.ACE.OLEDB.12.0;Data
                // Source=C:\d\a.mdb;Persist Security Info = False;"; with one, the tail is "Jet
                // OLEDB:Database Password=" plus the text. The string goes only to the in-memory
                // entry, not to the SQL batch.
                connectionstring = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + FilePath.Text + ";" +
                  (string.IsNullOrEmpty(txtPassword.Text) ? "Persist Security Info = False;" : "Jet OLEDB:Database Password=" + txtPassword.Text + "; " +
                  "");
            }

            try
            {
                // Status is reset to None before the write, so a failed write still leaves it at
                // None.
                this.currDataSource.vDataSource_Status = DataSourceStatus.None;
                result = SaveDstoAccess(connectionstring);
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (System.Exception erro)
            {

                // The exception text is appended to the message; result stays 0.
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + erro.Message, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            return result;
        }

        private int RecoverFileVersion()
        {

            // Contains is case-sensitive: "a.accdb" gives 4, while "a.ACCDB" and "a.mdb" give 12.
            if (!FilePath.Text.Contains(".accdb")) return 12;
            else
                return 4;

        }

        /// <summary>
        ///  SaveDstoAccess connection with FDA / ETL SQL
        /// </summary>
        /// <param name="sDataSource_ConnectionStrings">connection string</param>
        private int SaveDstoAccess(string sDataSource_ConnectionStrings)
        {
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // With Schema checked, the schema name is the alias itself; otherwise null, sent as
            // DBNull.
            string sSchema = checkBox1.Checked ? sDWCommit_DsSourceName.ToString() : null;
            bool UsingEncrypt = true;

            // A non-empty block value logs the notice and returns 0 before anything is written.
            if (!String.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify,
                    "", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return 0;
            }

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName,
                "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);



            // The batch first touches the session and entity timestamps, then looks for an enabled
            // row with the given key. @DS_Key stays 0 when none matches, including key 0 or a
            // disabled row, so a new row is inserted and SCOPE_IDENTITY is returned; otherwise the
            // row is updated and its key returned.
            string sDWCMD_Dtsource_Update = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() WHERE Entity_Key = @EntityKey;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @DataSourceKey AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[AccessFilePath],
                     [AccessFileVersion],[Schema],CreatedAt,UpdatedAt,[PasswordE], DeviceFullName, AgentDevice_Key,TagIn,[LineOwnerID])  
                  VALUES(@EntityKey,'MS Access', 5 , 1, @DsSourceName,@FilePath,@Version,@sSchema,getdate(),getdate(),@sCryptoPassword, @DeviceName, @AgentKey,1,@OwnerId)
                  SELECT SCOPE_IDENTITY() AS DataSource_Key
                end
                else
                Begin
                    UPDATE [DataSource]  
                      SET
                        [Entity_Key] = @EntityKey, TypeDesc = 'MS Access',[TypeID] = 5 ,[Enabled] = 1 ,[Name] = @DsSourceName,
                        [AccessFilePath] = @FilePath, [AccessFileVersion] = @Version, [Schema] = @sSchema, [PasswordE] = @sCryptoPassword,
                        UpdatedAt = getdate(), DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey,[LineOwnerID] = @OwnerId
						WHERE [DataSource_Key] = @DataSourceKey ;
                    SELECT @DS_Key AS DataSource_Key
                end";


            DSCCrypto cryptoteste = new DSCCrypto();
            // The database gets the encrypted password, while the in-memory entry keeps the plain
            // text from txtPassword.
            string CryptoPassword = cryptoteste.PSencrypt(txtPassword.Text, UsingEncrypt);


            // A non-numeric selected value throws here; Save's catch shows it as a failed
            // connection.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());

            SqlParameter[] parameters = {
                                    new SqlParameter("@DsSourceName",System.Data.SqlDbType.NChar,200){ Value= sDWCommit_DsSourceName},
                                    new SqlParameter("@FilePath",System.Data.SqlDbType.NVarChar,640){ Value = FilePath.Text.Trim()},
                                    new SqlParameter("@Version",System.Data.SqlDbType.Int){ Value = RecoverFileVersion()},
                                    new SqlParameter("@sSchema",System.Data.SqlDbType.NChar,200){ Value=  sSchema!= null ? sSchema : (object)DBNull.Value },
                                    new SqlParameter("@sCryptoPassword",System.Data.SqlDbType.NVarChar,200){ Value=  CryptoPassword},
                                    new SqlParameter("@DeviceName", System.Data.SqlDbType.VarChar,200){Value = DSUtil.DSAgentFullName(dsAgentKey)},
                                    new SqlParameter("@AgentKey",System.Data.SqlDbType.Int){ Value=  dsAgentKey},
                                    new SqlParameter("@RunID",System.Data.SqlDbType.NVarChar){ Value = Convert.ToString(DSConstantArea.EnvrmProcessID)},
                                    new SqlParameter("@EditingUser",System.Data.SqlDbType.NVarChar){ Value = Default.vUser_Key.Trim()},
                                    new SqlParameter("@EntityKey",System.Data.SqlDbType.NVarChar){ Value = Convert.ToString(Default.vEntity_Key)},
                                    new SqlParameter("@DataSourceKey",System.Data.SqlDbType.Int){ Value = currDataSource.vDataSource_Key},
                                    new SqlParameter("@OwnerId",System.Data.SqlDbType.NVarChar){ Value = Convert.ToString(DSConstantArea.OwnerId)}
                                    };

            // Transaction Return  
            int DataSource_key = Convert.ToInt32(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(sDWCMD_Dtsource_Update, parameters));

            // The scalar from the batch; 0 is treated as failure.
            if (DataSource_key != 0)
            {
                // A key not yet in the dictionary gets a new entry that becomes the current one; a
                // known key is edited in place.
                if (!Default.dicDataSource.ContainsKey(DataSource_key))
                {

                    DSDatasource currDs = new DSDatasource
                    {
                        vDataSource_TypeID = 5,
                        vDataSource_AccessFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_AccessFileVersion = RecoverFileVersion(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = DataSource_key,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_Password = txtPassword.Text,
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = true,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : ""),
                    };

                    Default.dicDataSource.Add(DataSource_key, currDs);
                    this.currDataSource = currDs;
                }
                else
                {
                    // The callback rewrites the stored entry's fields; its key and Out_Schema are
                    // left as they were.
                    DSToolkit.DSDatasourceEdit(DataSource_key, dtsAux =>
                    {
                        dtsAux.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                        dtsAux.vDataSource_AccessFileVersion = RecoverFileVersion();
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_TypeID = 5;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Password = txtPassword.Text;
                        dtsAux.vDataSource_AutenticationType = 0;
                        dtsAux.vDataSource_PwdLocked = true;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });

                }

                // Runs after either branch, so timestamps and the agent's last-assign date are
                // refreshed on every successful save.
                CTBase.SetUpdatedAt_byDSource();
                DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return DataSource_key;
            }
            else
            {
                // Reached when the batch returned 0; Save passes the 0 on.
                MessageBox.Show("The connection failed. Please check the credentials", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return 0;
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // A pending change record is filled from the current source with CopyNoPK and then
            // cleared; the form closes without saving.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (var myDialog = new OpenFileDialog())
            {

                myDialog.Filter = @"Access Files (*.mdb, *.accdb)|*.mdb;*.accdb";
                // RestoreDirectory puts the process's working directory back after the dialog
                // closes.
                myDialog.FilterIndex = 2;
                myDialog.RestoreDirectory = true;
                if (myDialog.ShowDialog() == DialogResult.OK)
                {
                    // Setting the path raises FilePath_TextChanged, so a new source's alias
                    // follows the chosen file.
                    FilePath.Text = myDialog.FileName; ;
                }
            }
        }





        private void BSkip_Click(object sender, EventArgs e)
        {
            // Closes without saving, but sets the same navigation value as a successful save.
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            // Only sources without a key get an alias derived from the path, so a saved alias is
            // never overwritten.
            if (currDataSource.vDataSource_Key == 0)
            {
                // Each assignment here raises the reserved-name check. Trace for
                // "C:\Data\shop.north.mdb": the backslash step leaves "shop.north.mdb", the first
                // dot step cuts the extension to "shop.north", and the last keeps the part after
                // the remaining dot, "north".
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");

                if (tDNS.Text.Trim().EndsWith("/")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("/")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);
                if (tDNS.Text.Trim().EndsWith("\\")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("\\")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);
                if (tDNS.Text.Trim().Contains(".")) tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                if (tDNS.Text.Trim().Contains(".")) tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process myDSNprocess = new System.Diagnostics.Process();
            // Starts the product's help page through ProcessStartInfo.
            System.Diagnostics.ProcessStartInfo DSNInfo = new System.Diagnostics.ProcessStartInfo("https://kb.vendor.example/ds/etl-for-ms-access");
            myDSNprocess.StartInfo = DSNInfo;
            myDSNprocess.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The alias is upper-cased and compared with DSConstantArea.EnvrmDSDWNam; a match
            // shows the notice and disables Save and Connect, and any other text enables them
            // again.
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons( false);
            }
            else
                EnableDisableButtons(true);
        }

        /// <summary>
        /// Save and Connect are always switched together; with no argument both are disabled.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            this.bSave.Enabled = _enabled;
            this.bConnect.Enabled = _enabled;
        }

        /// <summary>
        /// Refreshes icons and tooltips from the current state and must run after each change: a
        /// masked box offers "Show", an unmasked one "Hide", and the padlock icon follows
        /// bEye.Enabled.
        /// </summary>
        private void eyeShow()
        {
            if (txtPassword.PasswordChar == '*')
            {
                bEye.Image = Resources.password_show;
                toolTipBtn.SetToolTip(bEye, "Show password");
            }
            else
            {
                bEye.Image = Resources.password_hide;
                toolTipBtn.SetToolTip(bEye, "Hide password");
            }


            if (bEye.Enabled)
            {
                bPadlock.Image = Resources.password_lock;
                toolTipBtn.SetToolTip(bPadlock, "Lock password");
            }
            else
            {
                bPadlock.Image = Resources.password_unlock;
                toolTipBtn.SetToolTip(bPadlock, "Disable password lock");
            }
        }

        private void bEye_Click(object sender, EventArgs e)
        {
            if (txtPassword.PasswordChar == '*')
            {
                // '\0' turns masking off, so the text shows in plain form.
                txtPassword.PasswordChar = '\0';
            }
            else
            {
                txtPassword.PasswordChar = '*';
            }
            eyeShow();
        }

        private void bPadlock_Click(object sender, EventArgs e)
        { 
            // Locking asks first, with No as the default button; answering No leaves everything as
            // it was.
            if (bEye.Enabled)
            {
                if (MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?",
                    Default.gAppCnstETLProdNam, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    return;


                // The chained assignment sets the field, the eye button and the password box to
                // false together, and the box is masked again.
                beyeShow = bEye.Enabled = txtPassword.Enabled = false;
                this.txtPassword.PasswordChar = '*';

            }
            else
            {
                // The text is cleared before the box is enabled, so unlocking starts from an empty
                // password.
                if (!bDefaulteyeShow) this.txtPassword.Text = string.Empty;
                beyeShow = bEye.Enabled = txtPassword.Enabled = true;

            }
            eyeShow();
        }
    }
}
