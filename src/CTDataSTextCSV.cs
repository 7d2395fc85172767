/*
 * Lets the user edit one CSV or text-file data source and store it in the metadata database. The
 * constructor picks a cached DSDatasource from Default.dicDataSource and the Load handler copies
 * its values into the controls. Save and Connect both run Save, which checks the alias, builds a
 * connection string and calls SaveDsToCsv. SaveDsToCsv runs one SQL batch that inserts or updates
 * the row and then adds or edits the matching cache entry. Several static Default fields
 * (ConfigNavgate, changeDataSource, gAppFlagLockAtivate, dataSourceToChange) are read or reset
 * here and tell the calling screens which way to go next.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using EvveRo.CustomControls;

namespace EvveRo
{
    public partial class CTDataSTextCSV : Form
    {
        /// <summary>
        /// The cached record this form reads from and writes to; after a first insert it is
        /// replaced by the new object added to the dictionary.
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        public CTDataSTextCSV()
        {
            InitializeComponent();
            // Entry 0 stands for an unsaved source: its key 0 makes the SQL batch insert, and
            // FilePath_TextChanged derives an alias only while the key is 0.
            currDataSource = Default.dicDataSource[0];
        }

        public CTDataSTextCSV(int dsKey)
        {
            InitializeComponent();

            currDataSource = Default.dicDataSource[dsKey];
            // Only this constructor seeds the toggle from the stored flag; the parameterless one
            // keeps the IsParse value the designer set, which is false.
            unsafeDownloadToggle.IsParse = currDataSource.vDataSource_AllowUnsafeDownload;
        }

        #region Populate db
        /// <summary>
        /// Populate the db by using the parameters
        /// </summary>
        private int SaveDsToCsv(string sDataSource_ConnectionStrings, string sDWCommit_DsSourceName)
        {
            // 0 is the failure result; Save_Click and Connect_Click treat any 0 as not saved and
            // keep the form open.
            int vDataSource_Key = 0;
            // A non-empty block message stops the save before any database call; the message is
            // logged and 0 is returned.
            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return vDataSource_Key;
            }
            // When unchecked, the schema is null, stored as a database null.
            string sSchema = (checkBox1.Checked) ? sDWCommit_DsSourceName : null;

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName,
               "", Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

            // The batch stamps the session and entity rows, then looks for an enabled DataSource
            // row with the given key. @DS_Key stays 0 when none matches, for key 0 or for a
            // disabled row, so a new row with TypeID 4 is inserted and SCOPE_IDENTITY is returned.
            // Otherwise that row is updated and its own key is returned.
            string gAppQryMD_CollLogin = @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE RunID = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @Page_Source_EditingUser, UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key; 
                    SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO [DataSource]
                        ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[CsvFilePath],[CsvFileHeader],[CsvFlatFile], [CsvFileType], [CsvFileDelimiter], [Schema],CreatedAt,
								UpdatedAt, DeviceFullName, AgentDevice_Key,TagIn, [AllowUnsafeDownload],[LineOwnerID]) 
                            VALUES(@Entity_Key, 'CSV', 4 , 1, @DsSourceName,@CsvFilePath,@CsvFileHeader,@CsvFlatFile,@CsvFileType,@CsvFileDelimiter,@sSchema,getdate(),
								getdate(), @DeviceName, @AgentKey,1, @AllowUnsafeDownload,@OwnerId)
                        SELECT SCOPE_IDENTITY() AS DataSource_key
                    end
                    else
                    Begin
                        UPDATE [DataSource]   
                            SET
                            [Entity_Key] = @Entity_Key, TypeDesc = 'CSV', [TypeID] = 4 ,[Enabled] = 1 ,[Name] = @DsSourceName,
                            [CsvFilePath] = @CsvFilePath ,[CsvFileHeader] = @CsvFileHeader,[CsvFlatFile] = @CsvFlatFile, [CsvFileType] = @CsvFileType, 
							[CsvFileDelimiter] = @CsvFileDelimiter, [Schema] = @sSchema,UpdatedAt = getdate(), DeviceFullName = @DeviceName, 
							AgentDevice_Key = @AgentKey, AllowUnsafeDownload = @AllowUnsafeDownload ,[LineOwnerID] = @OwnerId
						WHERE [DataSource_key] = @vDataSource_Key ;
                        SELECT @DS_Key AS DataSource_key
                    end";

            // The agent combo holds keys as strings (designer default "-1"); a value that is not
            // numeric throws here, and Save's catch turns that into a message and a 0 result.
            int dsAgentKey = Int32.Parse(cbAgent.SelectedValue.ToString());
            // An empty entity key is sent as -1, a null schema as DBNull, and a null owner id as
            // an empty string through the "" concatenation. CsvFileType is the combo index: 0
            // Delimited, 1 Fixed, 2 the tab entry.
            SqlParameter[] param =
            {
                new SqlParameter("@RunID", SqlDbType.VarChar, 50) {Value = DSConstantArea.EnvrmProcessID},
                new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int) {Value = Default.vUser_Key},
                new SqlParameter("@vDataSource_Key", SqlDbType.Int) {Value = currDataSource.vDataSource_Key},
                new SqlParameter("@Entity_Key", SqlDbType.Int) {Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key)? "-1": Default.vEntity_Key)},
                new SqlParameter("@CsvFilePath", SqlDbType.VarChar) {Value = FilePath.Text.Trim()},
                new SqlParameter("@DsSourceName", SqlDbType.VarChar) {Value = sDWCommit_DsSourceName},
                new SqlParameter("@CsvFileHeader", SqlDbType.Int) {Value = Header.Checked ? 1 : 0},
                new SqlParameter("@CsvFlatFile", SqlDbType.Int) {Value = chkFlatFile.Checked ? 1 : 0},
                new SqlParameter("@CsvFileType", SqlDbType.Int) {Value = Format.SelectedIndex},
                new SqlParameter("@sSchema", SqlDbType.VarChar) {Value = sSchema ?? (object) DBNull.Value},
                new SqlParameter("@CsvFileDelimiter", SqlDbType.VarChar) {Value = CDelimited.Text},
                new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) {Value = DSUtil.DSAgentFullName(dsAgentKey)},
                new SqlParameter("@AgentKey", SqlDbType.Int) {Value = dsAgentKey},
                new SqlParameter("@AllowUnsafeDownload", SqlDbType.Bit) {Value = unsafeDownloadToggle.IsParse ? 1 : 0},
                new SqlParameter("@OwnerId", SqlDbType.VarChar) {Value = "" + DSConstantArea.OwnerId}
            };

            // ExecuteScalar returns the first column of the first row, which is the key selected
            // at the end of whichever branch ran.
            vDataSource_Key = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(gAppQryMD_CollLogin, param));

            if (vDataSource_Key != 0)
            {
                // A key missing from the cache gets a new entry built from the controls, and that
                // entry becomes currDataSource; a key already present is edited in place.
                if (!Default.dicDataSource.ContainsKey(vDataSource_Key))
                {
                    DSDatasource newDs = new DSDatasource
                    {
                        vDataSource_TypeID = 4,
                        vDataSource_CsvFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_CsvFileHeader = Header.Checked ? 1 : 0,
                        vDataSource_CsvFlatFile = chkFlatFile.Checked ? 1 : 0,
                        vDataSource_CsvFileType = Format.SelectedIndex,
                        vDataSource_CsvFileDelimiter = CDelimited.Text.ToString(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = vDataSource_Key,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse
                };
                    Default.dicDataSource.Add(vDataSource_Key, newDs);
                    currDataSource = newDs;
                }
                else
                {
                        // The edit is keyed by currDataSource's key, which on the update path
                        // equals the returned key; it also clears Out_Schema, which the insert
                        // branch never sets.
                        DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, new DSToolkit.DSDatasourceActionResult(delegate (DSDatasource dtsAux)
                                {
                                    dtsAux.vDataSource_CsvFilePath = FilePath.Text.ToString().Trim();
                                    dtsAux.vDataSource_CsvFileHeader = Header.Checked ? 1 : 0;
                                    dtsAux.vDataSource_CsvFlatFile = chkFlatFile.Checked ? 1 : 0;
                                    dtsAux.vDataSource_CsvFileType = Format.SelectedIndex;
                                    dtsAux.vDataSource_CsvFileDelimiter = CDelimited.Text.ToString();
                                    dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                                    dtsAux.vDataSource_TypeID = 4;
                                    dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                                    dtsAux.vDataSource_Schema = sSchema;
                                    dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                                    dtsAux.vDataSource_Out_Schema = string.Empty;
                                    dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                                    dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                                    dtsAux.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
                                }));
                }
                // These stamps run after either cache branch, but only when the database returned
                // a key.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return vDataSource_Key;
            }
            else
            {
                // Reached when the batch returned 0; the method then falls through and returns 0.
                MessageBox.Show("The connection failed. Please check the credentials", (Text).ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return 0;
        }

        #endregion

        #region Events

        /// <summary>
        /// Back saves nothing; if another screen left a data source pending to change, the current
        /// values are copied into it without its key and the pending reference is cleared.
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
        /// The lock flag is off while the controls are filled and is turned back on as the last
        /// step, so code that checks it during population sees it as off.
        /// </summary>
        private void DataText_Load_1(object sender, EventArgs e)
        {
            Default.gAppFlagLockAtivate = false;

            // The agent combo is selected by the string form of the stored key.
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            FilePath.Text = currDataSource.vDataSource_CsvFilePath.ToString().Trim();

            // The checkbox is read from currDataSource first, and the cached header flag is then
            // set from the checkbox.
            Header.Checked = currDataSource.vDataSource_CsvFileHeader == 1;
            // This writes to the cache entry at once, before any save, so it stays changed even if
            // the user then goes Back.
            DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, new DSToolkit.DSDatasourceActionResult(delegate (DSDatasource dtsAux)
            {
                dtsAux.vDataSource_CsvFileHeader = Header.Checked ? 1 : 0;
            }));

            chkFlatFile.Checked = currDataSource.vDataSource_CsvFlatFile == 1;

            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();

            // In multi-tenant mode the schema box is disabled and keeps its designer state,
            // unchecked, so SaveDsToCsv stores a null schema.
            checkBox1.Enabled = !DSDataWarehouse.MultiTenant;
            if (checkBox1.Enabled)
            {
                try
                {
                    checkBox1.Checked = !String.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    checkBox1.Checked = false;
                }
            }

            // DropDownList limits the combo to its three items. Setting SelectedIndex in code does
            // not raise SelectionChangeCommitted, so the delimiter controls keep their designer
            // state here.
            Format.DropDownStyle = ComboBoxStyle.DropDownList;
            CDelimited.Refresh();
            Format.SelectedIndex = currDataSource.vDataSource_CsvFileType;
            CDelimited.Text = currDataSource.vDataSource_CsvFileDelimiter.ToString().Trim();

            // The footnote shown in the bottom-left label.
            lResale.Text = (Default.sInterface_footnote).ToString().Trim();

            // In install configuration mode Skip takes Connect's place and Save takes Back's
            // place, Back and Connect end up hidden, and the large title is swapped for the two
            // alternate titles.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bSave.Visible = true;
                bConnect.Visible = true;
                BSkip.Visible = true;

                BSkip.Location = bConnect.Location;
                bSave.Location = bCancel.Location;
                bConnect.Location = bConnect.Location;

                bCancel.Visible = false;
                bConnect.Visible = false;
                bCancel.Visible = false;
                FTitle.Visible = false;

                FTitle2.Visible = true;
                FTitle3.Visible = true;

                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }



            // The change-source button is shown only for a saved source (non-zero key) and only
            // when no change request is pending; the request and navigation flags are then reset
            // so they are not reused by the next form.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource >= 0 ? false : (currDataSource.vDataSource_Key != 0);
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// A folder, not a file, is chosen; the dialog starts at the current path when there is
        /// one.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description =
                    @"Select the folder " +
                    @"containing the text files " +
                    @"according to the selected configuration." +
                    DSConstantArea.gAppCstLineSkip + "Text Files (*.csv, *.txt)";

                if (!string.IsNullOrEmpty(FilePath.Text.ToString()) )
                {
                    fbd.SelectedPath = FilePath.Text.ToString();
                }

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = fbd.SelectedPath;
                }
                else
                {
                    //The dialog if cancelled.
                    FilePath.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only index 0, Delimited, lets the user edit the delimiter; Fixed and the tab entry
        /// disable it and keep whatever delimiter text is already there.
        /// </summary>
        private void Format_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (Format.SelectedIndex == 0)
            {
                CDelimited.Enabled = true;
                TDelimited.Enabled = true;
            }
            else
            {
                CDelimited.Enabled = false;
                TDelimited.Enabled = false;
            }
        }

        /// <summary>
        /// Skip moves navigation to step 2 and closes without saving.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            Close();
        }
        /// <summary>
        /// The source is connected only after a successful save, using the key the save returned; a
        /// 0 key leaves the form open.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            if (ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                int dsKey = Save();
                if (dsKey != 0)
                {
                    DSDatasource.Connect(dsKey);
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// Same flow as Connect_Click without the connect call.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            if (ValidateChildren())
            {
                Default.ConfigNavgate = 2;
                if (Save() != 0)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// The toggle value is copied into currDataSource before the alias check, so the cache
        /// holds it even if that check fails.
        /// </summary>
        private int Save()
        {
            int vDsCsvKey = 0;
            currDataSource.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;

            Default.ConfigNavgate = 2;
            // When the alias check fails, DialogResult None keeps the form open and 0 is returned.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                DialogResult = DialogResult.None;
                return vDsCsvKey;
            }

            string sDataSource_Name = tDNS.Text.Trim();
            // Encoded spaces in the path are turned back into spaces before it is cleaned, and the
            // header setting is passed as "Yes" or "No".
            string sDataSource_ConnectionStrings = Default.DSCSVChecking(Default.GetSafePath(FilePath.Text.ToString().Trim().Replace("%20", " ")), (Header.Checked ? "Yes" : "No"));

            // Any exception from SaveDsToCsv, including agent parsing and database errors, becomes
            // a warning and a 0 result; the two flags below are reset whenever no exception
            // occurs, even if 0 was returned.
            try
            {
                vDsCsvKey = SaveDsToCsv(sDataSource_ConnectionStrings, sDataSource_Name);
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex2)
            {
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex2.Message, (Text).ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            return vDsCsvKey;
        }


        /// <summary>
        /// For unsaved sources the alias follows the path: one trailing slash or backslash is
        /// dropped, the last segment is kept, the part from the last dot is cut, and the text after
        /// any remaining last dot is kept. Example: "C:\data\sales.csv" gives "sales.csv", then
        /// "sales".
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");

                if (tDNS.Text.Trim().EndsWith(@"/")) { tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1); }
                if (tDNS.Text.Trim().Contains(@"/")) { tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(@"/") + 1); }

                if (tDNS.Text.Trim().EndsWith(@"\")) { tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1); }
                if (tDNS.Text.Trim().Contains(@"\")) { tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(@"\") + 1); }

                if (tDNS.Text.Trim().Contains(@".")) { tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf(@".")); }
                if (tDNS.Text.Trim().Contains(@".")) { tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(@".") + 1); }
            }
        }

        /// <summary>
        /// Opens the help page through a new process.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("https://kb.example/help/etl-for-csv-and-text-files")
            };
            process.Start();
        }

        /// <summary>
        /// The check compares the whole alias, upper-cased, with the reserved name; while they
        /// match, Save and Connect stay disabled.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + @" Alias is a reserved word, please choice another one.", @"Info", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        /// <summary>
        /// With no argument both buttons are disabled.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }
        #endregion


    }
}
