/*
 * Lists the machine's ODBC System DSNs and lets the user bind one to a data source with an alias,
 * optional schema, credentials, identifier delimiters, agent device and connection timeout. Load
 * fills the list box from the registry and the shared Default.ODBCList in step, so row i of
 * lSelect always names the DSN at ODBCList[i]. That index pairing is what Save, SetDNS and
 * lSelect_SelectedIndexChanged rely on. Saving runs one SQL batch that inserts or updates the
 * DataSource row and returns its key. The in-memory Default.dicDataSource entry is then updated to
 * match, and currDataSource may be replaced by a new entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using ds.tools.lib;

namespace EvveRo
{
    public class CTDataSODBC_DNSs : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Rows are built in Load and line up index for index with Default.ODBCList, which holds
        /// the bare DSN names that Save and the selection handler read.
        /// </summary>
        private System.Windows.Forms.ListBox lSelect;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem editCredentialsToolStripMenuItem;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tAlias;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chkColumn;
        private System.Windows.Forms.CheckBox chkTable;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tRightDel;
        private System.Windows.Forms.TextBox tLeftDel;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.GroupBox groupBox2;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.CustomControls.StandardLogin loginComponent;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        /// <summary>
        /// Its eight designer entries map to stored seconds through DSToolkit.GetTimeOutIndex on
        /// load and GetTimeOutValue on save.
        /// </summary>
        private System.Windows.Forms.ComboBox cDSconnTimeout;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;

        /// <summary>
        /// GET/SET current DSDatasource
        /// </summary>
        public DSDatasource currDataSource { get; set; }

        /// <summary>
        /// Basic Constructor, Called from core system
        /// </summary>

        public CTDataSODBC_DNSs()
        {
            InitializeComponent();
            // Key 0 is the entry for a source not yet saved; the save batch finds no enabled row
            // with key 0 and therefore inserts one.
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary> Construtor with dsKey, Called from another winforms
        /// edits the data source with that key.
        /// </summary>
        ///
        public CTDataSODBC_DNSs(int dsKey)
        {
            InitializeComponent();
            // Edits the entry already stored under dsKey in Default.dicDataSource.
            currDataSource = Default.dicDataSource[dsKey];
        }

        #region "button events"

        /// <summary>  Loads the ODBC manager form.
        /// </summary>
        private void ODBCLSDNS_Load(object sender, EventArgs e)
        {
            // The flag is cleared while the controls are filled and set again as the last step of
            // Load.
            Default.gAppFlagLockAtivate = false;

            int iAux = 0;
            lResale.Text = string.Empty;
            // Name padded to 30 characters, driver to 60 and an empty 5-wide column; the list box
            // uses Courier New, so the padded columns line up.
            string itemOdbcFormat = "{0, -30} {1, -60} {2, -5}";

            // Clear Listbox and List.
            this.lSelect.Items.Clear();
            // Both lists are refilled together so their indexes stay paired.
            Default.ODBCList.Clear();

            // In multi-tenant mode the schema box stays disabled and keeps its designer state,
            // unchecked.
            chkSchema.Enabled = !DSDataWarehouse.MultiTenant;

            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();

            if (chkSchema.Enabled == true)
            {
                try
                {
                    // Setting Checked runs chkSchema_CheckedChanged, but tSchema is assigned again
                    // from the stored value further down, so the stored schema wins.
                    chkSchema.Checked = !(string.IsNullOrEmpty(currDataSource.vDataSource_Schema));
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;
                }
            }

            // DSNs of the native platform
            RegistryKey objAdmKey = Registry.LocalMachine.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources");
            if (objAdmKey != null)
            {
                foreach (string sName in objAdmKey.GetValueNames())
                {
                    // Each value name under this key is a System DSN and its data is the driver
                    // description, shown in the second column.
                    lSelect.Items.Add(string.Format(itemOdbcFormat, sName.ToString().Trim(), objAdmKey.GetValue(sName, "").ToString(), "").ToString());
                    Default.ODBCList.Add(sName.ToString().Trim().ToString().Trim());
                }
            }

            // 32-bit on 64-bit systems
            RegistryKey objAdmKey32 = Registry.LocalMachine.OpenSubKey(@"Software\WOW6432Node\ODBC\ODBC.INI\ODBC Data Sources");
            if (objAdmKey32 != null)
            {
                // Names in the WOW6432Node key are only compared with the list and never added;
                // the first one missing from it sets the bitness caption and ends the scan.
                foreach (string sName32 in objAdmKey32.GetValueNames())
                {
                    // If -1 then it was not found
                    iAux = Default.ODBCList.IndexOf(sName32.ToString().Trim());
                    if (iAux < 0)
                    {
                        FTitle2.Text = string.Format("ODBC {0}-bit", DSConstantArea.EnvrmPltfmBits);
                        break;

                    }
                }

            }

            // The alias will be a friendly name that ETL Solutions will use.
            tAlias.Text = currDataSource.vDataSource_Alias.Trim();
            // The schema text box and its label are usable only while the Schema box is checked.
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();

            // Clears the stored connection string for this key through DSToolkit.DSDatasourceEdit;
            // editCredentialsToolStripMenuItem_Click opens the credentials form only while that
            // string is empty.
            DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, delegate(DSDatasource dtsAux)
            {
                dtsAux.vDataSource_ConnectionStrings = string.Empty;
            });

            if (currDataSource.vDataSource_ODBC_DNS != "")
            {
                iAux = Default.ODBCList.IndexOf(currDataSource.vDataSource_ODBC_DNS.Trim());
                // A saved DSN that is not in the registry is appended to both lists with driver
                // text "Unknown", keeping the indexes paired, and Connect is disabled for it.
                if (iAux < 0)
                {
                    lSelect.Items.Add(string.Format(itemOdbcFormat, currDataSource.vDataSource_ODBC_DNS.Trim(), "Unknown", "").ToString());
                    iAux = Default.ODBCList.Add(currDataSource.vDataSource_ODBC_DNS.Trim());
                    lSelect.SelectedIndex = iAux;
                    bConnect.Enabled = false;
                }
                else
                {
                    // Selecting the saved DSN raises lSelect_SelectedIndexChanged, but the names
                    // match ignoring case, so the stored credentials are not cleared.
                    lSelect.SelectedIndex = iAux;
                    bConnect.Enabled = true;
                }
            }

            // Credentials are filled after the selection above, from the current data source
            // object.
            loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
            loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();
            loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;

            lResale.Text = Default.sInterface_footnote.ToString().Trim();


            // With no DSN rows at all the form warns and closes through the Back handler.
            if (lSelect.Items.Count == 0)
            {
                MessageBox.Show(@"No System DSN was found for this platform, use ODBC Datasource Administrator to include a new System DSN. If the problem persists, consult support.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.button2_Click(sender, e);
            }


            tLeftDel.Text = currDataSource.vDataSource_DelimiterLeftChar;
            tRightDel.Text = currDataSource.vDataSource_DelimiterRightChar;
            // A stored flag of 1 checks the box; any other value leaves it unchecked.
            this.chkTable.Checked = (currDataSource.vDataSource_DelimiterTableName == 1);
            this.chkColumn.Checked = (currDataSource.vDataSource_DelimiterColumnName == 1);
            // Set on every load, replacing any caption set during the WOW6432Node scan.
            FTitle2.Text = string.Format("ODBC {0}-bit", DSConstantArea.EnvrmPltfmBits);

            // Workspace
            if (Default.gAppFlagInstall_Config_Mode)
            {
                // In configuration mode Save and Skip are shown and Skip takes Back's place. Back
                // and Connect end up hidden, and the large title gives way to one naming the
                // source system.
                bSave.Visible = true;
                bConnect.Visible = true;
                BSkip.Visible = true;

                bSave.Location = bConnect.Location;
                bConnect.Location = bConnect.Location;
                BSkip.Location = bCancel.Location;

                bCancel.Visible = false;
                bConnect.Visible = false;
                bCancel.Visible = false;

                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;
                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                FTitle3.Location = new Point(0, 22);

            }

            changeDsButton1.RemoveCurrentDSoption();
            // Read before changeDataSource is reset below. The button shows only when no change is
            // pending (a negative value) and an existing source (key not 0) is being edited.
            changeDsButton1.Visible = (Default.changeDataSource < 0) && (currDataSource.vDataSource_Key != 0);

            // Maps the stored timeout in seconds to its row in the timeout list.
            cDSconnTimeout.SelectedIndex = DSToolkit.GetTimeOutIndex(currDataSource.vDataSource_Timeout);

            // Both navigation flags are reset once the form has loaded.
            Default.changeDataSource = -1;
            Default.ConfigNavgate = 0;

            Default.gAppFlagLockAtivate = true;
        }

        /// <summary> When canceling this form.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary> Saves data source
        /// </summary>
        private int SaveDsOdbc(DSDatasource currDataSource)
        {
            // Returns the saved key, or 0 when the watchdog blocks saving, the input check rejects
            // the text, the batch returns 0, or any exception is thrown; exceptions are logged.
            try
            {
                if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
                {
                    Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "",
                        DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on,
                        DSLog.bDebug_on,DSConstantArea.ComandLineAtive,  true, 0, 0);
                    return 0;
                }

                // The trimmed alias is stored as both Name and Alias.
                string sDWCommit_DsSourceName = tAlias.Text.Trim();

                string sSchema = chkSchema.Checked ? tSchema.Text : null;   // Null because SQLInjection control, does not recognize the string.empty.

                int sTblChecked = chkTable.Checked ? 1 : 0;
                int sColChecked = chkColumn.Checked ? 1 : 0;

                // SQL Injection and Delimiter Control.
                if (!Default.DSFreeFrom_SQLInjection(Default.ODBCList[lSelect.SelectedIndex].ToString().Trim()
                                                   + loginComponent.Username.ToString().Trim()
                                                   + loginComponent.Password.ToString().Trim()))
                {
                    // The check runs on the DSN, user name and password joined into one string; a
                    // rejection shows a warning and nothing is written.
                    MessageBox.Show(@"This string will not be allowed, check the content.", Text.ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return 0;
                }

                // Logged before the database write, so the entry is written even when the write
                // later fails.
                Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "",
                      DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on,DSConstantArea.ComandLineAtive, false, 0, 0);

                // The batch first updates the session and entity timestamps, then looks for an
                // enabled DataSource row with @vDataSource_Key. If none is found (key 0, or a
                // disabled row) it inserts a row and selects SCOPE_IDENTITY; otherwise it updates
                // that row and selects the same key.
                string sSqlCmd = @"
                    Declare @DS_Key int = 0; 
                    UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                    UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() 
						WHERE Entity_Key = @Entity_Key; 
                    SELECT @DS_Key = [DataSource_Key] FROM [DataSource] where [DataSource_Key] = @vDataSource_Key AND Enabled = 1
                    If @DS_Key = 0
                    Begin
                        INSERT INTO [DataSource]
                        ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],
						[Name],[DNS],[Schema],
						[DelimiterLeftChar],[DelimiterRightChar],[DelimiterTableName],
						[DelimiterColumnName],CreatedAt,UpdatedAt,DeviceFullName,AgentDevice_Key,TagIn, Timeout,[LineOwnerID])  
                        VALUES 
						(@Entity_Key,'ODBC',1 , 1, @Username,@CryptoPassword,
                        @DsSourceName,@DNS,@Schema,
                        @DelimiterLeftChar,@DelimiterRightChar,@DelimiterTableName,
                        @DelimiterColumnName,getdate(),getdate(), @DeviceName,@AgentKey,1, @Timeout,@OwnerId)
                        SELECT SCOPE_IDENTITY() AS DataSource_Key
                    end
                    else
                    Begin
                        UPDATE [DataSource]   
                            SET
                            [Entity_Key] = @Entity_Key, TypeDesc = 'ODBC', [TypeID] = 1, [Enabled] = 1, 
                            [Username] = @Username, [PasswordE] = @CryptoPassword, [Name] = @DsSourceName,   
                            [DNS] = @DNS, [Schema] =@Schema, 
                            [DelimiterLeftChar] = @DelimiterLeftChar,
                            [DelimiterRightChar] = @DelimiterRightChar,[DelimiterTableName] = @DelimiterTableName,
                            [DelimiterColumnName] =@DelimiterColumnName,UpdatedAt = getdate(), DeviceFullName = @DeviceName, 
							AgentDevice_Key = @AgentKey, Timeout = @Timeout ,[LineOwnerID] = @OwnerId
								Where [DataSource_Key] = @vDataSource_Key;
                        SELECT @DS_Key AS DataSource_Key
                    end";

                // We have to insert our state into our metadata database and get our state back.
                int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
                // The batch receives the password only as the login control's encrypted string,
                // stored in PasswordE.
                string cryptoInputString = loginComponent.EncryptPassword();

                // An empty vEntity_Key becomes -1 and an unchecked schema becomes DBNull. A lone
                // single-quote delimiter is passed doubled, and the timeout row is turned into
                // seconds by GetTimeOutValue.
                SqlParameter[] cmdParms = 
                {
                     new SqlParameter("@vDataSource_Key",SqlDbType.Int){Value = currDataSource.vDataSource_Key},
                     new SqlParameter("@Entity_Key",SqlDbType.Int){Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key)},  // An integer that works as an opp key or -1.
                     new SqlParameter("@Username",SqlDbType.VarChar,200){Value=loginComponent.Username.Trim()},
                     new SqlParameter("@DsSourceName",SqlDbType.NChar,200){Value=sDWCommit_DsSourceName},
                     new SqlParameter("@DNS",SqlDbType.VarChar,200){Value=currDataSource.vDataSource_ODBC_DNS},
                     new SqlParameter("@DelimiterLeftChar",SqlDbType.NChar,1){Value = tLeftDel.Text ==  "'" ? "''" : tLeftDel.Text},
                     new SqlParameter("@DelimiterRightChar",SqlDbType.NChar,1){Value = tRightDel.Text == "'" ? "''" : tRightDel.Text},
                     new SqlParameter("@Schema",SqlDbType.VarChar,200){Value = sSchema ?? (object)DBNull.Value}, // if is null then assigns (object)DBNull.Value
                     new SqlParameter("@DelimiterColumnName",SqlDbType.Bit){Value = sColChecked},
                     new SqlParameter("@DelimiterTableName",SqlDbType.Bit){Value = sTblChecked},
                     new SqlParameter("@CryptoPassword",SqlDbType.VarChar,400){Value = cryptoInputString},
                     new SqlParameter("@DeviceName",SqlDbType.VarChar,200){Value = DSUtil.DSWSFullName(dsAgentKey)},
                     new SqlParameter("@AgentKey",SqlDbType.Int){Value = dsAgentKey},
                     new SqlParameter("@Timeout",SqlDbType.Int){Value = DSToolkit.GetTimeOutValue(cDSconnTimeout.SelectedIndex)},
                     new SqlParameter("@RunID",SqlDbType.VarChar,200){Value = Convert.ToString(DSConstantArea.EnvrmProcessID) ?? string.Empty},
                     new SqlParameter("@EditingUser",SqlDbType.VarChar,200){Value = Default.vUser_Key.Trim()},
                     new SqlParameter("@OwnerId",SqlDbType.VarChar,200){Value = Convert.ToString(DSConstantArea.OwnerId) ?? string.Empty}
                   };

                // ExecuteScalar yields the key selected by whichever branch ran: a new source with
                // key 0 might get 17 from SCOPE_IDENTITY, while editing key 5 returns 5.
                int ds_Key = Convert.ToInt32(MetaDataSystem.ExecuteScalar(sSqlCmd, cmdParms));

                // If we got a non-zero value, we assume it to be the id.
                if (ds_Key != 0)
                {
                    // A key not yet in the dictionary gets a new entry, which also becomes
                    // currDataSource; otherwise the existing entry is edited in place.
                    if (!Default.dicDataSource.ContainsKey(ds_Key))
                    {
                        // DSN, user name, password and connection string are copied from
                        // currDataSource; the out schema is derived from the trimmed schema, or
                        // from an empty string when there is none.
                        DSDatasource newDs = new DSDatasource
                        {
                            vDataSource_TypeID = 1,
                            vDataSource_ODBC_DNS = currDataSource.vDataSource_ODBC_DNS.Trim(),
                            vDataSource_Username = currDataSource.vDataSource_Username.Trim(),
                            vDataSource_Password = currDataSource.vDataSource_Password.Trim(),
                            vDataSource_AutenticationType = 0,
                            vDataSource_PwdLocked = loginComponent.LockEnabled,
                            vDataSource_ConnectionStrings = currDataSource.vDataSource_ConnectionStrings,
                            vDataSource_Key = ds_Key,
                            vDataSource_Name = sDWCommit_DsSourceName,
                            vDataSource_Schema = sSchema,
                            vDataSource_Alias = sDWCommit_DsSourceName,
                            vDataSource_DelimiterLeftChar = tLeftDel.Text,
                            vDataSource_DelimiterRightChar = tRightDel.Text,
                            vDataSource_DelimiterTableName = sTblChecked,
                            vDataSource_DelimiterColumnName = sColChecked,
                            vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                            vDataSource_AgentDevice_Key = dsAgentKey,
                            vDataSource_Timeout = DSToolkit.GetTimeOutValue(cDSconnTimeout.SelectedIndex),
                            vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ? sSchema.Trim() : "")
                        };

                        Default.dicDataSource.Add(ds_Key, newDs);
                        this.currDataSource = newDs;
                    }
                    else
                    {
                        // Edited under currDataSource's key, which equals ds_Key on the update
                        // branch; here the out schema is cleared instead of derived.
                        DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, delegate(DSDatasource dtsAux)
                        {
                            dtsAux.vDataSource_TypeID = 1;
                            dtsAux.vDataSource_ODBC_DNS = currDataSource.vDataSource_ODBC_DNS.Trim();
                            dtsAux.vDataSource_Username = currDataSource.vDataSource_Username.Trim();
                            dtsAux.vDataSource_Password = currDataSource.vDataSource_Password.Trim();
                            dtsAux.vDataSource_AutenticationType = 0;
                            dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                            dtsAux.vDataSource_ConnectionStrings = currDataSource.vDataSource_ConnectionStrings;
                            dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Schema = sSchema;
                            dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                            dtsAux.vDataSource_Out_Schema = string.Empty;    // EraseDS Schema Name
                            dtsAux.vDataSource_DelimiterLeftChar = tLeftDel.Text;
                            dtsAux.vDataSource_DelimiterRightChar = tRightDel.Text;
                            dtsAux.vDataSource_DelimiterTableName = sTblChecked;
                            dtsAux.vDataSource_DelimiterColumnName = sColChecked;
                            dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                            dtsAux.vDataSource_Timeout = DSToolkit.GetTimeOutValue(cDSconnTimeout.SelectedIndex);
                        });
                    }

                    // On either path the data-source timestamps and the agent's last-assign date
                    // are refreshed before the key is returned.
                    CTBase.SetUpdatedAt_byDSource();
                    EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                    return ds_Key;
                }

                else
                {
                    // A zero key from the batch is reported to the user and returned as failure.
                    MessageBox.Show(string.Format("[DS ERROR : 0408.{0}] - The ODBC connection failed. Please check the credentials", DSToolkitBase.LineNumber(308)), Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return 0;
                }
            }
            catch (System.Exception ex)
            {
                Default.DSUtilLog("DS Error [ 276 - SaveDsOdbc]" + ex.Message,
                    Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName,
                    1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false,true,0,0);
                return 0;
            }
        }

        /// <summary>  Edit ODBC selected credentials - sets the selected DSN and opens the credentials form when no connection string is set.
        /// </summary>
        private void editCredentialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only when the data source has no connection string: SetDNS writes the selected DSN
            // first, then the credentials dialog opens modally for this key.
            if (currDataSource.vDataSource_ConnectionStrings == "")
            {
                SetDNS();
                var odbcCred = new CTDataSODBC_Cred(currDataSource.vDataSource_Key);
                odbcCred.ShowDialog();

            }
        }

        /// <summary>   Skips this step of the configuration and closes the form.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            // Load resets ConfigNavgate to 0, so the 2 set here lasts only until the form is
            // opened again.
            Default.ConfigNavgate = 2; // Skip 
            Close();
        }

        /// <summary>  Connects to the data source and saves it.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            // The first delegate connects using the stored key and the second runs Save; how they
            // are run is decided by CTBase.ExecuteSaveRoutine.
            CTBase.ExecuteSaveRoutine(this,
                () => DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor),
                () => Save());
        }

        /// <summary> Saves
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            // Same routine as Connect, but with an empty connect step.
            CTBase.ExecuteSaveRoutine(this,
                () => { },
                () => Save());
        }

        /// <summary> Save Routine
        /// </summary>
        protected int Save()
        {
            // Stays 0 unless SaveDsOdbc returns a key.
            int iAuxReturn = 0;

            // Checks wheter DSDWSource name is a reserved word
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tAlias.Text.Trim(), currDataSource))
            {
                // None keeps the form open so the alias can be corrected.
                DialogResult = DialogResult.None;
                return iAuxReturn;
            }

            // Status is reset before saving and set to Unavailable only if the save throws.
            currDataSource.vDataSource_Status = DataSourceStatus.None;

            // Without a selected row nothing is saved and the user is asked to choose a DSN.
            if (lSelect.SelectedIndex >= 0)
            {
                //odbcDsn is the DSN name.
                currDataSource.vDataSource_ODBC_DNS = Default.ODBCList[lSelect.SelectedIndex].ToString().Trim();

                try
                {
                    iAuxReturn = SaveDsOdbc(currDataSource);
                    // Resets the flags.
                    Default.ConfirmReturn = false;
                    // Flags are reset after SaveDsOdbc returns, whatever key it returned.
                    Default.changeDataSource = -1;
                }
                catch (Exception ex)
                {
                    currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                    MessageBox.Show(string.Format("[DS ERROR : 0408.{0}] - The ODBC connection failed. Please check the credentials: ", DSToolkitBase.LineNumber(377)) + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
            else
            {
                MessageBox.Show("Please select a DNS to continue.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return iAuxReturn;
        }

        /// <summary>  Sets the selected DSN and resets the credentials when another DSN is selected; suggests an alias for a new data source.
        /// </summary>
        private void lSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Acts only when the newly selected DSN differs, ignoring case, from the current one,
            // so re-selecting the saved DSN keeps its credentials.
            if (lSelect.SelectedIndex >= 0 && currDataSource.vDataSource_ODBC_DNS.ToLower() != Default.ODBCList[lSelect.SelectedIndex].ToString().Trim().ToLower())
            {
                // The entry takes the new DSN with empty user name and password, authentication
                // type 0, padlock on and no out schema.
                DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, delegate(DSDatasource dtsAux)
                {
                    dtsAux.vDataSource_ODBC_DNS = Default.ODBCList[lSelect.SelectedIndex].ToString().Trim();
                    dtsAux.vDataSource_Username = string.Empty; ;
                    dtsAux.vDataSource_Password = string.Empty; ;
                    dtsAux.vDataSource_AutenticationType = 0;
                    dtsAux.vDataSource_PwdLocked = true;
                    dtsAux.vDataSource_Out_Schema = string.Empty; //2018-P3 added reset of text file schema name.
                });

                // Only a new source gets an alias derived from the DSN name. For example
                // "my%20srv/sales.db" becomes "my srv/sales.db", then "sales.db" after the last
                // slash, then "sales".
                if (currDataSource.vDataSource_Key == 0)
                {
                    tAlias.Text = Default.ODBCList[lSelect.SelectedIndex].ToString().Trim().Replace(@"%20", " "); ;
                    if (tAlias.Text.Trim().EndsWith("/"))
                    {
                        tAlias.Text = tAlias.Text.Substring(0, tAlias.Text.Length - 1);
                    }

                    if (tAlias.Text.Trim().Contains(@"/"))
                    {
                        tAlias.Text = tAlias.Text.Substring(tAlias.Text.LastIndexOf("/") + 1);
                    }

                    if (tAlias.Text.Trim().EndsWith(@"\"))
                    {
                        tAlias.Text = tAlias.Text.Substring(0, tAlias.Text.Length - 1);
                    }

                    if (tAlias.Text.Trim().Contains(@"\"))
                    {
                        tAlias.Text = tAlias.Text.Substring(tAlias.Text.LastIndexOf(@"\") + 1);
                    }

                    // The first dot step cuts off the last extension and the second keeps the text
                    // after any remaining dot: "a.b.c" gives "a.b", then "b".
                    if (tAlias.Text.Trim().Contains(@"."))
                    {
                        tAlias.Text = tAlias.Text.Substring(0, tAlias.Text.LastIndexOf(".") + 0);
                    }

                    if (tAlias.Text.Trim().Contains(@"."))
                    {
                        tAlias.Text = tAlias.Text.Substring(tAlias.Text.LastIndexOf(@".") + 1);
                    }
                }


                // Set after the alias, whose TextChanged handler re-enables both buttons; rows
                // added with driver "Unknown" keep Connect disabled.
                bConnect.Enabled = !lSelect.SelectedItem.ToString().Contains("Unknown");
            }
        }

        /// <summary>Sets the selected DSN on the current data source.
        /// </summary>
        private void SetDNS()
        {
            // Assigns the selected DSN on the dictionary.
            DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, delegate(DSDatasource dtsAux)
            {
                // Needs a selected row, since ODBCList is indexed directly by SelectedIndex.
                dtsAux.vDataSource_ODBC_DNS = Default.ODBCList[lSelect.SelectedIndex].ToString().Trim();
            });

        }

        /// <summary> onclick the urlbox calls the help document on the etl+ website.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var help = new System.Diagnostics.Process
            {
                StartInfo = { FileName = "https://kb.vendor.example/ds/etl-for-odbc-dsn" }
            };
            help.Start();
        }

        /// <summary>  Disables saving when the alias is a reserved word, enables it otherwise.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // Compares the upper-cased alias on every edit; a match disables Save and Connect
            // until the text changes again.
            if (tAlias.Text.ToUpper().Equals(DSConstantArea.EnvrmDSDWNam))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.",
                    @"Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }
        // Enables or disables the save and connect buttons
        private void EnableDisableButtons(bool _enabled = false)
        {
            // Called with no argument, the default false disables both buttons.
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }


        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            // Checking with an empty schema copies the alias into it; unchecking clears it, and
            // SaveDsOdbc then stores null.
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
                    tSchema.Text = tAlias.Text;
            else if (!chkSchema.Checked)
                tSchema.Text = string.Empty;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // Disposes only the designer container here; the base call handles the form's
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It wires Load, list selection, alias edits, the schema box and the
        /// buttons to this form's handlers. It sets default delimiters "[" and "]" with both
        /// delimiter boxes checked, an agent value of "-1", and bCancel as the Escape button.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSODBC_DNSs));
            this.FTitle = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lSelect = new System.Windows.Forms.ListBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editCredentialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BSkip = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.chkColumn = new System.Windows.Forms.CheckBox();
            this.chkTable = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tRightDel = new System.Windows.Forms.TextBox();
            this.tLeftDel = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.loginComponent = new EvveRo.CustomControls.StandardLogin();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.cDSconnTimeout = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lSchema = new System.Windows.Forms.Label();
            this.tSchema = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.ODBC_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.FTitle.Location = new System.Drawing.Point(266, 9);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(283, 29);
            this.FTitle.TabIndex = 50;
            this.FTitle.Text = "ODBC DataSources ";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(82, 244);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 55;
            this.label3.Text = "Name  ";
            // 
            // lSelect
            // 
            this.lSelect.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lSelect.ItemHeight = 16;
            this.lSelect.Location = new System.Drawing.Point(6, 260);
            this.lSelect.Name = "lSelect";
            this.lSelect.Size = new System.Drawing.Size(788, 228);
            this.lSelect.TabIndex = 0;
            this.lSelect.SelectedIndexChanged += new System.EventHandler(this.lSelect_SelectedIndexChanged);
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(554, 532);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 4;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.button2_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(719, 532);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 1;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(0, 522);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(802, 1);
            this.panel1.TabIndex = 53;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(-7, 63);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(809, 4);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 49;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(3, 529);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 57;
            this.lResale.Text = "Resales";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(255, 244);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 59;
            this.label1.Text = "Driver";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editCredentialsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(157, 26);
            // 
            // editCredentialsToolStripMenuItem
            // 
            this.editCredentialsToolStripMenuItem.Name = "editCredentialsToolStripMenuItem";
            this.editCredentialsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.editCredentialsToolStripMenuItem.Text = "Edit Credentials";
            this.editCredentialsToolStripMenuItem.Click += new System.EventHandler(this.editCredentialsToolStripMenuItem_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(554, 532);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 63;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(3, 244);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(56, 13);
            this.FTitle2.TabIndex = 81;
            this.FTitle2.Text = "Text File";
            this.FTitle2.UseWaitCursor = true;
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(639, 532);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 83;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(425, 79);
            this.chkSchema.Name = "chkSchema";
            this.chkSchema.Size = new System.Drawing.Size(65, 17);
            this.chkSchema.TabIndex = 93;
            this.chkSchema.Text = "Schema";
            this.chkSchema.UseVisualStyleBackColor = true;
            this.chkSchema.CheckedChanged += new System.EventHandler(this.chkSchema_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(4, 81);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tAlias
            // 
            this.tAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tAlias.Location = new System.Drawing.Point(89, 79);
            this.tAlias.Name = "tAlias";
            this.tAlias.Size = new System.Drawing.Size(296, 20);
            this.tAlias.TabIndex = 91;
            this.tAlias.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(720, 4);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.chkColumn);
            this.groupBox1.Controls.Add(this.chkTable);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.tRightDel);
            this.groupBox1.Controls.Add(this.tLeftDel);
            this.groupBox1.Location = new System.Drawing.Point(416, 147);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(324, 87);
            this.groupBox1.TabIndex = 196;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Delimiters";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(6, 67);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(285, 13);
            this.label7.TabIndex = 79;
            this.label7.Text = "Sample: SELECT [Column1] FROM [TableName1]";
            // 
            // chkColumn
            // 
            this.chkColumn.AutoSize = true;
            this.chkColumn.Checked = true;
            this.chkColumn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkColumn.Location = new System.Drawing.Point(158, 40);
            this.chkColumn.Name = "chkColumn";
            this.chkColumn.Size = new System.Drawing.Size(104, 17);
            this.chkColumn.TabIndex = 78;
            this.chkColumn.Text = "Column's Names";
            this.chkColumn.UseVisualStyleBackColor = true;
            // 
            // chkTable
            // 
            this.chkTable.AutoSize = true;
            this.chkTable.Checked = true;
            this.chkTable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTable.Location = new System.Drawing.Point(158, 23);
            this.chkTable.Name = "chkTable";
            this.chkTable.Size = new System.Drawing.Size(96, 17);
            this.chkTable.TabIndex = 77;
            this.chkTable.Text = "Table's Names";
            this.chkTable.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(86, 23);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(32, 13);
            this.label8.TabIndex = 76;
            this.label8.Text = "Right";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 23);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(25, 13);
            this.label9.TabIndex = 75;
            this.label9.Text = "Left";
            // 
            // tRightDel
            // 
            this.tRightDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tRightDel.Location = new System.Drawing.Point(89, 40);
            this.tRightDel.Name = "tRightDel";
            this.tRightDel.Size = new System.Drawing.Size(24, 21);
            this.tRightDel.TabIndex = 1;
            this.tRightDel.Text = "]";
            this.tRightDel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tLeftDel
            // 
            this.tLeftDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tLeftDel.Location = new System.Drawing.Point(9, 40);
            this.tLeftDel.Name = "tLeftDel";
            this.tLeftDel.Size = new System.Drawing.Size(24, 21);
            this.tLeftDel.TabIndex = 0;
            this.tLeftDel.Text = "[";
            this.tLeftDel.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Menu;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(6, 38);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ShortcutsEnabled = false;
            this.textBox1.Size = new System.Drawing.Size(796, 19);
            this.textBox1.TabIndex = 197;
            this.textBox1.Text = "If you don't see your ODBC listed, be sure ETL+ and the ODBC driver use the same 32 or 64-bit build.";
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle3.Location = new System.Drawing.Point(240, 6);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(278, 29);
            this.FTitle3.TabIndex = 82;
            this.FTitle3.Text = "ddd ODBC ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.loginComponent);
            this.groupBox2.Location = new System.Drawing.Point(0, 147);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(392, 87);
            this.groupBox2.TabIndex = 204;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Credentials (if applicable)";
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.IsPadLocked = false;
            this.loginComponent.Location = new System.Drawing.Point(0, 19);
            this.loginComponent.LockEnabled = false;
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new System.Drawing.Size(386, 49);
            this.loginComponent.TabIndex = 0;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.ODBC;
            this.changeDsButton1.Location = new System.Drawing.Point(770, 6);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 205;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(418, 109);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(354, 29);
            this.cbAgent.TabIndex = 207;
            // 
            // cDSconnTimeout
            // 
            this.cDSconnTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cDSconnTimeout.FormattingEnabled = true;
            this.cDSconnTimeout.Items.AddRange(new object[] {
            "Default",
            "15 seconds",
            "30 seconds",
            "45 seconds",
            "60 seconds",
            "90 seconds",
            "120 seconds",
            "Infinite"});
            this.cDSconnTimeout.Location = new System.Drawing.Point(209, 494);
            this.cDSconnTimeout.Name = "cDSconnTimeout";
            this.cDSconnTimeout.Size = new System.Drawing.Size(190, 21);
            this.cDSconnTimeout.TabIndex = 271;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(4, 495);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(204, 21);
            this.label4.TabIndex = 270;
            this.label4.Text = "Data Source Connection Timeout";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(4, 112);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 273;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(89, 109);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(296, 20);
            this.tSchema.TabIndex = 272;
            // 
            // CTDataSODBC_DNSs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(800, 561);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.cDSconnTimeout);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.FTitle2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tAlias);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lSelect);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.FTitle3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSODBC_DNSs";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - ODBC DataSources ";
            this.Load += new System.EventHandler(this.ODBCLSDNS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
