/*
 * Handles part of the main form's UI: the load-type radio button, the window layout on resize,
 * selection in the source and target tree views, and renaming a target table through a tree label
 * edit. When a node is selected in tvwDWTables, the handlers set Default._currentDataSourceKey,
 * move the selection in tvwSourceTables to match, load the statement into the editor through
 * TransferMemo2UI, and switch the menu items for that tree level. Several fields are shared across
 * these handlers: SelectedStatementID and LastSelectedStatementID (-1 means none), the
 * tvwDWTablesSelectRun gate, LlControl, and the Default.dicStatement and Default.dicDataSource
 * lookups. DSMain_Resize must size TQuery and the trees before it calls Loadtypebox_Resize,
 * because that method reads TQuery.Location and tvwDWTables.Size.Height.
 */
#pragma warning disable S101 // Types should be named in PascalCase
#pragma warning disable S104 // Files should not have too many lines of code
#pragma warning disable S1104 // Fields should not have public accessibility
#pragma warning disable S1066 // Mergeable "if" statements should be combined
#pragma warning disable S1118 // Utility classes should not have public constructors
#pragma warning disable S2178
#pragma warning disable S1172 // Unused method parameters should be removed
#pragma warning disable S1215 // 'GC.Collect' should not be called
#pragma warning disable S1226 // Method parameters, caught exceptions and foreach variables' initial values should not be ignored
#pragma warning disable S1643 // Strings should not be concatenated using '+' in a loop
#pragma warning disable S1854 // Unused assignments should be removed
#pragma warning disable S1199 // Nested blocks of code should not be used
#pragma warning disable S3236 // Caller information arguments should not be provided explicitly
#pragma warning disable S2953
#pragma warning disable S1450 // Private fields only used as local variables in methods should become local variables
#pragma warning disable S1135 // Track uses of "TODO" tags
#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high
#pragma warning disable S126 // "if/else if" chains should end with "else" clauses
#pragma warning disable S3442 // "abstract" classes should not have "public" constructors
#pragma warning disable S5785 // "Equals" overrides should be accompanied by "GetHashCode"
#pragma warning disable S3218 // Inner class members should not shadow outer class "static" or type members
#pragma warning disable S2342 // Enumeration types should comply with a naming convention
#pragma warning disable S6605 // Collection-specific "Exists" method should be used instead of the "Any" extension
#pragma warning disable S3011 // Make sure that this accessibility bypass is safe here
#pragma warning disable S2933 // Fields that are only assigned in the constructor should be "readonly"
#pragma warning disable S107 // Methods should not have too many parameters
#pragma warning disable S2251 // A "for" loop stop condition should test the direction of the loop
#pragma warning disable S108 // Nested blocks of code should not be left empty
#pragma warning disable S6602 // "Find" method should be used instead of the "FirstOrDefault" extension
#pragma warning disable S1125 // Boolean literals should not be redundant
#pragma warning disable S2589 // Boolean expressions should not be gratuitous
#pragma warning disable S2190 // Loops and recursions should not be infinite
#pragma warning disable S112 // General or reserved exceptions should never be thrown
#pragma warning disable S3010 // Static fields should not be updated in constructors
#pragma warning disable S2053 // Make sure the hashing algorithm used here is safe
#pragma warning disable S1226 // Method parameters, caught exceptions and foreach variables' initial values should not be ignored
#pragma warning disable S927 // Rename this parameter to match the event
#pragma warning disable S2330 // Arrays and IEnumerables should not be "ref" parameters
#pragma warning disable S3265 // Flags enumerations should explicitly initialize all their members
#pragma warning disable S2971 // "IEnumerable" LINQs should be simplified
#pragma warning disable S101 // Class names should comply with a naming convention
namespace EvveRo {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Collections.Concurrent;
    using System.ServiceProcess;
    using System.Management;
    using System.Security.AccessControl;

    using System.Data;

    using Microsoft.Data.SqlClient;

    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;

    using Microsoft.Win32;
    using System.Security.Principal;

    using ds.tools.lib;

    using EvveRo.RENBELIX;
    using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

