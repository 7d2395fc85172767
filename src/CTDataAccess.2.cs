/*
 * Edits or creates a Microsoft Access data source. The form loads a DSDatasource from
 * Default.dicDataSource, shows its file path, password, alias, schema and agent device, and writes
 * the user's changes back. Save checks the alias, builds an ACE OLEDB connection string and hands
 * it to SaveDstoAccess, which runs one SQL batch that inserts or updates the DataSource row and
 * returns its key. That key then updates the in-memory cache, either by adding a new DSDatasource
 * that replaces currDataSource or by editing the cached one. For a source with key 0 the alias is
 * derived from the file name as the path changes.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EvveRo
{
    public class CTDataAccess : Form
    {
        // Other vars
        private bool bDefaulteyeShow = false;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lusername;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.TextBox FilePath;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.Label lPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private System.Windows.Forms.Button bEye;
        private System.Windows.Forms.Button bPadlock;
        private System.Windows.Forms.ToolTip toolTipBtn;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;

        private bool beyeShow { get; set; }

        /// <summary>
        /// The data source this form edits. Set by the constructors and replaced by SaveDstoAccess
        /// when a newly inserted key is added to the cache.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        ///<summary>
        /// This is a constructor to add a new datasource
        /// </summary> 
        public CTDataAccess()
        {
            // Takes the cache entry with key 0. Key 0 is what Load, FilePath_TextChanged and the
            // save batch treat as a source with no saved row.
            InitializeComponent();
            // Set datasource
            this.currDataSource = Default.dicDataSource[0];
        }

        ///<summary>
        /// This is a constructor to edit a datasource
        /// </summary> 
        public CTDataAccess(int dsKey)
        {
            // The key must be present in Default.dicDataSource, because the indexer lookup runs
            // before the form is shown.
            InitializeComponent();
            // Set datasource
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        /// <summary>
        /// Copies the stored values into the controls. Setting FilePath.Text fires
        /// FilePath_TextChanged, which may derive an alias, but the later assignment of tDNS.Text
        /// replaces that alias with the stored name.
        /// </summary>
        private void DataAccess_Load(object sender, EventArgs e)
        {
            // Cleared for the length of the load and set again as the last step.
            Default.gAppFlagLockAtivate = false;
            FilePath.Text = currDataSource.vDataSource_AccessFilePath.Trim();
            txtPassword.Text = currDataSource.vDataSource_Password.Trim();
            currDataSource.vDataSource_FileHeader = 1;
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            // In multi-tenant mode the checkbox is disabled and keeps its designer value
            // (unchecked), so the schema fields stay disabled.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;
            if (chkSchema.Enabled)
            {
                try
                {
                    // Checking the box fires chkSchema_CheckedChanged, which may copy the alias
                    // into tSchema. The assignment of tSchema.Text a few lines below overwrites
                    // that value.
                    chkSchema.Checked = (string.IsNullOrEmpty(currDataSource.vDataSource_Schema) == false);

                }catch(Exception )
                {
                    chkSchema.Checked = false;
                }

            }
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();

            // In install/config mode, Save and Skip take the places of Back and Connect, and the
            // plain title is swapped for the two config titles.
            if (Default.gAppFlagInstall_Config_Mode == true)
            {
                this.BSkip.Visible = true;
                this.bSave.Visible = true;

                this.bSave.Location = this.bCancel.Location;
                this.BSkip.Location = this.bConnect.Location;
                this.bCancel.Visible = false;
                this.bConnect.Visible = false;
                this.bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0,22);
            }
            changeDsButton1.RemoveCurrentDSoption();
            // The change-datasource button is shown only for a saved source (key not 0) and when
            // no change is pending (changeDataSource below 0). The flag is then reset to -1.
            changeDsButton1.Visible = (Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0);
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }
        /// <summary>
        /// Passes CTBase.ExecuteSaveRoutine a connect action and Save. The lambda reads
        /// currDataSource when it runs, so after a save that inserted a row it uses the new key.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {

            CTBase.ExecuteSaveRoutine(this, () => { DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor); }, () => { return Save(); });

        }
        /// <summary>
        /// Same routine with an empty action, so only Save runs.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this, () => { }, () => { return Save(); });
        }

        /// <summary>
        /// Returns the saved key, or 0 when validation fails, SaveDstoAccess declines or an
        /// exception is caught. On a validation failure, DialogResult None keeps the form open.
        /// </summary>
        private int Save()
        {
            int out_DataSource_key = 0;
            // None keeps the form open when validation fails.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                this.DialogResult = DialogResult.None;
                return out_DataSource_key;
            }

            // The cleaned path is both stored and used in the connection string. The handler is
            // detached meanwhile, so the validated alias is not derived again from the path.
            FilePath.TextChanged -= FilePath_TextChanged;
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            FilePath.TextChanged += FilePath_TextChanged;
            string sDataSource_ConnectionStrings = "";


            if (sDataSource_ConnectionStrings == "")
            {
                // Example: path C:\a.mdb with an empty password gives
                // "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=C:\a.mdb;Persist Security Info =
                // False;". With a password, the last part becomes "Jet OLEDB:Database Password="
                // plus the text.
                sDataSource_ConnectionStrings = "Provider=Microsoft.ACE.OLEDB.12.0;"
                        + "Data Source=" + FilePath.Text + ";"
                        + (string.IsNullOrEmpty(txtPassword.Text) ? "Persist Security Info = False;" : "Jet OLEDB:Database Password=" + txtPassword.Text + "; ");

            }
            try
            {


                // The status is reset before saving. Any exception from SaveDstoAccess, for
                // example int.Parse on a non-numeric agent value, lands in the catch below.
                currDataSource.vDataSource_Status = DataSourceStatus.None;
                out_DataSource_key = SaveDstoAccess(sDataSource_ConnectionStrings);
                // Runs whenever SaveDstoAccess returns without throwing, including when it
                // returned 0.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR : 0403.{0}] - The Access connection failed. Please check the credentials: ", DSToolkitBase.LineNumber()) + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            return out_DataSource_key;
        }

        /// <summary>
        /// Returns 4 when the path contains ".accdb" and 12 otherwise, so .mdb paths get 12. The
        /// check is case-sensitive, so ".ACCDB" also gives 12.
        /// </summary>
        private int RecoverFileVersion()
        {
            return (FilePath.Text.Contains(".accdb")) ? 4 : 12;
        }

        /// <summary>
        /// Writes the form's values to the DataSource table and syncs Default.dicDataSource.
        /// Returns the row key, or 0 when blocked or when the batch returns 0.
        /// </summary>
        private int SaveDstoAccess(string sDataSource_ConnectionStrings)
        {
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // Null when the schema box is unchecked. It is sent as DBNull and cached as null.
            string sSchema = (chkSchema.Checked) ? tSchema.Text : null;
            bool bResult1 = true;
            // A non-empty watchdog block message stops the save: the notice is logged and 0 is
            // returned before any database work.
            if (string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock) == false)
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return 0;
            }
            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

            // The batch touches the session and entity timestamps, then looks for an enabled row
            // with @DSKey. If none is found, @DS_Key stays 0, a new row is inserted and
            // SCOPE_IDENTITY is returned. Otherwise the row is updated and its key returned. A key
            // whose row has Enabled = 0 therefore leads to an insert.
            string Sqrcommand = "\r\n" // 2023-05-30
                            + "                Declare @DS_Key int = 0; \r\n"
                            + "                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;\r\n"
                            + "                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @UserKey,UpdatedAt = getdate() WHERE Entity_Key = @EntityKey;\r\n"
                            + "                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @DSKey AND Enabled = 1\r\n"
                            + "                If @DS_Key = 0\r\n"
                            + "                Begin\r\n"
                            + "                  INSERT INTO [DataSource]\r\n"
                            + "                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[AccessFilePath],\r\n"
                            + "                     [AccessFileVersion],[Schema],CreatedAt,UpdatedAt,[PasswordE], DeviceFullName, AgentDevice_Key,TagIn,[LineOwnerID])  \r\n"
                            + "                  VALUES(@EntityKey,'MS Access', 5 , 1, @DsSourceName,@FilePath,@Version,@sSchema,getdate(),getdate(),@sCryptoPassword, @DeviceName, @AgentKey,1,@OwnerId)\r\n"
                            + "                  SELECT SCOPE_IDENTITY() AS DataSource_Key\r\n"
                            + "                end\r\n"
                            + "                else\r\n"
                            + "                Begin\r\n"
                            + "                    UPDATE [DataSource]  \r\n"
                            + "                      SET\r\n"
                            + "                        [Entity_Key] = @EntityKey, TypeDesc = 'MS Access',[TypeID] = 5 ,[Enabled] = 1 ,[Name] = @DsSourceName,\r\n"
                            + "                        [AccessFilePath] = @FilePath, [AccessFileVersion] = @Version, [Schema] = @sSchema, [PasswordE] = @sCryptoPassword,\r\n"
                            + "                        UpdatedAt = getdate(), DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey,[LineOwnerID] = @OwnerId\r\n"
                            + "\t\t\t\t\t\t\tWHERE [DataSource_Key] = @DSKey ;\r\n"
                            + "                    SELECT @DS_Key AS DataSource_Key\r\n"
                            + "                end";

            string strcommand = Sqrcommand;
            // The password stored in the database is the PSencrypt output, not the text typed.
            string cryptoPassword = new DSCCrypto().PSencrypt(txtPassword.Text, bResult1);
            // The combo's designer default "-1" parses. A non-numeric value throws here.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            SqlParameter[] parmList = {
                new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
                new SqlParameter("@FilePath",SqlDbType.NVarChar,640){Value = FilePath.Text.Trim()},
                new SqlParameter("@Version",SqlDbType.Int){Value = RecoverFileVersion()},
                new SqlParameter("@sSchema",SqlDbType.NChar,200){Value = (sSchema!= null)?(object)sSchema:DBNull.Value},
                new SqlParameter("@sCryptoPassword",SqlDbType.NVarChar,200){Value = cryptoPassword},
                new SqlParameter("@DeviceName",SqlDbType.VarChar,200){Value = DSUtil.DSWSFullName(dsAgentKey)},
                new SqlParameter("@AgentKey",SqlDbType.Int){Value = dsAgentKey},
                new SqlParameter("@RunID",SqlDbType.NVarChar,200){Value = Convert.ToString(DSConstantArea.EnvrmProcessID) ?? ""},
                new SqlParameter("@UserKey", Default.vUser_Key.Trim()),
                new SqlParameter("@EntityKey", Default.vEntity_Key),
                new SqlParameter("@DSKey", currDataSource.vDataSource_Key),
                new SqlParameter("@OwnerId",SqlDbType.NVarChar,200){Value = Convert.ToString(DSConstantArea.OwnerId) ?? ""}
            };

            // Convert.ToInt32 turns either branch's key, including SCOPE_IDENTITY's numeric
            // result, into an int.
            int out_DataSource_key = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(strcommand, parmList));
            if (out_DataSource_key != 0)
            {
                // A key missing from the cache is the insert path. The new object replaces
                // currDataSource, so later edits and the connect action use the new key.
                if (!Default.dicDataSource.ContainsKey(out_DataSource_key))
                {
                    DSDatasource updDatasource = new DSDatasource()
                    {
                        vDataSource_TypeID = 5,
                        vDataSource_AccessFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_AccessFileVersion = RecoverFileVersion(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = out_DataSource_key,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_Password = txtPassword.Text,
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = true,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName((!string.IsNullOrEmpty(sSchema)? sSchema.Trim(): ""))
                    };
                    Default.dicDataSource.Add(out_DataSource_key, updDatasource);
                    currDataSource = updDatasource;
                }
                else
                {
                    // An existing cache entry is updated in place through the edit callback rather
                    // than being replaced.
                    DSToolkit.DSDatasourceEdit(out_DataSource_key, (dtsAux) =>
                    {
                        dtsAux.vDataSource_AccessFilePath = FilePath.Text.ToString().Trim();
                        dtsAux.vDataSource_AccessFileVersion = RecoverFileVersion();
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_TypeID = 5; //Format : 5
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Password = txtPassword.Text;
                        dtsAux.vDataSource_AutenticationType = 0;
                        dtsAux.vDataSource_PwdLocked = true;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });


                }


                // Runs for both cache paths, and is followed by refreshing the agent device's last
                // assign date.
                CTBase.SetUpdatedAt_byDSource();
                // 2024-04-23
                MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey,true);
                return out_DataSource_key;

            }
            else
            {
                // A zero key from the batch gets the same warning text as a caught exception,
                // without the exception message.
                MessageBox.Show(string.Format("[DS ERROR : 0403.{0}] - The Access connection failed. Please check the credentials", DSToolkitBase.LineNumber()), Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return 0;


            }

        }

        /// <summary>
        /// Before closing, copies currDataSource into the pending Default.dataSourceToChange with
        /// CopyNoPK and clears the pending reference.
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
        /// The dialog starts in the folder of the current path. Picking a file sets FilePath.Text,
        /// which fires the alias derivation for new sources.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Access Files (*.mdb, *.accdb)|*.mdb;*.accdb";
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;

                if (!string.IsNullOrEmpty(FilePath.Text))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(FilePath.Text);
                }

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// ConfigNavgate 2 is set before closing so the caller can tell Skip apart from Back.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            Close();
        }

        /// <summary>
        /// Derives the alias from the file name only while the source has no saved key. Example:
        /// "C:\Data\Sales.accdb" becomes "Sales.accdb" after the last backslash, then "Sales" after
        /// the last dot is cut. A name with two dots, such as "q1.sales.mdb", becomes "q1.sales",
        /// and the second dot step then keeps "sales".
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                // "%20" is turned into a space, as Save does with the path. Each assignment to
                // tDNS.Text fires tDNS_TextChanged when the text changes.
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

        /// <summary>
        /// Opens the help page address with a Process object. The using block disposes only that
        /// object.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo("https://kb.example/ds/etl-for-ms-access");
                p.Start();
            }
        }

        /// <summary>
        /// Compares the upper-cased alias with DSConstantArea.EnvrmDSDWNam. While they are equal,
        /// Save and Connect stay disabled and a notice is shown on each change that matches.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.EnableDisableButtons(false);
            }
            else
            {
                this.EnableDisableButtons(true);
            }
        }
        /// <summary>
        /// Toggles only Save and Connect. Called with no argument, it disables them.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            this.bSave.Enabled = _enabled;
            this.bConnect.Enabled = _enabled;
        }
        /// <summary>
        /// Updates the icons to show what the next click will do: a masked box offers "show", and
        /// an enabled eye button (password not locked) offers "lock".
        /// </summary>
        private void eyeShow()
        {
            if (this.txtPassword.PasswordChar == '*')
            {
                this.bEye.Image = Resources.password_show;
                this.toolTipBtn.SetToolTip(this.bEye, "Show password");
            }
            else
            {
                this.bEye.Image = Resources.password_hide;
                this.toolTipBtn.SetToolTip(this.bEye, "Hide password");
            }

            if (bEye.Enabled)
            {
                this.bPadlock.Image = Resources.password_lock;
                this.toolTipBtn.SetToolTip(this.bPadlock, "Lock password");
            }
            else
            {
                this.bPadlock.Image = Resources.password_unlock;
                this.toolTipBtn.SetToolTip(this.bPadlock, "Disable password lock");
            }
        }

        /// <summary>
        /// Switches between masking with '*' and plain text ('\0'), then refreshes the icons.
        /// </summary>
        private void bEye_Click(object sender, EventArgs e)
        {
            if (this.txtPassword.PasswordChar == '*') this.txtPassword.PasswordChar = '\0';
            else this.txtPassword.PasswordChar = '*';
            eyeShow();
        }

        /// <summary>
        /// Locking asks first (No is the default), then disables the eye button and the box and
        /// masks the text. Unlocking clears the text unless bDefaulteyeShow is set, so a locked
        /// password is not shown again, then re-enables both.
        /// </summary>
        private void bPadlock_Click(object sender, EventArgs e)
        {
            if (bEye.Enabled)
            {
                DialogResult dr = MessageBox.Show("Locked passwords cannot be viewed or unlocked. Lock password?", DSConstantArea.ETLExecutableName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No) return;
                beyeShow = bEye.Enabled = txtPassword.Enabled = false;
                txtPassword.PasswordChar = '*';
            }
            else
            {
                if (!bDefaulteyeShow) this.txtPassword.Text = string.Empty;
                beyeShow = bEye.Enabled = txtPassword.Enabled = true;
            }
            eyeShow();
        }

        /// <summary>
        /// Checking with an empty schema pre-fills it from the alias. Unchecking clears it, so
        /// SaveDstoAccess sends a null schema.
        /// </summary>
        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            tSchema.Enabled = lSchema.Enabled = (chkSchema.Checked == true);
            if(chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
            {
                tSchema.Text = tDNS.Text;
            } else if(!chkSchema.Checked)
            {
                tSchema.Text = string.Empty;
            }

        }

        /// <summary>
        /// Disposes the designer container, including toolTipBtn, before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control and attaches the event handlers that this class relies
        /// on, including FilePath.TextChanged, which Save detaches while it cleans the path.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataAccess));
            this.lusername = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.FTitle = new System.Windows.Forms.Label();
            this.bConnect = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lResale = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.lPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.bEye = new System.Windows.Forms.Button();
            this.bPadlock = new System.Windows.Forms.Button();
            this.toolTipBtn = new System.Windows.Forms.ToolTip(this.components);
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.lSchema = new System.Windows.Forms.Label();
            this.tSchema = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lusername
            // 
            this.lusername.AutoSize = true;
            this.lusername.Location = new System.Drawing.Point(4, 142);
            this.lusername.Name = "lusername";
            this.lusername.Size = new System.Drawing.Size(51, 13);
            this.lusername.TabIndex = 49;
            this.lusername.Text = "File Path:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 257);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // FilePath
            // 
            this.FilePath.Location = new System.Drawing.Point(59, 139);
            this.FilePath.Name = "FilePath";
            this.FilePath.Size = new System.Drawing.Size(277, 20);
            this.FilePath.TabIndex = 1;
            this.FilePath.TextChanged += new System.EventHandler(this.FilePath_TextChanged);
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.MsAccess_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(73, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(259, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Microsoft Access";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(311, 257);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 3;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 248);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(2, 280);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(337, 138);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(52, 21);
            this.button1.TabIndex = 74;
            this.button1.Text = "Browser";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 65);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(148, 257);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 75;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(-2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 78;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(4, 123);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(104, 13);
            this.FTitle2.TabIndex = 77;
            this.FTitle2.Text = "Microsoft Access";
            this.FTitle2.Visible = false;
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(229, 257);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 79;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(330, 75);
            this.chkSchema.Name = "chkSchema";
            this.chkSchema.Size = new System.Drawing.Size(65, 17);
            this.chkSchema.TabIndex = 96;
            this.chkSchema.Text = "Schema";
            this.chkSchema.UseVisualStyleBackColor = true;
            this.chkSchema.CheckedChanged += new System.EventHandler(this.chkSchema_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(42, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 95;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(83, 73);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(241, 20);
            this.tDNS.TabIndex = 94;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(316, 9);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(4, 173);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(56, 13);
            this.lPassword.TabIndex = 41;
            this.lPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.txtPassword.Location = new System.Drawing.Point(59, 169);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(277, 20);
            this.txtPassword.TabIndex = 194;
            // 
            // bEye
            // 
            this.bEye.Image = global::EvveRo.Properties.Resources.password_show;
            this.bEye.Location = new System.Drawing.Point(337, 169);
            this.bEye.Margin = new System.Windows.Forms.Padding(2);
            this.bEye.Name = "bEye";
            this.bEye.Size = new System.Drawing.Size(22, 22);
            this.bEye.TabIndex = 201;
            this.bEye.Click += new System.EventHandler(this.bEye_Click);
            // 
            // bPadlock
            // 
            this.bPadlock.Image = global::EvveRo.Properties.Resources.password_lock;
            this.bPadlock.Location = new System.Drawing.Point(363, 169);
            this.bPadlock.Margin = new System.Windows.Forms.Padding(2);
            this.bPadlock.Name = "bPadlock";
            this.bPadlock.Size = new System.Drawing.Size(22, 22);
            this.bPadlock.TabIndex = 202;
            this.bPadlock.Click += new System.EventHandler(this.bPadlock_Click);
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(5, 196);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(357, 29);
            this.cbAgent.TabIndex = 203;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.ACCESS;
            this.changeDsButton1.Location = new System.Drawing.Point(372, 11);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 195;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(-4, 103);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 205;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(83, 99);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(241, 20);
            this.tSchema.TabIndex = 204;
            // 
            // CTDataAccess
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 317);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.bPadlock);
            this.Controls.Add(this.bEye);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.lusername);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataAccess";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - MS Access";
            this.Load += new System.EventHandler(this.DataAccess_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
