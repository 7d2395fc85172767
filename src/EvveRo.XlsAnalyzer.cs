/*
 * Event handlers for a job-schedule editor form. They track unsaved edits, copy the selected
 * control values into per-job arrays, open step editors from a tree of job steps, and delete a
 * step from every parallel step array. Most per-job arrays are indexed by
 * BatchList.CurrentRow.Index, so a row must be selected when these handlers run. Save_pending and
 * Save_done share two pieces of state: StatementStatus (1 means unsaved edits) and a single
 * trailing "*" on the bSaveonly caption. Save_pending and the closing handler also pause the agent
 * timers through AgentRefresh_Enabled.
 */
namespace EvveRo {
	using System; 
	using System.Collections.Generic; 
	using System.Data; 
	using System.Drawing; 
	using System.Windows.Forms; 
	using ds.tools.lib; 

	using System.IO; 
	using Microsoft.Win32; 
	using System.Net.Mail;

	using EvveRo.RENBELIX;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Globalization;
	using System.Diagnostics.Eventing.Reader;
	using System.Text.Json;
	using Microsoft.SqlServer.Server;
	using System.Runtime.InteropServices.ComTypes;
	using Newtonsoft.Json;
	using Google.Protobuf.WellKnownTypes;
	using CsvHelper;
		
	using Google.Protobuf;
	using System.Drawing.Drawing2D;
	using File = System.IO.File;
	using DataTable = System.Data.DataTable;


