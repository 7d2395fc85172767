/*
 * Edits one OData data source in a Windows Forms dialog. The Load handler copies a record from
 * Default.dicDataSource into the controls, and the change handlers keep the alias, schema and
 * credential fields in step. Save checks the alias, trims the URL and calls SaveDsOData, which
 * inserts or updates the DataSource row in one SQL batch. It then adds a new cached record, or
 * edits the cached one, under the returned key. Both the Connect and Save buttons run through
 * CTBase.ExecuteSaveRoutine, with Save as the function that yields the key. currDataSource is the
 * shared state: the constructors set it, Load reads it, and the first save of a new source
 * replaces it.
 */
using System;
using System.Windows.Forms;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using System.Data;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.Model.DSToolkit;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using ds.tools.lib;

namespace EvveRo
{
	/// <summary>
	/// Dialog for one OData source, driven by currDataSource and the static Default settings.
	/// </summary>
	public class CTDataSOdata : Form
	{
		private System.ComponentModel.IContainer components;
		private Button bCancel;
		private Label FTitle;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lResale;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox TURL;
		private System.Windows.Forms.ComboBox cAuthScheme;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown ExtractBloc;
		private System.Windows.Forms.NumericUpDown ExtractPause;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private Button bConnect;
		private Button BSkip;
		private Label FTitle2;
		private Label FTitle3;
		private Button bSave;
		private TextBox tDNS;
		private Label label2;
		private CheckBox chkSchema;
		private Button bhelp;
		private CustomControls.ChangeDsButton changeDsButton1;
		/// <summary>
		/// The record being edited. It is read in Load, by the key-based handlers and by the
		/// Connect lambda. SaveDsOData replaces it with the newly cached record when the database
		/// returns a key not yet in Default.dicDataSource.
		/// </summary>
		public DSDatasource currDataSource { get; set; }
		private CustomControls.StandardLogin loginComponent;
		private CustomControls.DSComboDevices cbAgent;
		private CustomControls.ToggleBtn unsafeDownloadToggle;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lSchema;
		private System.Windows.Forms.TextBox tSchema;
		private Label lClientID;
		private TextBox tClientID;
		/// <summary>
		/// Holds the shared secret. For a stored secret it shows only a row of asterisks, which
		/// SaveDsOData recognises and replaces with the stored value.
		/// </summary>
		private TextBox tSecret;
		private Label lSecret;

		/// <summary>
		/// Without a key, the form edits the entry stored under key 0 in Default.dicDataSource.
		/// </summary>
		public CTDataSOdata()
		{
			InitializeComponent();
			this.currDataSource = Default.dicDataSource[0];

		}
		/// <summary>
		/// Edits the entry stored under dsKey. The key must already exist in Default.dicDataSource.
		/// </summary>
		public CTDataSOdata(int dsKey)
		{
			InitializeComponent();
			this.currDataSource = Default.dicDataSource[dsKey];
		}

