/*
 * Drives two tree views on this form and the syncing of SQL views between the warehouse connection
 * and the statements kept in the metadata store. Expanding a node fills its children on demand:
 * warehouse-tree nodes are cleared and rebuilt on every expand, while a source-tree data source
 * reloads only when it holds one child or the loading placeholder. The synchronize menu item runs
 * SynchronizeViews, which clears four shared dictionaries and asks DSSync for an action. It then
 * works through those dictionaries in a fixed order: warehouse views into the model, model views
 * into the warehouse, then the two merge sets. Each step records view names in success or error
 * lists, which are logged at the end, and writes the Statement row with VersionSequential 0 and
 * its cached entry in Default.dicStatement.
 */
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using EvveRo.GALVAZA.Mains;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing.Text;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Web.UI;
using System.Windows.Forms;
using System.Xml.XPath;
using static EvveRo.RENBELIX.DSToolkitBase;

namespace EvveRo
{
    public partial class DSMain
    {
        /// <summary>
        /// Fills the node from its statement first; the non-forced tvwDwExpand that follows only
        /// drops a loading placeholder, so the children just built are kept.
        /// </summary>
        private void tvwDWTables_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            FillColumnsNodesWithStatement(e.Node);
            tvwDwExpand(e.Node);
        }

        /// <summary>
        /// Prepares a DSDesign instance only as a carrier for the primary key text, the node and
        /// keysOrder. Statement columns are added under a level-1 node only when IsParse is set.
        /// </summary>
        private void FillColumnsNodesWithStatement(TreeNode node)
        {
            try
            {
                var designForm = new DSDesign();
                // Errors while copying the key text or node are ignored, so CurrentTreeNode can
                // stay null and the level-1 branch below is skipped.
                try { designForm.tPK = tPK.Text; if (node != null) { designForm.CurrentTreeNode = node; } }
                catch { }
                // Static DSDesign members are shared by every DSDesign instance, so they are set
                // here before the expansion code reads them.
                DSDesign.tQueryProp = DSCMapping.RemoveSqlComments(TQuery.Text);
                DSDesign.SourceTableForDW = tvwSourceTables;         // Save the state of source tables for future check.

                // The primary-key warning shows only in control mode 3 with an empty key box; in
                // any other mode it is hidden even if the key is empty.
                PKRequired.Visible = LlControl == 3 && string.IsNullOrEmpty(designForm.tPK);
                // Only level-1 nodes, the statements under a data source, carry a numeric id as
                // their key; level-0 nodes are skipped.
                if (designForm.CurrentTreeNode != null && designForm.CurrentTreeNode.Level == 1)
                {
                    // A node key that is not an integer throws here and ends in the log call in
                    // the catch block.
                    var liStatId = int.Parse(designForm.CurrentTreeNode.Name);
                    if (IsParse)   // Parsing procedures.
                    {
                        RecoverDwSourceColumn(liStatId);
                        var savedNode = node;
                        // Expanding the statement can change the selection, so the node is
                        // selected again afterwards.
                        ExpandTableDWfromStatement(node, designForm.keysOrder);
                        tvwDWTables.SelectedNode = savedNode;              // Return the focus to the DW Item.
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog($"DS Error [5345,{LineNumber(6345)}] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false);
            }
        }

        /// <summary>
        /// Returns early when the form or tree is disposed, so nothing is rebuilt during teardown.
        /// </summary>
        private void tvwDWTables_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (this.IsDisposed || tvwDWTables.IsDisposed) return;

            // Runs the select handler before the forced rebuild, so the expanding node goes
            // through the same handling as a selected one.
            tvwDWTables_BeforeSelect(sender, e);
            tvwDwExpand(e.Node, true);
        }

        /// <summary>
        /// Without force it only removes the loading placeholder. With force it discards the node's
        /// children and rebuilds them: a level-0 data source reloads its tables, and a level-1
        /// statement refills its columns.
        /// </summary>
        public void tvwDwExpand(TreeNode node, bool force = false)
        {
            if (node.Level == 0)
            {
                if (node.Nodes.ContainsKey(LOADING_TEXT_NODE))
                {
                    tvwDWTables.Nodes.RemoveByKey(LOADING_TEXT_NODE);
                }

                if (force)
                {
                    node.Nodes.Clear();
                    // AddTablesToDSinDW takes the tree as a ref object, so the control is passed
                    // through a local variable.
                    object tree = tvwDWTables;
                    AddTablesToDSinDW(node.Name, ref tree, true);
                }
            } else if (node.Level == 1)
            {
                if (node.Nodes.ContainsKey(LOADING_TEXT_NODE))
                {
                    tvwDWTables.Nodes.RemoveByKey(LOADING_TEXT_NODE);
                }

                if (force)
                {
                    // Clearing first stops FillColumnsNodesWithStatement from adding columns next
                    // to the old ones.
                    node.Nodes.Clear();
                    FillColumnsNodesWithStatement(node);
                }
            }
        }

        /// <summary>
        /// Sets the synchronize item only while a node is selected; with no selection it keeps its
        /// last visibility.
        /// </summary>
        private void MenuDataSource_Opening(object sender, CancelEventArgs e)
        {
            if (tvwSourceTables.SelectedNode != null) {
                // Only the node keyed "1", the data source whose views are synced, offers the
                // synchronize command.
                MenuDataSource.Items["synchronizeToolStripMenuItem"].Visible = tvwSourceTables.SelectedNode.Name == "1";
            }
        }

        private void tvwDWTables_AfterExpand(object sender, TreeViewEventArgs e)
        {
            tvwDWTables_AfterSelect(sender, e);
        }

        private void tvwSourceTables_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Level == 0)
            {
                // A single child is treated like the placeholder, so a data source with exactly
                // one table reloads on each expand.
                if (e.Node.Nodes.Count == 1 || e.Node.Nodes.ContainsKey(LOADING_TEXT_NODE))
                {
                    e.Node.Nodes.Clear();
                    LoadAllTableForDataSources(tvwSourceTables, int.Parse(e.Node.Name));
                }
            }
        }

