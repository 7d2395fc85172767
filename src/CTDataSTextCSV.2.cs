/*
 * Edits one CSV/text-file data source, taken from the shared EvveRo.Default.dicDataSource cache,
 * and saves it to the metadata database. On load, the stored model fills the controls. Save and
 * Connect both go through CTBase.ExecuteSaveRoutine with Save as one of its callbacks. Save checks
 * the alias and builds a connection string from the folder path, then SaveDsToCsv runs one SQL
 * batch that inserts or updates the DataSource row and returns its key. That key then either adds
 * a new model to the cache or edits the cached one in place. Several EvveRo.Default flags, such as
 * ConfigNavgate and changeDataSource, are read or reset here for other screens.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public partial class CTDataSTextCSV : Form
    {
        /// <summary>
        /// Model being edited. It starts as the cache entry chosen by the constructor, and
        /// SaveDsToCsv replaces it when an insert returns a key not yet in the cache.
        /// </summary>
        public DSC.Model.DSDatasource currDataSource { get; set; }

        public CTDataSTextCSV()
        {
            InitializeComponent();
            // Uses the cache entry under key 0. Unlike the keyed constructor, it leaves the
            // unsafe-download toggle at its designer default.
            currDataSource = EvveRo.Default.dicDataSource[0];
        }

        public CTDataSTextCSV(int dsKey)
        {
            InitializeComponent();

            currDataSource = EvveRo.Default.dicDataSource[dsKey];

            unsafeDownloadToggle.IsParse = currDataSource.vDataSource_AllowUnsafeDownload;
        }

        /// <summary>
        /// The flag is cleared here and set again at the end, so everything below runs with it off.
        /// The order matters: setting FilePath fires FilePath_TextChanged, which for key 0 derives
        /// an alias from the path, and tDNS is then overwritten at 486 with the stored name.
        /// </summary>
        private void DataText_Load_1(object sender, EventArgs e)
        {
            EvveRo.Default.gAppFlagLockAtivate = false;

            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            FilePath.Text = currDataSource.vDataSource_CsvFilePath.ToString().Trim();

            this.chkFlatFile.Checked = currDataSource.vDataSource_CsvFlatFile == 1 ? true : false;
            this.Header.Checked = currDataSource.vDataSource_CsvFileHeader == 1 ? true : false;
            tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();

            // In multi-tenant mode the schema box stays disabled and unchecked, so tSchema also
            // stays disabled.
            chkSchema.Enabled = !DSC.DSDataWarehouse.MultiTenant;
            if (chkSchema.Enabled)
            {
                try
                {
                    chkSchema.Checked = (string.IsNullOrEmpty(currDataSource.vDataSource_Schema)) ? false : true;
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;
                }
            }

            Format.DropDownStyle = ComboBoxStyle.DropDownList;

            CDelimited.Refresh();

            // The stored file type is used directly as the list index: 0 Delimited, 1 Fixed, 2 the
            // tab entry. Setting SelectedIndex in code does not raise SelectionChangeCommitted, so
            // the delimiter controls keep their designer enabled state.
            Format.SelectedIndex = currDataSource.vDataSource_CsvFileType;

            CDelimited.Text = currDataSource.vDataSource_CsvFileDelimiter.ToString().Trim();

            lResale.Text = EvveRo.Default.sInterface_footnote.ToString().Trim();

            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;

            tSchema.Text = currDataSource.vDataSource_Schema?.ToString().Trim() ?? string.Empty;

            // In install/config mode Skip takes Connect's place and Save takes Back's place. The
            // large title is swapped for FTitle2 and FTitle3.
            if (EvveRo.Default.gAppFlagInstall_Config_Mode)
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
                FTitle3.Text = string.Format("Connect to your {0}", EvveRo.Default.vEntity_SourceSystem);
                FTitle3.Location = new Point(0, 22);
            }

            this.changeDsButton1.RemoveCurrentDSoption();
            // Change-datasource button is shown only for an existing source (key not 0), and only
            // when no change is pending (changeDataSource below 0). The shared values are then
            // reset for the next screen.
            this.changeDsButton1.Visible = (EvveRo.Default.changeDataSource < 0) && (currDataSource.vDataSource_Key != 0);
            EvveRo.Default.changeDataSource = -1;
            EvveRo.Default.ConfigNavgate = 0;

            EvveRo.Default.gAppFlagLockAtivate = true;
        }

        /// <summary>
        /// Lets the user pick a folder, not a file. It starts from the current path when one is
        /// set. Cancelling the dialog clears the path instead of keeping the old value.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Select the folder containing the text files according to the selected configuration." + EvveRo.RENBELIX.DSConstantArea.gAppCstLineSkip + "Text Files (*.csv, *.txt)";
                if (string.IsNullOrEmpty(FilePath.Text.ToString()) == false)
                {
                    fbd.SelectedPath = FilePath.Text.ToString();
                }

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    FilePath.Text = fbd.SelectedPath;
                }
                else
                {
                    FilePath.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Delimiter entry is enabled only for index 0 (Delimited). Fixed and the tab format do not
        /// use a user-typed delimiter.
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
        /// ConfigNavgate 2 is also what a Save sets, so skipping closes the form with the same
        /// navigation value as saving.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            EvveRo.Default.ConfigNavgate = 2;
            Close();
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // Passes a Connect call for the current key plus Save as a callback. Save_Click passes
            // an empty action in the first slot.
            CTBase.ExecuteSaveRoutine(this, () => DSC.Model.DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor), () => this.Save());
        }

        private void Save_Click(object sender, EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this, () => { }, () => this.Save());
        }

        /// <summary>
        /// Returns the saved DataSource key, or 0 when validation fails, the path check throws, or
        /// SaveDsToCsv rejects the save. Note that ConfigNavgate is set to 2 before validation, so
        /// it keeps that value even on a refused save.
        /// </summary>
        private int Save()
        {
            int ret_val = 0;

            currDataSource.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
            EvveRo.Default.ConfigNavgate = 2;
            // On refusal, DialogResult None keeps the form open. The method then returns 0 without
            // touching the database.
            if (CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource) == false)
            {
                DialogResult = DialogResult.None;
                return ret_val;
            }

            // "%20" is turned into a space only for the path check. The path written by
            // SaveDsToCsv is the trimmed text as typed.
            var l_Dns = tDNS.Text.Trim();
            try
            {
                // An empty or invalid path throws here and is refused with the message below.
                var connStr = EvveRo.Default.DSCSVChecking(
                    EvveRo.Default.GetSafePath(FilePath.Text.ToString().Trim().Replace("%20", " ")),
                    (Header.Checked ? "Yes" : "No"));
                // Exceptions from SaveDsToCsv also land in the catch below, for example a
                // non-numeric agent value in int.Parse. In that case ret_val stays 0.
                ret_val = this.SaveDsToCsv(connStr, 
                    l_Dns);

                // These shared flags are reset only after SaveDsToCsv returns without throwing,
                // whatever key it returned.
                EvveRo.Default.ConfirmReturn = false;
                EvveRo.Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR : 0413.{0}] - The CSV/Text connection failed. Please check the credentials: ", DSToolkitBase.LineNumber()) +
                    DSC.DSConstantArea.gAppCstLineSkip + ex.Message
                    , Text.ToString(), MessageBoxButtons.OK
                    , MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return ret_val;
        }

        /// <summary>
        /// Save LineConfgig parameter and logs system activities
        /// </summary>
        private int SaveDsToCsv(
            string sDataSource_ConnectionStrings,
            string sDWCommit_DsSourceName)
        {
            int ret_val = 0;

            // While the watchdog block message is set, the save is logged as refused and 0 is
            // returned. This happens before any database work.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                EvveRo.Default.DSUtilLog(
                 "These changes cannot be saved because, " +
                 DSInstanceControl.WatchDog_Notify, "",
                 DSConstantArea.ETLExecutableName, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return ret_val;
            }

            // An unchecked schema box saves NULL rather than an empty string, and the cached model
            // gets null too.
            string sSchema = (chkSchema.Checked == true) ? tSchema.Text : null;

            Default.DSUtilLog(
                                DSSecurity.User_UserName + ",Source saved: " +
                                sDWCommit_DsSourceName + " - " +
                                DSTimers.GALVAZAActivateName
                                , "", DSConstantArea.ETLExecutableName, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

            // @DS_Key starts at 0 and is replaced only by an enabled row with the given key. So
            // key 0, an unknown key, or a disabled row all lead to an INSERT that returns
            // SCOPE_IDENTITY. An enabled match is updated and its own key is returned. Both
            // branches first stamp the session and entity update times.
            string vForm_SaveConfig = @"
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
								                                                                                getdate(), @DeviceName, @AgentKey,1, @AllowUnsafeDownload,@LineOwnerID)
                        SELECT SCOPE_IDENTITY() AS DataSource_key
                    end
                    else
                    Begin
                        UPDATE [DataSource]   
                            SET
                            [Entity_Key] = @Entity_Key, TypeDesc = 'CSV', [TypeID] = 4 ,[Enabled] = 1 ,[Name] = @DsSourceName,
                            [CsvFilePath] = @CsvFilePath ,[CsvFileHeader] = @CsvFileHeader,[CsvFlatFile] = @CsvFlatFile, [CsvFileType] = @CsvFileType, 
							                                                            [CsvFileDelimiter] = @CsvFileDelimiter, [Schema] = @sSchema,UpdatedAt = getdate(), DeviceFullName = @DeviceName, 
							                                                            AgentDevice_Key = @AgentKey, AllowUnsafeDownload = @AllowUnsafeDownload ,[LineOwnerID] = @LineOwnerID
						                            WHERE [DataSource_key] = @vDataSource_Key ;
                        SELECT @DS_Key AS DataSource_key
                    end";

            // Designer default for the agent combo is "-1". A value that is not numeric throws
            // here and is reported by Save's catch.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());

            SqlParameter[] cmdParms = new SqlParameter[15];
            cmdParms[0] = new SqlParameter("@RunID", System.Data.SqlDbType.VarChar, 50) { Value = DSConstantArea.EnvrmProcessID };
            cmdParms[1] = new SqlParameter("@Page_Source_EditingUser", System.Data.SqlDbType.Int) { Value = Default.vUser_Key };

            cmdParms[2] = new SqlParameter("@vDataSource_Key", System.Data.SqlDbType.Int) { Value = currDataSource.vDataSource_Key };
            // An empty entity key is sent as -1 instead of failing the parse.
            cmdParms[3] = new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int)
            {
                Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : EvveRo.Default.vEntity_Key)
            };
            cmdParms[4] = new SqlParameter("@CsvFilePath", System.Data.SqlDbType.VarChar) { Value = FilePath.Text.Trim() };
            cmdParms[5] = new SqlParameter("@DsSourceName", System.Data.SqlDbType.VarChar) { Value = sDWCommit_DsSourceName };

            cmdParms[6] = new SqlParameter("@CsvFileHeader", System.Data.SqlDbType.Int) { Value = Header.Checked ? 1 : 0 };
            cmdParms[7] = new SqlParameter("@CsvFlatFile", System.Data.SqlDbType.Int) { Value = chkFlatFile.Checked ? 1 : 0 };
            cmdParms[8] = new SqlParameter("@CsvFileType", System.Data.SqlDbType.Int) { Value = Format.SelectedIndex };
            // Written as DBNull when the schema box is unchecked, so the column becomes NULL.
            cmdParms[9] = new SqlParameter("@sSchema", System.Data.SqlDbType.VarChar) { Value = sSchema == null ? (object)DBNull.Value : sSchema };

            cmdParms[10] = new SqlParameter("@CsvFileDelimiter", System.Data.SqlDbType.VarChar) { Value = CDelimited.Text };
            cmdParms[11] = new SqlParameter("@DeviceName", System.Data.SqlDbType.VarChar, 200) { Value = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey) };
            cmdParms[12] = new SqlParameter("@AgentKey", System.Data.SqlDbType.Int) { Value = dsAgentKey };
            cmdParms[13] = new SqlParameter("@AllowUnsafeDownload", System.Data.SqlDbType.Bit) { Value = unsafeDownloadToggle.IsParse ? 1 : 0 };
            cmdParms[14] = new SqlParameter("@LineOwnerID", System.Data.SqlDbType.VarChar) { Value = Convert.ToString(DSC.DSConstantArea.OwnerId) ?? string.Empty };

            // The batch's last SELECT gives the DataSource key. A returned 0 falls through to the
            // error message at 758.
            ret_val = Convert.ToInt32(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(vForm_SaveConfig,  cmdParms));

            if (ret_val != 0)
            {
                // A key missing from the cache means a new row, so a fresh model is added and
                // becomes currDataSource. This lets a later save from this form take the UPDATE
                // path.
                if (EvveRo.Default.dicDataSource.ContainsKey(ret_val) == false)
                {
                    var newDataSource = new DSC.Model.DSDatasource
                    {
                        vDataSource_TypeID = (int)DataSource_Type.CSV,
                        vDataSource_CsvFilePath = FilePath.Text.ToString().Trim(),
                        vDataSource_CsvFileHeader = Header.Checked ? 1 : 0,
                        vDataSource_CsvFlatFile = chkFlatFile.Checked ? 1 : 0,
                        vDataSource_CsvFileType = Format.SelectedIndex,
                        vDataSource_CsvFileDelimiter = CDelimited.Text.ToString(),
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = ret_val,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse
                    };
                    EvveRo.Default.dicDataSource.Add(ret_val, newDataSource);
                    this.currDataSource = newDataSource;
                }
                else
                {
                    // Updates the cached entry in place under the current key, which equals
                    // ret_val in the UPDATE branch. Only this branch clears the output schema.
                    DSC.Model.DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key,
                        dtsAux =>
                        {
                            dtsAux.vDataSource_CsvFilePath = FilePath.Text.ToString().Trim();
                            dtsAux.vDataSource_CsvFileHeader = Header.Checked ? 1 : 0;
                            dtsAux.vDataSource_CsvFlatFile = chkFlatFile.Checked ? 1 : 0;
                            dtsAux.vDataSource_CsvFileType = Format.SelectedIndex;
                            dtsAux.vDataSource_CsvFileDelimiter = CDelimited.Text.ToString();
                            dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                            dtsAux.vDataSource_TypeID = (int)DataSource_Type.CSV;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Out_Schema = string.Empty;
                            dtsAux.vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                            dtsAux.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
                        });
                }
                // Both cache branches then refresh the updated-at marker and the agent's
                // last-assign date.
                CTBase.SetUpdatedAt_byDSource();
                DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return ret_val;
            }

            MessageBox.Show(string.Format("[DS ERROR : 0413.{0}] - The CSV/Text connection failed. Please check the credentials", DSToolkitBase.LineNumber()), Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            return 0;
        }

        /// <summary>
        /// If another screen left a data source pending in dataSourceToChange, CopyNoPK is called
        /// on it with currDataSource. The pending reference is then cleared before closing.
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e)
        {
            if (EvveRo.Default.dataSourceToChange != null)
            {
                EvveRo.Default.dataSourceToChange.CopyNoPK(currDataSource);
                EvveRo.Default.dataSourceToChange = null;
            }
            Close();
        }

        /// <summary>
        /// Only a new source (key 0) gets an alias from the path. Each step trims one part off.
        /// Example "C:\data\sales.v2.csv": the backslash step gives "sales.v2.csv", the first dot
        /// step gives "sales.v2", and the second dot step gives "v2".
        /// </summary>
        private void FilePath_TextChanged(object sender, EventArgs e)
        {
            if (currDataSource.vDataSource_Key == 0)
            {
                tDNS.Text = FilePath.Text.Trim().ToString().Trim().Replace("%20", " ");
                // Trailing "/" and "\" are removed before taking the last segment. Without that,
                // "C:\data\" would yield an empty alias.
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
        /// Opens the help page through the shell by starting a process on its address.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var GoTo = new System.Diagnostics.Process
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo("https://kb.pelvotor.com/ds/etl-for-csv-and-text-files")
            };
            GoTo.Start();
        }

        /// <summary>
        /// Runs on every change, including the ones made while loading. The text is upper-cased,
        /// but the reserved name is compared as stored. A match shows a message and disables Save
        /// and Connect until the text changes again.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tDNS.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(string.Format("{0} Alias is a reserved word, please choice another one.", DSConstantArea.EnvrmDSDWNam), "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        /// <summary>
        /// Checking the box with an empty schema copies the current alias into it. Unchecking
        /// always clears the schema text, so a saved schema needs the box checked.
        /// </summary>
        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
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
    }
}
