/*
 * Collects an alias, a schema option and an agent device for a Clickup-type data source, checks
 * that a fixed SQL Server connection opens, then writes the data source row to the metadata
 * database and mirrors it in Default.dicDataSource. Clicking Connect runs Validate, then a test
 * open and close, then SaveDsSqlServer, then refills the dictionary. The constructor sets
 * currDataSource, and its key decides whether the save updates an existing row or inserts a new
 * one. After an insert, currDataSource is replaced by the new entry, so the refill uses the new
 * key.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

using ds.tools.lib;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using DSDatasource = EvveRo.RENBELIX.Model.DSDatasource;

namespace EvveRo
{
    public class CTDataClickup : Form
    {
        public CTDataClickup()
        {
            InitializeComponent();
            // Center form
            StartPosition = FormStartPosition.CenterScreen;
            // The default constructor starts from the dictionary entry under key 0, and that key
            // is what the save batch later receives as @vDataSource_Key.
            currDataSource = Default.dicDataSource[0];
        }

        public CTDataClickup(Int32 dsKey)
        {
            InitializeComponent();
            // Uses the caller's key to pick the entry that this form edits.
            currDataSource = Default.dicDataSource[dsKey];
        }

        DSDatasource _currDataSource;
        public DSDatasource currDataSource
        {
            get { return _currDataSource; }
            set { _currDataSource = value; }
        }

        private void BCommit_Click(object sender, EventArgs e) // Committing SQL Server connection
        {
            if (!Validate(tDNS.Text.Trim()))
                return;

            // New connection
            String sDataSource_StringConnect = @"Data Source=warehouse.example;Initial Catalog=clickup;User ID=sa;Password=;";
            // The value returned here, not the literal above, is used both for the test open and
            // as the cached connection string.
            sDataSource_StringConnect = MetadataSystemBase.InsertTrustedConnection(sDataSource_StringConnect);

            // Try to open connection 
            try
            {
                using (SqlConnection l_sconnection = new SqlConnection(sDataSource_StringConnect))
                {
                    // Opening and closing at once only proves the server is reachable with these
                    // settings; on failure the catch shows the error and returns before anything
                    // is saved.
                    l_sconnection.Open();
                    l_sconnection.Close();
                }
            }
            catch (Exception sError)
            {
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + "" + sError.Message, this.Text.ToString(),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            // Save user connection
            try
            {
                // Any exception from the save, including a non-numeric device value or a failed
                // database call, goes to the second catch with the same message. The refill runs
                // even when SaveDsSqlServer returned early on the block flag or on a 0 key.
                SaveDsSqlServer(sDataSource_StringConnect);

                // Fill dictionary datasouce with a single data sources for a unique entity
                Default.FillDictionaryDatasource(currDataSource?.vDataSource_Key ?? 0);
            }

            // Fail
            catch (Exception sError)
            {
                MessageBox.Show("The connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + "" + sError.Message, this.Text.ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
        }

        // Alias name control
        private bool Validate(String textField)
        {
            // The checks run in order and stop at the first failure. textField only appears in the
            // messages, because each check reads tDNS.Text itself.
            if (AliasContainsDefaultName())
            {
                MessageBox.Show("You need to name the Alias in a more contested way. \r\nThe name '" + textField + "' is too generic it could confuse you in the near future!",
                                this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                return false;
            }

            // Check special characters
            if (!Default.ValidTextName(tDNS.Text))
            {
                MessageBox.Show("Invalid characters in. The name \r\n'" + textField + "' are not allowed!",
                            this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return false;
            }

            // Check same name
            if (currDataSource != null)
            {
                // The duplicate-name check passes the form caption and the current key, and this
                // method returns false without a message of its own. The check is skipped when
                // currDataSource is null.
                if (Default.SearchSameDsn(tDNS.Text, this.Text, currDataSource.vDataSource_Key))
                    return false;
            }
            return true;
        }

        // Check alias default content name
        private Boolean AliasContainsDefaultName()
        {
            // The test ignores case, so any alias containing the trimmed default new-source name
            // anywhere, or an alias that is empty or whitespace, counts as generic.
            return ((tDNS.Text.ToUpper().Contains(Default.SDataSource_NewName.ToUpper().Trim()) || String.IsNullOrEmpty(tDNS.Text.Trim())));
        }

        private void SaveDsSqlServer(String sDataSource_StringConnect)
        {
            // ds source values 
            String sDWCommit_DsSourceName = tDNS.Text.Trim();
            // When the box is checked, the schema is the trimmed alias. Otherwise it is null,
            // which is sent to SQL as DBNull.
            String sSchema = (checkBox1.Checked ? tDNS.Text.Trim() : null);

            // A non-empty block flag logs the reason and returns before any database write or
            // dictionary change, and the form stays open.
            if (!string.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogMkBlock))
            {
                Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify, "", Default.gAppCnstETLProdNam, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                return;
            }

            DSCCrypto dsCrypto = new DSCCrypto();
            // The database row stores this encrypted value, while the cached entry built below
            // keeps an empty password.
            String sCrypPassword = dsCrypto.PSencrypt("<password>", false);

            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName + " - " + DSTimers.GALVAZAActivateName, "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

            #region Mount Query
            // The first two UPDATEs stamp the session and the entity. A SELECT assignment that
            // matches no row leaves @DS_Key at 0, so a missing or disabled key inserts a new row
            // and returns SCOPE_IDENTITY(). Otherwise the batch updates that row and returns the
            // same key. Either branch yields one single-column row for ExecuteScalar.
            String cCmd =
            @"
                DECLARE @DS_Key INT = 0;
                UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE() WHERE [RunID] = @RunID;
                UPDATE [Entity] SET [Page_Source_SavedAt] = GETDATE(), [Page_Source_EditingUser] = @EditingUser, [UpdatedAt] = GETDATE() WHERE [Entity_Key] = @Entity_Key;
                SELECT @DS_Key = [DataSource_Key] FROM [DataSource] WHERE [DataSource_Key] = @vDataSource_Key AND [Enabled] = 1;
                IF @DS_Key = 0
                BEGIN
                    INSERT INTO [DataSource] ([Entity_Key], [TypeDesc], [TypeID], [Enabled], [Username], [PasswordE], [Name], [ServerName], [DBName], [Schema], [CreatedAt], [UpdatedAt], [AuthenticationType], [DeviceFullName],AgentDevice_Key,[LineOwnerID])
                    VALUES (@Entity_Key, 'Clickup', 10, 1, @Username, @CryptoPassword, @DsSourceName, @ServerName, @DBName, @Schema, GETDATE(), GETDATE(), @AuthenticationType, @DeviceName, @AgentKey, @OwnerId);
                    SELECT SCOPE_IDENTITY() AS DataSource_Key;
                END
                ELSE
                BEGIN
                    UPDATE [DataSource]  
                    SET [Entity_Key] = @Entity_Key, [TypeDesc] = 'Clickup', [TypeID] = 10, [Enabled] = 1, [Username] = @Username,
                    [PasswordE] = @CryptoPassword, [Name] = @DsSourceName, [ServerName] = @ServerName, [DBName] = @DBName,
                    [Schema] = @Schema, [UpdatedAt] = GETDATE(), [AuthenticationType] = @AuthenticationType, 
                    [DeviceFullName] = @DeviceName, AgentDevice_Key = @AgentKey ,[LineOwnerID] = @OwnerId
                        WHERE [DataSource_Key] = @vDataSource_Key;
                    SELECT @DS_Key AS DataSource_Key;
                END";

            // The designer default is "-1", so if no device is chosen the row is saved with agent
            // key -1.
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());

            // currDataSource must be non-null here because its key is read directly. An empty
            // vEntity_Key is sent as -1.
            SqlParameter[] cParams = new SqlParameter[] {
                    new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value = currDataSource.vDataSource_Key },
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                    new SqlParameter("@Username", SqlDbType.VarChar) { Value = "sa" },
                    new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
                    new SqlParameter("@ServerName", SqlDbType.VarChar) { Value = "warehouse.example" },
                    new SqlParameter("@DBName", SqlDbType.VarChar) { Value = "clickup" },
                    new SqlParameter("@Schema", SqlDbType.VarChar) { Value = sSchema ?? (object)DBNull.Value },
                    new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = sCrypPassword },
                    new SqlParameter("@AuthenticationType", SqlDbType.Int) { Value = 1 },
                    new SqlParameter("@DeviceName", SqlDbType.VarChar, 200) { Value = DSUtil.DSAgentFullName(dsAgentKey) },
                    new SqlParameter("@AgentKey", SqlDbType.Int) { Value = dsAgentKey },
                    new SqlParameter("@RunID", SqlDbType.VarChar) { Value = Convert.ToString(DSConstantArea.EnvrmProcessID) ?? string.Empty },
                    new SqlParameter("@EditingUser", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() },
                    new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = Convert.ToString(DSConstantArea.OwnerId) ?? string.Empty }
                };
            #endregion

            object dsKeyObj = MainConnector.MetaDataSystem.ExecuteScalar(cCmd, cParams);
            // SCOPE_IDENTITY() comes back as a decimal and Convert.ToInt32 narrows it, while a
            // null result becomes 0 and leads to the error branch.
            int dsKey = Convert.ToInt32(dsKeyObj);

            if (dsKey != 0)
            {
                // A key not yet cached means the row was just inserted or was never loaded. A new
                // entry is built and made current so the caller's refill targets it.
                if (!Default.dicDataSource.ContainsKey(dsKey))
                {
                    // Create a new DSDatasource object
                    DSDatasource newDatasource = new DSDatasource()
                    {
                        vDataSource_TypeID = 10,             // ID of the Clickup type
                        vDataSource_ServerName = "warehouse.example",  // Server name
                        vDataSource_DBName = "clickup",          // Database name
                        vDataSource_Username = "",      // Username
                        vDataSource_Password = "",      // Password
                        vDataSource_AutenticationType = 1,   // Authentication type
                        vDataSource_PwdLocked = false,       // Password lock status
                        vDataSource_ConnectionStrings = sDataSource_StringConnect, // Connection string
                        vDataSource_Key = dsKey,             // Key generated by the database
                        vDataSource_Name = sDWCommit_DsSourceName, // Datasource name from the connection form
                        vDataSource_Schema = sSchema,        // Schema from the connection form
                        vDataSource_Alias = sDWCommit_DsSourceName,  // Datasource Alias name from the connection form
                        vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = int.Parse(cbAgent.SelectedValue)
                    };

                    // Add the new datasource to the dictionary
                    Default.dicDataSource.Add(dsKey, newDatasource);

                    // Update the `currDataSource` to the new datasource
                    currDataSource = newDatasource;
                }
                else
                {
                    // Invoke Function to edit the datasource using DSToolkit
                    DSToolkit.DSDatasourceEdit(currDataSource.vDataSource_Key, (dtsAux) =>
                    {
                        // Edits the cached entry in place through DSToolkit, using the key of
                        // currDataSource, with the same values as a new entry. Only this path also
                        // clears Out_Schema.
                        dtsAux.vDataSource_TypeID = 10;
                        dtsAux.vDataSource_ServerName = "warehouse.example";
                        dtsAux.vDataSource_DBName = "clickup";
                        dtsAux.vDataSource_Username = "";
                        dtsAux.vDataSource_Password = "";
                        dtsAux.vDataSource_AutenticationType = 1;
                        dtsAux.vDataSource_PwdLocked = false;
                        dtsAux.vDataSource_ConnectionStrings = sDataSource_StringConnect;
                        dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Schema = sSchema;
                        dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
                        dtsAux.vDataSource_Out_Schema = string.Empty;
                        dtsAux.vDataSource_DeviceFullName = DSUtil.DSAgentFullName(dsAgentKey);
                        dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                    });
                }
                #region Update LastAssignDate
                // Records the assignment for the chosen device before the form closes.
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);
                #endregion
                Close();
            }
            else
            {
                // With a 0 key nothing is cached and the form stays open.
                MessageBox.Show("The connection failed. Please check the credentials", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #region Codigo Gerado pelo Windows Forms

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.FTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.userToken = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tDNS = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.cURL = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.BSave = new System.Windows.Forms.Button();
            this.BCommit = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // FTitle
            // 
            this.FTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FTitle.Image = global::EvveRo.Properties.Resources.Clickup_24x24;
            this.FTitle.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FTitle.Location = new System.Drawing.Point(131, 27);
            this.FTitle.Name = "FTitle";
            this.FTitle.Size = new System.Drawing.Size(155, 29);
            this.FTitle.TabIndex = 41;
            this.FTitle.Text = "Clickup";
            this.FTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.Location = new System.Drawing.Point(-4, 80);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(408, 14);
            this.pictureBox1.TabIndex = 42;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // userToken
            // 
            this.userToken.Location = new System.Drawing.Point(96, 147);
            this.userToken.MaxLength = 50;
            this.userToken.Name = "userToken";
            this.userToken.Size = new System.Drawing.Size(295, 20);
            this.userToken.TabIndex = 201;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(326, 100);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(65, 17);
            this.checkBox1.TabIndex = 200;
            this.checkBox1.Text = "Schema";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.label2.Location = new System.Drawing.Point(9, 102);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 199;
            this.label2.Text = "Alias:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tDNS
            // 
            this.tDNS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tDNS.Location = new System.Drawing.Point(96, 99);
            this.tDNS.Name = "tDNS";
            this.tDNS.Size = new System.Drawing.Size(224, 20);
            this.tDNS.TabIndex = 198;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(9, 153);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(59, 13);
            this.lblPort.TabIndex = 197;
            this.lblPort.Text = "User token";
            // 
            // cURL
            // 
            this.cURL.Location = new System.Drawing.Point(96, 124);
            this.cURL.Name = "cURL";
            this.cURL.Size = new System.Drawing.Size(295, 20);
            this.cURL.TabIndex = 195;
            this.cURL.Text = "https://api.clickup.com/api/v2/";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 127);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 196;
            this.label1.Text = "URL";
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(154, 232);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 204;
            this.bCancel.Text = "Back";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // BSave
            // 
            this.BSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BSave.Location = new System.Drawing.Point(235, 232);
            this.BSave.Name = "BSave";
            this.BSave.Size = new System.Drawing.Size(75, 23);
            this.BSave.TabIndex = 203;
            this.BSave.Text = "Save";
            this.BSave.UseVisualStyleBackColor = true;
            // 
            // BCommit
            // 
            this.BCommit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BCommit.Location = new System.Drawing.Point(316, 232);
            this.BCommit.Name = "BCommit";
            this.BCommit.Size = new System.Drawing.Size(75, 23);
            this.BCommit.TabIndex = 202;
            this.BCommit.Text = "Connect";
            this.BCommit.UseVisualStyleBackColor = true;
            this.BCommit.Click += new System.EventHandler(this.BCommit_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(1, 213);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(408, 1);
            this.panel1.TabIndex = 205;
            // 
            // cbAgent
            // 
            this.cbAgent.AgentLabel = "Device:";
            this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.cbAgent.HaveWTS = false;
            this.cbAgent.Location = new System.Drawing.Point(9, 173);
            this.cbAgent.Name = "cbAgent";
            this.cbAgent.SelectedText = "";
            this.cbAgent.SelectedValue = "-1";
            this.cbAgent.Size = new System.Drawing.Size(386, 29);
            this.cbAgent.TabIndex = 206;
            // 
            // CTDataClickup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(401, 267);
            this.Controls.Add(this.cbAgent);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.BSave);
            this.Controls.Add(this.BCommit);
            this.Controls.Add(this.userToken);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tDNS);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.cURL);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.FTitle);
            this.Name = "CTDataClickup";
            this.Text = "CTDataClickup";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Remains null unless the designer adds components, which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label FTitle;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox userToken;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Alias input, read by validation, as the saved name and alias, and as the schema when
        /// checkBox1 is checked.
        /// </summary>
        private System.Windows.Forms.TextBox tDNS;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox cURL;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button BSave;
        private System.Windows.Forms.Button BCommit;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Its SelectedValue string is parsed as the agent device key when saving.
        /// </summary>
        private EvveRo.CustomControls.DSComboDevices cbAgent;

        #endregion
    }
}