	public partial class DSJobs:Form {
		/// <summary>
		/// Joins the job's begin date (dashes removed) and begin time into one string and parses it
		/// as "yyyyMMdd HH:mm:ss". A one-digit hour gets a leading zero: for "9:05:00" the colon
		/// sits at index 1, so the time becomes "09:05:00". The result is then shifted by
		/// vEntity_TimeZone minutes.
		/// </summary>
		DateTime GetBeginDateJob(int index) {
			return DateTime.ParseExact (vRefreshSchedule_Frequency_BgDate[index].ToString().Replace("-","") + " " + 
				(vRefreshSchedule_Frequency_BgTime[index].ToString().IndexOf(":") == 1 ? "0" : "") + vRefreshSchedule_Frequency_BgTime[index].ToString(), "yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).AddMinutes (EvveRo.Default.vEntity_TimeZone);
		}

		/// <summary>
		/// Stops the notification timer before closing. Close() then raises FormClosing, which does
		/// the remaining timer shutdown and the unsaved-changes check.
		/// </summary>
		void Form_Close_Click(object sender, EventArgs e) {
			tNotificationandAccessControl.Stop();
			this.Close(); 
		}

		/// <summary>
		/// Turns off the agent and end-job timers before anything else. When a command-line UI code
		/// is set, the window is minimized and ETLExit is called, and the method then carries on to
		/// the save check.
		/// </summary>
		void DSMScheduler_FormClosing(object sender, FormClosingEventArgs e) {
			tAgentMonitor.Enabled = false;
			AgentRefresh_Enabled ();
			tEndJobMonitor.Enabled = false;

			this.tAgentMonitor.Stop ();
			this.tAgentRefresh.Stop ();
			this.tEndJobMonitor.Stop ();

			if (!string.IsNullOrEmpty (Default.ArgUICode)) {
				this.WindowState = FormWindowState.Minimized;
				Default.ETLExit();
			}
			if (StatementStatus > 0) {
				// Answering No cancels the close and returns at once, so the notification timer
				// below is not stopped; the agent timers stay disabled.
				if (MessageBox.Show("Leave without saving ?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No) {
					e.Cancel = true;
					return;
				}
			}
			tNotificationandAccessControl.Stop();
		}


		/// <summary>
		/// Marks the current job as edited. Change events call it, and the LoadMod check keeps it
		/// from marking anything while the form is filling its controls.
		/// </summary>
		void Save_pending() {
			EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog_SetArea(4);

			if (LoadMod) return;
			// Throws when BatchList has no current row; the empty catch lets the rest of the
			// method run anyway.
			try {
				vRefreshSchedule_Modify[BatchList.CurrentRow.Index] = 1;
			}
			catch {
			}
			// The lock is only checked on the first edit since the last save, while the caption
			// has no "*". If locked mode is on but User_Lock fails, locked mode is switched off
			// and the next branch applies.
			if (!this.bSaveonly.Text.Contains("*"))	{
				if (Default.gAppFlagLockedmode && !Default.User_Lock (Default.vEntity_Key, Default.gAppFlagLockAtivate)) {
					Default.gAppFlagLockedmode = false;
				}
				// Without the lock, the form becomes read-only: editing controls are disabled and
				// the method returns without setting StatementStatus or the "*".
				if (!Default.gAppFlagLockedmode) {
					this .bSaveonly.Enabled = false;
					this .bDuplicata.Enabled = false;
					this .bDelete2.Enabled = false;
					this .bMenuRun.Enabled = false;
					this .ckLstTables.Enabled = false;
					this .flowLayoutPanel2.Enabled = false;
					this .flowLayoutPanel1.Enabled = false;

					this .tWinUser.Enabled = false;
					this .tWinPass.Enabled = false;
					this .rLTRPC.Enabled = false;
					this .FullRefresh.Enabled = false;
					this .DWrefresh.Enabled = false;
					this .AARefesh.Enabled = false;
					this .panelD.Enabled = false;

					this .Freq_occur.Enabled = false;
					return;
				}
			}
			StatementStatus = 1;
			// Removing any "*" before appending one keeps exactly one marker on the caption,
			// however many edits happen.
			this .bSaveonly.Text = this .bSaveonly.Text.Replace ("*", "") + "*";
			AgentRefresh_Enabled ();
		}

		/// <summary>
		/// Despite its name, this disables both the agent refresh and agent monitor timers. It also
		/// clears the countdown label and resets RefreshCount to 11, so refreshing stays paused
		/// while edits are pending.
		/// </summary>
		void AgentRefresh_Enabled() {
			this.tAgentRefresh.Enabled = this.tAgentMonitor.Enabled = false;
			this.Refresht2.Text = "";
			this.RefreshCount = 11;
		}

		/// <summary>
		/// Clears the pending state only when it is set, so calling this with no unsaved edits does
		/// nothing.
		/// </summary>
		void Save_done() {
			if (StatementStatus == 1) {
				StatementStatus = 0;
				this .bSaveonly.Text = this .bSaveonly.Text.Replace ("*", "");
				AgentRefresh_Enabled ();
			}
		}

		void bSaveonly_Click(object sender, EventArgs e) {
			// With the metadata connection down, it logs message code 39 and returns without
			// saving.
			if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure) {
				Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, 39, false, false, false, true, 0, 0);
				return;
			}

			// The user watchdog is switched off for the duration of Save_Job and switched back on
			// afterwards.
			EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog_Off ();

			if (StatementStatus != 1) {
				StatementStatus = 1;
			}
			// A missing master device only adds a warning to the log; the save still goes ahead.
			if (DSUtil.NoMasterSelected) {
				Default.DSUtilLog(DSC.DSSecurity.User_UserName + ", PelvoTor support's editing of Entity : " + Default.vEntity_EntityID + 
					" metadata. \r\nWarning, No master device has been selected. For proper operation, this mechanism must be configured appropriately.", 
					"", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0);
			}
			Save_Job (sender, e);

			EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog_On ();
		}

		void tWinUser_TextChanged(object sender, EventArgs e) {
			Save_pending ();
		}

		void tWinPass_TextChanged(object sender, EventArgs e) {
			Save_pending ();
		}