		/// <summary>
		/// Fills the controls from currDataSource. Default.gAppFlagLockAtivate is false while the
		/// fields are filled and is set true again as the last step.
		/// </summary>
		private void DataOdata_Load(object sender, EventArgs e)
		{
			cbAgent.SelectedValue = currDataSource.vDataSource_AgentDevice_Key.ToString();
			unsafeDownloadToggle.IsParse = currDataSource.vDataSource_AllowUnsafeDownload;
			Default.gAppFlagLockAtivate = false;

			// Defaults for new or non-OData sources: 5000 rows per page and a 500 ms pause. These
			// override the designer's 1000 ms pause and are replaced below for an existing OData
			// source.
			this.ExtractBloc.Value = 5000;
			this.ExtractPause.Value = 500;

			///// abrir conexo
			if (currDataSource != null && RefreshControl.IsOdata((DataSource_Type)currDataSource.vDataSource_TypeID)
					&& currDataSource.vDataSource_Key > 0)
			{
				this.TURL.Text = currDataSource.vDataSource_OURL.ToString().Trim();
				this.loginComponent.Username = currDataSource.vDataSource_Username.ToString().Trim();
				this.loginComponent.Password = currDataSource.vDataSource_Password.ToString().Trim();
				this.loginComponent.IsPadLocked = currDataSource.vDataSource_PwdLocked;
				// IndexOf returns -1 when the stored scheme is not one of None, Basic or OAuth
				// 2.0, which leaves the combo box with no selection.
				this.cAuthScheme.SelectedIndex = this.cAuthScheme.Items.IndexOf(currDataSource.vDataSource_OSchema.Trim());

				this.ExtractBloc.Value = currDataSource.vDataSource_ORead;
				this.ExtractPause.Value = currDataSource.vDataSource_OPause;
			}
			else
				this.cAuthScheme.SelectedItem = "Basic"; // DefauLt
			Default.ConfigNavgate = 0;

			// The schema option is only available when the warehouse is not multi-tenant. If it is
			// disabled, chkSchema keeps its designer value of unchecked.
			chkSchema.Enabled = DSDataWarehouse.MultiTenant == false;

			if (chkSchema.Enabled)
			{
				try
				{
					chkSchema.Checked = string.IsNullOrEmpty(currDataSource.vDataSource_Schema) == false;
				}
				catch (Exception)
				{
					chkSchema.Checked = false;
				}
			}

			// Setting tDNS here also runs tDNS_TextChanged, so a stored alias of "dw" disables
			// Save as soon as the form opens.
			this.tDNS.Text = currDataSource.vDataSource_Name.ToString().Trim();
			tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
			// This overwrites anything checkBox1_CheckedChanged copied into tSchema when Checked
			// was set above, so the stored schema wins.
			tSchema.Text = currDataSource.vDataSource_Schema?.Trim() ?? string.Empty;

			this.lResale.Text = Default.sInterface_footnote.ToString().Trim();
			this.tClientID.Text = currDataSource.vDataSource_ClientID;
			// The real secret is never shown. For example, an 8-character secret appears as
			// "********", which contains "***", so SaveDsOData keeps the stored value unless the
			// user types a new one.
			this.tSecret.Text = string.IsNullOrEmpty(currDataSource.vDataSource_SecretID)? "": new string('*', currDataSource.vDataSource_SecretID.Length);

			// In install-config mode the form becomes a wizard step: Save, Connect and Skip are
			// shown, Back is hidden, and the large title is replaced by FTitle3 with the
			// source-system name.
			if ((Default.gAppFlagInstall_Config_Mode))
			{
				this.bSave.Visible = true;
				this.bConnect.Visible = true;
				this.BSkip.Visible = true;
				this.bSave.Location = new System.Drawing.Point(this.bSave.Location.X, this.bCancel.Location.Y);
				this.BSkip.Location = this.bConnect.Location;
				this.BSkip.Location = this.bCancel.Location;

				bCancel.Visible = false;
				bCancel.Visible = false;
				FTitle.Visible = false;
				FTitle2.Visible = true;
				FTitle3.Visible = true;

				this.FTitle3.Text = "Connect to your " + Default.vEntity_SourceSystem.ToString();
				this.FTitle3.Location = new System.Drawing.Point(0, 22);
			}
            // The change-source button is shown only when no change is pending (changeDataSource
            // below 0) and the record has a nonzero key. The pending value is then reset to -1.
            changeDsButton1.RemoveCurrentDSoption();
            changeDsButton1.Visible = Default.changeDataSource < 0 && currDataSource.vDataSource_Key != 0;
            Default.changeDataSource = -1;
			Default.ConfigNavgate = 0;
			Default.gAppFlagLockAtivate = true;
		}

		/// <summary>
		/// Back copies currDataSource into Default.dataSourceToChange without its primary key. It
		/// then clears that reference so the copy happens once.
		/// </summary>
		private void bCancel_Click(object sender, EventArgs e)
		{
			//we do not save any changes made to the existing datasource
			if (Default.dataSourceToChange != null)
			{
				Default.dataSourceToChange.CopyNoPK(currDataSource);
				Default.dataSourceToChange = null;
			}
			Close();
		}

		private void BSkip_Click(object sender, EventArgs e)
		{
			// Skip closes with navigation code 2, where Load leaves 0.
			Default.ConfigNavgate = 2;
			Close();
		}

		/// <summary>
		/// The connect lambda reads currDataSource when it runs, not when the lambda is created. If
		/// Save has already cached a new source, the lambda connects using the new key.
		/// </summary>
		private void Connect_Click(object sender, EventArgs e)
		{
			CTBase.ExecuteSaveRoutine(this, () => {
				DSDatasource.Connect(currDataSource.vDataSource_Key, Add_Activity_Code.Monitor);
			}, () =>
			{
				return Save();
			});
		}

