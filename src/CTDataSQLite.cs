/*
 * Runs a dialog that edits one SQLite data source entry from Default.dicDataSource. On load it
 * copies the entry's file path, password, alias, schema flag and device into the controls, and
 * rearranges the buttons when install/config mode is on. Save and Connect both validate the
 * controls and then call Save, which normalizes the path and calls SaveDsToSQLite. That method
 * runs one SQL batch on the metadata connection to insert or update the DataSource row, then
 * mirrors the result into the in-memory dictionary and returns the key, or 0 on failure. Connect
 * also passes that key to DSDatasource.Connect. The remaining handlers derive the alias from the
 * file name, reject a reserved alias, and toggle password visibility and locking.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using System.Data.SQLite;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;

namespace EvveRo
{
    public partial class CTDataSQLite : Form
    {
#region protected var

        /// <summary>
        /// Set together with bEye.Enabled and txtPassword.Enabled whenever the padlock locks or
        /// unlocks the password.
        /// </summary>
        private bool beyeShow;
        /// <summary>
        /// While false, unlocking the password in bPadlock_Click also empties the password box.
        /// </summary>
        private bool bDefaulteyeShow;

        /// <summary>
        /// The entry being edited. After a first-time insert it is replaced by the newly built
        /// dictionary entry, so later code sees the saved key.
        /// </summary>
        public EvveRo.RENBELIX.Model.DSDatasource currDataSource { get; set; }
#endregion

#region constructors
        /// <summary>
        /// Edits the entry stored under key 0. That key is treated as a new, unsaved source: the
        /// alias is derived from the path and the change-data-source button stays hidden.
        /// </summary>
        public CTDataSQLite()
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Edits the entry stored under dsKey in the shared data source dictionary.
        /// </summary>
        public CTDataSQLite(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }
#endregion

        private void DataAccess_Load(object sender, EventArgs e)
        {
            // Cleared for the whole setup below and set back to true as the last step of the load.
            Default.gAppFlagLockAtivate = false;

            this.FilePath.Text = currDataSource.vDataSource_AccessFilePath.ToString().Trim();
            txtPassword.Text = currDataSource.vDataSource_Password.ToString().Trim();

            // Forced to 1 on every load, before any save, so the in-memory entry is changed even
            // if the dialog is then left with Back.
            currDataSource.vDataSource_FileHeader = 1;

            // The device combo is selected by the key as a string, matching its designer default
            // of "-1".
            this.cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            // In multi-tenant mode the schema box is disabled and keeps its unchecked designer
            // state. Otherwise it is checked when the entry already has a schema, and unchecked if
            // reading the schema throws.
            checkBox1.Enabled = !DSDataWarehouse.MultiTenant;
            if (checkBox1.Enabled)
            {
                try
                {
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            this.tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            // Install/config mode swaps Back for Skip, since both sit at the same position. It
            // also shows the section titles and moves FTitle3 down into the title row.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                this.bConnect.Visible = true;
                this.BSkip.Visible = true;
                this.bSave.Visible = true;
                this.bCancel.Visible = false;
                this.bCancel.Visible = false;
                this.FTitle.Visible = false;
                this.FTitle2.Visible = true;
                this.FTitle3.Visible = true;
                this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                this.FTitle3.Location = new System.Drawing.Point(0, 22);
            }
            
            changeDsButton1.RemoveCurrentDSoption();
            // Shown only when no data source change is pending (changeDataSource below 0) and the
            // entry already has a key. The pending value is then reset to -1, so the next load
            // starts from a clean state.
            changeDsButton1.Visible = Default.changeDataSource < 0 & currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;
            // Skip, Save and Connect set this to 2, so closing through Back leaves it at 0.
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;

        }

        /// <summary>
        /// Returns 4 when the path contains ".accdb" anywhere (a case-sensitive match) and 12
        /// otherwise. For example, "C:\data\shop.sqlite" gives 12. The result is stored as
        /// AccessFileVersion.
        /// </summary>
        private int RecoverFileVersion()
        {
            if (this.FilePath.Text.Contains(".accdb"))
                return 4;
            else
                return 12;
        }
        /// <summary>
        /// Returns the saved DataSource key, or 0 when saving is blocked or the batch yields no
        /// key. Exceptions propagate to Save, which reports them.
        /// </summary>
        private int SaveDsToSQLite()
        {
            string sDWCommit_DsSourceName = this.tDNS.Text.Trim();
            // When Schema is checked, the alias itself becomes the schema; otherwise null, which
            // is sent as DBNull.
            string sSchema = this.checkBox1.Checked ? sDWCommit_DsSourceName.ToString() : null;

            var bEncrypt = true;
            // Only the encrypted form goes into the database. The in-memory entry built below
            // keeps the plain text from the box.
            string sTempPassword = new DSCCrypto().PSencrypt(txtPassword.Text, bEncrypt);

            // A non-empty block message stops the save before the database is touched. The 0
            // return makes the callers keep the dialog open.
            if( !string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock) )
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam,
                                  39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return 0;
            }
            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", Default.gAppCnstETLProdNam, 100,
                  true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
            /* execute SQLite sttm Save into EntityUserSession, Entity and DataSource table */
            string sCommandStm = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE [RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @Page_Source_EditingUser ,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @DataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[AccessFilePath],
                     [AccessFileVersion],[Schema],CreatedAt,UpdatedAt,[PasswordE], DeviceFullName, AgentDevice_Key,TagIn,[LineOwnerID])  
                  VALUES(@Entity_Key,'SQLite', 11 , 1, @DsSourceName,@FilePath,@Version,@sSchema,getdate(),getdate(),@sCryptoPassword, @DeviceName, @AgentKey,1,@LineOwnerID)
                  SELECT SCOPE_IDENTITY() AS DataSource_Key
                end
                else
                Begin
                    UPDATE [DataSource]   
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'SQLite', [TypeID] = 11 ,[Enabled] = 1 ,[Name] = @DsSourceName,
                        [AccessFilePath] = @FilePath, [AccessFileVersion] = @Version, [Schema] = @sSchema, [PasswordE] = @sCryptoPassword,
                        UpdatedAt = getdate(), DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @LineOwnerID
							WHERE [DataSource_Key] = @DataSource_Key;
                    SELECT @DS_Key AS DataSource_Key
                end";

            // The device combo value must parse as an int. A non-numeric value throws
            // FormatException, which Save catches and shows.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // Entity_Key falls back to -1 when no entity key is set. "%20" in the path is turned
            // back into spaces, the same way Save rewrites the text box.
            SqlParameter[] sqlPar = {
                new SqlParameter("@RunID", SqlDbType.NChar,200) { Value = DSConstantArea.EnvrmProcessID },
                new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) { Value = Default.vUser_Key.Trim() },
                new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                new SqlParameter("@DsSourceName", SqlDbType.NChar,200) { Value = sDWCommit_DsSourceName },
                new SqlParameter("@FilePath", SqlDbType.NVarChar,640) { Value = this.FilePath.Text.Trim().Replace("%20"," ") },
                new SqlParameter("@Version", SqlDbType.Int) { Value = RecoverFileVersion() },
                new SqlParameter("@sSchema", SqlDbType.NChar,200) { Value = sSchema ?? (object)DBNull.Value },
                new SqlParameter("@sCryptoPassword", SqlDbType.NVarChar,200) { Value = sTempPassword },
                new SqlParameter("@DeviceName", SqlDbType.VarChar,200) { Value = DSUtil.DSAgentFullName(dsAgentKey) },
                new SqlParameter("@AgentKey", SqlDbType.Int) { Value = dsAgentKey },
                new SqlParameter("@LineOwnerID", SqlDbType.NVarChar,200) { Value = Convert.ToString(DSConstantArea.OwnerId) }
            };

            // The first SELECT in the batch only assigns @DS_Key, and the UPDATEs return no rows.
            // The scalar is therefore SCOPE_IDENTITY of a new row, or @DS_Key after an update. A
            // key of 0, or a row that exists but is not enabled, leaves @DS_Key at 0 and produces
            // an insert.
            int iDSKey = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sCommandStm, sqlPar));
            if (iDSKey != 0)
            {
                // A key that is not in the dictionary comes from an insert: a fresh entry is
                // built, added, and becomes currDataSource. vDataSource_PwdLocked is set to true
                // whatever the padlock state is.
                if (!Default.dicDataSource.ContainsKey(iDSKey))
                {
                    var dataSource = new DSC.Model.DSDatasource()
                    {
                        vDataSource_TypeID = 11,
                        vDataSource_AccessFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_Key = iDSKey,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_Password = txtPassword.Text,
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = true,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey
                    };
                    dataSource.vDataSource_ConnectionStrings = DSC.Model.DSToolkit.MountConnectionStrings(dataSource);
                    Default.dicDataSource.Add(iDSKey, dataSource);
                    currDataSource = dataSource;
                }
                else
                {
                    // Takes the update path, where the returned key equals currDataSource's key,
                    // so the entry edited here is the one stored back under iDSKey below.
                    DSC.Model.DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>   // had - change row properties
                    {
                        dtsAux.vDataSource_TypeID = 11;
                        dtsAux.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Password = txtPassword.Text;
                        dtsAux.vDataSource_AutenticationType = 0;
                        dtsAux.vDataSource_PwdLocked = true;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                    // Connection strings are rebuilt after the edit because they depend on the
                    // path and password that just changed.
                    currDataSource.vDataSource_ConnectionStrings = DSC.Model.DSToolkit.MountConnectionStrings(currDataSource);
                    Default.dicDataSource[iDSKey] = currDataSource;
                }
                // Runs only after a non-zero key, after the dictionary has been updated.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);

                return iDSKey;
            }
            else
            {
                MessageBox.Show("The connection failed. Please check the credentials", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return 0;
            }
        }

        /// <summary>
        /// event cancel click
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            // When a data source change is pending, CopyNoPK is called on it with the current
            // entry, and the pending reference is cleared before closing.
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        /// <summary>
        /// event button get file path clicked 
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.Filter = "SQLite files (*.db;*.sdb;*.sqlite;*.db3;*.s3db;*.sqlite3;*.sl3;*.db2;*.s2db;*.sqlite2;*.sl2)|" +
                    "*.db;*.sdb;*.sqlite;*.db3;*.s3db;*.sqlite3;*.sl3;*.db2;*.s2db;*.sqlite2;*.sl2";
                openFileDialog1.FilterIndex = 2;
                // Choosing a file sets FilePath.Text, which fires FilePath_TextChanged. For a new
                // source this refills the alias.
                openFileDialog1.RestoreDirectory = true;

                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.FilePath.Text = openFileDialog1.FileName;
                }
            }

        }

        /// <summary>
        /// Closes without saving. ConfigNavgate 2 matches what Save and Connect set.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            this.Close();
        }


        /// <summary>
        /// Click connect button. Save data and try to connect
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            // Both Connect and Save carry DialogResult OK from the designer. Setting None after a
            // failed save overrides it so the form stays open.
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                // Connect is called only with the key of a successful save.
                int iDSKey = Save();
                if (iDSKey == 0) { this.DialogResult = DialogResult.None; return; }
                EvveRo.RENBELIX.Model.DSDatasource.Connect(iDSKey);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
        private void Save_Click(object sender, EventArgs e)
        {
            if (this.ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                // Same flow as Connect_Click, but without connecting.
                if (Save() == 0) { this.DialogResult = DialogResult.None; return; }
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }


        /// <summary>
        /// Save ans try to connect
        /// </summary>
        /// <returns></returns>
        private int Save()
        {
            // Returns 0 when the alias check fails, when SaveDsToSQLite returns 0, or when it
            // throws.
            int iDSKey = 0;
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(this.tDNS.Text.Trim(), currDataSource))
            {
                this.DialogResult = DialogResult.None;
                return iDSKey;
            }
            // Status is cleared before saving, even if the save then fails.
            currDataSource.vDataSource_Status = DataSourceStatus.None; //eg. if data source had canceled earlier, remove its old status 
            try
            {
                // The handler is detached while the path is normalized. Otherwise, for a new
                // source, rewriting the text would regenerate the alias and overwrite one the user
                // typed.
                this.FilePath.TextChanged -= FilePath_TextChanged;
                this.FilePath.Text = this.FilePath.Text.ToString().Trim().Replace("%20", " ");
                this.FilePath.TextChanged += FilePath_TextChanged;
                iDSKey = SaveDsToSQLite();
                // Both flags are reset whenever SaveDsToSQLite returns without throwing, including
                // when it returns 0.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1; //avoid come back connect change data source
            }
            catch (Exception exc)
            {
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + exc.Message, Text.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            return iDSKey;
        }

        /// <summary>
        /// When select SQLite file, set alias with the file name
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            // Applies only to a new source (key 0). The path is cut down to its last segment, then
            // the part after the last dot is dropped. "C:\data\shop.sqlite" becomes "shop" and
            // "/home/u/db/" becomes "db". Each assignment fires tDNS_TextChanged.
            if (currDataSource.vDataSource_Key == 0)
            {
                this.tDNS.Text = this.FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");

                if (this.tDNS.Text.Trim().EndsWith("/"))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(0, this.tDNS.Text.Length - 1);
                }
                if (this.tDNS.Text.Trim().Contains("/"))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(this.tDNS.Text.LastIndexOf("/") + 1);
                }
                if(this.tDNS.Text.Trim().EndsWith("\\"))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(0, this.tDNS.Text.Length - 1);
                }
                if (this.tDNS.Text.Trim().Contains("\\"))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(this.tDNS.Text.LastIndexOf("\\") + 1);
                }
                if (this.tDNS.Text.Trim().Contains("."))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(0, this.tDNS.Text.LastIndexOf("."));
                }
                // With a second dot only the part after it survives. "C:\data\shop.v2.sqlite"
                // becomes "shop.v2" and then "v2".
                if (this.tDNS.Text.Trim().Contains("."))
                {
                    this.tDNS.Text = this.tDNS.Text.Substring(this.tDNS.Text.LastIndexOf(".") + 1);
                }
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            Process browse = new Process();
            browse.StartInfo = new ProcessStartInfo(@"https://help.example/kb/etl-for-ms-access");
            browse.Start();
        }

        /// <summary>
        /// The alias is uppercased but not trimmed before the exact comparison. A match shows a
        /// message and disables only Save; Connect stays enabled.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                string sMessage = EvveRo.RENBELIX.DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.";
                MessageBox.Show(sMessage, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
                return;
            }
            EnableDisableButtons(true);
        }

        /// <summary>
        /// Enable or disable buttons's enabled
        /// </summary>
        /// <param name="_enabled">True if the buttons must be enabled</param>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
        }

        /// <summary>
        /// The eye icon shows the action the next click will take, and the padlock icon follows
        /// whether the eye button is enabled, which is the unlocked state.
        /// </summary>
        private void eyeShow()
        {
            if (txtPassword.PasswordChar == '*')
            {
                bEye.Image = Properties.Resources.password_show;
                toolTipBtn.SetToolTip(bEye, "Show password");
            }
            else
            {
                bEye.Image = Properties.Resources.password_hide;
                toolTipBtn.SetToolTip(bEye, "Hide password");
            }
            if (bEye.Enabled)
            {
                bPadlock.Image = Properties.Resources.password_lock;
                toolTipBtn.SetToolTip(bPadlock, "Lock password");
            }
            else
            {
                bPadlock.Image = Properties.Resources.password_unlock;
                toolTipBtn.SetToolTip(bPadlock, "Disable password lock");
            }
        }

        private void bEye_Click(object sender, EventArgs e)
        {
            if (txtPassword.PasswordChar == '*')
            {
                // '\0' removes masking so the password shows as plain text.
                txtPassword.PasswordChar = '\0';
            }
            else
            {
                txtPassword.PasswordChar = '*';
            }
            eyeShow();
        }

        /// <summary>
        /// Locking needs a Yes, and the dialog defaults to No. Locking disables the eye button and
        /// the password box and forces masking. Unlocking re-enables both and may empty the
        /// password.
        /// </summary>
        private void bPadlock_Click(object sender, EventArgs e)
        {
            if (bEye.Enabled)
            {
                if (MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?"
                    , Default.gAppCnstETLProdNam, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                    == DialogResult.No)
                {
                    return;
                }
                this.bEye.Enabled = this.beyeShow = this.txtPassword.Enabled = false;
                txtPassword.PasswordChar = '*';
            }
            else
            {
                if (!bDefaulteyeShow) txtPassword.Text = string.Empty;
                this.bEye.Enabled = this.beyeShow = this.txtPassword.Enabled = true;
            }
            eyeShow();
        }
    }
}
