namespace EvveRo
{
    using EvveRo.CustomControls;
    using EvveRo.RENBELIX.Model;
    using Microsoft.Data.SqlClient;
    using System.Windows.Forms;

    public class CTDataSOracle : Form
    {
        public DSDatasource currDataSource { set; get; }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public CTDataSOracle()
        {
            this.InitializeComponent();
            this.currDataSource = Default.dicDataSource[0];
        }

        public CTDataSOracle(int dsKey)
        {
            this.InitializeComponent();
            this.currDataSource = Default.dicDataSource[dsKey];
        }

        public bool Inserting { get; set; }
        private string MountConnectionOracle()
        {
            string connectionString;

            if (this.tStringConn.Text.Trim() != string.Empty)
            {
                connectionString = this.tStringConn.Text;
                return connectionString;
            }

            try
            {
                if (rdbTNS.Checked)
                {
                    connectionString =
                        "DATA SOURCE=" + this.tServiceName.Text.Trim() + ";USER ID="
                        + this.loginComponent.Username.Trim() + ";PASSWORD='"
                        + this.loginComponent.Password.Trim() + "';PERSIST SECURITY INFO=True";
                }
                else
                {
                    connectionString =
                        "Data Source=" + this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim()
                        + "/" + this.tServiceName.Text.Trim() + ";Persist Security Info=True;User ID="
                        + this.loginComponent.Username.Trim() + ";Password=" + this.loginComponent.Password.Trim()
                        + ";";
                }
            }
            catch (System.Exception)
            {
                connectionString = string.Empty;
            }

            return connectionString;
        }



        private void bCancel_Click(object sender, System.EventArgs e)
        {
            if (Default.dataSourceToChange != null)
            {
                Default.dataSourceToChange.CopyNoPK(this.currDataSource);
                Default.dataSourceToChange = null;
            }

            this.Close();
        }

        private void DataS_Load(object sender, System.EventArgs e)
		{
            this.cbAgent.SelectedValue = this.currDataSource.vDataSource_AgentDevice_Key.ToString();
            Default.gAppFlagLockAtivate = false;
            if (this.chkSchema.Enabled)
            {
                try
                {
                    this.chkSchema.Checked = !string.IsNullOrEmpty(this.currDataSource.vDataSource_Schema);
                }
                catch(System.Exception)
                {
                    this.chkSchema.Checked = false;
                }

            }

            if (this.currDataSource != null)
            {
                string[] ipSplit = this.currDataSource.vDataSource_ServerName.ToString().Trim().Split(':');
                try
                {
                    bool isDefault = ipSplit.Length > 1 && !string.IsNullOrEmpty(ipSplit[1]);
                    rdbDefault.Checked = isDefault;
                    rdbTNS.Checked = !rdbDefault.Checked;

                    if (isDefault)
                    {
                        this.tServerName.Text = ipSplit[0];
                        this.tPort.Text = string.IsNullOrEmpty(ipSplit[1]) ? "3306" : ipSplit[1];
                    }
                    else
                    {
                        this.tServerName.Text = string.Empty;
                        this.tPort.Text = string.Empty;
                    }

                    EnableDisableTNS();
                }
                catch
                {

                }

                this.tAlias.Text = this.currDataSource.vDataSource_Alias != null ? this.currDataSource.vDataSource_Alias.Trim() : "";
                this.loginComponent.Username = this.currDataSource.vDataSource_Username.Trim();
                this.loginComponent.Password = this.currDataSource.vDataSource_Password.Trim();
                this.loginComponent.IsPadLocked = this.currDataSource.vDataSource_PwdLocked;

                this.chkSchema.Enabled = !EvveRo.RENBELIX.DSDataWarehouse.MultiTenant;
                this.tSchema.Enabled = this.lSchema.Enabled = this.chkSchema.Checked;
                this.tSchema.Text = this.currDataSource.vDataSource_Schema?.ToString().Trim() ?? string.Empty;
                this.tServiceName.Text = currDataSource.vDataSource_DBName.Trim();
                this.tStringConn.Text = this.currDataSource.vDataSource_SqlConString.ToString().Trim();
            }

            this.lResale.Text = Default.sInterface_footnote.ToString().Trim();

            if (Default.gAppFlagInstall_Config_Mode)
            {
                this.bConnect.Visible = true;
                this.bSave.Visible = false;
                this.bCancel.Visible = false;
                this.FTitle.Visible = false;
                this.FTitle2.Visible = true;
                this.FTitle3.Visible = true;
                this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
                this.FTitle3.Location = new System.Drawing.Point(0, 22);
            }

            this.changeDsButton1.RemoveCurrentDSoption();
            this.changeDsButton1.Visible = Default.changeDataSource < 0 && this.currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;

            Default.ConfigNavgate = 0;
            Default.gAppFlagLockAtivate = true;

            if (this.tStringConn.Text.Trim() != string.Empty)
            {
                this.tabProp.SelectedIndexChanged -= this.tabProp_SelectedIndexChanged;
                this.tabProp.SelectedTab = this.tabProp.Controls[1] as TabPage;
                this.tabProp.SelectedIndexChanged += this.tabProp_SelectedIndexChanged;
            }
        }