		private void Save_Click(object sender, EventArgs e)
		{
			// Save-only path: the action delegate is empty and Save supplies the key.
			CTBase.ExecuteSaveRoutine(this, () => {}, () => Save());
		}
		/// <summary>
		/// Returns the saved DataSource key, or 0 if the alias is rejected, the save is blocked or
		/// the save throws.
		/// </summary>
		private int Save()
		{
			int result = 0;
			// Validade ds name
			if (!CTBase.IfNotValidExitWithoutChangeDataSource(tDNS.Text.Trim(), currDataSource ))
			{
				// None keeps the form open after a rejected name.
				DialogResult = DialogResult.None;
				return result;
			}

			// The status is cleared before writing, so a saved source starts with no previous
			// connection status.
			currDataSource.vDataSource_Status = DataSourceStatus.None;

			// Remover espaos das URLs de ltimo minuto
			TURL.TextChanged -= TURL_TextChanged;
			TURL.Text = TURL.Text.ToString().Trim().Replace("%20", " ");
			TURL.TextChanged += TURL_TextChanged;

			// The trimmed URL is what SaveDsOData receives as its connection-string argument. It
			// is stored in OURL and, on update, also in ServerName.
			string sODATA_Password = TURL.Text;
			try
			{
				// Any exception from SaveDsOData, including a non-numeric agent value in
				// int.Parse, lands in the catch. In that case result stays 0 and the Default flags
				// below are not reset.
				result = SaveDsOData(sODATA_Password);
				Default.ConfirmReturn = false;
				Default.changeDataSource = -1;
			}
			catch (Exception ex)
			{
				MessageBox.Show($"[DS ERROR : 0407.{DSToolkitBase.LineNumber(199)}] - The oData connection failed. Please check the credentials: " + DSConstantArea.gAppCstLineSkip + ex.Message, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
			}

			return result;
		}
		/// <summary>
		/// Upserts the DataSource row and mirrors it in Default.dicDataSource. Returns the row key,
		/// or 0 when the instance watchdog blocks saving or the batch yields no key.
		/// </summary>
		private int SaveDsOData(string sDataSource_ConnectionStrings)
		{
 			string  sDWCommit_DsSourceName =tDNS.Text.Trim() ;

			// An unchecked schema box sends NULL for Schema rather than an empty string.
			string sSchema = chkSchema.Checked?tSchema.Text: null;

            // A non-empty WatchDog_MkBlock stops the save before any SQL runs. The reason is only
            // logged, with no message box.
            if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_MkBlock))
            {
                 Default.DSUtilLog("These changes cannot be saved because, " + DSInstanceControl.WatchDog_Notify, "", DSConstantArea.ETLExecutableName
                , 39, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return 0;
            }

            // The database receives this encrypted password, while the cached record below keeps
            // the trimmed plain value from loginComponent.
            var vPasswordEncode = this.loginComponent.EncryptPassword();
            Default.DSUtilLog(DSSecurity.User_UserName + ",Source saved: " + sDWCommit_DsSourceName  + " - " + DSTimers.GALVAZAActivateName, "", DSConstantArea.ETLExecutableName
				, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

			// One batch refreshes the session and entity timestamps, then looks up the key.
			// @DS_Key stays 0 when no row matches, so a key of 0 always inserts a new oData row
			// (TypeID 2) and returns SCOPE_IDENTITY(). Otherwise the batch updates the row in
			// place and returns the existing key.
			var sqlComd =
			@"
				UPDATE [EntityUserSession] SET [UpdatedAt] = GETDATE()  WHERE[RunID] = @RunID;
				UPDATE [Entity] SET [Page_Source_SavedAt] = Getdate(),[Page_Source_EditingUser] = @EditingUser,UpdatedAt = getdate() 
				WHERE Entity_Key = @Entity_Key; 
				Declare @DS_Key int = 0; 
				SELECT @DS_Key = [DataSource_Key]  FROM [DataSource] where [DataSource_Key] = @vDataSource_Key
				If @DS_Key = 0
				Begin
				  INSERT INTO [DataSource]
					([Entity_Key], TypeDesc,[TypeID],[Enabled],[Username],[PasswordE],[Name],[OURL],[OSchema],[ORead],[OPause], [Schema],CreatedAt,
                            UpdatedAt, DeviceFullName,AgentDevice_Key,TagIn, AllowUnsafeDownload,[LineOwnerID],[ClientId],[SecretId]) 
					VALUES(@Entity_Key,'oData',2 , 1, @Username,@CryptoPassword,@DsSourceName,@TURL,@TScheme,@ExtractBloc,@ExtractPause,@Schema,getdate(),
                            getdate(), @DeviceName,@AgentKey,1, @AllowUnsafeDownload,@OwnerId,@ClientId,@SecretId)
				   SELECT SCOPE_IDENTITY() AS DataSource_Key
				end
				else
				Begin
					UPDATE [DataSource]   
					  SET
						[Entity_Key] = @Entity_Key, TypeDesc = 'oData',[TypeID] = 2 ,[Enabled] = 1 ,[Username] = @Username, 
						[PasswordE] = @CryptoPassword ,[Name] = @DsSourceName,[ServerName] = @TURL, [OURL] = @TURL,
						[OSchema] = @TScheme, [ORead] = @ExtractBloc, [OPause] = @ExtractPause , [Schema] = @Schema,
                        UpdatedAt = getdate(), DeviceFullName = @DeviceName, AgentDevice_Key = @AgentKey, 
                        AllowUnsafeDownload = @AllowUnsafeDownload,[LineOwnerID] = @OwnerId, [ClientId] = @ClientId,[SecretId] = @SecretId
                    WHERE [DataSource_Key] = @vDataSource_Key ;
					SELECT @DS_Key AS DataSource_Key
				end"
			;
            int dsAgentKey = int.Parse(cbAgent.SelectedValue.ToString());
			// The stored secret is kept whenever the box still shows the mask. Any text without
			// "***" is saved as the new secret.
			var secretId = tSecret.Text.Contains("***") ? currDataSource.vDataSource_SecretID : tSecret.Text;
			SqlParameter[] p =
				{
					new SqlParameter("@vDataSource_Key", SqlDbType.Int) { Value =  currDataSource.vDataSource_Key},
					new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
					new SqlParameter("@Username", SqlDbType.VarChar) { Value = loginComponent.Username.Trim() },
					new SqlParameter("@DsSourceName", SqlDbType.NChar, 200) { Value = sDWCommit_DsSourceName },
					new SqlParameter("@TURL", SqlDbType.VarChar) { Value = sDataSource_ConnectionStrings },
					new SqlParameter("@TScheme", SqlDbType.VarChar) { Value = cAuthScheme.SelectedItem.ToString() },
					new SqlParameter("@Schema", SqlDbType.VarChar) { Value = sSchema??(object)DBNull.Value },
					new SqlParameter("@CryptoPassword", SqlDbType.VarChar) { Value = vPasswordEncode},
					new SqlParameter("@ExtractBloc", SqlDbType.Int) { Value = int.Parse(ExtractBloc.Value.ToString()) },
					new SqlParameter("@ExtractPause", SqlDbType.Int) { Value = int.Parse(ExtractPause.Value.ToString()) },
                    new SqlParameter("@DeviceName", SqlDbType.VarChar,200){ Value = DSUtil.DSWSFullName(dsAgentKey)},
                    new SqlParameter("@AgentKey", SqlDbType.Int){ Value = dsAgentKey},
                    new SqlParameter("@AllowUnsafeDownload", SqlDbType.Bit){ Value = (unsafeDownloadToggle.IsParse ? 1: 0) },
                    new SqlParameter("@ClientId", SqlDbType.VarChar, 255) { Value = tClientID.Text },
                    new SqlParameter("@SecretId", SqlDbType.VarChar, 255) { Value = secretId },
                    new SqlParameter("@RunID", SqlDbType.VarChar) { Value = $"{DSConstantArea.EnvrmProcessID}" },
                    new SqlParameter("@EditingUser", SqlDbType.VarChar) { Value = Default.vUser_Key.Trim() },
                    new SqlParameter("@OwnerId", SqlDbType.VarChar) { Value = $"{DSConstantArea.OwnerId}" }
				};

			// The key comes from the final SELECT. SCOPE_IDENTITY yields a decimal, which
			// Convert.ToInt32 turns into an int. Zero is treated as failure below.
			var result = Convert.ToInt32(MetaDataSystem.ExecuteScalar(sqlComd, p));

            // This timestamp refresh runs on both success and failure. It is repeated after the
            // cache update on success.
            CTBase.SetUpdatedAt_byDSource();

            // No werning shown for schema - user can save and update DS source
            if (result != 0)
			{
				// A key missing from the cache means a row was just inserted. A full record is
				// built, added under that key, and becomes currDataSource.
				if (!Default.dicDataSource.ContainsKey(result))
				{
					var auxDS = new DSDatasource()
					{
						vDataSource_Key = result,
						vDataSource_TypeID = 2,
						vDataSource_Name = sDWCommit_DsSourceName,
						vDataSource_ConnectionStrings = sDataSource_ConnectionStrings,
						vDataSource_OURL = this.TURL.Text.Trim(),
						vDataSource_OSchema = this.cAuthScheme.SelectedItem.ToString(),
						vDataSource_Schema = sSchema,
						vDataSource_ORead = int.Parse(ExtractBloc.Value.ToString()),
						vDataSource_OPause = int.Parse(ExtractPause.Value.ToString()),
						vDataSource_Username = this.loginComponent.Username.Trim(),
						vDataSource_Password = this.loginComponent.Password.Trim(),
						vDataSource_Alias = sDWCommit_DsSourceName,
                        vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey),
                        vDataSource_AgentDevice_Key = dsAgentKey,
                        vDataSource_AutenticationType = 0,
						vDataSource_PwdLocked = loginComponent.LockEnabled,
						vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(sSchema) ?  sSchema.Trim() : ""),
                        vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse,
						vDataSource_ClientID = tClientID.Text,
						vDataSource_SecretID= secretId
					};
					// Add throws if the key already exists, which the ContainsKey check above
					// prevents.
					Default.dicDataSource.Add(result, auxDS);
					this.currDataSource = auxDS;
				}
				else
				{
					// For an existing key, the cached record is edited in place. Out_Schema is
					// reset to empty here, while a new record computes it from the schema.
					DSDatasourceEdit(
						currDataSource.vDataSource_Key,
						dtsAux =>
						{
							dtsAux.vDataSource_TypeID = 2;
							dtsAux.vDataSource_Name = sDWCommit_DsSourceName;
							dtsAux.vDataSource_ConnectionStrings = sDataSource_ConnectionStrings;
							dtsAux.vDataSource_OURL = this.TURL.Text.Trim();
							dtsAux.vDataSource_OSchema = this.cAuthScheme.SelectedItem.ToString();
							dtsAux.vDataSource_Schema = sSchema;
							dtsAux.vDataSource_ORead = int.Parse(ExtractBloc.Value.ToString());
							dtsAux.vDataSource_OPause = int.Parse(ExtractPause.Value.ToString());
							dtsAux.vDataSource_Username = this.loginComponent.Username.Trim();
							dtsAux.vDataSource_Password = this.loginComponent.Password.Trim();
							dtsAux.vDataSource_Alias = sDWCommit_DsSourceName;
							dtsAux.vDataSource_Key = currDataSource.vDataSource_Key;
							dtsAux.vDataSource_Out_Schema = string.Empty;
                            dtsAux.vDataSource_DeviceFullName = DSUtil.DSWSFullName(dsAgentKey);
                            dtsAux.vDataSource_AgentDevice_Key = dsAgentKey;
                            dtsAux.vDataSource_AutenticationType = 0;
							dtsAux.vDataSource_PwdLocked = loginComponent.LockEnabled;
                            dtsAux.vDataSource_AllowUnsafeDownload = unsafeDownloadToggle.IsParse;
							dtsAux.vDataSource_ClientID = tClientID.Text;
							dtsAux.vDataSource_SecretID = secretId;
						}
					);
				}

                CTBase.SetUpdatedAt_byDSource();
                // The chosen agent device is stamped as last assigned only after a successful
                // save.
                DSMetaData.UpdateLastAssignDate(dsAgentKey, true);

                return result;
			}
			else
			{
				MessageBox.Show($"[DS ERROR : 0407.{DSToolkitBase.LineNumber(337)}] - The oData connection failed. Please check the credentials", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return 0;
			}
		}