    public partial class DSMain : Form {
        /// <summary>
        /// If the typed option text is new, it is added to the combo list first. The rest of the
        /// handler runs only in locked mode, when the lock can still be taken, and when SortMode is
        /// not 1. When rLTAPP becomes checked, the other three load-type buttons are cleared and
        /// LlControl is set to 4. The editor and the load-type controls are hidden, and the layout
        /// is redone.
        /// </summary>
        private void rLTAPP_CheckedChanged(System.Object sender, System.EventArgs e) {
            // IndexOf < 0 keeps the list free of duplicates. Empty text is never added.
            if (!string.IsNullOrEmpty(cOptionValue.Text) && cOptionValue.Items.IndexOf(cOptionValue.Text) < 0) {
                cOptionValue.Items.Add(cOptionValue.Text);
            }
            // User_Lock is called only while gAppFlagLockedmode is true. If it fails, the flag is
            // cleared and the display is refreshed. Later calls then stop at the next check.
            if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate)) {
                Default.gAppFlagLockedmode = false;
                this.Edit_display();
                return;
            }
            if (!Default.gAppFlagLockedmode) {
                return;
            }
            if (this.SortMode == 1) {
                return;
            }
            if (this.rLTAPP.Checked) {
                // Setting Checked to false on a radio button raises that button's own
                // CheckedChanged event.
                this.rLTRPC.Checked = false;
                this.rLTRWC.Checked = false;
                this.rLTUPD.Checked = false;
                // LlControl 4 matches no case in Loadtypebox_Resize. It therefore gets the default
                // layout: a panel 23 high, placed at iSize_Height - 95.
                this.LlControl = 4;
                // The last selected statement is recorded before EditStatementChecked and
                // Edit_display run.
                this.SetLastSelectedIndex();
                this.EditStatementChecked();
                this.Edit_display();
                // A chained assignment hides all seven controls in one statement.
                this.lLTHeader.Visible = this.lLTSort.Visible = this.cUpdatedate.Visible = this.PKRequired.Visible = this.tPK.Visible = this.tEditPK.Visible = this.pLTControls.Visible = false;
                // Size.Height - 12 is the same value DSMain_Resize computes as wY. The full resize
                // that follows then moves every other control.
                this.Loadtypebox_Resize(this.Size.Height - 12);
                this.DSMain_Resize(sender, e);
            }
        }

        /// <summary>
        /// Only in Editmode 0, and only while nothing is remembered yet (-1), the statement ID at
        /// tree level 1 of the selected target node is stored. A value already set is never
        /// replaced here.
        /// </summary>
        private void SetLastSelectedIndex() {
            if (this.Editmode == 0) {
                if (this.LastSelectedStatementID == -1 && this.tvwDWTables.SelectedNode != null) {
                    this.LastSelectedStatementID = this.GetStatementIDfromTvwDW(1);
                }
            }
        }

        /// <summary>
        /// Hides the inline name box when focus leaves it. Nothing is saved by this handler.
        /// </summary>
        private void teditname_Leave(System.Object sender, System.EventArgs e) {
            this.teditname.Visible = false;
        }

        /// <summary>
        /// Only the button that became checked writes the mode. Its partner's uncheck event then
        /// leaves QlStatementTypeMode as it is.
        /// </summary>
        private void QlStatementType_Table_CheckedChanged(System.Object sender, System.EventArgs e) {
            if (this.QlStatementType_Table.Checked) {
                this.QlStatementTypeMode = 0;
            }
        }

        /// <summary>
        /// Mode 1 pairs with QlStatementType_View, as mode 0 pairs with QlStatementType_Table.
        /// </summary>
        private void QlStatementType_View_CheckedChanged(System.Object sender, System.EventArgs e) {
            if (this.QlStatementType_View.Checked) {
                this.QlStatementTypeMode = 1;
            }
        }

        /// <summary>
        /// Lays out every control against wX and wY, which are the form size minus a 12 px margin.
        /// Most controls are placed from the right or bottom edge, so they follow the window when
        /// it grows.
        /// </summary>
        private void DSMain_Resize(System.Object sender, System.EventArgs e) {
            int iTreeViewDWMinWidthDef = 338;
            int rX = Location.X;
            int rY = Location.Y;
            int wX = Size.Width - 12;
            int wY = Size.Height - 12;
            // Layout is skipped when the form sits far off-screen at equal negative X and Y, as a
            // minimized form does.
            if (rY < -3000 && rX < -3000 && rY == rX) {
                return;
            }
            // panel1 is pinned 62 px above wY. Its width follows wX less IconCode_GooSht.
            panel1.Location = new Point(panel1.Location.X, wY - 62);

            panel1.Size = new Size(wX - this.IconCode_GooSht, panel1.Size.Height);
            pictureBox1.Size = new Size(wX - 5, pictureBox1.Size.Height);
            // bAbout and bInfo are placed again further down, relative to bBack. Their final
            // position comes from those later lines.
            bAbout.Location = new Point(wX - 415, wY - 53);
            bInfo.Location = new Point(wX - 308, wY - 53);
            Form_Close.Location = new Point(wX - 184, wY - 53);
            this.bSaveall.Location = new System.Drawing.Point(wX - 99, wY - 53);
            lResale.Location = new Point(lResale.Location.X, wY - 58);
            this.FootPanel.Location = new System.Drawing.Point(this.FootPanel.Location.X, wY - 58);
            this.FootPanel.Location = new System.Drawing.Point(this.FootPanel.Location.X, wY - 58);
            // TQuery's width is IconCode_SQLite percent of wX. Multiplying before dividing keeps
            // integer rounding small; for example, wX 1000 and a value of 40 give 400.
            this.TQuery.Size = new System.Drawing.Size(wX * this.IconCode_SQLite / 100, wY - 257);
            // Right-aligns TQuery so that its right edge is 12 px inside wX.
            this.TQuery.Location = new System.Drawing.Point(wX - (this.TQuery.Size.Width + 12), this.TQuery.Location.Y);
            // The source tree is half as wide as TQuery and wY - 156 high. Its button strip
            // follows its width and X.
            tvwSourceTables.Size = new System.Drawing.Size(this.TQuery.Size.Width / 2, wY + 104 - 260);
            pBtsDSource.Size = new System.Drawing.Size(tvwSourceTables.Size.Width - 1, pBtsDSource.Size.Height);
            this.pBtsDSource.Location = new System.Drawing.Point(tvwSourceTables.Location.X, pBtsDSource.Location.Y);
            // The target tree starts 8 px right of the source tree and fills the space up to 10 px
            // left of TQuery.
            tvwDWTables.Location = new System.Drawing.Point(tvwSourceTables.Size.Width + tvwSourceTables.Location.X + 8, tvwDWTables.Location.Y);
            tvwDWTables.Size = new System.Drawing.Size(TQuery.Location.X - tvwDWTables.Location.X - 10, tvwSourceTables.Size.Height);
            // If the target tree would be narrower than 338, it is widened to 338 and TQuery gives
            // up the difference. TQuery moves right by the same amount so its right edge stays
            // put. For example, a width of 300 gives preWidth 38: TQuery becomes 38 narrower and
            // moves 38 right.
            if (tvwDWTables.Size.Width < iTreeViewDWMinWidthDef) {
                int preWidth = iTreeViewDWMinWidthDef - tvwDWTables.Size.Width;
                tvwDWTables.Size = new System.Drawing.Size(iTreeViewDWMinWidthDef, tvwDWTables.Size.Height);
                TQuery.Size = new System.Drawing.Size(TQuery.Size.Width - preWidth, TQuery.Size.Height);
                TQuery.Location = new System.Drawing.Point(TQuery.Location.X + preWidth, TQuery.Location.Y);
            }

            // These labels and panels follow TQuery's final X, so they are placed after the
            // minimum-width adjustment.
            label1.Location = new System.Drawing.Point(TQuery.Location.X - 3, label1.Location.Y);
            lSchemaname.Location = new System.Drawing.Point(TQuery.Location.X - 3 + 145, lSchemaname.Location.Y);
            // pLtype's width is set before Loadtypebox_Resize because that method reads
            // pLtype.Size.Width. Its Y is then replaced according to LlControl.
            pLtype.Location = new System.Drawing.Point(TQuery.Location.X, wY - 170);
            pLtype.Size = new System.Drawing.Size(TQuery.Size.Width + 1, pLtype.Size.Height);
            // Loadtypebox_Resize also recomputes TQuery's height from tvwDWTables' height, so it
            // must run after the trees are sized.
            Loadtypebox_Resize(wY);

            lSourceObjects.Location = new System.Drawing.Point(tvwSourceTables.Location.X - 3, lSourceObjects.Location.Y);
            lTargetObjects.Location = new System.Drawing.Point(tvwDWTables.Location.X - 3, lTargetObjects.Location.Y);
            pBtsTable.Location = new System.Drawing.Point(tvwDWTables.Location.X, pBtsTable.Location.Y);

            pBtsTable.Size = new System.Drawing.Size(tvwDWTables.Size.Width - 1, pBtsTable.Size.Height);
            Ptblprev.Size = new System.Drawing.Size(wX, Ptblprev.Size.Height);
            // The top-right buttons are chained off bBack at wX - 148. bSettings ends at bBack +
            // 102, and this first assignment is replaced below.
            this.bSettings.Location = new System.Drawing.Point(wX - 30, bSettings.Location.Y);
            lVersion.Location = new System.Drawing.Point(wX - 137, lVersion.Location.Y);
            this.bBack.Location = new System.Drawing.Point(wX - 148, bBack.Location.Y);
            // bSearch, tSearch and fLogType are placed left of bLog, so bLog must be positioned
            // before them.
            bLog.Location = new System.Drawing.Point(bBack.Location.X + this.IconCode_MsSSvs, bSettings.Location.Y);
            bPath.Location = new System.Drawing.Point(bBack.Location.X + 52, bSettings.Location.Y);
            bAbout.Location = new System.Drawing.Point(bBack.Location.X + 59, bSettings.Location.Y);
            bInfo.Location = new System.Drawing.Point(bBack.Location.X + 73, bSettings.Location.Y);
            // bhelp takes the same point as bInfo, bBack + 73.
            bhelp.Location = new System.Drawing.Point(bBack.Location.X + 73, bSettings.Location.Y);
            this.bSettings.Location = new System.Drawing.Point(bBack.Location.X + 102, bSettings.Location.Y);
            bSearch.Location = new System.Drawing.Point(bLog.Location.X - 30, bSettings.Location.Y + 2);
            tSearch.Location = new System.Drawing.Point(bLog.Location.X - 160, bLog.Location.Y + 4);
            fLogType.Location = new System.Drawing.Point(bLog.Location.X - 240, fLogType.Location.Y);

            // panel8 and panel7 are placed from pLtype's width, near its right side.
            panel8.Location = new System.Drawing.Point(pLtype.Size.Width - 92, panel8.Location.Y);
            panel7.Location = new System.Drawing.Point(pLtype.Size.Width - 93, panel7.Location.Y);
            pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 2, pLoadtypeM.Size.Height);
            lCentral.Size = new System.Drawing.Size(wX, lCentral.Size.Height);
            lDWDisplay.Size = new System.Drawing.Size(wX, lDWDisplay.Size.Height);
            lSetDebug.Size = new System.Drawing.Size(wX, lSetDebug.Size.Height);
            // lRowsRetrieved sits at the horizontal middle plus IconCode_PostGs. bRefresh sits 90
            // px to its right.
            lRowsRetrieved.Location = new System.Drawing.Point(wX / 2 + this.IconCode_PostGs, lSetDebug.Location.Y);
            bRefresh.Location = new System.Drawing.Point(lRowsRetrieved.Location.X + 90, bRefresh.Location.Y);
            ReportLines.Location = new System.Drawing.Point(wX / 2 - 55, Debugmode.Location.Y);

            // While pLtype is narrower than 466, the form grows 10 px wider. Changing Size raises
            // the form's Resize event again.
            if (pLtype.Size.Width < 466) {
                Size = new System.Drawing.Size(Size.Width + 10, Size.Height);
            }

            // Visible is set only after all controls are placed.
            Visible = true;
        }

        /// <summary>
        /// LlControl picks the height of the load-type options panel: 2 gives 90, 3 gives 105, 6
        /// gives 136, and any other value gives 23. The panel is raised so its lower
        /// part stays in the same place. iSize_Height is expected to match wY from DSMain_Resize,
        /// which is Size.Height minus 12.
        /// </summary>
        private void Loadtypebox_Resize(int iSize_Height) {
            switch (this.LlControl) {
                case 2:
                    pLtype.Location = new System.Drawing.Point(this.TQuery.Location.X, iSize_Height - 157);
                    pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 3, 90);
                    break;
                case 3:
                    pLtype.Location = new System.Drawing.Point(this.TQuery.Location.X, iSize_Height - 177);
                    pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 3, 105);
                    break;
                case 6:
                    pLtype.Location = new System.Drawing.Point(this.TQuery.Location.X, iSize_Height - 207);
                    pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 3, 136);
                    break;
                // This branch covers LlControl 4, which rLTAPP_CheckedChanged sets, and any value
                // other than 2, 3 or 6.
                default:
                    pLtype.Location = new System.Drawing.Point(this.TQuery.Location.X, iSize_Height - 95);
                    pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 3, 23);
                    break;
            }
            // TQuery's bottom is kept just above the options panel: tree height - 5 - panel
            // height. For example, a tree 400 high with LlControl 6 gives 400 - 5 - 136 = 259.
            TQuery.Size = new System.Drawing.Size(TQuery.Size.Width, tvwDWTables.Size.Height - 5 - pLoadtypeM.Size.Height);
        }

        /// <summary>
        /// Resets the currently selected node to the standard colors when the Source Table TreeView selection
        /// is about to change.
        /// </summary>
        /// <param name="sender"> sender is the object that raised the event.</param>        
        /// <param name="e"> e contains the event data. The Action parameter contains the action that caused the 
        /// event to occur; the Node parameter contains the tree node that is about to be selected.</param>
        private void tvwSourceTables_BeforeSelect(System.Object sender, System.Windows.Forms.TreeViewCancelEventArgs e) {
            // SelectedNode is null before the first selection, so nothing is reset then.
            if (tvwSourceTables.SelectedNode != null) {
                tvwSourceTables.SelectedNode.BackColor = System.Drawing.Color.White;
                tvwSourceTables.SelectedNode.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Marks the last selected node with standard state highlight colors and the current 
        /// selected node with specific colors when the Source Table TreeView selection has completed execution.
        /// </summary>
        /// <param name="sender"> sender is the object that raised the event.</param>
        /// <param name="e"> e contains the event data. The Action parameter contains the action that caused the 
        /// event to occur; the Node parameter contains the tree node that has been selected.</param>
        private void tvwSourceTables_AfterSelect(System.Object sender, System.Windows.Forms.TreeViewEventArgs e) {

            // The first block refreshes the tool buttons for the chosen node and then recolors the
            // tree. Its errors are logged, and the second block still runs afterward.
            try {
                if (e != null && e.Node != null) {
                    RefreshToolButtonsAndCurrDS(e.Node);
                }
                else {
                    return;
                }
                // Nodes holds only root nodes, so this loop resets root colors only. A child node
                // that was highlighted is reset by the BeforeSelect handler instead.
                foreach (System.Windows.Forms.TreeNode node in tvwSourceTables.Nodes) {
                    node.BackColor = System.Drawing.Color.White;
                    node.ForeColor = System.Drawing.Color.Black;
                }
                e.Node.BackColor = Color.FromKnownColor(KnownColor.Highlight);
                e.Node.ForeColor = System.Drawing.Color.White;
            }
            catch (Exception ex) {
                Default.DSUtilLog($"DS Error [{nameof(tvwSourceTables_AfterSelect)},{DSToolkitBase.LineNumber()}]", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
            }
            // The data source key is parsed from the selected node's name at level 0, or from its
            // parent's name otherwise. Any exception in this block is swallowed, and the refresh
            // text then stays unchanged.
            try {
                int KeyDS = tvwSourceTables.SelectedNode.Level == 0 ? int.Parse(tvwSourceTables.SelectedNode.Name) : int.Parse(tvwSourceTables.SelectedNode.Parent.Name);
                // A warehouse data source with no device name gets the agent master name. The
                // IsDeviceHere value set here is replaced on the next line.
                if (Default.dicDataSource[KeyDS].vDataSource_isDW && string.IsNullOrEmpty(Default.dicDataSource[KeyDS].vDataSource_DeviceFullName)) {
                    Default.dicDataSource[KeyDS].vDataSource_DeviceFullName = DSUtil.DSGetAgentMasterFullName(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);
                    Default.dicDataSource[KeyDS].IsDeviceHere = false;
                }
                // IsDeviceHere chooses between a local refresh label and one naming the device
                // that will run the refresh.
                Default.dicDataSource[KeyDS].IsDeviceHere = Default.IsDeviceHere(Default.dicDataSource[KeyDS].vDataSource_AgentDevice_Key, true);
                if (Default.dicDataSource[KeyDS].IsDeviceHere) {
                    MenuDataSource.Items["refreshToolStripMenuItem"].Text = "Refresh UI                       (F5)";
                }
                else {
                    MenuDataSource.Items["refreshToolStripMenuItem"].Text = "Refresh via Device: " + Default.dicDataSource[KeyDS].vDataSource_DeviceFullName + " (F5)";
                }
                // The tooltip reuses the menu text with its run of padding spaces removed. Those
                // spaces only align "(F5)" inside the menu.
                toolTipBtn.SetToolTip(bDsRefresh, MenuDataSource.Items["refreshToolStripMenuItem"].Text.Replace("                      ", ""));
            }
            catch {}
        }

        private void tvwDWTables_BeforeSelect(System.Object sender, System.Windows.Forms.TreeViewCancelEventArgs e) {
            // Choosing the already selected node cancels the selection change. The rest of the
            // method still runs when the gate is open.
            if (ReferenceEquals(tvwDWTables.SelectedNode, e.Node)) {
                e.Cancel = true;
            }

            // While tvwDWTablesSelectRun is false, no statement info is shown.
            if (!this.tvwDWTablesSelectRun || e.Node == null) {
                return;
            }

            try {
                int locSelectedStatementID = -1;
                // The inner depth checks make ColumnLevel use the parent's ID only at depth 2, and
                // TableLevel use the node's own ID only at depth 1. Any other case leaves -1.
                switch ((TreeLevel)e.Node.Level) {
                    case TreeLevel.ColumnLevel: {
                        if (e.Node.Level == 2) {
                            locSelectedStatementID = int.Parse(e.Node.Parent.Name);
                        }
                        else {
                            locSelectedStatementID = -1;
                        }
                        break;
                    }
                    case TreeLevel.TableLevel: {
                        if (e.Node.Level == 1) {
                            locSelectedStatementID = int.Parse(e.Node.Name);
                        }
                        else {
                            locSelectedStatementID = -1;
                        }
                        // The schema starts as the data source's output schema. Outside
                        // multi-tenant mode, the statement's TargetSchemaName takes precedence,
                        // then Work_TargetSchemaName.
                        string SchemaNameOut = Default.dicDataSource[Default.dicStatement[locSelectedStatementID].vStatement_DataSource_Key].vDataSource_Out_Schema;
                        if (!DSDataWarehouse.MultiTenant && !string.IsNullOrEmpty(Default.dicStatement[locSelectedStatementID].TargetSchemaName)) {
                            SchemaNameOut = Default.dicStatement[locSelectedStatementID].TargetSchemaName;
                        }
                        else if (!DSDataWarehouse.MultiTenant && !string.IsNullOrEmpty(Default.dicStatement[locSelectedStatementID].Work_TargetSchemaName)) {
                            SchemaNameOut = Default.dicStatement[locSelectedStatementID].Work_TargetSchemaName;
                        }
                        MoreAction.DropDownItems[1].Text = "Target Schema : " + SchemaNameOut;
                        break;
                    }
                    // A data source node leaves the ID at -1. That -1 is passed to
                    // UIShowStatementInfo.
                    case TreeLevel.DataSourceLevel: {
                        
                        break;
                    }
                }

                this.UIShowStatementInfo(locSelectedStatementID);
            }
            catch (Exception ex) {
                Default.DSUtilLog($"DS Error [{nameof(tvwDWTables_BeforeSelect)},{DSToolkitBase.LineNumber()}]", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// The finally block re-enables both the combo-change and tree-select handlers even when
        /// handling throws. This undoes the disable done in HandleNodeSelection.
        /// </summary>
        private void tvwDWTables_AfterSelect(System.Object sender, System.Windows.Forms.TreeViewEventArgs e) {
            if (!this.tvwDWTablesSelectRun || e.Node == null) {
                return;
            }

            try {
                this.HandleNodeSelection(e);
            }
            catch (Exception ex) {
                this.LogException(ex);
            }
            finally {
                this.EnableCOptionSelectedIndexChangedRun();
                this.EnableTwDWTablesSelectRun();
            }
        }

        /// <summary>
        /// The steps run in this order: set the current data source key, sync the source tree, hide
        /// the freeze menu item and mute combo changes, handle the node by depth, attach the
        /// context menu, and show freeze state for tables.
        /// </summary>
        private void HandleNodeSelection(System.Windows.Forms.TreeViewEventArgs e) {
            // With no selection, the method either restores the last statement or disables the
            // buttons, then returns. The caller's finally still runs.
            if (this.tvwDWTables.SelectedNode == null) {
                this.HandleNoSelectedNode();
                return;
            }

            this.SetCurrentDataSourceKey(e.Node);
            this.UpdateSourceTablesSelection(e);
            this.MenuTargetTable.Items["FreezeTable1"].Visible = false;
            this.DisableCOptionSelectedIndexChangedRun();

            if (this.tvwDWTables.SelectedNode != null) {
                this.HandleSelectedNode();
            }
            else {
                this.SetDWTButtonsState(false, false, false, false, false, true, true, true, false, false);
            }

            this.tvwDWTables.SelectedNode.ContextMenuStrip = this.MenuTargetTable;

            // Freeze state is shown only for table nodes, at depth 1.
            if (e.Node.Level == 1) {
                this.FreezeTableShow();
            }
        }

        /// <summary>
        /// Setting SelectedNode in code raises the tree's BeforeSelect and AfterSelect events
        /// again, now for the restored statement node.
        /// </summary>
        private void HandleNoSelectedNode() {
            if (this.LastSelectedStatementID != -1) {
                this.tvwDWTables.SelectedNode = this.GetTreeNodeStatement(this.LastSelectedStatementID);
            }
            else {
                this.SetDWTButtonsState(false, false, false, false, false, false, false, true, false, false);
                this.EnableTwDWTablesSelectRun();
            }
        }

        /// <summary>
        /// The key is the integer name of the root ancestor, reached through one or two Parent
        /// steps. An unexpected level falls back to key 1.
        /// </summary>
        private void SetCurrentDataSourceKey(System.Windows.Forms.TreeNode node) {
            switch ((TreeLevel)node.Level) {
                case TreeLevel.ColumnLevel: {
                    Default._currentDataSourceKey = int.Parse(node.Parent.Parent.Name);
                    break;
                }
                case TreeLevel.TableLevel: {
                    Default._currentDataSourceKey = int.Parse(node.Parent.Name);
                    break;
                }
                case TreeLevel.DataSourceLevel: {
                    Default._currentDataSourceKey = int.Parse(node.Name);
                    break;
                }
                default: {
                    Default._currentDataSourceKey = 1;
                    break;
                }
            }
        }

        /// <summary>
        /// Setting tvwSourceTables.SelectedNode raises that tree's select events. Those refresh its
        /// tool buttons and the refresh menu text. A data source node selects the first child of
        /// the source root with the same name.
        /// </summary>
        private void UpdateSourceTablesSelection(System.Windows.Forms.TreeViewEventArgs e) {
            switch ((TreeLevel)e.Node.Level) {
                case TreeLevel.DataSourceLevel: {
                    System.Windows.Forms.TreeNodeCollection nodeCol = this.tvwSourceTables.Nodes[e.Node.Name].Nodes;
                    if (nodeCol.Count > 0) {
                        this.tvwSourceTables.SelectedNode = nodeCol[0];
                    }
                    break;
                }
                case TreeLevel.TableLevel:
                case TreeLevel.ColumnLevel: {
                    this.FindOriginalTableAndSchemaName(e);
                    break;
                }
                default: {
                    // The fallback picks the source root named "1", which matches the fallback key
                    // 1 in SetCurrentDataSourceKey.
                    this.tvwSourceTables.SelectedNode = this.tvwSourceTables.Nodes["1"];
                    break;
                }
            }
        }

        /// <summary>
        /// Dispatches on raw depth: 2 is column, 1 is table, 0 is data source.
        /// </summary>
        private void HandleSelectedNode() {
            if (this.tvwDWTables.SelectedNode != null) {
                if (this.tvwDWTables.SelectedNode.Level == 2) {
                    this.HandleColumnLevelNode();
                }
                else if (this.tvwDWTables.SelectedNode.Level == 1) {
                    this.HandleTableLevelNode();
                }
                else if (this.tvwDWTables.SelectedNode.Level == 0) {
                    this.HandleDataSourceLevelNode();
                }
            }
        }

        /// <summary>
        /// A column node loads its table's statement into the editor and enables the editor. It
        /// turns on every listed menu item except drop. An ID below 0 changes nothing.
        /// </summary>
        private void HandleColumnLevelNode() {
            this.SelectedStatementID = this.GetStatementIDfromTvwDW(this.tvwDWTables.SelectedNode.Level);
            this.LastSelectedStatementID = this.SelectedStatementID;
            if (this.SelectedStatementID >= 0) {
                this.TransferMemo2UI(this.SelectedStatementID);
                this.pLtype.Enabled = true;
                this.TQuery.Enabled = true;
                this.SetDWTButtonsState(enableAllTargetTableToolStripMenuItem: true, freezingOptionsToolStripMenuItem: true, clearAllQueriesToolStripMenuItem: true, getSortColumnsToolStripMenuItem: true, reloadDWTablesToolStripMenuItem: true, truncateToolStripMenuItem: true, copyToolStripMenuItem: true, pasteOverToolStripMenuItem: true, clearRestrictionToolStripMenuItem: true, dropToolStripMenuItem: false);
                // bFreeze is only set to true here, never cleared.
                if (Default.dicStatement[this.SelectedStatementID].Work_Ctrl_isFreeze == 1) {
                    this.bFreeze = true;
                }
            }
        }

        /// <summary>
        /// Same as the column case, but the menu item states are left unchanged.
        /// </summary>
        private void HandleTableLevelNode() {
            this.LastSelectedStatementID = this.SelectedStatementID = this.GetStatementIDfromTvwDW(this.tvwDWTables.SelectedNode.Level);
            if (this.SelectedStatementID >= 0) {
                this.TransferMemo2UI(this.SelectedStatementID);
                this.pLtype.Enabled = true;
                this.TQuery.Enabled = true;
                if (Default.dicStatement[this.SelectedStatementID].Work_Ctrl_isFreeze == 1) {
                    this.bFreeze = true;
                }
            }
        }

        /// <summary>
        /// A data source node has no statement, so the editor is cleared and disabled. Only reload,
        /// truncate, copy and paste-over stay enabled.
        /// </summary>
        private void HandleDataSourceLevelNode() {
            this.TQuery.Text = string.Empty;
            this.lSchemaname.Text = string.Empty;
            this.tQname.Text = string.Empty;
            this.pLtype.Enabled = false;
            this.TQuery.Enabled = false;
            this.SetDWTButtonsState(enableAllTargetTableToolStripMenuItem: false, freezingOptionsToolStripMenuItem: false, clearAllQueriesToolStripMenuItem: false, getSortColumnsToolStripMenuItem: false, reloadDWTablesToolStripMenuItem: true, truncateToolStripMenuItem: true, copyToolStripMenuItem: true, pasteOverToolStripMenuItem: true, clearRestrictionToolStripMenuItem: false, dropToolStripMenuItem: false);
        }

        /// <summary>
        /// Used by tvwDWTables_AfterSelect for any exception thrown while a node is handled.
        /// </summary>
        private void LogException(System.Exception ex) {
            Default.DSUtilLog($"DS Error [3286,{DSToolkitBase.LineNumber()}] - {nameof(HandleDataSourceLevelNode)}", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
        }

        /// <summary>
        /// Any item click on this menu returns focus to the source tree.
        /// </summary>
        private void cmsDataSource_ItemClicked(System.Object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e) {
            tvwSourceTables.Select();
        }

        /// <summary>
        /// Cancels the token first, then records and reports the cancel and stops the notification
        /// timer. If the ping clock is running, access for the old run ID is released. Finally,
        /// button1_Click runs and the UI watchdog is restarted.
        /// </summary>
        private void btnCancel_Click_1(System.Object sender, System.EventArgs e) {

            metadataControl.CancelToken();

            RefreshUIDisplay.DSTskEvCpLine += DSConstantArea.gAppCstLineSkip + "Canceling Process";

            RefreshControl.MergeMessageResult("Operation Cancelled By User!", false);

            tProcessExecutionNotification.Enabled = false;

            if (DSTimers.LoadCntrlPingTableClock.Enabled) {
                Default.ReleaseAccess_Allowed(0, DSInstanceControl.RunIDInstance_Old, "");
            }

            button1_Click(sender, e);
            DSTimers.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// e.CancelEdit is set to true at the start, so the tree never applies the typed label
        /// itself. The node text is redrawn by SetCardToDWnode after a valid rename. A null Label
        /// means the user cancelled the edit.
        /// </summary>
        private void tvwDWTables_AfterLabelEdit(System.Object sender, System.Windows.Forms.NodeLabelEditEventArgs e) {

            bool bReturn = true;
            try {
                e.CancelEdit = true;
                if (e.Label != null) {
                    // The statement ID is read at tree level 1, the table level.
                    this.SelectedStatementID = this.GetStatementIDfromTvwDW(1);
                    // ###################################################################
                    // BEGIN VALIDATION
                    if (this.tvwDWTables.SelectedNode == null || e.Label.Trim() == "") {
                        bReturn = this.ShowValidationMessage(e, "Data Warehouse table name cannot be Empty!");
                    }

                    // The duplicate check is limited to the statement's own data source.
                    if (bReturn && this.VerifyIsTableNodeIsDuplicated(e, Default.dicStatement[this.SelectedStatementID].vStatement_DataSource_Key)) {
                        bReturn = this.ShowValidationMessage(e, "Duplicated " + e.Label.Trim() + ".Please rename.");
                    }

                    //no spaces allowed http://www.w3schools.com/sql/sql_ref_drop_table.asp
                    //no special chars allowed
                    if (bReturn && !Default.ValidTextName(e.Label)) {
                        bReturn = this.ShowValidationMessage(e, "Invalid characters in " + e.Label.Trim() + ". Please rename.");
                    }
                    // END VALIDATION
                    // ###################################################################

                    if (bReturn) {
                        if (this.SelectedStatementID >= 0) {
                            // The schema comes from the statement's TargetSchemaName, then from
                            // the warehouse data source's output schema, then from "dbo". Brackets
                            // are removed before use.
                            string vSchemaName_DW = string.IsNullOrEmpty(Default.dicStatement[this.SelectedStatementID].TargetSchemaName)
                                ? Default.dicDataSource[Default.CurrentDataSourceKeyDW].vDataSource_Out_Schema
                                : Default.dicStatement[this.SelectedStatementID].TargetSchemaName;
                            if (string.IsNullOrEmpty(vSchemaName_DW)) {
                                vSchemaName_DW = "dbo";
                            }
                            vSchemaName_DW = DSToolkitBase.DSUnBracket(vSchemaName_DW, false);
                            this.LastSelectedStatementID = this.SelectedStatementID;

                            // The rename steps run only when the trimmed new name differs from the
                            // stored one.
                            if (Default.dicStatement[this.SelectedStatementID].vStatement_Name_Statement.Trim() != e.Label.ToString().Trim()) {
                                string vTableName_TMP = Default.dicStatement[this.SelectedStatementID].vStatement_Name_Statement.Trim();
                                string vTableName_New = e.Label.ToString().Trim();

                                // On Yes, the warehouse table and its "_InvalidData" companion are
                                // renamed with sp_rename. Each rename is guarded by an IF EXISTS
                                // on sys.objects, so a missing object is skipped. The batches are
                                // split by MarksEndBatchBlocks.
                                if (MessageBox.Show("Rename this table in the data warehouse now?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                                    #region --> POPULATE DW

                                    // Save Last RunId Instance 
                                    string BeforeRunIDInstance = DSInstanceControl.RunIDInstance_Force;
                                    // Control instance process to make the ligae indexing
                                    DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance();
                                    DSInstanceControl.CTL_UI_WDogNotify = "Consolidating the structural changes in table " + vSchemaName_DW.Trim() + "[" + Default.dicStatement[this.SelectedStatementID].vStatement_Name_Statement.Trim() + "]";
                                    // dynamic sql
                                    if (DSC.DatabaseObjects.MainConnector.DataWarehouse.ExecuteNonQuery("\r\n                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE \r\n                                                        name = N'" + Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vTableName_TMP, false)) + "' and \r\n                                                        schema_Name(schema_id) = N'" + Default.DSQuotMarks(vSchemaName_DW) + "') \r\n                                              EXEC sp_rename @objname = '" + Default.DSBracket(Default.DSQuotMarks(vSchemaName_DW)) + "." + Default.DSBracket(Default.DSQuotMarks(vTableName_TMP)) +
                                                                                       "', @newname = '" + Default.DSQuotMarks(vTableName_New) + "', @objtype = 'OBJECT';\r\n                                        " + DSConstantArea.MarksEndBatchBlocks + "\r\n                                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE \r\n                                                        name = N'" + Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vTableName_TMP, false)) + "_InvalidData' and \r\n                                                        schema_Name(schema_id) = N'" + Default.DSQuotMarks(vSchemaName_DW) + "') \r\n                                              EXEC sp_rename @objname = '" + Default.DSBracket(Default.DSQuotMarks(vSchemaName_DW)) + ".[" + Default.DSQuotMarks(DSToolkitBase.DSUnBracket(vTableName_TMP, false)) +
                                                                                       "_InvalidData]', @newname = '" + Default.DSQuotMarks(vTableName_New) + "_InvalidData', @objtype = 'OBJECT';", CommandTimeout: 0)) {
                                        // After the warehouse rename succeeds, the version-0
                                        // Statement row for this entity gets the new name in
                                        // Name_Statement and TargetTableName. The name is passed
                                        // as the @Name parameter.
                                        SqlParameter[] SqlPrm = {new("@Name", SqlDbType.VarChar){ Value = vTableName_New } };
                                        DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) 
                                                    SET [Name_Statement] = @Name, [TargetTableName] = @Name,User_Key = {int.Parse(Default.vUser_Key)},[UpdatedAt] = getdate() 
                                                        From [Statement] 
                                                        WHERE Entity_Key = {int.Parse(Default.vEntity_Key)} AND 
                                                            StatementID = {Default.dicStatement[this.SelectedStatementID].vStatement_ID} AND 
                                                            [VersionSequential] = 0;", SqlParams: SqlPrm);
                                        Default.DSUtilLog($"Remote process Completed Success!({DSToolkitBase.LineNumber()})", "", Default.gAppCnstETLProdNam, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                                    }
                                    else {
                                        Default.DSUtilLog($"Remote process General failure!({DSToolkitBase.LineNumber()})", RefreshControl.ComandResult, Default.gAppCnstETLProdNam, 300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                                    }
                                    // process the index organization of goals control
                                    DSInstanceControl.RunIDInstance_Force = BeforeRunIDInstance;

                                    #endregion --> POPULATE DW
                                }
                                else {
                                    // #############################################################################
                                    // Added for save to allow design
                                    if (!Default.dicStatement[this.SelectedStatementID].Work_UI_IsEditing) {
                                        // On No, the statement is only marked as being edited, so
                                        // the new name is kept in the design and saved there.
                                        Default.dicStatement[this.SelectedStatementID].Work_UI_IsEditing = true;
                                    }
                                    if (this.StatementStatus == 0) {
                                        this.StatementStatus = 1;
                                    }
                                    // #############################################################################
                                }

                                // Because StatementStatus is set to 1 here, the check below holds
                                // and bSaveAll runs after either answer.
                                this.StatementStatus = 1;
                                Default.DSUtilLog(DSSecurity.User_UserName + ",Table renamed: " + DSToolkitBase.DSUnBracket(vSchemaName_DW, false).Trim() + vTableName_TMP + " -> " + DSToolkitBase.DSUnBracket(vSchemaName_DW, false).Trim() + e.Label.ToString().Trim() + " ", "", Default.gAppCnstETLProdNam, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                                // vStatement_ID is read before TransferRename and passed to
                                // DSStatementEdit. It is a separate value from the key
                                // SelectedStatementID.
                                int bufStatementID = Default.dicStatement[this.SelectedStatementID].vStatement_ID;
                                this.TransferRename(this.SelectedStatementID, e.Label.ToString().Trim());
                                if (this.StatementStatus > 0 || this.Editmode != 30) {
                                    this.bSaveAll();
                                    this.StatementStatus = 0;
                                    Default.dicStatement[this.SelectedStatementID].Work_UI_IsEditing = false;
                                }

                                // Redraws the node label from the new name, load type and freeze
                                // state, because the edit itself was cancelled.
                                this.SetCardToDWnode(e.Label, this.SelectedStatementID, Default.dicStatement[this.SelectedStatementID].vStatement_LoadType.ToString(), Default.dicStatement[this.SelectedStatementID].Work_Ctrl_isFreeze);

                                // The model entry gets the untrimmed label for both
                                // TargetTableName and vStatement_Name_Statement.
                                EvveRo.RENBELIX.Model.DSToolkit.DSStatementEdit(bufStatementID, (EvveRo.RENBELIX.Model.DSStatement dtsAux) => { dtsAux.TargetTableName = dtsAux.vStatement_Name_Statement = e.Label; });
                                SetEditedTableRedDot(true);
                            }
                            // Runs whether or not the name changed, so the editor always shows the
                            // stored statement.
                            this.Edit_display();
                            this.TransferMemo2UI(this.SelectedStatementID);
                        }
                        this.TQuery.Focus();
                    }
                }
                else if (this.TQuery.Text.Trim() == "") {
                    this.TQuery.Focus();
                }
                // Label editing is switched off again, so a click does not start a new edit until
                // it is re-enabled.
                this.tvwDWTables.LabelEdit = false;
                this.tvwDWTables.SelectedNode.EndEdit(false);
            }
            catch (Exception ex) {
                Default.DSUtilLog($"DS Error [ 3690,{DSToolkitBase.LineNumber()}]", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Delegates to RenameTable.
        /// </summary>
        private void Rename_Click(System.Object sender, System.EventArgs e) {
            this.RenameTable();
        }
    }
}
