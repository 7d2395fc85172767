/*
 * Windows Forms dialog that creates or edits one Excel data source and stores it in the metadata
 * database and in the in-memory Default.dicDataSource cache. The form is built around
 * currDataSource, an entry taken from that cache. On load, its fields fill the controls. Typing or
 * browsing a path derives an alias for a source that is not yet saved. Save and Connect both go
 * through CTBase.ExecuteSaveRoutine with Save as the save step. Save checks the alias and path,
 * then SaveDstoExcel runs a single SQL batch that inserts or updates the DataSource row, and
 * afterwards adds or edits the matching cache entry.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using ds.tools.lib;
using Google.Apis.Upload;
using Microsoft.Data.SqlClient;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Security.AccessControl;
using System.Windows.Forms;



namespace EvveRo
{
    public class CTDataSExcel : Form
    {
        /// <summary>
        /// Designer component container; Dispose releases it only when it was created.
        /// </summary>
        private IContainer components;
        private Label lusername;
        private Button bCancel;
        private TextBox FilePath;
        private Label label3;
        private Label FTitle;
        private PictureBox pictureBox1;
        private Button bConnect;
        private Panel panel1;
        private Label lResale;
        /// <summary>
        /// Hidden in the designer. Its selected index is what gets stored as ExcelFileVersion, and
        /// on load it is set from that stored value.
        /// </summary>
        private ComboBox Version;
        /// <summary>
        /// Checked and disabled in the designer, so its state reaches the database as FileHeader 1
        /// unless some other code changes it.
        /// </summary>
        private CheckBox Header;
        private Button button1;
        private Button BSkip;
        private Label FTitle3;
        private Label FTitle2;
        private Button bSave;
        private CheckBox chkSchema;
        private Label label2;
        /// <summary>
        /// Alias text box. Its text becomes the data source Name and Alias, and it is checked
        /// against the reserved name in tDNS_TextChanged.
        /// </summary>
        private TextBox tDNS;
        private Button bhelp;
        private CustomControls.ChangeDsButton changeDsButton1;
        private CustomControls.DSComboDevices cbAgent;
        /// <summary>
        /// IsParse carries the allow-unsafe-downloads flag, saved as a bit and copied into the
        /// cache entry.
        /// </summary>
        private CustomControls.ToggleBtn unsafeDownloadToggle;
        private Label label1;
        private Label lSchema;
        private TextBox tSchema;

        /// <summary>
        /// The cache entry being edited. SaveDstoExcel replaces it with a new entry when a new
        /// source is saved, and later code reads it again.
        /// </summary>
        public DSDatasource currDataSource { get; set; }
        /// <summary>
        /// Starts from the cache entry stored under key 0.
        /// </summary>
        public CTDataSExcel() {
            InitializeComponent(); 
            currDataSource = Default.dicDataSource[0];
        }
        /// <summary>
        /// Edits the cache entry stored under dsKey.
        /// </summary>
        public CTDataSExcel(int dsKey)
        {
            InitializeComponent();
         
            currDataSource = Default.dicDataSource[dsKey];
        }
        private void DataExcel_Load_1(object sender, EventArgs e)
        {
            // Cleared here and set again at the end of Load, so anything that reads the flag sees
            // false while the controls are being filled.
            Default.gAppFlagLockAtivate = false;
            unsafeDownloadToggle.IsParse = currDataSource.vDataSource_AllowUnsafeDownload;
            
            // The index comes straight from the stored version, so it must fall within the three
            // Version items or be -1.
            Version.SelectedIndex = currDataSource.vDataSource_ExcelFileVersion;
            // Setting the path fires FilePath_TextChanged, which may overwrite the alias. The
            // stored name is assigned further down so that it wins.
            FilePath.Text = currDataSource.vDataSource_ExcelFilePath.ToString().Trim();
            // Forcing the flag to 1 means the Header box below always loads checked.
            currDataSource.vDataSource_FileHeader = 1;

            // The device picker is matched by the agent key as a string. The designer default is
            // "-1".
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            // In multi-tenant mode the box stays disabled and unchecked, so the schema box is
            // disabled too and SaveDstoExcel saves a null schema.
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

            Header.Checked = currDataSource.vDataSource_FileHeader == 1 ? true : false;
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            // Assigned after FilePath.Text, so the stored name replaces any alias derived from the
            // path.
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // Runs after chkSchema.Checked was set, so the stored schema replaces any text
            // chkSchema_CheckedChanged copied from the alias.
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();

            #region Wizard mode
            // In install-config mode, Skip and Save take the places of Back and Connect, and the
            // title labels change to the wizard layout.
            if (Default.gAppFlagInstall_Config_Mode)
            {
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
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);
            }
            #endregion

            //------------------------------------------------------------------
            // Verify if the current edition is YO change datasource tool
            changeDsButton1.RemoveCurrentDSoption();
            // The change-type button shows only when no change is pending (changeDataSource below
            // 0) and the source already has a key. The pending value is then reset to -1.
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0; // Back to normal
            //------------------------------------------------------------------
           
            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// Differs from Save_Click only in its first delegate, which connects using
        /// currDataSource's key. That delegate reads currDataSource when it runs, so if it runs
        /// after the save it sees the key SaveDstoExcel assigned to a new source.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this,
                delegate()
                {
                    DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor);

                },
                 delegate()
                 {
                     return Save();
                 }
                 );
           
        }

        /// <summary>
        /// Saves the specified excel.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            // Passes an empty first delegate, so only the Save step does any work.
            CTBase.ExecuteSaveRoutine(this,
               delegate ()
               {
                  
               },
                 delegate ()
                 {
                     return Save();
                 }
                 );
        }

        /// <summary>
        /// Returns the saved data source key, or 0 when validation fails, an exception is caught,
        /// or SaveDstoExcel returns 0.
        /// </summary>
        private int Save()
        {
            int ds_Key = 0;
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                // None keeps the form open when validation fails.
                this.DialogResult = DialogResult.None;
                return ds_Key;
            }

            // Turns URL-encoded spaces into real spaces, e.g. "My%20File.xlsx" becomes "My
            // File.xlsx". The handler is detached meanwhile, so the validated alias stays.
            FilePath.TextChanged -= FilePath_TextChanged;
            FilePath.Text = FilePath.Text.ToString().Trim().Replace("%20", " ");
            FilePath.TextChanged += FilePath_TextChanged;
            
            string dsConnectionStr = "";
            // The existing connection string is kept only when the selected agent is this device
            // and the string is not empty. In every other case an empty string goes to the cache.
            if (Default.IsDeviceHere(int.Parse(cbAgent.SelectedValue.ToString()), true) && !string.IsNullOrEmpty(currDataSource.vDataSource_ConnectionStrings))
            {
                dsConnectionStr = currDataSource.vDataSource_ConnectionStrings;
            }

            try
            {
                // An empty or invalid path throws here and is refused with the message below.
                Default.GetSafePath(FilePath.Text);
                // Status is reset to None before the write.
                currDataSource.vDataSource_Status = DataSourceStatus.None;
                ds_Key = SaveDstoExcel(dsConnectionStr);
                // These globals are reset whenever SaveDstoExcel returns without throwing,
                // including when it returns 0.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                // Reports every exception from the path check or the database write, with the
                // exception message appended.
                MessageBox.Show($"[DS ERROR : 0404.{DSToolkitBase.LineNumber()}] - The Excel connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message.ToString(), Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return ds_Key;
        }

        /// <summary>
        /// Writes the form's values as one SQL batch and then syncs the cache entry. Returns the
        /// stored key, or 0 when the watchdog blocks the save or the batch yields 0.
        /// </summary>
        private int SaveDstoExcel(string sDataSource_ConnectionStrings)
        {
            int hDSourceKey = 0;
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // An unchecked schema box gives null, which is stored as NULL. Load reads null as
            // unchecked.
            string sSchema = chkSchema.Checked ? tSchema.Text : null;

            // A non-empty watchdog block only logs the notice and returns 0. Nothing is written
            // and no message box appears.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog($"These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return hDSourceKey;
            }

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            // @DS_Key stays 0 unless an enabled row has @vDataSource_Key. In that case the batch
            // inserts a new row and returns SCOPE_IDENTITY(). Otherwise it updates that row and
            // returns its key. A disabled row with the same key therefore leads to an insert. The
            // session and entity timestamp updates run first and produce no result set, so
            // ExecuteScalar gets the key.
            string sSqlCommitPrmMultiTenant = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE [RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = GETDATE(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = GETDATE() 
				WHERE Entity_Key = @Entity_Key;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[ExcelFilePath],[ExcelFileVersion], 
                     [FileHeader], [Schema],CreatedAt,UpdatedAt,DeviceFullName,AgentDevice_Key,TagIn,[AllowUnsafeDownload],[LineOwnerID])  
                         VALUES(@Entity_Key,'MS Excel', 3 , 1, @DsSourceName,@FilePath,@Version,@FileHeader,@sSchema,GETDATE(),GETDATE(), @DeviceName, @AgentKey,1, @AllowUnsafeDownload,@OwnerId)
                   SELECT SCOPE_IDENTITY() AS DataSource_Key
                end
                else
                Begin
                    UPDATE [DataSource]  
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'MS Excel',[TypeID] = 3 ,[Enabled] = 1 ,[Name] = @DsSourceName,
                        [ExcelFilePath] = @FilePath, [ExcelFileVersion] = @Version, [FileHeader] = @FileHeader, 
                        [Schema] = @sSchema,UpdatedAt = GETDATE(), DeviceFullName = @DeviceName, 
                        AgentDevice_Key = @AgentKey, AllowUnsafeDownload = @AllowUnsafeDownload ,[LineOwnerID] = @OwnerId
                    WHERE [DataSource_Key] = @vDataSource_Key ;
                    SELECT @DS_Key AS DataSource_Key
                end";
            // Parsed once and reused for the parameter, the device name, the cache entry and
            // UpdateLastAssignDate.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            SqlParameter[] pPrms = new SqlParameter[] {
                            new SqlParameter("@vDataSource_Key", SqlDbType.Int) {Value =  currDataSource.vDataSource_Key},
                            new SqlParameter("@Entity_Key", SqlDbType.Int) {Value =  int.Parse(string.IsNullOrEmpty(Default.vEntity_Key)?"-1":Default.vEntity_Key)},
                            new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) {Value =  sDWCommit_DsSourceName},
                            new SqlParameter("@FilePath", SqlDbType.NVarChar, 640) {Value =  FilePath.Text.Trim()},
                            new SqlParameter("@Version", SqlDbType.Int) {Value =  Version.SelectedIndex},
                            new SqlParameter("@sSchema", SqlDbType.NChar, 200) {Value = (object) sSchema ?? DBNull.Value}, 
                            new SqlParameter("@FileHeader", SqlDbType.Int) {Value = Header.Checked ? 1 : 0},
                            new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) {Value = DSUtil.DSWSFullName(dsAgentKey)},
                            new SqlParameter("@AgentKey", SqlDbType.Int) {Value = dsAgentKey},
                            new SqlParameter("@AllowUnsafeDownload", SqlDbType.Bit) {Value  = unsafeDownloadToggle.IsParse?1:0},
                            new SqlParameter("@RunID", SqlDbType.NVarChar, 200) {Value = (object) Convert.ToString(DSConstantArea.EnvrmProcessID) ?? DBNull.Value},
                            new SqlParameter("@EditingUser", SqlDbType.NVarChar, 200) {Value = Default.vUser_Key.Trim()},
                            new SqlParameter("@OwnerId", SqlDbType.NVarChar, 200) {Value = (object) Convert.ToString(DSConstantArea.OwnerId) ?? DBNull.Value}
                          };
            // SCOPE_IDENTITY() returns a decimal and the update branch returns an int.
            // Convert.ToInt32 handles both.
            hDSourceKey = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(sSqlCommitPrmMultiTenant, pPrms));
            
            if (hDSourceKey != 0)
            {
                // A key not yet in the cache means a newly inserted row. Its entry is built here
                // and becomes currDataSource, so a second save from this form updates that row
                // instead of inserting another.
                if (!Default.dicDataSource.ContainsKey(hDSourceKey))
                {
                    var sourceAux = new DSDatasource()
                    {
                        vDataSource_TypeID = 3,
                        vDataSource_ExcelFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_ExcelFileVersion = Version.SelectedIndex,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_FileHeader = (Header.Checked) ? 1 : 0,
                        vDataSource_Key = hDSourceKey,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : "")
                    };
                    Default.dicDataSource.Add(hDSourceKey, sourceAux);
                    currDataSource = sourceAux;
                }
                else
                {
                    // An existing entry is changed in place through the DSDatasourceEdit callback.
                    // currDataSource is not reassigned here.
                    DSToolkit.DSDatasourceEdit(hDSourceKey, (dtsAux) =>
                    {
                        dtsAux.vDataSource_TypeID = 3;
                        dtsAux.vDataSource_ExcelFilePath = FilePath.Text.ToString().Trim();
                        dtsAux.vDataSource_ExcelFileVersion = Version.SelectedIndex;
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_FileHeader = (Header.Checked) ? 1 : 0;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                        dtsAux.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
                    });

                }
                // Both refreshes run only after a non-zero key came back.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return hDSourceKey;
            }
            else
            {
                MessageBox.Show($"[DS ERROR : 0404.{DSToolkitBase.LineNumber()}] - The Excel connection failed. Please check the credentials", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);                
                return 0;
            }
        }

        /// <summary>
        /// When a change is pending, currDataSource is passed to CopyNoPK on
        /// Default.dataSourceToChange, and the pending object is cleared before the form closes.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            // If revert, needed to rebuild the ds status
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            } 
            //--------------------------------------------
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Opens in the folder of the current path. On OK the chosen file goes into FilePath,
            // whose TextChanged handler re-derives the alias for an unsaved source.
            using (OpenFileDialog file = new OpenFileDialog())
            {
                if (Version.SelectedIndex == 0)
                    file.Filter = "Excel Files (*.xls)|*.xls";
                else if (Version.SelectedIndex == 1)
                    file.Filter = "Excel Files (*.xls, *.xlsx)|*.xls;*.xlsx";
                else
                    file.Filter = "Excel Files (*.xls, *.xlsx,*.xlsm, *.xlsxb)|*.xls;*.xlsx;*.xlsm;*.xlsxb";

                file.Filter = "Excel Files (*.xls, *.xlsx,*.xlsm, *.xlsxb)|*.xls;*.xlsx;*.xlsm;*.xlsxb";
                file.FilterIndex = 2;


                file.RestoreDirectory = true;
                if (! string.IsNullOrEmpty(FilePath.Text))
                    file.InitialDirectory = Path.GetDirectoryName(FilePath.Text);

                if (file.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = file.FileName;
                    FilePath.Focus();
                }
            }
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Sets the navigation value to 2 before closing. Load resets it to 0.
            Default.ConfigNavgate = 2;
            Close();
        }

        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            // Only an unsaved source (key 0) gets its alias from the path. Saved sources keep
            // their alias.
            if (currDataSource.vDataSource_Key == 0)
            {
                // Trims trailing and leading parts step by step. "C:\Data\Sales.xlsx" becomes
                // "Sales.xlsx" and then "Sales". A path ending "/files/Report%20A.xlsx" becomes
                // "Report A". "Sales.Q1.xlsx" becomes "Sales.Q1" and then "Q1", because the second
                // dot test keeps the text after the last dot.
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");
                if (tDNS.Text.Trim().EndsWith("/"))
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("/"))
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);
                if (tDNS.Text.Trim().EndsWith("\\"))
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
                if (tDNS.Text.Trim().Contains("\\"))
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);
                if (tDNS.Text.Trim().Contains("."))
                    tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));
                if (tDNS.Text.Trim().Contains("."))
                    tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
            }

        }



        private void bhelp_Click(object sender, EventArgs e)
        {
            new System.Diagnostics.Process { StartInfo = new System.Diagnostics.ProcessStartInfo(@"https://kb.vendor.example/etl-for-ms-excel") }.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {

            // Fires on every edit, including each step of FilePath_TextChanged. Matching the
            // reserved name disables Save and Connect until the text changes again.
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
                EnableDisableButtons(true);
        }

        /// <summary>
        /// Called with no argument, it disables both buttons.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;

            // Checking the box with an empty schema pre-fills it with the alias. Unchecking it
            // clears the schema, so SaveDstoExcel then saves null.
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
                tSchema.Text = tDNS.Text;
            else if (!chkSchema.Checked)
                tSchema.Text = string.Empty;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Header is checked and disabled, Version and its label are hidden, and
        /// BSkip sits at Back's position until wizard mode shows it. The click and text-change
        /// handlers are wired here, and Load runs DataExcel_Load_1.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CTDataSExcel));
            lusername = new Label();
            bCancel = new Button();
            FilePath = new TextBox();
            label3 = new Label();
            FTitle = new Label();
            bConnect = new Button();
            panel1 = new Panel();
            lResale = new Label();
            Version = new ComboBox();
            Header = new CheckBox();
            button1 = new Button();
            pictureBox1 = new PictureBox();
            BSkip = new Button();
            FTitle3 = new Label();
            FTitle2 = new Label();
            bSave = new Button();
            chkSchema = new CheckBox();
            label2 = new Label();
            tDNS = new TextBox();
            bhelp = new Button();
            changeDsButton1 = new CustomControls.ChangeDsButton();
            cbAgent = new CustomControls.DSComboDevices();
            unsafeDownloadToggle = new CustomControls.ToggleBtn();
            label1 = new Label();
            lSchema = new Label();
            tSchema = new TextBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // lusername
            // 
            lusername.AutoSize = true;
            lusername.Location = new Point(4, 149);
            lusername.Name = "lusername";
            lusername.Size = new Size(51, 13);
            lusername.TabIndex = 49;
            lusername.Text = "File Path:";
            // 
            // bCancel
            // 
            bCancel.Location = new Point(148, 291);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 23);
            bCancel.TabIndex = 4;
            bCancel.Text = "Back";
            bCancel.UseVisualStyleBackColor = true;
            bCancel.Click += bCancel_Click;
            // 
            // FilePath
            // 
            FilePath.Location = new Point(59, 146);
            FilePath.Name = "FilePath";
            FilePath.Size = new Size(292, 20);
            FilePath.TabIndex = 1;
            FilePath.TextChanged += FilePath_TextChanged;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(4, 180);
            label3.Name = "label3";
            label3.Size = new Size(45, 13);
            label3.TabIndex = 41;
            label3.Text = "Version:";
            label3.Visible = false;
            // 
            // FTitle
            // 
            FTitle.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FTitle.ForeColor = SystemColors.ControlText;
            FTitle.Image = Properties.Resources.Excel_24x24;
            FTitle.ImageAlign = ContentAlignment.MiddleLeft;
            FTitle.Location = new Point(82, 22);
            FTitle.Name = "FTitle";
            FTitle.Size = new Size(250, 29);
            FTitle.TabIndex = 40;
            FTitle.Text = "Microsoft Excel";
            FTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // bConnect
            // 
            bConnect.Location = new Point(311, 291);
            bConnect.Name = "bConnect";
            bConnect.Size = new Size(75, 23);
            bConnect.TabIndex = 3;
            bConnect.Text = "Connect";
            bConnect.UseVisualStyleBackColor = true;
            bConnect.Click += Connect_Click;
            // 
            // panel1
            // 
            panel1.BackColor = SystemColors.ControlLightLight;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Location = new Point(-4, 282);
            panel1.Name = "panel1";
            panel1.Size = new Size(408, 1);
            panel1.TabIndex = 45;
            // 
            // lResale
            // 
            lResale.AutoSize = true;
            lResale.Location = new Point(2, 314);
            lResale.Name = "lResale";
            lResale.Size = new Size(45, 13);
            lResale.TabIndex = 60;
            lResale.Text = "Resales";
            // 
            // Version
            // 
            Version.Items.AddRange(new object[] { "Microsoft Excel 97-2003 (.xls)", "Microsoft Excel 2007-2010 (.xls,.xlsx)", "Microsoft Excel 2010(.xls,.xlsx,.xlsm,.xlsb)" });
            Version.Location = new Point(59, 178);
            Version.Name = "Version";
            Version.Size = new Size(292, 21);
            Version.TabIndex = 2;
            Version.Visible = false;
            // 
            // Header
            // 
            Header.AutoSize = true;
            Header.Checked = true;
            Header.CheckState = CheckState.Checked;
            Header.Enabled = false;
            Header.Location = new Point(7, 206);
            Header.Name = "Header";
            Header.Size = new Size(157, 17);
            Header.TabIndex = 73;
            Header.Text = "First row has Column names";
            Header.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new Point(351, 145);
            button1.Name = "button1";
            button1.Size = new Size(35, 21);
            button1.TabIndex = 74;
            button1.Text = "...";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.Splash;
            pictureBox1.Location = new Point(-4, 65);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(408, 14);
            pictureBox1.TabIndex = 39;
            pictureBox1.TabStop = false;
            // 
            // BSkip
            // 
            BSkip.Location = new Point(148, 291);
            BSkip.Name = "BSkip";
            BSkip.Size = new Size(75, 23);
            BSkip.TabIndex = 75;
            BSkip.Text = "Skip";
            BSkip.UseVisualStyleBackColor = true;
            BSkip.Visible = false;
            BSkip.Click += BSkip_Click;
            // 
            // FTitle3
            // 
            FTitle3.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FTitle3.ForeColor = SystemColors.ControlText;
            FTitle3.Location = new Point(-2, -7);
            FTitle3.Name = "FTitle3";
            FTitle3.Size = new Size(406, 29);
            FTitle3.TabIndex = 78;
            FTitle3.Text = "ddd Microsoft Excel";
            FTitle3.TextAlign = ContentAlignment.MiddleCenter;
            FTitle3.Visible = false;
            // 
            // FTitle2
            // 
            FTitle2.AutoSize = true;
            FTitle2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            FTitle2.Location = new Point(4, 133);
            FTitle2.Name = "FTitle2";
            FTitle2.Size = new Size(94, 13);
            FTitle2.TabIndex = 77;
            FTitle2.Text = "Microsoft Excel";
            FTitle2.Visible = false;
            // 
            // bSave
            // 
            bSave.Location = new Point(229, 291);
            bSave.Name = "bSave";
            bSave.Size = new Size(75, 23);
            bSave.TabIndex = 79;
            bSave.Text = "Save";
            bSave.UseVisualStyleBackColor = true;
            bSave.Click += Save_Click;
            // 
            // chkSchema
            // 
            chkSchema.AutoSize = true;
            chkSchema.Location = new Point(339, 75);
            chkSchema.Name = "chkSchema";
            chkSchema.Size = new Size(65, 17);
            chkSchema.TabIndex = 96;
            chkSchema.Text = "Schema";
            chkSchema.UseVisualStyleBackColor = true;
            chkSchema.CheckedChanged += chkSchema_CheckedChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 8.25F);
            label2.Location = new Point(5, 76);
            label2.Name = "label2";
            label2.Size = new Size(32, 13);
            label2.TabIndex = 95;
            label2.Text = "Alias:";
            label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            tDNS.Font = new Font("Microsoft Sans Serif", 8.25F);
            tDNS.Location = new Point(87, 73);
            tDNS.Name = "tDNS";
            tDNS.Size = new Size(245, 20);
            tDNS.TabIndex = 94;
            tDNS.TextChanged += tDNS_TextChanged;
            // 
            // bhelp
            // 
            bhelp.FlatStyle = FlatStyle.Flat;
            bhelp.ForeColor = SystemColors.Control;
            bhelp.Image = Properties.Resources.misc_help;
            bhelp.Location = new Point(311, 7);
            bhelp.Name = "bhelp";
            bhelp.Size = new Size(27, 25);
            bhelp.TabIndex = 193;
            bhelp.UseVisualStyleBackColor = true;
            bhelp.Click += bhelp_Click;
            // 
            // changeDsButton1
            // 
            changeDsButton1.BackgroundImageLayout = ImageLayout.None;
            changeDsButton1.CurrentDatasourceType = DataSource_Type.EXCEL;
            changeDsButton1.Location = new Point(371, 9);
            changeDsButton1.Margin = new Padding(0);
            changeDsButton1.Name = "changeDsButton1";
            changeDsButton1.Size = new Size(23, 23);
            changeDsButton1.TabIndex = 194;
            // 
            // cbAgent
            // 
            cbAgent.AgentLabel = "Device:";
            cbAgent.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            cbAgent.ComboDeviceWidth = 85.42857F;
            cbAgent.HaveWTS = false;
            cbAgent.Location = new Point(8, 229);
            cbAgent.Margin = new Padding(6);
            cbAgent.Name = "cbAgent";
            cbAgent.SelectedText = "";
            cbAgent.SelectedValue = "-1";
            cbAgent.Size = new Size(394, 29);
            cbAgent.TabIndex = 196;
            // 
            // unsafeDownloadToggle
            // 
            unsafeDownloadToggle.HasChanged = false;
            unsafeDownloadToggle.IsParse = false;
            unsafeDownloadToggle.Location = new Point(138, 256);
            unsafeDownloadToggle.Margin = new Padding(2);
            unsafeDownloadToggle.Name = "unsafeDownloadToggle";
            unsafeDownloadToggle.Size = new Size(31, 20);
            unsafeDownloadToggle.TabIndex = 197;
            unsafeDownloadToggle.TooltipName = "Allow unsafe downloads";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(14, 260);
            label1.Margin = new Padding(2, 0, 2, 0);
            label1.Name = "label1";
            label1.Size = new Size(121, 13);
            label1.TabIndex = 198;
            label1.Text = "Allow unsafe downloads";
            // 
            // lSchema
            // 
            lSchema.AutoSize = true;
            lSchema.Font = new Font("Microsoft Sans Serif", 8.25F);
            lSchema.Location = new Point(5, 103);
            lSchema.Name = "lSchema";
            lSchema.Size = new Size(80, 13);
            lSchema.TabIndex = 205;
            lSchema.Text = "Schema Name:";
            lSchema.TextAlign = ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            tSchema.Font = new Font("Microsoft Sans Serif", 8.25F);
            tSchema.Location = new Point(87, 99);
            tSchema.Name = "tSchema";
            tSchema.Size = new Size(245, 20);
            tSchema.TabIndex = 204;
            // 
            // CTDataSExcel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(401, 342);
            Controls.Add(lSchema);
            Controls.Add(tSchema);
            Controls.Add(label1);
            Controls.Add(unsafeDownloadToggle);
            Controls.Add(cbAgent);
            Controls.Add(changeDsButton1);
            Controls.Add(bhelp);
            Controls.Add(bCancel);
            Controls.Add(chkSchema);
            Controls.Add(label2);
            Controls.Add(tDNS);
            Controls.Add(bSave);
            Controls.Add(FTitle3);
            Controls.Add(FTitle2);
            Controls.Add(BSkip);
            Controls.Add(button1);
            Controls.Add(Header);
            Controls.Add(Version);
            Controls.Add(bConnect);
            Controls.Add(lResale);
            Controls.Add(lusername);
            Controls.Add(FilePath);
            Controls.Add(label3);
            Controls.Add(FTitle);
            Controls.Add(pictureBox1);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "CTDataSExcel";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "PelvoTor ETL Plus - Datasource - MS Excel";
            Load += DataExcel_Load_1;
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