		/// <summary>
		/// Sets every load-type and default-refresh entry of the current job to "1", one entry per
		/// default load type. With three defaults, both strings build up as "1;1;1" and split into
		/// three elements. If the defaults array is empty, the strings stay empty and Split returns
		/// a single "" element.
		/// </summary>
		void radioButton5_CheckedChanged(object sender, EventArgs e) {
			loadTypemsnl4.Text = "";
			loadTypemsnl3.Text = "";
			rLTRPC.Enabled = true;
			sRefreshScheduleTable_LoadType = "";
			sRefreshScheduleTable_DefaultRefresh = "";
			for (int i = 0; i < dftRefreshScheduleTable_LoadType.GetLength (0); i++) {
				sRefreshScheduleTable_LoadType += (string.IsNullOrEmpty (sRefreshScheduleTable_LoadType) ? "" : ";") + "1";
				sRefreshScheduleTable_DefaultRefresh += (string.IsNullOrEmpty (sRefreshScheduleTable_DefaultRefresh) ? "" : ";") + "1";
			}
			lRefreshScheduleTable_LoadType [BatchList.CurrentRow.Index] = sRefreshScheduleTable_LoadType.Split (';');
			vRefreshSchedule_DefaultRefresh[BatchList.CurrentRow.Index] = sRefreshScheduleTable_DefaultRefresh.Split (';');
		}

		/// <summary>
		/// Restores the current job's load types and default refresh values from the defaults.
		/// Joining and then splitting creates new arrays, so later edits to this job do not change
		/// the default arrays.
		/// </summary>
		void radioButton6_CheckedChanged(object sender, EventArgs e) {
			rLTRPC.Enabled = false;

			List<string> lItems = new List<string> (dftRefreshScheduleTable_LoadType);
			lRefreshScheduleTable_LoadType [BatchList.CurrentRow.Index] = (string.Join (";", lItems)).Split (';');

			lItems = new List<string> (dftRefreshScheduleTable_DefaultRefresh);
			vRefreshSchedule_DefaultRefresh[BatchList.CurrentRow.Index] = (string.Join (";", lItems)).Split (';');
		}

		/// <summary>
		/// The RowCount guard skips the write when the grid has no rows, which would leave no
		/// current row to index.
		/// </summary>
		void numericUpDown3_ValueChanged(object sender, EventArgs e) {
			if (BatchList.RowCount > 0) {
				vRefreshSchedule_Frequency_Recur_Every [BatchList.CurrentRow.Index] = nRepeat_task.Value; 
			}
		}

		void numericUpDown4_ValueChanged(object sender, EventArgs e) {
			if (BatchList.RowCount > 0) {
				vRefreshSchedule_Frequency_Duration [BatchList.CurrentRow.Index] = nForduration.Value; 
			}
		}

		/// <summary>
		/// Unchecking zeroes both the recurrence interval and the duration. Checking copies the
		/// current spinner values so the job matches what is on screen.
		/// </summary>
		void Repeat_task_CheckedChanged(object sender, EventArgs e) {
			Save_pending ();
			if (Repeat_task.Checked) {
				vRefreshSchedule_Frequency_Recur_Every [BatchList.CurrentRow.Index] = nRepeat_task.Value; 
				vRefreshSchedule_Frequency_Duration [BatchList.CurrentRow.Index] = nForduration.Value; 
			}
			else {
				vRefreshSchedule_Frequency_Duration [BatchList.CurrentRow.Index] = vRefreshSchedule_Frequency_Recur_Every [BatchList.CurrentRow.Index] = 0; 
			}
		}

		/// <summary>
		/// Stores the checkbox as 1 or 0 for the current job.
		/// </summary>
		void TableauSubset_CheckedChanged(object sender, EventArgs e) {
			if (TableauSubset.Checked) {
				vRefreshSchedule_TableauSubset [BatchList.CurrentRow.Index] = 1;
			}
			else {
				vRefreshSchedule_TableauSubset [BatchList.CurrentRow.Index] = 0;
			}
		}

