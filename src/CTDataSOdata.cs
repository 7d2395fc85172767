/*
 * Edits one OData data source through a WinForms dialog. Load copies a DSDatasource entry from
 * Default.dicDataSource into the controls. Save_Click and Connect_Click validate the input, then
 * call Save, which cleans the feed address and hands it to SaveDsOData. SaveDsOData runs one SQL
 * batch that updates or inserts the DataSource row, then updates or adds the cached entry under
 * the returned key. The handlers share several static flags on Default: gAppFlagLockAtivate,
 * ConfigNavgate, changeDataSource and dataSourceToChange. A nonzero key from Save is the only path
 * that closes the dialog with OK.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public class CTDataSOdata : Form
    {
        /// <summary>
        /// The cached entry being edited. When SaveDsOData inserts a new row, it replaces this with
        /// the new cache object, so a second save in the same dialog updates that row instead of
        /// inserting again.
        /// </summary>
        public DSC.Model.DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Edits the entry cached under key 0. Key 0 means nothing is stored yet: Load skips the
        /// stored OData values, and TURL_TextChanged derives the alias from the feed address.
        /// </summary>
        public CTDataSOdata()
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// dsKey must exist in Default.dicDataSource; the indexer is read before the form loads.
        /// </summary>
        public CTDataSOdata(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        /// <summary>
        /// gAppFlagLockAtivate stays false while the controls are filled and is set to true again
        /// as the last step. The changes made here also raise the controls' change events, such as
        /// tDNS_TextChanged.
        /// </summary>
        private void DataOdata_Load(object sender, EventArgs e)
        {
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            unsafeDownloadToggle.IsParse = currDataSource.vDataSource_AllowUnsafeDownload;

            Default.gAppFlagLockAtivate = false;

            // These defaults of 5000 rows and 500 ms replace the designer values. They stay in
            // effect unless the entry is a stored OData source (type 2, key above 0), in which
            // case the stored values overwrite them below.
            ExtractBloc.Value = 5000;
            ExtractPause.Value = 500;

            if (currDataSource != null && currDataSource.vDataSource_TypeID == 2 &&
                currDataSource.vDataSource_Key > 0)
            {
                TURL.Text = currDataSource.vDataSource_OURL.ToString().Trim();

                loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
                loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();
                loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;

                // IndexOf returns -1 when the stored scheme text is not one of the six combo
                // items, which leaves nothing selected.
                TScheme.SelectedIndex = TScheme.Items.IndexOf(currDataSource.vDataSource_OSchema.Trim());
                ExtractBloc.Value = currDataSource.vDataSource_ORead;
                ExtractPause.Value = currDataSource.vDataSource_OPause;
            }
            else
            {
                // Index 2 is "Basic" in the item order set in InitializeComponent. Moving the
                // items changes this default.
                TScheme.SelectedIndex = 2;
            }

            Default.ConfigNavgate = 0;

            // Under multi-tenant mode the schema checkbox stays disabled and keeps its unchecked
            // designer state. Otherwise it starts checked when the entry already has a schema.
            // When it is checked, SaveDsOData uses the alias as the schema name.
            checkBox1.Enabled = !DSC.DSDataWarehouse.MultiTenant;
            if (checkBox1.Enabled)
            {
                // Any exception while reading the schema leaves the box unchecked, so loading
                // continues.
                try
                {
                    checkBox1.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }

            // Setting the alias runs tDNS_TextChanged, so the Save button state matches the loaded
            // alias.
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            lResale.Text = Default.sInterface_footnote.ToString().Trim();

            // Install configuration mode turns the dialog into a wizard step. Save, Connect and
            // Skip are shown, Back is hidden, and the second and third titles replace the first.
            // The third title names the entity's source system.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bSave.Visible = true;
                bConnect.Visible = true;
                BSkip.Visible = true;
                bSave.Location = new System.Drawing.Point(bSave.Location.X, bCancel.Location.Y);
                BSkip.Location = bConnect.Location;
                BSkip.Location = bCancel.Location;
                bCancel.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = $@"Connect to your {Default.vEntity_SourceSystem.ToString()}";
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }

            // The change-data-source button is shown only for a stored source and only when
            // Default.changeDataSource is below 0. Resetting that value to -1 afterwards means the
            // next form opened starts from the same neutral state.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;

            Default.ConfigNavgate = 0;

            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// If Default.dataSourceToChange is set, CopyNoPK is called on it with currDataSource. The
        /// reference is then cleared so the copy happens once. The form closes without saving.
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
        /// Closes without saving. It sets ConfigNavgate to 2, the same value the save paths set.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            Close();
        }

        /// <summary>
        /// bConnect has DialogResult OK in the designer, and WinForms assigns that to the form
        /// before this handler runs. Resetting it to None after a failed save keeps the modal
        /// dialog open.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            // Valida os campos obrigatorios
            if (ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                // Save returns the stored key, or 0 when nothing was written, and only a stored
                // key is passed on.
                var nDsKey = Save();
                if (nDsKey == 0)
                {
                    DialogResult = DialogResult.None;
                    return;
                }

                DSC.Model.DSDatasource.Connect(nDsKey);

                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Works like Connect_Click but does not call DSDatasource.Connect. Resetting DialogResult
        /// to None again cancels the OK value the button assigned.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            // Valida os campos obrigatorios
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
        /// Returns the stored key, or 0. It returns 0 when CTBase rejects the alias, when
        /// SaveDsOData returns 0, or when SaveDsOData throws. An exception is shown as a warning
        /// together with its message. ConfirmReturn and changeDataSource are reset only when
        /// SaveDsOData returns, even with 0.
        /// </summary>
        private int Save()
        {
            var nReturn = 0;

            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                DialogResult = DialogResult.None;
                return nReturn;
            }

            // Only the in-memory status is reset here; the SQL batch does not write a status
            // column.
            currDataSource.vDataSource_Status = DSC.DataSourceStatus.None;

            // TURL_TextChanged is detached while the cleaned address is written back, so the
            // alias checked above is the one SaveDsOData reads.
            TURL.TextChanged -= TURL_TextChanged;
            TURL.Text = TURL.Text.ToString().Trim().Replace("%20", " ");
            TURL.TextChanged += TURL_TextChanged;
            var sDataSource_ConnectionStrings = TURL.Text;
            try
            {
                nReturn = SaveDsOData(sDataSource_ConnectionStrings);

                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"The connection failed. Please check the credentials: {DSConstantArea.gAppCstLineSkip}{ex.Message}", $@"{Text.ToString()}",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return nReturn;
        }

        /// <summary>
        /// Returns 0 without touching the database while DSInstanceControl.CTL_UI_WDogMkBlock is
        /// non-empty. In that case it logs the notify text with code 39. The schema is the alias
        /// when the checkbox is ticked, otherwise DB null. The database gets the password from
        /// loginComponent.EncryptPassword, while the cache stores loginComponent.Password as typed,
        /// trimmed.
        /// </summary>
        private int SaveDsOData(string sDataSource_ConnectionStrings)
        {
            var sDWCommit_DsSourceName = tDNS.Text.Trim();
            string sSchema = checkBox1.Checked ? sDWCommit_DsSourceName : null;

            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog(
                    $@"These changes cannot be saved because, {DSInstanceControl.CTL_UI_WDogNotify}",
                    "",
                    Default.gAppCnstETLProdNam,
                    39,
                    false,
                    DSLog.bDebug_on,
                    DSConstantArea.ComandLineAtive,
                    true);
                return 0;
            }

            var sDataSource_Password = loginComponent.EncryptPassword();
            Default.DSUtilLog($@"{DSSecurity.User_UserName},Source saved: {sDWCommit_DsSourceName} - {DSTimers.GALVAZAActivateName}", "",
                Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on,
                DSConstantArea.ComandLineAtive);

            // One batch: it touches the session and entity timestamps, then updates the row if the
            // key exists, otherwise inserts it. If no row matches, the SELECT leaves @DS_Key at 0,
            // so key 0 always inserts. Only the final SELECT yields a result set, so ExecuteScalar
            // reads the key from it. SCOPE_IDENTITY returns the identity generated by the insert
            // in this batch.
            var sDataSource_sProc = string.Concat(@"
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                    UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @User_Key,UpdatedAt = getdate()
                    WHERE Entity_Key = @Entity_Key;
                    DECLARE @DS_Key INT = 0;
                    SELECT @DS_Key = [DataSource_Key] FROM [DataSource] WHERE [DataSource_Key] = @vDataSource_Key;
                    IF (@DS_Key = 0)
                    BEGIN  
                        INSERT INTO [DataSource]( 
                                    [Entity_Key], 
                                    [TypeDesc],
                                    [TypeID], 
                                    [Enabled], 
                                    [Username], 
                                    [PasswordE], 
                                    [Name], 
                                    [OURL], 
                                    [OSchema], 
                                    [ORead], 
                                    [OPause], 
                                    [Schema], 
                                    CreatedAt, 
                                    UpdatedAt, 
                                    DeviceFullName, 
                                    AgentDevice_Key, 
                                    TagIn, 
                                    AllowUnsafeDownload, 
                                    [LineOwnerID]
                                    ) VALUES(
                                        @Entity_Key,'oData',2,1,@Username,@CryptoPassword,@DsSourceName,@TURL,@TScheme,
                                        @ExtractBloc,@ExtractPause,@Schema,getdate(), getdate(), @DeviceName,@AgentKey,1,
                                        @AllowUnsafeDownload,@OwnerId);
                                    SELECT SCOPE_IDENTITY() AS DataSource_Key;
                    END 
                    ELSE
                    BEGIN  
                    UPDATE [DataSource] SET 
                           [Entity_Key] = @Entity_Key, 
                           [TypeDesc] = 'oData',
                           [TypeID] = 2, 
                           [Enabled] = 1, 
                           [Username] = @Username, 
                           [PasswordE] = @CryptoPassword, 
                           [Name] = @DsSourceName, 
                           [ServerName] = @TURL, 
                           [OURL] = @TURL, 
                           [OSchema] = @TScheme, 
                           [ORead] = @ExtractBloc, 
                           [OPause] = @ExtractPause, 
                           [Schema] = @Schema, 
                           UpdatedAt = getdate(), 
                           DeviceFullName = @DeviceName, 
                           AgentDevice_Key = @AgentKey, 
                           AllowUnsafeDownload = @AllowUnsafeDownload, 
                           [LineOwnerID] = @OwnerId 
                     WHERE [DataSource_Key] = @vDataSource_Key ;  
                     SELECT @DS_Key AS DataSource_Key
                END;");
            // cbAgent.SelectedValue is a string; the designer default is "-1". A value that
            // int.Parse rejects throws here, and Save catches it.
            var nDsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            // @DsSourceName is fixed-length NChar(200), so the stored name is padded to 200
            // characters. The numeric boxes hold decimals and go through their text to int; for
            // example, 5000m gives "5000", which becomes 5000.
            var pCmdParameters = new[]
            {
                new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key },
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
                new SqlParameter("@Username", SqlDbType.VarChar) { Value = loginComponent.Username.Trim() },
                new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
                new SqlParameter("@TURL", SqlDbType.VarChar) { Value = sDataSource_ConnectionStrings },
                new SqlParameter("@TScheme", SqlDbType.VarChar) { Value = TScheme.SelectedItem.ToString() },
                new SqlParameter("@Schema", SqlDbType.VarChar) { Value = sSchema ?? (object)DBNull.Value },
                new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = sDataSource_Password },
                new SqlParameter("@ExtractBloc", SqlDbType.Int) { Value = int.Parse(ExtractBloc.Value.ToString()) },
                new SqlParameter("@ExtractPause", SqlDbType.Int) { Value = int.Parse(ExtractPause.Value.ToString()) },
                new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = DSUtil.DSAgentFullName(nDsAgentKey) },
                new SqlParameter("@AgentKey", SqlDbType.Int) { Value = nDsAgentKey },
                new SqlParameter("@AllowUnsafeDownload", SqlDbType.Bit) { Value = unsafeDownloadToggle.IsParse ? 1 : 0 },
                new SqlParameter("@RunID", SqlDbType.VarChar) { Value = DSConstantArea.EnvrmProcessID.ToString() },
                new SqlParameter("@User_Key", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() },
                new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = DSConstantArea.OwnerId.ToString() }
            };

            // ExecuteScalar returns the first column of the only result set. That is a decimal
            // from SCOPE_IDENTITY after an insert, or the int @DS_Key after an update.
            // Convert.ToInt32 turns a null result into 0, which leads to the failure message
            // below.
            var nDsId = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sDataSource_sProc, pCmdParameters));

            CTBase.SetUpdatedAt_byDSource();
            if (nDsId != 0)
            {
                // A key missing from the cache means a new row. The entry is built from the
                // control values, added under that key, and becomes currDataSource. Out_Schema
                // comes from DSWhatIsMySchemaName with the trimmed schema, or with an empty string
                // when there is no schema.
                if (!Default.dicDataSource.ContainsKey(nDsId))
                {
                    var newDs = new DSC.Model.DSDatasource
                    {
                        vDataSource_TypeID = 2,
                        vDataSource_OURL = TURL.Text.Trim(),
                        vDataSource_OSchema = TScheme.SelectedItem.ToString(),
                        vDataSource_ORead = int.Parse(ExtractBloc.Value.ToString()),
                        vDataSource_OPause = int.Parse(ExtractPause.Value.ToString()),
                        vDataSource_Username = loginComponent.Username.Trim(),
                        vDataSource_Password = loginComponent.Password.Trim(),
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = loginComponent.LockEnabled,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = nDsId,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(nDsAgentKey),
                        vDataSource_AgentDevice_Key = nDsAgentKey,
                        vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema)
                            ? sSchema.Trim()
                            : string.Empty)
                    };

                    Default.dicDataSource.Add(nDsId, newDs);
                    currDataSource = newDs;
                }
                else
                {
                    // Refresh Configuration
                    DSC.Model.DSToolkit.DSDatasourceEdit(
                        currDataSource.vDataSource_Key,
                        delegate(DSC.Model.DSDatasource dtsAux)
                        {
                            dtsAux.vDataSource_TypeID = 2;
                            dtsAux.vDataSource_OURL = TURL.Text.Trim();
                            dtsAux.vDataSource_OSchema = TScheme.SelectedItem.ToString();
                            dtsAux.vDataSource_ORead = int.Parse(ExtractBloc.Value.ToString());
                            dtsAux.vDataSource_OPause = int.Parse(ExtractPause.Value.ToString());
                            dtsAux.vDataSource_Username = loginComponent.Username.Trim();
                            dtsAux.vDataSource_Password = loginComponent.Password.Trim();
                            dtsAux.vDataSource_AutenticationType = 0;
                            dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                            dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                            dtsAux.vDataSource_Key = currDataSource.vDataSource_Key;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Out_Schema = string.Empty;
                            dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(nDsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = nDsAgentKey;
                            dtsAux.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
                        });
                }

                CTBase.SetUpdatedAt_byDSource();
                // Called only after a nonzero key. The agent chosen in cbAgent gets its
                // last-assign date updated.
                DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(nDsAgentKey, true);
                return nDsId;
            }

            // Reached when the batch yields key 0 or no row.
            MessageBox.Show("The connection failed. Please check the credentials", @"Connection Error", MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return 0;
        }

        private void TURL_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = TURL.Text.Trim().ToString().Trim().Replace("%20", " ");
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

                if (tDNS.Text.Trim().Contains(@"\"))
                {
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(@"\") + 1);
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
        /// Starts a process on the fixed help page address.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(
                    "https://help.example/ds/etl-for-acumatica-cloud-odata")
            };
            process.Start();
        }

        /// <summary>
        /// The alias "DW" is reserved in any letter case; for example, "dw" upper-cases to "DW" and
        /// matches. That match shows a message and disables Save. Any other text enables it. This
        /// runs on every keystroke and on every change made in code.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show($"{DSConstantArea.EnvrmDSDWNam} Alias is a reserved word, please choice another one.", @"Info",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons();
                return;
            }

            EnableDisableButtons(true);
        }

        /// <summary>
        /// Without an argument this disables Save; only tDNS_TextChanged passes true.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
        }

        #region Form Components

        /// <summary>
        /// Holds designer-created components so that Dispose can release them.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// The feed address. Its TextChanged handler derives the alias and is detached during Save.
        /// </summary>
        private System.Windows.Forms.TextBox TURL;
        /// <summary>
        /// The six scheme items are None, NTLM, Basic, Digest, Negotiate and SharePointOnLine, in
        /// that order. Load relies on that order through index 2, and SaveDsOData stores the
        /// selected item's text.
        /// </summary>
        private System.Windows.Forms.ComboBox TScheme;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        /// <summary>
        /// Row block size, from 0 to 100000 in steps of 500; stored as ORead.
        /// </summary>
        private System.Windows.Forms.NumericUpDown ExtractBloc;
        /// <summary>
        /// Pause in milliseconds, from 0 to 10000 in steps of 500; stored as OPause.
        /// </summary>
        private System.Windows.Forms.NumericUpDown ExtractPause;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Its designer DialogResult is OK, so Connect_Click must reset it to None after a failed
        /// save.
        /// </summary>
        private System.Windows.Forms.Button bConnect;
        /// <summary>
        /// Shares its position with bCancel and is hidden until install configuration mode.
        /// </summary>
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        /// <summary>
        /// Also has DialogResult OK, which Save_Click cancels on failure. tDNS_TextChanged turns it
        /// on and off.
        /// </summary>
        private System.Windows.Forms.Button bSave;
        /// <summary>
        /// The alias. It is saved as both Name and Alias and, when checkBox1 is ticked, as the
        /// schema name.
        /// </summary>
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Chooses whether the alias also becomes the data source schema.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button bhelp;
        private ChangeDsButton changeDsButton1;
        /// <summary>
        /// Provides the username, the plain and encrypted password, and the padlock flags that are
        /// saved and cached.
        /// </summary>
        private StandardLogin loginComponent;
        /// <summary>
        /// The selected agent device. Its key feeds AgentKey, DeviceFullName and the agent's
        /// last-assign date update.
        /// </summary>
        private DSComboDevices cbAgent;
        /// <summary>
        /// IsParse is saved as the AllowUnsafeDownload bit, 1 or 0.
        /// </summary>
        private ToggleBtn unsafeDownloadToggle;
        private System.Windows.Forms.Label label7;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSOdata));
            this.bCancel = new System.Windows.Forms.Button();
            this.FTitle = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.TURL = new System.Windows.Forms.TextBox();
            this.TScheme = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ExtractBloc = new System.Windows.Forms.NumericUpDown();
            this.ExtractPause = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.bConnect = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.loginComponent = new EvveRo.CustomControls.StandardLogin();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.unsafeDownloadToggle = new EvveRo.CustomControls.ToggleBtn();
            this.label7 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExtractBloc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExtractPause)).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 301);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.OData_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(134, 25);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(146, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "OData ";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 292);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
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
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(2, 320);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 117);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 13);
            this.label3.TabIndex = 62;
            this.label3.Text = "Odata feed(URL):";
            // 
            // TURL
            // 
            this.TURL.Location = new System.Drawing.Point(95, 114);
            this.TURL.Name = "TURL";
            this.TURL.Size = new System.Drawing.Size(294, 20);
            this.TURL.TabIndex = 1;
            this.TURL.TextChanged += new System.EventHandler(this.TURL_TextChanged);
            // 
            // TScheme
            // 
            this.TScheme.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TScheme.DisplayMember = "2";
            this.TScheme.Items.AddRange(new object[] {
            "None",
            "NTLM",
            "Basic",
            "Digest",
            "Negotiate",
            "SharePointOnLine"});
            this.TScheme.Location = new System.Drawing.Point(92, 189);
            this.TScheme.Name = "TScheme";
            this.TScheme.Size = new System.Drawing.Size(294, 21);
            this.TScheme.TabIndex = 4;
            this.TScheme.ValueMember = "2";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(16, 193);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(74, 13);
            this.label16.TabIndex = 72;
            this.label16.Text = "Auth Scheme:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 219);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 75;
            this.label1.Text = "Extraction pages:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(237, 219);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 13);
            this.label4.TabIndex = 78;
            this.label4.Text = "Pause :";
            // 
            // ExtractBloc
            // 
            this.ExtractBloc.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.ExtractBloc.Location = new System.Drawing.Point(92, 215);
            this.ExtractBloc.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.ExtractBloc.Name = "ExtractBloc";
            this.ExtractBloc.Size = new System.Drawing.Size(92, 20);
            this.ExtractBloc.TabIndex = 7;
            this.ExtractBloc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ExtractBloc.Value = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            // 
            // ExtractPause
            // 
            this.ExtractPause.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.ExtractPause.Location = new System.Drawing.Point(279, 215);
            this.ExtractPause.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.ExtractPause.Name = "ExtractPause";
            this.ExtractPause.Size = new System.Drawing.Size(92, 20);
            this.ExtractPause.TabIndex = 8;
            this.ExtractPause.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ExtractPause.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(372, 219);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 13);
            this.label5.TabIndex = 81;
            this.label5.Text = "ms";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(190, 219);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 13);
            this.label6.TabIndex = 82;
            this.label6.Text = "rows";
            // 
            // bConnect
            // 
            this.bConnect.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bConnect.Location = new System.Drawing.Point(314, 301);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 84;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(149, 301);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 83;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(1, 95);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(47, 13);
            this.FTitle2.TabIndex = 85;
            this.FTitle2.Text = "OData ";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(-2, 0);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 86;
            this.FTitle3.Text = "ddd Microsoft SQL Server ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // bSave
            // 
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Location = new System.Drawing.Point(232, 301);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 87;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(98, 73);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(208, 20);
            this.tDNS.TabIndex = 6;
            this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(63, 77);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 89;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(312, 75);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(65, 17);
            this.checkBox1.TabIndex = 90;
            this.checkBox1.Text = "Schema";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(327, 5);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.ODATA;
            this.changeDsButton1.Location = new System.Drawing.Point(374, 6);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 194;
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.IsPadLocked = false;
            this.loginComponent.Location = new System.Drawing.Point(4, 137);
            this.loginComponent.LockEnabled = false;
            this.loginComponent.Margin = new System.Windows.Forms.Padding(6);
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new System.Drawing.Size(393, 49);
            this.loginComponent.TabIndex = 196;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(38, 241);
            this.cbAgent.Margin = new System.Windows.Forms.Padding(6);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(391, 29);
            this.cbAgent.TabIndex = 197;
            // 
            // unsafeDownloadToggle
            // 
            this.unsafeDownloadToggle.HasChanged = false;
            this.unsafeDownloadToggle.IsParse = false;
            this.unsafeDownloadToggle.Location = new System.Drawing.Point(128, 268);
            this.unsafeDownloadToggle.Margin = new System.Windows.Forms.Padding(2);
            this.unsafeDownloadToggle.Name = "unsafeDownloadToggle";
            this.unsafeDownloadToggle.Size = new System.Drawing.Size(31, 20);
            this.unsafeDownloadToggle.TabIndex = 198;
            this.unsafeDownloadToggle.TooltipName = "Allow unsafe downloads";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 271);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(121, 13);
            this.label7.TabIndex = 199;
            this.label7.Text = "Allow unsafe downloads";
            // 
            // CTDataSOdata
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 357);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.unsafeDownloadToggle);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.loginComponent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.ExtractPause);
            this.Controls.Add(this.ExtractBloc);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TScheme);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.TURL);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSOdata";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - OData Acumatica";
            this.Load += new System.EventHandler(this.DataOdata_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExtractBloc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExtractPause)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
