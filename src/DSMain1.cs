/*
 * Drives the data-warehouse editing screen of DSMain. It turns source-tree actions and statement
 * edits into saved statement state in Default.dicStatement, and keeps buttons, menus, node icons
 * and tooltips in step with that state. ActDataSourceTree either remaps a data source or adds a
 * source table as a new statement, then calls bConfirm. bConfirm runs SaveInMemory, which
 * validates the load format, copies the UI into memory, refreshes the node card through
 * SetCardToDWnode and finishes with Edit_display. Form fields such as LlControl, IsParse,
 * Editmode, StatementStatus and StatementModify carry state between these calls. Tree selection
 * events are suspended around most programmatic selection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class DSMain : Form
    {
		/// <summary>
		/// Disables editing controls according to Default.vEntity_License. Block and Watchdog both
		/// lose the add, delete and duplicate actions, and Watchdog also loses rename, design,
		/// parse, save, query and load-type controls. Any exception is swallowed, so a failing item
		/// lookup leaves the remaining controls unchanged.
		/// </summary>
		private void ControlUIBlockUse()
        {
			try
			{
				// Runs before the license switch and independently of it: when the platform bits
				// equal IconCode_GooShTs, only the Postgres entry of the add menu is disabled.
				if (DSConstantArea.EnvrmPltfmBits == IconCode_GooShTs)
                {
					MenuDsBtnAdd.Items["APostgres"].Enabled = false;
				}

				switch (Default.vEntity_License)
				{
					case (int)Default.UILicenseInformation.Block:
					case (int)Default.UILicenseInformation.Watchdog:
						// Chained assignment, so every control in the chain receives the false
						// from the far right.
						bDsAddTable.Enabled = bDsAdd.Enabled = bDsDelete.Enabled
						    = 
						    MenuDataSource.Items["addTableToolStripMenuItem"].Enabled
						    = MenuDataSource.Items["addToolStripMenuItem"].Enabled
						    = MenuDataSource.Items["deleteToolStripMenuItem"].Enabled
						    = MenuTargetTable.Items["Add"].Enabled
						    = MenuTargetTable.Items["Delete"].Enabled
						    = MenuTargetTable.Items["Duplicate"].Enabled
						    = b_Delete.Enabled = b_Duplicate.Enabled = b_Add.Enabled = false;

						if (Default.vEntity_License == (int)Default.UILicenseInformation.Watchdog)
						{
							MenuTargetTable.Items["Rename"].Enabled = b_Design.Enabled = b_Rename.Enabled
								= bParse.Enabled = bSave.Enabled = bSaveall.Enabled = TQuery.Enabled
								= pLTControls.Enabled = rLTRWC.Enabled = rLTRPC.Enabled = rLTUPD.Enabled
								= rLTAPP.Enabled = MenuTargetTable.Items["Download2CSV"].Enabled 
								= MenuTargetTable.Items["Design"].Enabled= false;

							// Only fills an empty notification, so text already placed there is
							// kept.
							if (String.IsNullOrEmpty(DSInstanceControl.CTL_UI_WDogNotify))
							{
								DSInstanceControl.CTL_UI_WDogNotify = "Runtime mode!";
							}
						}
						break;
				}
			}
			catch { }
		}

		/// <summary>
		/// Recomputes the save, parse and save-all state and the user lock from StatementStatus and
		/// Editmode. Pending memory content or an edit in progress requests a lock, and a failed
		/// User_Lock drops locked mode. Unless the version was changed manually, losing locked mode
		/// disables most editing controls. License restrictions are applied last.
		/// </summary>
		private void Edit_display()
		{
			try
			{
				DSTimers.AsyncUICntrlUserWatchDog_SetArea((int)DSConstantArea.ConnectionArea.UIProcess);
				teditname.Visible = false;
				bSave.Enabled = bParse.Enabled = false;
				TQuery.ForeColor = Color.Black;
				// The flag is cleared on every call and set again below only when there is pending
				// content or an edit.
				Default.gAppFlagLockAtivate = false;

				if (StatementStatus > 0)
				{
					// Stripping before appending keeps exactly one asterisk: "Save All*" stays
					// "Save All*" and never becomes "Save All**".
					bSaveall.Text = bSaveall.Text.Replace("*", "") + "*";
					Default.gAppFlagLockAtivate = true;
					// Losing locked mode here is what later triggers the broad disable block
					// further down.
					if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
					{
						Default.gAppFlagLockedmode = false;
					}
				}
				else
				{
					bSaveall.Text = bSaveall.Text.Replace("*", "");
				}

				switch (Editmode)
				{
					case 0:
						bSave.Text = bSave.Text.Replace("*", "");
						bSaveall.Enabled = true;
						if (StatementStatus == 0 && Default.gAppFlagLockedmode && Default.gAppFlagLockAtivate)
						{
							Default.gAppFlagLockAtivate = false;
							Default.User_UnLock(Default.vEntity_Key);
						}
						break;

					case 1:
						bSave.Enabled = true;
						bParse.Enabled = true;
						bSave.Text = bSave.Text.Replace("*", "") + "*";
						bSaveall.Enabled = false;

						Default.gAppFlagLockAtivate = true;
						// Editing requests the lock; if User_Lock refuses, locked mode is turned
						// off for the rest of this call.
						if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
						{
							Default.gAppFlagLockedmode = false;
						}
						break;

					case 2:             
						break;
				}

				if (!Default.gAppFlagLockedmode && !Default.isStatementVersionChangedManually)
				{
					bSaveall.Enabled = false;
					bSave.Enabled = bParse.Enabled = false;
					b_Rename.Enabled = false;
					b_Design.Enabled = false;
					b_Duplicate.Enabled = false;
					b_Delete.Enabled = false;
					b_Add.Enabled = false;
					rLTRPC.Enabled = false;
					rLTRWC.Enabled = false;
					rLTUPD.Enabled = false;
					rLTAPP.Enabled = false;
					cUpdatedate.Enabled = false;
					tPK.Enabled = false;
				}
				else if (!Default.gAppFlagLockAtivate)
				{
					// Reached when locked mode still holds (or the version was changed manually)
					// but no step above requested a lock, so any lock on the entity is released.
					Default.User_UnLock(Default.vEntity_Key);
				}

				if (!bSave.Enabled)
				{
					bSave.Text = bSave.Text.Replace("*", "");
				}

				bParse.Enabled = bSave.Enabled;
				bParse.Enabled = true;

				// The pipes make the match exact: "|Main|" is found in "|Main|Other|" but not in
				// "|MainX|". A match downgrades the license to Watchdog so the full restriction
				// applies.
				if (tNotificationandAccessControl.Enabled && DSInstanceControl.CTL_UI_WDogMkBlock.Contains(string.Format("|{0}|", UIBlockUse.Main))
					&& Default.vEntity_License != (int)Default.UILicenseInformation.Watchdog
					)
				{
					Default.vEntity_License = (int)Default.UILicenseInformation.Watchdog;
					ControlUIBlockUse();
				}

				// Runs last so the license restrictions override any enabling done earlier in this
				// method.
				ControlUIBlockUse();
			}
			catch {}
		}

        
		/// <summary>
		/// Commits the statement of the selected DW node. Only level-1 (statement) nodes proceed.
		/// It saves the statement to memory, clears its control-column list and recolours the icon.
		/// For LlControl 2 or 3 it reselects the matching control option, then saves again and
		/// rebuilds the node's columns when parsing is on.
		/// </summary>
		private void bConfirm()
		{
            if (tvwDWTables.SelectedNode == null)
            {
                return;
            }
            TreeNode selectedNode = null;
            if (tvwDWTables.SelectedNode.Level == 1)
            {
                selectedNode = tvwDWTables.SelectedNode;
            }
            else
            {
                return;
            }

			try
			{
                // The current load format becomes the refresh job type before anything is saved.
                LoadControl.RefreshControl.Work_JobType = LlControl;


                // SaveInMemory can return early on failed validation; bConfirm still carries on
                // with the steps below.
                SaveInMemory(int.Parse(selectedNode.Name));

				if (tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2)
				{
					DSStatement statementSelectedNode = Default.dicStatement[int.Parse(selectedNode.Name)];
					statementSelectedNode.Work_CtrlColumnSList = string.Empty;
					DSCMapping.ClearCtrlColumn(statementSelectedNode);

					int nodeColor = ChooseDWIconTableCode(statementSelectedNode, true);
					selectedNode.SelectedImageIndex = nodeColor;
					selectedNode.ImageIndex = nodeColor;
					
					if (LlControl == 2)
					{
						LoadUpdatedate_SelectedIndex(statementSelectedNode.vStatement_ID);
						DisableCOptionSelectedIndexChangedRun();
						// Disable/Enable around the assignment keeps the option-changed handler
						// from reacting to this programmatic change.
						cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(sUICTReplace);
						EnableCOptionSelectedIndexChangedRun();
					}
					else
					if (LlControl == 3)
					{
						LoadUpdatedate_SelectedIndex(statementSelectedNode.vStatement_ID);
						DisableCOptionSelectedIndexChangedRun();
						cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(sUICTUpsert);
						EnableCOptionSelectedIndexChangedRun();
					}
					tvwDWTables.Refresh();
				}

				lNotification.Text = string.Empty;

			}
			catch (Exception ex)
			{
				Default.DSUtilLog(
					"[DS ERROR: ERL 1022] - bSave_Click - ",
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam,
					IconCode_append,
					false,
					ds.tools.lib.DSLog.bDebug_on,
					false,
					true);
			}

			// Runs whether or not the block above threw, so a save is still attempted after a
			// logged exception.
			SaveInMemory(int.Parse(selectedNode.Name));
			// Only when parsing is on and the statement was modified. The columns are rebuilt and
			// the selection is restored with select events suppressed.
			if (IsParse && StatementModify == 1)
			{
				try
				{
					ExpandTableDWfromStatement(tvwDWTables.SelectedNode, new SortedList<int, string>());
					DisableTwDWTablesSelectRun();
					tvwDWTables.SelectedNode = selectedNode;
					EnableTwDWTablesSelectRun();
				}
				catch { }
			}

			try
			{
				// Recoloured again because the expansion above may have changed the node's state.
				if (tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2)
				{
					int nodeColor = ChooseDWIconTableCode(Default.dicStatement[int.Parse(selectedNode.Name)], true);
					selectedNode.SelectedImageIndex = nodeColor;
					selectedNode.ImageIndex = nodeColor;
					tvwDWTables.Refresh();
				}
			}
			catch { }
		
		}
		/// <summary>
		/// Refreshes the label and tooltip of one statement node under its data-source node, then
		/// restores real icons on nodes still showing the refresh icon. The schema defaults to the
		/// data source's output schema. In single-tenant mode the work target schema wins; failing
		/// that, TargetSchemaName is resolved through TBWhatIsMySchemaName.
		/// </summary>
		private void SetCardToDWnode(string labelNode, int stmId, string loadType, int isFreeze)
		{
			int nDsKey = Default.dicStatement[stmId].vStatement_DataSource_Key;
			string schemaName = Default.dicDataSource[nDsKey].vDataSource_Out_Schema;
			if (DSDataWarehouse.MultiTenant == false)
			{
				if (!string.IsNullOrEmpty(Default.dicStatement[stmId].Work_TargetSchemaName))
				{
					schemaName = Default.dicStatement[stmId].Work_TargetSchemaName;
				}
				else if (!string.IsNullOrEmpty(Default.dicStatement[stmId].TargetSchemaName))
				{
					schemaName = DSDataWarehouse.TBWhatIsMySchemaName
					(DSDataWarehouse.DefaultSchemaName_Out, schemaName, Default.dicStatement[stmId].TargetSchemaName);
				}
			}

			string extraLine = "";
			if (Default.dicStatement[stmId].Work_TotalRowCount > 0)
			{
				// Added only when rows exist; "{1:#,##0}" renders 1234567 as "1,234,567".
				extraLine = string.Format("{0}Row Count : {1:#,##0}{2}Loaded at:{3}"
					, DSConstantArea.gAppCstLineSkip
					, Default.dicStatement[stmId].Work_TotalRowCount
					, DSConstantArea.gAppCstLineSkip
					, Default.dicStatement[stmId].LastDataRefreshAt);
			}

			// The statement node must exist: Find returns an empty array when nothing matches, and
			// indexing [0] then throws.
			TreeNode findedTreeNode = tvwDWTables.Nodes[nDsKey.ToString()].Nodes.Find(stmId.ToString(), true)[0];
			findedTreeNode.Text = DSToolkitBase.DSUnBracket(labelNode, false);
			findedTreeNode.ToolTipText = string.Format("ID: {0}{1}{2}{3}{4}Load Type: {5} {6}"
				, stmId
				, DSConstantArea.gAppCstLineSkip
				, labelNode
				, DSDataWarehouse.MultiTenant ? "" : DSConstantArea.gAppCstLineSkip + "Schema: " + schemaName
				, DSConstantArea.gAppCstLineSkip
				, DSToolkit.GetStmLoadTypeName(loadType, isFreeze)
				, extraLine);

			// A root node that has children and is not itself refreshing only has its refreshing
			// children recoloured. A refreshing root gets its data-source type icon, and root node
			// "1" uses ChooseDWIconCode(-1).
			foreach (TreeNode searchNode in tvwDWTables.Nodes)
			{
				if (searchNode.Level == 0 && searchNode.Nodes.Count > 0 && searchNode.ImageIndex != IconCode_Refresh)
				{
					foreach (TreeNode tabNode in searchNode.Nodes)
					{
						if (tabNode.ImageIndex == IconCode_Refresh)
						{
							int nodeColor = ChooseDWIconTableCode(Default.dicStatement[int.Parse(tabNode.Name)], false);
							tabNode.SelectedImageIndex = nodeColor;
							tabNode.ImageIndex = nodeColor;
						}
					}
					continue;
				}

				if (searchNode.ImageIndex == IconCode_Refresh)
				{
					int nodeColor = (searchNode.Parent == null && searchNode.Name == "1") ? ChooseDWIconCode(-1)
						: ChooseDWIconCode(Default.dicDataSource[int.Parse(searchNode.Name)].vDataSource_TypeID);

					searchNode.SelectedImageIndex = nodeColor;
					searchNode.ImageIndex = nodeColor;
				}
			}
		}
        /// <summary>
        /// Turns edit-state icons back into plain load-type icons. Level-1 nodes are mapped
        /// directly, and level-0 nodes recurse into their children. The range test relies on the
        /// edit icons lying between IconCode_allEdit and IconCode_upsertEdit.
        /// </summary>
        private void revertEditedIcon(TreeNode node)
        {
			if (node.Level == 1 && node.ImageIndex >= IconCode_allEdit && node.ImageIndex <= IconCode_upsertEdit)
            {
				int nodeColor = getLoadTypeByIcon(node.ImageIndex);
				node.SelectedImageIndex = nodeColor;
				node.ImageIndex = nodeColor;
				return;
			}

			if (node.Level == 0 && node.Nodes.Count > 0)
			{
				foreach (TreeNode childNode in node.Nodes)
				{
					revertEditedIcon(childNode);
				}
			}
		}
		/// <summary>
		/// Maps an edit icon index to its plain counterpart. Any unlisted index falls back to
		/// LoadFormat.all, the same result as IconCode_allEdit.
		/// </summary>
		private int getLoadTypeByIcon(int imageIndex)
		{
			switch (imageIndex)
			{
				case IconCode_allEdit:
					return (int)DSConstantArea.LoadFormat.all;
				case 41:
					return IconCode_append;
				case 42:
					return IconCode_replace;
				case IconCode_upsertEdit:
					return IconCode_upsert;
				default: 
					return (int)DSConstantArea.LoadFormat.all;
			}
		}

		/// <summary>
		/// Saves the UI state of statement stmId into memory. Replace and upsert need control
		/// fields, and upsert also needs index fields; a missing one shows a warning and returns
		/// before anything is stored. Exceptions in each stage are logged and the following stages
		/// still run. The method ends by refreshing the card, the selection and the status through
		/// Edit_display.
		/// </summary>
		private void SaveInMemory(int stmId)
		{
			// The start time is used at the end to report parses taking longer than 10 seconds.
			DateTime dtStart = DateTime.Now;
			try
			{
				if (tvwDWTables.SelectedNode == null)
				{
					// Without a selection the statement's node is selected, because later steps
					// read tvwDWTables.SelectedNode.
					tvwDWTables.SelectedNode = GetTreeNodeStatement(stmId);
				}

				if (LlControl == (int)DSConstantArea.LoadFormat.replace || LlControl == (int)DSConstantArea.LoadFormat.upsert)
				{
					if (cUpdatedate.Text.ToString().Trim() == "")
					{
						MessageBox.Show("Please enter the control fields, this load format needs this information."
							, this.Text.ToString()
							, MessageBoxButtons.OK
							, MessageBoxIcon.Warning);
						return;
					}
				}

				if (LlControl == (int)DSConstantArea.LoadFormat.upsert && tPK.Text.ToString().Trim() == "")
				{
					MessageBox.Show("Please enter the index fields, this load format needs this information."
						, this.Text.ToString()
						, MessageBoxButtons.OK
						, MessageBoxIcon.Warning);
					return;
				}
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(
					"[DS ERROR: ERL 349] - ",
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam,
					IconCode_append,
					false,
					ds.tools.lib.DSLog.bDebug_on,
					false,
					false);
			}

			if (StatementModify == 1)
			{
				Default.dicStatement[stmId].Work_CtrlColumnSList = string.Empty;
			}

			Editmode = (int)DSConstantArea.EditStatus.Saved;

			// Only fills LastSelectedStatementID when it is unset (-1).
			if (LastSelectedStatementID == -1)
			{
				LastSelectedStatementID = tvwDWTables.SelectedNode != null ? int.Parse(tvwDWTables.SelectedNode.Name) : -1;
			}

			if (IsParse)
			{
				try
				{
					// A level-1 node is a statement, so its parent holds the data-source id; any
					// other node is read as the data source itself.
					bool bUsingDwDsConnection = tvwDWTables.SelectedNode.Level == 1
						? int.Parse(tvwDWTables.SelectedNode.Parent.Name) == (int)DSConstantArea.DefaultSpecialIds.ReservedForDSConnection
						: int.Parse(tvwDWTables.SelectedNode.Name) == (int)DSConstantArea.DefaultSpecialIds.ReservedForDSConnection;

					// In multi-tenant mode, for the reserved DW connection, a true result from
					// ValidStatement shows the warning and stops the save before anything is
					// transferred.
					if (DSDataWarehouse.MultiTenant && bUsingDwDsConnection
						&& ValidStatement(TQuery.Text.ToString().Trim()))
					{
						MessageBox.Show("ETL Statement changed. It can only extract '"
							+ Default.vEntity_EntityID + "' or dbo schemas from zData Warehouse."
							, this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
				}
				catch (Exception ex)
				{
					Default.DSUtilLog(
						"[DS ERROR: ERL 369] - ",
						Default.GetExceptionInformation(ex).ToString(),
						Default.gAppCnstETLProdNam,
						IconCode_append,
						false,
						ds.tools.lib.DSLog.bDebug_on,
						false,
						false);
				}
			}

			try
			{
				// The UI is copied into the statement before the card is rebuilt, so the tooltip
				// reflects the new values.
				TransferUI2Memo(stmId);
				SetCardToDWnode(tvwDWTables.SelectedNode.Text, stmId, LlControl.ToString(), bFreeze ? 1 : 0);
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(
					"[DS ERROR: ERL 389] - ",
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam,
					IconCode_append,
					false,
					ds.tools.lib.DSLog.bDebug_on,
					false,
					false);
			}

			try
			{
				bSave.Enabled = bParse.Enabled = false;
				bSaveall.Enabled = true;

				if (tvwDWTables.SelectedNode != null)
				{
					// LastSelectedID is a separate field from LastSelectedStatementID. When it is
					// set and the selection is not a statement node, the statement node is
					// reselected with events suppressed.
					if (LastSelectedID != -1 && tvwDWTables.SelectedNode.Level != 1)
					{
						DisableTwDWTablesSelectRun();
						tvwDWTables.SelectedNode = GetTreeNodeStatement(stmId);
						EnableTwDWTablesSelectRun();
						LastSelectedStatementID
							= SelectedStatementID
							= int.Parse(tvwDWTables.SelectedNode.Name);
					}
					else
					{
						LastSelectedStatementID
							= SelectedStatementID
							= int.Parse(tvwDWTables.SelectedNode.Name);
					}
				}

				if (tvwDWTables.SelectedNode != null && IsParse)
				{
					TreeNode selectedNode = tvwDWTables.SelectedNode;
					tvwDWTables.SelectedNode = selectedNode;
				}

				Editmode = (int)DSConstantArea.EditStatus.Saved;
				// HaveMemoryContent makes Edit_display add the asterisk to Save All and request
				// the lock.
				StatementStatus = (int)DSConstantArea.StatementBasic.HaveMemoryContent;
				Edit_display();

				if (IsParse) 
				{
					DateTime dtLast = DateTime.Now;
					TimeSpan tsDuration = dtLast.Subtract(dtStart);
					// Example: 75 s gives Hours 0 (""), Minutes 1 ("01:") and Seconds 15, so the
					// text reads "took 01:15 secs". A parse of 8 s is not reported.
					if (tsDuration.TotalSeconds > 10)
					{
						DSVariableArea.HasDataSourceChange = true;
						DisplayNotification();
						lNotification.ForeColor = Color.Blue;
						lNotification.Text = string.Format("Parsing {0} took {1}{2}{3:00} secs. Click the Parse icon to turn it off."
							, Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].vStatement_Name_Statement
							, tsDuration.Hours > 0 ? string.Format("{0:00}:", tsDuration.Hours) : ""
							, tsDuration.Minutes > 0 ? string.Format("{0:00}:", tsDuration.Minutes) : ""
							, tsDuration.Seconds);
						// Blocks the calling thread for DefaultTimeThreadSleep after showing the
						// notification.
						Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
					}
				}
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(
					"[DS ERROR: ERL 412] - ",
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam,
					IconCode_append,
					false,
					ds.tools.lib.DSLog.bDebug_on,
					false,
					false);
			}

			// Reached on every path that gets this far; the early validation and multi-tenant
			// returns leave StatementModify unchanged.
			StatementModify = (int)DSConstantArea.StatementBasic.NoMemoryContent;
		}

		/// <summary>
		/// Remaps one data source and re-expands its tables, but only with parsing on and a
		/// positive key. A data source with a pending process is refused, and the shared
		/// cancellation token is cancelled. Mapping and expansion sit in separate try blocks, so
		/// expansion still runs after a failed mapping.
		/// </summary>
		private void CallMappingDatasourceFull(int selectedDSkey)
		{
			if (IsParse && selectedDSkey > 0)
			{
				if (Default.VerifyIfDataSourceIsInAwait(selectedDSkey))
				{
					Default.DSUtilLog(
						"There is a process in progress that must be completed before it starts up, wait and try in a few moments.",
						"_",
						Default.gAppCnstETLProdNam,
						(int)DSConstantArea.ImageIndex.Error,
						true,
						ds.tools.lib.DSLog.bDebug_on,
						true,
						DSConstantArea.UIAtive);
					// ActDataSourceTree replaces a cancelled token source before its next use.
					Default.cancelToken.Cancel();
					return;
				}

				try
				{
				   // An abort requested through the refresh control skips mapping, column
				   // population and expansion.
				   if (LoadControl.RefreshControl.IsAbortProcess()) {
						return;
					}

					DSDatasource.MappingDatasource(false, selectedDSkey);
					Default.DSPopulateColumnList(selectedDSkey);
				}
				catch (Exception ex)
				{
					Default.DSUtilLog(
						"DS Error [819] - CallMappingDatasourceFull -" + ex.Message,
						Default.GetExceptionInformation(ex).ToString(),
						Default.gAppCnstETLProdNam,
						(int)DSConstantArea.ImageIndex.Error,
						false,
						ds.tools.lib.DSLog.bDebug_on,
						false,
						true);
				}

				DisableTwDWTablesSelectRun();
				try
				{
					LoadControl.RefreshControl.ClearResult();
					ExpandTablesInDataSource(selectedDSkey);
				}
				catch (Exception ex)
				{
					Default.DSUtilLog(
						"DS Error [841] - CallMappingDatasourceFull -" + ex.Message,
						Default.GetExceptionInformation(ex).ToString(),
						Default.gAppCnstETLProdNam,
						(int)DSConstantArea.ImageIndex.Error,
						false,
						ds.tools.lib.DSLog.bDebug_on,
						false,
						true);
				}
				EnableTwDWTablesSelectRun();
			}
		}

		/// <summary>
		/// Runs on the caller's thread and needs a selected source node. The finally block
		/// re-enables DW selection events on every path, including the early return.
		/// </summary>
		public void RefreshDataSourceAsync(int dsKey)
		{
			try
			{
				if (tvwSourceTables.SelectedNode == null)
				{
					return;
				}

				DisableTwDWTablesSelectRun();
				lTurnOffBuildColumnsList();
				PrepareDefaultToAddTableInDw();

				// For example "Connect Sales"; a key not yet in dicDataSource gives "Connect New
				// Datasource".
				LoadControl.RefreshUIDisplay.DSTskTitleInf 
					= "Connect "
					+  (Default.dicDataSource.ContainsKey(dsKey) ? Default.dicDataSource[dsKey].vDataSource_Name : "New Datasource");
				CallMappingDatasourceFull(dsKey);
				return;
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(
					"||DS Error [ 8802," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message,
					Default.GetExceptionInformation(ex).ToString(),
					Default.gAppCnstETLProdNam,
					(int)DSConstantArea.ImageIndex.Error,
					true,
					ds.tools.lib.DSLog.bDebug_on,
					false,
					true);
				return;
			}
			finally
			{
				EnableTwDWTablesSelectRun();
			}
		}

		/// <summary>
		/// Handles activation of a source-tree node. ignoreDlClick blocks re-entry while the work
		/// runs, and the timers are stopped for the duration. A root node remaps and expands the
		/// data source. A table node chosen for adding becomes a new statement whose column and key
		/// lists are built from its columns before bConfirm saves it. The finally block restores
		/// controls and restarts the timers on every path.
		/// </summary>
		private void ActDataSourceTree()
		{
			if (!ignoreDlClick && tvwSourceTables.SelectedNode != null)
			{
				LoadControl.RefreshControl.ClearResult();
				ignoreDlClick = true;
				try
				{
					DSTimers.AsyncUICntrlUserWatchDog.Stop();
				   tNotificationandAccessControl.Stop();
					// A cancelled CancellationTokenSource cannot be reset, so it is disposed and
					// replaced before new work starts.
					CancellationToken token = Default.cancelToken.Token;
					if (token.IsCancellationRequested)
					{
						Default.cancelToken.Dispose();
						Default.cancelToken = new CancellationTokenSource();
					}

					DisableTwDWTablesSelectRun();
					// Level 0 is the data-source node; deeper nodes take the key from their
					// parent.
					int dskey = tvwSourceTables.SelectedNode.Level == 0 ? int.Parse(tvwSourceTables.SelectedNode.Name)
						: int.Parse(tvwSourceTables.SelectedNode.Parent.Name);

					RefreshToolButtonsAndCurrDS(tvwSourceTables.SelectedNode);
					if (IsParse)
					{
						string strTitle = tvwSourceTables.SelectedNode.Text;
						// The task title is set only while the metadata connection reports no
						// failure.
						if (!MainConnector.MetaDataSystem.ConnectionFailure)
						{
							LoadControl.RefreshUIDisplay.DSTskTitleInf
							= "Connect "
							+ strTitle;
							PrepareDefaultToAddTableInDw();
						}

						if (ExpandRootDataSourceNode())
						{
							// A disabled refresh button ends the action; the return still passes
							// through finally, which clears ignoreDlClick again.
							if (!bDsRefresh.Enabled)
							{
								ignoreDlClick = false;
								return;
							}

							DSDatasource.MappingDatasource(false, dskey);
							if (!LoadControl.RefreshControl.IsAbortProcess()) {
								ExpandTablesInDataSource(dskey);
							}
							
							Default.DSUtilLog(DSSecurity.User_UserName + ", Source Mapping: " + Default.dicDataSource[dskey].vDataSource_Name.ToString().Trim()
								, "", Default.gAppCnstETLProdNam, (int)DSConstantArea.ImageIndex.RemoteServerProcess, true
								, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false);
						}
						else
						if (IsToAddDataSourceInDW())
						{
							if (!bDsAddTable.Enabled)
							{
								ignoreDlClick = false;
								return;
							}

							Default.ConvetColumn.Clear();
							Default.ChangLstColumn.Clear();

							Editmode = (int)DSConstantArea.EditStatus.New;

							lSchemaname.Text = string.Empty;
							TreeNode dwNode = tvwSourceTables.SelectedNode;
							int connId = int.Parse(dwNode.Parent.Name);
							// The warning for a table without columns does not stop the add below.
							if (Default.metadataObj.ContainsKey(connId)
								&& Default.metadataObj[connId].tables.ContainsKey(dwNode.Name)
								&& Default.metadataObj[connId].tables[dwNode.Name].fields.Count == 0)
							{
								MessageBox.Show("This table has no columns, it cannot be added to the Data Warehouse.", strTitle
									, MessageBoxButtons.OK
									, MessageBoxIcon.Warning);
							}

							int stmKey = AddDataSourceTableToDataWarehouse(dwNode);
							if (stmKey > 0)
							{
								DSDesign.SourceTableForDW = tvwSourceTables;
								PKRequired.Visible = (LlControl == (int)DSConstantArea.LoadFormat.upsert)
																  && string.IsNullOrEmpty(tPK.Text);

								dwNode = tvwDWTables.Nodes[connId.ToString()].Nodes[stmKey.ToString()];

								dwNode = ExpandTableColumnsDWTreeViewFast(dwNode, true);
								StringBuilder changedColumnList = new StringBuilder();
								int selectedKeyId = int.Parse(dwNode.Name);
								foreach (TreeNode childNode in dwNode.Nodes)
								{
									string columnName = string.Empty;
									// With more than two space-separated words the last is
									// dropped, so "Order Date datetime" becomes "Order Date".
									// Otherwise the first word is taken, so "Id int" becomes "Id".
									List<string> lstColumnName = childNode.Text.Split(' ').ToList();
									if (lstColumnName.Count > 2)
									{
										lstColumnName.RemoveAt(lstColumnName.Count - 1);
										columnName = String.Join(" ", lstColumnName).Trim();
									}
									else
									{
										columnName = lstColumnName[0];
									}

									// Only child nodes with image index 7 are added to the column
									// list and to the key column list.
									if (childNode.ImageIndex == 7)
									{
										if (childNode.Text.ToLower().Contains("varchar(max)"))
										{
											// Entry format name|type|expression|1|0; a "Notes"
											// varchar(max) column gives
											// "Notes|varchar(50)|CAST(Notes AS varchar(50))|1|0;".
											changedColumnList.Append(columnName + "|varchar(50)|CAST(" + columnName + " AS varchar(50))|1|0;");
											childNode.SelectedImageIndex = childNode.ImageIndex = 8;
											childNode.Text = childNode.Text.Replace("char(max)", "char(50)");
										}
										else
										{
											childNode.SelectedImageIndex = childNode.ImageIndex = 7;
											changedColumnList.Append(columnName + "|||1|0;");
										}

										if (selectedKeyId >= 0)
										{
											// Comma-joined with no leading comma: "" becomes "Id",
											// then "Id,Code".
											Default.dicStatement[selectedKeyId].vStatement_LoadPKColumns
												+= (string.IsNullOrEmpty(Default.dicStatement[selectedKeyId].vStatement_LoadPKColumns) ? "" : ",")
													+ columnName;
										}
									}
								}

								if (selectedKeyId >= 0)
								{
									Default.dicStatement[selectedKeyId].vStatement_SourceTargetColumns = changedColumnList.ToString();
								}
								// A newly added statement always starts with the "all" load type.
								Default.dicStatement[selectedKeyId].vStatement_LoadType = ((int)DSConstantArea.LoadFormat.all).ToString();

								TransferMemo2UI(selectedKeyId);

								LastSelectedStatementID = SelectedStatementID;
								// Select events are re-enabled before this selection, unlike the
								// suppressed reselections elsewhere, and bConfirm then saves the
								// new statement.
								EnableTwDWTablesSelectRun();
								tvwDWTables.SelectedNode = dwNode;
								bConfirm();
								return;
							}
						}
					}
					return;
				}
				catch (Exception ex)
				{
					Default.DSUtilLog(
						   "DS Error [ 8803," + DSToolkitBase.LineNumber().ToString() + "]" + ex.Message,
						   Default.GetExceptionInformation(ex).ToString(),
						   Default.gAppCnstETLProdNam,
						   (int)DSConstantArea.ImageIndex.Error,
						   false,
						   ds.tools.lib.DSLog.bDebug_on,
						   false,
						   true
					   );
				}
				finally
				{
					// Restores controls, clears the re-entry guard and restarts both timers
					// whether the work succeeded, returned early or threw.
					pLtype.Enabled = true;
					TQuery.Enabled = true;
					SetDWTButtonsState(true, true, true, true, true, true, true, true, true, false);
					ignoreDlClick = false;
					EnableTwDWTablesSelectRun();
					tNotificationandAccessControl.Start();
					DSTimers.AsyncUICntrlUserWatchDog.Start();

				}
			}
		}
		/// <summary>
		/// Shows the warning and reopens label editing on the node. It returns false so a
		/// label-edit check can return its result directly.
		/// </summary>
		private static bool ShowValidationMessage(NodeLabelEditEventArgs e, string message)
		{
			MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			e.Node.BeginEdit();
			return false;
		}

		/// <summary>
		/// Looks the new label up against the data source's output schema and passes the node's own
		/// Name along with it.
		/// </summary>
		private bool VerifyIsTableNodeIsDuplicated(NodeLabelEditEventArgs e, int dskey)
		{
			string TargetSchemaName = Default.dicDataSource[dskey].vDataSource_Out_Schema;
			return FindTableSchemaInDicStatement(e.Label, TargetSchemaName, dskey, e.Node.Name);
		}
		/// <summary>
		/// Finalises a new or changed data source. It displays the source when a change is pending
		/// or confirmed, and drops any entry under key 0; Remove does nothing when that key is
		/// absent. The tree node is added only if missing, and a confirmed source is refreshed
		/// straight away.
		/// </summary>
		private void AcceptNewDatasource(int dsKey)
		{
			if (Default.dataSourceToChange != null
				|| Default.ConfirmReturn)
			{
				DisplayDataSource(dsKey);
			}
			Default.dicDataSource.Remove(0);
			if (!tvwSourceTables.Nodes.ContainsKey(dsKey.ToString()))
			{
				AddDataSourceNodesUsingDicDatasource(dsKey);
			}
			AssignSchemasDropDown();
			if (Default.ConfirmReturn)
			{
				ExecuteDataSourceRefreshMain(dsKey);
			}
			DSVariableArea.HasDataSourceChange = true;
		}
	}
}