		/// <summary>
		/// Clears the four shared editor fields so the menu's step editors start empty, then shows
		/// the add menu at the mouse pointer.
		/// </summary>
		void CtrlBtAdd_Click(object sender, EventArgs e) {
			if (!CtrlBtAdd.Enabled) return;

			tTableauDS.Text = "";
			tProject_Name.Text = "";
			tProjectParent.Text = "";
			tProjectStart.Text = "";
			MenuAdd.Show(System.Windows.Forms.Cursor.Position);
		}

		/// <summary>
		/// Opens the editor for the selected step, filled from the stored step or from the node
		/// text. The notification timer is paused while the editor is open and restarted at the
		/// end.
		/// </summary>
		void CtrlBtCopy_Click(object sender, EventArgs e) {
			if (CtrlTVNodes.SelectedNode == null) return;
			tNotificationandAccessControl.Stop();
			tTableauDS.Text = "";
			tProject_Name.Text = "";
			tProjectParent.Text = "";
			tProjectStart.Text = "";
			this.Cursor = new Cursor(Cursor.Current.Handle);
			// Moves the mouse pointer 310 pixels left and 130 pixels down before an editor opens.
			System.Windows.Forms.Cursor.Position = new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X-310, System.Windows.Forms.Cursor.Position.Y+130);
			// lreferencetems maps the node's tree index to a position in the job's step arrays.
			// When the stored key at that position equals the node Tag, the step belongs to the
			// current job and its saved parameters are used; otherwise only the node text fills a
			// field.
			if (((string[])lJobStep_KeyItem[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())] == CtrlTVNodes.SelectedNode.Tag.ToString()) {
				cTablename.Visible = false;
				String[] sListVar = new string[]{""};
				// Parameters are stored as one comma-separated string with "NULL" placeholders.
				// Removing "NULL" turns those slots into empty strings, and the field positions
				// stay in place.
				sListVar = ((string[])lJobStep_Parameters[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[
					int.Parse(CtrlTVNodes.SelectedNode.Index.ToString())].ToString())].ToString().Replace("NULL","").Split(new char[] { ',' }); 
				// The step type is the first character of the Tag, parsed as a digit and cast to
				// ObjectType.
				switch ((ObjectType)int.Parse(CtrlTVNodes.SelectedNode.Tag.ToString().Substring(0,1))) {
				case ObjectType.Tableau:
					// A short parameter list makes the index lookups throw. Fields not yet
					// assigned stay blank, and for Tableau the editor call is skipped because it
					// sits inside the try.
					try {
						tTableauDS.Text = sListVar[0].ToString();
						tProject_Name.Text = sListVar[1].ToString();
						tProjectParent.Text = sListVar[2].ToString();
						tProjectStart.Text = sListVar[3].ToString();
						// An AnalyticsSettings_Tableau value below 3 opens Tableau_Click; any
						// other value opens WTableau_Click.
						if (Default.vEntity_AnalyticsSettings_Tableau < 3) Tableau_Click(sender, e);
						else WTableau_Click(sender, e);
					}
					catch {
					}
					break;
				case ObjectType.Label:
					try {
						tTableauDS.Text = sListVar[0].ToString();
						tProject_Name.Text = sListVar[1].ToString();
						tProjectParent.Text = sListVar[2].ToString();
						tProjectStart.Text = sListVar[3].ToString();
					}
					catch {
					}
					Label_Click(sender, e);
					break;
				case ObjectType.PowerBI:
					try {
						tProject_Name.Text = sListVar[0].ToString();
						tProjectParent.Text = sListVar[1].ToString();
					}
					catch {
					}
					PowerBI_Click(sender, e);
					break;
				case ObjectType.Script:
					try {
						tProject_Name.Text = sListVar[0].ToString();
						// A blank first parameter falls back to the second.
						if (tProject_Name.Text.ToString().Trim() == "") tProject_Name.Text = sListVar[1].ToString();
					}
					catch {
					}
					Script_Click(sender, e);
					break;
				case ObjectType.CommandLine:
					try {
						tTableauDS.Text = sListVar[0].ToString();
						tProject_Name.Text = sListVar[1].ToString();
						tProjectParent.Text = sListVar[2].ToString();
						tProjectStart.Text = sListVar[3].ToString();
					}
					catch {
					}
					Command_Line_Click(sender, e);
					break;
				case ObjectType.Export2CSV:
					try {
						cTablename.Visible = true;
						tTableauDS.Text = sListVar[0].ToString();
						tProject_Name.Text = sListVar[1].ToString();
						tProjectParent.Text = sListVar[2].ToString();
						tProjectStart.Text = sListVar[3].ToString();
						if (cTablename.Items.Count > 0) {
							// When the table combo has items, the stored key is looked up in the
							// default keys to fill the fields and the selection. A key not found
							// gives pos -1, and the indexing throws into the catch, so
							// ExportCSV_Click still opens.
							int pos = Array.FindIndex(dftJobStep_KeyItem, x => x.Equals(tTableauDS.Text));
							tTableauDS.Text = dftJobStep_KeyItem[pos];
							tProject_Name.Text = dftJobStep_Name_Item[pos];
							cTablename.SelectedIndex = pos;
						}
					}
					catch {
					}
					ExportCSV_Click(sender, e);
					break;
				}
			}
			else {
				switch ((ObjectType)int.Parse(CtrlTVNodes.SelectedNode.Tag.ToString().Substring(0,1))) {
				case ObjectType.Tableau:
					tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					if (Default.vEntity_AnalyticsSettings_Tableau < 3) Tableau_Click(sender, e);
					else WTableau_Click(sender, e); 
					break;
				case ObjectType.Label:
					tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					Label_Click(sender, e);
					break;
				case ObjectType.PowerBI:
					tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					PowerBI_Click(sender, e); 
					break;
				case ObjectType.Script:
					tProject_Name.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					Script_Click(sender, e);
					break;
				case ObjectType.CommandLine:
					tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					Command_Line_Click(sender, e);
					break;
				case ObjectType.Export2CSV:
					tTableauDS.Text = CtrlTVNodes.SelectedNode.Text.ToString();
					ExportCSV_Click(sender, e);
					break;
				}
			}
			Save_pending();
			tNotificationandAccessControl.Start ();
		}

