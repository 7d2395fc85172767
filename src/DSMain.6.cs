/*
 * Handles the main form's SQL editor, its table trees and its data-source buttons.
 * TQuery_TextChanged recolours the query text after every edit. It runs ordered regex passes
 * through HighlightPattern, then styles parser-reported errors, and copies the text into
 * DSDesign.tQueryProp. The tree-menu handlers share one guard: when Editmode or StatementModify is
 * TurnON, the user must confirm, SaveInMemory runs, and the action stops if Editmode is still
 * TurnON afterwards. Data-source handlers check MetaDataSystem.ConnectionFailure first, and
 * ReprintDWNode and the clone handler reload statement rows into Default.dicStatement before
 * redrawing nodes. Export builds a cloned, checkable tree with a select-all box.
 */
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace EvveRo
{
    public partial class DSMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Colours every match of the pattern in TQuery by selecting it and setting SelectionColor.
        /// It leaves the last match selected, so the caller must restore the caret afterwards. The
        /// regex is built anew on each call, and matching is case-insensitive unless the caller
        /// passes other options. adjustSize is added to each match length and may be negative to
        /// colour only a prefix of the match.
        /// </summary>
        private void HighlightPattern(string pattern, Color color,
                                 RegexOptions options = RegexOptions.IgnoreCase,
                                 int adjustSize = 0)
        {
            Regex regex = new Regex(pattern, options);
            // All matches come from one snapshot of the text. Colouring does not change the
            // characters, so every Index stays valid while the loop runs.
            foreach (Match match in regex.Matches(this.TQuery.Text))
            {
                // With adjustSize -4 and a match ", FROM" (length 6) at index 10, the selection is
                // index 10 with length 2. Only the comma and the space get the colour.
                this.TQuery.Select(match.Index, match.Length + adjustSize);
                this.TQuery.SelectionColor = color;
            }
        }
        /// <summary>
        /// Restyles the whole query on each text change. Passes run in a fixed order and each one
        /// overwrites earlier colours on overlapping text. So a keyword inside a comment ends green
        /// and a parser error ends red, bold and underlined.
        /// </summary>
        private void TQuery_TextChanged(object sender, EventArgs e)
        {
            // Saved first because every highlight pass moves the selection, and the caret must be
            // put back where the user was typing.
            int currentCursorPosition = TQuery.SelectionStart;

            try
            {
                // Painting stays suspended while the regex passes repaint selections, and resumes
                // before the parser-error styling.
                SuspendDrawing(this.TQuery);
                // Reset color
                this.TQuery.SelectAll();
                // Black colour and the regular font below clear the bold and underline left by an
                // earlier run's error styling.
                this.TQuery.SelectionColor = Color.Black;
                TQuery.SelectionFont = new Font(TQuery.Font, FontStyle.Regular);
                // Builds one character class from the escaped SqlMetacharacters, so each single
                // metacharacter is matched on its own and coloured gray.
                HighlightPattern($@"[{string.Join("", EvveRo.RENBELIX.DSKeyword.SqlMetacharacters.Select(Regex.Escape))}]", Color.Gray); // SQL Metacharacters
                // Keywords match only as whole words followed by whitespace, '[' or '('. The
                // lookbehind skips a word after an unclosed '[', and the final lookahead skips it
                // when a ']' follows before any '['. So "[select]" stays black, and a keyword at
                // the very end of the text is not coloured.
                HighlightPattern($@"\b(?<!\[[^\]]*)({string.Join("|", EvveRo.RENBELIX.DSKeyword.ResrvSqlKeyWord)})(?=\s|[\[]|\()(?![^\[]*\])", Color.Blue); // Keywords
                // Same bracket and follow rules as the keyword pass, applied to the function list
                // in magenta. It runs after keywords, so a word in both lists ends magenta.
                HighlightPattern($@"\b(?<!\[[^\]]*)({string.Join("|", EvveRo.RENBELIX.DSKeyword.ResrvSqlFunction)})(?=\s|[\[]|\()(?![^\[]*\])", Color.Magenta); // Functions
                // Operators are regex-escaped before joining, unlike keywords and functions, so
                // their symbol characters match literally.
                HighlightPattern($@"\b(?<!\[[^\]]*)({string.Join("|", EvveRo.RENBELIX.DSKeyword.ResrvSqlOperator.Select(Regex.Escape))})(?=\s|[\[]|\()(?![^\[]*\])", Color.Gray); // Keywords[Gray] Operator
                // Matches an optional N prefix and the shortest run up to the next quote. The
                // lookarounds skip quotes right after an opening '[' or right before a closing
                // ']'.
                HighlightPattern(@"(?<!\[\s*)N?'(.*?)(?<!\s\]')'(?!\s*\])", Color.Red); // String Literal '()'
                // Multiline makes $ match at each line end, so a -- comment is coloured only to
                // the end of its own line.
                HighlightPattern(@"--.*$", Color.Green, RegexOptions.Multiline); // Comments --
                // Multiline does not let '.' cross line breaks, so only the whitespace groups next
                // to the delimiters can span lines. The text between them must stay on one line.
                HighlightPattern(@"/\*(\s*).*?\*(\s*)/", Color.Green, RegexOptions.Multiline); // Comments /* */
                // Marks a comma directly before FROM. The -4 trims the four letters of FROM, so ",
                // FROM" (length 8) colours only ",   " red.
                HighlightPattern(@"\,\s*\bFROM\b", Color.Red, RegexOptions.IgnoreCase, -4);
                // Flags two consecutive dots, plus any trailing whitespace, in red unless they sit
                // inside square brackets.
                HighlightPattern(@"(?<!\[[^\]]*)\.\.\s*(?![^\[]*\])", Color.Red); // Errors double point
                // Flags two or more consecutive commas in red, with the same bracket exclusion as
                // the double-dot pass.
                HighlightPattern(@"(?<!\[[^\]]*)\,\,+\s*(?![^\[]*\])", Color.Red); // Errors double comma


                // Painting resumes here, before the parser-error styling below.
                this.ResumeDrawing(this.TQuery);

                // Detect and apply custom error styling for structural S
                var errors = ParseSQLServerSyntax(this.TQuery.Text);
                // Each error tuple gives a start and end offset in the text. That span is set red,
                // bold and underlined, keeping the current font family and size. For example,
                // start 20 and end 26 style six characters.
                if (errors.Count > 0)
                {
                    foreach (var (message, start, end, line) in errors)
                    {
                        TQuery.SelectionStart = start;
                        TQuery.SelectionLength = end - start;
                        TQuery.SelectionColor = Color.Red;
                        var currentFont = TQuery.SelectionFont;
                        var newStyle = FontStyle.Bold | FontStyle.Underline;
                        TQuery.SelectionFont = new Font(
                            currentFont.FontFamily,
                            currentFont.Size,
                            newStyle
                        );
                    }
                }
                // Puts the caret back only after every pass, so typing continues at the saved
                // position with nothing selected.
                this.TQuery.SelectionStart = currentCursorPosition;
                TQuery.SelectionLength = 0;
            }
            catch
            { }
            // Sits outside the try, so the design form's query copy is refreshed even when styling
            // threw and the exception was swallowed.
            DSDesign.tQueryProp = TQuery.Text;
        }
        private void cFreeze_CheckedChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Toggles IsParse and shows the matching image and tooltip. Design_Click reads IsParse
        /// after its dialog closes to decide whether to recover source columns again.
        /// </summary>
        private void bParse_Click(object sender, EventArgs e)
        {
            if (IsParse == true)
            {
                bParse.Image = (Image)Properties.Resources.ParseOFF_c;
                IsParse = false;
                toolTipBtn.SetToolTip(bParse, "Parse OFF\r\nClick Confirm to retain changes, no parsing.");
            }
            else
            {
                bParse.Image = (Image)Properties.Resources.ParseON_c;
                IsParse = true;
                toolTipBtn.SetToolTip(bParse, "Parse ON\r\nClick Confirm to parse and retain changes.");
            }
        }
        /// <summary>
        /// Opens Explorer on the work directory, the same target as PathWork_Click.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }
        private void PathWork_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryWork);
        }
        /// <summary>
        /// Opens Explorer on the application directory rather than the work directory.
        /// </summary>
        private void PathApp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("explorer.exe", Default.PathDirectoryName);
        }
        /// <summary>
        /// On each tick, runs the ping-table load first and then refreshes the notification
        /// display.
        /// </summary>
        private void tProcessExecutionNotification_Tick(object sender, EventArgs e)
        {
            EvveRo.RENBELIX.DSTimers.LoadPingTableON();
            ProcessExecutionNotificationDisplay();
        }
        /// <summary>
        /// Toggles the freeze flag of a table, and acts only on level-1 nodes, which are tables
        /// under a data-source root. Pending edits go through the shared confirm-and-save guard
        /// first. The stored flag is written and edit state changed only when the toggled value
        /// differs from Work_Ctrl_isFreeze.
        /// </summary>
        private void FreezeTable1_Click(object sender, EventArgs e)
        {
            if (tvwDWTables.SelectedNode != null && tvwDWTables.SelectedNode.Level == 1)
            {
                if (Editmode == (int)Default.ControlFlow.TurnON || StatementModify == (int)Default.ControlFlow.TurnON)
                {
                    if (System.Windows.Forms.MessageBox.Show("Confirm changes and Freeze Table?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                        if (Editmode == (int)Default.ControlFlow.TurnON)
                            return;
                    }
                    else
                        return;
                }
                // The flag is stored as 1 or 0. For example, bFreeze false with stored 0 becomes
                // true, 1 differs from 0, so 1 is written.
                this.bFreeze = !this.bFreeze;
                // The dictionary is indexed by SelectedStatementID, not by the selected node's
                // Name, so that field must already point at the table being frozen.
                if (Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze != (this.bFreeze == true ? 1 : 0))
                {
                    Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze = (this.bFreeze == true ? 1 : 0);
                    if (Editmode == (int)Default.ControlFlow.TurnON)
                        this.bConfirm();
                    // With editing off, the change is left pending: Editmode becomes
                    // UserIsNotConfirming and StatementStatus ToBeSaved, so it is written at a
                    // later save.
                    if (Editmode == (int)Default.ControlFlow.TurnOFF)
                    {
                        Editmode = (int)Default.ControlFlow.UserIsNotConfirming;
                        StatementStatus = (int)Default.ControlFlow.ToBeSaved;
                    }
                    Edit_display();
                }
                // Every freeze toggle that reaches here marks the statement as being edited,
                // whether or not the stored flag changed.
                if (Default.dicStatement[SelectedStatementID].Work_UI_IsEditing == false)
                {
                    Default.dicStatement[SelectedStatementID].Work_UI_IsEditing = true;
                }

                FreezeTableShow();
                return;
            }
        }
        /// <summary>
        /// Copies the query text to DSDesign first, then expands the selected node's columns. The
        /// returned node's Name is parsed as the statement id whose source columns are recovered.
        /// </summary>
        private void Show_Columns_Click(object sender, EventArgs e)
        {
            TreeNode tnSelected = tvwDWTables.SelectedNode;
            DSDesign.tQueryProp = TQuery.Text;
            TreeNode tnDW = ExpandTableColumnsDWTreeViewFast(tnSelected, false);
            RecoverDwSourceColumn(int.Parse(tnDW.Name));
            tvwDWTables.SelectedNode.Expand();
        }
        /// <summary>
        /// After a yes, walks every data-source root and each of its direct children, expanding
        /// columns and recovering source columns per table node. Every table is visited, which is
        /// why the prompt warns it can take minutes.
        /// </summary>
        private void ShowAllColumns_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Load all columns? This can take minutes.", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
            {
                foreach (TreeNode tnDataSource in tvwDWTables.Nodes)
                {
                    foreach (TreeNode tnDW in tnDataSource.Nodes)
                    {
                        ExpandTableColumnsDWTreeViewFast(tnDW, false);
                        if (tnDW.Level == 1)
                        {
                            RecoverDwSourceColumn(int.Parse(tnDW.Name));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the shared pending-edit guard, then collapses the whole table tree and swaps the
        /// menu image.
        /// </summary>
        private void Collapse_Click(object sender, EventArgs e)
        {
            if (Editmode == (int)Default.ControlFlow.TurnON || StatementModify == (int)Default.ControlFlow.TurnON)
            {
                if (System.Windows.Forms.MessageBox.Show("Confirm changes and Collapse Tree?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == (int)Default.ControlFlow.TurnON)
                        return;
                }
                else
                    return;
            }
            this.tvwDWTables.CollapseAll();
            MenuTargetTable.Items["Collapse"].Image = (Image)Properties.Resources.target_collapse;
            return;
        }
        /// <summary>
        /// Uses the shared pending-edit guard, then expands the whole table tree and swaps the menu
        /// image.
        /// </summary>
        private void Expand_Click(object sender, EventArgs e)
        {
            if (Editmode == (int)Default.ControlFlow.TurnON || StatementModify == (int)Default.ControlFlow.TurnON)
            {
                if (System.Windows.Forms.MessageBox.Show("Confirm changes and Expand Tree?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                    if (Editmode == (int)Default.ControlFlow.TurnON)
                        return;
                }
                else
                    return;
            }
            this.tvwDWTables.ExpandAll();
            MenuTargetTable.Items["Expand"].Image = (Image)Properties.Resources.target_expand;
            return;
        }
        /// <summary>
        /// Opens the design dialog for the table owning the selected node. It returns early for a
        /// disabled button, no selection, a root node or an empty query.
        /// </summary>
        private void Design_Click(object sender, EventArgs e)
        {
            if (!b_Design.Enabled)
                return;
            if (tvwDWTables.SelectedNode == null)
                return;
            try
            {
                if (tvwDWTables.SelectedNode.Level == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Root DW nodes cannot be updated, only tables.", "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (string.IsNullOrEmpty(TQuery.Text.Trim()))
                {
                    return;
                }
                // A level-1 node is the table itself, and a level-2 node is a column, so its
                // parent is the table. Deeper nodes resolve to a non-table node and are rejected
                // at the level check below.
                TreeNode tnDW = tvwDWTables.SelectedNode.Level == 1 ? tvwDWTables.SelectedNode : tvwDWTables.SelectedNode.Parent;
                if (tnDW == null)
                    return;
                if (Editmode == (int)Default.ControlFlow.TurnON || StatementModify == (int)Default.ControlFlow.TurnON)
                {
                    if (System.Windows.Forms.MessageBox.Show("Confirm changes and open Design ?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(tnDW.Name));
                        if (Editmode == (int)Default.ControlFlow.TurnON)
                            return;
                    }
                    else
                        return;
                }
                lTurnOffBuildColumnsList();
                DSDesign oDSDesign = new DSDesign
                {
                    CurrentTreeNode = tnDW,
                    tPK = string.Empty
                };

                // Builds the label from the parent and table text; for example, parent "Sales" and
                // table "Orders" give "(Sales.Orders)".
                this.lSchemaname.Text = (tnDW.Parent != null ? "(" + tnDW.Parent.Text + "." : "(") + tnDW.Text + ")";
                oDSDesign.lblTableNameProp = this.lSchemaname.Text;
                DSDesign.tQueryProp = this.TQuery.Text;
                DSDesign.SourceTableForDW = this.tvwSourceTables;
                int statetementId = int.Parse(tnDW.Name);
                Default.InsTablename = Default.dicStatement[statetementId].vStatement_DsTableName;
                // The data-source key comes from Default.CurrentDataSourceKeyDW, not from the tree
                // node, and decides the connection check just below.
                oDSDesign.DsKeyNode = Default.CurrentDataSourceKeyDW;
                DSDesign.isDataSourceConnected = VerifyDataSourceIsConnected(oDSDesign.DsKeyNode);
                if (tnDW.Level == 1)
                {
                    ExpandTableColumnsDWTreeViewFast(tnDW, true);
                    oDSDesign.tnColumns = tnDW.Nodes;
                }
                else if (tnDW.Level == 2)
                    oDSDesign.tnColumns = tnDW.Parent.Nodes;
                else
                    return;
                // The dialog opens only when the statement already has columns. Otherwise the user
                // only gets a log entry that source columns are unavailable.
                if (Default.dicStatement[statetementId].vStamentColumnsList.Count > 0)
                {
                    // Both timers stop while the modal dialog is open and restart after it closes,
                    // whatever the dialog result.
                    EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog.Stop();
                    tNotificationandAccessControl.Stop();

                    if (oDSDesign.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    {
                        // The PK warning shows only when LlControl is 3 and the dialog returned no
                        // primary key.
                        PKRequired.Visible = LlControl == 3 && string.IsNullOrEmpty(oDSDesign.tPK) ? true : false;
                        StatementStatus = (int)Default.ControlFlow.ToBeSaved;
                        // A trailing comma is trimmed, so "Id,Code," becomes "Id,Code".
                        tPK.Text = oDSDesign.tPK.TrimEnd(',');
                        // The red dot appears when the design made a structural change or the
                        // statement was already marked as being edited.
                        if (IsStructuralModification(statetementId) || Default.dicStatement[statetementId].Work_UI_IsEditing == true)
                            SetEditedTableRedDot(true);
                        if (IsParse == true)
                        {
                            RecoverDwSourceColumn(statetementId);
                        }
                        Edit_display();
                    }

                    EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog.Start();
                    tNotificationandAccessControl.Start();
                }
                else
                {
                    Default.DSUtilLog("Source columns or/and formats of the table " + Default.dicStatement[statetementId].vStatement_Name_Statement + " are currently not available.", "", Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, false, false, true, 0, 0);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 1077,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }
        /// <summary>
        /// Starts an upload refresh. A level-1 table whose statement check returns true stops here,
        /// and so does a recorded metadata connection failure. Otherwise it refreshes and switches
        /// the user watchdog on; any exception, such as no selected node, is logged.
        /// </summary>
        private void b_Upload_Click(object sender, EventArgs e)
        {
            try
            {
                if (tvwDWTables.SelectedNode.Level == 1 && ValidateSQLStatementEmpty())
                    return;
                if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure == true)
                {
                    Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, DSMain.IconCode_append, false, false, false, true, 0, 0);
                    return;
                }
                RefreshNow();
                EvveRo.RENBELIX.DSInstanceControl.CTL_UI_WDogEnabled = true;
                EvveRo.RENBELIX.DSTimers.AsyncUICntrlUserWatchDog_On();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 1078,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }
        /// <summary>
        /// Parses the selected source node's Name as the data-source key and opens its
        /// configuration. No selection or a non-numeric name ends in the logged catch.
        /// </summary>
        private void bDsProperties_Click(object sender, EventArgs e)
        {
            try
            {
                if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure == true)
                {
                    Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, DSMain.IconCode_append, false, false, false, true, 0, 0);
                    return;
                }
                int DSkey = int.Parse(tvwSourceTables.SelectedNode.Name);
                ConfigUISource(DSkey);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] - bDsProperties_Click.", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, false);
            }
        }
        /// <summary>
        /// Reconnects the selected data source. It shows the refresh icon on the node and disables
        /// the add-table button while connecting.
        /// </summary>
        private void bDsRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                int dsKey = tvwSourceTables.SelectedNode != null ? int.Parse(tvwSourceTables.SelectedNode.Name) : 0;
                if (tvwSourceTables.SelectedNode == null)
                    return;
                tvwSourceTables.SelectedNode.SelectedImageIndex = DSMain.IconCode_Refresh;
                tvwSourceTables.SelectedNode.ImageIndex = DSMain.IconCode_Refresh;
                bDsAddTable.Enabled = false;
                // A CancellationTokenSource cannot be reset once cancelled, so a cancelled one is
                // replaced. Otherwise the new connection would start with cancellation already
                // requested.
                if (Default.cancelToken.Token.IsCancellationRequested)
                {
                    Default.cancelToken.Dispose();
                    Default.cancelToken = new CancellationTokenSource();
                }
                EvveRo.RENBELIX.Model.DSDatasource.Connect(dsKey);
                // All data-source buttons are disabled and the selection cleared until a node is
                // selected again.
                SetDSButtonsState(false, false, false, false, false);
                tvwSourceTables.SelectedNode = null;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [4483,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] - bDsRefresh_Click.", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, false);
            }
        }
        /// <summary>
        /// Redraws the table cards under one data-source root, and only while the UI is active.
        /// Find is called without searching children, so only top-level nodes whose key equals
        /// dskey are considered.
        /// </summary>
        public void ReprintDWNode(string type, string dskey)
        {
            try
            {
                if (EvveRo.RENBELIX.DSConstantArea.UIAtive == true)
                {
                    TreeNode tnDSMain = tvwDWTables.Nodes.Find(dskey, false).Length > 0 ? tvwDWTables.Nodes.Find(dskey, false)[0] : null;
                    if (tnDSMain == null)
                        return;
                    int iconCode = 0;
                    var savedStatementID = SelectedStatementID;
                    // On the first failed open, it sets ConnectionFailure, logs and exits the
                    // program. If the flag was already set, it continues without logging.
                    using (SqlConnection oCn = new SqlConnection(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            oCn.Open();
                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception exc)
                        {
                            if (!EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                                EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + Default.gAppCnstMessIPv4Metadata + ");\r\n\t\t\t\t\t\t\t" + exc.Message);
                                Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult + " [ReprintDWNode#1]", Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, DSMain.IconCode_allEdit, false, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true);
                                Default.ETLExit();
                            }
                        }
                        string entityLoadDateReference = Default.vEntity_LoadedAt;
                        // entity children
                        using (SqlCommand oCmd = new SqlCommand(Default.ctrlSQLStatementBlock, oCn))
                        {
                            // A timeout of 0 lets the statement query run without a time limit.
                            oCmd.CommandTimeout = 0;
                            // Reloads this data source's statement rows into Default.dicStatement,
                            // which the loop below reads.
                            Default.FillDictionaryStatement(oCmd, "", tnDSMain.Name);
                        }
                        EvveRo.RENBELIX.Model.DSDatasource oDataSource = Default.dicDataSource[int.Parse(tnDSMain.Name)];
                        Default.RecoverStatementColumnsByStatementId(EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId);
                        // Node "1", or a node whose parent is "1", gets the icon for type -1. Any
                        // other node gets the icon for its data source's type id.
                        if (tnDSMain.Parent == null && tnDSMain.Name == "1")
                        {
                            iconCode = this.ChooseDWIconCode(-1);
                        }
                        else if (tnDSMain.Parent != null && tnDSMain.Parent.Name == "1")
                        {
                            iconCode = this.ChooseDWIconCode(-1);
                        }
                        else
                        {
                            iconCode = this.ChooseDWIconCode(oDataSource.vDataSource_TypeID);
                        }
                        TreeNodeCollection tnTables = tnDSMain.Nodes;
                        // Passes the data source and the number of statements in dicStatement that
                        // belong to it.
                        EvveRo.RENBELIX.Model.DSToolkit.GetDsDwCard(Default.dicDataSource[int.Parse(dskey)], Default.dicStatement.Count(d => d.Value.vStatement_DataSource_Key == (int.Parse(dskey))));
                        foreach (TreeNode tn in tnTables)
                        {
                            try
                            {
                                // The loop sets SelectedStatementID to each table under this node;
                                // the previous value is restored after the node is redrawn.
                                SelectedStatementID = int.Parse(tn.Name);
                                // Redraws a table's card only when its last refresh is at or after
                                // the entity load time. A parse failure or a missing dictionary
                                // entry skips just that table.
                                if (DateTime.Parse(Default.dicStatement[SelectedStatementID].LastDataRefreshAt) >= DateTime.Parse(entityLoadDateReference))
                                {
                                    this.SetCardToDWnode(Default.dicStatement[SelectedStatementID].vStatement_Name_Statement,
                                        Default.dicStatement[SelectedStatementID].vStatement_ID, LlControl.ToString(),
                                        Default.dicStatement[SelectedStatementID].Work_Ctrl_isFreeze == (int)Default.ControlFlow.TurnON ? (int)Default.ControlFlow.TurnON : (int)Default.ControlFlow.TurnOFF
                                        );
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    // Restores the selection saved before the loop and applies the chosen icon.
                    SelectedStatementID = savedStatementID;
                    tnDSMain.SelectedImageIndex = iconCode;
                    tnDSMain.ImageIndex = iconCode;
                    // Clears the three id lists so the next metadata load starts without leftover
                    // ids.
                    EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstObjectId =
                    EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstDataSourceId =
                    EvveRo.RENBELIX.DatabaseObjects.MetaData.DSMetaData.LstStatementId = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [04517,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] - ReprintDWNode - {ex.Message}", Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, true, ds.tools.lib.DSLog.bDebug_on, false, false);
            }
        }
        /// <summary>
        /// Clones the selected data source in the metadata database, then rebuilds both trees
        /// around the new key. It stops on a recorded metadata failure or when bDsDelete is
        /// disabled. Only root nodes ask for confirmation.
        /// </summary>
        private void bCloneSource_Click(object sender, EventArgs e)
        {
            if (EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure == true)
            {
                Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata, "", Default.gAppCnstETLProdNam, DSMain.IconCode_append, false, false, false, true, 0, 0);
                return;
            }
            if (!bDsDelete.Enabled)
                return;

            lTurnOffBuildColumnsList();
            try
            {
                if (tvwSourceTables.SelectedNode == null)
                    return;
                if (tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Parent == null)
                    if (System.Windows.Forms.MessageBox.Show("Do you want Cloned this datasource?", "Clone confirmed?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        return;
                int DsKeySource = int.Parse(tvwSourceTables.SelectedNode.Name);
                // The clone call returns the new data-source key, and only a value above zero is
                // treated as success.
                int newKeyDs = ds.tools.lib.DSClone.CloneDatabase
                (
                    int.Parse(Default.vEntity_Key),
                    DsKeySource,
                    EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings
                );
                if (newKeyDs > 0)
                {
                    // Both tree selections are cleared before the dictionaries and nodes are
                    // rebuilt, so neither tree keeps pointing at a node about to change.
                    tvwSourceTables.SelectedNode = tvwDWTables.SelectedNode =
                    null;
                    Default.FillDictionaryDatasource(newKeyDs);
                    Default.DSUtilLog(EvveRo.RENBELIX.DSSecurity.User_UserName + ",Clone Databese: " + Default.dicDataSource[newKeyDs].vDataSource_Name + ".", "", Default.gAppCnstETLProdNam, 100, true, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, false);
                    AcceptNewDatasource(newKeyDs);
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[newKeyDs.ToString()];
                    using (SqlConnection oCn = new SqlConnection(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        {
                            oCn.Open();
                            EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = false;
                        }
                        catch (Exception exc)
                        {
                            if (!EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
                            {
                                EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure = true;
                                EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.SetMessageResult("[DS ERROR: 0400E] -  " + Default.gAppCnstMessIPv4Metadata + ");\r\n\t\t\t\t\t\t\t" + exc.Message);
                                Default.DSUtilLog(EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.ComandResult + " [bCloneSourceClick#1]", Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, DSMain.IconCode_allEdit, false, ds.tools.lib.DSLog.bDebug_on, EvveRo.RENBELIX.DSConstantArea.ComandLineAtive, true);
                                Default.ETLExit();
                            }
                        }
                        // dicStatement is cleared completely and then refilled with only the new
                        // data source's statements before AddAllDwNodes rebuilds the table tree.
                        using (SqlCommand oCmd = new SqlCommand(Default.ctrlSQLStatementBlock, oCn))
                        {
                            oCmd.CommandTimeout = 0;
                            Default.dicStatement.Clear();
                            Default.FillDictionaryStatement(oCmd, "", newKeyDs.ToString());
                        }
                    }
                    AddAllDwNodes();
                    tvwDWTables.SelectedNode = tvwDWTables.Nodes[newKeyDs.ToString()];
                    tvwSourceTables.SelectedNode = tvwSourceTables.Nodes[newKeyDs.ToString()];
                    // Reuses the properties handler, which reads the source node just selected, to
                    // open the new data source's configuration.
                    bDsProperties_Click(sender, e);
                }
                else
                {
                    Default.DSUtilLog($"DS Error [ 3760,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] cloning the datasource.", "", Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, true);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [ 3761,{EvveRo.RENBELIX.DSToolkitBase.LineNumber()}] cloning the datasource.", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }
        /// <summary>
        /// Runs on the worker thread. The reload touches controls, so it is marshalled to the UI
        /// thread with Invoke, which blocks the worker until it finishes.
        /// </summary>
        private void bwMain_DoWork(object sender, DoWorkEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    ReloadMetadataTablesDisplay();
                });
            }
            else
            {
                ReloadMetadataTablesDisplay();
            }
        }
        /// <summary>
        /// Uses the shared pending-edit guard, then hides the back panel and places the export
        /// button where the close button sits. It then overlays a cloned, checkable copy of the
        /// table tree.
        /// </summary>
        private void exportStructureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (Editmode == (int)Default.ControlFlow.TurnON || StatementModify == (int)Default.ControlFlow.TurnON)
                {
                    if (System.Windows.Forms.MessageBox.Show("Confirm changes and open Export Structure Form?", this.Text.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        SaveInMemory(int.Parse(tvwDWTables.SelectedNode.Name));
                        if (Editmode == (int)Default.ControlFlow.TurnON)
                            return;
                    }
                    else
                        return;
                }
                this.pback.Enabled = false;
                this.pback.SendToBack();
                this.pExpBtn.Location = this.Form_Close.Location;
                this.pExpBtn.Visible = true;
                this.pExpBtn.BringToFront();

                StartCloneTreeView(this.tvwDWTables);
                return;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [Export Structure - {EvveRo.RENBELIX.DSToolkitBase.LineNumber()}]  Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, (int)DSLogLevel.Normal, false, ds.tools.lib.DSLog.bDebug_on, false, true);
            }
        }
        /// <summary>
        /// Creates the select-all box just above the given tree, using the IconCode_XLSs and
        /// Iconcode_DS_View constants as vertical offset and height. Its handler checks or unchecks
        /// every node of the clonedTreeView field, not the parameter.
        /// </summary>
        public CheckBox CreateSelectAllCheckBox(TreeView treeView)
        {
            var checkBoxSelectAll = new CheckBox()
            {
                Text = "Export all entity structures",
                Font = new Font(this.TQuery.Font, FontStyle.Bold),
                AutoSize = false,
                Location = new System.Drawing.Point(treeView.Location.X, treeView.Location.Y - DSMain.IconCode_XLSs),
                Size = new System.Drawing.Size(200, DSMain.Iconcode_DS_View)

            };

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
        /// Sets the flag on the node and then on each descendant, depth first.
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
        /// clonedTreeView must be assigned before the checkbox is created, because the checkbox
        /// handler reads that field. The tree is brought to front last, so it stays on top where
        /// the two overlap.
        /// </summary>
        public void StartCloneTreeView(EvveRo.CustomControls.TreeViewFast originalTreeView)
        {
            try
            {
                clonedTreeView = CloneTreeView(originalTreeView);

                bringJobs = CreateSelectAllCheckBox(clonedTreeView);      // recria o CheckBox
                this.Controls.Add(bringJobs);

                this.Controls.Add(clonedTreeView);

                bringJobs.BringToFront();
                clonedTreeView.BringToFront();
                clonedTreeView.Refresh();
                clonedTreeView.Enabled = true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A checked or unchecked root with children passes its state down to them. A child node
        /// lets CheckParentNode update its parent, and a root without children needs no further
        /// work.
        /// </summary>
        private void clonedTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Level == 0)
            {
                if (e.Node.Nodes.Count > 0)
                    CheckAllChildNodes(e.Node, e.Node.Checked);
            }
            else
            {
                CheckParentNode(e.Node);
            }
        }
    }
}