		private void TURL_TextChanged(object sender, EventArgs e)
		{
			if (currDataSource.vDataSource_Key == 0)
			{
				// Remover espaos das URLs de ltimo minuto
				tDNS.Text = TURL.Text.Trim().ToString().Trim().Replace("%20", " ");

				// Invertida 1
				if (tDNS.Text.Trim().EndsWith("/") == true)
					tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
				// Remove atalho do caminho
				if (tDNS.Text.Trim().Contains("/") == true)
					tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("/") + 1);

				// Invertida 2
				if (tDNS.Text.Trim().EndsWith("\\") == true)
					tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.Length - 1);
				// Remove atalho do caminho UNC
				if (tDNS.Text.Trim().Contains("\\") == true)
					tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf("\\") + 1);

				// This first dot cut removes the extension. The second cut below keeps only the
				// part after any remaining dot.
				if (tDNS.Text.Trim().Contains(".") == true)
					tDNS.Text = tDNS.Text.Substring(0, tDNS.Text.LastIndexOf("."));

				//  Remver . do nome da tabela
				if (tDNS.Text.Trim().Contains(".") == true)
					tDNS.Text = tDNS.Text.Substring(tDNS.Text.LastIndexOf(".") + 1);
			}
		}

		/// <summary>
		/// Opens the help page by starting a process on its address.
		/// </summary>
		private void bhelp_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(@"https://kb.vendor.example/etl-for-acumatica-cloud-odata" );
			process.StartInfo = startInfo;
			process.Start();
		}

        private void tDNS_TextChanged(object sender, EventArgs e)
        {
            // The comparison ignores case, so "dw", "Dw" and "DW" all disable Save until the alias
            // changes.
            if (tDNS.Text.ToUpper().Equals("DW"))
            {
                MessageBox.Show(DSConstantArea.EnvrmDSDWNam + " Alias is a reserved word, please choice another one.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                EnableDisableButtons(false);
            }
            else
            {
                EnableDisableButtons(true);
            }
        }
        /// <summary>
        /// Only Save is affected, and the default argument disables it.
        /// </summary>
        private void EnableDisableButtons(bool _enabled = false)
        {
            this.bSave.Enabled = _enabled;
        }

        /// <summary>
        /// Checking the box with an empty schema copies the alias into it. Unchecking clears the
        /// schema so SaveDsOData sends NULL.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
			tSchema.Enabled = lSchema.Enabled = chkSchema.Checked;
			if (chkSchema.Checked && tSchema.Text.Trim() == string.Empty)
			{
				tSchema.Text = tDNS.Text;
			}
			else if (!chkSchema.Checked) { 
				tSchema.Text = string.Empty; 
			}
        }

        /// <summary>
        /// None disables both credential sets. Basic, and any unknown item, enable only the user
        /// name and password. OAuth 2.0 enables the client ID and secret as well as the login.
        /// </summary>
        private void cAuthScheme_SelectedIndexChanged(object sender, EventArgs e)
        {
			var key = cAuthScheme.SelectedItem.ToString();
            switch (key)
            {
				case "None":
					tClientID.Enabled = tSecret.Enabled = lClientID.Enabled = lSecret.Enabled = loginComponent.Enabled = false;
					break;
                case "Basic":
					tClientID.Enabled = tSecret.Enabled = lClientID.Enabled = lSecret.Enabled = false;
					loginComponent.Enabled = true;
					break;
				case "OAuth 2.0":
					tClientID.Enabled = tSecret.Enabled = lClientID.Enabled = lSecret.Enabled = loginComponent.Enabled =  true;
					break;
                default:
					tClientID.Enabled = tSecret.Enabled = lClientID.Enabled = lSecret.Enabled = false;
					loginComponent.Enabled = true;
					break;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer container, if one was created, before the base form cleanup.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-built layout. It sets the control defaults that Load later overrides, such as
		/// the 1000 ms pause and the agent value "-1", and wires every event handler used above.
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
			this.cAuthScheme = new System.Windows.Forms.ComboBox();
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
			this.chkSchema = new System.Windows.Forms.CheckBox();
			this.bhelp = new System.Windows.Forms.Button();
			this.label7 = new System.Windows.Forms.Label();
			this.lSchema = new System.Windows.Forms.Label();
			this.tSchema = new System.Windows.Forms.TextBox();
			this.cbAgent = new EvveRo.CustomControls.DSComboDevices();
			this.loginComponent = new EvveRo.CustomControls.StandardLogin();
			this.changeDsButton1 = new EvveRo.CustomControls.ChangeDsButton();
			this.unsafeDownloadToggle = new EvveRo.CustomControls.ToggleBtn();
			this.lClientID = new System.Windows.Forms.Label();
			this.tClientID = new System.Windows.Forms.TextBox();
			this.tSecret = new System.Windows.Forms.TextBox();
			this.lSecret = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ExtractBloc)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ExtractPause)).BeginInit();
			this.SuspendLayout();
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(149, 403);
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
			this.panel1.Location = new System.Drawing.Point(-4, 394);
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
			this.lResale.Location = new System.Drawing.Point(2, 424);
			this.lResale.Name = "lResale";
			this.lResale.Size = new System.Drawing.Size(45, 13);
			this.lResale.TabIndex = 60;
			this.lResale.Text = "Resales";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(1, 144);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(91, 13);
			this.label3.TabIndex = 62;
			this.label3.Text = "Odata feed(URL):";
			// 
			// TURL
			// 
			this.TURL.Location = new System.Drawing.Point(92, 141);
			this.TURL.Name = "TURL";
			this.TURL.Size = new System.Drawing.Size(294, 20);
			this.TURL.TabIndex = 1;
			this.TURL.TextChanged += new System.EventHandler(this.TURL_TextChanged);
			// 
			// cAuthScheme
			// 
			this.cAuthScheme.Cursor = System.Windows.Forms.Cursors.Hand;
			this.cAuthScheme.DisplayMember = "2";
			this.cAuthScheme.Items.AddRange(new object[] {
            "None",
            "Basic",
            "OAuth 2.0"});
			this.cAuthScheme.Location = new System.Drawing.Point(92, 167);
			this.cAuthScheme.Name = "cAuthScheme";
			this.cAuthScheme.Size = new System.Drawing.Size(294, 21);
			this.cAuthScheme.TabIndex = 4;
			this.cAuthScheme.ValueMember = "2";
			this.cAuthScheme.SelectedIndexChanged += new System.EventHandler(this.cAuthScheme_SelectedIndexChanged);
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(16, 171);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(74, 13);
			this.label16.TabIndex = 72;
			this.label16.Text = "Auth Scheme:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 309);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(89, 13);
			this.label1.TabIndex = 75;
			this.label1.Text = "Extraction pages:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(237, 309);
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
			this.ExtractBloc.Location = new System.Drawing.Point(92, 305);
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
			this.ExtractPause.Location = new System.Drawing.Point(279, 305);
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
			this.label5.Location = new System.Drawing.Point(372, 309);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(20, 13);
			this.label5.TabIndex = 81;
			this.label5.Text = "ms";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(190, 309);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(29, 13);
			this.label6.TabIndex = 82;
			this.label6.Text = "rows";
			// 
			// bConnect
			// 
			this.bConnect.Location = new System.Drawing.Point(314, 403);
			this.bConnect.Name = "bConnect";
			this.bConnect.Size = new System.Drawing.Size(75, 23);
			this.bConnect.TabIndex = 84;
			this.bConnect.Text = "Connect";
			this.bConnect.UseVisualStyleBackColor = true;
			this.bConnect.Click += new System.EventHandler(this.Connect_Click);
			// 
			// BSkip
			// 
			this.BSkip.Location = new System.Drawing.Point(149, 402);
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
			this.FTitle2.Location = new System.Drawing.Point(1, 126);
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
			this.bSave.Location = new System.Drawing.Point(232, 403);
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
			this.tDNS.Location = new System.Drawing.Point(92, 73);
			this.tDNS.Name = "tDNS";
			this.tDNS.Size = new System.Drawing.Size(229, 20);
			this.tDNS.TabIndex = 6;
			this.tDNS.TextChanged += new System.EventHandler(this.tDNS_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.label2.Location = new System.Drawing.Point(54, 77);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 13);
			this.label2.TabIndex = 89;
			this.label2.Text = "Alias:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chkSchema
			// 
			this.chkSchema.AutoSize = true;
			this.chkSchema.Location = new System.Drawing.Point(327, 75);
			this.chkSchema.Name = "chkSchema";
			this.chkSchema.Size = new System.Drawing.Size(65, 17);
			this.chkSchema.TabIndex = 90;
			this.chkSchema.Text = "Schema";
			this.chkSchema.UseVisualStyleBackColor = true;
			this.chkSchema.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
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
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(4, 361);
			this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(121, 13);
			this.label7.TabIndex = 199;
			this.label7.Text = "Allow unsafe downloads";
			// 
			// lSchema
			// 
			this.lSchema.AutoSize = true;
			this.lSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.lSchema.Location = new System.Drawing.Point(6, 100);
			this.lSchema.Name = "lSchema";
			this.lSchema.Size = new System.Drawing.Size(80, 13);
			this.lSchema.TabIndex = 205;
			this.lSchema.Text = "Schema Name:";
			this.lSchema.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tSchema
			// 
			this.tSchema.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tSchema.Location = new System.Drawing.Point(92, 96);
			this.tSchema.Name = "tSchema";
			this.tSchema.Size = new System.Drawing.Size(229, 20);
			this.tSchema.TabIndex = 204;
			// 
			// cbAgent
			// 
			this.cbAgent.AgentLabel = "Device:";
			this.cbAgent.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.cbAgent.ComboDeviceWidth = 85.42857F;
			this.cbAgent.HaveWTS = false;
			this.cbAgent.Location = new System.Drawing.Point(38, 331);
			this.cbAgent.Margin = new System.Windows.Forms.Padding(6);
			this.cbAgent.Name = "cbAgent";
			this.cbAgent.SelectedText = "";
			this.cbAgent.SelectedValue = "-1";
			this.cbAgent.Size = new System.Drawing.Size(391, 29);
			this.cbAgent.TabIndex = 197;
			// 
			// loginComponent
			// 
			this.loginComponent.bEyeLeft = 334;
			this.loginComponent.bPadlockLeft = 360;
			this.loginComponent.EyeButtonEnabled = true;
			this.loginComponent.IsPadLocked = false;
			this.loginComponent.Location = new System.Drawing.Point(4, 191);
			this.loginComponent.LockEnabled = false;
			this.loginComponent.Margin = new System.Windows.Forms.Padding(6);
			this.loginComponent.Name = "loginComponent";
			this.loginComponent.Password = "";
			this.loginComponent.PasswordLeft = 88;
			this.loginComponent.PasswordWidth = 244;
			this.loginComponent.Size = new System.Drawing.Size(400, 56);
			this.loginComponent.TabIndex = 196;
			this.loginComponent.Username = "";
			this.loginComponent.UsernameLeft = 88;
			this.loginComponent.UsernameWidth = 294;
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
			// unsafeDownloadToggle
			// 
			this.unsafeDownloadToggle.HasChanged = false;
			this.unsafeDownloadToggle.IsParse = false;
			this.unsafeDownloadToggle.Location = new System.Drawing.Point(128, 358);
			this.unsafeDownloadToggle.Margin = new System.Windows.Forms.Padding(2);
			this.unsafeDownloadToggle.Name = "unsafeDownloadToggle";
			this.unsafeDownloadToggle.Size = new System.Drawing.Size(31, 20);
			this.unsafeDownloadToggle.TabIndex = 198;
			this.unsafeDownloadToggle.TooltipName = "Allow unsafe downloads";
			// 
			// lClientID
			// 
			this.lClientID.AutoSize = true;
			this.lClientID.Enabled = false;
			this.lClientID.Location = new System.Drawing.Point(14, 247);
			this.lClientID.Name = "lClientID";
			this.lClientID.Size = new System.Drawing.Size(50, 13);
			this.lClientID.TabIndex = 207;
			this.lClientID.Text = "Client ID:";
			// 
			// tClientID
			// 
			this.tClientID.Enabled = false;
			this.tClientID.Location = new System.Drawing.Point(92, 244);
			this.tClientID.Name = "tClientID";
			this.tClientID.Size = new System.Drawing.Size(294, 20);
			this.tClientID.TabIndex = 206;
			// 
			// tSecret
			// 
			this.tSecret.Enabled = false;
			this.tSecret.Location = new System.Drawing.Point(92, 270);
			this.tSecret.Name = "tSecret";
			this.tSecret.Size = new System.Drawing.Size(294, 20);
			this.tSecret.TabIndex = 208;
			// 
			// lSecret
			// 
			this.lSecret.AutoSize = true;
			this.lSecret.Enabled = false;
			this.lSecret.Location = new System.Drawing.Point(14, 273);
			this.lSecret.Name = "lSecret";
			this.lSecret.Size = new System.Drawing.Size(78, 13);
			this.lSecret.TabIndex = 209;
			this.lSecret.Text = "Shared Secret:";
			// 
			// CTDataSOdata
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(401, 451);
			this.Controls.Add(this.tSecret);
			this.Controls.Add(this.lSecret);
			this.Controls.Add(this.tClientID);
			this.Controls.Add(this.lClientID);
			this.Controls.Add(this.lSchema);
			this.Controls.Add(this.tSchema);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.unsafeDownloadToggle);
			this.Controls.Add(this.cbAgent);
			this.Controls.Add(this.loginComponent);
			this.Controls.Add(this.changeDsButton1);
			this.Controls.Add(this.bhelp);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.chkSchema);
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
			this.Controls.Add(this.cAuthScheme);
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
