/*
 * Implements a modal form for viewing and editing one entity's client details: name, site ID,
 * e-mail lists, phone, license, debug level and data source type. On load it copies values from
 * the shared static state in Default, DSMail, DSConstantArea and DSSecurity into the controls, and
 * it reads the license from the Entity table. Every edit calls VerifyChanger, which compares the
 * controls with that shared state, tries to take the user lock and marks the Save button.
 * Save_Info validates the input and rewrites stored SQL statements when the site ID changes. It
 * then writes the values back to the shared state and persists them through the parameter,
 * metadata and SQL helpers. A WinForms timer keeps the Save button in step with the UI watchdog's
 * block list while the form is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using Microsoft.Data.SqlClient;

namespace EvveRo
{
	/// <summary>
	/// Reads and writes the static state of Default, DSMail and DSConstantArea directly, so
	/// anything it saves is visible to the rest of the program as soon as Save_Info assigns it.
	/// </summary>
	public class DSInformation : Form
	{
		private System.ComponentModel.IContainer components;
		private Button bCancel;
		private Button bSave;
		private Panel panel1;
		private TextBox tSsystem;
		private Label label5;
		private TextBox tUrl;
		private Label label4;
		private TextBox tCsite;
		private Label label3;
		private PictureBox pictureBox1;
		private Label label2;
		private TextBox tCname;
		private Label label1;
		private TextBox tSend;
		private Label label6;
		private TextBox tSubject;
		private Label label7;
		private Label label8;
		private Panel panel2;
		private TextBox textBox1;
		private Label label9;
		private Label lResale;
		private TextBox tNotify;
		private Label label10;
		private TextBox tFone;
		private Label label11;
		private Label lToken;
		private Label label13;
		private Label label14;
		private Label label15;
		private Label label16;
		private ComboBox Datatype;
		/// <summary>
		/// Read-only rich text box; for non-admin users Settings_Load moves and enlarges it into
		/// the space of the hidden e-mail field.
		/// </summary>
		private RichTextBox tToken;
		private Button Settings;
		private CheckBox cAddColumnContrl;
		private ComboBox Debugmode;
		private Label label12;
		private Button CtrlBtDeployTableau;
		private Label lVersion;
		private Label lLicense;
		/// <summary>
		/// Items are matched to the stored ETL_License code by their first two upper-case letters,
		/// so the item order also defines Default.vEntity_License (index + 1).
		/// </summary>
		private ComboBox cLicense;
		private CheckBox cTableau_Deploy;
		private Button button1;
		/// <summary>
		/// Designer-enabled at 500 ms; its Tick handler retunes the interval to the watchdog timer
		/// and is stopped on save and on close.
		/// </summary>
		private System.Windows.Forms.Timer tNotificationandAccessControl;

		/// <summary>
		/// Construtor Method
		/// </summary>
		public DSInformation()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Load handler: fills the controls from shared state and then applies the admin or
		/// non-admin layout. Default.gAppFlagLockAtivate stays false until the end, so the
		/// TextChanged events raised while filling call VerifyChanger with that flag false.
		/// </summary>
		private void Settings_Load(object sender, EventArgs e)
		{
			try
			{
				// Tells the watchdog that the client-information area is active; the Tick handler
				// and Save_Info test for this area.
				DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)UIBlockUse.ClientInformation);

				//Load License "ETL_License" = "DA" - PelvoTor License
				string lsDSLicense = null;

				// The license is read only for an existing entity; a new entity, or an empty
				// result, falls back to "DA".
				if (!string.IsNullOrEmpty(Default.vEntity_Key))
					lsDSLicense =
						DatabaseObjects.MainConnector.MetaDataSystem
							.ExecuteScalar_String(
								"SELECT [ETL_License] FROM [Entity] WHERE Entity_Key = @Entity_Key", false,
								new[] { new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key } }).ToString();

				if (string.IsNullOrEmpty(lsDSLicense))
					lsDSLicense = "DA";
				// The handler is detached while the index is set so that loading the form does not
				// run the UPDATE in cLicense_SelectedIndexChanged; it is attached again after the
				// loop.
				cLicense.SelectedIndexChanged -= cLicense_SelectedIndexChanged;
				// Index 0 is the fallback when no item's two-letter prefix matches the stored
				// code.
				cLicense.SelectedIndex = 0;
				//--
				for (int viCt = 0; viCt < cLicense.Items.Count; viCt++)
				{
					// Compares upper-cased prefixes, for example "Enterprise" gives "EN"; the
					// first match wins.
					if (cLicense.Items[viCt].ToString().ToUpper().Substring(0, 2) == lsDSLicense)
					{
						cLicense.SelectedIndex = viCt;
						break;
					}
				}
				//--
				cLicense.SelectedIndexChanged += cLicense_SelectedIndexChanged;

				Default.gAppFlagLockAtivate = false;

				if (EvveRo.RENBELIX.Model.DSToolkit.CurrentDataSourceDW(0) != null)
				{
					try
					{
						// The stored type ID is used directly as the list index; if the assignment
						// throws, index 1 is used instead.
						Datatype.SelectedIndex = EvveRo.RENBELIX.Model.DSToolkit.CurrentDataSourceDW(0).vDataSource_TypeID;
					}
					catch (Exception)
					{
						Datatype.SelectedIndex = 1;
					}
				}
				else
				{
					Datatype.SelectedIndex = 1;
				}
				//debug mode
				try
				{
					// Clamps the stored debug level to the last list item, so a level of 5 with
					// three items selects index 2.
					if (Debugmode.Items.Count > DSConstantArea.Active_Debug_Level)
					{
						Debugmode.SelectedIndex = DSConstantArea.Active_Debug_Level;
					}
					else
					{
						Debugmode.SelectedIndex = Debugmode.Items.Count - 1;
					}
				}
				catch (Exception)
				{
				}

				// cTableau_Deploy
				cTableau_Deploy.Checked = false;

				// Only EditClienmodel values 1 and 4 pre-check the Cloud Script box; any other
				// value leaves it unchecked.
				if (Default.EditClienmodel == 1 || Default.EditClienmodel == 4)
				{
					cTableau_Deploy.Checked = true;
				}

				// A non-empty entity name means an existing entity is being edited; otherwise the
				// form is set up for a new one.
				if (!string.IsNullOrEmpty(Default.vEntity_Name_Entity))
				{
					//Detalhes cliente -------

					tCname.Text = Default.vEntity_Name_Entity;
					tCsite.Text = Default.vEntity_EntityID;
					tUrl.Text = Default.vEntity_URL;
					tSsystem.Text = Default.vEntity_SourceSystem;

					tSend.Text = DSMail.Email_list_UserMasters;
					tToken.Text = DSSecurity.User_UserToken;
					tFone.Text = Default.vEntity_Phone.ToString().Trim();
					tSubject.Text = DSMail.NotificationSubject;
					// The notification list passes through DSUnWithoutHarps before it is shown;
					// Save_Info applies DSWithoutHarps to the field text only for its input check.
					tNotify.Text = DSToolkitBase.DSUnWithoutHarps(DSMail.Email_List_Notification.ToString().Trim());

					// cAddColumnContrl
					cAddColumnContrl.Checked = DSConstantArea.Activate_ColumnEntityId;

					//--
					tToken.Text = DSMail.Email_list_UserMasters.ToString().Trim();

					// Non-admin layout: the e-mail field is hidden, tToken takes its place, and
					// the site, data source, settings, deploy, column, cloud-script and license
					// controls are disabled or hidden.
					if (!Default.DSADMMODE)
					{
						lToken.Location = new Point(110, 116);
						tToken.Size = new Size(423, 96);
						tToken.Location = new Point(113, 129);

						tToken.Visible = true;
						lToken.Visible = true;
						tSend.Visible = false;
						label6.Visible = false;

						tCsite.Enabled = false;
						Datatype.Enabled = false;
						tSsystem.Enabled = false;
						Settings.Enabled = false;
						CtrlBtDeployTableau.Visible = false;
						cAddColumnContrl.Visible = false;
						cTableau_Deploy.Visible = false;
						cLicense.Visible = false;
						lLicense.Visible = false;
					}

					lResale.Text = Default.sInterface_footnote.ToString().Trim();
				}
				else
				{

					// New entity: the name is preset and the red asterisk labels (13 to 15) are
					// shown next to the required fields.
					tCname.Text = "New";

					lResale.Text = "User: " + tCname.Text.ToString() + DSConstantArea.gAppCstLineSkip +
					               "Site: " + tCname.Text.ToString();

					// With EditClienmodel 4 the site, URL, source system and subject are carried
					// over from the current state; otherwise they start empty.
					if (Default.EditClienmodel != 4)
					{
						tCsite.Text = "";
						tUrl.Text = "";
						tSsystem.Text = "";

						tSend.Text = "";
						tSubject.Text = "";
					}
					else
					{
						tCsite.Text = Default.vEntity_EntityID;
						tUrl.Text = Default.vEntity_URL;
						tSsystem.Text = Default.vEntity_SourceSystem;

						tSend.Text = "";
						tSubject.Text = DSMail.NotificationSubject;
					}

					label13.Visible = true;
					label14.Visible = true;
					label15.Visible = true;
				}
				lVersion.Text = Default.gAppCnstETLTopVrsn;
				//----
				Datatype.DropDownStyle = ComboBoxStyle.DropDownList;

				// From here on VerifyChanger passes true to User_Lock.
				Default.gAppFlagLockAtivate = true;
			}
			catch (Exception ex)
			{
				// Any exception is logged and the form still opens with whatever was filled before
				// the failure; in that case gAppFlagLockAtivate stays false.
				Default.DSUtilLog("DS Error [ 104," + DSToolkitBase.LineNumber(145) + "]" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace,
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, true, 0, 0);
			}
		}

		//--
		private bool Save_Info()
		{
			// The watchdog block list is a pipe-delimited string such as "|Main|"; a block on the
			// main or client-information area refuses the save before anything is checked or
			// written.
			if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains(
					$"|{UIBlockUse.Main}|") ||
				DSInstanceControl.CTL_UI_WDogMkBlock.Contains(
						$"|{UIBlockUse.ClientInformation}|"))
			{
				Default.DSUtilLog(
					"These changes cannot be saved because, " + DSInstanceControl.CTL_UI_WDogNotify, "",
					Default.gAppCnstETLProdNam, (int)VisionLogEvents.Pr39_XD0_Notify,
					DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
					DSConstantArea.ComandLineAtive, true, 0, 0);
				return false;
			}

			string lsSiteUpdate = "";
			// VerifyChanger may clear Default.gAppFlagLockedmode when User_Lock fails, so it must
			// run before the lock test below.
			VerifyChanger();

			if (!Default.gAppFlagLockedmode)
			{
				return false;
			}

			// Required fields: client name, site and e-mail; each failure shows a warning and
			// returns false with nothing changed.
			if (string.IsNullOrEmpty(tCname.Text.ToString().Trim()))
			{
				MessageBox.Show("Please enter the Client Name.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (string.IsNullOrEmpty(tCsite.Text.ToString().Trim()))
			{
				MessageBox.Show("Please enter the Site.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (string.IsNullOrEmpty(tSend.Text.ToString().Trim()))
			{
				MessageBox.Show("Please enter the email address.", "PelvoTor ETL Plus Settings", MessageBoxButtons.OK,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}
			//---
			//-----
			if (!Default.DSFreeFrom_SQLInjection(tCname.Text.ToString().Trim()))
			{
				MessageBox.Show("Client name:This string will not be allowed, check the content.",
					Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (!Default.DSFreeFrom_SQLInjection(tCsite.Text.ToString().Trim()))
			{
				MessageBox.Show("Site:This string will not be allowed, check the content.", Text.ToString(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (!Default.DSFreeFrom_SQLInjection(tUrl.Text.ToString().Trim()))
			{
				MessageBox.Show("URL:This string will not be allowed, check the content.", Text.ToString(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (!Default.DSFreeFrom_SQLInjection(tSsystem.Text.ToString().Trim()))
			{
				MessageBox.Show("Source system:This string will not be allowed, check the content.",
					Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (
				!Default.DSFreeFrom_SQLInjection(
					DSToolkitBase.DSWithoutHarps(tSend.Text.ToString().Trim().Replace(";", ","))))
			{
				MessageBox.Show("Site email:This string will not be allowed, check the content.",
					Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (!Default.DSFreeFrom_SQLInjection(tSubject.Text.ToString().Trim()))
			{
				MessageBox.Show("Subject:This string will not be allowed, check the content.",
					Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (!Default.DSFreeFrom_SQLInjection(tFone.Text.ToString().Trim()))
			{

				MessageBox.Show("Fone:This string will not be allowed, check the content.", Text.ToString(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}

			if (
				!Default.DSFreeFrom_SQLInjection(
					DSToolkitBase.DSWithoutHarps(tNotify.Text.ToString().Trim().Replace(";", ","))))
			{
				MessageBox.Show(
					"Notification email:This string will not be allowed, check the content.",
					Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}
			//--
			//--
			var lvStatement =
				"SELECT count(*) FROM [Entity] WITH (NOLOCK) where " +
				"Enabled = 1 and " +
				"EntityID = @EntityID and " +
				"Entity_Key <> @Entity_Key";

			// An empty entity key becomes -1, so for a new entity the check counts every enabled
			// entity with the same site ID; int.Parse throws on a non-numeric key.
			var loParam = new[]
						  {
							  new SqlParameter("@Entity_Key", SqlDbType.Int)
							  {
								  Value =
									  int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key)
							  },
							  new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = tCsite.Text.ToString().Trim() }
						  };

			// Any other enabled entity already using this site ID rejects the save.
			if (Convert.ToInt32(DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(lvStatement, loParam)) > 0)
			{
				MessageBox.Show(
					"Site:This name will not be allowed, please check the content.", Text.ToString(),
					MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				return false;
			}
			//--

			DSTimers.AsyncUICntrlUserWatchDog_Off();

			//--

			if (Default.vEntity_EntityID != "")
			{
				// The statement rewrite runs only for an existing site ID that the user changed;
				// lsSiteUpdate stays empty otherwise and the SQL update further down is skipped.
				if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim())
				{
					// Batch that rewrites matching rows of [Statement] with nested REPLACE calls
					// and stamps EntityUserSession and Entity with one shared @UpdatedAt; its
					// parameters are bound where it runs, after the shared state is saved.
					lsSiteUpdate =
						DSConstantArea.SQLDATEFORMAT + Environment.NewLine +
						"Declare @UpdatedAt datetime = getdate();" + Environment.NewLine +
						"UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [SQLStatement] = " +
						"Replace(Replace(Replace(Replace(Replace(Replace(Replace(SQLStatement, '', " +
						"@tCsite),@EntityID, @tCsite), @EntityID2, @tCsite2),@tCsite3, @tCsite4), @tCsite5, @tCsite6),'[[', '['), ']]', ']')," +
						"UpdatedAt = @UpdatedAt\r\n" +
						"\t\t\t\t\tFrom [Statement] WHERE Entity_Key = @Entity_Key and SQLStatement like @EntityID3\r\n" +
						//Update
						"UPDATE [EntityUserSession] WITH (ROWLOCK, UPDLOCK) SET [UpdatedAt] = @UpdatedAt  WHERE [RunID] = @RunID;" + Environment.NewLine +
						//Update Entity
						"UPDATE [Entity] WITH (ROWLOCK, UPDLOCK) " +
						"SET [Page_ClientInfo_SavedAt] = @UpdatedAt,[Page_ClientInfo_EditingUser] = @Page_Source_EditingUser, UpdatedAt = @UpdatedAt " +
						"WHERE Entity_Key = @Entity_Key;" + Environment.NewLine +
						"SELECT Replace(convert(char(23), @UpdatedAt, 126), 'T', ' ') as UpdatedAt;";

					// Each pass edits at most one statement and then restarts the enumeration;
					// lvTreated.Add returns false for IDs already handled, so every statement is
					// rewritten once and the loop ends after a pass with no edit.
					bool lbTreat = false;
					var lvTreated = new HashSet<string>();

					while (!lbTreat)
					{
						lbTreat = true;
						//Select Statement
						//--
						foreach (var item in Default.dicStatement)
						{
							// Only named statements whose SQL contains the old site ID are taken.
							if (item.Value.vStatement_Name_Statement != "" && item.Value.vStatement_SQLStatement.Contains(Default.vEntity_EntityID.ToString().Trim()) &&
								lvTreated.Add(item.Value.vStatement_ID.ToString()))
							{
								string lsStatement = item.Value.vStatement_SQLStatement;

								// With old ID "abc" and new ID "xyz", "abc.T" becomes "[xyz].T",
								// and "[abc].T" becomes "[[xyz].T" for the bracket cleanup below.
								while (lsStatement.Contains(Default.vEntity_EntityID.ToString().Trim() + ".") ||
									   lsStatement.Contains("[" + Default.vEntity_EntityID.ToString().Trim() + "]."))
								{
									lsStatement = lsStatement.Replace(Default.vEntity_EntityID.ToString().Trim() + "].", "[" + tCsite.Text.ToString().Trim() + "].")
										.Replace($"{Default.vEntity_EntityID.ToString().Trim()}.", "[" + tCsite.Text.ToString().Trim() + "].");
								}

								// Prefixed names follow the same change: "0_abc" becomes "0_xyz".
								while (lsStatement.Contains("0_" + Default.vEntity_EntityID.ToString().Trim()))
								{
									lsStatement = lsStatement.Replace("0_" + Default.vEntity_EntityID.ToString().Trim(), "0_" + tCsite.Text.ToString().Trim());
								}

								// Removes leftovers of the earlier replacements: "_[xyz" becomes
								// "[xyz" and "xyz].]" becomes "xyz]".
								while (lsStatement.Contains("_[" + tCsite.Text.ToString().Trim()) ||
									   lsStatement.Contains(tCsite.Text.ToString().Trim() + "].]"))
								{
									lsStatement =
										lsStatement.Replace("_[" + tCsite.Text.ToString().Trim(), "[" + tCsite.Text.ToString().Trim()).Replace(tCsite.Text.ToString().Trim() + "].]", tCsite.Text.ToString().Trim() + "]");
								}

								// DSDualBracket is applied repeatedly until no "[[" or "]]"
								// remains in the text.
								while (lsStatement.Contains("[["))
								{
									lsStatement = Default.DSDualBracket(lsStatement, false);
								}

								while (lsStatement.Contains("]]"))
								{
									lsStatement = Default.DSDualBracket(lsStatement, false);
								}

								// The rewritten text is stored through DSStatementEdit, with one
								// more DSDualBracket pass.
								EvveRo.RENBELIX.Model.DSToolkit.DSStatementEdit(item.Value.vStatement_ID, (dtsAux) =>
								{
									dtsAux.vStatement_SQLStatement = Default.DSDualBracket(lsStatement, false);
								});

								lbTreat = false;
								break;
							}
							lbTreat = true;
						}
					}
					//--
				}
			}

			//--
			if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim())
			{
				// This comparison must run before vEntity_EntityID is overwritten just below,
				// because after that the two values are always equal. With ID "xyz" the task name
				// becomes "PelvoTor Refresh xyz".
				Default.DS_Site_SchTskName = "PelvoTor Refresh " + tCsite.Text.ToString().Trim();
			}
			// From here the form's values become the shared state, and the comparisons in
			// VerifyChanger and FormClosing then see no difference.
			Default.vEntity_Name_Entity = tCname.Text.ToString().Trim();
			Default.vEntity_EntityID = tCsite.Text.ToString().Trim();
			Default.vEntity_URL = tUrl.Text.ToString().Trim();
			Default.vEntity_SourceSystem = tSsystem.Text.ToString().Trim();
			// Stored e-mail lists are separated by semicolons, so commas typed by the user are
			// converted.
			DSMail.Email_list_UserMasters = tSend.Text.ToString().Trim().Replace(",", ";");
			DSMail.NotificationSubject = tSubject.Text.ToString().Trim();
			Default.vEntity_Phone = tFone.Text.ToString().Trim();
			DSMail.Email_List_Notification = tNotify.Text.ToString().Trim().Replace(",", ";");
			//----
			if (DSMail.Email_List_Notification.Trim() == "")
			{
				DSMail.Email_List_Notification = DSMail.Email_list_UserMasters;
				DSMail.NotificationSubject = Default.vEntity_Name_Entity;
			}

			if (DSMail.NotificationSubject.Trim() == "")
			{
				DSMail.NotificationSubject = Default.vEntity_Name_Entity;
			}

			while (DSMail.Email_list_UserMasters.Contains(" "))
				DSMail.Email_list_UserMasters = DSMail.Email_list_UserMasters.Replace(" ", "");

			while (DSMail.Email_List_Notification.Contains(" "))
				DSMail.Email_List_Notification = DSMail.Email_List_Notification.Replace(" ", "");

			//-----
			tSend.Text = DSMail.Email_list_UserMasters; //--
			tNotify.Text = DSMail.Email_List_Notification;

			// Update
			Default.vEditEntity_Name_Entity = Default.vEntity_Name_Entity;
			//--
			tNotificationandAccessControl.Stop();
			//---
			Default.dicDataSource.Remove(1);
			//--
			DSCParameters.SaveParameters();

			// Parameters are saved first, then metadata, and the deploy script runs only when
			// Cloud Script is checked.
			DatabaseObjects.MetaData.DSMetaData.Save(0);

			if (cTableau_Deploy.Checked)
			{
				DatabaseObjects.LoadControl.RefreshControl.DeployScript();
			}

			//---
			if (lsSiteUpdate != "")
			{
				// @EntityID3 wraps the ID in % for the LIKE filter; @RunID ties the session update
				// to this process ID.
				var loParam2 = new[]
							   {
								   new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key },
								   new SqlParameter("@EntityID", SqlDbType.VarChar, 200) { Value = Default.vEntity_EntityID.ToString().Trim() + "." },
								   new SqlParameter("@EntityID2", SqlDbType.VarChar, 200) { Value = "0_" + Default.vEntity_EntityID.ToString().Trim() },
								   new SqlParameter("@EntityID3", SqlDbType.VarChar, 200) { Value = "%" + Default.vEntity_EntityID.ToString().Trim() + "%" },
								   new SqlParameter("@tCsite", SqlDbType.VarChar, 200) { Value = "[" + tCsite.Text.ToString().Trim() + "]." },
								   new SqlParameter("@tCsite2", SqlDbType.VarChar, 200) { Value = "0_" + tCsite.Text.ToString().Trim() },
								   new SqlParameter("@tCsite3", SqlDbType.VarChar, 200) { Value = tCsite.Text.ToString().Trim() + "].]" },
								   new SqlParameter("@tCsite4", SqlDbType.VarChar, 200) { Value = tCsite.Text.ToString().Trim() + "]" },
								   new SqlParameter("@tCsite5", SqlDbType.VarChar, 200) { Value = "[" + tCsite.Text.ToString().Trim() },
								   new SqlParameter("@tCsite6", SqlDbType.VarChar, 200) { Value = tCsite.Text.ToString().Trim() },
								   new SqlParameter("@RunID", SqlDbType.VarChar, 50) { Value = DSConstantArea.EnvrmProcessID },
								   new SqlParameter("@Page_Source_EditingUser", SqlDbType.Int)
								   {
									   Value = Default.vUser_Key
								   }
							   };

				DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(lsSiteUpdate
							, DSConstantArea.DefaultCommandTimeout, true, true, loParam2);
			}

			//---
			if (!string.IsNullOrEmpty(Default.vEntity_Key))
			{
				var loParam3 = new[]
							  {
								  new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
								  new SqlParameter("@User_Key", SqlDbType.Int) { Value = int.Parse(Default.vUser_Key.Trim()) }
							  };

				string lsUpdatedAt = null;
				lvStatement = "SELECT Top 1 Replace(convert(char(23), [UpdatedAt], 126), 'T', ' ') as UpdatedAt \r\n"
							  + "\t\t\t\t\tFROM Entity (nolock)\r\n"
							  + "\t\t\t\t\t\tWHERE Entity.[Enabled] = 1 AND Entity.Entity_Key = @Entity_Key AND \r\n"
							  + "\t\t\t\t\t\t\tPage_ClientInfo_SavedAt = UpdatedAt AND [Page_ClientInfo_EditingUser] = @User_Key";

				lsUpdatedAt = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(lvStatement, true, loParam3);

				if (lsUpdatedAt != null)
				{
					Default.vEntity_UpdatedAt = Default.vEntity_ClientInfo_SavedAt = lsUpdatedAt;
				}
			}
			// The license is stored one-based: list index 0 is saved as 1.
			Default.vEntity_License = cLicense.SelectedIndex + 1;

			// Both connectors are flagged before EnvironmentTablesBuilder runs, so the flags are
			// in place when it does.
			DatabaseObjects.MainConnector.MetaDataSystem.ControlTableCreate = true;
			DatabaseObjects.MainConnector.DataWarehouse.ControlTableCreate = true;
			Default.EnvironmentTablesBuilder();

			Default.DSUtilLog(
				DSSecurity.User_UserName + ",Client Info saved", "", Default.gAppCnstETLProdNam, (int)VisionLogEvents.Pr100_ClientInfo_Save,
				true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);

			// The watchdog switched off before the statement rewrite is turned back on only on
			// this success path; the validation returns happen before it is switched off.
			DSTimers.AsyncUICntrlUserWatchDog_On();

			Default.ConfirmReturn = true;

			return true;
		}

		/// <summary>
		/// Sets the watchdog area again before saving, and closes the form only when Save_Info
		/// returns true.
		/// </summary>
		private void bSave_Click(object sender, EventArgs e)
		{
			DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)UIBlockUse.ClientInformation);
			if (Save_Info())
			{
				Close();
			}
		}

		private void bCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Ignored while the user lock is not held. An index past the fifth item shows a warning
		/// and clears the selection to -1, which raises this event again.
		/// </summary>
		private void Datatype_SelectedIndexChanged(object sender, EventArgs e)
		{
			VerifyChanger();
			if (!Default.gAppFlagLockedmode)
			{
				return;
			}

			if (Datatype.SelectedIndex > 4)
			{
				MessageBox.Show("This datasource is under development, it is not possible to use it right now.",
					"PelvoTor ETL Plus Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);
				Datatype.SelectedIndex = -1;
			}
		}

		/// <summary>
		/// Compares only name, site, URL, e-mail and phone with the shared state. Answering No
		/// cancels the close and leaves the timer running; any other path stops it.
		/// </summary>
		private void DSInformation_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim() ||
				Default.vEntity_Name_Entity != tCname.Text.ToString().Trim() ||
				Default.vEntity_EntityID != tCsite.Text.ToString().Trim() ||
				Default.vEntity_URL != tUrl.Text.ToString().Trim() ||
				DSMail.Email_list_UserMasters != tSend.Text.ToString().Trim() ||
				Default.vEntity_Phone != tFone.Text.ToString().Trim())
			{
				if (MessageBox.Show("Leave without saving ?", Text.ToString(), MessageBoxButtons.YesNo,
						MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
				{
					e.Cancel = true;
					return;
				}
			}
			tNotificationandAccessControl.Stop();
		}

		/// <summary>
		/// When Default.gAppFlagNewEntity is 1 and CheckEntityID returns false, the message is
		/// shown and VerifyChanger is skipped for this change.
		/// </summary>
		private void tCsite_TextChanged(object sender, EventArgs e)
		{
			if (Default.gAppFlagNewEntity == 1)
			{
				if (!Default.CheckEntityID(Default.vEntity_EntityID))
				{
					MessageBox.Show("This Entity ID alredy exists, please create a unique ID.", Text.ToString(),
						MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					return;
				}
			}

			VerifyChanger();
		}

		private void tCname_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		private void tSend_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		private void tSsystem_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		private void tFone_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		private void tSubject_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		private void tNotify_TextChanged(object sender, EventArgs e)
		{
			VerifyChanger();
		}

		/// <summary>
		/// Called on every edit and at the start of save. It enforces the 200-character e-mail
		/// limit, takes the user lock on the first real change, and marks the Save button with "*"
		/// while values differ from the shared state.
		/// </summary>
		private void VerifyChanger()
		{
			// A trimmed e-mail text of 201 or more characters disables Save and stops here, so the
			// lock is not attempted.
			if (tSend.Text.Trim().Length > 200)
			{
				MessageBox.Show("The Client e-mail field has too many caracters", Text.ToString(), MessageBoxButtons.OK,
					MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				bSave.Enabled = false;
				return;
			}
			if (Default.gAppFlagLockedmode)
			{
				bSave.Enabled = true;
			}
			if (Default.vEntity_EntityID != tCsite.Text.ToString().Trim() ||
				Default.vEntity_Name_Entity != tCname.Text.ToString().Trim() ||
				Default.vEntity_EntityID != tCsite.Text.ToString().Trim() ||
				Default.vEntity_URL != tUrl.Text.ToString().Trim() ||
				Default.vEntity_SourceSystem != tSsystem.Text.ToString().Trim() ||
				DSMail.Email_list_UserMasters != tSend.Text.ToString().Trim() ||
				DSMail.NotificationSubject != tSubject.Text.ToString().Trim() ||
				Default.vEntity_Phone != tFone.Text.ToString().Trim() ||
				DSMail.Email_List_Notification != tNotify.Text.ToString().Trim() ||
				DSConstantArea.Activate_ColumnEntityId != cAddColumnContrl.Checked)
			{
				// User_Lock is tried only while the lock is still held; once it fails,
				// gAppFlagLockedmode stays false and every later call just disables Save.
				if (Default.gAppFlagLockedmode)
				{
					if (!Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
					{
						Default.gAppFlagLockedmode = false;
					}
				}
				if (!Default.gAppFlagLockedmode)
				{
					bSave.Enabled = false;
					return;
				}
				// Removing "*" before appending keeps a single marker: "Save" becomes "Save*" and
				// stays so on later edits.
				bSave.Text = bSave.Text.Replace("*", "") + "*";
			}
			else
			{
				bSave.Text = bSave.Text.Replace("*", "");
			}

		}

		/// <summary>
		/// The form hides while the CTDataWarehouse dialog is open, then refreshes the footer text,
		/// which that dialog may have changed, and shows itself again.
		/// </summary>
		private void Settings_Click(object sender, EventArgs e)
		{
			Hide();
			var poCT = new CTDataWarehouse();
			poCT.ShowDialog();
			lResale.Text = Default.sInterface_footnote.ToString().Trim();
			Show();
		}

		/// <summary>
		/// Runs only with the lock held and a level different from the stored one; the new level
		/// goes to the Entity row at once, outside Save_Info, and DSDebugvalidate is then called.
		/// </summary>
		private void Debugmode_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!Default.gAppFlagLockedmode)
			{
				return;
			}

			if (DSConstantArea.Active_Debug_Level != Debugmode.SelectedIndex)
			{

				DSConstantArea.Active_Debug_Level = Debugmode.SelectedIndex;
				string lvStatement =
					"UPDATE [Entity] SET DebugLevel = @DebugLevel " +
					"WHERE Entity_Key = @Entity_Key;";

				var loParam = new[]
							  {
								  new SqlParameter("@DebugLevel", SqlDbType.Int) { Value = DSConstantArea.Active_Debug_Level },
								  new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key }
							  };

				DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(lvStatement, 0, true, true, loParam);
				DSLog.DSDebugvalidate();
			}
		}

		/// <summary>
		/// DeployScript runs here whatever the Cloud Script box says; when the box is checked,
		/// Save_Info has already run it once.
		/// </summary>
		private void CtrlBtDeploy_Click(object sender, EventArgs e)
		{
			if (Save_Info())
			{
				DatabaseObjects.LoadControl.RefreshControl.DeployScript();
			}
		}

		/// <summary>
		/// Returns -1 when Cloud Script is unchecked, 2 when the second license item is selected,
		/// and 1 for any other item.
		/// </summary>
		private int Tableau_TypeRefresh()
		{
			if (!cTableau_Deploy.Checked)
			{
				return -1;
			}

			if (cLicense.SelectedIndex == 1)
			{
				return 2;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// Writes the two-letter license code and the Tableau_TypeRefresh value straight to the
		/// Entity row; any exception, including one from an index of -1, is swallowed.
		/// </summary>
		private void cLicense_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				var loParam = new[]
							  {
								  new SqlParameter("@License", SqlDbType.VarChar, 2) { Value = cLicense.Items[cLicense.SelectedIndex].ToString().ToUpper().Substring(0, 2) },
								  new SqlParameter("@Analytics_Key", SqlDbType.Int) { Value = Tableau_TypeRefresh() },
								  new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = Default.vEntity_Key }
							  };

				DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(
					"UPDATE [Entity] \r\n" +
					"\t\t\t\t\t\t\t\tSET ETL_License = @License,\r\n" +
					"\t\t\t\t\t\t\t\t\tAnalytics_Key = @Analytics_Key \r\n" +
					"\t\t\t\t\t\t\t\t\tWHERE Entity_Key = @Entity_Key;", 0, true, true, loParam);
			}
			catch { }

		}

		/// <summary>
		/// Sets Default.gAppFlagNewEntity to 1 only after a successful save, but DSMail.Register is
		/// called whether the save succeeded or not.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			if (Save_Info())
			{
				Default.gAppFlagNewEntity = 1;
			}

			DSMail.Register(Default.vEntity_Key);
		}

		/// <summary>
		/// Acts only while the watchdog's active area is the client-information area. A block
		/// disables Save; the interval follows the watchdog timer, halved while the watchdog is
		/// off, so 1000 ms becomes 500 ms.
		/// </summary>
		private void tNotificationandAccessControl_Tick(object sender, EventArgs e)
		{
			//--
			try
			{
				if (DSTimers.GALVAZAActivate_ID != UIBlockUse.ClientInformation.ToString())
				{
					return;
				}

				if (DSInstanceControl.CTL_UI_WDogMkBlock.Contains(
						$"|{UIBlockUse.Main}|") ||
					DSInstanceControl.CTL_UI_WDogMkBlock.Contains(
							$"|{UIBlockUse.ClientInformation}|"))
				{
					bSave.Enabled = false;
				}

				if (!DSTimers.AsyncUICntrlUserWatchDog.Enabled)
				{
					tNotificationandAccessControl.Interval =
						(int)DSTimers.AsyncUICntrlUserWatchDog.Interval / 2;
					return;
				}
				if (tNotificationandAccessControl.Interval != (int)DSTimers.AsyncUICntrlUserWatchDog.Interval)
				{
					tNotificationandAccessControl.Interval = (int)DSTimers.AsyncUICntrlUserWatchDog.Interval;
				}

			}
			catch { }
			//--
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The designer's container owns the timer created with it, so disposing the container
			// also disposes tNotificationandAccessControl.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSInformation));
			this.bCancel = new System.Windows.Forms.Button();
			this.bSave = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tSsystem = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.tUrl = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tCsite = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tCname = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tSend = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tSubject = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.lResale = new System.Windows.Forms.Label();
			this.tNotify = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.tFone = new System.Windows.Forms.TextBox();
			this.label11 = new System.Windows.Forms.Label();
			this.lToken = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.Datatype = new System.Windows.Forms.ComboBox();
			this.tToken = new System.Windows.Forms.RichTextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Settings = new System.Windows.Forms.Button();
			this.cAddColumnContrl = new System.Windows.Forms.CheckBox();
			this.Debugmode = new System.Windows.Forms.ComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.CtrlBtDeployTableau = new System.Windows.Forms.Button();
			this.lVersion = new System.Windows.Forms.Label();
			this.lLicense = new System.Windows.Forms.Label();
			this.cLicense = new System.Windows.Forms.ComboBox();
			this.cTableau_Deploy = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.tNotificationandAccessControl = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// bCancel
			// 
			this.bCancel.Location = new System.Drawing.Point(393, 333);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.TabIndex = 8;
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// bSave
			// 
			this.bSave.Location = new System.Drawing.Point(474, 333);
			this.bSave.Name = "bSave";
			this.bSave.Size = new System.Drawing.Size(75, 23);
			this.bSave.TabIndex = 7;
			this.bSave.Text = "Save";
			this.bSave.UseVisualStyleBackColor = true;
			this.bSave.Click += new System.EventHandler(this.bSave_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(2, 324);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(568, 1);
			this.panel1.TabIndex = 31;
			// 
			// tSsystem
			// 
			this.tSsystem.Location = new System.Drawing.Point(113, 262);
			this.tSsystem.Name = "tSsystem";
			this.tSsystem.Size = new System.Drawing.Size(424, 20);
			this.tSsystem.TabIndex = 3;
			this.tSsystem.TextChanged += new System.EventHandler(this.tSsystem_TextChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(12, 95);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(67, 13);
			this.label5.TabIndex = 27;
			this.label5.Text = "Entity Name:";
			// 
			// tUrl
			// 
			this.tUrl.Location = new System.Drawing.Point(242, 360);
			this.tUrl.Name = "tUrl";
			this.tUrl.Size = new System.Drawing.Size(70, 20);
			this.tUrl.TabIndex = 2;
			this.tUrl.Visible = false;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 69);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(50, 13);
			this.label4.TabIndex = 25;
			this.label4.Text = "Entity ID:";
			// 
			// tCsite
			// 
			this.tCsite.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tCsite.Location = new System.Drawing.Point(113, 66);
			this.tCsite.Name = "tCsite";
			this.tCsite.Size = new System.Drawing.Size(424, 20);
			this.tCsite.TabIndex = 1;
			this.tCsite.TextChanged += new System.EventHandler(this.tCsite_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 265);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(82, 13);
			this.label3.TabIndex = 23;
			this.label3.Text = "Template Code:";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(2, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(568, 29);
			this.label2.TabIndex = 22;
			this.label2.Text = "Client Information";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tCname
			// 
			this.tCname.Location = new System.Drawing.Point(113, 92);
			this.tCname.Name = "tCname";
			this.tCname.Size = new System.Drawing.Size(424, 20);
			this.tCname.TabIndex = 0;
			this.tCname.TextChanged += new System.EventHandler(this.tCname_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(150, 363);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(32, 13);
			this.label1.TabIndex = 19;
			this.label1.Text = "URL:";
			this.label1.Visible = false;
			// 
			// tSend
			// 
			this.tSend.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tSend.Location = new System.Drawing.Point(113, 120);
			this.tSend.Name = "tSend";
			this.tSend.Size = new System.Drawing.Size(343, 20);
			this.tSend.TabIndex = 6;
			this.tSend.TextChanged += new System.EventHandler(this.tSend_TextChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(12, 123);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 13);
			this.label6.TabIndex = 32;
			this.label6.Text = "Entity Email:";
			// 
			// tSubject
			// 
			this.tSubject.Location = new System.Drawing.Point(654, 174);
			this.tSubject.Name = "tSubject";
			this.tSubject.Size = new System.Drawing.Size(424, 20);
			this.tSubject.TabIndex = 5;
			this.tSubject.Visible = false;
			this.tSubject.TextChanged += new System.EventHandler(this.tSubject_TextChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(566, 179);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(52, 13);
			this.label7.TabIndex = 34;
			this.label7.Text = "Subject : ";
			this.label7.Visible = false;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(553, 159);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(87, 13);
			this.label8.TabIndex = 36;
			this.label8.Text = "Notification email";
			this.label8.Visible = false;
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Location = new System.Drawing.Point(551, 166);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(549, 60);
			this.panel2.TabIndex = 37;
			this.panel2.Visible = false;
			// 
			// textBox1
			// 
			this.textBox1.Enabled = false;
			this.textBox1.Location = new System.Drawing.Point(113, 232);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(313, 20);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "Template 1 - Version 2020-07-01 17:24, Standard";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(12, 235);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(54, 13);
			this.label9.TabIndex = 38;
			this.label9.Text = "Template:";
			// 
			// lResale
			// 
			this.lResale.AutoSize = true;
			this.lResale.Location = new System.Drawing.Point(3, 333);
			this.lResale.Name = "lResale";
			this.lResale.Size = new System.Drawing.Size(45, 13);
			this.lResale.TabIndex = 60;
			this.lResale.Text = "Resales";
			// 
			// tNotify
			// 
			this.tNotify.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
			this.tNotify.Location = new System.Drawing.Point(654, 201);
			this.tNotify.Name = "tNotify";
			this.tNotify.Size = new System.Drawing.Size(424, 20);
			this.tNotify.TabIndex = 61;
			this.tNotify.Visible = false;
			this.tNotify.TextChanged += new System.EventHandler(this.tNotify_TextChanged);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(566, 204);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(38, 13);
			this.label10.TabIndex = 62;
			this.label10.Text = "Email :";
			this.label10.Visible = false;
			// 
			// tFone
			// 
			this.tFone.Location = new System.Drawing.Point(113, 289);
			this.tFone.Name = "tFone";
			this.tFone.Size = new System.Drawing.Size(209, 20);
			this.tFone.TabIndex = 63;
			this.tFone.TextChanged += new System.EventHandler(this.tFone_TextChanged);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(12, 292);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(41, 13);
			this.label11.TabIndex = 64;
			this.label11.Text = "Phone:";
			// 
			// lToken
			// 
			this.lToken.AutoSize = true;
			this.lToken.Location = new System.Drawing.Point(110, 142);
			this.lToken.Name = "lToken";
			this.lToken.Size = new System.Drawing.Size(37, 13);
			this.lToken.TabIndex = 66;
			this.lToken.Text = "Users:";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.BackColor = System.Drawing.Color.Transparent;
			this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label13.ForeColor = System.Drawing.Color.Red;
			this.label13.Location = new System.Drawing.Point(454, 120);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(11, 13);
			this.label13.TabIndex = 67;
			this.label13.Text = "*";
			this.label13.Visible = false;
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.BackColor = System.Drawing.Color.Transparent;
			this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label14.ForeColor = System.Drawing.Color.Red;
			this.label14.Location = new System.Drawing.Point(536, 93);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(11, 13);
			this.label14.TabIndex = 68;
			this.label14.Text = "*";
			this.label14.Visible = false;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.BackColor = System.Drawing.Color.Transparent;
			this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label15.ForeColor = System.Drawing.Color.Red;
			this.label15.Location = new System.Drawing.Point(536, 66);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(11, 13);
			this.label15.TabIndex = 69;
			this.label15.Text = "*";
			this.label15.Visible = false;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(552, 262);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(65, 13);
			this.label16.TabIndex = 70;
			this.label16.Text = "Datasource:";
			this.label16.Visible = false;
			// 
			// Datatype
			// 
			this.Datatype.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Datatype.Items.AddRange(new object[] {
            "MS SQL Server",
            "ODBC",
            "Odata",
            "MS Excel",
            "Text (*.txt, *.csv)"});
			this.Datatype.Location = new System.Drawing.Point(653, 259);
			this.Datatype.Name = "Datatype";
			this.Datatype.Size = new System.Drawing.Size(168, 21);
			this.Datatype.TabIndex = 71;
			this.Datatype.Visible = false;
			this.Datatype.SelectedIndexChanged += new System.EventHandler(this.Datatype_SelectedIndexChanged);
			// 
			// tToken
			// 
			this.tToken.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tToken.Location = new System.Drawing.Point(113, 158);
			this.tToken.Name = "tToken";
			this.tToken.ReadOnly = true;
			this.tToken.Size = new System.Drawing.Size(423, 68);
			this.tToken.TabIndex = 72;
			this.tToken.Text = "";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(6, 55);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(568, 4);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 21;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Visible = false;
			this.pictureBox1.WaitOnLoad = true;
			// 
			// Settings
			// 
			this.Settings.Location = new System.Drawing.Point(1002, 258);
			this.Settings.Name = "Settings";
			this.Settings.Size = new System.Drawing.Size(75, 23);
			this.Settings.TabIndex = 73;
			this.Settings.Text = "Settings";
			this.Settings.UseVisualStyleBackColor = true;
			this.Settings.Visible = false;
			this.Settings.Click += new System.EventHandler(this.Settings_Click);
			// 
			// cAddColumnContrl
			// 
			this.cAddColumnContrl.AutoSize = true;
			this.cAddColumnContrl.Checked = true;
			this.cAddColumnContrl.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cAddColumnContrl.Location = new System.Drawing.Point(548, 293);
			this.cAddColumnContrl.Name = "cAddColumnContrl";
			this.cAddColumnContrl.Size = new System.Drawing.Size(113, 17);
			this.cAddColumnContrl.TabIndex = 74;
			this.cAddColumnContrl.Text = "0_EntityID Column";
			this.cAddColumnContrl.UseVisualStyleBackColor = true;
			this.cAddColumnContrl.Visible = false;
			// 
			// Debugmode
			// 
			this.Debugmode.DisplayMember = "1";
			this.Debugmode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Debugmode.FormattingEnabled = true;
			this.Debugmode.Location = new System.Drawing.Point(895, 259);
			this.Debugmode.Name = "Debugmode";
			this.Debugmode.Size = new System.Drawing.Size(100, 21);
			this.Debugmode.TabIndex = 171;
			this.Debugmode.ValueMember = "1";
			this.Debugmode.Visible = false;
			this.Debugmode.SelectedIndexChanged += new System.EventHandler(this.Debugmode_SelectedIndexChanged);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(810, 262);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(72, 13);
			this.label12.TabIndex = 172;
			this.label12.Text = "Debug Mode:";
			this.label12.Visible = false;
			// 
			// CtrlBtDeployTableau
			// 
			this.CtrlBtDeployTableau.BackColor = System.Drawing.Color.Transparent;
			this.CtrlBtDeployTableau.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.CtrlBtDeployTableau.FlatAppearance.BorderSize = 0;
			this.CtrlBtDeployTableau.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.CtrlBtDeployTableau.Image = global::EvveRo.Properties.Resources.Tableau;
			this.CtrlBtDeployTableau.Location = new System.Drawing.Point(360, 334);
			this.CtrlBtDeployTableau.Name = "CtrlBtDeployTableau";
			this.CtrlBtDeployTableau.Size = new System.Drawing.Size(23, 21);
			this.CtrlBtDeployTableau.TabIndex = 173;
			this.CtrlBtDeployTableau.UseVisualStyleBackColor = false;
			this.CtrlBtDeployTableau.Visible = false;
			this.CtrlBtDeployTableau.Click += new System.EventHandler(this.CtrlBtDeploy_Click);
			// 
			// lVersion
			// 
			this.lVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lVersion.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lVersion.Location = new System.Drawing.Point(377, 40);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(192, 12);
			this.lVersion.TabIndex = 190;
			this.lVersion.Text = "Version";
			this.lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lLicense
			// 
			this.lLicense.AutoSize = true;
			this.lLicense.Location = new System.Drawing.Point(355, 292);
			this.lLicense.Name = "lLicense";
			this.lLicense.Size = new System.Drawing.Size(44, 13);
			this.lLicense.TabIndex = 194;
			this.lLicense.Text = "License";
			// 
			// cLicense
			// 
			this.cLicense.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cLicense.FormattingEnabled = true;
			this.cLicense.Items.AddRange(new object[] {
            "PelvoTor ETL+",
            "VAR",
            "DIY",
            "Advanced",
            "Pro",
            "Enterprise",
            "Limited",
            "RunTime"});
			this.cLicense.Location = new System.Drawing.Point(416, 289);
			this.cLicense.Name = "cLicense";
			this.cLicense.Size = new System.Drawing.Size(121, 21);
			this.cLicense.TabIndex = 193;
			this.cLicense.SelectedIndexChanged += new System.EventHandler(this.cLicense_SelectedIndexChanged);
			// 
			// cTableau_Deploy
			// 
			this.cTableau_Deploy.AutoSize = true;
			this.cTableau_Deploy.Location = new System.Drawing.Point(453, 235);
			this.cTableau_Deploy.Name = "cTableau_Deploy";
			this.cTableau_Deploy.Size = new System.Drawing.Size(83, 17);
			this.cTableau_Deploy.TabIndex = 195;
			this.cTableau_Deploy.Text = "Cloud Script";
			this.cTableau_Deploy.UseVisualStyleBackColor = true;
			// 
			// button1
			// 
			this.button1.Enabled = false;
			this.button1.Location = new System.Drawing.Point(462, 118);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 196;
			this.button1.Text = "Send";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// tNotificationandAccessControl
			// 
			this.tNotificationandAccessControl.Enabled = true;
			this.tNotificationandAccessControl.Interval = 500;
			this.tNotificationandAccessControl.Tick += new System.EventHandler(this.tNotificationandAccessControl_Tick);
			// 
			// DSInformation
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(578, 368);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.cTableau_Deploy);
			this.Controls.Add(this.lLicense);
			this.Controls.Add(this.cLicense);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.CtrlBtDeployTableau);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.Debugmode);
			this.Controls.Add(this.cAddColumnContrl);
			this.Controls.Add(this.Settings);
			this.Controls.Add(this.tCsite);
			this.Controls.Add(this.tSend);
			this.Controls.Add(this.tToken);
			this.Controls.Add(this.Datatype);
			this.Controls.Add(this.label16);
			this.Controls.Add(this.tFone);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.tNotify);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.lResale);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.tSubject);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bSave);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tSsystem);
			this.Controls.Add(this.tUrl);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tCname);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.label15);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.lToken);
			this.Controls.Add(this.label5);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "DSInformation";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "PelvoTor ETL Plus - Client Information";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DSInformation_FormClosing);
			this.Load += new System.EventHandler(this.Settings_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
