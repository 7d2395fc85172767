/*
 * Keyboard shortcuts, toolbar and context-menu clicks, debug-level selection, SQL text
 * highlighting and metadata reloads for the main form's source tree (tvwSourceTables) and DW tree
 * (tvwDWTables). Tree node Name values hold integer keys, which are parsed and used to index
 * Default.dicStatement and Default.dicDataSource. In the DW tree, level 0 nodes are data sources,
 * level 1 nodes are statements/tables and deeper nodes are columns. Before tree-changing actions,
 * handlers that see pending edits ask for confirmation and call SaveInMemory, then abort if
 * Editmode is still Edition. Long-running handlers stop the user watchdog and the notification
 * timer and restart them in finally.
 */
#pragma warning disable 8602
#pragma warning disable 8604
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
using CsvHelper;
using System.Runtime.InteropServices;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using static EvveRo.RENBELIX.DSToolkitBase;
using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.RENBELIX.DSDataWarehouse;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using static EvveRo.RENBELIX.DatabaseObjects.DSCMapping;
using static EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData;
using static ds.tools.lib.DSLog;
using ds.tools.lib;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        /// <summary>
        /// Edit state of the current statement, compared with the Edition, EditSaved, EditCommited
        /// and unedited constants; it decides whether Ctrl+S saves and whether tree actions first
        /// ask to save.
        /// </summary>
        private int Editmode { get; set; }
        /// <summary>
        /// Non-zero once a statement has changes to save; it enables Ctrl+S together with Editmode
        /// and is set to 1 after a Design dialog is accepted or a freeze change.
        /// </summary>
        private int StatementStatus { get; set; }
        private bool StatementModify { get; set; }
        /// <summary>
        /// UI-side freeze flag of the selected statement; FreezeTable1_Click flips it and writes it
        /// to Work_Ctrl_isFreeze as 0 or 1.
        /// </summary>
        private bool bFreeze { get; set; }

        #region tool icon index



        #endregion tool icon index
        #region Members

        #endregion Members
        #region Others
        /// <summary>
        /// Maps key presses to toolbar actions by calling their click handlers directly. Every
        /// check is a separate if, so one key press can reach more than one branch. F1, F2 and F5
        /// test KeyCode and fire whatever modifiers are held, while the other shortcuts test
        /// KeyData and need exactly that modifier set.
        /// </summary>
        private void Form2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                // Access held for the load-control ping is released only while its timer runs; the
                // user watchdog is restarted either way.
                if (DSTimers.LoadCntrlPingTableClock.Enabled)
                {
                    RefreshControl.ReleaseAccess_Allowed(0, 0, "");
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }

            if (e.KeyCode == Keys.F1)
            {
                bhelp_Click(sender, e);
            }
            if (e.KeyCode == Keys.F2 && b_Rename.Enabled)
            {
                RenameTable();
            }
            if (e.KeyCode == Keys.F5)
            {
                // F5 refreshes the log when the preview panel is visible and reloads the selected
                // data source otherwise.
                if (Ptblprev.Visible == true)
                {
                    bLog_Click(sender, e);
                }
                else
                {
                    bDsRefresh_Click(sender, e);
                }
            }

            if (e.KeyData == (Keys.Control | Keys.G))
            {
                bLog_Click(sender, e);
            }
            if (e.KeyData == (Keys.Control | Keys.RButton | Keys.MButton | Keys.Control | Keys.Back | Keys.Space) && b_Delete.Enabled)
            {
                bDelete_Click(sender, e);
            }
            if (e.KeyData == (Keys.Control | Keys.I) && bDsProperties.Enabled)
            {
                if (tvwSourceTables.SelectedNode != null)
                {
                    int ds = int.Parse(tvwSourceTables.SelectedNode.Name);
                    ConfigUISource(ds);
                }
            }
            // Design, show-columns and preview shortcuts all depend on b_Delete being enabled, not
            // on their own buttons.
            if (e.KeyData == (Keys.Control | Keys.D) && b_Delete.Enabled)
            {
                Design_Click(sender, e);
            }
            if (e.KeyData == (Keys.Control | Keys.O) && b_Delete.Enabled)
            {
                Show_Columns_Click(sender, e);
            }
            if (e.KeyData == (Keys.Control | Keys.P) && b_Delete.Enabled)
            {
                Preview_Click(sender, e);
            }
            if (e.KeyData == (Keys.Control | Keys.L) && bOpenDSJob.Enabled)
            {
                RefreshNow();
            }
            if (e.KeyData == (Keys.Control | Keys.J) && bOpenDSJob.Enabled)
            {
                bOpenDSJob_Click(sender, e);
            }
            if (e.KeyData == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift | Keys.Alt))
            {
                Collapse_Click(sender, e);
            }
            if (e.KeyData == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift | Keys.Alt))
            {
                Expand_Click(sender, e);
            }
            // Ctrl+F toggles: the first press shows the search box; a later press clears its text
            // and removes the highlight. Focus moves to the box in both cases.
            if (e.KeyData == (Keys.Control | Keys.F))
            {
                if (tSearch.Visible == false)
                {
                    bSearch_Click(sender, e);
                }
                else
                {
                    tSearch.Text = string.Empty;
                    HighlightText("");
                }
                tSearch.Focus();
            }

            // Ctrl+S saves only while there is something to save: a non-zero StatementStatus or an
            // edit state other than committed.
            if (StatementStatus > 0 || Editmode != EditCommited)
            {
                if (e.KeyData == (Keys.Control | Keys.S))
                {
                    bSaveall_Click(sender, e);
                }
            }

            // Duplicate
            if (e.KeyData == (Keys.Control | Keys.RButton | Keys.Space | Keys.ShiftKey))
            {
                Duplicate_Click(sender, e);
                // The UI thread blocks for DefaultTimeThreadSleep after duplicating, so later key
                // events wait until the pause ends.
                System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
            }
        }

        #endregion Others

        #region Private events


        /// <summary>
        /// Clears MenuMoreIcons, then opens the target-table context menu at the mouse pointer.
        /// </summary>
        private void bMoreIcons_Click(object sender, EventArgs e)
        {
            MenuMoreIcons = false;
            MenuTargetTable.Show(Cursor.Position);
        }

        /// <summary>
        /// Applies the debug level chosen in the combo box, stores it on the current Entity row and
        /// updates the label that describes it. Nothing happens unless gAppFlagLockedmode is true.
        /// </summary>
        private void Debugmode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Default.gAppFlagLockedmode == false)
            {
                return;
            }
            if (DSConstantArea.Active_Debug_Level != Debugmode.SelectedIndex)
            {
                if (DSConstantArea.Active_Debug_Level < Debugmode.SelectedIndex)
                {
                    DSConstantArea.Active_Debug_Level = Debugmode.SelectedIndex;
                }
                // The new level is written to the metadata database only when it differs from the
                // active one, and DSLog re-validates its settings afterwards. The label below is
                // refreshed in either case.
                DSConstantArea.Active_Debug_Level = Debugmode.SelectedIndex;
                MainConnector.MetaDataSystem.ExecuteNonQuery($@"UPDATE [Entity] SET DebugLevel = '{DSConstantArea.Active_Debug_Level}' WHERE Entity_Key = {Default.vEntity_Key};"
                    , MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds, MainConnector.MetaDataSystem.LogOn, MainConnector.MetaDataSystem.RetryCommand_On, null,false);
                DSLog.DSDebugvalidate();
            }
            // The label text depends on the level and on rLogSummary; for example, level 2 with
            // summary checked reads "Cloud && HD log level 1, all Rows columns populated". Level 4
            // leaves the label as it was, and any level outside 0 to 4 shows ": ".
            switch (DSConstantArea.Active_Debug_Level)
            {
                case 0:
                    if (rLogSummary.Checked == true)
                    {
                        // A WinForms Label shows "&&" as a single ampersand, so these strings
                        // appear with one "&".
                        lSetDebug.Text = " Cloud log only, RowsLoaded populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud log only";
                    }
                    break;
                case 1:
                    if (rLogSummary.Checked == true)
                    {
                        lSetDebug.Text = " Cloud && HD log, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log";
                    }
                    break;
                case 2:
                    if (rLogSummary.Checked == true)
                    {
                        lSetDebug.Text = " Cloud && HD log level 1, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log level 1";
                    }
                    break;
                case 3:
                    if (rLogSummary.Checked == true)
                    {
                        lSetDebug.Text = " Cloud && HD log level 2, all Rows columns populated";
                    }
                    else
                    {
                        lSetDebug.Text = " Cloud && HD log level 2";
                    }
                    break;
                case 4:
                    break;
                default:
                    lSetDebug.Text = ": ";
                    break;
            }
        }

        /// <summary>
        /// Hides the toolbar tooltip when the pointer leaves the form, so it does not stay shown
        /// over other windows.
        /// </summary>
        private void DSMain_MouseLeave(object sender, EventArgs e)
        {
            toolTipBtn.Hide(this);
        }

        private void bOpenDSJob_Move(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Each edit stores the comment-stripped query in the static DSDesign.tQueryProp, which
        /// Design_Click and Show_Columns_Click also refresh, and re-arms the highlight timer.
        /// </summary>
        private void TQuery_TextChanged(object sender, EventArgs e)
        {
            DSDesign.tQueryProp = RemoveSqlComments(TQuery.Text);
            RestartQueryHighlight();
        }

        /// <summary>
        /// Debounces highlighting: Stop followed by Start resets the interval, so the highlighter
        /// runs once, after typing pauses for the full interval. The null check covers the case
        /// where the timer has not been created.
        /// </summary>
        private void RestartQueryHighlight()
        {
            if (tQueryHighlight == null)
                return;

            tQueryHighlight.Stop();
            tQueryHighlight.Start();
        }

        /// <summary>
        /// Highlights at once and cancels any pending tick, so the same text is not highlighted a
        /// second time.
        /// </summary>
        private void HighlightQueryNow()
        {
            if (tQueryHighlight != null)
                tQueryHighlight.Stop();

            SqlSyntaxHighlighter.Apply(TQuery);
        }

        /// <summary>
        /// Stopping first makes the timer one-shot until the next text change re-arms it. The box
        /// is skipped if it is disposed or has no window handle yet.
        /// </summary>
        private void TQueryHighlight_Tick(object sender, EventArgs e)
        {
            tQueryHighlight.Stop();

            if (TQuery.IsDisposed || !TQuery.IsHandleCreated)
                return;

            SqlSyntaxHighlighter.Apply(TQuery);
        }
        /// <summary>
        /// Runs the SQL highlighter on the given box; cursorPosition has no effect on the result.
        /// </summary>
        public void AddHighlightQueryText(int cursorPosition, RichTextBox tQuery)
        {
            SqlSyntaxHighlighter.Apply(tQuery);

        }

        /// <summary>
        /// Toggles IsParse and swaps the button image and tooltip to match; the flag decides
        /// whether Confirm and the Design dialog re-parse the statement.
        /// </summary>
        private void bParse_Click(object sender, EventArgs e)
        {
            if (IsParse == true)
            {
                bParse.Image = Resources.ParseOFF_c;
                IsParse = false;
                toolTipBtn.SetToolTip(bParse, "Parse OFF\r\nClick Confirm to retain changes, no parsing.");
            }
            else
            {
                bParse.Image = Resources.ParseON_c;
                IsParse = true;
                toolTipBtn.SetToolTip(bParse, "Parse ON\r\nClick Confirm to parse and retain changes.");
            }
        }

        /// <summary>
        /// Opens Explorer at the working directory, as PathWork_Click does.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }
        private void PathWork_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }
        private void PathApp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryName);
        }
        /// <summary>
        /// On each tick, pings the load-control table before refreshing the process-execution
        /// notification display.
        /// </summary>
        private void tProcessExecutionNotification_Tick(object sender, EventArgs e)
        {
            DSTimers.LoadPingTableON();
            ProcessExecutionNotificationDisplay();
        }
        /// <summary>
        /// Freezes or unfreezes the selected statement (level 1 nodes only) after the user
        /// confirms. SaveInMemory runs first, and the action stops if Editmode is still Edition
        /// afterwards. On No nothing changes.
        /// </summary>
        void FreezeTable1_Click(object sender, EventArgs e)
        {
            TreeNode statementNode = tvwDWTables.SelectedNode;
            if (statementNode != null)
            {
                if (statementNode.Level == 1)
                {
                    string title = GetStatementNameByIcon(statementNode.ImageIndex);
                    string message = bFreeze == true ? "Confirm changes and Unfreeze " + title + "?" : "Confirm changes and Freeze " + title + "?";

                    if (MessageBox.Show(message, this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(statementNode.Name));
                        if (Editmode == Edition )
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                    // Editmode is forced to Edition so the Confirm call below runs when the stored
                    // freeze value differs from the new one.
                    Editmode = Edition;
                    if (bFreeze == false)
                    {
                        bFreeze = true;
                    }
                    else
                    {
                        bFreeze = false;
                    }
                    // The stored flag is only written and confirmed when it changes. For example,
                    // bFreeze true against a stored 0 sets Work_Ctrl_isFreeze to 1 and calls
                    // Confirm. The entry is looked up by SelectedStatementID, not by
                    // statementNode.Name.
                    if (Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze != (bFreeze == false ? 0 : 1))
                    {
                        Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze = bFreeze == false ? 0 : 1;
                        if (Editmode == Edition)
                        {
                            Confirm();
                        }
                        // Checked after Confirm: if the edit state ended as unedited, it becomes
                        // EditSaved with StatementStatus 1 so the change is still treated as
                        // unsaved.
                        if (Editmode == unedited)
                        {
                            Editmode = EditSaved;
                            StatementStatus = 1;
                        }
                        Edit_display();
                    }
                    if (Default.dicStatement[SelectedStatementID].Work_UI_IsEditing == false)
                    {
                        Default.dicStatement[SelectedStatementID].Work_UI_IsEditing = true;
                    }
                    FreezeTableShow(statementNode);
                }
            }
        }
        /// <summary>
        /// For a selected statement node, loads its columns into the DW tree without the design
        /// flag, restores source-column data for its key and expands the node.
        /// </summary>
        void Show_Columns_Click(object sender, EventArgs e)
        {
            TreeNode statementNode = tvwDWTables.SelectedNode;
            if (statementNode.Level == 1)
            {
                DSDesign.tQueryProp = RemoveSqlComments(TQuery.Text);
                statementNode = ExpandTableColumnsDWTreeViewFast(statementNode, false);
                RecoverDwSourceColumn(int.Parse(statementNode.Name));
                tvwDwExpand(statementNode);
            }
        }
        /// <summary>
        /// After confirmation, loads columns for every second-level node under every DW root. This
        /// can take minutes on large trees.
        /// </summary>
        void ShowAllColumns_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Load all columns? This can take minutes.", this.Text.ToString()
                , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                foreach (TreeNode ntree in tvwDWTables.Nodes)
                {
                    foreach (TreeNode tabletree in ntree.Nodes)
                    {
                        ExpandTableColumnsDWTreeViewFast(tabletree, false);
                        if (tabletree.Level == 1)
                        {
                            RecoverDwSourceColumn(int.Parse(tabletree.Name));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collapses the whole DW tree. When edits are pending, the user must confirm and the save
        /// must succeed first; otherwise the tree is left as it is.
        /// </summary>
        void Collapse_Click(object sender, EventArgs e)
        {
            if (Editmode == Edition || StatementModify == true)
            {
                if (MessageBox.Show("Confirm changes and Collapse Tree?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == Edition )
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            // The context-menu entry gets the collapse image after the tree is collapsed.
            tvwDWTables.CollapseAll();
            MenuTargetTable.Items["Collapse"].Image = Resources.target_collapse;
        }
        /// <summary>
        /// Same save-then-act rule as Collapse_Click, but expands every DW node.
        /// </summary>
        void Expand_Click(object sender, EventArgs e)
        {
            if (Editmode == Edition || StatementModify == true)
            {
                if (MessageBox.Show("Confirm changes and Expand Tree?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == Edition )
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            tvwDWTables.ExpandAll();
            MenuTargetTable.Items["Expand"].Image = Resources.target_expand;
        }
        /// <summary>
        /// Opens the DSDesign dialog for the selected table and applies what it returns. Root
        /// nodes, an empty query box and tables whose icon is in the load/progress range are
        /// refused. Timers are paused for the dialog and restarted in finally.
        /// </summary>
        void Design_Click(object sender, EventArgs e)
        {
            if (!b_Design.Enabled)
            {
                return;
            }
            if (tvwDWTables.SelectedNode == null)
            {
                return;
            }
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog.Stop();
                tNotificationandAccessControl.Stop();

                if (tvwDWTables.SelectedNode.Level == 0)
                {
                    MessageBox.Show("Root DW nodes cannot be updated, only tables.", "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (string.IsNullOrEmpty(TQuery.Text.Trim()))
                    return;
                // A statement node is used as is; for a deeper selection its parent is used
                // instead.
                TreeNode currentTreeNode = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent;
                if (currentTreeNode == null)
                {
                    return;
                }

                // Icon indexes from IconCode_allProgress to IconCode_upsertProgress mark a table
                // that is being loaded or restructured, so design is refused until that ends.
                if (currentTreeNode.ImageIndex >= IconCode_allProgress && currentTreeNode.ImageIndex <= IconCode_upsertProgress)
                {
                    MessageBox.Show("This table is in load or struct modification, wait the process to be finished."
                                                        , "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }


                if (Editmode == Edition || StatementModify == true)
                {
                    if (MessageBox.Show("Confirm changes and open Design ?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(currentTreeNode.Name));
                        if (Editmode == Edition )
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                lTurnOffBuildColumnsList();
                DSDesign d = new DSDesign
                {
                    CurrentTreeNode = currentTreeNode,
                    tPK = string.Empty
                };
                // Builds the display name in parentheses; for example, parent "dbo" and table
                // "Sales" give "(dbo.Sales)", and a node with no parent gives "(Sales)".
                lSchemaname.Text = (currentTreeNode.Parent != null ? "(" + currentTreeNode.Parent.Text + "." : "(") + currentTreeNode.Text + ")";
                d.lblTableNameProp = lSchemaname.Text;
                DSDesign.tQueryProp = RemoveSqlComments(TQuery.Text);
                DSDesign.SourceTableForDW = tvwSourceTables;
                int stkey = int.Parse(currentTreeNode.Name);
                // Static DSDesign and RefreshControl fields are filled before ShowDialog, because
                // the dialog reads its source tree, query and data source state from them.
                RefreshControl.TableNameSource = Default.dicStatement[stkey].vStatement_DsTableName;
                d.DsKeyNode = Default.CurrentDataSourceKeyDW;
                DSDesign.isDataSourceConnected = VerifyDataSourceIsConnected(d.DsKeyNode);

                // A level 1 node first has its columns loaded into the tree and passes its own
                // children. The level 2 case, reached when a column's child was selected, passes
                // the table's children. Any other level returns without opening the dialog.
                if (currentTreeNode.Level == 1)
                {
                    ExpandTableColumnsDWTreeViewFast(currentTreeNode, true);
                    d.tnColumns = currentTreeNode.Nodes;
                }
                else if (currentTreeNode.Level == 2)
                {
                    d.tnColumns = currentTreeNode.Parent.Nodes;
                }
                else
                {
                    return;
                }

                // The dialog opens only if the statement already has columns in memory; otherwise
                // the message below is logged with the data source schema, or
                // DefaultSchemaName_Out when the schema is empty.
                if (Default.dicStatement[stkey].vStamentColumnsList.Count > 0 )
                {
                    if (d.ShowDialog() == DialogResult.Yes)
                    {
                        // The PK warning appears only when LlControl is 3 and the dialog returned
                        // no key. Trailing commas are trimmed, so "ID,Code," becomes "ID,Code".
                        PKRequired.Visible = LlControl == 3 && String.IsNullOrEmpty(d.tPK);
                        StatementStatus = 1;
                        tPK.Text = d.tPK.TrimEnd(new char[] { ',' });
                        // The red edited marker is set when the statement is flagged as
                        // structurally modified, is being edited, or IsStructuralModification
                        // reports a change.
                        if (Default.dicStatement[stkey].Work_UI_IsStructModify || Default.dicStatement[stkey].Work_UI_IsEditing || IsStructuralModification(stkey))
                        {
                            SetEditedTableRedDot(true);
                        }
                        if (IsParse == true)
                        {
                            RecoverDwSourceColumn(stkey);
                        }
                        Edit_display();
                    }
                }
                else
                {
                    string schema = DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[d.DsKeyNode].vDataSource_Schema)
                                                ? Default.dicDataSource[d.DsKeyNode].vDataSource_Schema.ToString().Trim()
                                                : DefaultSchemaName_Out);

                    Default.DSUtilLog("Source columns or/and formats of the Schema.Table " + schema + "." + Default.dicStatement[stkey].vStatement_Name_Statement + " are currently not available."
                        , "", DSConstantArea.ETLExecutableName, 1, false, false, false, true);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [ 1077,{0}] An unexpected behavior happened! Contact support@helpdesk.example for assistance."
                    , LineNumber(5009)), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, bDebug_on, false, true);
            }
            finally
            {
                DSTimers.AsyncUICntrlUserWatchDog_On();
                tNotificationandAccessControl.Start();
            }
        }
        /// <summary>
        /// Uploads the current edits: it validates the selected statement's SQL, stops if the
        /// metadata database is marked unreachable, saves uncommitted edits and then runs
        /// RefreshNow.
        /// </summary>
        void b_Upload_Click(object sender, EventArgs e)
        {
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog.Stop();
                tNotificationandAccessControl.Stop();
                if (tvwDWTables.SelectedNode.Level == 1)
                {
                    if (ValidateSQLStatementEmpty())
                        return;

                }

                if (MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect, "", DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true);
                    return;
                }

                // Uncommitted edits are saved with parsing turned off, and IsParse is restored
                // afterwards. Both timers are stopped again after bSaveAll so they stay off while
                // RefreshNow runs.
                if (Editmode != EditCommited)
                {
                    // no parser for this
                    bool IsParse_Backup = IsParse;
                    IsParse = false;
                    bSaveAll();
                    DSTimers.AsyncUICntrlUserWatchDog.Stop();
                    tNotificationandAccessControl.Stop();
                    IsParse = IsParse_Backup;
                }

                RefreshNow();

            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [ 1078,{0}] An unexpected behavior happened! Contact support@helpdesk.example for assistance."
                    , LineNumber(5044)), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, bDebug_on, false, true);
            }
            finally
            {
                // The finally block re-enables the instance watchdog and both timers even when
                // validation or the connection check returned early.
                DSInstanceControl.WatchDog_Enabled = true;
                DSTimers.AsyncUICntrlUserWatchDog_On();
                tNotificationandAccessControl.Start();
            }
        }
        /// <summary>
        /// Opens the properties of the selected source node unless the metadata connection is
        /// marked as failed. Parse errors and other exceptions are only logged.
        /// </summary>
        void bDsProperties_Click(object sender, EventArgs e)
        {
            try
            {
                if (MainConnector.MetaDataSystem.ConnectionFailure)
                {
                    Default.DSUtilLog(MainConnector.MetaDataSystem.Message_Unable_Connect, "", DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true);
                    return;
                }

                int ds = int.Parse(tvwSourceTables.SelectedNode.Name);
                ConfigUISource(ds);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [,{0}] - bDsProperties_Click.", LineNumber(5069))
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, bDebug_on, false, false);
            }
        }
        /// <summary>
        /// Refresh metadata.
        /// Called from UI to refresh a single source after properties change or manual refresh.
        /// </summary>
        public void bDsRefresh_Click(object sender, EventArgs e)
        {
            // Key 0 stands for no selection, and only positive keys are refreshed.
            int dskey = tvwSourceTables.SelectedNode != null ? int.Parse(tvwSourceTables.SelectedNode.Name) : 0;
            if (dskey > 0)
                RefreshDataSource(dskey);
        }

        /// <summary>
        /// Refreshes a data source: queries metadata and updates UI.
        /// </summary>
        public void RefreshDataSource(int dsKey, Add_Activity_Code actCode = Add_Activity_Code.Monitor)
        {
            try
            {
                tNotificationandAccessControl.Stop();

                if (tvwSourceTables.SelectedNode == null)
                {
                    return;
                }
                tvwSourceTables.SelectedNode.SelectedImageIndex = IconCode_Refresh;
                tvwSourceTables.SelectedNode.ImageIndex = IconCode_Refresh;
                bDsAddTable.Enabled = false;

                // A token that was already cancelled is replaced, so the new connect is not
                // cancelled at once by an old request.
                if (Default.cancelToken.Token.IsCancellationRequested)
                {
                    Default.cancelToken.Dispose();
                    Default.cancelToken = new System.Threading.CancellationTokenSource();
                }
                DSDatasource.Connect(dsKey, actCode); // Reconnects the datasource to update metadata.
                SetDSButtonsState(false, false, false, false, false);

                // Source buttons are disabled and the selection is cleared, so the next action
                // starts from a fresh selection.
                tvwSourceTables.SelectedNode = null;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [4483,{0}] - bDsRefresh_Click.", LineNumber(5106))
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false
                    , bDebug_on, false, false);
            }
            finally
            {
                tNotificationandAccessControl.Start();
            }
        }

        /// <summary>
        /// Reloads a DW node of the tree view.
        /// </summary>
        /// <param name="type">Node element type</param>
        /// <param name="key"></param>
        public void ReprintDWNode(int type, int key)
        {
            try
            {
                int dskey = 0;
                if (IsActiveInterface)
                {
                    var newlist = new List<TreeNode>();
                    if (type == IconCode_DSDW)
                    {
                        // Only root nodes are searched, and the search stops at the first root
                        // that has a child named after the key; that root's Name becomes dskey.
                        foreach (TreeNode n in tvwDWTables.Nodes)
                        {
                            if (newlist.Count > 0)
                            {
                                break;
                            }
                            if (n.Parent == null)
                            {
                                foreach (TreeNode tn in n.Nodes)
                                {
                                    if (key.ToString() == tn.Name)
                                    {
                                        newlist.Add(n);
                                        dskey = int.Parse(n.Name);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nodes.Find with false checks only the top-level nodes for the key name.
                        newlist.AddRange(tvwDWTables.Nodes.Find(key.ToString(), false));
                        dskey = key;
                    }
                    TreeNode node = newlist.Count > 0 ? newlist[0] : null;
                    if(node == null && key > 0)
                    {
                        return;
                    }
                    int Icon_DS_Type = 0;
                    using (Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            connection.Open();
                            MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception ex2)
                        {
                            // The first failure to open marks the connection as failed, logs it
                            // and exits the application. When the flag is already set, the error
                            // is only swallowed and the code carries on.
                            if (MainConnector.MetaDataSystem.ConnectionFailure == false)
                            {
                                MainConnector.MetaDataSystem.ConnectionFailure = true;
                                RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + MainConnector.MetaDataSystem.Message_Unable_Connect + ");\r\n\t\t\t\t\t\t\t" + ex2.Message, false, Default.GetExceptionInformation(ex2));
                                Default.DSUtilLog(RefreshControl.ComandResult + " [ReprintDWNode#1]", Default.GetExceptionInformation(ex2), DSConstantArea.ETLExecutableName, IconCode_allEdit, false, bDebug_on, ComandLineAtive, true);
                                Default.ETLExit(0, 12);
                            }
                        }
                        _ = Default.vEntity_LoadedAt;
                        using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand("", connection) { CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds })
                        {
                            // The statement dictionary is refilled for the node's key only, or
                            // with no filter when node is null; the columns of the statements it
                            // lists are then loaded.
                            DSMetaData.FillDictionaryStatement(cmd, "", node == null ? "" : node.Name);
                        }
                        DSMetaData.RecoverStatementColumnsByStatementId(DSMetaData.LstStatementId);
                        if (key > 0)
                        {
                            DSDatasource srcref = Default.dicDataSource[int.Parse(node.Name)];
                            // The DW node named "1", and any node whose parent is named "1", get
                            // the DW icon. Other nodes take the icon for their data source type.
                            if (node.Parent == null && node.Name == "1")
                            {
                                Icon_DS_Type = IconCode_DSDW;
                            }
                            else if (node.Parent != null && node.Parent.Name == "1")
                            {
                                Icon_DS_Type = IconCode_DSDW;
                            }
                            else
                            {
                                Icon_DS_Type = ChooseDSDWIconCode(srcref.vDataSource_TypeID);
                            }
                            TreeNodeCollection tns = node.Nodes;
                            // The data source card is built with the count of statements that
                            // belong to dskey.
                            DSToolkit.GetDsDwCard(Default.dicDataSource[dskey], Default.dicStatement.Count(d => d.Value.vStatement_DataSource_Key == dskey));
                            int selectedStatementBackup = SelectedStatementID;
                            foreach (TreeNode ntable in tns)
                            {
                                // A failure while building one table card is ignored, so the
                                // remaining tables still get their cards.
                                try
                                {
                                    // SelectedStatementID is overwritten for each table. After the
                                    // loop it is set back to its earlier value.
                                    SelectedStatementID = int.Parse(ntable.Name);
                                    SetCardToDWnode(Default.dicStatement[SelectedStatementID].vStatement_Name_Statement, Default.dicStatement[SelectedStatementID].vStatement_ID
                                    , LlControl.ToString(), Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze == 1 ? 1 : 0);
                                }
                                catch { }
                            }
                            SelectedStatementID = selectedStatementBackup;
                        }
                    }
                    // The icon is applied after the connection is closed, and only when a node was
                    // found for a positive key.
                    if (key > 0)
                    {
                        node.SelectedImageIndex = Icon_DS_Type;
                        node.ImageIndex = Icon_DS_Type;
                    }
                    ClearLstParameters();
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [04517,{0}] - ReprintDWNode - {1}", LineNumber(5220), ex.Message), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_allEdit, true, bDebug_on, false, false);
            }
        }

        #endregion Private events
    }
}
