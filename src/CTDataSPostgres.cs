/*
 * Edits one PostgreSQL data source entry held in Default.dicDataSource. DataS_Load copies the
 * entry into the fields. The Save and Connect buttons go through CTBase.ExecuteSaveRoutine to
 * Save, which validates the alias and builds the connection string. SaveDsPostgres then runs one
 * T-SQL batch on the metadata database that inserts or updates the DataSource row and returns its
 * key. That key decides whether a new in-memory entry is added or the existing one is edited. The
 * form reads and resets shared Default flags (gAppFlagLockAtivate, changeDataSource,
 * ConfigNavgate, ConfirmReturn, dataSourceToChange), so callers can inspect them after it closes.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Windows.Forms;
using DSLog = ds.tools.lib.DSLog;
using DSUtil = ds.tools.lib.DSUtil;

namespace EvveRo
{
    public class CTDataSPostgres : Form
    {
        /// <summary>
        /// Entry being edited. It comes from Default.dicDataSource at construction and is replaced
        /// by the newly built entry when a save returns a key not yet in the dictionary.
        /// </summary>
        public DSDatasource currDataSource { get; set; }
     

        /// <summary>
        /// Opens on the entry stored under key 0.
        /// </summary>
        public CTDataSPostgres()
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[0];
        }

        /// <summary>
        /// dsKey selects the entry to edit and must be a key present in Default.dicDataSource.
        /// </summary>
        public CTDataSPostgres(int dsKey)
        {
            InitializeComponent();
            currDataSource = Default.dicDataSource[dsKey];
        }

        private void DataS_Load(object sender, EventArgs e)
        {
            // Cleared while the controls are being filled and set back to true at the end of this
            // handler.
            Default.gAppFlagLockAtivate = false;
            cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
            if (chkSchema.Enabled)
            {
                try
                {
                    // Setting Checked raises chkSchema_CheckedChanged. At this point tAlias is
                    // still empty, so tSchema is given an empty text and then overwritten with the
                    // stored schema further down.
                    chkSchema.Checked = !string.IsNullOrEmpty(currDataSource.vDataSource_Schema);
                }
                catch (Exception)
                {
                    chkSchema.Checked = false;

                }

            }
            if (currDataSource != null)
            {
                // The server is stored as "host:port". For example, "db01:5433" gives host db01
                // and port 5433, while "db01" or "db01:" falls back to PostgreSQL's standard port
                // 5432.
                var auxvDataSource_ServerName = currDataSource.vDataSource_ServerName.Split(new char[] { ':' });
                try
                {
                    tServerName.Text = auxvDataSource_ServerName[0];
                    tPort.Text = auxvDataSource_ServerName.Length < 2 || string.IsNullOrEmpty(auxvDataSource_ServerName[1]) ? "5432" : auxvDataSource_ServerName[1];
                }
                catch
                {
                }

                tAlias.Text = currDataSource.vDataSource_Name;
                loginComponent.Username = currDataSource.vDataSource_Username;
                loginComponent.Password = currDataSource.vDataSource_Password;
                loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;
                // Schema selection is locked in multi-tenant mode; the schema box and label then
                // follow whatever state the checkbox already has.
                chkSchema.Enabled = !DSDataWarehouse.MultiTenant;
                tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
                tSchema.Text = (currDataSource.vDataSource_Schema ?? string.Empty).Trim();
                Database.Text = currDataSource.vDataSource_DBName;
                cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
                tStringConn.Text = currDataSource.vDataSource_SqlConString.ToString().Trim();

            }

            lResale.Text = Default.sInterface_footnote;

            // Install/config mode swaps Back and Save for Skip and Connect, with Skip moved into
            // Save's position. It also replaces the main title with the two alternate titles.
            if (Default.gAppFlagInstall_Config_Mode)
            {
                bConnect.Visible = true;
                BSkip.Visible = true;
                BSkip.Location = bSave.Location;
                bSave.Visible = false;
                bCancel.Visible = false;

                FTitle.Visible = false;
                FTitle2.Visible = true;
                FTitle3.Visible = true;

                FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem;
                FTitle3.Location = new System.Drawing.Point(0, 22);
            }

            // The change-type button appears only when no change is pending (changeDataSource
            // below zero) and the entry is not key 0. The pending marker is then reset to -1 so
            // the next opening starts clean.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0; // Cannot change from DW
            Default.changeDataSource = -1;

            // ConfigNavgate is reset to 0 here, so only BSkip_Click leaves it at 2 when the form
            // closes.
            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;
            // A stored raw connection string opens the form on the Connection String tab. The
            // handler is detached during the switch so tabProp_SelectedIndexChanged does not
            // overwrite the stored text with one built from the fields.
            if (tStringConn.Text.Trim() != String.Empty)
            {
                tabProp.SelectedIndexChanged -= tabProp_SelectedIndexChanged;
                tabProp.SelectedTab = tabProp.Controls[1] as TabPage;
                tabProp.SelectedIndexChanged += tabProp_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Returns the raw text when the Connection String box is non-empty. Otherwise it builds an
        /// ADO.NET string from the fields; for example, server db01, port 5432, user etl and
        /// database sales give "Server=db01;Port=5432;User Id=etl;Password='…';Database=sales;".
        /// Any exception yields an empty string.
        /// </summary>
        private string GetConnectionPostgres()
        {
            if (tStringConn.Text.Trim() != String.Empty)
            {
                return tStringConn.Text;
            }
            try
            {
                return
                     "Server=" + tServerName.Text.Trim() +
                     ";Port=" + tPort.Text.Trim() +
                     ";User Id=" + loginComponent.Username.Trim() +
                     ";Password='" + loginComponent.Password.Trim() + "'" +
                     ";Database=" + Database.Text.Trim() + ";";
            }
            catch (Exception)
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// A change recorded in Default.dataSourceToChange is copied onto currDataSource with
        /// CopyNoPK and then cleared before the form closes.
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
        /// Returns the saved DataSource key, or 0 when validation fails, saving is blocked or an
        /// exception occurs. The status is reset to None first and becomes Unavailable only on an
        /// exception.
        /// </summary>
        protected int Save()
        {
            int nSaveResult = 0;
            currDataSource.vDataSource_Status = DataSourceStatus.None;
            // The alias is checked against currDataSource before anything is written.
            if (!CTBase.IfNotValidExitWithoutChangeDataSource(tAlias.Text.Trim(), currDataSource))
            {
                // None keeps the form open when validation fails.
                this.DialogResult = DialogResult.None;
                return nSaveResult;
            }

            try
            {
                string sNewConn = GetConnectionPostgres();

                nSaveResult = SaveDsPostgres(sNewConn);


                // Reached only when SaveDsPostgres returns without throwing, even if it returned
                // 0.
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;
            }
            catch (Exception ex)
            {
                // nSaveResult stays 0 here, so the caller of Save sees the failure as well as the
                // message.
                currDataSource.vDataSource_Status = DataSourceStatus.Unavailable;
                MessageBox.Show($"[DS ERROR : 0410.{DSToolkitBase.LineNumber()}] - The Postgres connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            return nSaveResult;
        }

        /// <summary>
        /// The connection string argument goes into the in-memory entry only, while the database
        /// row stores a version passed through DSToolkit.WithoutPassword. A watchdog block returns
        /// 0 before anything is logged or written.
        /// </summary>
        private int SaveDsPostgres(string sDataSource_ConnectionStrings)
        {
            int nSaveResult = 0;

            string sDWCommit_DsSourceName = tAlias.Text.Trim();
            // Null when the box is unchecked. The parameter then sends DBNull, and the in-memory
            // entry also gets null.
            string sSchema = chkSchema.Checked ? tSchema.Text : null;

            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify
                , "", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return nSaveResult;
            }

            // Only this encrypted form of the password reaches the PasswordE column.
            string sCryptoPassword = loginComponent.EncryptPassword();

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "",
            DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);

            // The batch stamps the session and Entity rows, then looks for an enabled row with the
            // current key. A SELECT that matches no row leaves @DS_Key at 0, so a missing or
            // disabled key inserts a new row with TypeID 6 and returns SCOPE_IDENTITY. Otherwise
            // it updates that row and returns the same key.
            string commDWCommit_Save =
            @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() 
					WHERE Entity_Key = @Entity_Key; 
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt, DeviceFullName, AgentDevice_Key,TagIn,[LineOwnerID],[SqlConnString])
                    VALUES(@Entity_Key,'PostgreSQL',6 , 1, @Username,@sCryptoPassword,@DsSourceName,@ServerName,@Database,@sSchema,getdate(),getdate(), @DeviceName, @AgentKey,1,@OwnerId,@SqlConnString)" + "\r\n" +
            @"                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource]   
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'PostgreSQL',[TypeID] = 6,[Enabled] = 1 ,[Username] = @Username, 
                        [PasswordE] = @sCryptoPassword ,[Name] = @DsSourceName,[ServerName] = @ServerName,
                        [DBName] = @Database, [Schema] = @sSchema,UpdatedAt = getdate(), 
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId,[SqlConnString] = @SqlConnString
							Where [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";

            // The selected agent value must parse as an integer; the designer default "-1" parses
            // to -1.
            var dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
            SqlParameter[] sParameters =
               {
                    new SqlParameter("@vDataSource_Key", SqlDbType.Int){Value = currDataSource.vDataSource_Key},
                    new SqlParameter("@Entity_Key", SqlDbType.Int){Value = Default.vEntity_Key},
                    new SqlParameter("@Username", SqlDbType.VarChar){Value = loginComponent.Username.Trim()},
                    new SqlParameter("@DsSourceName", SqlDbType.VarChar){Value = sDWCommit_DsSourceName},
                    new SqlParameter("@ServerName", SqlDbType.VarChar){Value = tServerName.Text.Trim() + ":" + tPort.Text.Trim()},
                    new SqlParameter("@Database", SqlDbType.VarChar){Value = Database.Text},
                    new SqlParameter("@sSchema", SqlDbType.VarChar){Value = (object)sSchema ?? DBNull.Value},
                    new SqlParameter("@sCryptoPassword", SqlDbType.VarChar){Value = sCryptoPassword},
                    new SqlParameter("@DeviceName", SqlDbType.VarChar, 200){Value = DSUtil.DSWSFullName(dsAgentKey)},
                    new SqlParameter("@AgentKey", SqlDbType.Int){Value = dsAgentKey},
                    new SqlParameter("@SqlConnString", SqlDbType.VarChar){Value = DSToolkit.WithoutPassword(tStringConn.Text, loginComponent.Password)},
                    new SqlParameter("@RunID", SqlDbType.VarChar){Value = Convert.ToString(DSConstantArea.EnvrmProcessID)},
                    new SqlParameter("@EditingUser", SqlDbType.VarChar){Value = Default.vUser_Key.Trim()},
                    new SqlParameter("@OwnerId", SqlDbType.VarChar){Value = Convert.ToString(DSConstantArea.OwnerId)}
             };

            // Convert.ToInt32 turns the numeric SCOPE_IDENTITY result into an int; a null result
            // becomes 0 and takes the error branch.
            nSaveResult = Convert.ToInt32(MainConnector.MetaDataSystem.ExecuteScalar(commDWCommit_Save, sParameters));

            if (nSaveResult != 0)
            {
                // A key not yet cached means a new row: a fresh entry is added and becomes the
                // current one. A cached key is edited in place through DSToolkit.DSDatasourceEdit.
                if (!Default.dicDataSource.ContainsKey(nSaveResult))
                {
                    DSDatasource ds = new DSDatasource
                    {
                        vDataSource_TypeID = 6,
                        vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim(),
                        vDataSource_DBName = Database.Text.Trim(),
                        vDataSource_Username = loginComponent.Username.Trim(),
                        vDataSource_Password = loginComponent.Password.Trim(),
                        vDataSource_AutenticationType = 0,
                        vDataSource_PwdLocked = loginComponent.LockEnabled,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
                        vDataSource_Key = nSaveResult,
                        vDataSource_Name = sDWCommit_DsSourceName,
                        vDataSource_Schema = sSchema,
                        vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_SqlConString = tStringConn.Text
                    };
                    Default.dicDataSource.Add(nSaveResult, ds);
                    currDataSource = ds;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
                    {
                        dtsAux.vDataSource_ServerName = tServerName.Text.Trim() + ":" + tPort.Text.Trim();
                        dtsAux.vDataSource_DBName = Database.Text.Trim();
                        dtsAux.vDataSource_Username = loginComponent.Username.Trim();
                        dtsAux.vDataSource_Password = loginComponent.Password.Trim();
                        dtsAux.vDataSource_AutenticationType = 0;
                        dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_TypeID = 6;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        // Only the edit path clears the output schema; new entries leave it at its
                        // default.
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                        dtsAux.vDataSource_SqlConString = tStringConn.Text;
                    });
                }
                // Runs only after a non-zero key, once the in-memory entry matches the saved row.
                CTBase.SetUpdatedAt_byDSource();
                DSMetaData.UpdateLastAssignDate(dsAgentKey, setDateNow: true);
                return nSaveResult;
            }
            else
            {
                // A zero key means the batch returned no usable key; nothing is cached and 0 is
                // returned.
                MessageBox.Show($"[DS ERROR : 0410.{DSToolkitBase.LineNumber()}] - The Postgres connection failed. Please check the credentials", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

                return 0;
            }
        }


        /// <summary>
        /// ConfigNavgate 2 tells the caller the user skipped this step.
        /// </summary>
        private void BSkip_Click(object sender, EventArgs e)
        {
            Default.ConfigNavgate = 2;
            Close();
        }

        /// <summary>
        /// Passes both a connect action for the current key and Save to CTBase.ExecuteSaveRoutine.
        /// How the two are sequenced is decided there; Save_Click passes an empty action so only
        /// the save runs.
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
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
            CTBase.ExecuteSaveRoutine(this, () =>
            {
              
            }, () =>
            {
                return Save();
            });
        }

        /// <summary>
        /// Opens the help page by starting a process on the address.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            string post_address = "https://kb.vendor.example/ds/etl-data-sources";
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(post_address);
            p.Start();
        }

        /// <summary>
        /// Runs on every alias change, and "DW" is matched in any letter case. For example, typing
        /// "dw" shows the message and disables Save and Connect, while continuing to "dw2" enables
        /// them again.
        /// </summary>
        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            if (tAlias.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info",
                       MessageBoxButtons.OK,
                       MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
                EnableDisableButtons(true);
        }

        /// <summary>
        /// Save and Connect are always switched together; calling with no argument disables both.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            bSave.Enabled = _enabled;
            bConnect.Enabled = _enabled;
        }

        /// <summary>
        /// Checking with an empty schema copies the alias into it; for example, alias "sales" gives
        /// schema "sales". Unchecking clears the text, and SaveDsPostgres then stores null.
        /// </summary>
        private void chkSchema_CheckedChanged(object sender, EventArgs e)
        {
            tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
            if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
            {
                tSchema.Text = tAlias.Text;

            }
            else if (!chkSchema.Checked)
            {
                tSchema.Text = string.Empty;
            }
        }

        /// <summary>
        /// Index 0 is the field view and index 1 the raw string. Returning to the field view
        /// empties the string box and the entry's string, so GetConnectionPostgres builds from the
        /// fields again. Moving to the string tab fills it with the existing text or a freshly
        /// built string.
        /// </summary>
        private void tabProp_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabProp.SelectedIndex == 0) // Form View
            {
                currDataSource.vDataSource_ConnectionStrings = tStringConn.Text = "";
            }
            else
            {
                tStringConn.Text = GetConnectionPostgres();
                currDataSource.vDataSource_ConnectionStrings = tStringConn.Text;
            }
        }

        /// <summary>
        /// Standard designer cleanup: the components container is disposed when present, then the
        /// base form.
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
        /// Designer layout. This is also where every event handler in the form is wired: Load, the
        /// button clicks, CheckedChanged, the alias TextChanged and the tab SelectedIndexChanged.
        /// tabPage1 is added first so it is index 0, which tabProp_SelectedIndexChanged and
        /// DataS_Load depend on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSPostgres));
            this.label6 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.lblPort = new System.Windows.Forms.Label();
            this.FTitle = new System.Windows.Forms.Label();
            this.tServerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lResale = new System.Windows.Forms.Label();
            this.bSave = new System.Windows.Forms.Button();
            this.BSkip = new System.Windows.Forms.Button();
            this.bConnect = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.Database = new System.Windows.Forms.TextBox();
            this.lSchema = new System.Windows.Forms.Label();
            this.tSchema = new System.Windows.Forms.TextBox();
            this.tabProp = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label8 = new System.Windows.Forms.Label();
            this.tStringConn = new System.Windows.Forms.RichTextBox();
            this.loginComponent = new EvveRo.CustomControls.StandardLogin();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabProp.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 137);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(85, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Database name:";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(149, 365);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 8;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(4, 69);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(29, 13);
            this.lblPort.TabIndex = 41;
            this.lblPort.Text = "Port:";
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.Postgres24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(92, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(209, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "PostgreSQL";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tServerName
            // 
            this.tServerName.Location = new System.Drawing.Point(92, 43);
            this.tServerName.Name = "tServerName";
            this.tServerName.Size = new System.Drawing.Size(294, 20);
            this.tServerName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Server name:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(-4, 360);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 45;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 64);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new System.Drawing.Point(4, 387);
            this.lResale.Name = "lResale";
            this.lResale.Size = new System.Drawing.Size(45, 13);
            this.lResale.TabIndex = 60;
            this.lResale.Text = "Resales";
            // 
            // bSave
            // 
            this.bSave.Location = new System.Drawing.Point(230, 365);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 7;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.Save_Click);
            // 
            // BSkip
            // 
            this.BSkip.Location = new System.Drawing.Point(149, 365);
            this.BSkip.Name = "BSkip";
            this.BSkip.Size = new System.Drawing.Size(75, 23);
            this.BSkip.TabIndex = 61;
            this.BSkip.Text = "Skip";
            this.BSkip.UseVisualStyleBackColor = true;
            this.BSkip.Visible = false;
            this.BSkip.Click += new System.EventHandler(this.BSkip_Click);
            // 
            // bConnect
            // 
            this.bConnect.Location = new System.Drawing.Point(311, 365);
            this.bConnect.Name = "bConnect";
            this.bConnect.Size = new System.Drawing.Size(75, 23);
            this.bConnect.TabIndex = 62;
            this.bConnect.Text = "Connect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.Connect_Click);
            // 
            // FTitle2
            // 
            this.FTitle2.AutoSize = true;
            this.FTitle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle2.Location = new System.Drawing.Point(4, 5);
            this.FTitle2.Name = "FTitle2";
            this.FTitle2.Size = new System.Drawing.Size(114, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Postgres Database";
            this.FTitle2.Visible = false;
            // 
            // FTitle3
            // 
            this.FTitle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle3.Location = new System.Drawing.Point(2, -7);
            this.FTitle3.Name = "FTitle3";
            this.FTitle3.Size = new System.Drawing.Size(406, 29);
            this.FTitle3.TabIndex = 64;
            this.FTitle3.Text = "ddd PostgreSQL ";
            this.FTitle3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.FTitle3.Visible = false;
            // 
            // chkSchema
            // 
            this.chkSchema.AutoSize = true;
            this.chkSchema.Location = new System.Drawing.Point(308, 75);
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
            this.label2.Location = new System.Drawing.Point(10, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 92;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tAlias
            // 
            this.tAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tAlias.Location = new System.Drawing.Point(92, 73);
            this.tAlias.Name = "tAlias";
            this.tAlias.Size = new System.Drawing.Size(209, 20);
            this.tAlias.TabIndex = 91;
            this.tAlias.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
            // 
            // bhelp
            // 
            this.bhelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bhelp.ForeColor = System.Drawing.SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.Location = new System.Drawing.Point(320, 2);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(27, 25);
            this.bhelp.TabIndex = 193;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new System.EventHandler(this.bhelp_Click);
            // 
            // tPort
            // 
            this.tPort.Location = new System.Drawing.Point(92, 65);
            this.tPort.MaxLength = 6;
            this.tPort.Name = "tPort";
            this.tPort.Size = new System.Drawing.Size(52, 20);
            this.tPort.TabIndex = 194;
            // 
            // Database
            // 
            this.Database.Location = new System.Drawing.Point(92, 134);
            this.Database.Name = "Database";
            this.Database.Size = new System.Drawing.Size(293, 20);
            this.Database.TabIndex = 195;
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(10, 103);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 205;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(92, 99);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(209, 20);
            this.tSchema.TabIndex = 204;
            // 
            // tabProp
            // 
            this.tabProp.Controls.Add(this.tabPage1);
            this.tabProp.Controls.Add(this.tabPage2);
            this.tabProp.Location = new System.Drawing.Point(-1, 128);
            this.tabProp.Name = "tabProp";
            this.tabProp.SelectedIndex = 0;
            this.tabProp.Size = new System.Drawing.Size(406, 193);
            this.tabProp.TabIndex = 208;
            this.tabProp.SelectedIndexChanged += new System.EventHandler(this.tabProp_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.FTitle2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.tServerName);
            this.tabPage1.Controls.Add(this.lblPort);
            this.tabPage1.Controls.Add(this.tPort);
            this.tabPage1.Controls.Add(this.loginComponent);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.Database);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(398, 167);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Connection Properties";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label8);
            this.tabPage2.Controls.Add(this.tStringConn);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(398, 167);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Connection String";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label8.Location = new System.Drawing.Point(8, 10);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(274, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "(Note: Only ADO.NET connection strings are supported.)";
            // 
            // tStringConn
            // 
            this.tStringConn.Location = new System.Drawing.Point(6, 26);
            this.tStringConn.Name = "tStringConn";
            this.tStringConn.Size = new System.Drawing.Size(385, 135);
            this.tStringConn.TabIndex = 1;
            this.tStringConn.Text = "";
            // 
            // loginComponent
            // 
            this.loginComponent.bEyeLeft = 334;
            this.loginComponent.bPadlockLeft = 360;
            this.loginComponent.EyeButtonEnabled = true;
            this.loginComponent.IsPadLocked = false;
            this.loginComponent.Location = new System.Drawing.Point(4, 85);
            this.loginComponent.LockEnabled = false;
            this.loginComponent.Margin = new System.Windows.Forms.Padding(4);
            this.loginComponent.Name = "loginComponent";
            this.loginComponent.Password = "";
            this.loginComponent.PasswordLeft = 88;
            this.loginComponent.PasswordWidth = 244;
            this.loginComponent.Size = new System.Drawing.Size(386, 49);
            this.loginComponent.TabIndex = 198;
            this.loginComponent.Username = "";
            this.loginComponent.UsernameLeft = 88;
            this.loginComponent.UsernameWidth = 294;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.ComboDeviceWidth = 85.42857F;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(41, 321);
            this.cbAgent.Margin = new System.Windows.Forms.Padding(4);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(389, 29);
            this.cbAgent.TabIndex = 0;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.changeDsButton1.CurrentDatasourceType = EvveRo.RENBELIX.DataSource_Type.POSTGRES;
            this.changeDsButton1.Location = new System.Drawing.Point(373, 3);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(23, 23);
            this.changeDsButton1.TabIndex = 196;
            // 
            // CTDataSPostgres
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 417);
            this.Controls.Add(this.tabProp);
            this.Controls.Add(this.lSchema);
            this.Controls.Add(this.tSchema);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.changeDsButton1);
            this.Controls.Add(this.bhelp);
            this.Controls.Add(this.chkSchema);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tAlias);
            this.Controls.Add(this.FTitle3);
            this.Controls.Add(this.bConnect);
            this.Controls.Add(this.BSkip);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSPostgres";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Postgres";
            this.Load += new System.EventHandler(this.DataS_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabProp.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Not assigned in InitializeComponent, so Dispose skips it unless something else sets it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox tServerName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lResale;
        private System.Windows.Forms.Button bSave;
        private System.Windows.Forms.Button BSkip;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tAlias;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.TextBox tPort;
        private System.Windows.Forms.TextBox Database;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.CustomControls.StandardLogin loginComponent;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;
        /// <summary>
        /// Page order matters: index 0 holds the connection fields and index 1 the raw connection
        /// string.
        /// </summary>
        private System.Windows.Forms.TabControl tabProp;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.RichTextBox tStringConn;
    }
}
