/*
 * Edits one SQLite data source entry taken from Default.dicDataSource and writes it back both to
 * the metadata database and to that in-memory dictionary. The constructors pick the entry by key,
 * and the Load handler copies its fields into the controls. Save and Connect both hand Save to
 * CTBase.ExecuteSaveRoutine. Save checks the alias, normalizes the path and calls SaveDsToSQLite,
 * which runs one SQL batch that inserts or updates the DataSource row and then refreshes the
 * cached entry. For a new source (key 0), typing a path fills the alias from the file name, and
 * the alias field enables or disables Save.
 */
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// Source definition form for SQLite.
    /// Captures the database file path (supports .db, .sdb, .sqlite, .db3, .s3db, .sqlite3, .sl3, .db2, .s2db, .sqlite2, .sl2) and optional password.
    /// Persists the definition to the shared DataSource registry (TypeID 11).
    /// </summary>
    public partial class CTDataSQLite : Form
    {
        /// <summary>
        /// Set together with bEye.Enabled each time the padlock handler locks or unlocks the
        /// password.
        /// </summary>
        private bool beyeShow;
        /// <summary>
        /// Read only when unlocking: while false, unlocking empties the password box instead of
        /// showing the previous text.
        /// </summary>
        private bool bDefaulteyeShow;
        /// <summary>
        /// The cached entry being edited; SaveDsToSQLite replaces it with a new object when the
        /// database returns a key not yet in the dictionary.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Default constructor.
        /// Uses data source zero.
        /// </summary>
        public CTDataSQLite()
        {
            InitializeComponent();
            // Key 0 is the entry for a source not yet saved; the dictionary indexer throws
            // KeyNotFoundException if it is absent.
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// Constructor with DataSource key.
        /// </summary>
        /// <param name="dsKey">DataSource key to edit</param>
        public CTDataSQLite(int dsKey)
        {
            InitializeComponent();
            // The key must already exist in Default.dicDataSource, or the indexer throws.
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataAccess_Load(object sender, EventArgs e)
        {
            // Cleared while the controls are being filled and set again as the last step of the
            // load.
            Default.gAppFlagLockAtivate = false;
            FilePath.Text = currDataSource.vDataSource_AccessFilePath.ToString().Trim();
            txtPassword.Text = currDataSource.vDataSource_Password.ToString().Trim();
            // Forces FileHeader to 1 on the cached entry every time the form loads.
            currDataSource.vDataSource_FileHeader = 1;
            // Stored as a string because SaveDsToSQLite parses the selected value back with
            // int.Parse.
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            // In multi-tenant mode the box stays unchecked, so SaveDsToSQLite sends a null schema
            // even if tSchema holds text.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;
            if (chkSchema.Enabled)
            {
                try
                {
                    // Checked only when a schema is stored; null or "" leaves it unchecked.
                    chkSchema.Checked = string.IsNullOrEmpty(currDataSource.vDataSource_Schema) ? false : true;
                }
                catch (Exception ex)
                {
                    chkSchema.Checked = false;
                }
            }

            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // Overwrites whatever the CheckedChanged handler copied into tSchema above, so the
            // stored schema is what the user sees.
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();
            // Install-config mode turns the form into a wizard step with Connect, Skip and Save,
            // and replaces the title with the source-system caption.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bConnect.Visible = true;
                BSkip.Visible = true;
                bSave.Visible = true;
                bCancel.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }
            changeDsButton1.RemoveCurrentDSoption();
            // The change-type button appears only when no change is pending (negative value) and
            // an existing source is being edited.
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            // The pending change value is used once and reset here.
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// Returns 4 only when the path contains ".accdb" (case-sensitive) and 12 otherwise, e.g.
        /// "C:\data\shop.db" gives 12; the value is stored as AccessFileVersion.
        /// </summary>
        private int RecoverFileVersion()
        {
            if (!this.FilePath.Text.Contains(".accdb"))
            {
                return 12;
            }
            else
            {
                return 4;
            }
        }

        /// <summary>
        /// Saves the current DataSource definition and returns its key, or 0 on failure.
        /// </summary>
        private int SaveDsToSQLite()
        {
            string DWCommit_DsSourceName = tDNS.Text.Trim();
            // An unchecked schema becomes null, which is sent as DBNull and cached as null.
            string sSchema = chkSchema.Checked ? tSchema.Text : null;
            bool cipheringOrDeciphering = true; // Ciphering
            // The database receives only the encrypted password, but the cached entry below keeps
            // the plain text from txtPassword.
            string encryptedPassword = new DSCCrypto().PSencrypt(txtPassword.Text, cipheringOrDeciphering);

            // A non-empty block message stops the save before any SQL runs: the reason is logged
            // and 0 is returned, and Save passes 0 on.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return 0;
            }
            Default.DSUtilLog($"{DSSecurity.User_UserName},Source saved: {DWCommit_DsSourceName} - {DSTimers.GALVAZAActivateName}", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

            // The batch stamps the session and entity rows, then looks for an enabled DataSource
            // row with the current key. If none is found, @DS_Key stays 0 and a new row with
            // TypeID 11 is inserted, returning SCOPE_IDENTITY. Otherwise that row is updated and
            // its key returned. A disabled row with the same key therefore leads to a new row
            // rather than an update.
            string sSQL = @"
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
            // Throws FormatException if the selected value is not numeric; Save's catch reports
            // it.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // An empty vEntity_Key is sent as -1. The path has "%20" replaced by spaces, so
            // "C:\My%20Data\a.db" is stored as "C:\My Data\a.db".
            SqlParameter[] sqlParam =
            {
                 new SqlParameter("@RunID", SqlDbType.NChar, 200) { Value = DSConstantArea.EnvrmProcessID } ,
                 new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) { Value = Default.vUser_Key.Trim() } ,
                 new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key } ,
                 new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) } ,
                 new SqlParameter("@DsSourceName", SqlDbType.NChar,200) { Value = DWCommit_DsSourceName } ,
                 new SqlParameter("@FilePath", SqlDbType.NVarChar,640) { Value = FilePath.Text.Trim().Replace("%20", " ")} ,
                 new SqlParameter("@Version", SqlDbType.Int) { Value = RecoverFileVersion() } ,
                 new SqlParameter("@sSchema", SqlDbType.NChar, 200) { Value = (object)sSchema ?? DBNull.Value } ,
                 new SqlParameter("@sCryptoPassword", SqlDbType.NVarChar, 200) { Value = encryptedPassword } ,
                 new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = DSUtil.DSWSFullName(dsAgentKey) } ,
                 new SqlParameter("@AgentKey", SqlDbType.Int) { Value = dsAgentKey } ,
                 new SqlParameter("@LineOwnerID", SqlDbType.NVarChar) { Value = $"{DSConstantArea.OwnerId}" }
            };

            // A null scalar converts to 0, which leads to the failure message below; the decimal
            // from SCOPE_IDENTITY is converted to int.
            int _datasourceKey = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sSQL, sqlParam));
            if (_datasourceKey != 0)
            {
                // Adds or updates the local memory copy of the data source.
                if (!Default.dicDataSource.ContainsKey(_datasourceKey))
                {
                    // All fields are set before MountConnectionStrings runs because the connection
                    // strings are built from them.
                    DSDatasource _dsDatasource = new DSDatasource()
                    {
                        vDataSource_TypeID = (int)DataSource_Type.SQLite,
                        vDataSource_AccessFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_Key = _datasourceKey,
                        vDataSource_Name = DWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = DWCommit_DsSourceName,
                        vDataSource_Password = txtPassword.Text,
                        vDataSource_AutenticationType = (int)DataSource_AutenticationType.UsernameAndPassword,
                        vDataSource_PwdLocked = true,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey

                    };
                    _dsDatasource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(_dsDatasource);
                    Default.dicDataSource.Add(_datasourceKey, _dsDatasource);
                    currDataSource = _dsDatasource;
                }
                else 
                {
                    // Existing entries are edited in place and their connection strings rebuilt
                    // afterwards so they reflect the new path and password.
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, dtsAux =>
                    {
                        dtsAux.vDataSource_TypeID = (int)DataSource_Type.SQLite;
                        dtsAux.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                        dtsAux.vDataSource_Name = DWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = DWCommit_DsSourceName;
                        dtsAux.vDataSource_Password = txtPassword.Text;
                        dtsAux.vDataSource_AutenticationType = (int)DataSource_AutenticationType.UsernameAndPassword;
                        dtsAux.vDataSource_PwdLocked = true;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                    currDataSource.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(currDataSource);
                    Default.dicDataSource[_datasourceKey] = currDataSource;
                }   
                // Runs only after a non-zero key is cached: marks the source as updated and
                // records the agent device as last assigned.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);

                return _datasourceKey;
            }
            else            
            {
                // Reached when the batch returns 0; the caller receives 0.
                MessageBox.Show($"[DS ERROR : 0412.{DSToolkitBase.LineNumber(193)}] - The SQLite connection failed. Please check the credentials",
                    Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return 0;
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                // A pending change target gets the current entry copied into it through CopyNoPK
                // and is cleared so it is not reused after the form closes.
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Opens in the folder of the current path when one is entered; RestoreDirectory puts
            // the process working directory back after the dialog closes.
            using (OpenFileDialog openFileDialog1 = new OpenFileDialog()
            {
                Filter = "SQLite files (*.db;*.sdb;*.sqlite;*.db3;*.s3db;*.sqlite3;*.sl3;*.db2;*.s2db;*.sqlite2;*.sl2)|*.db;*.sdb;*.sqlite;*.db3;*.s3db;*.sqlite3;*.sl3;*.db2;*.s2db;*.sqlite2;*.sl2",
                FilterIndex = 2,
                RestoreDirectory = true
            })
            {
                if (!string.IsNullOrEmpty(FilePath.Text))
                {
                    openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(FilePath.Text);
                }
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = openFileDialog1.FileName;
                }
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Value 2 tells the configuration flow that this step was skipped; load had set it to
            // 0.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // The connect lambda reads currDataSource when it runs, so if Save has already stored
            // a new source it sees the new key, not 0.
            CTBase.ExecuteSaveRoutine(this, () =>
            {
                DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor);
            }, () =>
            {
                return Save();
            });
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // Save passes an empty action, so only the save function does work.
            CTBase.ExecuteSaveRoutine(this, () => { }, () =>
            {
                return Save();
            });
        }

        /// <summary>
        /// Returns the saved key, or 0 when the alias check fails, the save is blocked or an
        /// exception occurs.
        /// </summary>
        private int Save()
        {
            int _datasourceKey = 0;
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                // None keeps the form open when the alias check fails.
                DialogResult = DialogResult.None;
                return _datasourceKey;
            }

            // The status is reset before saving, so a stale state does not carry over.
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            try
            {
                // The path is normalized before saving, so the path stored in the database and the
                // cached path both hold the same text. The handler is detached meanwhile, so the
                // validated alias is not derived again from the path.
                FilePath.TextChanged -= FilePath_TextChanged;
                FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
                FilePath.TextChanged += FilePath_TextChanged;
                _datasourceKey = SaveDsToSQLite();
                // Reached even when SaveDsToSQLite returned 0 without throwing; both flags are
                // reset in either case.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                // Catches parse, encryption and SQL errors, shows the message and returns 0.
                MessageBox.Show($"[DS ERROR : 0412.{DSToolkitBase.LineNumber(268)}] - The SQLite connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message,
                    Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            return _datasourceKey;
        }

        /// <summary>
        /// Only new sources (key 0) get a derived alias. Trailing slashes are dropped, the text
        /// after the last slash or backslash is kept, and the last extension is cut, so
        /// "C:\data\shop.db" gives "shop". A name that still has a dot keeps only the part after
        /// it: "a.b.db" gives "a.b", then "b". Each assignment also fires tDNS_TextChanged.
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");
                if (tDNS.Text.Trim().EndsWith("/"))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                }
                if (tDNS.Text.Trim().Contains("/"))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);
                }
                if (tDNS.Text.Trim().EndsWith("\\"))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                }
                if (tDNS.Text.Trim().Contains("\\"))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);
                }
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                }
                if (tDNS.Text.Trim().Contains("."))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
                }
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo("https://help.vendor.example/etl-for-ms-access")
            };
            _ = process.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The alias is uppercased before the ordinal comparison, so any casing of a reserved
            // name that is all uppercase matches.
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                _ = MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Only Save is disabled here; Connect stays available.
                EnableDisableButtons(_enabled: false);
                return;
            }
            else
            {
                EnableDisableButtons(_enabled: true);
            }
        }

        /// <summary>
        /// Only bSave is toggled; the default argument disables it.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
        }

        /// <summary>
        /// Syncs the button images and tooltips with the state: the eye follows the mask character,
        /// and the padlock follows bEye.Enabled, which means unlocked.
        /// </summary>
        private void eyeShow()
        {
            if (txtPassword.PasswordChar == ('*'))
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
            if (txtPassword.PasswordChar == ('*'))
            {
                // '\0' turns masking off so the text shows in plain form; '*' turns it back on.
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
            // Locking asks for confirmation, with No as the default button. It then disables the
            // eye and the text box and masks the text again. Unlocking enables them again.
            if (bEye.Enabled)
            {
                if (MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?", DSConstantArea.ETLExecutableName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    return;
                }
                bEye.Enabled = beyeShow = txtPassword.Enabled = false;
                txtPassword.PasswordChar = '*';
            }
            else
            {
                if (bDefaulteyeShow == false)
                {
                    // Unlocking empties the box first, so text entered before the lock is not
                    // shown.
                    txtPassword.Text = string.Empty;
                }


                bEye.Enabled = beyeShow = txtPassword.Enabled = true;
            }
            eyeShow();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // Checking with an empty schema fills it with the current alias. Unchecking clears it,
            // and the save would send null in either case while the box is unchecked.
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
            {
                tSchema.Text = tDNS.Text;
            }
            else if (!chkSchema.Checked)
            {
                tSchema.Text = string.Empty;
            }
        }
    }
}
