/*
 * Handles several DSMain menu and button actions on datasource and warehouse structure: cloning a
 * datasource, reloading the metadata tree from a background worker, exporting chosen datasources
 * and tables as JSON, importing a structure, and switching a warehouse statement between table and
 * view. Export works through a temporary checkbox copy of tvwDWTables. Its AfterCheck handler
 * keeps parent and child checks in step, and the _suppressClonedTreeViewAfterCheck flag stops the
 * handler from reacting to its own changes. The table/view switch updates the tree node and
 * Default.dicStatement on the UI thread, runs the warehouse SQL on a pool thread, and posts the
 * result or a rollback back through Invoke. Most actions share Default.dicStatement,
 * Default.dicDataSource and the selected nodes of both trees, so they need a selection and loaded
 * dictionaries.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

using Microsoft.Data.SqlClient;
using ds.tools.lib;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.CustomControls;
using System.Xml.Linq;

namespace EvveRo
{
    public partial class DSMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Clones the datasource behind the selected source-tree node, then rebuilds the metadata
        /// dictionaries and both trees so the copy appears selected with its properties open.
        /// Failures in any step are logged rather than raised.
        /// </summary>
        private void bCloneSource_Click(
              object sender, System.EventArgs e)
        {
            // While the metadata connection is flagged as failed, nothing is attempted and only
            // the unable-to-connect message is logged.
            if (MainConnector.MetaDataSystem.ConnectionFailure)
            {
                Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect, "", DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true);
                return;
            }

            // Cloning runs only while the datasource delete button is enabled, so that button's
            // state also gates this action.
            if (!this.bDsDelete.Enabled)
                return;

            lTurnOffBuildColumnsList();

            try
            {
                // With no selected node there is nothing to clone, so the method ends without
                // logging anything.
                if (tvwSourceTables.SelectedNode == null)
                    return;

                // Only a root node, which is a datasource, asks for confirmation. For a deeper
                // node the prompt is skipped, and that node's Name is still parsed as the key
                // below.
                if (tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Parent == null)
                {
                    if (MessageBox.Show("Do you want Cloned this datasource?", "Clone confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        return;
                }

                // The node Name holds the numeric key as text. A non-numeric Name throws
                // FormatException, which the outer catch logs.
                int ds_key_to_clone = int.Parse(tvwSourceTables.SelectedNode.Name);
                // CloneDatabase returns the new datasource key. Zero or any negative value counts
                // as failure and goes to the else branch.
                int datasourceKey = DSClone.CloneDatabase(int.Parse(Default.vEntity_Key), ds_key_to_clone, MainConnector.MetaDataSystem.ConnectionStrings);

                if (datasourceKey > 0)
                {
                    // Selections are cleared before the trees are rebuilt, so no selection handler
                    // acts on a node from the old layout.
                    tvwSourceTables.SelectedNode = null;
                    tvwDWTables.SelectedNode = null;

                    // Loads the new datasource into Default.dicDataSource. The log line below
                    // reads the name from there, so this must run first or the lookup throws
                    // KeyNotFoundException.
                    DSMetaData.FillDictionaryDatasource(datasourceKey);

                    Default.DSUtilLog(DSSecurity.User_UserName + ",Clone Databese: " + Default.dicDataSource[datasourceKey].vDataSource_Name + ".",
                                                "", DSConstantArea.ETLExecutableName, 100, true, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                    AcceptNewDatasource(datasourceKey);

                    // Selection is by key because node Names are datasource keys as text; for
                    // example, key 57 selects the node named "57".
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[datasourceKey.ToString()];

                    // A fresh connection is opened to confirm the metadata database is reachable
                    // and to give FillDictionaryStatement a command.
                    using (SqlConnection sqlConnection = new SqlConnection(DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            sqlConnection.Open();
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception errh)
                        {
                            // The flag makes the report and the ETLExit call happen once, on the
                            // change from connected to failed; if the flag is already set,
                            // execution continues past the catch.
                            if (!DSC.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                MainConnector.MetaDataSystem.ConnectionFailure = true;

                                // SetMessageResult must run first, because the log call reads the
                                // message back through RefreshControl.ComandResult.
                                DSC.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " +
                                    MainConnector.MetaDataSystem.Message_Unable_Connect + ");" +
                                    "\r\n\t\t\t\t\t\t\t" + errh.Message, false, Default.GetExceptionInformation(errh));
                                Default.DSUtilLog(DSC.DatabaseObjects.LoadControl.RefreshControl.ComandResult + " [bCloneSourceClick#1]",
                                            Default.GetExceptionInformation(errh),
                                            DSConstantArea.ETLExecutableName,
                                            IconCode_allEdit,
                                            false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                                Default.ETLExit(0, 13);
                            }
                        }

                        // The command starts with empty text and carries only the connection and
                        // the configured timeout into FillDictionaryStatement.
                        SqlCommand cmdRead = new SqlCommand("", sqlConnection);
                        cmdRead.CommandTimeout = DSC.DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds;

                        // The whole statement dictionary is emptied before FillDictionaryStatement
                        // is called with the new datasource key.
                        Default.dicStatement.Clear();

                        DSC.DatabaseObjects.MetaData.DSMetaData.FillDictionaryStatement(cmdRead, "", datasourceKey.ToString());
                    }

                    // The warehouse tree is rebuilt after the statements reload. Both trees then
                    // select the new key, and the properties handler opens for it.
                    AddAllDwNodes();

                    tvwDWTables.SelectedNode = tvwDWTables.Nodes[datasourceKey.ToString()];
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[datasourceKey.ToString()];

                    bDsProperties_Click(sender, e);
                }
                else
                {
                    // Reached when CloneDatabase returns zero or a negative key.
                    Default.DSUtilLog(string.Format("DS Error [ 3760,{0}] cloning the datasource.", 
                                                        DSToolkitBase.LineNumber()), "", DSConstantArea.ETLExecutableName,
                                                        1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
                }
            }
            catch (Exception err)
            {
                Default.DSUtilLog(string.Format("DS Error [ 3761,{0}] cloning the datasource.",
                                                        DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName, 
                                                        1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }

        #region reload tables
        /// <summary>
        /// BackgroundWorker runs DoWork on a pool thread, so the reload is marshalled to the UI
        /// thread with Invoke. The else branch covers a call already on the UI thread, and both
        /// paths pass the same argument 0.
        /// </summary>
        private void bwMain_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            if (InvokeRequired) // Invokes the updates for the UI
            {
                Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    ReloadMetadataTablesDisplay(0); // Always load data source tables for the connection to the control.
                });
            }
            else
            {
                ReloadMetadataTablesDisplay(0); // Always load data source tables for the connection to the control.
            }
        }
        #endregion

        #region Export Structure
        /// <summary>
        /// Switches the form into export mode. Pending edits are confirmed and saved first, then
        /// the main panel is disabled and a checkbox copy of the warehouse tree is shown over it.
        /// </summary>
        private void exportStructureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // With unsaved edits the user must confirm. SaveInMemory takes the selected
                // warehouse node's Name as key, so a selection is needed here. If Editmode is
                // still Edition after saving, export mode is not entered.
                if (Editmode == Edition || StatementModify)
                {
                    if (MessageBox.Show("Confirm changes and open Export Structure Form?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                        if (Editmode == Edition) return;
                    }
                    else
                        return;
                }

                // In export mode the main panel is disabled, and the export buttons move onto the
                // form in the close button's place.
                pback.Enabled = false;
                // pback goes to the back so the export buttons and the copied tree, added
                // afterwards, draw above it.
                pback.SendToBack();
                Controls.Add(pExpBtn);
                pExpBtn.Location = Form_Close.Location;
                pExpBtn.Visible = true;
                pExpBtn.BringToFront();
                // StartCloneTreeView runs last, after the buttons are placed. Its exceptions reach
                // the catch below and are logged there.
                StartCloneTreeView(tvwDWTables);
            }
            catch (Exception er)
            {
                Default.DSUtilLog(string.Format("DS Error [Export Structure - {0}]  Contact support@pelvotor.com for assistance.",
                                                            DSToolkitBase.LineNumber()), Default.GetExceptionInformation(er), DSConstantArea.ETLExecutableName,
                                                            1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Builds the select-all checkbox just above the given tree, raised by IconCode_XLSs pixels
        /// and sized with Iconcode_DS_View as its height. Its handler walks the clonedTreeView
        /// field at click time, not the treeView argument, so it acts on whichever copy is current
        /// then.
        /// </summary>
        public CheckBox CreateSelectAllCheckBox(TreeViewFast treeView)
        {
            CheckBox checkBoxSelectAll = new CheckBox();
            checkBoxSelectAll.Text = "Export all entity structures";
            checkBoxSelectAll.Font = new Font(TQuery.Font, FontStyle.Bold);
            checkBoxSelectAll.AutoSize = false;
            checkBoxSelectAll.Location = new Point(treeView.Location.X, treeView.Location.Y - IconCode_XLSs);
            checkBoxSelectAll.Size = new Size(200, Iconcode_DS_View);

            // Every Checked change raises AfterCheck on the copy, so clonedTreeView_AfterCheck
            // also runs for each node touched here.
            checkBoxSelectAll.CheckedChanged += (s, e) =>
            {
                foreach (TreeNode node in clonedTreeView.Nodes)
                {
                    SetNodeChecked(node, checkBoxSelectAll.Checked);
                }
            };

            return checkBoxSelectAll;
        }

        /// <summary>
        /// Sets the node and all its descendants to one state, depth first. A leaf node only sets
        /// itself.
        /// </summary>
        private void SetNodeChecked(TreeNode node, bool isChecked)
        {
            node.Checked = isChecked;

            foreach (TreeNode child in node.Nodes)
            {
                SetNodeChecked(child, isChecked);
            }
        }


        /// <summary>
        /// Build export structure
        /// </summary>
        /// <param name="originalTreeView"></param>
        public void StartCloneTreeView(TreeViewFast originalTreeView)
        {
            try
            {
                // The fields are assigned first because the select-all handler, the export and the
                // cleanup later read clonedTreeView and bringJobs.
                clonedTreeView = CloneTreeView(originalTreeView); //TreeView where user will mark nodes that belong to export.
                bringJobs = CreateSelectAllCheckBox(clonedTreeView); //Mark all to export.

                // Both controls go directly onto the form and are brought to the front over the
                // disabled panel. EndExportTreeview disposes them again.
                this.Controls.Add(bringJobs);
                this.Controls.Add(clonedTreeView);
                bringJobs.BringToFront();
                this.clonedTreeView.BringToFront();

                clonedTreeView.Refresh();
                clonedTreeView.Enabled = true;
            }
            catch (Exception er)
            {
                // Rethrown so exportStructureToolStripMenuItem_Click logs it.
                throw er;
            }
        }

        /// <summary>
        /// Keeps checks consistent in the copy. A datasource change spreads to all its tables, and
        /// a table change updates its datasource.
        /// </summary>
        private void clonedTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (_suppressClonedTreeViewAfterCheck)
                return;

            // Example: unchecking datasource "3" with tables "10" and "11" unchecks both. Checking
            // table "10" under an unchecked datasource checks the datasource but not table "11",
            // because CheckParentNode suppresses the cascade.
            if (e.Node.Level == 0)
            {
                // If this is a top-level node with children, check/uncheck all of its children.
                if (e.Node.Nodes.Count > 0)
                {
                    CheckAllChildNodes(e.Node, e.Node.Checked);
                }
            }
            else
            {
                // This is a child node, so update the parent node's checked state based on its own checked state.
                CheckParentNode(e.Node);
            }
        }

        /// <summary>
        /// Unmark tables that belong to the treeview structure
        /// </summary>
        private void CheckParentNode(TreeNode treeNode)
        {
            try
            {
                // The flag goes up before any change to the parent. Setting Parent.Checked raises
                // AfterCheck again, and without the flag the root branch would run
                // CheckAllChildNodes and force every sibling to the parent's new state. The
                // finally block lowers it on every return path.
                _suppressClonedTreeViewAfterCheck = true;

                if (treeNode.Parent != null)
                {
                    // Only tables directly under a datasource are handled. Deeper nodes leave
                    // their parents unchanged.
                    if (treeNode.Level == 1)
                    {
                        if (treeNode.Checked && treeNode.Parent.Checked)
                        {
                            return;//if node of datasource and table is true
                        }
                        else if (treeNode.Checked && !treeNode.Parent.Checked)
                        {
                            // A checked table forces its datasource on, so a datasource is never
                            // left unchecked while one of its tables is checked.
                            treeNode.Parent.Checked = true;
                            return;
                        }
                        else if (!treeNode.Checked && !treeNode.Parent.Checked) //if node of datasource and table is unchecked
                        {
                            return;
                        }
                        else
                        {
                            // An unchecked table under a checked datasource clears the datasource
                            // only when no sibling is still checked. For example, unchecking table
                            // 10 while table 11 is checked keeps the datasource checked.
                            bool allChildrenUnchecked = true;
                            foreach (TreeNode childNode in treeNode.Parent.Nodes)
                            {
                                if (childNode.Checked)
                                {
                                    allChildrenUnchecked = false;
                                    break;
                                }
                            }

                            if (allChildrenUnchecked)
                            {
                                treeNode.Parent.Checked = false;
                            }
                        }
                    }
                }
            }
            catch (Exception errmsg)
            {
                MessageBox.Show("DSError [4405] When choosing table or datasource to import: - " + errmsg.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                _suppressClonedTreeViewAfterCheck = false;
            }
        }

        /// <summary>
        /// Unlike SetNodeChecked, this leaves treeNode itself unchanged. Each child change fires
        /// AfterCheck, and CheckParentNode then finds the child and parent in the same state and
        /// returns without changing anything.
        /// </summary>
        private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                node.Checked = nodeChecked;

                if (node.Nodes.Count > 0)
                {
                    CheckAllChildNodes(node, nodeChecked);
                }
            }
        }

        /// <summary>
        /// Leaves export mode: it re-enables the panel, hides the export buttons, disposes the
        /// copied tree, then disposes the select-all box through EndCheckAllComboBox. Used after a
        /// successful export and on cancel.
        /// </summary>
        private void EndExportTreeview()
        {
            this.pback.Enabled = true;
            pExpBtn.Visible = false;
            clonedTreeView.Dispose();
            EndCheckAllComboBox();
        }
        private void EndCheckAllComboBox()
        {
            this.pback.Enabled = true;
            pExpBtn.Visible = false;
            // Disposing removes the checkbox from the form's Controls. The field keeps the
            // disposed box until StartCloneTreeView assigns a new one.
            bringJobs.Dispose();
        }

        private void CancelExport_Click(object sender, EventArgs e)
        {
            EndExportTreeview();
        }

        /// <summary>
        /// Export selected items with json extention
        /// </summary>
        private void ExportStructure_Click(object sender, EventArgs e)
        {
            try
            {
                // Although named ds_key, this holds Default.vEntity_Key and is passed on as the
                // structure's entity key.
                int ds_key = int.Parse(Default.vEntity_Key);
                string entityId = Default.vEntity_EntityID;
                string vUser_Name = DSSecurity.User_UserName;
                int vUser_Key = int.Parse(Default.vUser_Key);

                // complete reflects the select-all box. nodeSelected is true only when every node
                // in the copy is checked. Both flags go to DSExport.Export with the JSON.
                bool complete = bringJobs.Checked;
                bool nodeSelected = AllChkCheckedInTreeview(clonedTreeView);

                EntityStructure entityStructure = ConvertTreeviewChoicesToJson(clonedTreeView, ds_key, entityId, vUser_Name, vUser_Key);

                // With select-all on, each datasource in Default.dicDataSource that the tree did
                // not produce is added as checked, with no table entries. Datasources already
                // present keep what ConvertTreeviewChoicesToJson recorded.
                if (complete)
                {
                    foreach (var ds in Default.dicDataSource)
                    {
                        if (!entityStructure.DatasourceStructures.Any(d => d.datasource_key == ds.Key))
                        {
                            var dsStruct = new DatasourceStructure
                            {
                                datasource_key = ds.Key,
                                ischecked = true
                            };
                            entityStructure.DatasourceStructures.Add(dsStruct);
                        }
                    }
                }

                // The structure is serialized with Newtonsoft.Json. DSExport.Export returns the
                // file path shown to the user.
                string fileExported = DSExport.Export(Newtonsoft.Json.JsonConvert.SerializeObject(entityStructure), complete, nodeSelected);

                MessageBox.Show($"Structure exported to :{fileExported}", "Export Structure Success", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Export mode ends only on success. On an exception the copy stays open and the
                // error is logged.
                EndExportTreeview();
            }
            catch (Exception err)
            {
                Default.DSUtilLog(string.Format("DS Error [Export Structure - {0}]  Contact support@pelvotor.com for assistance.",
                                                                    DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err),
                                                                    DSConstantArea.ETLExecutableName, 1, false,
                                                                    global::ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Check to see if any of the source tables are unmarked we dont send the structure creating a zip containg the file to move to production.
        /// </summary>
        private bool AllChkCheckedInTreeview(TreeViewFast treeView)
        {
            // Returns false at the first root whose subtree holds an unchecked node. An empty tree
            // returns true.
            foreach (TreeNode node in treeView.Nodes)
            {
                // Check if any child node is unchecked
                if (!FindNodeUnmarked(node))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if any child node is unchecked
        /// </summary>
        private bool FindNodeUnmarked(TreeNode node)
        {
            // Returns true only when this node and all its descendants are checked, stopping at
            // the first unchecked node. Example: a checked datasource with table 10 checked and
            // table 11 unchecked gives false.
            if (!node.Checked)
            {
                return false; // Node is not checked
            }

            // Recursively check child nodes
            foreach (TreeNode childNode in node.Nodes)
            {
                if (!FindNodeUnmarked(childNode))
                {
                    return false; // Node has at least one unchecked child
                }
            }

            return true; // All child nodes are checked
        }

        /// <summary>
        /// Creating the Json to export
        /// </summary>
        private EntityStructure ConvertTreeviewChoicesToJson(TreeViewFast tvw, int entKey, string entityId, string userName, int UserId)
        {
            // The entity entry always starts with ischecked false. Only datasource and table
            // entries carry the user's choices.
            EntityStructure entityStructure = new EntityStructure
            {
                entity_key = entKey,
                entity_id = entityId,
                user_name = userName,
                user_key = UserId,
                ischecked = false
            };

            foreach (TreeNode node in tvw.Nodes)
            {
                int dsKey;

                // Nodes in tvw.Nodes are roots, so this test holds for every node visited. Node
                // Names must be integer keys, or int.Parse throws.
                if (node.Level == 0)
                {
                    dsKey = int.Parse(node.Name);
                    DatasourceStructure ds = new DatasourceStructure
                    {
                        datasource_key = dsKey,
                        ischecked = node.Checked
                    };

                    // Tables are written only for checked datasources, each with its own checked
                    // flag and type Table. An unchecked datasource is still written, but without
                    // table entries. Only one level of children is read. Example: checked
                    // datasource 3 with table 10 checked and table 11 unchecked yields two
                    // entries, 10 true and 11 false.
                    if (ds.ischecked && node.Nodes.Count > 0)
                    {
                        foreach (TreeNode child in node.Nodes)
                        {
                            int objKey = int.Parse(child.Name);
                            ObjectStructure os = new ObjectStructure
                            {
                                object_id = objKey,
                                object_type = DSObjectType.Table,
                                ischecked = child.Checked
                            };

                            ds.ObjectStructures.Add(os);
                        }
                    }

                    entityStructure.DatasourceStructures.Add(ds);

                }

            }

            return entityStructure;

        }

        /// <summary>
        /// Cloning source tables to mark the entities to be exported
        /// </summary>
        private TreeViewFast CloneTreeView(TreeViewFast original)
        {
            // The copy sits at the original's position, widened by TQuery's width plus 10 pixels,
            // with checkboxes turned on.
            TreeViewFast cloneTreeView = new TreeViewFast
            {
                Location = new Point(original.Location.X, original.Location.Y),
                Height = original.Height,
                Width = original.Width + TQuery.Width + 10,
                CheckBoxes = true
            };

            TreeViewFast treeView = cloneTreeView;
            // AfterCheck is wired here, so every tree this method builds gets the parent and child
            // syncing of clonedTreeView_AfterCheck.
            treeView.AfterCheck += new TreeViewEventHandler(this.clonedTreeView_AfterCheck);

            try
            {
                foreach (TreeNode originalNode in original.Nodes)
                {
                    // Only each root's Text and Name are copied; the original's child nodes are
                    // not. Tables are added by AddTablesToDSinDW, which gets the datasource key
                    // from the node Name and the new tree as an object passed by reference.
                    TreeNode clonedNode = new TreeNode(originalNode.Text)
                    {
                        Name = originalNode.Name
                    };

                    treeView.Nodes.Add(clonedNode);

                    clonedNode.Nodes.Clear();

                    object treeViewObject = treeView;
                    AddTablesToDSinDW(clonedNode.Name.ToString(), ref treeViewObject, false);
                }
            }
            catch (Exception er)
            {
                // Rethrown to StartCloneTreeView, which passes it on to the export menu handler
                // for logging.
                throw er;
            }

            return cloneTreeView;
        }
        #endregion

        #region Import Structure
        /// <summary>
        /// Import structure form
        /// </summary>
        private void importStructureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same confirm-and-save guard as the export menu: without confirmation, or while still
            // in Edition after saving, the import dialog is not opened.
            if (Editmode == Edition || StatementModify)
            {
                if (MessageBox.Show("Confirm changes and open Import Structure Form?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == Edition) return;
                }
                else
                    return;
            }

            // Work happens only when the import dialog returns OK. Any other result leaves the
            // data as it was.
            GALVAZA.Mains.DSImport dSImport = new GALVAZA.Mains.DSImport();
            if (dSImport.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // TryParse leaves entityKey at 0 when vEntity_Key is not numeric, and the
                    // update then targets entity key 0.
                    int.TryParse(Default.vEntity_Key, out int entityKey);
                    // Sets UpdatedAt on the entity's statements that are enabled, have TagIn 1 and
                    // VersionSequential 0. The remaining arguments pass straight to
                    // ExecuteNonQuery.
                    MainConnector.MetaDataSystem.ExecuteNonQuery(@"UPDATE [Statement] SET [UpdatedAt] = GETDATE() 
                                                    WHERE Entity_Key = " + entityKey + @" AND 
                                                    Enabled = 1 AND 
                                                    TagIn = 1 AND 
                                                    [VersionSequential] = 0", 0, true, true);
                    //Reload metadata
                    DSMetaData.Load(true, 0, "", false);
                    // Metadata is reloaded before DSMain_Load runs again, so the form rebuilds
                    // from the imported data. Exceptions are rethrown to the event's caller.
                    DSMain_Load(sender, e);
                }
                catch (Exception err)
                {
                    throw err;
                }
            }
        }
        #endregion

        /// <summary>
        /// Preview the created datawarehouse in the treenode
        /// </summary>
        private void previewDatawarehouseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The preview form gets the tvwDWTables control itself and is shown modeless.
            GALVAZA.Mains.DSPreviewDw previewDw = new GALVAZA.Mains.DSPreviewDw(tvwDWTables);
            previewDw.Show();
        }

        private void createViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddObject("view");
        }

        /// <summary>
        /// Converts the selected warehouse statement from table to view. The tree and dictionary
        /// change at once on the UI thread, while the SQL runs on a pool thread whose outcome is
        /// posted back through Invoke. The task is not awaited, so the handler returns before the
        /// SQL finishes.
        /// </summary>
        private async void changeToViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Also sets the statement's object type to View and marks it as being edited. stmId
            // stays 0 when the selected node is not at level 1.
            int stmId = GetStmIdFromDwNode(DSObjectType.View);

            try
            {
                ChangeObjectTypeStatement(DSObjectType.View, stmId);

                Task.Run(() =>
                {
                    try
                    {
                        string schema = string.IsNullOrEmpty(Default.dicStatement[stmId].TargetSchemaName)
                            ? DSDataWarehouse.DefaultSchemaName_Out
                            : Default.dicStatement[stmId].TargetSchemaName;

                        // The entity key and statement id in the suffix give each statement's
                        // backup a name of its own, even when statement names repeat.
                        string versionSuffix = Default.dicStatement[stmId].vStatement_Entity_Key.ToString() + "_" + stmId.ToString();
                        string tableName = "[" + schema + "].[" + DSToolkitBase.DSUnBracket(Default.dicStatement[stmId].vStatement_Name_Statement) + "]";
                        // Example: schema "stg", statement "Sales", entity key 5 and stmId 42 give
                        // [stg].[Sales] and backup [stg].[Sales_5_42_bkp]. An empty
                        // TargetSchemaName falls back to DSDataWarehouse.DefaultSchemaName_Out.
                        string tableBackupName = "[" + schema + "].[" + DSToolkitBase.DSUnBracket(Default.dicStatement[stmId].vStatement_Name_Statement) + "_" + versionSuffix + "_bkp]";

                        // Escape single quotes in identifiers for use within N'' SQL literals
                        string tableNameEsc = tableName.Replace("'", "''");
                        string tableBackupNameEsc = tableBackupName.Replace("'", "''");

                        // If the table exists, any earlier backup is dropped, the table's rows are
                        // copied into a new backup, and the table is dropped. This script does not
                        // create the view itself.
                        bool success = MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                            @"
								-- Change table to view script for statementId " + stmId + @"
								DECLARE @SQL NVARCHAR(MAX);
								IF OBJECT_ID('" + tableNameEsc + @"', 'U') IS NOT NULL
								BEGIN
									IF OBJECT_ID('" + tableBackupNameEsc + @"', 'U') IS NOT NULL
										DROP TABLE IF EXISTS " + tableBackupName + @";

									SELECT TOP 0 * INTO " + tableBackupName + " FROM " + tableName + @";

									INSERT INTO " + tableBackupName + @" SELECT * FROM " + tableName + @";

									DROP TABLE IF EXISTS " + tableName + @";
								END",
                            MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.NewInstance_On, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_On);

                        // The follow-up goes through Invoke because this code runs off the UI
                        // thread. Saving and structural processing run only after the SQL reported
                        // success.
                        if (success)
                        {
                            this.Invoke((MethodInvoker)async delegate
                            {
                                await bSaveAllAsync();
                                ProcessStructuralModifications(false);
                                Default.DSUtilLog(string.Format("Change Table to View: StatementID {0} - {1}", stmId, tableName), "",
                                    DSConstantArea.ETLExecutableName, 1, true, ds.tools.lib.DSLog.bDebug_on);
                            });
                        }
                        else
                        {
                            // A false result becomes an exception, so the single catch below
                            // handles both kinds of failure.
                            throw new Exception(string.Format("Change Table to View failed: StatementID {0} - {1}", stmId, tableName));
                        }
                    }
                    catch (Exception err)
                    {
                        // The rollback switches the node back to the Table icon through the UI
                        // thread and saves it again. ChangeObjectTypeStatement works on the
                        // current selection, so this relies on that statement still being
                        // selected.
                        this.Invoke((MethodInvoker)delegate { ChangeObjectTypeStatement(DSObjectType.Table, stmId); });

                        Default.DSUtilLog(string.Format("DS Error [5390,{0}] Error in chnge to view.",
                                                            DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName,
                                                            1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
                    }
                });
            }
            catch (Exception err)
            {
                // Catches failures raised before the task starts, such as in
                // ChangeObjectTypeStatement. Failures inside the task are handled by its own
                // catch.
                ChangeObjectTypeStatement(DSObjectType.Table, stmId);

                Default.DSUtilLog(string.Format("DS Error [5390,{0}] Error in chnge to view.",
                                                            DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName,
                                                            1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Reverses the view change: after the node is switched, the view is dropped and the backup
        /// table is renamed back to the statement name.
        /// </summary>
        private async void changeToTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int stmId = GetStmIdFromDwNode(DSObjectType.Table);

            try
            {
                ChangeObjectTypeStatement(DSObjectType.Table, stmId);

                Task.Run(() =>
                {
                    try
                    {
                        string schema = string.IsNullOrEmpty(Default.dicStatement[stmId].TargetSchemaName)
                            ? DSDataWarehouse.DefaultSchemaName_Out
                            : Default.dicStatement[stmId].TargetSchemaName;

                        string versionSuffix = Default.dicStatement[stmId].vStatement_Entity_Key.ToString() + "_" + stmId.ToString();
                        string newTableName = "[" + schema + "].[" + DSToolkitBase.DSUnBracket(Default.dicStatement[stmId].vStatement_Name_Statement) + "]";
                        string tableBackupName = "[" + schema + "].[" + DSToolkitBase.DSUnBracket(Default.dicStatement[stmId].vStatement_Name_Statement) + "_" + versionSuffix + "_bkp]";
                        // The rename target is the bare statement name because sp_rename takes a
                        // one-part new name and keeps the schema. Example: [stg].[Sales_5_42_bkp]
                        // becomes [stg].[Sales].
                        string tableBackupNameRaw = DSToolkitBase.DSUnBracket(Default.dicStatement[stmId].vStatement_Name_Statement);

                        // Escape single quotes in identifiers for use within N'' SQL literals
                        string newTableNameEsc = newTableName.Replace("'", "''");
                        string tableBackupNameEsc = tableBackupName.Replace("'", "''");
                        string tableBackupNameRawEsc = tableBackupNameRaw.Replace("'", "''");

                        // The view is dropped only if it exists, and the rename runs only when a
                        // backup exists. Without a backup, this script restores no table.
                        bool success = MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                            @"
								-- Change view to table script for statementId " + stmId + @"
								IF OBJECT_ID('" + newTableNameEsc + @"', 'V') IS NOT NULL
									DROP VIEW IF EXISTS " + newTableName + @";

								IF OBJECT_ID('" + tableBackupNameEsc + @"', 'U') IS NOT NULL
									EXEC sp_rename '" + tableBackupNameEsc + @"', '" + tableBackupNameRawEsc + @"';
								",
                            MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.NewInstance_On, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_On);

                        if (success)
                        {
                            this.Invoke((MethodInvoker)async delegate
                            {
                                await bSaveAllAsync();
                                ProcessStructuralModifications(false);
                                Default.DSUtilLog(string.Format("Change View to Table: StatementID {0} - {1}", stmId, newTableName), "",
                                    DSConstantArea.ETLExecutableName, 1, true, ds.tools.lib.DSLog.bDebug_on);
                            });
                        }
                        else
                        {
                            throw new Exception(string.Format("Change View to Table failed: StatementID {0} - {1}", stmId, newTableName));
                        }
                    }
                    catch (Exception err)
                    {
                        // The rollback sets the node back to the View icon. As in the view
                        // handler, it relies on the statement still being selected.
                        this.Invoke((MethodInvoker)delegate { ChangeObjectTypeStatement(DSObjectType.View, stmId); });

                        Default.DSUtilLog(string.Format("DS Error [5391,{0}] Error in change to table.",
                                                            DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName,
                                                            1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
                    }
                });
            }
            catch (Exception err)
            {
                ChangeObjectTypeStatement(DSObjectType.View, stmId);

                Default.DSUtilLog(string.Format("DS Error [5399,{0}] Error in change to table.",
                                                            DSToolkitBase.LineNumber()), Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName,
                                                            1, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Starts a verify-structure run for one statement. The current instance is trimmed, a new
        /// master instance is created, and DSSocket.StartProtocol receives its key, the object type
        /// as an int, "-vs" with the statement id and "-e" with the current entity id. For stmId 42
        /// the optional command line is "-vs 42".
        /// </summary>
        public static void CallVerifyStructure(int stmId, int objType)
        {
            DSInstanceControl.NewInstance(true).Trim();
            long masterInstancePK = DSInstanceControl.CreateInstance(true);
            string txt_OptionalComandLine = string.Format("-vs {0}", stmId);
            DSSocket.StartProtocol(masterInstancePK, true, 1, 0, 8, 0, (int)objType, 0, DSUtil.MasterDevicePK, "", txt_OptionalComandLine, "-e " + Default.vEntity_EntityID, "");
        }

        /// <summary>
        /// Retrieves statement id from data warehouse node in tree.
        /// Creates a variable for the node to change to view/table
        /// </summary>
        private int GetStmIdFromDwNode(DSObjectType objType)
        {
            int stmId = 0;

            // Needs a selected node; at level 1 its Name is the statement key. The new type is
            // written to the dictionary here, so it is already set when ChangeObjectTypeStatement
            // calls SaveInMemory.
            if (tvwDWTables.SelectedNode.Level == 1)
            {
                stmId = int.Parse(tvwDWTables.SelectedNode.Name);


                Default.dicStatement[stmId].vStatement_ObjectType = (int)objType;
                Default.dicStatement[stmId].Work_UI_IsEditing = true;
            }

            return stmId;
        }

        /// <summary>
        /// Change the node image, name, and statement object type
        /// </summary>
        private void ChangeObjectTypeStatement(DSObjectType objType, int stmId)
        {
            // Needs a selected node with a parent. The clone, which also carries any child nodes,
            // is appended to the parent and then placed by the sort.
            int imageCode = GetStatementIcon(objType);
            // The clone keeps the node's Name and Text. It is removed by key and re-added under
            // its own parent node, so it stays under the same datasource.
            TreeNode parentNode = tvwDWTables.SelectedNode.Parent;
            TreeNode selNode = tvwDWTables.SelectedNode.Clone() as TreeNode;
            selNode.ImageIndex = imageCode;
            selNode.SelectedImageIndex = imageCode;

            //Remove respective node and add newly clonded node
            parentNode.Nodes.RemoveByKey(stmId.ToString());
            parentNode.Nodes.Add(selNode);

            //sort nodes alphabetically
            SortChildNodesAlphabetically(parentNode);

            selNode.EnsureVisible();
            // Reselecting by key finds the clone wherever sorting put it. SaveInMemory and
            // Edit_display then work on that new selection.
            tvwDWTables.SelectedNode = parentNode.Nodes[stmId.ToString()];

            SaveInMemory(stmId);
            Edit_display();
        }

        /// <summary>
        /// Retrieve image code from statement type
        /// </summary>
        public static int GetStatementIcon(DSObjectType objType)
        {
            // Table, and any type without its own icon, maps to image index 1. Only View and
            // TSQLScript have their own icons.
            int statementIcon = 0;

            switch (objType)
            {
                case DSObjectType.Table:
                    statementIcon = 1; break;
                case DSObjectType.View:
                    statementIcon = DSMain.Iconcode_DS_View; break;
                case DSObjectType.TSQLScript:
                    statementIcon = DSMain.IconCode_TSQLScript; break;
                default:
                    statementIcon = 1; break;
            }

            return statementIcon;
        }

        /// <summary>
        /// Retrieve statement icon by the image code
        /// </summary>
        public static string GetStatementNameByIcon(int iconCode)
        {
            // Inverse of GetStatementIcon: an unknown image code reads as "Table". The case labels
            // compile only because both icon fields are constants.
            string objTypeName = string.Empty;

            switch (iconCode)
            {
                case 1:
                    objTypeName = "Table"; break;
                case DSMain.Iconcode_DS_View:
                    objTypeName = "View"; break;
                case DSMain.IconCode_TSQLScript:
                    objTypeName = "T-SQL script"; break;
                default:
                    objTypeName = "Table"; break;
            }

            return objTypeName;
        }

        /// <summary>
        /// Retrieve statement object type by import type
        /// </summary>
        public static DSObjectType GetStatementObjectType(int dsType)
        {
            // Only View and TSQLScript are kept. Every other value, listed or not, becomes Table;
            // for example, a Python or PowerBI value returns Table.
            var objType = DSObjectType.Table;

            switch ((DSObjectType)dsType)
            {
                case DSObjectType.View:
                    objType = DSObjectType.View; break;
                case DSObjectType.TSQLScript:
                    objType = DSObjectType.TSQLScript; break;
                case DSObjectType.Script:
                    break;
                case DSObjectType.CommandLine:
                    break;
                case DSObjectType.Export2CSV:
                    break;
                case DSObjectType.Tableau:
                    break;
                case DSObjectType.PowerBI:
                    break;
                case DSObjectType.Label:
                    break;
                case DSObjectType.Table:
                    break;
                case DSObjectType.Python:
                    break;
                default:
                    objType = DSObjectType.Table; break;
            }

            return objType;
        }
    }
}