        /// <summary>
        /// Runs its whole body on the UI thread through Invoke. The lambda is async void, so Invoke
        /// returns at the first await and the Task ends then, before the sync finishes.
        /// </summary>
        private async Task SynchronizeViews()
        {
            this.Invoke(new Action(async () => {
                ResetDictionaries(out var listViewsWithError, out var listViewsSyncFromDW, out var listViewsSyncFromETL, out var listViewsMergedFromDW, out var listViewsMergedFromETL);

                try
                {
                    tvwDWTables.Nodes["1"].ImageIndex = IconCode_Refresh;
                    tvwDWTables.Nodes["1"].SelectedImageIndex = IconCode_Refresh;

                    // The key from RemoteSelectDwViews is given to DSSync as its ProtocolKey
                    // before StartSync runs.
                    long key = RemoteSelectDwViews();
                    var sync = new DSSync { ProtocolKey = key };
                    var action = await sync.StartSync();

                    if (action != SyncAction.None)
                    {
                        // A merge needs the user's OK in the DSSync dialog; cancelling leaves the
                        // dictionaries unapplied.
                        if (SyncAction.Merge == action && sync.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }

                        // The order matters: views from the warehouse are added to the source tree
                        // first, then model views are written to the warehouse, then the merge
                        // sets are applied.
                        if (Default.dicDW.Count > 0)
                        {
                            SynchronizeViewFromDW(listViewsWithError, listViewsSyncFromDW);
                        }

                        if (Default.dicETL.Count > 0)
                        {
                            SynchronizeViewFromETL(listViewsWithError, listViewsSyncFromETL);
                        }

                        MergeFromDwToETL(listViewsWithError, listViewsMergedFromDW);
                        MergeFromEtlToDw(listViewsWithError, listViewsMergedFromETL);

                        ShowMessageForFail(listViewsWithError);
                        ShowMessageForSuccess(listViewsSyncFromDW, listViewsSyncFromETL, listViewsMergedFromDW, listViewsMergedFromETL);
                    }
                    else
                    {
                        // Shown only when all four dictionaries are empty; the two messages above
                        // are logged only when their lists are non-empty.
                        ShowMessageForNoChanges();
                    }

                    // Marks data source 1 as recharged and restores its icon, then rebuilds its
                    // warehouse node so new or changed statements show.
                    Default.dicDataSource[1].vDataSource_Status = DataSourceStatus.Recharged;
                    tvwDWTables.Nodes["1"].ImageIndex = IconCode_DSDW;
                    tvwDWTables.Nodes["1"].SelectedImageIndex = IconCode_DSDW;
                    tvwDwExpand(tvwDWTables.Nodes["1"], true);

                    // Not awaited, so the refresh of data source 1 continues after this method
                    // returns.
                    RefreshDataSourceAsync(1);
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog($"DS Error [5340,{LineNumber(6016)}] Error in Sync form views.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false);
                }
            }));
        }

        /// <summary>
        /// Clears the four shared dictionaries in place and hands back new result lists. This must
        /// run before StartSync, so entries from an earlier run are not applied twice.
        /// </summary>
        private static void ResetDictionaries(
            out List<string> logViewsWithError,
            out List<string> viewsSyncFromDW,
            out List<string> viewsSyncFromETL,
            out List<string> viewsMergedFromDW,
            out List<string> viewsMergedFromETL
        )
        {
            Default.dicDW.Clear();
            Default.dicETL.Clear();
            Default.dicMergeDW.Clear();
            Default.dicMergeETL.Clear();

            logViewsWithError = new List<string>();
            viewsSyncFromDW = new List<string>();
            viewsSyncFromETL = new List<string>();
            viewsMergedFromDW = new List<string>();
            viewsMergedFromETL = new List<string>();
        }

        /// <summary>
        /// Joins every failed entry into one log message, one per line; nothing is logged when the
        /// list is empty.
        /// </summary>
        private static void ShowMessageForFail(List<string> listViewsWithError)
        {
            if (listViewsWithError.Count() > 0)
            {
                Default.DSUtilLog("[Synchronize Result Error]" + DSConstantArea.gAppCstLineSkip + " A error occur when Sync ETL view to DW, datailed bellow :" + DSConstantArea.gAppCstLineSkip + string.Join(DSConstantArea.gAppCstLineSkip, listViewsWithError), "", DSConstantArea.ETLExecutableName, 1, true);
            }
        }

        /// <summary>
        /// Writes one log entry with a section for each non-empty list, giving its count and its
        /// names one per line.
        /// </summary>
        private static void ShowMessageForSuccess(
            List<string> viewsSyncFromDW,
            List<string> viewsSyncFromETL,
            List<string> viewsMergedFromDW,
            List<string> viewsMergedFromETL
        )
        {
            // With all four lists empty it logs nothing.
            if (viewsSyncFromDW.Count() == 0 && viewsSyncFromETL.Count() == 0 && viewsMergedFromDW.Count() == 0 && viewsMergedFromETL.Count() == 0) return;

            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("[Synchronize Result Succcess]");

            if (viewsSyncFromDW.Count() > 0)
            {
                stringBuilder.AppendLine($"{DSConstantArea.gAppCstLineSkip}{viewsSyncFromDW.Count()} views synchronized from DW successfully :{DSConstantArea.gAppCstLineSkip}" + string.Join(DSConstantArea.gAppCstLineSkip, viewsSyncFromDW));
            }

            if (viewsSyncFromETL.Count() > 0)
            {
                stringBuilder.AppendLine($"{DSConstantArea.gAppCstLineSkip}{viewsSyncFromETL.Count()} views synchronized from ETL successfully :{DSConstantArea.gAppCstLineSkip}" + string.Join(DSConstantArea.gAppCstLineSkip, viewsSyncFromETL));
            }

            if (viewsMergedFromDW.Count() > 0)
            {
                stringBuilder.AppendLine($"{DSConstantArea.gAppCstLineSkip}{viewsMergedFromDW.Count()} views merged from DW successfully :{DSConstantArea.gAppCstLineSkip}" + string.Join(DSConstantArea.gAppCstLineSkip, viewsMergedFromDW));
            }

            if (viewsMergedFromETL.Count() > 0)
            {
                stringBuilder.AppendLine($"{DSConstantArea.gAppCstLineSkip}{viewsMergedFromETL.Count()} views merged from ETL successfully :{DSConstantArea.gAppCstLineSkip}" + string.Join(DSConstantArea.gAppCstLineSkip, viewsMergedFromETL));
            }

            Default.DSUtilLog(stringBuilder.ToString(), "", DSConstantArea.ETLExecutableName, 1, true);
        }

        private static void ShowMessageForNoChanges()
        {
            // StartSync returned no action here; the box shows only if the dictionaries are empty
            // as well.
            if (Default.dicETL.Count() == 0 && Default.dicDW.Count() == 0 && Default.dicMergeDW.Count() == 0 && Default.dicMergeETL.Count() == 0)
            {
                MessageBox.Show("No changes detected to synchronize.", "Synchronization", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a single-quoted T-SQL literal, for example O'Neil
        /// becomes O''Neil. Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        /// <summary>
        /// Applies each entry of dicMergeETL to the warehouse, then reads back the view's new
        /// modify date. It writes that date to the cached statement and to the metadata row;
        /// entries that fail to execute go to the error list.
        /// </summary>
        private static void MergeFromEtlToDw(List<string> listViewsWithError, List<string> listViewsSynchronized)
        {
            if (Default.dicMergeETL.Count > 0)
            {
                var sbForEtl = new StringBuilder();
                foreach (var viewObj in Default.dicMergeETL)
                {
                    sbForEtl.Clear();
                    // Builds CREATE OR ALTER VIEW <FullName> AS <SQLETL>, so the view is created
                    // when missing or replaced when it exists.
                    sbForEtl.AppendLine("CREATE OR ALTER VIEW ");
                    sbForEtl.Append(viewObj.Value.FullName);
                    sbForEtl.AppendLine(" AS ");
                    sbForEtl.Append(viewObj.Value.SQLETL);
                    sbForEtl.AppendLine(";GO;");

                    // The warehouse connection's own timeout, instance, logging, retry and wait
                    // settings are passed with each command.
                    if (MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                                sbForEtl.ToString(),
                                MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                MainConnector.DataWarehouse.NewInstance_On,
                                MainConnector.DataWarehouse.LogOn,
                                MainConnector.DataWarehouse.RetryCommand_On,
                                MainConnector.DataWarehouse.ProcessWait_On))
                    {
                        listViewsSynchronized.Add(DSUnBracket(viewObj.Value.FullName));
                        sbForEtl.Clear();
                        // The modify date is formatted as 14 digits, year down to second, and
                        // looked up by the view's object id, not its name.
                        sbForEtl.Append("SELECT FORMAT(t.modify_date, 'yyyyMMddHHmmss') FROM sys.views t WHERE t.object_id = '" + EscapeSqlText(viewObj.Value.ObjectId) + "'");
                        var dt = MainConnector.DataWarehouse.ExecuteRemoteScalar_Obj(sbForEtl.ToString(), 0).ToString();
                        if (!string.IsNullOrEmpty(dt))
                        {
                            Default.dicStatement[int.Parse(viewObj.Value.StatementId)].vStatement_UpdatedAtDW = dt;
                            Default.dicStatement[int.Parse(viewObj.Value.StatementId)].Work_UI_IsEditing = true;

                            // Only the working row with VersionSequential 0 for the current entity
                            // gets the warehouse date.
                            MainConnector.MetaDataSystem.ExecuteScalar($@"
                                        UPDATE [Statement] 
                                            SET [UpdatedAtDW] = '{EscapeSqlText(dt)}' 
                                        WHERE 
                                            [StatementID] = '{EscapeSqlText(viewObj.Value.StatementId)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key}");
                        }
                    }
                    else
                    {
                        listViewsWithError.Add(DSUnBracket(viewObj.Value.FullName));
                    }
                }
            }
        }

        /// <summary>
        /// Copies each warehouse view text from dicMergeDW into its statement, in both the metadata
        /// store and the cache. Any exception on an entry lists that view as failed, and the loop
        /// goes on with the next one.
        /// </summary>
        private static void MergeFromDwToETL(List<string> listViewsWithError, List<string> listViewsSynchronized)
        {
            foreach (var viewObj in Default.dicMergeDW)
            {
                try
                {
                    var statement_id = 0;
                    // With a known statement id the row is updated by id. Otherwise it is matched
                    // by Name_Statement, and the same batch selects its id back for the cache
                    // update.
                    if (!string.IsNullOrEmpty(viewObj.Value.StatementId))
                    {
                        MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                                UPDATE [Statement] 
                                SET [SQLStatement] = '{EscapeSqlText(viewObj.Value.SQLDW)}', [UpdatedAtDW] = '{EscapeSqlText(viewObj.Value.ModifyDate)}' 
                                WHERE [StatementID] = {int.Parse(viewObj.Value.StatementId)} AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key}");
                        statement_id = int.Parse(viewObj.Value.StatementId);
                    }
                    else
                    {
                        statement_id = MainConnector.MetaDataSystem.ExecuteScalar($@"
                                UPDATE [Statement] 
                                SET [SQLStatement] = '{EscapeSqlText(viewObj.Value.SQLDW)}', [UpdatedAtDW] = '{EscapeSqlText(viewObj.Value.ModifyDate)}' 
                                    WHERE [Name_Statement] = '{EscapeSqlText(viewObj.Value.Name)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key};
                                SELECT [StatementID] FROM [Statement] 
                                    WHERE [Name_Statement] = '{EscapeSqlText(viewObj.Value.Name)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key}");
                    }

                    // The cache is updated only after the database write succeeds; an id missing
                    // from dicStatement throws into the catch.
                    Default.dicStatement[statement_id].vStatement_UpdatedAtDW = viewObj.Value.ModifyDate;
                    Default.dicStatement[statement_id].vStatement_SQLStatement = viewObj.Value.SQLDW;
                    Default.dicStatement[statement_id].Work_UI_IsEditing = true;

                    listViewsSynchronized.Add(DSUnBracket(viewObj.Value.FullName));
                }
                catch
                {
                    listViewsWithError.Add(DSUnBracket(viewObj.Value.FullName));
                }
            }
        }

        /// <summary>
        /// For each table of metadata source 1 that has a dicETL entry and is not in the error
        /// list, writes its warehouse create and modify dates to the Statement row found by name.
        /// The cache is updated only when a positive id comes back.
        /// </summary>
        private static void UpdateModifiedDateDwToStatement(List<string> listViewsWithError)
        {
            // ETL from DW
            foreach (var table in Default.metadataObj[1].tables)
            {
                if (Default.dicETL.ContainsKey(table.Value.name) && !listViewsWithError.Contains(table.Value.name))
                {
                    var statementId = MainConnector.MetaDataSystem.ExecuteScalar($@"
                                        UPDATE [Statement] 
                                            SET [CreatedAtDW] = '{EscapeSqlText(table.Value.create_date)}', [UpdatedAtDW] = '{EscapeSqlText(table.Value.modify_date)}' 
                                        WHERE 
                                            [Name_Statement] = '{EscapeSqlText(table.Value.name)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key};
										SELECT [StatementID] FROM [Statement] 
										WHERE [Name_Statement] = '{EscapeSqlText(table.Value.name)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key}");

                    // A positive id means the row was found, so the cached entry is updated only
                    // in that case.
                    if (statementId > 0)
                    {
                        Default.dicStatement[statementId].vStatement_UpdatedAtDW = table.Value.modify_date;
                        Default.dicStatement[statementId].Work_UI_IsEditing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each dicETL view to the warehouse. A failure entry keeps the driver's error
        /// message after the view name; a success also refreshes the stored modify date.
        /// </summary>
        private static void SynchronizeViewFromETL(List<string> listViewsWithError, List<string> listViewsSynchronized)
        {
            var sbViewsUI2Db = new StringBuilder();
            foreach (var viewObj in Default.dicETL)
            {
                sbViewsUI2Db.Clear();
                sbViewsUI2Db.AppendLine("CREATE OR ALTER VIEW ");
                sbViewsUI2Db.Append(viewObj.Value.FullName);
                sbViewsUI2Db.AppendLine(" AS ");
                sbViewsUI2Db.Append(viewObj.Value.SQLETL);
                sbViewsUI2Db.AppendLine(";GO;");

                // ExecuteRemote returns a result object, so the error text is available here,
                // unlike the boolean ExecuteRemoteNonQuery in the merge path.
                var resultViewsUI2Db = MainConnector.DataWarehouse.ExecuteRemote(
                    sbViewsUI2Db.ToString(),
                    MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                    MainConnector.DataWarehouse.NewInstance_On,
                    MainConnector.DataWarehouse.LogOn,
                    MainConnector.DataWarehouse.RetryCommand_On,
                    MainConnector.DataWarehouse.ProcessWait_On);

                if (resultViewsUI2Db.Status)
                {
                    listViewsSynchronized.Add(DSUnBracket(viewObj.Value.FullName));
                    UpdateModifiedDateDW(sbViewsUI2Db, viewObj);
                }
                else
                {
                    listViewsWithError.Add(DSUnBracket(viewObj.Value.FullName) + $" : {resultViewsUI2Db.ErrorMsg}");
                }
            }
        }

        /// <summary>
        /// Reuses the caller's builder for the modify-date query. The caller clears the builder at
        /// the start of each loop pass, so overwriting it here is harmless.
        /// </summary>
        private static void UpdateModifiedDateDW(StringBuilder sbViewsUI2Db, KeyValuePair<string, ViewObject> viewObj)
        {
            // Reads the modify date the warehouse gave the view after the CREATE OR ALTER. The
            // date is stored only when the query returns text, and then it updates both the cached
            // statement and the metadata row.
            sbViewsUI2Db.Clear();
            sbViewsUI2Db.Append("SELECT FORMAT(t.modify_date, 'yyyyMMddHHmmss') FROM sys.views t WHERE t.object_id = '" + EscapeSqlText(viewObj.Value.ObjectId) + "'");
            var dtModifyDate = MainConnector.DataWarehouse.ExecuteRemoteScalar_Obj(sbViewsUI2Db.ToString(), 0).ToString();
            if (!string.IsNullOrEmpty(dtModifyDate))
            {
                Default.dicStatement[int.Parse(viewObj.Value.StatementId)].vStatement_UpdatedAtDW = dtModifyDate;
                Default.dicStatement[int.Parse(viewObj.Value.StatementId)].Work_UI_IsEditing = true;

                MainConnector.MetaDataSystem.ExecuteScalar($@"
                        UPDATE [Statement] 
                            SET [UpdatedAtDW] = '{EscapeSqlText(dtModifyDate)}' 
                        WHERE 
                            [StatementID] = '{EscapeSqlText(viewObj.Value.StatementId)}' AND [VersionSequential] = 0 AND Entity_Key = {Default.vEntity_Key}");
            }
        }

        /// <summary>
        /// Adds each view in dicDW to the source tree as a new statement. A positive id counts as
        /// success, and the view's date and text are then copied into the cache.
        /// </summary>
        private void SynchronizeViewFromDW(List<string> listViewsWithError, List<string> listViewsSynchronized)
        {
            foreach (var viewObj in Default.dicDW)
            {
                var stmId = InsertNewViewInTvwDW(viewObj);
                if (stmId > 0)
                {
                    listViewsSynchronized.Add(DSUnBracket(viewObj.Value.FullName));
                    Default.dicStatement[stmId].vStatement_UpdatedAtDW = viewObj.Value.ModifyDate;
                    // The model's view holds the warehouse view's text, as MergeFromDwToETL writes it (the source's "SELECT ... FROM" the view, which Save would make the view's own).
                    Default.dicStatement[stmId].vStatement_SQLStatement = viewObj.Value.SQLDW;
                    Default.dicStatement[stmId].Work_UI_IsEditing = true;
                }
                else
                {
                    listViewsWithError.Add(DSUnBracket(viewObj.Value.FullName));
                }
            }
        }

        /// <summary>
        /// Static, so its value is shared across form instances; InsertNewViewInTvwDW resets it to
        /// 0 and reads it straight after ActDataSourceTree.
        /// </summary>
        internal static int CreatedStmId { get; set; } = 0;

        /// <summary>
        /// Returns the id read from CreatedStmId after ActDataSourceTree, or 0 on any exception;
        /// the caller treats 0 as a failed view.
        /// </summary>
        private int InsertNewViewInTvwDW(KeyValuePair<string, ViewObject> viewObj)
        {
            try
            {
                // String.Replace removes every "dbo." in the name, not only a leading schema. For
                // example "dbo.vOrders" becomes "vOrders", the node key; the node text keeps the
                // schema, as the source's table nodes show it and the source's tables are keyed.
                var userFormatName = DSUnBracket(viewObj.Value.FullName).Replace("dbo.", "");
                var view = new TreeNode(DSUnBracket(viewObj.Value.FullName), Iconcode_DS_View, Iconcode_DS_View) { Name = userFormatName };
                // BeginUpdate and EndUpdate hold off repainting while the node is added; Add
                // returns the index used to find the node again.
                tvwSourceTables.BeginUpdate();
                var newViewTableIndex = tvwSourceTables.Nodes["1"].Nodes.Add(view);
                tvwSourceTables.EndUpdate();

                // Reset before the call, so a 0 afterwards means no statement id was recorded for
                // this view.
                CreatedStmId = 0;
                ActDataSourceTree(tvwSourceTables.Nodes["1"].Nodes[newViewTableIndex], true, true, viewObj.Value.ModifyDate);
                return CreatedStmId;
            }
            catch
            {
                // The node added above stays in the tree even when this path returns 0.
                return 0;
            }
        }

        /// <summary>
        /// The task from Task.Run is not awaited or observed; SynchronizeViews moves its work back
        /// to the UI thread through Invoke.
        /// </summary>
        private async void synchronizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Task.Run(() => {
                return SynchronizeViews();
            });
        }
    }
}
