/*
 * Edits one Google Sheets data source held in currDataSource, shared with the rest of the program
 * through the static Default.dicDataSource map. DataS_Load fills the controls from the stored
 * record, splitting the saved spreadsheet value on '|' into the ID box and the optional target
 * box. Save and Connect both pass Save to CTBase.ExecuteSaveRoutine, and Connect also passes an
 * action that connects by the current key. Save writes one SQL batch that inserts or updates the
 * DataSource row and returns its key, then brings the matching in-memory DSDatasource in line with
 * the form. In install-config mode the load step swaps Save and Back for Connect and Skip.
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
using System.Drawing;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class CTDataSGSheet : Form
    {
        /// <summary>
        /// Grey placeholder text for the spreadsheet ID box; the Enter and Leave handlers compare
        /// against this exact string.
        /// </summary>
        private static readonly string defaultSearchText = "The ranges to retrieve ftom Spreadsheet";
        public DSDatasource currDataSource { get; set; }

        public CTDataSGSheet()
        {
            InitializeComponent();
            // Works on the entry stored under key 0; the SQL in SaveDsGSheet finds no enabled row
            // with key 0, so saving from here inserts a new row.
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataSGSheet(int dsKey)
        {
            InitializeComponent();
            // Edits the entry stored under dsKey, which must already be in Default.dicDataSource.
            this.currDataSource = Default.dicDataSource[dsKey];
        }


        public bool Inserting { get; set; }
        /// <summary>
        /// Puts the placeholder back in grey.
        /// </summary>
        private void SetSearchBoxToOriginalState()
        {
            tSSheetId.ForeColor = System.Drawing.Color.DarkGray;
            tSSheetId.Text = CTDataSGSheet.defaultSearchText;
        }

        private void txtSearchBox_Enter(object sender, EventArgs e)
        {
            // Clears the box only when it still shows the placeholder, so a typed ID survives
            // re-entering the field.
            if (tSSheetId.Text == CTDataSGSheet.defaultSearchText) tSSheetId.Text = string.Empty;
            tSSheetId.ForeColor = System.Drawing.Color.Black;
        }

        private void txtSearchBox_Leave(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty and brings the placeholder back.
            if (tSSheetId.Text.Trim() == "")
            {
                SetSearchBoxToOriginalState();
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                // Passes the form's data source to CopyNoPK on the pending dataSourceToChange,
                // then clears it so no later form sees a pending change.
                Default.dataSourceToChange.CopyNoPK(currDataSource);
                Default.dataSourceToChange = null;
            }
            this.Close();
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // The lock flag stays false while the controls are filled and is set back to true as
            // the last step of load.
            Default.gAppFlagLockAtivate = false;
            // The combo takes its value as a string, matching the designer's "-1" default.
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            // In multi-tenant warehouses the checkbox stays disabled and unchecked, so no schema
            // is saved.
            chkSchema.Enabled = !DSC.DSDataWarehouse.MultiTenant;
            if (chkSchema.Enabled)
            {
                try { chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema); }
                catch (Exception) { chkSchema.Checked = false; }
            }
            if (currDataSource != null && currDataSource.vDataSource_Key > 0)
            {
                // A stored value of "abc|Sheet1!A1:C9" gives ID "abc" and target "Sheet1!A1:C9"; a
                // value without '|' leaves the target box empty.
                var insertCmd = currDataSource.vDataSource_GSpredsheetID.ToString().Trim().Split('|');
                tSSheetId.Text = insertCmd[0];
                if (insertCmd.Length > 1)
                {
                    tPort.Text = insertCmd[1];
                }
                this.tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
            }
            tSchema.Enabled = lSchema.Enabled= chkSchema.Checked;
            // Setting Checked earlier can fire chkSchema_CheckedChanged and copy the alias into
            // tSchema; this line overwrites that with the stored schema or an empty string.
            tSchema.Text = currDataSource.vDataSource_Schema?.ToString().Trim() ?? string.Empty;
            lResale.Text = Default.sInterface_footnote.ToString().Trim();
            
            // Install mode shows Connect and Skip, moves Skip into Save's place, hides Save, Back
            // and the normal title, and shows a title naming the source system.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bConnect.Visible = true;
                BSkip.Visible = true;
                BSkip.Location = this.bSave.Location;
                bSave.Visible = bCancel.Visible = FTitle.Visible = false;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new System.Drawing.Point(0, 22);
                
            }
            changeDsButton1.RemoveCurrentDSoption();
            // The change-type button appears only for an existing source when no change is
            // pending; both navigation globals are then reset.
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
        }

        private void Connect_Click(object sender, EventArgs e)
        {
            // The connect action uses currDataSource.vDataSource_Key, which Save may replace with
            // a newly inserted entry.
            CTBase.ExecuteSaveRoutine(
                                 this,
                                 () =>
                                 {
                                     DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor);
                                 },
                                 () => Save()
                              );
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // A plain save passes an empty action, so only Save runs.
            CTBase.ExecuteSaveRoutine(
                                this,
                                () => { },
                                () => Save()
                              );
        }

        /// <summary>
        /// Returns the saved data source key, or 0 when validation fails, the save fails or an
        /// exception is shown to the user.
        /// </summary>
        private int Save()
        {
            int currentDS = 0;

            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource))
            {
                // None keeps the form open when validation fails.
                DialogResult = DialogResult.None;
                return currentDS;
            }
            try
            {
                // Status is reset before the write, so a saved source starts from
                // DataSourceStatus.None.
                currDataSource.vDataSource_Status = DataSourceStatus.None;
                currentDS = SaveDsGSheet();
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[DS ERROR : 0406.{0}] - The GSheet connection failed. Please check the credentials: ", DSToolkitBase.LineNumber(152)) + DSConstantArea.gAppCstLineSkip + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return currentDS;
            }
            return currentDS;
        }

        private int SaveDsGSheet()
        {
            int currentDS = 0;
            string sDWCommit_DsSourceName = tDNS.Text.Trim();
            // An unchecked box gives null, which is sent as DBNull so the Schema column is stored
            // as NULL.
            string sSchema = chkSchema.Checked ? tSchema.Text : null;
            // A non-empty watchdog block only logs the notice and returns 0 without touching the
            // database.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return currentDS;
            }
            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", DSConstantArea.ETLExecutableName, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

            // Refreshes the session and entity timestamps, then looks up an enabled row with the
            // given key. If none is found, @DS_Key stays 0, a TypeID 7 row is inserted and
            // SCOPE_IDENTITY is returned. Otherwise the row is updated and its own key is
            // returned.
            var queryInsert = $@"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = GETDATE(),[Page_Source_EditingUser] = @UserKey,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key;
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Name],[GSpredsheetID],[Schema],CreatedAt,UpdatedAt,DeviceFullName,AgentDevice_Key,TagIn,[LineOwnerID])  
                    VALUES(@Entity_Key,'GSheet',7 , 1, @DsSourceName, @SSheetId,@sSchema,GETDATE(),GETDATE(),@DeviceName, @AgentKey,1,@OwnerId)
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource]  
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'GSheet', [TypeID] = 7, [Enabled] = 1, 
						[Name] = @DsSourceName, [GSpredsheetID] = @SSheetId,[Schema] = @sSchema, UpdatedAt = GETDATE(),
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId
                    WHERE [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";
            // The combo value must parse as an int; the designer default "-1" gives agent key -1.
            var agentKey = int.Parse(cbAgent.SelectedValue.ToString());
            var optionsParams = new[] {
                            new SqlParameter("@vDataSource_Key", SqlDbType.Int){ Value = currDataSource.vDataSource_Key},
                            new SqlParameter("@Entity_Key", SqlDbType.Int){ Value = int.Parse(String.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key)},
                            new SqlParameter("@DsSourceName", SqlDbType.NChar,200){ Value=sDWCommit_DsSourceName},
                            new SqlParameter("@SSheetId", SqlDbType.VarChar,250){ Value = tSSheetId.Text.Trim() +"|"+ tPort.Text.Trim()},
                            new SqlParameter("@sSchema", SqlDbType.NChar,200){ Value = sSchema ?? (object)DBNull.Value},
                            new SqlParameter("@DeviceName", SqlDbType.VarChar,200 ){ Value=DSUtil.DSWSFullName(agentKey)},
                            new SqlParameter("@AgentKey", SqlDbType.Int){ Value = agentKey},
                            new SqlParameter("@RunID", SqlDbType.NVarChar){ Value = $"{DSConstantArea.EnvrmProcessID}"},
                            new SqlParameter("@UserKey", SqlDbType.NVarChar){ Value = Default.vUser_Key.Trim()},
                            new SqlParameter("@OwnerId", SqlDbType.NVarChar){ Value = $"{DSConstantArea.OwnerId}"},
                        };

            // A result of 0 means no key came back, which falls through to the warning below.
            currentDS = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(queryInsert, optionsParams));
            if (currentDS != 0)
            {
                // A new key gets a fresh cache entry, which becomes currDataSource. A known key is
                // edited in place through DSDatasourceEdit, where Out_Schema is blanked instead of
                // computed.
                if (!Default.dicDataSource.ContainsKey(currentDS))
                {
                    var aux = new DSDatasource()
                    {
                        vDataSource_Key = currentDS,
                        vDataSource_TypeID = 7,
                        vDataSource_GSpredsheetID = tSSheetId.Text.Trim() + "|" + tPort.Text.Trim(),
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(agentKey),
                        vDataSource_AgentDevice_Key = agentKey,
                        vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : ""),
                    };
                    Default.dicDataSource.Add(currentDS, aux);
                    currDataSource = aux;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
                    {
                        dtsAux.vDataSource_TypeID = 7;
                        dtsAux.vDataSource_GSpredsheetID = tSSheetId.Text.Trim() + "|" + tPort.Text.Trim();
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(agentKey);
                        dtsAux.vDataSource_AgentDevice_Key = agentKey;

                    });
                }
                // Both cache paths then refresh the data source's updated-at value and the agent's
                // last-assign date.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(agentKey, true);
                return currentDS;
            }
            MessageBox.Show(string.Format("[DS ERROR : 0406.{0}] - The GSheet connection failed. Please check the credentials", DSToolkitBase.LineNumber(247)), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            return 0;
        }

        private void BSkip_Click(object sender, EventArgs e)
        {
            // Skip sets navigation code 2 before closing; load resets it to 0 and Back leaves it
            // unchanged.
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Starts a process for the help page address.
            new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo("https://kb.example/docs/google-sheets-source") }.Start();
        }

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The check is case-insensitive but exact: "dw" disables Save and Connect, while "dw1"
            // enables them again. It runs on every keystroke.
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                EnableDisableButtons(false);
                return;
            }
            EnableDisableButtons(true);
        }

        /// <summary>
        /// Save and Connect are always switched together; with no argument both are disabled.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            // Checking with an empty schema box copies the alias as the default schema name.
            // Unchecking clears the box, so the next save stores NULL.
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
            { tSchema.Text = tDNS.Text; }
            else if (chkSchema.Checked == false)
            {
                tSchema.Text = string.Empty;
            }
        }
    }
}