		/// <summary>
		/// Deletes the selected step after confirmation. The deletion is logged by type, then the
		/// step's position is removed from the default arrays, from every job's step arrays, and
		/// from the tree. Any exception is swallowed by the outer catch.
		/// </summary>
		void CtrlBtDel_Click(object sender, EventArgs e) {
			try {
				if (!CtrlBtDel.Enabled) return;
				if (CtrlTVNodes.SelectedNode == null) return;
				if (MessageBox.Show("Delete Script?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No) {
					return;
				}
				CtrlTVNodes.SelectedNode.Clone();
				// The tree index is captured before removal, because every lookup below maps it
				// through lreferencetems to the array position.
				int index = CtrlTVNodes.SelectedNode.Index; 
				switch ((ObjectType)int.Parse(CtrlTVNodes.SelectedNode.Tag.ToString().Substring(0,1))) {
				case ObjectType.PowerBI:
					Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Power BI." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0); 
					break;
				case ObjectType.Tableau:
					if (Default.vEntity_AnalyticsSettings_Tableau < 3) Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Tableau." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0); 
					else Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Tableau Cloud." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0); 
					break;
				case ObjectType.Label:
					Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Label." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0); 
					break;
				case ObjectType.Script:
					Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Script." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0); 
					break;
				case ObjectType.CommandLine:
					Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Command Line." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0);
					break;
				case ObjectType.Export2CSV:
					Default.DSUtilLog (DSC.DSSecurity.User_UserName + ", Job Script deleted: Export CSV." + dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())].Trim(), "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, false, 0, 0);
					break;
				}
			
				// This blanks the entry at the referenced position lreferencetems[index], and
				// the RemoveAt calls below remove that same position.
				dftJobStep_Name_Item [int.Parse (lreferencetems [index].ToString ())] = dftJobStep_FCheckd[int.Parse (lreferencetems [index].ToString ())] = dftJobStep_Checkd [int.Parse (lreferencetems [index].ToString ())] =
					dftJobStep_KeyItem [int.Parse (lreferencetems [index].ToString ())] = dftJobStep_Type [int.Parse (lreferencetems [index].ToString ())] = dftJobStep_Parameters [int.Parse (lreferencetems [index].ToString ())] = dftJobStep_Line [int.Parse (lreferencetems [index].ToString ())] = "";

				// Each array is rebuilt without the position: RemoveAt, then join and split. For
				// example, ["a","b","c"] with position 1 becomes "a;c" and then ["a","c"].
				List<string> lItems = new List<string> (dftJobStep_Name_Item);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_Name_Item = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_FCheckd);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_FCheckd = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_Checkd);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_Checkd = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_KeyItem);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_KeyItem = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_Type);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_Type = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_Parameters);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_Parameters = (string.Join (";", lItems)).Split (';');
				lItems = new List<string> (dftJobStep_Line);
				lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
				dftJobStep_Line = (string.Join (";", lItems)).Split (';');
				// Repeats the same blank-and-remove for every scheduled job so that all per-job
				// arrays stay aligned with the default arrays.
				for (int iLoop=0; iLoop < Default.vRefreshSchedule_Name_RefreshSch.Count ; iLoop++) {
					((string[])lJobStep_Name_Item[iLoop])[int.Parse (lreferencetems [index].ToString ())] = 
						((string[])lJobStep_Checkd[iLoop])[int.Parse (lreferencetems [index].ToString ())] = 
						((string[])lJobStep_KeyItem[iLoop])[int.Parse (lreferencetems [index].ToString ())] = 
						((string[])lJobStep_Type[iLoop])[int.Parse (lreferencetems [index].ToString ())] = 
						((string[])lJobStep_Parameters[iLoop])[int.Parse (lreferencetems [index].ToString ())] = 
						((string[])lJobStep_Line[iLoop])[int.Parse (lreferencetems [index].ToString ())] = ""; 
					lItems = new List<string> ((string[])lJobStep_Name_Item[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_Name_Item [iLoop] = (string.Join (";", lItems)).Split (';');
					lItems = new List<string> ((string[])lJobStep_Checkd[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_Checkd [iLoop] = (string.Join (";", lItems)).Split (';');
					lItems = new List<string> ((string[])lJobStep_KeyItem[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_KeyItem [iLoop] = (string.Join (";", lItems)).Split (';');
					lItems = new List<string> ((string[])lJobStep_Type[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_Type [iLoop] = (string.Join (";", lItems)).Split (';');
					lItems = new List<string> ((string[])lJobStep_Parameters[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_Parameters [iLoop] = (string.Join (";", lItems)).Split (';');
					lItems = new List<string> ((string[])lJobStep_Line[iLoop]);
					lItems.RemoveAt (int.Parse (lreferencetems [index].ToString ()));
					lJobStep_Line [iLoop] = (string.Join (";", lItems)).Split (';');
				}

				// The tree node is removed by tree index, after the arrays, inside
				// BeginUpdate/EndUpdate so the control redraws once.
				CtrlTVNodes.BeginUpdate();
				CtrlTVNodes.Nodes.RemoveAt(index);
				CtrlTVNodes.EndUpdate();
				CtrlTVNodes.Select();
				Save_pending(); 
			}
			catch {
			}
		}
	}
}
