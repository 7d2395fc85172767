/*
 * Runs the edit-and-confirm cycle for data-warehouse statements in the main form. Edit_display
 * sets button states and the entity lock from Editmode and StatementStatus. Confirm and
 * SaveInMemory check the load-type control fields, copy the editor into the in-memory statement,
 * and rebuild the tree node's icon and tooltip through SetCardToDWnode. ActDataSourceTree either
 * remaps a source node's data source, or adds the table as a new statement and then confirms it or
 * leaves it pending. The methods share form state (Editmode, StatementStatus, StatementModify,
 * LlControl, IsParse, ignoreDlClick), and they wrap each code-driven tree selection in
 * Disable/Enable pairs.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace EvveRo;

public partial class DSMain : Form
{







































	/// <summary>
	/// While this stays -1, SaveInMemory takes both statement IDs from whatever node is selected,
	/// rather than first reselecting the statement's own node.
	/// </summary>
	private int LastSelectedID = -1;


	/// <summary>
	/// Item text that Confirm selects in cUpdatedate for load type 3 when no item is chosen; if the
	/// text is not among the items, IndexOf gives -1 and the combo stays unselected.
	/// </summary>
	private string sUICTUpsert = string.Empty;

	/// <summary>
	/// Item text that Confirm selects in cUpdatedate for load type 2 when no item is chosen, with
	/// the same -1 outcome when the text is absent.
	/// </summary>
	private string sUICTReplace = string.Empty;


	/// <summary>
	/// Any exception is swallowed here, so a failure leaves the buttons and lock flags in whatever
	/// partial state they had reached.
	/// </summary>
	private void Edit_display()
	{
		try
		{
			DSC.DSTimers.AsyncUICntrlUserWatchDog_SetArea(1);
			teditname.Visible = false;
			// Confirm and Parse start disabled on every call; only Editmode 1 turns them back on
			// below.
			btnConfirm.Enabled = (bParse.Enabled = false);
			TQuery.ForeColor = Color.Black;
			Default.gAppFlagLockAtivate = false;
			// A positive StatementStatus marks Save all with one asterisk and requests the lock;
			// removing then appending keeps a single asterisk, e.g. 'Save*' stays 'Save*'. If
			// User_Lock refuses, locked mode is dropped, which disables the editing controls
			// further down.
			if (StatementStatus > 0)
			{
				bSaveall.Text = bSaveall.Text.Replace("*", "") + "*";
				Default.gAppFlagLockAtivate = true;
				if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
				{
					Default.gAppFlagLockedmode = false;
				}
			}
			else
			{
				bSaveall.Text = bSaveall.Text.Replace("*", "");
			}
			// Mode 0 re-enables Save all and releases the lock when nothing is pending; mode 1
			// enables Confirm and Parse, stars Confirm, disables Save all and forces the lock;
			// mode 2 keeps the states set above.
			switch (Editmode)
			{
			case 0:
				btnConfirm.Text = btnConfirm.Text.Replace("*", "");
				bSaveall.Enabled = true;
				if (StatementStatus == 0 && Default.gAppFlagLockedmode && Default.gAppFlagLockAtivate)
				{
					Default.gAppFlagLockAtivate = false;
					Default.User_UnLock(Default.vEntity_Key);
				}
				break;
			case 1:
				btnConfirm.Enabled = true;
				bParse.Enabled = true;
				btnConfirm.Text = btnConfirm.Text.Replace("*", "") + "*";
				bSaveall.Enabled = false;
				// Both flags are set true before User_Lock runs, so a refused lock is the only way
				// mode 1 ends up unlocked.
				Default.gAppFlagLockedmode = (Default.gAppFlagLockAtivate = true);
				if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
				{
					Default.gAppFlagLockedmode = false;
				}
				break;
			case 2:
				break;
			}
			// Without the lock, and unless the statement version was changed manually, every
			// editing control is disabled; with the lock but no activation request, the lock is
			// released instead.
			if (!Default.gAppFlagLockedmode && !Default.isStatementVersionChangedManually)
			{
				bSaveall.Enabled = false;
				btnConfirm.Enabled = (bParse.Enabled = false);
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
				Default.User_UnLock(Default.vEntity_Key);
			}
			// Confirm never shows the pending asterisk while it is disabled.
			if (!btnConfirm.Enabled)
			{
				btnConfirm.Text = btnConfirm.Text.Replace("*", "");
			}
			bParse.Enabled = btnConfirm.Enabled;
			bParse.Enabled = true;
			// When the watchdog block list contains the Main area, the license value is set to 8
			// and the UI block state reapplied; the != 8 test keeps this from repeating on later
			// calls.
			if (tNotificationandAccessControl.Enabled && DSInstanceControl.WatchDog_MkBlock.Contains($"|{UIBlockUse.Main}|") && Default.vEntity_License != 8)
			{
				Default.vEntity_License = 8;
				ControlUIBlockUse();
			}
			ControlUIBlockUse();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Acts only on a selected level-1 node; nodes at any other level return at once without
	/// saving.
	/// </summary>
	private void Confirm()
	{
		if (tvwDWTables.SelectedNode == null)
		{
			return;
		}
		TreeNode parentNode = null;
		if (tvwDWTables.SelectedNode.Level == 1)
		{
			parentNode = tvwDWTables.SelectedNode;
		}
		else
		{
			return;
		}
		// Captured before SaveInMemory, which resets StatementModify to false; the re-expansion
		// step below needs the value from before the save.
		bool wasStatementModified = StatementModify;
		try
		{
			RefreshControl.Work_JobType = LlControl;
			SaveInMemory(int.Parse(parentNode.Name));
			if (tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2)
			{
				DSStatement statement = Default.dicStatement[int.Parse(parentNode.Name)];
				statement.Work_CtrlColumnSList = string.Empty;
				DSCMapping.ClearCtrlColumn(statement);
				int stateImageIndex = ChooseDWIconTableCode(statement, true);
				parentNode.ImageIndex = stateImageIndex;
				parentNode.SelectedImageIndex = stateImageIndex;
				// With no update-date column chosen, load type 2 selects the sUICTReplace entry
				// and type 3 the sUICTUpsert entry; the selection-changed handler is suspended so
				// setting the index does not re-run its logic.
				if (LlControl == 2 && cUpdatedate.SelectedIndex == -1)
				{
					LoadUpdatedate_SelectedIndex(statement.vStatement_ID);
					DisableCOptionSelectedIndexChangedRun();
					cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(sUICTReplace);
					EnableCOptionSelectedIndexChangedRun();
				}
				else if (LlControl == 3 && cUpdatedate.SelectedIndex == -1)
				{
					LoadUpdatedate_SelectedIndex(statement.vStatement_ID);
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
			Default.DSUtilLog($"[DS ERROR: ERL 1022] - bSave_Click - {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, DSUL_DisplayMessage: true);
		}
		// SaveInMemory runs again outside the try block; StatementModify is false by now, so the
		// column lists are not cleared a second time.
		SaveInMemory(int.Parse(parentNode.Name));
		// Only a parsed statement that had been modified is re-expanded from its statement text,
		// and the selection returns to the statement node without firing the select handler.
		if (IsParse && wasStatementModified)
		{
			try
			{
				ExpandTableDWfromStatement(tvwDWTables.SelectedNode, new SortedList<int, string>());
				DisableTwDWTablesSelectRun();
				tvwDWTables.SelectedNode = parentNode;
				EnableTwDWTablesSelectRun();
			}
			catch
			{
			}
		}
		try
		{
			if (tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2)
			{
				// The icon is recomputed after the re-expansion step, from the statement as it now
				// stands in memory.
				int stateImageIndex2 = ChooseDWIconTableCode(Default.dicStatement[int.Parse(parentNode.Name)], true);
				parentNode.ImageIndex = stateImageIndex2;
				parentNode.SelectedImageIndex = stateImageIndex2;
				tvwDWTables.Refresh();
			}
		}
		catch
		{
		}
		// Column child nodes are rebuilt last, after every in-memory update.
		FillColumnsNodesWithStatement(parentNode);
	}

	/// <summary>
	/// Throws if the data source node or the statement node is absent, because the result of Find
	/// is indexed at [0] directly.
	/// </summary>
	private void SetCardToDWnode(string labelNode, int stmId, string loadType, int isFreeze, int stmIdNewLoad = 0)
	{
		int vStatement_DataSource_Key = Default.dicStatement[stmId].vStatement_DataSource_Key;
		// Object type 7 always shows load type '1', whatever the caller passed.
		if (Default.dicStatement[stmId].vStatement_ObjectType == 7)
		{
			loadType = "1";
		}
		// Outside multi-tenant mode, the schema is the work target schema first, then the resolved
		// TargetSchemaName, and otherwise the data source's output schema.
		string schemaName = Default.dicDataSource[vStatement_DataSource_Key].vDataSource_Out_Schema;
		if (!DSDataWarehouse.MultiTenant)
		{
			if (!string.IsNullOrEmpty(Default.dicStatement[stmId].Work_TargetSchemaName))
			{
				schemaName = Default.dicStatement[stmId].Work_TargetSchemaName;
			}
			else if (!string.IsNullOrEmpty(Default.dicStatement[stmId].TargetSchemaName))
			{
				schemaName = DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, schemaName, Default.dicStatement[stmId].TargetSchemaName);
			}
		}
		// Only the statement just loaded reads its row count fresh from the Statement metadata for
		// this entity and version, with null coming back as 0; stmIdNewLoad defaults to 0, so
		// ordinary calls skip the query.
		if (stmId == stmIdNewLoad)
		{
			long totalRowCount = MainConnector.MetaDataSystem.ExecuteScalar($"-- GetCount \r\n                                    Select COALESCE([TotalRowCount],0) as TotalRowCount  \r\n                                        FROM Statement WITH (NOLOCK) \r\n                                    WHERE [Entity_Key] = {Default.vEntity_Key.Trim()} and \r\n                                        StatementID = {stmId} and \r\n                                        [StatementDate] = '{Default.vEntity_Version}'");
			Default.dicStatement[stmId].Work_TotalRowCount = (int)totalRowCount;
			Default.dicStatement[stmId].LastDataRefreshAt = Default.vEntity_LoadedAt;
		}
		string refreshInfo = "";
		// A count of 1234567 shows as 'Row Count : 1,234,567' followed by the load time; a zero
		// count leaves both lines out.
		if (Default.dicStatement[stmId].Work_TotalRowCount > 0)
		{
			refreshInfo = $"{DSConstantArea.gAppCstLineSkip}Row Count : {Default.dicStatement[stmId].Work_TotalRowCount:#,##0}{DSConstantArea.gAppCstLineSkip}Loaded at:{Default.dicStatement[stmId].LastDataRefreshAt}";
		}
		TreeNode treeNode = tvwDWTables.Nodes[vStatement_DataSource_Key.ToString()].Nodes.Find(stmId.ToString(), searchAllChildren: true)[0];
		// The node text drops the brackets, while the tooltip keeps the label exactly as passed.
		treeNode.Text = DSToolkitBase.DSUnBracket(labelNode);
		treeNode.ToolTipText = $"ID: {stmId}{DSConstantArea.gAppCstLineSkip}{labelNode}{(DSDataWarehouse.MultiTenant ? "" : (DSConstantArea.gAppCstLineSkip + "Schema: " + schemaName))}{DSConstantArea.gAppCstLineSkip}Load Type: {DSToolkit.GetStmLoadTypeName(loadType, isFreeze)} {refreshInfo}";
	}

	/// <summary>
	/// A level-0 node with children recurses into them; a level-1 node with icon 51–54 gets its
	/// icon restored, its columns recovered from metadata and a forced re-expansion. Every other
	/// node is left alone.
	/// </summary>
	private void revertEditedIcon(TreeNode node)
	{
		if (node.Level == 0 && node.Nodes.Count >= 1)
		{
			foreach (TreeNode childNode in node.Nodes)
			{
				revertEditedIcon(childNode);
			}
			return;
		}
		if (node.Level == 1 && node.ImageIndex >= 51 && node.ImageIndex <= 54)
		{
			int imageIndex = getLoadTypeByIcon(node.ImageIndex);
			node.SelectedImageIndex = imageIndex;
			node.ImageIndex = imageIndex;
			DSMetaData.RecoverStatementColumnsByStatementId(node.Name);
			tvwDwExpand(node, force: true);
		}
	}

	/// <summary>
	/// A level-1 node with icon 40–43 moves to 51–54 while the notification timer is stopped, and
	/// the timer then restarts at a one-second interval; a level-0 node recurses into its children.
	/// </summary>
	private void progressEditedIcon(TreeNode node)
	{
		if (node.Level == 1 && node.ImageIndex >= 40 && node.ImageIndex <= 43)
		{
			tNotificationandAccessControl.Stop();
			int imageIndex = getProgressTypeByIcon(node.ImageIndex);
			node.SelectedImageIndex = imageIndex;
			node.ImageIndex = imageIndex;
			tNotificationandAccessControl.Interval = 1000;
			tNotificationandAccessControl.Start();
		}
		else
		{
			if (node.Level != 0 || node.Nodes.Count <= 0)
			{
				return;
			}
			foreach (TreeNode childNode in node.Nodes)
			{
				progressEditedIcon(childNode);
			}
		}
	}

	/// <summary>
	/// Maps 51 to 1, 52 to 39, 53 to 37 and 54 to 38; any other index gives 1.
	/// </summary>
	private int getLoadTypeByIcon(int imageIndex)
	{
		switch (imageIndex)
		{
		case 51:
			return 1;
		case 52:
			return 39;
		case 53:
			return 37;
		case 54:
			return 38;
		default:
			return 1;
		}
	}

	/// <summary>
	/// Maps 40–43 to 51–54 in order, e.g. 42 gives 53; any other index gives 51.
	/// </summary>
	private int getProgressTypeByIcon(int imageIndex)
	{
		switch (imageIndex)
		{
		case 40:
			return 51;
		case 41:
			return 52;
		case 42:
			return 53;
		case 43:
			return 54;
		default:
			return 51;
		}
	}

	/// <summary>
	/// Returns without saving when load type 2 or 3 has no update-date field, or type 3 has no
	/// index fields. Otherwise it copies the UI into memory, refreshes the node card, sets Editmode
	/// to EditSaved and StatementStatus to 1, and redraws through Edit_display.
	/// </summary>
	private void SaveInMemory(int stmId)
	{
		// Start time for the parse-duration notice at the end.
		DateTime now = DateTime.Now;
		try
		{
			if (tvwDWTables.SelectedNode == null)
			{
				// Later steps read SelectedNode, so the statement's node is selected when nothing
				// is.
				tvwDWTables.SelectedNode = GetTreeNodeStatement(stmId);
			}
			if ((LlControl == 2 || LlControl == 3) && cUpdatedate.Text.ToString().Trim() == "")
			{
				MessageBox.Show("Please enter the control fields, this load format needs this information.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
			if (LlControl == 3 && tPK.Text.ToString().Trim() == "")
			{
				MessageBox.Show("Please enter the index fields, this load format needs this information.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return;
			}
		}
		catch (Exception ex)
		{
			Default.DSUtilLog($"[DS ERROR: ERL 349] - {ex.Message}", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
		}
		// A modified statement loses its control-column and column lists so they are rebuilt, and
		// it is flagged as both structure-modified and editing.
		if (StatementModify)
		{
			Default.dicStatement[stmId].Work_CtrlColumnSList = string.Empty;
			Default.dicStatement[stmId].vStamentColumnsList.Clear();
			Default.dicStatement[stmId].Work_UI_IsStructModify = (Default.dicStatement[stmId].Work_UI_IsEditing = StatementModify);
		}
		Editmode = EditSaved;
		if (LastSelectedStatementID == -1)
		{
			LastSelectedStatementID = ((tvwDWTables.SelectedNode != null) ? int.Parse(tvwDWTables.SelectedNode.Name) : (-1));
		}
		if (IsParse)
		{
			try
			{
				// Data source 1 is recognised from the node's own name at levels other than 1, and
				// from its parent's name at level 1.
				bool isFirstDataSource = ((tvwDWTables.SelectedNode.Level != 1) ? (int.Parse(tvwDWTables.SelectedNode.Name) == 1) : (int.Parse(tvwDWTables.SelectedNode.Parent.Name) == 1));
				// In multi-tenant mode the user is warned about the allowed schemas when
				// ValidStatement accepts the query for data source 1; the save still continues.
				if (DSDataWarehouse.MultiTenant && isFirstDataSource && ValidStatement(TQuery.Text.ToString().Trim()))
				{
					MessageBox.Show("ETL Statement changed. It can only extract '" + Default.vEntity_EntityID + "' or dbo schemas from " + DSConstantArea.EnvrmDSDWNam + ".", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				}
			}
			catch (Exception ex2)
			{
				Default.DSUtilLog($"[DS ERROR: ERL 369] - {ex2.Message}", Default.GetExceptionInformation(ex2), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
			}
		}
		try
		{
			// UI values reach memory before the card is rebuilt, so the tooltip shows the saved
			// load type and freeze flag.
			TransferUI2Memo(stmId);
			SetCardToDWnode(tvwDWTables.SelectedNode.Text, stmId, LlControl.ToString(), bFreeze ? 1 : 0);
		}
		catch (Exception ex3)
		{
			Default.DSUtilLog($"[DS ERROR: ERL 389] - {ex3.Message}", Default.GetExceptionInformation(ex3), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
		}
		try
		{
			btnConfirm.Enabled = (bParse.Enabled = false);
			bSaveall.Enabled = true;
			if (tvwDWTables.SelectedNode != null)
			{
				// With LastSelectedID set and a non-statement node selected, selection moves back
				// to the statement's node before both IDs are read from it.
				if (LastSelectedID != -1 && tvwDWTables.SelectedNode.Level != 1)
				{
					DisableTwDWTablesSelectRun();
					tvwDWTables.SelectedNode = GetTreeNodeStatement(stmId);
					EnableTwDWTablesSelectRun();
					LastSelectedStatementID = (SelectedStatementID = int.Parse(tvwDWTables.SelectedNode.Name));
				}
				else
				{
					LastSelectedStatementID = (SelectedStatementID = int.Parse(tvwDWTables.SelectedNode.Name));
				}
			}
			if (tvwDWTables.SelectedNode != null && IsParse)
			{
				TreeNode selectedNode = tvwDWTables.SelectedNode;
				tvwDWTables.SelectedNode = selectedNode;
			}
			Editmode = EditSaved;
			StatementStatus = 1;
			Edit_display();
			if (IsParse)
			{
				DateTime now2 = DateTime.Now;
				TimeSpan timeSpan = now2.Subtract(now);
				// The check reads the span's Seconds component, 0 to 59; for 00:00:12 it is 12 and
				// the notice says 'took 12 secs', with hours and minutes prefixed only when
				// non-zero.
				if (timeSpan.Seconds > 10)
				{
					// Sets the data-source-change flag and shows the timing in blue, then blocks
					// the UI thread for DefaultTimeThreadSleep.
					DSVariableArea.HasDataSourceChange = true;
					lNotification.ForeColor = Color.Blue;
					lNotification.Text = $"Parsing {Default.dicStatement[int.Parse(tvwDWTables.SelectedNode.Name)].vStatement_Name_Statement} took {((timeSpan.Hours > 0) ? $"{timeSpan.Hours:00}:" : "")}{((timeSpan.Minutes > 0) ? $"{timeSpan.Minutes:00}:" : "")}{timeSpan.Seconds:00} secs. Click the Parse icon to turn it off.";
					Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
				}
			}
		}
		catch (Exception ex4)
		{
			Default.DSUtilLog($"[DS ERROR: ERL 412] - {ex4.Message}", Default.GetExceptionInformation(ex4), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
		}
		StatementModify = false;
	}

	private void CallMappingDatasourceFull(int selectedDSkey)
	{
		// Does nothing unless parsing is on and the key is positive.
		if (IsParse && selectedDSkey > 0)
		{
			// A source still awaiting another process is reported, and the shared cancellation
			// token is cancelled; ActDataSourceTree replaces a cancelled token on its next run.
			if (Default.VerifyIfDataSourceIsInAwait(selectedDSkey))
			{
				Default.DSUtilLog("There is a process in progress that must be completed before it starts up, wait and try in a few moments.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, true, DSConstantArea.IsActiveInterface);
				Default.cancelToken.Cancel();
				return;
			}
			try
			{
				// An aborted refresh returns before mapping and also skips the tree expansion.
				if (RefreshControl.IsAbortProcess())
				{
					return;
				}
				DSDatasource.MappingDatasource(keepRoot: false, selectedDSkey);
				Default.DSPopulateColumnList(selectedDSkey);
			}
			catch (Exception ex)
			{
				Default.DSUtilLog("DS Error [819] - CallMappingDatasourceFull -" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSUL_DisplayMessage: true);
			}
			// Mapping failures are only logged, so the expansion still runs, with tree selection
			// events suspended around it.
			DisableTwDWTablesSelectRun();
			try
			{
				RefreshControl.ClearResult();
				ExpandTablesInDataSource(selectedDSkey, true);
			}
			catch (Exception ex2)
			{
				Default.DSUtilLog("DS Error [841] - CallMappingDatasourceFull -" + ex2.Message, Default.GetExceptionInformation(ex2), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSUL_DisplayMessage: true);
			}
			EnableTwDWTablesSelectRun();
		}
	}

	public async Task RefreshDataSourceAsync(int dsKey)
	{
		try
		{
			// The mapping runs on a thread-pool thread; after the await, AcceptNewDatasource
			// continues on the awaiting context.
			await Task.Run(delegate
			{
				CallMappingDatasourceFull(dsKey);
			});
			AcceptNewDatasource(dsKey);
		}
		catch (Exception ex)
		{
			Default.DSUtilLog("DS Error [860] - RefreshDataSourceAsync -" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSUL_DisplayMessage: true);
		}
		finally
		{
			// Runs on success or failure; the DsRefresh entry must already exist, or the indexer
			// throws.
			Default.TimersProcesses["DsRefresh"].Action = "";
		}
	}

	/// <summary>
	/// The ignoreDlClick guard blocks re-entry while a node is processed; the finally block
	/// restores it together with the buttons, selection handling and both timers.
	/// </summary>
	private void ActDataSourceTree(TreeNode node, bool IsToAddNode, bool _isSync, string updatedAtDW = "")
	{
		if (ignoreDlClick || node == null)
		{
			return;
		}
		RefreshControl.ClearResult();
		ignoreDlClick = true;
		try
		{
			try
			{
				DSTimers.AsyncUICntrlUserWatchDog.Stop();
				tNotificationandAccessControl.Stop();
				// A token cancelled by an earlier run is replaced, so this run starts uncancelled.
				if (Default.cancelToken.Token.IsCancellationRequested)
				{
					Default.cancelToken.Dispose();
					Default.cancelToken = new CancellationTokenSource();
				}
				DisableTwDWTablesSelectRun();
				// A level-0 node is itself the data source; a deeper node takes its parent's name
				// as the key.
				int dsKey = ((node.Level == 0) ? int.Parse(node.Name) : int.Parse(node.Parent.Name));
				RefreshToolButtonsAndCurrDS(node);
				// With parsing off, only the tool buttons and current source are refreshed, and
				// the finally block still runs.
				if (!IsParse)
				{
					return;
				}
				string nodeText = node.Text;
				if (!MainConnector.MetaDataSystem.ConnectionFailure)
				{
					RefreshUIDisplay.DSTskTitleInf = "Connect " + nodeText;
				}
				if (!IsToAddNode)
				{
					if (!bDsRefresh.Enabled)
					{
						ignoreDlClick = false;
						return;
					}
					DSDatasource.MappingDatasource(keepRoot: false, dsKey);
					if (!RefreshControl.IsAbortProcess())
					{
						ExpandTablesInDataSource(dsKey, true);
					}
					Default.DSUtilLog(DSSecurity.User_UserName + ", Source Mapping: " + Default.dicDataSource[dsKey].vDataSource_Name.ToString().Trim(), "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
					return;
				}
				if (!bDsAddTable.Enabled)
				{
					ignoreDlClick = false;
					return;
				}
				Default.ConvetColumn.Clear();
				Default.ChangLstColumn.Clear();
				Editmode = unedited;
				lSchemaname.Text = string.Empty;
				int parentDsKey = int.Parse(node.Parent.Name);
				// A table whose cached metadata lists no fields is refused; a table missing from
				// the cache passes this check.
				if (Default.metadataObj.ContainsKey(parentDsKey) && Default.metadataObj[parentDsKey].tables.ContainsKey(node.Name) && Default.metadataObj[parentDsKey].tables[node.Name].fields.Count == 0)
				{
					MessageBox.Show("This table has no columns, it cannot be added to the Data Warehouse.", nodeText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
					return;
				}
				// Only a sync adds a table with the view icon as a viewer.
				bool setAsViewer = _isSync && node.ImageIndex == Iconcode_DS_View;
				int newStmId = AddDataSourceTableToDataWarehouse(node, setAsViewer, updatedAtDW);
				// A non-positive ID means no statement was added.
				if (newStmId <= 0)
				{
					return;
				}
				DSDesign.SourceTableForDW = tvwSourceTables;
				PKRequired.Visible = LlControl == 3 && string.IsNullOrEmpty(tPK.Text);
				// The new statement node is looked up under its data source by ID; the string
				// indexer gives null when it is absent.
				node = tvwDWTables.Nodes[parentDsKey.ToString()].Nodes[newStmId.ToString()];
				if (node != null)
				{
					node = ExpandTableColumnsDWTreeViewFast(node, true);
					StringBuilder stringBuilder = new StringBuilder();
					int stmId = newStmId;
					foreach (TreeNode columnNode in node.Nodes)
					{
						string columnName = string.Empty;
						// Column text is split on spaces, and with more than two parts the last is
						// dropped, e.g. 'Order Id int' gives 'Order Id', while 'Id int' keeps only
						// 'Id'.
						List<string> parts = columnNode.Text.Split(' ').ToList();
						if (parts.Count > 2)
						{
							parts.RemoveAt(parts.Count - 1);
							columnName = string.Join(" ", parts).Trim();
						}
						else
						{
							columnName = parts[0];
						}
						// Only columns with the IconCode_ColumnPKBs icon are processed; the name
						// is worked out first but unused otherwise.
						if (columnNode.ImageIndex != IconCode_ColumnPKBs)
						{
							continue;
						}
						// A varchar(max) key maps as 'name|varchar(50)|CAST(name AS
						// varchar(50))|1|0;', takes the IconCode_ColumnPKMd icon and has its label
						// shortened to char(50); other keys map as 'name|||1|0;'.
						if (columnNode.Text.ToLower().Contains("varchar(max)"))
						{
							stringBuilder.Append(columnName + "|varchar(50)|CAST(" + columnName + " AS varchar(50))|1|0;");
							columnNode.SelectedImageIndex = (columnNode.ImageIndex = IconCode_ColumnPKMd);
							columnNode.Text = columnNode.Text.Replace("char(max)", "char(50)");
						}
						else
						{
							columnNode.SelectedImageIndex = (columnNode.ImageIndex = IconCode_ColumnPKBs);
							stringBuilder.Append(columnName + "|||1|0;");
						}
						if (stmId < 0)
						{
							continue;
						}
						// Each key column joins the comma-separated unique-key list unless a
						// DSBracket comparison finds it there; e.g. adding B to 'A' gives 'A,B',
						// with no leading comma when the list was empty.
						List<string> ukColumns = Default.dicStatement[stmId].vStatement_LoadUKColumns.Split(',').ToList();
						bool found = false;
						foreach (string item in ukColumns)
						{
							if (Default.DSBracket(item) == Default.DSBracket(columnName))
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							DSStatement statement = Default.dicStatement[stmId];
							statement.vStatement_LoadUKColumns = statement.vStatement_LoadUKColumns + (string.IsNullOrEmpty(Default.dicStatement[stmId].vStatement_LoadUKColumns) ? "" : ",") + columnName;
						}
					}
					if (stmId >= 0)
					{
						// The built mapping replaces any earlier source-target column list, and
						// the load type is reset to '1'.
						Default.dicStatement[stmId].vStatement_SourceTargetColumns = stringBuilder.ToString();
					}
					Default.dicStatement[stmId].vStatement_LoadType = 1.ToString();
					LastSelectedStatementID = SelectedStatementID;
					// A sync leaves the current selection where it was.
					if (!_isSync)
					{
						tvwDWTables.SelectedNode = node;
					}
				}
				TransferMemo2UI(newStmId);
				// Confirm acts on the selected node, which a sync leaves as it was: the new statement is left pending for Save as Confirm leaves one.
				if (_isSync) { StatementStatus = 1; Edit_display(); }
				else Confirm();
			}
			catch (Exception ex)
			{
				Default.DSUtilLog("DS Error [ 8803," + DSToolkitBase.LineNumber(4350) + "]" + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSUL_DisplayMessage: true);
			}
		}
		finally
		{
			// Also runs after the early returns above, so the editor, buttons, selection events
			// and timers always come back on.
			pLtype.Enabled = true;
			TQuery.Enabled = true;
			SetDWTButtonsState(true, true, true, true, true, true, true, true, true, false, false, false);
			ignoreDlClick = false;
			EnableTwDWTablesSelectRun();
			tNotificationandAccessControl.Start();
			DSTimers.AsyncUICntrlUserWatchDog_On();
		}
	}

	/// <summary>
	/// Always returns false, so a caller can return this result to reject the label while the node
	/// goes back into edit mode.
	/// </summary>
	private static bool ShowValidationMessage(NodeLabelEditEventArgs e, string message)
	{
		MessageBox.Show("[DS ERROR: 4145] - " + message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		e.Node.BeginEdit();
		return false;
	}

	private bool VerifyIsTableNodeIsDuplicated(NodeLabelEditEventArgs e, int dskey)
	{
		// Compares against the data source's output schema, not any per-statement target schema.
		string schemaName = Default.dicDataSource[dskey].vDataSource_Out_Schema;
		return FindTableSchemaInDicStatement(e.Label.Trim(), schemaName, dskey, e.Node.Name);
	}

	private void AcceptNewDatasource(int dsKey)
	{
		try
		{
			// The data source is redisplayed when a change object is pending or ConfirmReturn is
			// set; ConfirmReturn also triggers the main refresh below.
			if (Default.dataSourceToChange != null || Default.ConfirmReturn)
			{
				DisplayDataSource(dsKey);
			}
			// Any entry keyed 0 is removed; Remove simply returns false when none exists.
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
			// Reached only when the steps above succeed; on an error the exception is logged and
			// this flag is not set.
			DSVariableArea.HasDataSourceChange = true;
		}
		catch (Exception ex)
		{
			Default.DSUtilLog(string.Format("DS Error [ 8814,{0}]", DSToolkitBase.LineNumber(4398)) + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on);
		}
	}
}
