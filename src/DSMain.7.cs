/*
 * Runs the "export structure" mode of the main form and handles several tree view events and menu
 * commands. A disposable copy of the data-warehouse tree, with check boxes, lets the user tick
 * datasources and their tables. Ticks spread down to children and up to the parent. On export, the
 * ticks become an EntityStructure, which is serialized to JSON and passed to DSExport together
 * with the bring-jobs flag and an all-ticked flag. Elsewhere, placeholder nodes are swapped for
 * real children on expand, statement nodes can switch between view and table, and the import and
 * preview forms open from the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Newtonsoft.Json;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.GALVAZA.Mains;
using EvveRo.CustomControls;



namespace EvveRo
{
	public partial class DSMain : System.Windows.Forms.Form
	{
		#region EndExportTreeview()
		/// <summary>
		/// Closes export mode: re-enables the back panel, hides the export buttons and disposes the
		/// cloned tree; the jobs check box is then disposed through EndCheckAllComboBox.
		/// </summary>
		private void EndExportTreeview()
		{
			this.pback.Enabled = true;
			this.pExpBtn.Visible = false;
			clonedTreeView.Dispose();
			EndCheckAllComboBox();
		}
		#endregion
		#region EndCheckAllComboBox()
		/// <summary>
		/// Also reached on its own, so it repeats the panel and button reset before disposing the
		/// bringJobs control.
		/// </summary>
		private void EndCheckAllComboBox()
		{
			this.pback.Enabled = true;
			this.pExpBtn.Visible = false;
			bringJobs.Dispose();
		}
		#endregion
		#region CheckParentNode(TreeNode treeNode)
		/// <summary>
		/// The AfterCheck handler is detached first, because setting Parent.Checked here would
		/// raise AfterCheck again and re-enter this logic; the finally block reattaches it even on
		/// the early returns.
		/// </summary>
		private void CheckParentNode(TreeNode treeNode)
		{
			try
			{
				clonedTreeView.AfterCheck -= new TreeViewEventHandler(this.clonedTreeView_AfterCheck);

				// Check/uncheck parent(s) nodes 
				if (treeNode.Parent != null && treeNode.Level == 1 && treeNode.Parent.Parent == null && treeNode.Parent.Level == 0)
				{
					if (treeNode.Checked && treeNode.Parent.Checked) //Checked True and Parent checked True
					{
						return;
					}
					// Child checked true and parent checked false.
					// So it will be true because one child checked 
					// makes parent to become checked.
					if (treeNode.Checked && !treeNode.Parent.Checked)
					{
						treeNode.Parent.Checked = true;
					}
					// Child checked false and parent checked false
					// So do not change parent
					else if (!treeNode.Checked && !treeNode.Parent.Checked)
					{
						return;
					}

					else	// child node checked is false and 
						// parent checked is true 
					// So, here parent becomes false only if
					// no child node is checked
					{
						// The flag starts true and turns false as soon as any sibling is still
						// ticked, so the parent is unticked only when all its children are
						// unticked.
						bool blnIsChildChecked = true;

						// loop to check state of child nodes
						foreach (TreeNode itemNode in treeNode.Parent.Nodes)
						{
							if (itemNode.Checked)
							{
								blnIsChildChecked = false;
								break;
							}
						}
						if (blnIsChildChecked)
						{
							treeNode.Parent.Checked = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("DSError [4405] When choosing table or datasource to import: - " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				clonedTreeView.AfterCheck += new TreeViewEventHandler(this.clonedTreeView_AfterCheck);
			}
		}
		#endregion
		#region CheckAllChildNodes(TreeNode treeNode, Boolean nodeChecked)
		private void CheckAllChildNodes(TreeNode treeNode, Boolean nodeChecked)
		{

			// Sets every descendant to the given state, depth first, so ticking a datasource ticks
			// all its tables and unticking clears them.
			foreach (TreeNode node in treeNode.Nodes)
			{
				node.Checked = nodeChecked;
				if (node.Nodes.Count > 0)
				{
					// If the current node has child nodes, 
					// call the CheckAllChildsNodes method recursively.
					this.CheckAllChildNodes(node, nodeChecked);
				}
			}
		}
		#endregion

		private void CancelExport_Click(object sender, EventArgs e)
		{
			EndExportTreeview();
		}
		private void ExportStructure_Click(object sender, EventArgs e)
		{
			try
			{
				// Both keys are parsed from stored strings; a non-numeric value throws and ends up
				// in the catch, which only logs, so the export view stays open.
				int entityKey = int.Parse(Default.vEntity_Key);
				string entityId = Default.vEntity_EntityID;
				string user_name = DSSecurity.User_UserName;
				int user_key = int.Parse(Default.vUser_Key);

				EntityStructure entityStructure = ConvertTreeviewChoicesToJson(clonedTreeView, entityKey, entityId, user_name, user_key);
				bool bringCheched = bringJobs.Checked;
				// True only when every node in the clone is ticked; it is sent to DSExport
				// alongside the JSON.
				Boolean containAllObject = AllChkCheckedInTreeview(clonedTreeView);
				string operStatement = DSExport.Export(JsonConvert.SerializeObject(entityStructure), bringCheched, containAllObject);
				MessageBox.Show("Structure exported to :" + operStatement, "Export Structure Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

				EndExportTreeview();
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(String.Format("DS Error [Export Structure - {0}]  Contact support@vendor.example for assistance.", DSC.DSToolkitBase.LineNumber(4949)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
			}
		}

		// Checks whether all nodes are checked
		bool AllChkCheckedInTreeview(TreeView treeView)
		{
			// An empty tree has nothing to reject, so it counts as fully ticked.
			foreach (TreeNode node in treeView.Nodes)
			{
				if (!FindNodeUnmarked(node))
				{
					return false;
				}
			}

			return true;
		}

		// Recursive function to find an unmarked node
		bool FindNodeUnmarked(TreeNode node)
		{
			// Returns true only when this node and all its descendants are ticked. For example, a
			// ticked root with one unticked table returns false, and the search stops there.
			if (!node.Checked) return false;
			foreach (TreeNode childNode in node.Nodes)
			{
				if (!FindNodeUnmarked(childNode))
				{
					return false;
				}
			}
			return true;
		}

		private EntityStructure ConvertTreeviewChoicesToJson(TreeView tvw, int entKey, string entityId, string userName, int UserId)
		{
			EntityStructure entityStructure = new EntityStructure
			{
				entity_key = entKey,
				entity_id = entityId,
				user_name = userName,
				user_key = UserId,
				ischecked = false,
			};
			// Only root nodes become datasources; each one is recorded with its tick state,
			// whether or not it is ticked.
			foreach (TreeNode node in tvw.Nodes)
			{
				if (node.Level == 0)
				{
					int dsKey = int.Parse(node.Name);
					DatasourceStructure dataSource = new DatasourceStructure()
					{
						datasource_key = dsKey,
						ischecked = node.Checked
					};
					// Tables are listed only under a ticked datasource, and each is recorded with
					// its own tick state, so unticked tables appear with ischecked false. An
					// unticked datasource carries no tables at all.
					if (dataSource.ischecked && node.Nodes.Count > 0)
					{
						foreach (TreeNode nodChild in node.Nodes)
						{
							ObjectStructure objectStructure = new ObjectStructure()
							{
								object_id = int.Parse(nodChild.Name),
								object_type = DSObjectType.Table,
								ischecked = nodChild.Checked
							};
							dataSource.ObjectStructures.Add(objectStructure);
						}
					}
					entityStructure.DatasourceStructures.Add(dataSource);
				}
			} 
			return entityStructure;
		}

		private TreeViewFast CloneTreeView(TreeViewFast original)
		{
			// Builds a fresh tree at the original's position and height, widened by the query box
			// plus 10 pixels, with check boxes and the tick-propagation handler attached.
			TreeViewFast newTreeView = new TreeViewFast();
			newTreeView.Location = new Point(original.Location.X, original.Location.Y);
			newTreeView.Height = original.Height;
			newTreeView.Width = original.Width + TQuery.Width + 10; // to hide statement select
			newTreeView.CheckBoxes = true;
			TreeViewFast newTreeObj = newTreeView;
			newTreeObj.AfterCheck += new TreeViewEventHandler(clonedTreeView_AfterCheck);

			try
			{
				foreach (TreeNode node in original.Nodes)
				{
					// Only the root text and Name are copied; the child nodes are filled in by
					// AddTablesToDSinDW for the new tree, not taken from the original.
					TreeNode newNode = new TreeNode(node.Text)
					{
						Name = node.Name
					};
					newTreeObj.Nodes.Add(newNode);
					newNode.Nodes.Clear();
					AddTablesToDSinDW(newNode.Name, newTreeObj, false);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return newTreeObj;
		}


        #region Menu
        private void importStructureToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Unsaved edits must be confirmed first. On Yes the selected statement is saved, but
			// if Editmode is still 1 afterwards the import does not open.
			if ((Editmode == 1) || (StatementModify == 1))
			{
				if (MessageBox.Show("Confirm changes and open Import Structure Form?", this.Text.ToString(),
					MessageBoxButtons.YesNo, MessageBoxIcon.Question
					, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
					if (Editmode == 1) return;
				}
				else
					return;
			}

			GALVAZA.Mains.DSImport frmImportStructure = new GALVAZA.Mains.DSImport();
			// After a successful import, metadata is reloaded and the form's load handler runs
			// again so the trees reflect the new structure.
			if (frmImportStructure.ShowDialog() == DialogResult.OK)
			{
				DSMetaData.Load(true);
				DSMain_Load(sender, e);
			}
		}

		private void previewDatawarehouseToolStripMenuItem_Click(object sender, EventArgs e)
		{
			GALVAZA.Mains.DSPreviewDw frmPreviewDw = new GALVAZA.Mains.DSPreviewDw(tvwDWTables);
			frmPreviewDw.Show();
		}

		private void createViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			AddObject("view");
		}

		private void changeToViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ChangeObjectTypeStatement(ObjectType.View);
		}
		private void changeToTableToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ChangeObjectTypeStatement(ObjectType.Table);
		}

		private void ChangeObjectTypeStatement(ObjectType objType)
		{
			int currentStmtKey = 0;
			// Only a level-1 statement node has its stored object type changed; for any other node
			// the key stays 0.
			if (tvwDWTables.SelectedNode.Level == 1)
			{
				currentStmtKey = int.Parse(tvwDWTables.SelectedNode.Name);
				Default.dicStatement[currentStmtKey].vStatement_ObjectType = (int)objType;
			}
			// Views use the view icon and tables use image index 1.
			int iconCode = objType == ObjectType.View ? Iconcode_DS_View : 1;
			// The selected node is replaced rather than edited so the new icon applies; text,
			// tooltip and tag are carried over, then the tree is re-sorted and the new node
			// reselected before saving.
			TreeNode ntmp = new TreeNode(tvwDWTables.SelectedNode.Text, iconCode, iconCode)
			{
				Name = currentStmtKey.ToString(),
				ToolTipText = tvwDWTables.SelectedNode.ToolTipText,
				Tag = tvwDWTables.SelectedNode.Tag
			};
			TreeNode nParentNode = tvwDWTables.SelectedNode.Parent;

			tvwDWTables.Nodes.Remove(tvwDWTables.SelectedNode);
			nParentNode.Nodes.Add(ntmp);
			tvwDWTables.Sort();
			tvwDWTables.SelectedNode = ntmp;
			SaveInMemory(currentStmtKey);
			Edit_display();
		}

		private void checkViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void syncronizeToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

        private void tvwDWTables_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			FillStatementWithColumnsNodes(e.Node);
			tvwDWTables.SelectedNode?.Expand();
		}

		private void FillStatementWithColumnsNodes(TreeNode node)
		{
			try
			{
				// Setting the key text and current node is wrapped in an empty catch, so a failure
				// there still leaves the rest of the method to run.
				DSDesign localDsDesign = new DSDesign();
                try
                {
                    localDsDesign.tPK = tPK.Text;
                    if (node != null)
                    {
                        localDsDesign.CurrentTreeNode = node;
                    }
                }
                catch { }

                DSDesign.tQueryProp = TQuery.Text;

                DSDesign.SourceTableForDW = tvwSourceTables;
				// The primary-key warning shows only when LlControl is 3 and no key text is set.
				PKRequired.Visible = (LlControl == 3 && String.IsNullOrEmpty(localDsDesign.tPK));
				if ((localDsDesign.CurrentTreeNode != null) && (localDsDesign.CurrentTreeNode.Level == 1))
				{
					int nStID = int.Parse(localDsDesign.CurrentTreeNode.Name);
					// Columns are rebuilt only for statement nodes and only when IsParse is set;
					// the node is reselected afterwards so the expansion leaves the same node
					// selected.
					if (IsParse)
					{
						RecoverDwSourceColumn(nStID);
						TreeNode tcurrent = node;
						ExpandTableDWfromStatement(node, localDsDesign.keysOrder);
						tvwDWTables.SelectedNode = tcurrent;
					}
				}
			}
			catch (Exception ex)
			{
				Default.DSUtilLog(String.Format("DS Error [5345,{0}] An unexpected behavior happened! Contact support@vendor.example for assistance.", EvveRo.RENBELIX.DSToolkitBase.LineNumber(5176)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
			}
		}

		private void tvwDWTables_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node.Level == 0)
			{
				// Children load on demand: a single child or a placeholder entry is cleared and
				// replaced with the datasource's tables.
				if (e.Node.Nodes.Count == 1 || e.Node.Nodes.ContainsKey(LOADING_TEXT_NODE))
				{
					e.Node.Nodes.Clear();
					AddTablesToDSinDW(e.Node.Name, tvwDWTables, true);
				}
			}
			else
				if (e.Node.Level == 1)
			{
				// Expanding a statement also selects it, since column filling works from the
				// selected statement.
				tvwDWTables.SelectedNode = e.Node;
				if (e.Node.Nodes.Count == 1 || e.Node.Nodes.ContainsKey(LOADING_TEXT_NODE))
				{
					e.Node.Nodes.Clear();
					FillStatementWithColumnsNodes(e.Node);
				}
			}
		}

		private void tvwSourceTables_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Node.Level == 0)
			{
				// Source datasources use the same placeholder check but load through
				// LoadAllTableForDataSources with the parsed node key.
				if (e.Node.Nodes.Count == 1 || e.Node.Nodes.ContainsKey(LOADING_TEXT_NODE))
				{
					e.Node.Nodes.Clear();
					LoadAllTableForDataSources(tvwSourceTables, int.Parse(e.Node.Name));
				}
			}
		}

		#endregion

#region Dispose
        protected override void Dispose(bool disposing)
        {
            // Any exception raised while disposing is swallowed, so closing the form never shows
            // an error from here.
            try
            {
                if (disposing)
                {
                    // dispose managed resources
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                base.Dispose(disposing);
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion


	}
}