        private bool Validate(string textField)
        {
            bool flagValidData = true;

            if (rdbDefault.Checked)
            {
                if (string.IsNullOrEmpty(this.tServerName.Text.Trim()) || string.IsNullOrEmpty(this.tPort.Text.Trim()))
                {
                    System.Windows.Forms.MessageBox.Show(@"When a Default connection is checked, the server name and port fields must be filed!", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return false;
                }
            }

            return flagValidData;
        }

        private void Connect_Click(object sender, System.EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(this
                    ,
                     delegate ()
                     {
                         DSDatasource.Connect(this.currDataSource.vDataSource_Key,
                                DSC.Add_Activity_Code.Monitor);
                     },
                     delegate ()
                     {
                         return this.Save();
                     }
             );
        }

        private void Save_Click(object sender, System.EventArgs e)
        {
            CTBase.ExecuteSaveRoutine(
                    this
                    ,
                     delegate ()
                     {

                     },
                     delegate ()
                     {

                         return this.Save();
                     }
             );
        }

        protected int Save()
        {
            int lastKey = 0;

            if (!CTBase.IfNotValidExitWithoutChangeDataSource(this.tAlias.Text.Trim(),this.currDataSource) || !this.Validate(this.tAlias.Text.Trim()))
            {
                this.DialogResult = DialogResult.None;
                return lastKey;
            }

            currDataSource.vDataSource_Status = DSC.DataSourceStatus.None;
            
            try
            {
                string connectionString = string.Empty;

                if (tStringConn.Text.Trim() != string.Empty)
                {
                    connectionString = tStringConn.Text.Trim();
                }
                else
                {
                    connectionString = this.MountConnectionOracle();
                }

                lastKey = this.SaveDsOracle(connectionString);
                Default.ConfirmReturn = false;
                Default.changeDataSource = -1;

            }
            catch (System.Exception exc)
            {
                currDataSource.vDataSource_Status = DSC.DataSourceStatus.Unavailable;
                System.Windows.Forms.MessageBox.Show(string.Format("[DS ERROR : 0409.{0}] - The Oracle connection failed. Please check the credentials: ", DSC.DSToolkitBase.LineNumber()) + DSC.DSConstantArea.gAppCstLineSkip + exc.Message, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }

            return lastKey;
        }

        private int SaveDsOracle(string sDataSource_ConnectionStrings)
		{
			int lastKey = 0;

			string sDWCommit_DsSourceName = this.tAlias.Text.Trim();
			string sSchema = chkSchema.Checked ? tSchema.Text : null;

			if (!string.IsNullOrEmpty(DSC.DSInstanceControl.WatchDog_MkBlock))
			{
				Default.DSUtilLog(
								  "These changes cannot be saved because, "
								+ DSC.DSInstanceControl.WatchDog_Notify
								,
								""
								, DSC.DSConstantArea.ETLExecutableName
								, 39
								, ds.tools.lib.DSLog.gAppFlagDebugO_on
								, ds.tools.lib.DSLog.bDebug_on
								, DSC.DSConstantArea.ComandLineAtive
								, true
								, 0
								, 0
						);

				return lastKey;
			}
			string encryptedPassword = this.loginComponent.EncryptPassword();
			Default.DSUtilLog(
								  DSC.DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName
							   + " - " + DSC.DSTimers.GALVAZAActivateName
							, ""
							, DSC.DSConstantArea.ETLExecutableName
							, 100
							, true
							, ds.tools.lib.DSLog.bDebug_on
							, DSC.DSConstantArea.ComandLineAtive
							, false
							, 0
							, 0
						);

			// Updating DS
			string _query
				= @"
                Declare @DS_Key int = 0; 
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
				UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key; 
                SELECT @DS_Key = [DataSource_key] FROM [DataSource] where [DataSource_key] = @vDataSource_Key AND Enabled = 1
                If @DS_Key = 0
                Begin
                  INSERT INTO [DataSource]
                    ([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[ServerName],[DBName], [Schema],CreatedAt,UpdatedAt, DeviceFullName,AgentDevice_Key,TagIn,[LineOwnerID],[SqlConnString])
                    VALUES(@Entity_Key,'Oracle',9 , 1, @Username,@sCryptoPassword,@DsSourceName,@ServerName,@tServiceName,@sSchema,getdate(),getdate(), @DeviceName,@AgentKey,1,@OwnerId,@SqlConnString)
                   SELECT SCOPE_IDENTITY() AS DataSource_key
                end
                else
                Begin
                    UPDATE [DataSource]   
                      SET
                        [Entity_Key] = @Entity_Key, TypeDesc = 'Oracle',[TypeID] = 9,[Enabled] = 1 ,[Username] = @Username, 
                        [PasswordE] = @sCryptoPassword ,[Name] = @DsSourceName,[ServerName] = @ServerName,
                        [DBName] = @tServiceName, [Schema] = @sSchema,UpdatedAt = getdate(), 
						DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey,
						[LineOwnerID] = @OwnerId,[SqlConnString] = @SqlConnString
							Where [DataSource_key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_key
                end";

            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());

            SqlParameter[] parameter = new SqlParameter[] {
					new SqlParameter("@vDataSource_Key", System.Data.SqlDbType.Int) { Value = this.currDataSource.vDataSource_Key }
                        , new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = Default.vEntity_Key }
						, new SqlParameter("@Username", System.Data.SqlDbType.VarChar) { Value = this.loginComponent.Username.Trim() }
						, new SqlParameter("@DsSourceName", System.Data.SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName }
						, new SqlParameter("@ServerName", System.Data.SqlDbType.VarChar) { Value = rdbTNS.Checked ? "TNS" : this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim() }
						, new SqlParameter("@tServiceName", System.Data.SqlDbType.VarChar) { Value = this.tServiceName.Text }
						, new SqlParameter("@sSchema", System.Data.SqlDbType.VarChar) { Value = sSchema == null ? (object) System.DBNull.Value : sSchema }
						, new SqlParameter("@sCryptoPassword", System.Data.SqlDbType.VarChar) { Value = encryptedPassword }
						, new SqlParameter("@DeviceName", System.Data.SqlDbType.VarChar, 200) { Value = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey) }
						, new SqlParameter("@AgentKey", System.Data.SqlDbType.Int) { Value = this.cbAgent.SelectedValue }
                        , new SqlParameter("@SqlConnString", System.Data.SqlDbType.VarChar) { Value = DSToolkit.WithoutPassword(this.tStringConn.Text, this.loginComponent.Password) }
                        , new SqlParameter("@RunID", System.Data.SqlDbType.VarChar) { Value = string.Empty + DSC.DSConstantArea.EnvrmProcessID }
                        , new SqlParameter("@EditingUser", System.Data.SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() }
                        , new SqlParameter("@OwnerId", System.Data.SqlDbType.VarChar) { Value = string.Empty + DSC.DSConstantArea.OwnerId }
                    };

            lastKey
                = System.Convert.ToInt32(
                              DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(_query, parameter)
                             );

            if (lastKey != 0)
            {
                if (!Default.dicDataSource.ContainsKey(lastKey))
                {
                    DSDatasource dsNew = new DSDatasource()
                    {
                        vDataSource_TypeID = 9
                        ,
                        vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim()
                        ,
                        vDataSource_DBName = this.tServiceName.Text.Trim()
                        ,
                        vDataSource_Username = this.loginComponent.Username.Trim()
                        ,
                        vDataSource_Password = this.loginComponent.Password.Trim()
                        ,
                        vDataSource_AutenticationType = 0
                        ,
                        vDataSource_PwdLocked = this.loginComponent.LockEnabled
                        ,
                        vDataSource_ConnectionStrings = sDataSource_ConnectionStrings
                        ,
                        vDataSource_Key = lastKey
                        ,
                        vDataSource_Name = sDWCommit_DsSourceName
                        ,
                        vDataSource_Schema = sSchema
                        ,
                        vDataSource_Alias = sDWCommit_DsSourceName
                        ,
                        vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey)
                        ,
                        vDataSource_AgentDevice_Key = dsAgentKey
                        ,
                        vDataSource_SqlConString = this.tStringConn.Text
                    };
                    Default.dicDataSource.Add(lastKey, dsNew);
                    this.currDataSource = dsNew;
                }
                else
                {
                    DSToolkit.DSDatasourceEdit(this.currDataSource.vDataSource_Key, delegate (DSDatasource dtsAux)
                    {
                        dtsAux.vDataSource_TypeID = 9;
                        dtsAux.vDataSource_ServerName = this.tServerName.Text.Trim() + ":" + this.tPort.Text.Trim();
                        dtsAux.vDataSource_DBName = this.tServiceName.Text.Trim();
                        dtsAux.vDataSource_Username = this.loginComponent.Username.Trim();
                        dtsAux.vDataSource_Password = this.loginComponent.Password.Trim();
                        dtsAux.vDataSource_AutenticationType = 0;
                        dtsAux.vDataSource_PwdLocked = this.loginComponent.LockEnabled;
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = ds.tools.lib.DSUtil.DSWSFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                        dtsAux.vDataSource_SqlConString = this.tStringConn.Text;
                    });
                }

                CTBase.SetUpdatedAt_byDSource();

                DSC.DatabaseObjects.MetaData.DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                return lastKey;
            }

            System.Windows.Forms.MessageBox.Show(string.Format("[DS ERROR : 0409.{0}] - The Oracle connection failed. Please check the credentials", DSC.DSToolkitBase.LineNumber()), this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            return 0;

		}

		private void BSkip_Click(object sender, System.EventArgs e)
		{
            Default.ConfigNavgate = 2;
            this.Close();
        }

        private void bhelp_Click(object sender, System.EventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = new System.Diagnostics.ProcessStartInfo("https://help.vendor.example/ds/etl-for-oracle");
            process.Start(); 
        }

        private void tDNS_TextChanged(object sender, System.EventArgs e)
        {
            if (this.tAlias.Text.ToUpper().Equals("DW"))
            {
                System.Windows.Forms.MessageBox.Show(DSC.DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }

        private void EnableDisableButtons(bool _enabled = false)
        {
            this.bSave.Enabled = _enabled;
            this.bConnect.Enabled = _enabled;
        }

        private void rdbTNS_CheckedChanged(object sender, System.EventArgs e)
        {
            this.EnableDisableTNS();
        }

        private void rdbDefault_CheckedChanged(object sender, System.EventArgs e)
        {
            EnableDisableTNS();
        }

        private void EnableDisableTNS()
        {
            this.tPort.Enabled = this.tServerName.Enabled = rdbDefault.Checked;
        }

        private void tServiceName_TextChanged(object sender, System.EventArgs e)
		{
            if (this.tServiceName.Text.Trim() == string.Empty)
            {
                this.tAlias.Text = Default.SDataSource_NewName + "(Oracle)";
            }
        }

        private void chkSchema_CheckedChanged(object sender, System.EventArgs e)
        {
            this.tSchema.Enabled = this.lSchema.Enabled = this.chkSchema.Checked;
            if (this.chkSchema.Checked && this.tSchema.Text.Trim() == string.Empty)
            {
                this.tSchema.Text = this.tAlias.Text;
            }
            else if (!this.chkSchema.Checked)
            {
                this.tSchema.Text = string.Empty;
            }
        }

        private void tabProp_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (tabProp.SelectedIndex == 0)
            {
                this.currDataSource.vDataSource_ConnectionStrings = this.tStringConn.Text = "";
            }
            else
            {
                this.tStringConn.Text = this.MountConnectionOracle();
                this.currDataSource.vDataSource_ConnectionStrings = this.tStringConn.Text;
            }
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CTDataSOracle));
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
            this.bConnect = new System.Windows.Forms.Button();
            this.FTitle2 = new System.Windows.Forms.Label();
            this.FTitle3 = new System.Windows.Forms.Label();
            this.chkSchema = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tAlias = new System.Windows.Forms.TextBox();
            this.bhelp = new System.Windows.Forms.Button();
            this.tPort = new System.Windows.Forms.TextBox();
            this.tServiceName = new System.Windows.Forms.TextBox();
            this.rdbDefault = new System.Windows.Forms.RadioButton();
            this.rdbTNS = new System.Windows.Forms.RadioButton();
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
            this.label6.Size = new System.Drawing.Size(75, 13);
            this.label6.TabIndex = 51;
            this.label6.Text = "Service name:";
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
            this.FTitle.Image = global::EvveRo.Properties.Resources.Oracle24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(123, 22);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(151, 29);
            this.FTitle.TabIndex = 40;
            this.FTitle.Text = "Oracle ";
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
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 37;
            this.label1.Text = "Host name:";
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
            this.FTitle2.Size = new System.Drawing.Size(102, 13);
            this.FTitle2.TabIndex = 63;
            this.FTitle2.Text = "Oracle Database";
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
            this.FTitle3.Text = "ddd Oracle ";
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
            this.label2.Location = new System.Drawing.Point(53, 76);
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
            // tServiceName
            // 
            this.tServiceName.Location = new System.Drawing.Point(92, 134);
            this.tServiceName.Name = "tServiceName";
            this.tServiceName.Size = new System.Drawing.Size(293, 20);
            this.tServiceName.TabIndex = 195;
            this.tServiceName.TextChanged += new System.EventHandler(this.tServiceName_TextChanged);
            // 
            // rdbDefault
            // 
            this.rdbDefault.AutoSize = true;
            this.rdbDefault.Checked = true;
            this.rdbDefault.Location = new System.Drawing.Point(92, 20);
            this.rdbDefault.Name = "rdbDefault";
            this.rdbDefault.Size = new System.Drawing.Size(59, 17);
            this.rdbDefault.TabIndex = 196;
            this.rdbDefault.TabStop = true;
            this.rdbDefault.Text = "Default";
            this.rdbDefault.UseVisualStyleBackColor = true;
            this.rdbDefault.CheckedChanged += new System.EventHandler(this.rdbDefault_CheckedChanged);
            // 
            // rdbTNS
            // 
            this.rdbTNS.AutoSize = true;
            this.rdbTNS.Location = new System.Drawing.Point(163, 20);
            this.rdbTNS.Name = "rdbTNS";
            this.rdbTNS.Size = new System.Drawing.Size(47, 17);
            this.rdbTNS.TabIndex = 197;
            this.rdbTNS.TabStop = true;
            this.rdbTNS.Text = "TNS";
            this.rdbTNS.UseVisualStyleBackColor = true;
            this.rdbTNS.CheckedChanged += new System.EventHandler(this.rdbTNS_CheckedChanged);
            // 
            // lSchema
            // 
            this.lSchema.AutoSize = true;
            this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lSchema.Location = new System.Drawing.Point(12, 103);
            this.lSchema.Name = "lSchema";
            this.lSchema.Size = new System.Drawing.Size(80, 13);
            this.lSchema.TabIndex = 207;
            this.lSchema.Text = "Schema Name:";
            this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tSchema
            // 
            this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tSchema.Location = new System.Drawing.Point(94, 99);
            this.tSchema.Name = "tSchema";
            this.tSchema.Size = new System.Drawing.Size(207, 20);
            this.tSchema.TabIndex = 206;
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
            this.tabPage1.Controls.Add(this.loginComponent);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.tPort);
            this.tabPage1.Controls.Add(this.rdbTNS);
            this.tabPage1.Controls.Add(this.tServiceName);
            this.tabPage1.Controls.Add(this.rdbDefault);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(398, 167);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Connection Properties";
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
            this.label8.TabIndex = 202;
            this.label8.Text = "(Note: Only ADO.NET connection strings are supported.)";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tStringConn
            // 
            this.tStringConn.Location = new System.Drawing.Point(6, 26);
            this.tStringConn.Name = "tStringConn";
            this.tStringConn.Size = new System.Drawing.Size(385, 175);
            this.tStringConn.TabIndex = 0;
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
            this.loginComponent.TabIndex = 200;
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
            this.cbAgent.Size = new System.Drawing.Size(390, 29);
            this.cbAgent.TabIndex = 201;
            // 
            // changeDsButton1
            // 
            this.changeDsButton1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.changeDsButton1.CurrentDatasourceType = DSC.DataSource_Type.ORACLE;
            this.changeDsButton1.Location = new System.Drawing.Point(370, 2);
            this.changeDsButton1.Margin = new System.Windows.Forms.Padding(0);
            this.changeDsButton1.Name = "changeDsButton1";
            this.changeDsButton1.Size = new System.Drawing.Size(29, 28);
            this.changeDsButton1.TabIndex = 198;
            // 
            // CTDataSOracle
            // 
            this.AccessibleDescription = "W";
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
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.lResale);
            this.Controls.Add(this.FTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "CTDataSOracle";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PelvoTor ETL Plus - Datasource - Oracle";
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

        #endregion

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
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.Label FTitle2;
        private System.Windows.Forms.Label FTitle3;
        private System.Windows.Forms.CheckBox chkSchema;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tAlias;
        private System.Windows.Forms.Button bhelp;
        private System.Windows.Forms.TextBox tPort;
        private System.Windows.Forms.TextBox tServiceName;
        private System.Windows.Forms.RadioButton rdbDefault;
        private System.Windows.Forms.RadioButton rdbTNS;
        private EvveRo.CustomControls.ChangeDsButton changeDsButton1;
        private EvveRo.CustomControls.StandardLogin loginComponent;
        private EvveRo.CustomControls.DSComboDevices cbAgent;
        private System.Windows.Forms.Label lSchema;
        private System.Windows.Forms.TextBox tSchema;
        private System.Windows.Forms.TabControl tabProp;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.RichTextBox tStringConn;
    }
}
