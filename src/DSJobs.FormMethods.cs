/*
 * Event handlers and helpers of the job form. They keep a job's steps in step with both the step
 * tree and the per-job parallel string arrays (keys, names, parameters, lines, check states and
 * timeouts), plus the default arrays every job starts from. A step key is a three-digit type
 * prefix, the panel's step type plus 100, followed by a numeric ID. The tag helpers split keys in
 * this format to decide which buttons apply to a node. Moving, checking and adding steps edits the
 * arrays through lreferencetems, which maps a tree position to an array slot, and then calls
 * Save_pending to mark the job unsaved; Save_Job runs before actions that read the saved job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;

using EvveRo.CustomControls;
using Microsoft.Data.SqlClient;
using System.Diagnostics;
using EvveRo.RENBELIX.DatabaseObjects;

using Config = EvveRo.RENBELIX.DatabaseObjects.MainConnector;



namespace EvveRo
{
    public partial class DSJobs : Form
    {
		#region Form methods and declaration

        /// <summary>
        /// Turns a panel step type into the three-digit key prefix: "4" becomes "104", and an empty
        /// input gives "101". A non-numeric input makes int.Parse throw.
        /// </summary>
        private string FunctionObjectType(string ObjectType)
        {
            // Adding 100 keeps every single-digit type at three characters, the width
            // TagObjectKeytoType cuts off.
            if (!string.IsNullOrEmpty(ObjectType))
                ObjectType = (int.Parse(ObjectType) + 100).ToString().Trim();
            else
                ObjectType = 101.ToString().Trim();
            return ObjectType;
        }

        /// <summary>
        /// Reverses FunctionObjectType on a parsed prefix: 104 gives 4 and 0 gives 1. Values from 1
        /// to 100, and negatives, come back unchanged.
        /// </summary>
        private static int FunctionObjTypeUnF(int ObjectType)
        {
            if (ObjectType > 100)
                ObjectType -= 100;
            else if (ObjectType == 0)
                ObjectType = 1;
            return ObjectType;
        }

        /// <summary>
        /// Returns the three-character type prefix of a step key, so "1043" gives "104".
        /// </summary>
        private static string TagObjectKeytoType(string TagFull)
        {
            // The prefix width is the length of "100", which is 3.
            int prefixLength = 100.ToString().Length;
            // A null, empty or too-short key falls back to "101", so the caller reads type 1
            // instead of failing in Substring.
            if (string.IsNullOrEmpty(TagFull) || TagFull.Length < prefixLength)
                TagFull = 101.ToString();
            return TagFull.Substring(0, prefixLength);
        }

        /// <summary>
        /// Full decode of a key to its step type: "1043" gives "104", then 104, then 4. int.Parse
        /// throws if the first three characters are not digits.
        /// </summary>
        private static int ObjectKeytoType(string TagFull)
        {
            return FunctionObjTypeUnF(int.Parse(TagObjectKeytoType(TagFull)));
        }

        /// <summary>
        /// Returns the ID part after the three-character prefix, so "10412" gives "12".
        /// </summary>
        private static string TagObjectKeytoID(string TagFull)
        {
            // With an empty key, the three-character fallback leaves an empty ID. A non-empty key
            // shorter than three characters makes Substring throw.
            if (string.IsNullOrEmpty(TagFull))
                TagFull = 200.ToString();
            return TagFull.Substring(100.ToString().Length);
        }

        /// <summary>
        /// Returns only the first character of the key, which is the hundreds digit of the prefix.
        /// Throws on an empty string.
        /// </summary>
        private string TagObjectType(string TagFull)
        {
            return TagFull.Substring(0, 1);
        }

        /// <summary>
        /// Moves the selected step one place down. The tree is rebuilt with a clone because a
        /// TreeNode cannot sit in the collection twice.
        /// </summary>
        private void bDownArrow_Click(object sender, EventArgs e)
        {
            if (CtrlTVNodes.SelectedNode == null) return;
            // The clone carries the Tag (the step key), which RefreshStepsAfterMove uses to find
            // the step's array slot.
            TreeNode movedNode = CtrlTVNodes.SelectedNode.Clone() as TreeNode;
            int index = CtrlTVNodes.SelectedNode.Index;
            CtrlTVNodes.BeginUpdate();
            // The clone goes in two places ahead, because the original still holds its slot. With
            // A,B,C and A selected (index 0), inserting at 2 gives A,B,A',C.
            CtrlTVNodes.Nodes.Insert(index + 2, movedNode);
            // Removing the original at its old index completes the swap: A,B,A',C becomes B,A',C.
            CtrlTVNodes.Nodes.RemoveAt(index);
            CtrlTVNodes.EndUpdate();
            CtrlTVNodes.SelectedNode = movedNode;
            CtrlTVNodes.Select();
            RefreshStepsAfterMove();
            Save_pending();
        }

        /// <summary>
        /// Moves the selected step one place up, with the same clone-then-remove swap as
        /// bDownArrow_Click.
        /// </summary>
        private void bUpArrow_Click(object sender, EventArgs e)
        {
            if (CtrlTVNodes.SelectedNode == null) return;
            TreeNode movedNode = CtrlTVNodes.SelectedNode.Clone() as TreeNode;
            int index = CtrlTVNodes.SelectedNode.Index;
            CtrlTVNodes.BeginUpdate();
            // With A,B,C and B selected (index 1), the clone goes to 0, giving B',A,B,C. The
            // original has shifted to index + 1, so that slot is removed, leaving B',A,C.
            CtrlTVNodes.Nodes.Insert(index - 1, movedNode);
            CtrlTVNodes.Nodes.RemoveAt(index + 1);
            CtrlTVNodes.EndUpdate();
            CtrlTVNodes.SelectedNode = movedNode;
            CtrlTVNodes.Select();
            RefreshStepsAfterMove();
            Save_pending();
        }

        /// <summary>
        /// Re-syncs the current job's arrays with the tree order after a move. lreferencetems maps
        /// tree position to key slot, and the line array maps key slot back to tree position.
        /// </summary>
        private void RefreshStepsAfterMove()
        {
            // Every node is matched by its Tag against the key array of the job selected in
            // BatchList, so the grid must have a current row.
            foreach (TreeNode node in CtrlTVNodes.Nodes)
            {
                string[] keyItems = (string[])lJobStep_KeyItem[BatchList.CurrentRow.Index];
                for (int keyIndex = 0; keyIndex < keyItems.Length; keyIndex++)
                {
                    // Only a node whose stored slot differs from the slot of its key is updated.
                    // Nodes that kept their place cause no rewrite.
                    if (keyItems[keyIndex] == node.Tag.ToString() && lreferencetems[node.Index].ToString().Trim() != keyIndex.ToString().Trim())
                    {
                        lreferencetems[node.Index] = keyIndex;
                        string[] lines = (string[])lJobStep_Line[BatchList.CurrentRow.Index];
                        // Inverts the whole mapping each time one entry changes, so the last
                        // rewrite uses the final map. With keys K0,K1,K2 and tree order K1,K0,K2,
                        // lreferencetems becomes 1,0,2 and lines becomes "1","0","2".
                        for (int position = 0; position < lreferencetems.Count; position++)
                            lines[int.Parse(lreferencetems[position].ToString())] = position.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Enables step actions by the type decoded from the selected node's key. Other handlers
        /// set the suppress flag to skip this while they change the tree.
        /// </summary>
        private void CtrlTVNodes_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_suppressCtrlTVNodesAfterSelect) return;
            int objectType = ObjectKeytoType(e.Node.Tag.ToString());
            // Type 8 is the step that Label_Click creates, which has nothing to run, so Run is
            // disabled for it.
            toolStripBRun.Enabled = CtrlBtRun.Enabled = objectType != 8;
            // Steps of type 1 and type 10 cannot be copied, deleted or configured. Type 1 nodes
            // are also the ones the root check box controls.
            bool canEdit = objectType != 1 && objectType != 10;
            CtrlBtCopy.Enabled = CtrlBtDel.Enabled = canEdit;
            toolStripConfigScript.Enabled = toolStripDelete.Enabled = canEdit;
            DisableRunForCloudRefresh(e.Node);
            if (Default.vEntity_License == 8)
                ControlUIBlockUse();
        }

        /// <summary>
        /// Writes a step's check state into the current job's check array through lreferencetems.
        /// </summary>
        private void CtrlTVNodes_AfterCheck(object sender, TreeViewEventArgs e)
        {
            int objectType = ObjectKeytoType(e.Node.Tag.ToString());
            // While the suppress flag is set, type 1 nodes skip both the save mark and the array
            // update. Other types always go through.
            if (objectType == 1 && _suppressCtrlTVNodesAfterCheck) return;
            Save_pending();
            if (objectType == 1)
            {
                // Unchecking the root would raise CtrlTVRoot_AfterCheck and cascade back into the
                // nodes, so that handler is muted around the change.
                _suppressCtrlTVRootAfterCheck = true;
                if (CtrlTVRoot.Nodes[0].Checked && !CtrlTVNodes.Nodes[e.Node.Index].Checked)
                    CtrlTVRoot.Nodes[0].Checked = false;
                _suppressCtrlTVRootAfterCheck = false;
                // Unchecking a type 1 step clears the job's "all tables" flag, so the job no
                // longer counts as refreshing all of them.
                if (!CtrlTVNodes.Nodes[e.Node.Index].Checked && vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString() != "0")
                    vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = 0;
                // While the root stays checked, the job's check array is first reset to a fresh
                // copy of the default check states. The join and split produce a new array, so the
                // defaults are not shared. The node's own state is written over it below.
                if (CtrlTVRoot.Nodes[0].Checked)
                {
                    List<string> defaultChecks = new List<string>(dftJobStep_FCheckd);
                    lJobStep_Checkd[BatchList.CurrentRow.Index] = string.Join(";", defaultChecks).Split(';');
                }
            }
            // Read after the possible reset above, so the write lands in the current array.
            string[] checkedSteps = (string[])lJobStep_Checkd[BatchList.CurrentRow.Index];
            // lreferencetems turns the node's tree position into its slot in the step arrays.
            int stepIndex = int.Parse(lreferencetems[e.Node.Index].ToString());
            string state = CtrlTVNodes.Nodes[e.Node.Index].Checked ? "1" : "0";
            if (checkedSteps[stepIndex] != state)
                checkedSteps[stepIndex] = state;
        }

        private void CtrlTVNodes_MouseUp(object sender, MouseEventArgs e)
        {
            lblState.Text = "";
            lblState.Visible = false;
        }

        /// <summary>
        /// Selecting the root leaves no single step in focus, so the step buttons are disabled.
        /// </summary>
        private void CtrlTVRoot_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_suppressCtrlTVRootAfterSelect) return;
            label34.Enabled = true;
            CtrlBtRun.Enabled = false;
            CtrlBtCopy.Enabled = false;
            CtrlBtDel.Enabled = false;
            DisableRunForCloudRefresh(e.Node);
            if (Default.vEntity_License == 8)
                ControlUIBlockUse();
        }

        /// <summary>
        /// Checking or unchecking the root sets the job's "all tables" flag and copies the new
        /// state to every type 1 and type 7 step.
        /// </summary>
        private void CtrlTVRoot_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Set by CtrlTVNodes_AfterCheck when it unchecks the root, so that change does not fan
            // out to the steps.
            if (_suppressCtrlTVRootAfterCheck) return;
            Save_pending();
            // The root node is selected first so the step buttons match it, the same as
            // CtrlTVRoot_AfterSelect.
            CtrlTVRoot.SelectedNode = CtrlTVRoot.Nodes[e.Node.Index];
            CtrlTVRoot.Select();
            try
            {
                // Changing node checks below must not re-run the step selection handler. The flag
                // is cleared again in finally even if a parse fails.
                _suppressCtrlTVNodesAfterSelect = true;
                vRefreshSchedule_Alltables[BatchList.CurrentRow.Index] = CtrlTVRoot.Nodes[e.Node.Index].Checked ? 1 : 0;
                for (int i = 0; i < CtrlTVNodes.Nodes.Count; i++)
                {
                    int nodeType = ObjectKeytoType(CtrlTVNodes.Nodes[i].Tag.ToString());
                    // Only types 1 and 7 follow the root. Other steps keep their own check state.
                    if (nodeType == 1 || nodeType == 7)
                    {
                        // Setting Checked raises CtrlTVNodes_AfterCheck for the node. The next
                        // line then writes the flag's "1" or "0" into the node's slot of the job's
                        // check array.
                        CtrlTVNodes.Nodes[i].Checked = CtrlTVRoot.Nodes[e.Node.Index].Checked;
                        ((string[])lJobStep_Checkd[BatchList.CurrentRow.Index])[int.Parse(lreferencetems[i].ToString())] = vRefreshSchedule_Alltables[BatchList.CurrentRow.Index].ToString();
                    }
                }
                // Errors here are only logged, and only in debug mode. The checks applied before
                // the failure stay applied.
                _suppressCtrlTVNodesAfterSelect = false;
            }
            catch (Exception ex)
            {
                if (DSLog.bDebug_on)
                    Default.DSDebugMode(ex.Message);
            }
            finally
            {
                _suppressCtrlTVNodesAfterSelect = false;
            }
        }

        /// <summary>
        /// Closes the step panel and re-enables the job toggle. pAddItens_VisibleChanged unlocks
        /// the job list when the panel hides.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            BatchEnabled.Enabled = true;
            pAddItens.Visible = false;
        }

        /// <summary>
        /// Gives 1 (new step) when both main inputs are blank, otherwise 2. bAddConfirm_Click
        /// treats 2 as editing the selected step when its type matches.
        /// </summary>
        private void SetScriptTypeFromInput()
        {
            if (tTableauDS.Text.Trim() + tProject_Name.Text.Trim() == "")
                iScriptType = 1;
            else
                iScriptType = 2;
        }

        /// <summary>
        /// Sets up the step panel for a Tableau extract refresh with four inputs. CtrlBtAddType 2
        /// makes the key prefix "102".
        /// </summary>
        private void Tableau_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Tableau Extract Refresh";
            SetScriptTypeFromInput();
            cTablename.Visible = false;
            lSubTitleScript.Text = "ETL+ will refresh your Tableau Extract's data." + DSConstantArea.gAppCstLineSkip + "Requirement: PelvoTor's cloud data warehousing." + DSConstantArea.gAppCstLineSkip + "Enter case-sensitive parameters correctly spelled.";
            lScriptName.Visible = true;
            lScriptProject.Text = "Project :";
            lScriptPProject.Text = "Project Tenant :";
            lScriptStart.Text = "Tableau Site  (optional):";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = true;
            tTableauDS.Visible = true;
            tProjectParent.Visible = true;
            // The panel type chosen here selects the parameter layout and the key prefix in
            // bAddConfirm_Click.
            CtrlBtAddType = 2;
            pAddItens.Visible = true;
            tProjectStart.Visible = true;
            tProject_Name.Visible = true;
            lScriptStart.Visible = true;
            TableauURL.Visible = AServer.Visible = true;
            toolTipBtn.SetToolTip(tTableauDS, "Ex.:" + Default.vEntity_Name_Entity.ToString() + "123");
            toolTipBtn.SetToolTip(tProject_Name, "Default = " + Default.vEntity_Name_Entity.ToString());
            toolTipBtn.SetToolTip(tProjectParent, "Default = NULL");
            toolTipBtn.SetToolTip(tProjectStart, "Default = " + Default.vEntity_Name_Entity.ToString());
        }

        /// <summary>
        /// Same panel and same type 2 as Tableau_Click; only the captions differ, marking project
        /// and parent project as optional.
        /// </summary>
        private void WTableau_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Tableau Cloud Extract Refresh";
            SetScriptTypeFromInput();
            cTablename.Visible = false;
            lSubTitleScript.Text = "ETL+ will refresh your Tableau Extract's data." + DSConstantArea.gAppCstLineSkip + "Requirement: PelvoTor's cloud data warehousing." + DSConstantArea.gAppCstLineSkip + "Enter case-sensitive parameters correctly spelled.";
            lScriptName.Visible = true;
            lScriptProject.Text = "Project  (optional):";
            lScriptPProject.Text = "Parent Project  (optional):";
            lScriptStart.Text = "Tableau Site  (optional):";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = true;
            tTableauDS.Visible = true;
            tProjectParent.Visible = true;
            CtrlBtAddType = 2;
            pAddItens.Visible = true;
            tProjectStart.Visible = true;
            tProject_Name.Visible = true;
            lScriptStart.Visible = true;
            TableauURL.Visible = AServer.Visible = true;
            toolTipBtn.SetToolTip(tTableauDS, "Ex.:" + Default.vEntity_Name_Entity.ToString() + "123");
            toolTipBtn.SetToolTip(tProject_Name, "Default = " + Default.vEntity_Name_Entity.ToString());
            toolTipBtn.SetToolTip(tProjectParent, "Default = NULL");
            toolTipBtn.SetToolTip(tProjectStart, "Default = " + Default.vEntity_Name_Entity.ToString());
        }

        /// <summary>
        /// Sets up a Label step with a name and a comment. Type 8 (prefix "108") is what
        /// CtrlTVNodes_AfterSelect keeps from being run.
        /// </summary>
        private void Label_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Label";
            SetScriptTypeFromInput();
            cTablename.Visible = false;
            lSubTitleScript.Text = "The ETL will only label the lines or block after this marker..";
            lScriptName.Visible = true;
            lScriptProject.Text = "Comment";
            lScriptPProject.Text = "";
            lScriptStart.Text = "";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = false;
            tTableauDS.Visible = true;
            tProjectParent.Visible = false;
            // Label uses the default parameter layout, so the hidden parent and start fields still
            // add their current text to the parameters.
            CtrlBtAddType = 8;
            pAddItens.Visible = true;
            tProjectStart.Visible = false;
            tProject_Name.Visible = true;
            lScriptStart.Visible = false;
            TableauURL.Visible = AServer.Visible = false;
            toolTipBtn.SetToolTip(tTableauDS, "Ex.:Sales");
            toolTipBtn.SetToolTip(tProject_Name, "This instruction block refers to sales.");
            toolTipBtn.SetToolTip(tProjectParent, "Default = NULL");
            toolTipBtn.SetToolTip(tProjectStart, "Default = " + Default.vEntity_Name_Entity.ToString());
        }

        /// <summary>
        /// Sets up a Power BI refresh with a semantic model and a workspace, saved as
        /// "model,workspace" under type 6.
        /// </summary>
        private void PowerBI_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Power BI Extract Refresh";
            SetScriptTypeFromInput();
            lSubTitleScript.Text = "ETL+ will refresh your Power BI Extract's data." + DSConstantArea.gAppCstLineSkip + "Requirement: PelvoTor's cloud data warehousing." + DSConstantArea.gAppCstLineSkip + "Enter case-sensitive parameters correctly spelled.";
            cTablename.Visible = tTableauDS.Visible = false;
            lScriptName.Visible = false;
            lScriptProject.Text = "Semantic Model Name:";
            tProject_Name.Visible = true;
            lScriptProject.Visible = true;
            lScriptPProject.Text = "Workspace Name:";
            tProjectParent.Visible = true;
            lScriptPProject.Visible = true;
            tProjectStart.Visible = false;
            lScriptStart.Visible = false;
            AServer.Visible = false;
            TableauURL.Visible = false;
            pAddItens.Visible = true;
            // For type 6, bAddConfirm_Click takes the step name from the semantic model field.
            CtrlBtAddType = 6;
            toolTipBtn.SetToolTip(tProject_Name, "Default = 999x9x99-9999-999x-9999-xx999x999x99");
            toolTipBtn.SetToolTip(tProjectParent, "Default = 999x9x99-9999-999x-9999-xx999x999x99");
        }

        /// <summary>
        /// Shows a Python step read-only. Every input is hidden, and bAddConfirm_Click only closes
        /// the panel for type 9.
        /// </summary>
        private void Python_Click(object sender, EventArgs e)
        {
            lTitleScript.Text = "Python Script";
            SetScriptTypeFromInput();
            // The subtitle shows the step's current project text, which is the only place a Python
            // step's content appears in this panel.
            lSubTitleScript.Text = DSConstantArea.gAppCstLineSkip + tProject_Name.Text + DSConstantArea.gAppCstLineSkip + "ETL+ executes your Python code." + DSConstantArea.gAppCstLineSkip + "Use ETL+Web to view/edit this object.";
            cTablename.Visible = tTableauDS.Visible = false;
            lScriptName.Visible = false;
            lScriptProject.Text = "Semantic Model Name:";
            tProject_Name.Visible = false;
            lScriptProject.Visible = false;
            lScriptPProject.Text = "Workspace Name:";
            tProjectParent.Visible = false;
            lScriptPProject.Visible = false;
            tProjectStart.Visible = false;
            lScriptStart.Visible = false;
            AServer.Visible = false;
            TableauURL.Visible = false;
            pAddItens.Visible = true;
            // Type 9 never reaches the save path in bAddConfirm_Click.
            CtrlBtAddType = 9;
            toolTipBtn.SetToolTip(tProject_Name, "Default = 999x9x99-9999-999x-9999-xx999x999x99");
            toolTipBtn.SetToolTip(tProjectParent, "Default = 999x9x99-9999-999x-9999-xx999x999x99");
        }

        /// <summary>
        /// Sets up a cloud script step with only a name. That one field becomes both name and
        /// parameters under type 3.
        /// </summary>
        private void Script_Click(object sender, EventArgs e)
        {
            cTablename.Visible = false;
            lTitleScript.Text = "Cloud Script";
            lSubTitleScript.Text = DSConstantArea.gAppCstLineSkip + "ETL+ will run the Cloud Script below." + DSConstantArea.gAppCstLineSkip + "Consult PelvoTor to discuss your cloud scripts needs.";
            SetScriptTypeFromInput();
            lScriptName.Visible = false;
            lScriptProject.Text = "Name:";
            lScriptPProject.Visible = false;
            tTableauDS.Visible = false;
            tProjectParent.Visible = false;
            lScriptProject.Visible = true;
            lScriptStart.Visible = false;
            tProjectStart.Visible = false;
            tProject_Name.Visible = true;
            TableauURL.Visible = AServer.Visible = false;
            toolTipBtn.SetToolTip(tProject_Name, "Ex.: <ProjectName>");
            // Type 3 maps to the "103" prefix.
            CtrlBtAddType = 3;
            pAddItens.Visible = true;
            pAddItens.Show();
        }

        /// <summary>
        /// Sets up a local command line step: alias, program, arguments and start folder, saved in
        /// the default four-field layout under type 4.
        /// </summary>
        private void Command_Line_Click(object sender, EventArgs e)
        {
            cTablename.Visible = false;
            lTitleScript.Text = "Command Line";
            lSubTitleScript.Text = DSConstantArea.gAppCstLineSkip + "ETL+ will run this Windows command line locally";
            SetScriptTypeFromInput();
            lScriptName.Visible = true;
            lScriptName.Text = "Alias:";
            lScriptProject.Visible = true;
            lScriptPProject.Visible = true;
            lScriptStart.Visible = true;
            tProjectParent.Visible = true;
            tProjectStart.Visible = true;
            tProject_Name.Visible = true;
            lScriptProject.Text = "Program/Script:";
            lScriptPProject.Text = "Arguments (optional):";
            lScriptStart.Text = "Start at (optional):";
            toolTipBtn.SetToolTip(tTableauDS, "Ex.: RunServerBackup");
            toolTipBtn.SetToolTip(tProject_Name, "Ex.: C:\\Program Files\\Backup.bat");
            toolTipBtn.SetToolTip(tProjectParent, "Ex.: \"FullBackup\" \"1\"");
            toolTipBtn.SetToolTip(tProjectStart, "Ex.: C:\\Program Files\\");
            tTableauDS.Visible = true;
            // With the alias first, a command line key is "104" plus an ID, and its parameters
            // read "alias,program,arguments,start".
            CtrlBtAddType = 4;
            pAddItens.Visible = true;
            TableauURL.Visible = AServer.Visible = false;
            pAddItens.Show();
        }

        /// <summary>
        /// Sets up a CSV download of a statement picked from the drop-down of default steps, type
        /// 5.
        /// </summary>
        private void ExportCSV_Click(object sender, EventArgs e)
        {
            cTablename.Visible = true;
            lTitleScript.Text = "Download to CSV";
            // Doubled backslashes in the joined working path collapse to single ones before the
            // path is shown.
            lSubTitleScript.Text = DSConstantArea.gAppCstLineSkip + "ETL+ will download the selected table into a table named " + cTablename.SelectedText + " into the ETL+ Working Files folder (by default, " + (Default.PathDirectoryWork + "\\DS_Downloads\\").Replace("\\\\", "\\") + ")";
            // For a new download the drop-down starts with no choice. bAddConfirm_Click only
            // copies key and name from it when an item is chosen.
            if (tTableauDS.Text.Trim() + tProject_Name.Text.Trim() == "")
            {
                iScriptType = 1;
                cTablename.SelectedIndex = -1;
            }
            else
                iScriptType = 2;
            lScriptName.Visible = true;
            lScriptName.Text = "Table Name:";
            lScriptProject.Visible = false;
            lScriptPProject.Visible = false;
            lScriptStart.Visible = false;
            tProjectParent.Visible = false;
            tProjectStart.Visible = false;
            tProject_Name.Visible = false;
            lScriptProject.Text = "Tabele name:";
            lScriptPProject.Text = "Arguments (optional):";
            lScriptStart.Text = "Start at (optional):";
            toolTipBtn.SetToolTip(tTableauDS, "Ex.: RunServerBackup");
            toolTipBtn.SetToolTip(tProject_Name, "Ex.: C:\\Program Files\\Backup.bat");
            toolTipBtn.SetToolTip(tProjectParent, "Ex.: \"FullBackup\" \"1\"");
            toolTipBtn.SetToolTip(tProjectStart, "Ex.: C:\\Program Files\\");
            tTableauDS.Visible = true;
            // Type 5 is saved as "key,name,," so it has the same four comma fields as the default
            // layout.
            CtrlBtAddType = 5;
            pAddItens.Visible = true;
            TableauURL.Visible = AServer.Visible = false;
            pAddItens.Show();
        }

        private void pCtrl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Moving over the root tree hides hover-only hints left by the step tree.
        /// </summary>
        private void CtrlTVRoot_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void DSMScheduler_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void CtrlTVNodes_MouseHover(object sender, EventArgs e)
        {
            lblState.Visible = true;
        }

        /// <summary>
        /// Hides every hover element: the job tooltip, the line panel, the state label and the tree
        /// tooltip panel.
        /// </summary>
        private void CtrlTVClear()
        {
            toolTipJobStatus.Hide(this);
            if (pCtrlTVLine.Visible)
                pCtrlTVLine.Visible = false;
            if (lblState.Visible)
                lblState.Visible = false;
            if (CtrlTVToolTips.Visible)
                CtrlTVToolTips.Visible = false;
            // toolTipBtn counts as shown only while its Tag is set, so it is hidden once and its
            // Tag cleared.
            if (toolTipBtn.Tag != null)
            {
                toolTipBtn.Hide(pback);
                toolTipBtn.Tag = null;
            }
        }

        private void CtrlTVNodes_MouseClick(object sender, MouseEventArgs e)
        {
            lblState.Text = "";
            if (lblState.Visible)
                lblState.Visible = false;
        }

        /// <summary>
        /// -1 marks no job row as loaded, as bAddConfirm_Click does before calling
        /// BatchList_changer to rebuild the step tree.
        /// </summary>
        private void BatchList_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            BtchCurrentRow = -1;
        }

        /// <summary>
        /// Leaves the panel that button2_Click_1 opens: job states are refreshed, the grid height
        /// of 406 comes back and the controls panel is enabled again.
        /// </summary>
        private void bBackWTS_Click(object sender, EventArgs e)
        {
            RefreshJobStatus();
            BatchList.Size = new Size(BatchList.Size.Width, 406);
            pCtrl.Enabled = true;
            pWts.Visible = false;
        }

        /// <summary>
        /// Opens pWts by shrinking the job grid to 300 pixels. The duplicate and shortcut buttons
        /// are hidden meanwhile.
        /// </summary>
        private void button2_Click_1(object sender, EventArgs e)
        {
            BatchList.Size = new Size(BatchList.Size.Width, 300);
            pWts.Visible = true;
            bDuplicata.Visible = false;
            bCreateShortcut.Visible = false;
        }

        /// <summary>
        /// Cancels the running process: it records the cancel in the UI and result message, then
        /// marks the queued commands of the run as cancelled.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            RefreshUIDisplay.DSTskEvCpLine = RefreshUIDisplay.DSTskEvCpLine + DSConstantArea.gAppCstLineSkip + "Canceling Process";
            RefreshControl.MergeMessageResult("Operation Cancelled By User!", false, "");
            // Access is released only while the ping timer is running.
            if (DSTimers.LoadCntrlPingTableClock.Enabled)
                RefreshControl.ReleaseAccess_Allowed(0, 0L, "");

            // The status numbers are formatted into the text (Status = 3 where Status < 2). Only
            // the run ID goes in as a parameter.
            string sql = string.Format("\r\n                      Update [zScriptCommand] \r\n                            SET [Status] = {0}  \r\n                                Where RefreshRunID = @RefreshRunID and \r\n-- ProcessRunID = {1} AND\r\n                                      Status < {2} ;", 3, DSInstanceControl.DSProcessRunID, 2);
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old },
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value = DSInstanceControl.DSProcessRunID }
            };
            // Runs through the metadata connection with its own timeout, logging and retry
            // settings.
            MainConnector.MetaDataSystem.ExecuteNonQuery(sql, MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, parameters, false);
        }

        /// <summary>
        /// Ends the loading state. When the form was started with a UI code argument, it minimizes
        /// and calls ETLExit with code 8 first.
        /// </summary>
        private void HideLoding()
        {
            // Any non-empty UI code takes the exit path.
            if (!string.IsNullOrEmpty(Default.ArgUICode))
            {
                WindowState = FormWindowState.Minimized;
                Default.ETLExit(0, 8);
            }
            this.BackgroundImage = null;
            tProcessing.Enabled = false;
            BatchEnabled.Visible = true;
        }

        /// <summary>
        /// Timer tick that closes the form when the taskbar mode becomes -1 and shows it again if
        /// it was hidden.
        /// </summary>
        private void tProcessing_Tick(object sender, EventArgs e)
        {
            // A StatementStatus of exactly 1 skips the tick.
            if (StatementStatus == 1) return;
            // In "load" mode with macro arguments, a lost metadata connection ends the program
            // with code 9.
            if (MainConnector.MetaDataSystem.ConnectionFailure && RefreshControl.MacroArgument.Count > 0 && Default.ArgUICode == "load")
                Default.ETLExit(0, 9);
            try
            {
                // Closing clears the saved form size, stops the notification timer and cancels
                // pending work first.
                if (Default.DSTskbrLGMode == -1)
                {
                    Default.DSFormSize = new Size(0, 0);
                    tNotificationandAccessControl.Stop();
                    _cts_Cancel();
                    Close();
                }
                else if (!this.Visible)
                    Show();
            }
            catch (Exception ex)
            {
                // The same error text goes to the debug log when debug is on. It also goes either
                // to the log file in command-line mode or to a message box.
                if (DSLog.bDebug_on)
                    Default.DSDebugMode("[DS ERROR: 7782] - " + ex.Message);
                if (DSConstantArea.ComandLineAtive)
                    Default.DSlogNow("[DS ERROR: 7782] - " + ex.Message, DSLog.bForceWriteLocalFile);
                else
                    MessageBox.Show("[DS ERROR: 7782] - " + ex.Message);
            }
        }

        private void panel3_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void pWts_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        /// <summary>
        /// These controls only mark the job as changed; the value is stored when the job is saved.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            Save_pending();
        }

        private void Create_Shortcut_Click(object sender, EventArgs e)
        {
            Save_pending();
        }

        /// <summary>
        /// Saves the step typed in the script panel. A new step is appended to the step lists of
        /// every job, checked only in the current one; an edited step keeps its key and takes the
        /// new name, parameters and timeout. Parameters keep the comma layout CtrlBtCopy_Click
        /// reads back.
        /// </summary>
        private void bAddConfirm_Click(object sender, EventArgs e)
        {
            // Every step array is indexed by the current job row, so without one there is nothing
            // to save.
            if (BatchList.CurrentRow == null) return;

            // Python steps are edited in ETL+Web; the panel only shows them.
            if (CtrlBtAddType == 9)
            {
                button2_Click(sender, e);
                return;
            }

            // Download to CSV takes key and name of the statement chosen in the drop-down.
            if (CtrlBtAddType == 5 && cTablename.SelectedIndex >= 0)
            {
                // The drop-down lists the default steps in order, so its index is the slot in the
                // default arrays.
                tTableauDS.Text = dftJobStep_KeyItem[cTablename.SelectedIndex];
                tProject_Name.Text = dftJobStep_Name_Item[cTablename.SelectedIndex];
            }

            string stepName;
            string stepParameters;
            // Builds the step's name and parameter text from the panel type. For example, Tableau
            // with "Sales", "Proj", empty and "Site" gives name "Sales" and parameters
            // "Sales,Proj,,Site".
            switch (CtrlBtAddType)
            {
                case 3: // Cloud Script
                    stepName = tProject_Name.Text.Trim();
                    stepParameters = tProject_Name.Text.Trim();
                    break;
                case 5: // Download to CSV
                    stepName = tProject_Name.Text.Trim();
                    // Empty third and fourth fields keep four comma fields, the same as the
                    // default layout.
                    stepParameters = $"{tTableauDS.Text.Trim()},{tProject_Name.Text.Trim()},,";
                    break;
                case 6: // Power BI
                    stepName = tProject_Name.Text.Trim();
                    stepParameters = $"{tProject_Name.Text.Trim()},{tProjectParent.Text.Trim()}";
                    break;
                default: // Tableau, Command Line, Label
                    stepName = tTableauDS.Text.Trim();
                    // Empty inputs still add their commas, so each field stays at a fixed
                    // position.
                    stepParameters = $"{tTableauDS.Text.Trim()},{tProject_Name.Text.Trim()},{tProjectParent.Text.Trim()},{tProjectStart.Text.Trim()}";
                    break;
            }

            if (string.IsNullOrEmpty(stepName))
            {
                MessageBox.Show("Please fill in the step name.", Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return;
            }

            // ';' separates the list entries, so it is escaped as in the step names.
            stepName = stepName.Replace(";", "&#59");
            stepParameters = stepParameters.Replace(";", "&#59");
            // A timeout is kept only with wait-for-completion checked and a value typed; otherwise
            // it is "0".
            string timeout = chkWaitCompletion.Checked && !string.IsNullOrEmpty(tTimeout.Text.Trim()) ? tTimeout.Text.Trim() : "0";
            // The panel type becomes the key prefix, e.g. 4 gives "104".
            string stepType = FunctionObjectType(CtrlBtAddType.ToString());

            try
            {
                // Editing needs a selected node whose prefix matches the panel type. A mismatch or
                // no selection adds a new step instead.
                if (iScriptType == 2 && CtrlTVNodes.SelectedNode != null && TagObjectKeytoType(CtrlTVNodes.SelectedNode.Tag.ToString()) == stepType)
                {
                    // Edit: every job lists the step under the same key.
                    string tag = CtrlTVNodes.SelectedNode.Tag.ToString();
                    for (int job = 0; job < lJobStep_KeyItem.Count; job++)
                    {
                        // A job that does not list the key is skipped, so only jobs containing the
                        // step change.
                        int slot = Array.IndexOf((string[])lJobStep_KeyItem[job], tag);
                        if (slot < 0) continue;
                        ((string[])lJobStep_Name_Item[job])[slot] = stepName;
                        ((string[])lJobStep_Parameters[job])[slot] = stepParameters;
                        ((string[])lJobStep_TimeOut[job])[slot] = timeout;
                    }
                    // The default arrays are updated too, so jobs created later see the new
                    // values.
                    int dft = Array.IndexOf(dftJobStep_KeyItem, tag);
                    if (dft >= 0)
                    {
                        dftJobStep_Name_Item[dft] = stepName;
                        dftJobStep_Parameters[dft] = stepParameters;
                        dftJobStep_TimeOut[dft] = timeout;
                    }
                }
                else
                {
                    // New: the key is one above the highest key of this type.
                    int newKey = 1;
                    // Reads the IDs of every default key with the same prefix. Keys with a
                    // non-numeric ID are ignored.
                    foreach (string key in dftJobStep_KeyItem)
                    {
                        // newKey ends at the highest ID plus one in any order. For "1043" and
                        // "1041" under "104" it goes 1, then 4, and stays 4, giving "1044".
                        if (!string.IsNullOrEmpty(key) && TagObjectKeytoType(key) == stepType && int.TryParse(TagObjectKeytoID(key), out int id) && id >= newKey)
                            newKey = id + 1;
                    }
                    // The key is the prefix followed by the ID, which is the layout
                    // TagObjectKeytoType and TagObjectKeytoID split again.
                    string tag = stepType + newKey;
                    // An entity without tables or steps lists one blank entry: the first step takes its place.
                    bool blank = dftJobStep_KeyItem.Length == 1 && string.IsNullOrEmpty(dftJobStep_KeyItem[0]);

                    // Appends one entry to a copy of a list. In the blank case the list's contents
                    // are dropped, so the result holds only the new value.
                    string[] Append(string[] list, string value)
                    {
                        // The blank case is judged from the default keys alone and applies to
                        // every list, per-job ones included.
                        var items = new List<string>(blank ? new string[0] : list) { value };
                        return items.ToArray();
                    }

                    dftJobStep_Name_Item = Append(dftJobStep_Name_Item, stepName);
                    dftJobStep_KeyItem = Append(dftJobStep_KeyItem, tag);
                    dftJobStep_Type = Append(dftJobStep_Type, stepType);
                    dftJobStep_Parameters = Append(dftJobStep_Parameters, stepParameters);
                    // The new line number is one past the array length, or 1 when the blank entry
                    // is replaced.
                    dftJobStep_Line = Append(dftJobStep_Line, (blank ? 1 : dftJobStep_Line.Length + 1).ToString());
                    dftJobStep_Checkd = Append(dftJobStep_Checkd, "0");
                    dftJobStep_FCheckd = Append(dftJobStep_FCheckd, "0");
                    dftJobStep_TimeOut = Append(dftJobStep_TimeOut, timeout);
                    dftRefreshScheduleTable_LoadType = Append(dftRefreshScheduleTable_LoadType, "");
                    dftRefreshScheduleTable_DefaultRefresh = Append(dftRefreshScheduleTable_DefaultRefresh, "");

                    // Every job gets the step, so all per-job arrays keep the same length as the
                    // key array.
                    for (int job = 0; job < lJobStep_KeyItem.Count; job++)
                    {
                        string[] lines = (string[])lJobStep_Line[job];
                        lJobStep_Line[job] = Append(lines, (blank ? 1 : lines.Length + 1).ToString());
                        lJobStep_Name_Item[job] = Append((string[])lJobStep_Name_Item[job], stepName);
                        lJobStep_KeyItem[job] = Append((string[])lJobStep_KeyItem[job], tag);
                        lJobStep_Type[job] = Append((string[])lJobStep_Type[job], stepType);
                        lJobStep_Parameters[job] = Append((string[])lJobStep_Parameters[job], stepParameters);
                        lJobStep_TimeOut[job] = Append((string[])lJobStep_TimeOut[job], timeout);
                        // The new step is checked only in the job it was added from; other jobs
                        // list it unchecked.
                        lJobStep_Checkd[job] = Append((string[])lJobStep_Checkd[job], job == BatchList.CurrentRow.Index ? "1" : "0");
                        // These two lists can hold fewer jobs than the key list, so only existing
                        // entries are extended.
                        if (job < lRefreshScheduleTable_LoadType.Count)
                            lRefreshScheduleTable_LoadType[job] = Append((string[])lRefreshScheduleTable_LoadType[job], "");
                        if (job < vRefreshSchedule_DefaultRefresh.Count)
                            vRefreshSchedule_DefaultRefresh[job] = Append((string[])vRefreshSchedule_DefaultRefresh[job], "");
                    }
                }

                // Marking the job changed comes before the rebuild, which reads the lists.
                Save_pending();
                // The step tree of the current job is rebuilt from the lists.
                BtchCurrentRow = -1;
                // BatchList_changer reloads the tree for the current row. Then button2_Click
                // closes the panel and unlocks the job list.
                BatchList_changer(sender, e);
                button2_Click(sender, e);
            }
            catch (Exception ex) { EvveRo.Default.DSUtilLog("Fail when trying to save the job step [DS ERROR 005] - " + ex.Message, Default.GetExceptionInformation(ex), DSC.DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSC.DSConstantArea.ComandLineAtive, true); }
        }

        /// <summary>
        /// Creates the Windows shortcut of the current job in the working folder. The shortcut is
        /// built from the saved job, so pending edits are saved first.
        /// </summary>
        private void bCreatShot_Click(object sender, EventArgs e)
        {
            if (BatchList.CurrentRow == null) return;
            // A positive StatementStatus means unsaved changes.
            if (StatementStatus > 0) Save_Job(sender, e);

            // The shortcut is tied to the job key at the current row's index in the job key list.
            Default.DSCreateMShortcut(false, true, string.Empty, string.Empty, Default.vRefreshSchedule_Job_Key[BatchList.CurrentRow.Index].ToString());
            MessageBox.Show("Shortcut created in " + Default.PathDirectoryWork, Text.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Opens the job name cell for editing; BatchList_CellEndEdit keeps the new name.
        /// </summary>
        private void b_Rename_Click(object sender, EventArgs e)
        {
            if (BatchList.CurrentRow == null) return;
            BatchList.CurrentCell = BatchList["Batch_Name", BatchList.CurrentRow.Index];
            // BeginEdit(true) selects the whole name so typing replaces it.
            BatchList.BeginEdit(true);
        }

        private void BatchList_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // BatchList_changer copies a renamed job name back into the job list.
            BatchList_changer(sender, e);
        }

        private void BatchList_MouseMove(object sender, MouseEventArgs e)
        {
            // Rows past the end of the job key list, or jobs without a cached tooltip, hide the
            // tooltip. Job keys are parsed as integers to look up the tooltip dictionary.
            int row = BatchList.HitTest(e.X, e.Y).RowIndex;
            if (row < 0 || row >= Default.vRefreshSchedule_Job_Key.Count || !dicJobTooltip.TryGetValue(Int32.Parse(Default.vRefreshSchedule_Job_Key[row].ToString()), out string tip))
            {
                toolTipJobStatus.Hide(this);
                return;
            }
            // The tooltip is shown again only when the pointer reaches another row.
            if (toolTipJobStatus.Tag as int? == row) return;
            // The Tag remembers the row the tooltip is shown for, so the check above skips
            // repeated moves within one row.
            toolTipJobStatus.Tag = row;
            // The cursor is converted to form coordinates, and the tip is drawn 15 pixels right of
            // and below it.
            Point point = PointToClient(Cursor.Position);
            toolTipJobStatus.Show(tip, this, point.X + 15, point.Y + 15);
        }

        private void BatchList_MouseLeave(object sender, EventArgs e)
        {
            // Clearing the Tag lets the tooltip show again when the pointer comes back to the same
            // row.
            toolTipJobStatus.Tag = null;
            toolTipJobStatus.Hide(this);
        }

        /// <summary>
        /// Tooltip of a job row: status, schedule, last and next run and the executing device.
        /// </summary>
        private string MountToolTip(int index)
        {
            // A missing entry in any of the five lists makes the whole tooltip empty. The start
            // line has no caption.
            try
            {
                return "Status: " + vRefreshSchedule_StatusRunning[index].ToString().Trim() + DSConstantArea.gAppCstLineSkip +
                       vRefreshSchedule_StartAt[index].ToString().Trim() + DSConstantArea.gAppCstLineSkip +
                       "Last Run: " + vRefreshSchedule_LastRun[index].ToString().Trim() + DSConstantArea.gAppCstLineSkip +
                       "Next Run: " + vRefreshSchedule_NextRun[index].ToString().Trim() + DSConstantArea.gAppCstLineSkip +
                       "Device: " + vRefreshSchedule_DeviceName[index].ToString().Trim();
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// A step's tooltip lists its comma-separated parameters, one per line.
        /// </summary>
        private void GetToolTipTreeNode(TreeNode node, string parameters)
        {
            if (string.IsNullOrEmpty(parameters)) return;
            // '&#59' is turned back into ';', the text is split on commas and blank fields are
            // dropped. "Sales,Proj,,Site" shows as three lines. Empty parameters leave the tooltip
            // as it was.
            node.ToolTipText = string.Join(DSConstantArea.gAppCstLineSkip, Array.FindAll(parameters.Replace("&#59", ";").Split(','), p => !string.IsNullOrEmpty(p.Trim())));
        }

        private void CtrlTVNodes_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right click selects the node, so the step menu acts on it.
            if (e.Button == MouseButtons.Right)
                CtrlTVNodes.SelectedNode = e.Node;
        }

        private void bToTop_Click(object sender, EventArgs e)
        {
            // Moves the selected step to the top; a step already at the top is left as is.
            if (CtrlTVNodes.SelectedNode == null || CtrlTVNodes.SelectedNode.Index == 0) return;
            TreeNode movedNode = CtrlTVNodes.SelectedNode.Clone() as TreeNode;
            int index = CtrlTVNodes.SelectedNode.Index;
            CtrlTVNodes.BeginUpdate();
            // After inserting at 0 the original sits one index further down, so index + 1 is
            // removed.
            CtrlTVNodes.Nodes.Insert(0, movedNode);
            CtrlTVNodes.Nodes.RemoveAt(index + 1);
            CtrlTVNodes.EndUpdate();
            CtrlTVNodes.SelectedNode = movedNode;
            CtrlTVNodes.Select();
            RefreshStepsAfterMove();
            Save_pending();
        }

        private void bToDown_Click(object sender, EventArgs e)
        {
            // Moves the selected step to the bottom; the last step is left as is.
            if (CtrlTVNodes.SelectedNode == null || CtrlTVNodes.SelectedNode.Index == CtrlTVNodes.Nodes.Count - 1) return;
            TreeNode movedNode = CtrlTVNodes.SelectedNode.Clone() as TreeNode;
            int index = CtrlTVNodes.SelectedNode.Index;
            CtrlTVNodes.BeginUpdate();
            // Adding at the end leaves the original at its index, so that index is removed.
            CtrlTVNodes.Nodes.Add(movedNode);
            CtrlTVNodes.Nodes.RemoveAt(index);
            CtrlTVNodes.EndUpdate();
            CtrlTVNodes.SelectedNode = movedNode;
            CtrlTVNodes.Select();
            RefreshStepsAfterMove();
            Save_pending();
        }

        private void CtrlBtDeployTableau_Click(object sender, EventArgs e)
        {
            if (StatementStatus > 0) Save_Job(sender, e);
            RefreshControl.DeployScript();
        }

        private void bSearch_Click(object sender, EventArgs e)
        {
            // Toggles the search box and its icon. Clearing the text raises tSearch_TextChanged,
            // which runs the highlight with an empty search.
            tSearch.Visible = !tSearch.Visible;
            bSearch.Image = tSearch.Visible ? Properties.Resources.source_delete : Properties.Resources.misc_search;
            tSearch.Text = string.Empty;
            if (tSearch.Visible) tSearch.Focus();
        }

        private void tSearch_TextChanged(object sender, EventArgs e)
        {
            // The trimmed search text is matched against the first level of both trees.
            foreach (TreeNode node in CtrlTVRoot.Nodes)
                HighlightNode(CtrlTVRoot, node, tSearch.Text.Trim());
            foreach (TreeNode node in CtrlTVNodes.Nodes)
                HighlightNode(CtrlTVNodes, node, tSearch.Text.Trim());
        }

        private void bLog_Click(object sender, EventArgs e)
        {
            DSLogControl.ShowLogPreview();
        }

        private void bSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // Pending changes are saved before settings open; the jobs are reloaded after, as
                // settings can move jobs to other devices.
                if (StatementStatus > 0) Save_Job(sender, e);
                // Settings opens modally while this form is hidden, and it shows again when the
                // dialog closes.
                this.Hide();
                DSSettings form = new DSSettings();
                form.ShowDialog();
                this.Show();
                DSTimers.AsyncUICntrlUserWatchDog_SetArea(4);
                // bRefresh_Click reloads the jobs from storage after the dialog.
                bRefresh_Click(sender, e);
            }
            catch (Exception oEx)
            {
                MessageBox.Show("Error when openning Settings Form: " + oEx.Message);
                // The form may already be hidden when the error happens, so it is made visible
                // again.
                this.Visible = true;
            }
        }

        private void bhelp_Click(object sender, EventArgs e)
        {
            // Opens the user guide address as a process start target.
            Process oProcess = new Process();
            oProcess.StartInfo = new ProcessStartInfo(@"https://docs.vendor.example/wiki/etl-user-guide");
            oProcess.Start();
        }

        private void pAddItens_VisibleChanged(object sender, EventArgs e)
        {
            // The job list stays locked while a step is being edited.
            BatchList.Enabled = !pAddItens.Visible;
        }

        private void chkWaitCompletion_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking empties the timeout, which bAddConfirm_Click then stores as "0".
            tTimeout.Enabled = chkWaitCompletion.Checked;
            if (!chkWaitCompletion.Checked)
                tTimeout.Text = "";
        }

        private void tTimeout_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Minutes only: digits and control keys.
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar);
        }

        /// <summary>
        /// Like the other panels' MouseMove handlers, leaving the trees for this area hides their
        /// hover hints.
        /// </summary>
        private void panel4_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        private void pback_MouseMove(object sender, MouseEventArgs e)
        {
            CtrlTVClear();
        }

        #endregion

    }
}
