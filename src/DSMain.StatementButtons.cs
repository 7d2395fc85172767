/*
 * Handles the form's actions for the data warehouse statement tree: deleting a statement, renaming
 * it inline, previewing it, and turning toolbar buttons and context-menu items on or off to match
 * the selection. Delete_Click first settles any pending edit through SaveInMemory and checks the
 * user lock. It can then drop the physical warehouse table and its companion work tables, or the
 * view, and it updates the metadata tables and removes the tree node. The handlers share form
 * state: Editmode, StatementModify, StatementStatus, SelectedStatementID and
 * LastSelectedStatementID. Most paths end by setting Editmode to EditSaved and calling
 * Edit_display. SetDWTButtonsState turns selection flags into enabled and visible states, and it
 * blocks several actions for DS objects.
 */
namespace EvveRo
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;
	using System.Security.Cryptography.X509Certificates;
	using System.Web;
	using System.Windows.Forms;
	using Microsoft.Data.SqlClient;
	using EvveRo;
	using EvveRo.RENBELIX;
	using EvveRo.RENBELIX.DatabaseObjects;
	using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
	using Microsoft.Win32;
	using System.Linq;
	using CsvHelper;
	using ds.tools.lib;
	
   public partial class DSMain : Form {

		private void Delete_Click(object sender, EventArgs e)
		{
            // The handler can run whatever the sender is, so it does nothing while the delete
            // button itself is disabled.
            if (!this.b_Delete.Enabled)
			{
				return;
			}
			System.Windows.Forms.TreeNode nodeToDelete = this.tvwDWTables.SelectedNode;
			if (nodeToDelete == null)
            {
				// With nothing selected, add and refresh-now are passed false explicitly, which
				// leaves only bOpenDSJob enabled among the flags given.
				SetDWTButtonsState(false, false, false, false, false, false, false, true);
				return;
			}
			else
			{
				// Only child nodes are deleted. A root node is a header, so for a root the body is
				// skipped and the method goes straight to the closing save-state lines.
				if (! (nodeToDelete.Parent is null))
                {
					// Pending edits must be confirmed before deleting. Declining cancels the
					// deletion. If Editmode is still Edition after SaveInMemory, the deletion also
					// stops there.
					if (this.Editmode == Edition || StatementModify)
					{
						if (MessageBox.Show(@"Confirm changes and Delete Object?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
						{
							SaveInMemory(Int32.Parse(nodeToDelete.Name));
							if (this.Editmode == Edition)
                            {
								return;
                            }
						}
						else
						{
							return;
						}
					}

					// In locked mode, a failed User_Lock turns locked mode off and redraws the
					// form without deleting anything.
					if (Default.gAppFlagLockedmode &&
							! Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
					{
						Default.gAppFlagLockedmode = false;
						Edit_display();
						return ;
					}

					if (MessageBox.Show("Confirm Deletion (" + Default.dicStatement[SelectedStatementID].vStatement_Name_Statement + ")?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
					{
						return;
					}

					this.lTurnOffBuildColumnsList();
					// StatementStatus is set to 1 before GetStatementIDfromTvwDW reads it. The ID
					// it returns is later passed to RemoveStatementFromQLs and kept as
					// LastSelectedStatementID.
					this.StatementStatus = 1;
					int _selectedStatementID = GetStatementIDfromTvwDW(this.StatementStatus);
					this.lSchemaname.Text = this.tQname.Text =  TQuery.Text = this.tPK.Text = string.Empty;
					ClearUpdatedate_SelectedIndex();                    
										
					// The object kind comes from the node's icon. Only "Table" and "View" drop
					// anything physically; any other kind still gets the metadata cleanup below.
					var statement = GetStatementNameByIcon(nodeToDelete.SelectedImageIndex);
					if (MessageBox.Show("Delete the data warehouse physical " + statement + " as well?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
						{					
						// The output name is the statement name with brackets removed and
						// DSUnWithoutHarps applied. The schema is the data source schema, trimmed,
						// when it is non-empty; otherwise it is Schema_BaseName. Either one goes
						// through DSWhatIsMySchemaName.
						DSC.DSDataWarehouse.TableName_Out = DSC.DSToolkitBase.DSUnWithoutHarps(DSC.DSToolkitBase.DSUnBracket(Default.dicStatement[SelectedStatementID].vStatement_Name_Statement, false));
						DSC.DSDataWarehouse.TableSchemaName_Out = DSC.DSDataWarehouse.DSWhatIsMySchemaName(! String.IsNullOrEmpty(Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Schema) ?
													Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Schema.ToString().Trim() : 
													DSC.DSDataWarehouse.Schema_BaseName);

							// The forced run instance is swapped for a new one for the drop
							// commands. It is restored inside each case and again after the
							// switch, so kinds that match no case restore it too.
							string IDInstance_Old = DSInstanceControl.RunIDInstance_Force;
							DSC.DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);
							string owner = Default.dicDataSource[Default.CurrentDataSourceKeyDW].vDataSource_Out_Schema.Trim();
							// The owner is used only in the watchdog message. With an empty out
							// schema and the table Sales, the message ends in "Table [Sales]".
							owner = String.IsNullOrEmpty(owner) ? "" : Default.DSBracket(owner) + ".";
							DSC.DSInstanceControl.WatchDog_Notify = "Consolidating the structural changes in " + statement + " " + owner.ToString().Trim() + "[" + DSC.DSDataWarehouse.TableName_Out.Trim() + "]";
						
						switch (statement)
						{
							case "Table":
								// Each DROP is guarded by an existence check and separated by the
								// end-of-batch marker, and all of them go out as one remote
								// command. For table Sales, the command drops Sales, Sales_Temp,
								// Sales_Temp2, Sales_TempStamp, Sales_TempClone and
								// Sales_InvalidData.
								if (DSC.DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemoteNonQuery(@"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) ?? "") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"];
                            " + DSConstantArea.MarksEndBatchBlocks + @"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"_Temp];
                            " + DSConstantArea.MarksEndBatchBlocks + @"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) + "_Temp2") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"_Temp2];
                            " + DSConstantArea.MarksEndBatchBlocks + @"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) + "_TempStamp") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"_TempStamp];
                            " + DSConstantArea.MarksEndBatchBlocks + @"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) + "_TempClone") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"_TempClone];
                            " + DSConstantArea.MarksEndBatchBlocks + @"
                        " + RefreshControl.IF_Exist_Object_Table(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) + "_InvalidData") + @"
                                DROP TABLE[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"_InvalidData];", DSC.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, DSC.DatabaseObjects.MainConnector.DataWarehouse.NewInstance_On, DSC.DatabaseObjects.MainConnector.DataWarehouse.LogOn, DSC.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On, DSC.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off))
								{
									// Both results are logged with the ERROR log type, and the
									// failure entry carries RefreshControl.ComandResult. The
									// deletion goes on either way.
									Default.DSUtilLog("Remote process Completed Success!(" + DSToolkitBase.LineNumber() + ")", "", DSConstantArea.ETLExecutableName, (int)DSLog.LogType.ERROR, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
								}
								else
								{
									Default.DSUtilLog("Remote process General failure!(" + DSToolkitBase.LineNumber() + ")", RefreshControl.ComandResult, DSConstantArea.ETLExecutableName, (int)DSLog.LogType.ERROR, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
								}
									DSC.DSInstanceControl.RunIDInstance_Force = IDInstance_Old;
								break;
							case "View":
								// A view has no companion tables, so one guarded DROP VIEW is
								// enough.
								if (DSC.DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemoteNonQuery(@"
						" + RefreshControl.IF_Exist_Object_View(Default.DSQuotMarks(DSC.DSDataWarehouse.TableSchemaName_Out), Default.DSQuotMarks(DSC.DSDataWarehouse.TableName_Out) ?? "") + @"
								DROP VIEW[" + DSC.DSDataWarehouse.TableSchemaName_Out + @"].[" + DSC.DSDataWarehouse.TableName_Out + @"];", DSC.DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, DSC.DatabaseObjects.MainConnector.DataWarehouse.NewInstance_On, DSC.DatabaseObjects.MainConnector.DataWarehouse.LogOn, DSC.DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On, DSC.DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off))
								{
									Default.DSUtilLog("Remote process Completed Success!(" + DSToolkitBase.LineNumber() + ")", "", DSConstantArea.ETLExecutableName, (int)DSLog.LogType.ERROR, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
								}
								else
								{
									Default.DSUtilLog("Remote process General failure!(" + DSToolkitBase.LineNumber() + ")", RefreshControl.ComandResult, DSConstantArea.ETLExecutableName, (int)DSLog.LogType.ERROR, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
								}
									DSC.DSInstanceControl.RunIDInstance_Force = IDInstance_Old;
								break;
						}
							DSC.DSInstanceControl.RunIDInstance_Force = IDInstance_Old;
						}

                    // The order matters. The date, user and UpdatedAt stamp goes only on the row
                    // with VersionSequential 0, and only after that does every version of the
                    // statement get its VersionSequential raised, which leaves no row at 0.
                    // StatementDate comes from the client clock to the millisecond, while
                    // UpdatedAt uses the server's getdate(). Job steps are deleted within the
                    // entity when they are of one of the three listed types and match
                    // Statement_ID, or when their Statement_Key matches.
                    var sqlText = $@"
                            Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                    SET [StatementDate] = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}', User_Key = @User_Key,[UpdatedAt] = getdate() 
                                From [Statement] 
                                    WHERE Entity_Key = @Entity_Key AND StatementID = @Statement_ID AND [VersionSequential] = 0;
                            Update [Statement] WITH (ROWLOCK, UPDLOCK) 
                                    SET [VersionSequential] = [VersionSequential] + 1 
                                From [Statement] 
                                    WHERE Entity_Key = @Entity_Key AND StatementID = @Statement_ID;

                            DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE StatementID = @Statement_ID and Entity_Key = @Entity_Key;

                            DELETE FROM [JobStep] WITH (ROWLOCK) 
                                        WHERE Entity_Key = @Entity_Key and 
							((type = {(int)DSConstantArea.JobTypes.DataTransfer} or type = {(int)DSConstantArea.JobTypes.Download2csv} or type = {(int)DSConstantArea.JobTypes.Dsobject}) 
								and [Statement_ID] = @Statement_ID or [Statement_Key] = @Statement_ID)";
                    // An empty entity or user key is sent as -1. The statement ID comes from the
                    // dicStatement entry of SelectedStatementID.
                    SqlParameter[] sqlParams = new SqlParameter[] {
                            new SqlParameter("@Entity_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1:Int32.Parse(Default.vEntity_Key)},
                            new SqlParameter("@User_Key", SqlDbType.Int){Value = string.IsNullOrEmpty(Default.vUser_Key) ? -1:Int32.Parse(Default.vUser_Key)},
                            new SqlParameter("@Statement_ID", SqlDbType.Int){Value = Default.dicStatement[SelectedStatementID].vStatement_ID}
                        };
                    MainConnector.MetaDataSystem.ExecuteNonQuery(sqlText, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, sqlParams);
                    // Logged as information, with the data source name and the output table name.
                    Default.DSUtilLog(statement + " deleted: " + Default.DSBracket(Default.dicDataSource[Default.dicStatement[SelectedStatementID].vStatement_DataSource_Key].vDataSource_Name.ToString()) + "." + Default.DSBracket(DSDataWarehouse.TableName_Out),
						"", DSConstantArea.ETLExecutableName, (int)DSLog.LogType.INFORMATION, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
					RemoveStatementFromQLs(_selectedStatementID);

					// Nodes
					this._suppressTvwDWTablesBeforeSelect = true;
					int IdxParent = nodeToDelete.Parent.Index;
					// The child is removed by index under its parent. If that leaves the header
					// empty, the dicStatement entry keyed by the header's Name is removed, and
					// then the header node.
					this.tvwDWTables.Nodes[IdxParent].Nodes.RemoveAt(nodeToDelete.Index);
					if (this.tvwDWTables.Nodes[IdxParent].Nodes.Count == 0)
					{
						Default.dicStatement.Remove(Int32.Parse(this.tvwDWTables.Nodes[IdxParent].Name));
						this.tvwDWTables.Nodes.RemoveAt(IdxParent); // remove header
					}
					this._suppressTvwDWTablesBeforeSelect = false;
					this.tQname.Text = "";
					LastSelectedStatementID = _selectedStatementID;
				}
			}				
				
			// This is reached after a full deletion, and also when a header node was selected.
			bSaveall.Enabled = true;
			this.StatementStatus = 1;
			this.Editmode = EditSaved; Edit_display(); // Change mode 2
		}

		

		/// <summary>
		/// Flags describe what the selection allows. dsObj blocks delete, duplicate, preview, add
		/// and design on the buttons, and view blocks duplicate and design. For example, with dsObj
		/// and _rename both true, b_Upload is enabled and BRefreshNw follows _refreshNow.
		/// </summary>
		protected void SetDWTButtonsState(bool _delete, bool _duplicate, bool _preview, bool _rename, 
							bool _upload, bool _add = true, bool _refreshNow = true, bool _refreshSchl = true, 
							bool _design = false, bool view = false, bool dw = false, bool dsObj = false)
        {
            try {
				this.b_Delete.Enabled = _delete && !dsObj;
				this.b_Duplicate.Enabled = _duplicate && !view && !dsObj;
				this.b_Preview.Enabled = _preview && !dsObj;
				this.b_Rename.Enabled = _rename;
				this.b_Add.Enabled = _add && !dsObj;
				if(dsObj) {
					// When dsObj is true, !dsObj is false, so upload is enabled exactly when
					// _rename is.
					this.b_Upload.Enabled = !dsObj || _rename;
				}
                else {
					this.b_Upload.Enabled = _upload;
				}
				this.BRefreshNw.Enabled = _refreshNow && (!dsObj || _rename);
				this.bOpenDSJob.Enabled = _refreshSchl;
				this.b_Design.Enabled = _design && !view && !dsObj;

				// The menu mostly mirrors the buttons. Delete and Rename use their flags unmasked;
				// Delete is hidden for DS objects further down instead.
				MenuTargetTable.Items["Delete"].Enabled = _delete;
				MenuTargetTable.Items["Duplicate"].Enabled = _duplicate && !view && !dsObj;
				MenuTargetTable.Items["Preview"].Enabled = _preview && !dsObj;
				MenuTargetTable.Items["Rename"].Enabled = _rename;
				MenuTargetTable.Items["Upload_Now"].Enabled = _upload;
				MenuTargetTable.Items["Design"].Enabled = _design && !view && !dsObj;
				MenuTargetTable.Items["Show_Columns"].Enabled = _design;
				MenuTargetTable.Items["Download2CSV"].Enabled = _design;
						
				// MenuMoreIcons switches between two menu layouts. When true, the action items
				// show; when false, Download2CSV, Show_Columns, Collapse, Expand and
				// PreviewDatawarehouse show.
				MenuTargetTable.Items["MoreAction"].Visible = MenuMoreIcons;	
				MenuTargetTable.Items["Preview"].Visible = MenuMoreIcons;
				MenuTargetTable.Items["Design"].Visible = MenuMoreIcons;		
				MenuTargetTable.Items["Rename"].Visible = MenuMoreIcons;
				MenuTargetTable.Items["Duplicate"].Visible = MenuMoreIcons;
				MenuTargetTable.Items["Delete"].Visible = MenuMoreIcons && !dsObj;	
				MenuTargetTable.Items["Upload_Now"].Visible = MenuMoreIcons;
				MenuTargetTable.Items["Preview"].Visible = MenuMoreIcons;
				MenuTargetTable.Items["Add"].Visible = !dsObj;	
				MenuTargetTable.Items["Download2CSV"].Visible = !MenuMoreIcons;
				MenuTargetTable.Items["Show_Columns"].Visible = !MenuMoreIcons;	
				MenuTargetTable.Items["Collapse"].Visible = !MenuMoreIcons;
				MenuTargetTable.Items["Expand"].Visible = !MenuMoreIcons;
				MenuTargetTable.Items["ExportStructure"].Visible = true;
				MenuTargetTable.Items["ImportStructure"].Visible = true;
				MenuTargetTable.Items["PreviewDatawarehouse"].Visible = !MenuMoreIcons;	

                // When frozen, the menu item reads "Unfreeze" and the column and CSV entries under
                // MoreAction are hidden.
                if (bFreeze)
                    MenuTargetTable.Items["FreezeTable1"].Text = "Unfreeze";
                else
                    MenuTargetTable.Items["FreezeTable1"].Text = "Freeze";
                // Upload_Now's final enabled state is set here: true for any non-DS object, and
                // equal to _rename for DS objects. This replaces the value set from _upload above.
                MenuTargetTable.Items["Upload_Now"].Enabled = !dsObj || _rename ;
				MoreAction.Enabled = !dsObj;			
				MoreAction.DropDownItems["showColumns2"].Visible = !bFreeze;	
				MoreAction.DropDownItems["loadAllColumns2"].Visible = !bFreeze;
				MoreAction.DropDownItems["downloadToCSV2"].Visible = !bFreeze;

				// The view and table conversion items appear only for dw. ChangeToView also needs
				// _duplicate and a selection that is not already a view.
				MenuTargetTable.Items["CreateView"].Visible = dw; // Off or On
				MenuTargetTable.Items["ChangeToView"].Visible = dw & _duplicate && !view; // Off or On
				MenuTargetTable.Items["ChangeToTable"].Visible = dw & view; // Off or On
				MenuTargetTable.Items["Synchronize"].Visible = dw;
				// Synchronize stays disabled while the save-all button text contains "*" and in
				// multi-tenant mode.
				MenuTargetTable.Items["Synchronize"].Enabled = !bSaveall.Text.Contains("*") && !DSDataWarehouse.MultiTenant;
			}
			catch(Exception) {}
			ControlUIBlockUse();
        }
		///// TargetTable
		private void teditname_Validated(object sender, EventArgs e)
		{
            // Acts only outside edit mode 1, once a statement has been selected, and while a table
            // node is selected (Mono validates this box on closing the window even when it never had
            // focus, whatever node is selected then).
            if (this.Editmode != Edition && LastSelectedStatementID >= 0 && tvwDWTables.SelectedNode?.Level == 1)
            {
                // An empty or blank name only shows a warning, and nothing is renamed.
                if (String.IsNullOrEmpty(teditname.Text.ToString().Trim()))
                {
                    MessageBox.Show("Null or invalid name! ", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }
                // The node Name holds the statement ID.
                int _selectedIndex = Int32.Parse(tvwDWTables.SelectedNode.Name);
                // If the remembered ID differs from the selected node, the box text equals its
                // selected text, and the two statements have different names, the selected node
                // becomes the remembered one.
                if (LastSelectedStatementID != _selectedIndex && teditname.Text.ToString().Trim() == ((TextBoxBase)sender).SelectedText.Trim()
                    && Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim() != Default.dicStatement[_selectedIndex].vStatement_Name_Statement.Trim())
                {
                    LastSelectedStatementID = _selectedIndex;
                }
                // The rename goes ahead when the node ID is negative, or when the IDs match and
                // StatementStatus is 1. The selected ID is then read again from the tree and
                // remembered. If the IDs match but the status is not 1, nothing happens.
                if (_selectedIndex < 0 || (LastSelectedStatementID == _selectedIndex && this.StatementStatus == 1)) // If the name is valid
                {
                    this.StatementStatus = 1;
                    TransferRename(LastSelectedStatementID, teditname.Text.ToString().Trim());
                    this.Editmode = EditSaved;
                    SelectedStatementID = GetStatementIDfromTvwDW(this.StatementStatus);
                    LastSelectedStatementID = SelectedStatementID;
                    Edit_display();
                }
                else if (LastSelectedStatementID != _selectedIndex) // If the name is repeated
                {
                    // Focus goes back to the edit box so the user can change the repeated name.
                    MessageBox.Show("This name already exists! ", this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    teditname.Focus();
                    return;
                }
            }
        }
		private void teditname_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape leaves rename mode without calling TransferRename, hiding the box and
			// returning to EditSaved.
			if (e.KeyData == Keys.Escape)
			{
				this.Editmode = EditSaved; teditname.Visible = false; Edit_display(); // Change mode 2
			}

		}
		private void bBack_Click(object sender, EventArgs e)
		{
			// With a UI code argument present, the form is minimised and ETLExit is called with
			// code 0. The toolbar restore below still runs if that call returns.
			if(!String.IsNullOrEmpty(Default.ArgUICode)) {
				this.WindowState = FormWindowState.Minimized;
				Default.ETLExit(0, IconCode_DSDW);			
			}
			this.bBack.Visible = false;
			// The search box keeps its state: bSearch_Click shows it together with the
			// source_delete image on the search button (each Resources access makes a new bitmap,
			// so the image itself cannot be compared).
			this.bhelp.Visible = this.bSettings.Visible = 
				this.bLog.Visible = this.bSearch.Visible = this.bOpenDSJob.Visible = true;
			this.Form_Close.Visible = this.bSaveall.Visible = true;
			this.ltblprev.Visible = false;
			this.Ptblprev.Visible = this.PLoadType.Visible = false;
			this.lCentral.Text = sWTitle;
		}
		private void checkBox1_CheckedChanged(object sender, EventArgs e)
		{
			// Only the height changes: 563 when checked, 641 (609 + 32) when unchecked. The width
			// stays 235.
			if (checkBox1.Checked == true)
				this.tvwSourceTables.Size = new System.Drawing.Size(235, 563);
			else
				this.tvwSourceTables.Size = new System.Drawing.Size(235, 609 + 32);
		}
		private void Preview_Click(object sender, EventArgs e)
		{
			// Preview needs SQL text; when there is none, the helper has already shown the
			// message.
			if(ValidateSQLStatementEmpty()) {
				return ;
			}

			// The node Name holds the statement ID. A node must be selected here, since
			// SelectedNode is used without a null check.
			int _selectedIndex = Int32.Parse(this.tvwDWTables.SelectedNode.Name);
			
			// The same confirmation rule as in Delete_Click applies. A refusal, or Editmode still
			// being Edition after saving, stops the preview.
			if (this.Editmode == Edition || StatementModify)
			{
				if (MessageBox.Show("Confirm changes and open Preview ?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					SaveInMemory(_selectedIndex);
					if (this.Editmode == Edition)
                    {
						return;
                    }
				}
				else
				{
					return;
				}
			}

			RemotePreview(_selectedIndex);
		}

		/// <summary>
		/// Returns true when the query box is empty or only whitespace, which tells the caller to
		/// stop, and shows the message itself.
		/// </summary>
		private bool ValidateSQLStatementEmpty() {
			if(TQuery.Text.Trim() == string.Empty) {
				MessageBox.Show("A SQL statement is required to this action.", 
					this.Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				return true;
			}

			return false;
		}
   }
}
