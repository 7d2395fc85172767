/*
 * Handles selection, resizing and cancel events on the main form: checking the append load type,
 * choosing nodes in the source and warehouse trees, laying out controls when the form is resized,
 * and cancelling a running process. Picking a node in the warehouse tree sets
 * Default._currentDataSourceKey and the selected statement ID. It then fills the editor from the
 * statement, sets the toolbar button states and, after the event returns, moves the source tree to
 * the matching node. The flags tvwDWTablesSelectRun and the option-combo run flag are turned off
 * during this work and turned back on in finally blocks. The resize logic and Loadtypebox_Resize
 * both take the load-type panel geometry from GetLoadtypeGeometry, so the query box and load-type
 * panel stay consistent whichever one runs.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Reflection;
using System.Security.Principal;

using static System.Net.Mime.MediaTypeNames;
using System.Diagnostics;
using System.Data.Common;

using static ds.tools.lib.DSUtil;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using ds.tools.lib;
using System.Data.SqlClient;
using CsvHelper;

using System.ServiceProcess;
using System.Xml.Linq;
using static ds.tools.lib.DSLog;

using EvveRo.RENBELIX;

using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.RENBELIX.DSDataWarehouse;

using static EvveRo.RENBELIX.DSToolkitBase;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshUIDisplay;
using EvveRo.RENBELIX.DatabaseObjects;
using static EvveRo.RENBELIX.DSTimers;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Net.Http;
using System.Text.Json;
using System.ComponentModel.Design;
using Google.Protobuf.WellKnownTypes;
using System.Data.SqlTypes;

using Google.Apis.Logging;
using System.Data.Sql;

using System.Web.Script.Serialization;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        /// <summary>
        /// Runs when the append radio button changes. It first keeps the typed option value, then
        /// makes sure the entity is locked, and only then switches the form to the append layout.
        /// </summary>
        private void rLTAPP_CheckedChanged(object sender, EventArgs e)
        {
            // Set while code changes the radio button itself, so those changes do not start the
            // lock and layout steps.
            if (_suppressRLTAPPCheckedChanged)
                return;
            // Adds any text typed into the option combo to its item list, once only, before the
            // lock check can leave the method early.
            if (!string.IsNullOrEmpty(cOptionValue.Text)
                && cOptionValue.Items.IndexOf(cOptionValue.Text) < 0)
                cOptionValue.Items.Add(cOptionValue.Text);

            // The layout only changes when the form is in locked mode. Outside locked mode the
            // handler stops here, so the radio state changes but nothing else does.
            if (Default.gAppFlagLockedmode)
            {
                // If the lock cannot be taken, locked mode is cleared and the display is redrawn,
                // so the form drops back to read-only and no load type is applied.
                if (!Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    Default.gAppFlagLockedmode = false;
                    Edit_display();
                    return;
                }
            }
            else
                return;

            // In sort mode the load-type panels are not rebuilt.
            if (SortMode == 1)
                return;

            // The handler also fires when the button is unchecked. Only the checked case does any
            // work.
            if (rLTAPP.Checked)
            {
                // Clearing the other three load-type radio buttons keeps exactly one load type
                // selected.
                rLTRPC.Checked = false;
                rLTRWC.Checked = false;
                rLTUPD.Checked = false;

                //  UpdateType       = 4
                LlControl = 4;

                // Records the current statement before Edit_display runs, so it can be selected
                // again later.
                SetLastSelectedIndex();
                EditStatementChecked();
                Edit_display();
                // Append needs no key or sort settings, so the header, sort, update-date and
                // primary-key controls are all hidden.
                lLTHeader.Visible =
                    lLTSort.Visible =
                    cUpdatedate.Visible = PKRequired.Visible = tPK.Visible = pLTControls.Visible = tEditPK.Visible = false;
                // LlControl 4 is not a case in GetLoadtypeGeometry, so the default geometry
                // applies: the panel sits 95 pixels above the bottom with a height of 23. A full
                // resize follows so the rest of the form moves to match.
                Loadtypebox_Resize(this.Size.Height - 12);
                DSMain_Resize(sender, e);
            }
        }

        /// <summary>
        /// Stores the statement of the selected warehouse table as the one to come back to. It only
        /// does this when nothing is being edited and no statement has been stored yet, so an
        /// existing value is never overwritten.
        /// </summary>
        private void SetLastSelectedIndex()
        {
            if ((Editmode == unedited) && (LastSelectedStatementID == -1))
            {
                if (tvwDWTables.SelectedNode != null)
                    LastSelectedStatementID = GetStatementIDfromTvwDW((int)TreeLevel.TableLevel);
            }
        }

        /// <summary>
        /// Hides the inline rename box as soon as it loses focus.
        /// </summary>
        private void teditname_Leave(object sender, EventArgs e)
        {
            teditname.Visible = false;
        }

        /// <summary>
        /// Maps the table option to statement type mode 0. The event also fires when the button is
        /// unchecked, and that case is ignored, so the view handler sets the value instead.
        /// </summary>
        private void QlStatementType_Table_CheckedChanged(object sender, EventArgs e)
        {
            if (QlStatementType_Table.Checked)
                QlStatementTypeMode = 0;
        }

        /// <summary>
        /// Maps the view option to statement type mode 1. Like the table handler, it only acts on
        /// the checked button.
        /// </summary>
        private void QlStatementType_View_CheckedChanged(object sender, EventArgs e)
        {
            if (QlStatementType_View.Checked)
                QlStatementTypeMode = 1;
        }

        /// <summary>
        /// Lays out the whole form from its current size. All positions are offsets from the client
        /// width and height, taken as the form size minus 12.
        /// </summary>
        private void DSMain_Resize(object sender, EventArgs e)
        {
            // Smallest width for the warehouse tree, so its toolbar fits.
            int cMinWidth = 338;

            int CurrentwinPosLocX = this.Location.X;
            int CurrentwinPosLocY = this.Location.Y;

            int iSize_Width = Size.Width - 12;
            int iSize_Height = Size.Height - 12;

            // Both coordinates below -3000 and equal, as when the window is minimized and moved
            // off screen. No layout is done in that case, because the size values would be
            // meaningless.
            if (CurrentwinPosLocY < -3000
                && CurrentwinPosLocX < -3000
                && CurrentwinPosLocY == CurrentwinPosLocX)
            {
                /// not with the screen - abandon processing
                return;
            }

            // Layout is paused while many controls move and is resumed in finally, even if a step
            // throws.
            this.SuspendLayout();

            try
            {
                // foot panel gap left bottom end
                panel1.Location = new Point(panel1.Location.X, iSize_Height - 62);
                // The footer panel and picture stay anchored 62 pixels above the bottom and
                // stretch across the width.
                panel1.Size = new Size(iSize_Width - 17, panel1.Size.Height);
                pictureBox1.Size = new Size(iSize_Width - 5, pictureBox1.Size.Height);

                // foot panel buttons
                bAbout.Location = new Point(iSize_Width - 415, iSize_Height - 53);
                // The footer buttons keep fixed distances from the right edge. bAbout and bInfo
                // are positioned again further down in the toolbar section, and those later
                // positions are the ones that remain.
                bInfo.Location = new Point(iSize_Width - 308, iSize_Height - 53);
                Form_Close.Location = new Point(iSize_Width - 184, iSize_Height - 53);
                bSaveall.Location = new Point(iSize_Width - 99, iSize_Height - 53);
                lResale.Location = new Point(lResale.Location.X, iSize_Height - 58);
                FootPanel.Location = new Point(FootPanel.Location.X, iSize_Height - 58);

                // x axis tables and tSQL
                int queryWidth = (iSize_Width * 47) / 100;
                // The query box gets 47 percent of the client width, and its left edge is what
                // remains after the width and a 12-pixel margin. For example, a client width of
                // 988 gives queryWidth 464 and newSizeCol 512.
                int newSizeCol = iSize_Width - (queryWidth + 12);

                // adjust table sizes and locations for this.size
                tvwSourceTables.Size = new Size(queryWidth / 2, iSize_Height + 104 - 260);
                // The source tree takes half the query width, so 232 in the example. Its height is
                // the client height minus 156, and the warehouse tree uses the same height.
                pBtsDSource.Size = new Size(tvwSourceTables.Size.Width - 1, pBtsDSource.Size.Height);
                pBtsDSource.Location = new Point(tvwSourceTables.Location.X, pBtsDSource.Location.Y);

                // The warehouse tree starts 8 pixels to the right of the source tree and ends 10
                // pixels before the query column.
                tvwDWTables.Location = new Point(tvwSourceTables.Size.Width + tvwSourceTables.Location.X + 8, tvwDWTables.Location.Y);
                tvwDWTables.Size = new Size(newSizeCol - tvwDWTables.Location.X - 10, tvwSourceTables.Size.Height);

                // force table widths to be bigger for toolbar to fit
                if (tvwDWTables.Size.Width < cMinWidth)
                {
                    // When the tree would be narrower than 338, it is widened to 338. The extra
                    // width is taken from the query width and added to the column start, so the
                    // query box moves right and gets narrower by the same amount.
                    int offSet = cMinWidth - tvwDWTables.Size.Width;
                    tvwDWTables.Size = new Size(cMinWidth, tvwDWTables.Size.Height);
                    queryWidth -= offSet;
                    newSizeCol += offSet;
                }

                // x axis tables labels
                label1.Location = new Point(newSizeCol - 3, label1.Location.Y);
                // The schema name label sits 145 pixels to the right of the column label.
                lSchemaname.Location = new Point((newSizeCol - 3) + 145, lSchemaname.Location.Y);

                // y axis tSQL and loadtypes
                GetLoadtypeGeometry(iSize_Height, out int pLtypeTop, out int loadtypeHeight);

                // x axis tSQL
                int newSizeLoadtype = queryWidth + 1;

                // resize TQuery
                TQuery.SetBounds(newSizeCol, TQuery.Top, queryWidth, tvwDWTables.Size.Height - 5 - loadtypeHeight);
                // The query box height is the tree height minus 5 minus the load-type height, so
                // it ends just above the load-type panel. That panel is placed in the same column
                // and is one pixel wider than the query box.
                pLtype.SetBounds(newSizeCol, pLtypeTop, newSizeLoadtype, pLtype.Height);
                pLoadtypeM.Size = new Size(newSizeLoadtype - 2, loadtypeHeight);

                // move the loadtypes to locations
                lSourceObjects.Location = new Point(tvwSourceTables.Location.X - 3, lSourceObjects.Location.Y);
                // The two tree captions sit 3 pixels to the left of their trees.
                lTargetObjects.Location = new Point(tvwDWTables.Location.X - 3, lTargetObjects.Location.Y);

                // preview tables section
                pBtsTable.Location = new Point(tvwDWTables.Location.X, pBtsTable.Location.Y);
                pBtsTable.Size = new Size(tvwDWTables.Size.Width - 1, pBtsTable.Size.Height);

                // top ctrl messages
                Ptblprev.Size = new Size(iSize_Width, Ptblprev.Size.Height);

                // The right-hand toolbar is laid out from bBack. Each button that follows is
                // placed at a fixed offset from bBack's X, so moving bBack moves the whole group.
                bSettings.Location = new Point(iSize_Width - 30, bSettings.Location.Y);
                lVersion.Location = new Point(iSize_Width - 137, lVersion.Location.Y);

                // bback tool bar
                bBack.Location = new Point(iSize_Width - 148, bBack.Location.Y);
                bLog.Location = new Point(bBack.Location.X + 31, bSettings.Location.Y);
                bPath.Location = new Point(bBack.Location.X + 52, bSettings.Location.Y);
                bAbout.Location = new Point(bBack.Location.X + 59, bSettings.Location.Y);
                bInfo.Location = new Point(bBack.Location.X + 73, bSettings.Location.Y);
                // bInfo and bhelp get the same position, so only one of them can be visible at a
                // time without overlapping.
                bhelp.Location = new Point(bBack.Location.X + 73, bSettings.Location.Y);
                // bSettings is positioned a second time here, relative to bBack. Only this
                // position remains after the method runs.
                bSettings.Location = new Point(bBack.Location.X + 102, bSettings.Location.Y);

                // preview ctrl messages
                bSearch.Location = new Point(bLog.Location.X - 30, bSettings.Location.Y + 2);
                // The search box and log-type filter are placed to the left of bLog, so bLog must
                // already be positioned.
                tSearch.Location = new Point(bLog.Location.X - 160, bLog.Location.Y + 4);
                fLogType.Location = new Point(bLog.Location.X - 240, fLogType.Location.Y);

                // preview panel choice error - schema - table messages
                panel8.Location = new Point(pLtype.Size.Width - 97 + 5, panel8.Location.Y);
                panel7.Location = new Point(pLtype.Size.Width - 98 + 5, panel7.Location.Y);

                // x axis messages
                lCentral.Size = new Size(iSize_Width, lCentral.Size.Height);
                lDWDisplay.Size = new Size(iSize_Width, lDWDisplay.Size.Height);

                // lSetDebug - Option value
                lSetDebug.Size = new Size(iSize_Width, lSetDebug.Size.Height);
                // The row count label sits just right of the centre of the form, and the refresh
                // button is 90 pixels to the right of that label.
                lRowsRetrieved.Location = new Point((iSize_Width / 2) + 25, lSetDebug.Location.Y);
                bRefresh.Location = new Point(lRowsRetrieved.Location.X + 90, bRefresh.Location.Y);
                ReportLines.Location = new Point((iSize_Width / 2) - 55, Debugmode.Location.Y);

                // Changing this.Size raises Resize again and re-enters this method, so the form
                // grows in 10-pixel steps until pLtype is at least 466 wide. For example, a width
                // of 1000 gives iSize_Width 988, queryWidth 464 and pLtype width 465, so one step
                // to 1010 gives 470 and stops.
                if (pLtype.Size.Width < 466)
                    this.Size = new Size(this.Size.Width + 10, this.Size.Height);

                // The form is shown only after the first complete layout.
                this.Visible = true;
            }
            finally
            {
                // ResumeLayout(true) applies all the queued moves in one layout pass.
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Get geometry
        /// </summary>
        /// <param name="iSize_Height"></param>
        /// <param name="pLtypeTop"></param>
        /// <param name="loadtypeHeight"></param>
        private void GetLoadtypeGeometry(int iSize_Height, out int pLtypeTop, out int loadtypeHeight)
        {
            // Returns the top position and height of the load-type panel for the current load
            // type. Example with client height 700: type 2 gives 543 and 90, type 3 gives 523 and
            // 105, type 6 gives 493 and 136, and any other type gives 605 and 23.
            switch (LlControl)
            {
                // full appendix
                case 2:
                {
                    pLtypeTop = iSize_Height - 157;
                    loadtypeHeight = 90;
                }
                break;

                // 4 - appendix & delete & insert
                case 3:
                {
                    pLtypeTop = iSize_Height - 177;
                    loadtypeHeight = 105;
                }
                break;

                // 6 - load type sync
                case 6:  
                {
                    pLtypeTop = iSize_Height - 207;
                    loadtypeHeight = 136;
                }
                break;

                default:
                {
                    pLtypeTop = iSize_Height - 95;
                    loadtypeHeight = 23;
                }
                break;
            }
        }

        /// <summary>
        /// A lighter relayout used when only the load type changes. It places the load-type panel
        /// under the query box's left edge and recalculates the query box height the same way
        /// DSMain_Resize does.
        /// </summary>
        private void Loadtypebox_Resize(int iSize_Height)
        {
            int pLtypeTop;
            int loadtypeHeight;

            GetLoadtypeGeometry(iSize_Height, out pLtypeTop, out loadtypeHeight);

            // make sure the load type is always in the right place
            pLtype.Location = new Point(TQuery.Location.X, pLtypeTop);
            // The inner panel is 3 pixels narrower than its container.
            pLoadtypeM.Size = new System.Drawing.Size(pLtype.Size.Width - 3, loadtypeHeight);
            TQuery.Size = new System.Drawing.Size(TQuery.Size.Width, tvwDWTables.Size.Height - 5 - loadtypeHeight);
        }

        /// <summary>
        /// Before a new source node is selected, the previously highlighted node is reset to black
        /// on white, so only one node looks selected.
        /// </summary>
        private void tvwSourceTables_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (tvwSourceTables.SelectedNode != null)
            {
                tvwSourceTables.SelectedNode.BackColor = System.Drawing.Color.White;
                tvwSourceTables.SelectedNode.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Updates the tool buttons for the chosen source node and highlights it. It then works out
        /// the node's data source and relabels the refresh menu item depending on whether that data
        /// source's agent device is local.
        /// </summary>
        private void tvwSourceTables_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e != null && e.Node != null)
                    RefreshToolButtonsAndCurrDS(e.Node);
                else
                    return;

                // Only top-level nodes are reset here. Child nodes keep any color set earlier,
                // apart from the one that has just been highlighted.
                foreach (TreeNode pNode in tvwSourceTables.Nodes)
                {
                    pNode.BackColor = System.Drawing.Color.White;
                    pNode.ForeColor = System.Drawing.Color.Black;
                }

                e.Node.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Highlight);
                e.Node.ForeColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [tvwSourceTables_AfterSelect," + LineNumber() + "]", Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, IconCode_allEdit, true, DSLog.bDebug_on);
            }

            try
            {
                // Data source nodes carry the data source key as their Name. Any deeper node is
                // assumed to sit directly under its data source, so the key is read from its
                // parent.
                int iDataSourceKey = (tvwSourceTables.SelectedNode.Level == (int)TreeLevel.DataSourceLevel) ?
                    int.Parse(tvwSourceTables.SelectedNode.Name) :
                    int.Parse(tvwSourceTables.SelectedNode.Parent.Name);

                // A warehouse data source with no device name is given the agent master's name, so
                // the menu text below has a device to show.
                if (Default.dicDataSource[iDataSourceKey].vDataSource_isDW
                    && string.IsNullOrEmpty(Default.dicDataSource[iDataSourceKey].vDataSource_DeviceFullName))
                {
                    Default.dicDataSource[iDataSourceKey].vDataSource_DeviceFullName =
                        DSUtil.DSGetAgentMasterFullName(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);

                    Default.dicDataSource[iDataSourceKey].IsDeviceHere = false;
                }

                // Whether the device is local decides the menu wording. A local device refreshes
                // the UI directly, otherwise the refresh goes through the named device.
                Default.dicDataSource[iDataSourceKey].IsDeviceHere = Default.IsDeviceHere(Default.dicDataSource[iDataSourceKey].vDataSource_AgentDevice_Key, true);
                if (Default.dicDataSource[iDataSourceKey].IsDeviceHere)
                    MenuDataSource.Items["refreshToolStripMenuItem"].Text = "Refresh UI                       (F5)";
                else
                    MenuDataSource.Items["refreshToolStripMenuItem"].Text = "Refresh via Device: " + Default.dicDataSource[iDataSourceKey].vDataSource_DeviceFullName + " (F5)";

                // The tooltip reuses the menu text with the padding spaces removed.
                toolTipBtn.SetToolTip(bDsRefresh, MenuDataSource.Items["refreshToolStripMenuItem"].Text.Replace("                      ", string.Empty));
            }
            catch
            {
                // just ignore Data source level selection double-click issue.
            }
        }

        /// <summary>
        /// Recursively sets every node's colors to Color.Empty, so every node at every depth falls
        /// back to the tree's default colors.
        /// </summary>
        private static void ClearAllNodeColors(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                node.BackColor = System.Drawing.Color.Empty;
                node.ForeColor = System.Drawing.Color.Empty;

                if (node.Nodes.Count > 0)
                    ClearAllNodeColors(node.Nodes);
            }
        }

        /// <summary>
        /// Runs before a warehouse node is selected and shows information about the node that is
        /// about to be selected (e.Node), not the old one.
        /// </summary>
        private void tvwDWTables_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Colors are cleared even when the handler is suppressed, so no leftover highlight
            // remains.
            ClearAllNodeColors(tvwDWTables.Nodes);

            if (_suppressTvwDWTablesBeforeSelect == true)
                return;

            bMoreIcons.Enabled = true;

            // Does nothing while selection processing is turned off, when there is no node, or
            // when the node is the placeholder shown while children load.
            if (!tvwDWTablesSelectRun
                || e.Node == null
                || e.Node.Text == LOADING_TEXT_NODE)
                return;

            try
            {
                int selectedIdx = -1;

                switch ((TreeLevel)e.Node.Level)
                {
                    case TreeLevel.ColumnLevel:  
                    {
                        // A column node's parent is its table, and the table node's Name holds the
                        // statement ID.
                        selectedIdx = (e.Node.Level == (int)TreeLevel.ColumnLevel) ?
                            Convert.ToInt32(e.Node.Parent.Name) :
                            -1;
                    }
                    break;

                    case TreeLevel.TableLevel:
                    {
                        selectedIdx = (e.Node.Level == (int)TreeLevel.TableLevel) ? Convert.ToInt32(e.Node.Name) : -1;

                        // The target schema defaults to the data source's output schema. If the
                        // system is not multi-tenant, the statement's own target schema overrides
                        // it, and the working target schema is used only when the statement has
                        // none of its own.
                        string targetSchemaName = Default.dicDataSource[Default.dicStatement[selectedIdx].vStatement_DataSource_Key].vDataSource_Out_Schema;
                        if (!EvveRo.RENBELIX.DSDataWarehouse.MultiTenant
                            && !string.IsNullOrEmpty(Default.dicStatement[selectedIdx].TargetSchemaName))
                            targetSchemaName = Default.dicStatement[selectedIdx].TargetSchemaName;
                        else if (!EvveRo.RENBELIX.DSDataWarehouse.MultiTenant
                            && !string.IsNullOrEmpty(Default.dicStatement[selectedIdx].Work_TargetSchemaName))
                            targetSchemaName = Default.dicStatement[selectedIdx].Work_TargetSchemaName;

                        MoreAction.DropDownItems[1].Text = "Target Schema : " + targetSchemaName;
                    }
                    break;

                    // Data source nodes leave the index at -1, so UIShowStatementInfo is called
                    // with -1.
                    case TreeLevel.DataSourceLevel: 
                    break;
                }

                UIShowStatementInfo(selectedIdx);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [tvwDWTables_BeforeSelect," + LineNumber() + "]", Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, IconCode_allEdit, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Runs after a warehouse node is selected. The finally block turns both run flags back on
        /// even if handling throws, including the option-combo flag that HandleNodeSelection turned
        /// off.
        /// </summary>
        private void tvwDWTables_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_suppressTvwDWTablesAfterSelect)
                return;

            if (!tvwDWTablesSelectRun || e.Node is null)
            {
                return;
            }
            try
            {
                HandleNodeSelection(e);
            }
            catch (Exception ex)
            {
                LogException(ex);
            }
            finally
            {
                EnableCOptionSelectedIndexChangedRun();
                EnableTwDWTablesSelectRun();
            }
        }

        /// <summary>
        /// Sets the current data source key, schedules the source-tree sync, updates the context
        /// menu and loads the editor for the node's level.
        /// </summary>
        private void HandleNodeSelection(TreeViewEventArgs e)
        {
            if (e.Node is null)
            {
                // When there is no node, the last statement is selected again or the buttons are
                // reset.
                HandleNoSelectedNode();
                return;
            }

            SetCurrentDataSourceKey(e.Node);

            if (Default._currentDataSourceKey != -1)
            {
                if (IsHandleCreated)
                {
                    TreeNode selectedNode = e.Node;
                    // The source tree is updated through BeginInvoke, so it runs after this
                    // selection event has finished. The queued work is skipped if the form has
                    // been disposed or the user has already selected a different node.
                    BeginInvoke((MethodInvoker)(() =>
                    {
                        if (IsDisposed)
                            return;

                        if (tvwDWTables.SelectedNode != selectedNode)
                            return;

                        UpdateSourceTablesSelection(e);
                    }));
                }
            }

            // Freeze is offered only for table and column nodes. Export, import and warehouse
            // preview are always hidden from this menu.
            MenuTargetTable.Items["FreezeTable1"].Visible = e.Node.Level != (int)TreeLevel.DataSourceLevel;
            MenuTargetTable.Items["ExportStructure"].Visible = false;
            MenuTargetTable.Items["ImportStructure"].Visible = false;
            MenuTargetTable.Items["PreviewDatawarehouse"].Visible = false;

            // Stops the option combo's SelectedIndexChanged logic while the editor is refilled.
            // tvwDWTables_AfterSelect turns it back on.
            DisableCOptionSelectedIndexChangedRun();

            if (tvwDWTables.SelectedNode != null)
            {
                HandleSelectedNode();
            }
            else
            {
                SetDWTButtonsState(false, false, false, false, false, true, true, true, false, false, false, false);
            }

            // The context menu is attached to each node as it is selected.
            e.Node.ContextMenuStrip = MenuTargetTable;

            if (e.Node.Level == (int)TreeLevel.TableLevel)
            {
                FreezeTableShow(e.Node);
            }
        }

        /// <summary>
        /// Selecting the stored statement's node raises the selection events again, which loads
        /// that statement. With nothing stored, every button except the eighth is disabled and
        /// selection processing is turned back on.
        /// </summary>
        private void HandleNoSelectedNode()
        {
            if (LastSelectedStatementID != -1)
            {
                tvwDWTables.SelectedNode = GetTreeNodeStatement(LastSelectedStatementID);
            }
            else
            {
                SetDWTButtonsState(false, false, false, false, false, false, false, true, false, false, false, false);

                EnableTwDWTablesSelectRun();
            }
        }

        /// <summary>
        /// Reads the data source key by level: the grandparent's Name for a column node, the
        /// parent's Name for a table node, and the node's own Name for a data source node. Any
        /// other level falls back to 1.
        /// </summary>
        private void SetCurrentDataSourceKey(TreeNode node)
        {
            switch ((TreeLevel)node.Level)
            {
                case TreeLevel.ColumnLevel:
                Default._currentDataSourceKey = Convert.ToInt32(node.Parent.Parent.Name);
                break;

                case TreeLevel.TableLevel:
                Default._currentDataSourceKey = Convert.ToInt32(node.Parent.Name);
                break;

                case TreeLevel.DataSourceLevel:
                Default._currentDataSourceKey = Convert.ToInt32(node.Name);
                break;

                default:
                Default._currentDataSourceKey = 1;
                break;
            }
        }

        private void UpdateSourceTablesSelection(TreeViewEventArgs e)
        {
            switch ((TreeLevel)e.Node.Level)
            {
                case TreeLevel.DataSourceLevel:
                // Looks up the source node by its key name. If no node has that name, the lookup
                // returns null and the source tree selection is cleared.
                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[Default._currentDataSourceKey.ToString()];
                break;

                case TreeLevel.TableLevel:
                case TreeLevel.ColumnLevel:
                FindOriginalTableAndSchemaName(e);
                break;

                default:
                // Other levels select the source node named "1", which matches the fallback key in
                // SetCurrentDataSourceKey.
                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes["1"];
                break;
            }
        }

        private void HandleSelectedNode()
        {
            if (tvwDWTables.SelectedNode != null)
            {
                if (tvwDWTables.SelectedNode.Level == (int)TreeLevel.ColumnLevel)
                {
                    HandleColumnLevelNode();
                }
                else if (tvwDWTables.SelectedNode.Level == (int)TreeLevel.TableLevel)
                {
                    HandleTableLevelNode();
                }
                else if (tvwDWTables.SelectedNode.Level == (int)TreeLevel.DataSourceLevel)
                {
                    HandleDataSourceLevelNode(tvwDWTables.SelectedNode.ImageIndex == IconCode_DSDW, tvwDWTables.SelectedNode.ImageIndex == IconCode_Objects);
                }
            }
        }

        /// <summary>
        /// Loads the parent table's statement into the editor, turns on all of the first nine
        /// buttons, and sets bFreeze when the statement is frozen.
        /// </summary>
        private void HandleColumnLevelNode()
        {
            SelectedStatementID = GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level);

            LastSelectedStatementID = SelectedStatementID;
            // A negative ID means no statement was found, so the editor is left as it is.
            if (SelectedStatementID >= 0)
            {
                TransferMemo2UI(SelectedStatementID);

                pLtype.Enabled = true;
                TQuery.Enabled = true;

                SetDWTButtonsState(
                    true, true, true, true, true,
                    true, true, true, true, false, false, false);

                // bFreeze is only ever set to true here, never cleared.
                if (Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze == 1)
                    bFreeze = true;
            }
        }

        private void HandleTableLevelNode()
        {
            // Unlike the column case, this does not change the button states. It keeps whatever
            // states were set before.
            LastSelectedStatementID = SelectedStatementID = GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level);

            if (SelectedStatementID >= 0)
            {
                if (Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze == 1)
                    bFreeze = true;

                TransferMemo2UI(SelectedStatementID);

                pLtype.Enabled = true;
                TQuery.Enabled = true;
            }
        }

        /// <summary>
        /// A data source has no statement, so the query, schema and name fields are cleared and
        /// locked. The last two buttons are enabled only for a warehouse source or an objects
        /// source, based on the node's icon.
        /// </summary>
        private void HandleDataSourceLevelNode(bool isDW, bool isDsObj)
        {
            TQuery.Text = string.Empty;
            lSchemaname.Text = string.Empty;
            tQname.Text = string.Empty;
            pLtype.Enabled = false;
            TQuery.Enabled = false;

            SetDWTButtonsState(false, false, false, false, true, true, true, true, false, false, isDW, isDsObj);
        }

        // guard tvwDWTables_AfterSelect
        private void LogException(Exception ex)
        {
            // Logs exceptions from tvwDWTables_AfterSelect together with the line number, using
            // icon code 1 and the extra flags shown.
            Default.DSUtilLog("DS Error [3286," + LineNumber() + "] - HandleDataSourceLevelNode", Default.GetExceptionInformation(ex), 
                DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
        }

        /// <summary>
        /// Handle 
        /// instances where a menu item is clicked while a secondary control (like a text box)
        /// has focus. This is common in WinForms
        /// </summary>
        private void cmsDataSource_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Moves focus back to the source tree, so the clicked menu command acts on the tree
            // instead of a text box that had focus.
            tvwSourceTables.Select();
        }

        private void btnCancel_Click_1(object sender, EventArgs e)
        {
            // notify the agent datawatchdog
            RefreshUIDisplay.DSTskEvCpLine += DSConstantArea.gAppCstLineSkip + "Canceling Process";

            // The user is told about the cancel before the notification timer is stopped.
            MergeMessageResult("Operation Cancelled By User!", false, string.Empty);

            tProcessExecutionNotification.Enabled = false;

            //notify the agent watchdog
            if (LoadCntrlPingTableClock.Enabled)
            {
                // Access is released only while the ping clock is running, that is, while a load
                // holds access.
                ReleaseAccess_Allowed(0, 0, string.Empty);
            }

            // Going back resets the screen, and the user watchdog is restarted only after that.
            bBack_Click(sender, e);

            AsyncUICntrlUserWatchDog_On();
        }
    }
}
