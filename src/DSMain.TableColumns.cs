/*
 * Builds and refreshes the main form's two metadata tree views and the shared state behind them.
 * Expanding a DW table node merges three sources into column child nodes: the data source's cached
 * model in Default.metadataObj, the statement's own column list and its parsed SQL.
 * RecoverDwSourceColumn rebuilds DSDesign.dicSourceTarget from the same sources.
 * ReloadMetadataTablesDisplay finds a data source flagged Recharged, parses its dictionary JSON
 * and replaces its tree node. Search colouring, freeze and BigQuery-view gating of editors,
 * edited-table icons, rewriting other entities' schema prefixes in a query, stopping the
 * column-list build through the shared Default.BuildColumnsList flag and claiming a
 * DealingProtocol row make up the rest.
 */
using ds.tools.lib;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using Google.Protobuf;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.AccessControl;
using System.Security.Policy;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using Control = System.Windows.Forms.Control;
using DataTable = System.Data.DataTable;
using Path = System.IO.Path;
using Point = System.Drawing.Point;

namespace EvveRo
{
    public partial class DSMain : Form
    {

        #region public TreeNode ExpandTableColumnsDWTreeViewFast(TreeNode node, bool fromDS)

        /// <summary>
        /// Fills a level-1 DW tree node with one child per column and returns that same node. The
        /// node's Name is a statement key and its parent's Name is a data source key. When fromDS
        /// is true, the steps that rebuild the model or the statement's column list from each other
        /// are skipped. Then only a table already in the model under "schema.table" is listed. Any
        /// exception is logged and the node is returned as it stands at that point.
        /// </summary>
        public TreeNode ExpandTableColumnsDWTreeViewFast(TreeNode node, bool fromDS)
        {
            try
            {
                if (node.Nodes.ContainsKey(LOADING_TEXT_NODE))
                    tvwDWTables.Nodes.RemoveByKey(LOADING_TEXT_NODE);

                if (IsParse && node != null)
                {
                    DSDesign.Iconcode = 2; // Table Iconcode

                    // Only level-1 nodes (tables) are expanded; root and column nodes pass through
                    // with nothing done.
                    if (node.Level == 1)
                    {
                        // Check if the node was already expanded before. If positive, skipping is not necessary, since the database was not searched again.
                        if (node.GetNodeCount(false) > 0)
                            node.Nodes.Clear();

                        // Int32.Parse throws on a non-numeric node name; the outer catch logs it
                        // and the node stays unexpanded.
                        int intDataSourceKey = Int32.Parse(node.Parent.Name);
                        int intStatementKey = Int32.Parse(node.Name);
                        DSDatasource dsDataSource = DSToolkit.CurrentDataSourceDW(intDataSourceKey);

                        string sDictionaryMetadada = Default.dicDataSource[intDataSourceKey].vDataSource_DictionaryMetadada;
                        GenericRoot dataSourceBasedModel = null;
                        DsTable currentTablefromModel = null;

                        // The dictionary JSON is parsed into Default.metadataObj only when the
                        // cache has no entry, a null table map or an empty one for this data
                        // source, so a loaded model is reused. A parse failure is logged and
                        // processing goes on with whatever the cache holds.
                        if (!string.IsNullOrEmpty(sDictionaryMetadada))
                            if (!Default.metadataObj.ContainsKey(intDataSourceKey) || Default.metadataObj[intDataSourceKey].tables == null || Default.metadataObj[intDataSourceKey].tables.Count == 0)
                                try
                                {
                                    if (!string.IsNullOrEmpty(sDictionaryMetadada))
                                        DSDatasource.JsonToDSRoot(intDataSourceKey, sDictionaryMetadada);
                                }
                                catch (Exception ex)
                                {
                                    Default.DSUtilLog(string.Format("[DS ERROR: 5608 ERL {0}] - {1}", DSToolkitBase.LineNumber(953), ex.Message), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                                }

                        // The cached model is preferred. Otherwise an empty GenericRoot is built
                        // from the data source's own fields, so later lookups have a non-null
                        // model with an empty table map. This root stays local and is not added to
                        // Default.metadataObj here.
                        if (Default.metadataObj.ContainsKey(intDataSourceKey) && Default.metadataObj[intDataSourceKey].tables != null && Default.metadataObj[intDataSourceKey].tables.Count > 0)
                            dataSourceBasedModel = Default.metadataObj[intDataSourceKey];
                        else
                        {
                            dataSourceBasedModel = new GenericRoot()
                            {
                                tables = new Dictionary<string, DsTable>(),
                                alias = dsDataSource.vDataSource_Name.Trim(),
                                PK = dsDataSource.vDataSource_Key,
                                Entity_Key = Int32.Parse(Default.vEntity_Key),
	                            database = DSToolkit.GetDbNameValue(dsDataSource),
                                isDW = dsDataSource.vDataSource_isDW
                            };
                        }

                        DSStatement dsStatement = Default.dicStatement[intStatementKey];
                        string sOriginalTableName = DSStatement.GetOriginalTableFromStatement(dsStatement);
                        // The first lookup keys model tables as "schema.table", e.g. schema "dbo"
                        // and table "Orders" give "dbo.Orders". The lookup after re-mapping uses
                        // the GetOriginalTableFromStatement name instead, which may be a different
                        // key.
                        string sTableNameReferences = dsStatement.vStatement_DsSchemaName + "." + dsStatement.vStatement_DsTableName;

                        DSCMapping.ColumnConvert(dsStatement);

                        if (dataSourceBasedModel != null && dataSourceBasedModel.tables.Count() > 0 && dataSourceBasedModel.tables.ContainsKey(sTableNameReferences))
                            currentTablefromModel = dataSourceBasedModel.tables[sTableNameReferences];

                        // Outside fromDS mode, model and statement are reconciled in one direction
                        // only. Statement columns feed the model; else model fields feed the
                        // statement; else the data source is mapped again for this table.
                        if(!fromDS)
                        {
                            if (dsStatement != null && dsStatement.vStamentColumnsList.Count > 0)
                            {
                                BaseMetaData.GetTablesFromStatement(dataSourceBasedModel, dsStatement,
                                    sTableNameReferences, dsDataSource.vDataSource_TypeID);
                            }
                            else if(currentTablefromModel != null && currentTablefromModel.fields.Count > 0)
                            {
                                // This branch is reached only with a table from the cached entry,
                                // because a freshly built GenericRoot has an empty table map.
                                dsStatement.InsertFieldsInStmColList(currentTablefromModel, dsStatement);

                                dataSourceBasedModel = Default.metadataObj[intDataSourceKey];
                            }
                            else
                            {
                                // MappingDatasource is asked for this one table by its original
                                // name only when neither the statement nor the cached model has
                                // columns for it.
                                DSDatasource.MappingDatasource(true, intDataSourceKey, sOriginalTableName);
                            }

                            // The table is looked up again under the original table name so a
                            // model filled above is picked up. If that key is missing, the earlier
                            // "schema.table" match is kept.
                            if (Default.metadataObj.ContainsKey(intDataSourceKey) && Default.metadataObj[intDataSourceKey].tables.ContainsKey(sOriginalTableName))
                                currentTablefromModel = Default.metadataObj[intDataSourceKey].tables[sOriginalTableName];
                        }

                        bool wasFound = currentTablefromModel != null;

                        // When the statement has no control column names yet, they are built from
                        // the light SQL, which is derived from the full SQL if empty, so
                        // Work_CtrlColumnName can be read below.
                        if (DSCMapping.isnull_Work_CtrlColumnName(dsStatement))
                            DSCMapping.BuildColumnList(string.IsNullOrEmpty(dsStatement.vStatement_SQLStatement_Light)
                                ? DSCMapping.Light_Statement(dsStatement.vStatement_SQLStatement)
                                : dsStatement.vStatement_SQLStatement_Light, dsStatement, IsParse);

                        // ToList makes a separate list, so passing it to
                        // FillTreeViewFastWithTableColumns cannot alter the statement's
                        // Work_CtrlColumnName. Names still in it after all fields are shown become
                        // "(Undefined)" nodes.
                        List<String>  listOuStatementColumnsUnknown = 
                            dsStatement.Work_CtrlColumnName.ToList<string>();

                        if (wasFound)
                        {
                                var fieldModelList = currentTablefromModel.fields;

                                // Fields are listed by DSUnBracket of the name, using a
                                // case-insensitive current-culture comparison.
                                foreach (var aField in fieldModelList.OrderBy(f => f.name.DSUnBracket(), StringComparer.CurrentCultureIgnoreCase))
                                {
                                    // isPk and isPkDw are recomputed on every expansion. isPkDw
                                    // also needs the DSLowerUnBracket name to occur in the
                                    // lower-cased vStatement_SourceTargetColumns, using a
                                    // substring test against the whole text.
                                    aField.isPk = DSCMapping.GetColumnContainedIn(dsStatement.vStatement_LoadUKColumns, aField.name.DSLowerUnBracket());
                                    aField.isPkDw = aField.isPk && dsStatement.vStatement_SourceTargetColumns.ToLower().Contains(aField.name.DSLowerUnBracket());
                                    FillTreeViewFastWithTableColumns(node, aField, listOuStatementColumnsUnknown);
                                }

                            // Leftover names sort like the model fields and use the table icon
                            // code set above. The node text is trimmed, but the node Name keeps
                            // the raw token.
                            foreach (var strTokenLeft in listOuStatementColumnsUnknown.OrderBy(s => s.DSUnBracket(), StringComparer.CurrentCultureIgnoreCase))
                            {
                                TreeNode showNode = new TreeNode(strTokenLeft.Trim() + " (Undefined)", DSDesign.Iconcode, DSDesign.Iconcode) { Name = strTokenLeft };
                                node.Nodes.Add(showNode);
                            }
                        }
                        else if (!DSDesign.tQueryProp.Trim().Equals(string.Empty))
                        {
                            FillTreeViewFastWithFieldListFromQuery(node);
                        }
                    }
                }
                else
                {
                    // Reached when IsParse is off or node is null; the node is returned unchanged.
                    Default.DSUtilLog("The source table was not found.", "",DSConstantArea.ETLExecutableName, 1, false, false, false, true);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [6022,{0}].{1}", DSToolkitBase.LineNumber(1057), ex.Message), Default.GetExceptionInformation(ex),DSConstantArea.ETLExecutableName, 1, false, false, false, true);
            }

            return node;
        }
        #endregion

        #region private static void RecoverDwSourceColumn(int stmId)

        /// <summary>
        /// Rebuilds DSDesign.sourceTargetlist and DSDesign.dicSourceTarget for one statement. It
        /// prefers the stored column list, then the vStatement_SourceTargetColumns text. With
        /// neither, it only triggers mapping of the source table, and only when the cached model
        /// has no fields for it. Exceptions are discarded, leaving both DSDesign members as they
        /// were at that point.
        /// </summary>
        private static void RecoverDwSourceColumn(int stmId)
        {
            try
            {
                if (IsParse)
                {
                    DSStatement aStatement = Default.dicStatement[stmId];
                    string sOriginalTableName = DSStatement.GetOriginalTableFromStatement(aStatement);
                    List<DSStatementColumns> stmColumns = aStatement.vStamentColumnsList;

                    if (HaveStatementColumns(stmColumns))
                        DSDesign.sourceTargetlist = UpdateTreeViewFastTableColumnsFromStmColumns(stmId, stmColumns);
                    else if (aStatement.vStatement_SourceTargetColumns != "")
                        DSDesign.sourceTargetlist = UpdateTreeViewFastTableColumns(stmId);
                    else
                    {
                        if (HaveMetadataObj(sOriginalTableName, aStatement.vStatement_DataSource_Key))
                            return;

                        DSDatasource.MappingDatasource(true, aStatement.vStatement_DataSource_Key, sOriginalTableName);
                        return;
                    }

                    // An empty list leaves the previous dicSourceTarget entries in place. A
                    // non-empty one clears the whole dictionary, including other statements'
                    // entries, before adding this statement's.
                    if (DSDesign.sourceTargetlist.Count > 0)
                    {
                        DSDesign.dicSourceTarget.Clear();

                        foreach (var sDomin in DSDesign.sourceTargetlist)
                        {
                            // Keys join the statement id, an underscore and DSUnBracket of the
                            // field name, e.g. stmId 42 gives a "42_" prefix. A later field with
                            // the same key replaces the earlier one, so the last in the list wins.
                            string sColumn = $"{stmId.ToString()}_{sDomin.fieldName.DSUnBracket()}";

                            if (DSDesign.dicSourceTarget.ContainsKey(sColumn))
                                DSDesign.dicSourceTarget[sColumn] = sDomin;
                            else
                                DSDesign.dicSourceTarget.Add(sColumn, sDomin);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private static bool HaveStatementColumns(List<DSStatementColumns> stmColumns)
        {
            return stmColumns != null && stmColumns.Count > 0;
        }

        /// <summary>
        /// True only when the data source has a cached model holding this exact table key with at
        /// least one field.
        /// </summary>
        private static bool HaveMetadataObj(string tableName, int dsKey)
        {
            return Default.metadataObj.ContainsKey(dsKey) && 
                   Default.metadataObj[dsKey].tables.ContainsKey(tableName) && 
                   Default.metadataObj[dsKey].tables[tableName].fields.Count > 0;
        }

        #endregion

        #region public void ReloadMetadataTablesDisplay(int dsKey = 0)

        /// <summary>
        /// Handles data sources with status Recharged, for one key or for all when dsKey is 0. Each
        /// handled source has its dictionary turned into the cached model and its node in
        /// tvwSourceTables replaced. The loop ends after the first Recharged source, so at most one
        /// is processed per call. Nothing happens when the metadata connection has failed or the
        /// source tree is empty.
        /// </summary>
        public void ReloadMetadataTablesDisplay(int dsKey = 0)
        {
            try
            {
                if (!MainConnector.MetaDataSystem.ConnectionFailure && tvwSourceTables != null && tvwSourceTables.Nodes.Count > 0)
                {
                    foreach (KeyValuePair<int, DSDatasource> ds in Default.dicDataSource)
                    {
                        if (dsKey == 0 || ds.Key == dsKey)
                        {
                            // The failure flag is re-read on each iteration, so a failure raised
                            // while iterating stops the loop.
                            if (MainConnector.MetaDataSystem.ConnectionFailure)
                                return;

                            if (ds.Value.vDataSource_Status == DataSourceStatus.Recharged)
                            {
                                // Status is reset before any work, so a later call does not handle
                                // the same refresh again even if the steps below throw.
                                ds.Value.vDataSource_Status = DataSourceStatus.None;
                                // This call must come before the checks below. When the dictionary
                                // text contains "DS ERROR", it copies that text into
                                // ErrorDictionaryMessage, which routes this source into the error
                                // branch.
                                string sMessageShowToUser = SetMessageShowToUser(ds.Value);

                                if (!String.IsNullOrEmpty(ds.Value.ErrorDictionaryMessage))
                                {
                                    LoadControl.RefreshControl.ComandResult = ds.Value.ErrorDictionaryMessage;
                                    Default.DSUtilLog(sMessageShowToUser, ds.Value.ErrorDictionaryMessage, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                                    ds.Value.ErrorDictionaryMessage = string.Empty;
                                }
                                else if (String.IsNullOrEmpty(ds.Value.vDataSource_DictionaryMetadada) &&
                                         ds.Key != 1)
                                {
                                    Default.DSUtilLog(
                                        sMessageShowToUser +
                                        ", it was not possible to complete this operation. Check your data source settings, credentials and try again. If the error persists, contact your database administrator.",
                                        "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                                }
                                else
                                    DSDatasource.JsonToDSRoot(ds.Key, ds.Value.vDataSource_DictionaryMetadada);

                                Default.dicDataSource[ds.Key].vDataSource_Status = DataSourceStatus.None;

                                // Clearing the selection first makes the next assignment a real
                                // change of selected node. Find(...)[0] needs a top-level node
                                // named with the key; otherwise the outer catch logs the
                                // exception.
                                tvwSourceTables.SelectedNode = null;
                                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(ds.Key.ToString(), false)[0];

                                DataSourceIconcode = ds.Value.vDataSource_isDW ? IconCode_DSDW : ChooseDataSourceIconCode(ds.Value.vDataSource_TypeID);

                                // The node is replaced rather than edited. Its index is
                                // remembered, it is removed, and a fresh node is inserted at that
                                // index with the alias text, the icon above and an empty tooltip,
                                // which drops its old children.
                                int selectedNodeIndex = tvwSourceTables.SelectedNode.Index;
                                tvwSourceTables.Nodes.Remove(tvwSourceTables.SelectedNode);
                                TreeNode aNewNode =
                                    new TreeNode(ds.Value.vDataSource_Alias, DataSourceIconcode, DataSourceIconcode)
                                    { Name = ds.Key.ToString(), ToolTipText = "" };
                                tvwSourceTables.Nodes.Insert(selectedNodeIndex, aNewNode);

                                tvwSourceTables.SelectedNode = null;
                                tvwSourceTables.SelectedNode = tvwSourceTables.Nodes.Find(ds.Key.ToString(), false)[0];

                                DataSourceIconcode = ds.Value.vDataSource_isDW ? IconCode_DSDW : ChooseDataSourceIconCode(ds.Value.vDataSource_TypeID);

                                int iQtdTables = 0;
                                try
                                {
                                    // The table count falls back to 0 when the cache has no model
                                    // for this key, or when reading the count throws.
                                    iQtdTables = (Default.metadataObj != null && 
                                                                    Default.metadataObj.ContainsKey(ds.Key) && 
                                                                    Default.metadataObj[ds.Key] != null)
                                    ? Default.metadataObj[ds.Key].tables.Count : 0;
                                }
                                catch{}
                                DSVariableArea.HasDataSourceChange = false;
                                // DW data sources get a fixed name from DSConstantArea as tooltip;
                                // others get GetDsCard built from the data source and the table
                                // count.
                                string sCard = ds.Value.vDataSource_isDW
                                    ? DSConstantArea.EnvrmDSDWNam
                                    : DSToolkit.GetDsCard(ds.Value, iQtdTables);

                                tvwSourceTables.SelectedNode.SelectedImageIndex = DataSourceIconcode;
                                tvwSourceTables.SelectedNode.ImageIndex = DataSourceIconcode;
                                tvwSourceTables.SelectedNode.ToolTipText = sCard;

                                ExpandTablesNodesUsingMetadataObj(ds.Key);

                                if (dsKey != 0) // determina para tratar somente um datasource
                                    break;
                                // Only the all-sources run (dsKey 0) logs the outcome message;
                                // both paths stop the loop.
                                Default.DSUtilLog(sMessageShowToUser, "_", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, false, true);
                                break;
                            }
                            // For a source that is not Recharged but has status None, a pending
                            // HasDataSourceChange is cleared.
                            if (ds.Value.vDataSource_Status == DataSourceStatus.None && DSVariableArea.HasDataSourceChange)
                            {
                                DSVariableArea.HasDataSourceChange = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                    string.Format("DS Error [3762,{0}] Reload in Metadata Tables Error.", DSToolkitBase.LineNumber(1198)),
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Builds "&lt;user name&gt;, Source metadata refreshed: &lt;data source name&gt;, "
        /// followed by "Successfully!" or a failure text. Failure applies when the dictionary is
        /// empty, an error message is already set, or the dictionary contains "DS ERROR" in any
        /// case. In that last case, the dictionary text is also copied into ErrorDictionaryMessage.
        /// For example, "DS Error: timeout" ends the result with that text on its own indented
        /// line.
        /// </summary>
        private static string SetMessageShowToUser(DSDatasource ds)
        {
            string sCompleteFeedback = DSSecurity.User_UserName + ", Source metadata refreshed: " + ds.vDataSource_Name + ", ";

            if (string.IsNullOrEmpty(ds.vDataSource_DictionaryMetadada) || 
                !string.IsNullOrEmpty(ds.ErrorDictionaryMessage) ||
                ds.vDataSource_DictionaryMetadada.ToUpper().Contains("DS ERROR"))
            {
                string sLocalMessageError = string.Empty;
                // Updating after the schema is captured from the DSDatasource class
                if (!string.IsNullOrEmpty(ds.ErrorDictionaryMessage))
                    sLocalMessageError = ds.ErrorDictionaryMessage;
                // Updating || when querying an individual table, we receive a direct error message from the DSLoadType.GetDataSourceDictionary within the DW connector
                else if (ds.vDataSource_DictionaryMetadada.ToUpper().Contains("DS ERROR"))
                {
                    ds.ErrorDictionaryMessage = ds.vDataSource_DictionaryMetadada;
                    sLocalMessageError = ds.ErrorDictionaryMessage;
                }
                // Without usable error text the generic failure sentence is used; otherwise the
                // error follows two line breaks and four spaces.
                if (string.IsNullOrEmpty(sLocalMessageError))
                    sCompleteFeedback += "There was an undetermined failure, it was not possible to return with the adjusted result, try another time.";
                else
                    sCompleteFeedback += "An error occurred, it was not possible to return with the appropriate result, see the message:" +
                                         "\r\n\r\n    " + sLocalMessageError;
            }
            else
                sCompleteFeedback += "Successfully!";

            return sCompleteFeedback;
        }

        #endregion

        #region private void FreezeTableShow(TreeNode node)

        /// <summary>
        /// Sets the enabled state of table editors and menus from bFreeze for a DW_Table statement.
        /// Then it re-applies the rules of the statement in LoadControl.RefreshControl.ObjectId and
        /// selects node in tvwDWTables.
        /// </summary>
        private void FreezeTableShow(TreeNode node)
        {
            try
            {
                // The statement key comes from the node at level 1 and from its parent below that,
                // so a column node gates the same controls as its table. Statements that are not
                // DW_Table skip the freeze block.
                if (node != null && node.Level > 0
                    && Default.dicStatement.ContainsKey(Int32.Parse(node.Level == 1 ? node.Name : node.Parent.Name))
                    && Default.dicStatement[Int32.Parse(node.Level == 1 ? node.Name : node.Parent.Name)].vStatement_ObjectType ==
                    (int) DSStatement.StatementObjectType.DW_Table)
                {
                    // One chained assignment sets every editor to !bFreeze, e.g. bFreeze true
                    // disables them all and the menu item reads "Unfreeze".
                    tPK.Enabled = tEditPK.Enabled = lLTSort.Enabled = PKRequired.Enabled = cUpdatedate.Enabled = cOptionValue.Enabled = lOperator.Enabled =
                        lField.Enabled = lLTHeader.Enabled = rLTAPP.Enabled = rLTUPD.Enabled = rLTRWC.Enabled = rLTRPC.Enabled = lLTDesc.Enabled = TQuery.Enabled = !bFreeze;
                    MenuTargetTable.Items["FreezeTable1"].Text = bFreeze ? "Unfreeze" : "Freeze";

                    if (node.Level == 1)
                    {
                        // Upload is enabled only when not frozen and the statement is not a
                        // GSheetTable; column nodes apply the same rule through their parent.
                        MenuTargetTable.Items["Upload_Now"].Enabled = b_Upload.Enabled = !bFreeze && Default.dicStatement[Int32.Parse(node.Name)].vStatement_ObjectType != (int)DSStatement.StatementObjectType.GSheetTable;
                    }
                    else
                    {
                        MenuTargetTable.Items["Upload_Now"].Enabled = b_Upload.Enabled = !bFreeze && Default.dicStatement[Int32.Parse(node.Parent.Name)].vStatement_ObjectType != (int)DSStatement.StatementObjectType.GSheetTable;
                    }
                }

                // The object-specific settings below run after ControlUIBlockUse and override it
                // for the controls they set.
                ControlUIBlockUse();

                // ObjectId is checked for null, a known statement and a known data source before
                // any cast, because the blocks below index both dictionaries with it.
                if (LoadControl.RefreshControl.ObjectId != null &&
                    Default.dicStatement.ContainsKey(int.Parse(LoadControl.RefreshControl.ObjectId.ToString())) &&
                    Default.dicDataSource.ContainsKey(Default.dicStatement[int.Parse(LoadControl.RefreshControl.ObjectId.ToString())].vStatement_DataSource_Key))
                {
                    // Google Sheets targets, by data source type or statement type, turn off
                    // rLTUPD, rLTRWC and rLTAPP.
                    if (LoadControl.RefreshControl.ObjectId > 0 &&
                        (LoadControl.RefreshControl.IsGSheet((DataSource_Type)Default.dicDataSource[
                            Default.dicStatement[(int)LoadControl.RefreshControl.ObjectId].vStatement_DataSource_Key].vDataSource_TypeID) || Default.dicStatement[(int)LoadControl.RefreshControl.ObjectId].vStatement_ObjectType == (int)DSStatement.StatementObjectType.GSheetTable))
                    {
                        rLTUPD.Enabled = rLTRWC.Enabled = rLTAPP.Enabled = false;
                    }

                    // A BigQuery view is shown read-only: every editor is disabled, and the query
                    // box stays enabled but read-only, with a red note in place of the load label.
                    // This block runs after the freeze block and overrides it.
                    if (Default.dicStatement[int.Parse(LoadControl.RefreshControl.ObjectId.ToString())].vStatement_ObjectType == (int)DSStatement.StatementObjectType.BigQueryView)
                    {
                        tPK.Enabled = tEditPK.Enabled = lLTSort.Enabled = 
                            PKRequired.Enabled = cUpdatedate.Enabled = cOptionValue.Enabled = lOperator.Enabled = lField.Enabled = 
                            lLTHeader.Enabled = rLTAPP.Enabled = rLTUPD.Enabled = rLTRWC.Enabled = rLTRPC.Enabled = false;

                        TQuery.Enabled = true;
                        
                        TQuery.ReadOnly = true;
                        lLTDesc.Text = "Please, open the ETL Web to edit this script.";
                        lLTDesc.ForeColor = Color.Red;
                        lLTDesc.Width = 332;
                    }
                    else
                    {
                        // Any other statement gets the editable query box and the normal label
                        // back, undoing an earlier BigQuery view display.
                        TQuery.ReadOnly = false;
                        lLTDesc.Text = "Load:";
                        lLTDesc.ForeColor = Color.Black;
                        lLTDesc.Width = IconCode_append;
                    }
                }
                
                tvwDWTables.SelectedNode = node;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                    string.Format("DS Error [ 3766,{0}] - FreezeTableShow.", DSToolkitBase.LineNumber(1314)),
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
            }
        }

        #endregion

        #region private void SetEditedTableRedDot(bool work_UI_IsEditing = false)

        /// <summary>
        /// Updates the icon of the selected DW table node, or of the table that owns a selected
        /// column node, to the code ChooseDWIconTableCode returns. It also marks StatementStatus as
        /// Update. The editing flag passed in is raised when the statement already reports
        /// Work_UI_IsEditing, never lowered. With no selection, or a node name that is not a
        /// statement key, the exception is caught before anything changes.
        /// </summary>
        private void SetEditedTableRedDot(bool work_UI_IsEditing = false)
        {
            try
            {
                if ((tvwDWTables.SelectedNode.Level == 1 || tvwDWTables.SelectedNode.Level == 2))
                {
                    TreeNode workNode = tvwDWTables.SelectedNode.Level == 1
                        ? tvwDWTables.SelectedNode
                        : tvwDWTables.SelectedNode.Parent;

                    DSStatement dsStatement =
                        Default.dicStatement[Int32.Parse(workNode.Name)];

                    if (!work_UI_IsEditing && dsStatement.Work_UI_IsEditing)
                        work_UI_IsEditing = true;

                    int icon =  ChooseDWIconTableCode(dsStatement, work_UI_IsEditing);
                    workNode.SelectedImageIndex = icon;
                    workNode.ImageIndex = icon;
                    StatementStatus = (int)DSCModelBase.ModelState.Update;
                    tvwDWTables.Refresh();
                }
            }
            catch { }
        }

        #endregion

        #region private void FindNodesInTrees()

        /// <summary>
        /// Resets the match counter and re-colours every node of both trees for the text in
        /// tSearch. Blank text clears all search colouring, while other text is searched as typed,
        /// spaces included. The source tree is walked first, so match numbers run on into the DW
        /// tree.
        /// </summary>
        private void FindNodesInTrees()
        {
            currIndex = 0;
            string searchableText = tSearch.Text;

            if (searchableText.Trim() != "")
            {
                foreach (TreeNode nodeSource in tvwSourceTables.Nodes)
                {
                    HighlightNode(nodeSource, searchableText);
                }

                foreach (TreeNode nodeDW in tvwDWTables.Nodes)
                {
                    HighlightNode(nodeDW, searchableText);
                }
            }
            else
            {
                foreach (TreeNode nodeSource in tvwSourceTables.Nodes)
                {
                    HighlightNode(nodeSource, "");
                }

                foreach (TreeNode nodeDW in tvwDWTables.Nodes)
                {
                    HighlightNode(nodeDW, "");
                }
            }
        }

        #endregion

        #region private void HighlightNode(TreeNode treeNode, string searchedWords)

        /// <summary>
        /// Colours treeNode and its subtree in pre-order. Each case-insensitive match increments
        /// currIndex. The match numbered searchedResultIndex is scrolled into view, selected and
        /// shown white on green; other matches get light green. Non-matches return to white, except
        /// the selected node, which keeps the system highlight. Example: with searchedResultIndex 3
        /// and two matches in tvwSourceTables, the first DW tree match is selected.
        /// </summary>
        private void HighlightNode(TreeNode treeNode, string searchedWords)
        {
            // The cast requires both trees to be TreeViewFast.
            TreeViewFast tvwTreeView = (TreeViewFast)treeNode.TreeView;

            if (searchedWords != "" && treeNode.Text.ToUpper().Contains(searchedWords.ToUpper().ToString()))
            {
                currIndex++;
                if (searchedResultIndex == currIndex)
                {
                    treeNode.EnsureVisible();
                    tvwTreeView.SelectedNode = treeNode;
                    treeNode.BackColor = Color.Green;
                    treeNode.ForeColor = Color.White;
                }
                else
                {
                    treeNode.BackColor = Color.LightGreen;
                    treeNode.ForeColor = Color.Black;
                }
            }
            else if (treeNode != tvwTreeView.SelectedNode)
            {
                treeNode.BackColor = Color.White;
                treeNode.ForeColor = Color.Black;
            }
            else
            {
                treeNode.BackColor = Color.FromKnownColor(KnownColor.Highlight);
                treeNode.ForeColor = Color.White;
            }

            foreach (TreeNode node in treeNode.Nodes)
                HighlightNode(node, searchedWords);
        }

        #endregion

        #region private bool ValidStatement(string tStatement)

        /// <summary>
        /// Finds other entities' schema prefixes in a query and rewrites them to the default output
        /// schema. Comments are removed first. The rewritten text goes back to TQuery only when at
        /// least one prefix was found, and the return value reports that. A connection or query
        /// failure returns false without touching TQuery.
        /// </summary>
        private bool ValidStatement(string tStatement)
        {
            bool bHaveDs = false;

            tStatement = DSCMapping.RemoveSqlComments(tStatement);
            using (SqlConnection sqlReferences = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    sqlReferences.Open();
                    // Each other entity with a non-blank EntityID yields "x." and "[x].", e.g.
                    // "sales" gives "sales." and "[sales].". The current entity and the output
                    // schema itself are excluded.
                    string sSQL =
                        @"
                        SELECT ltrim([EntityID]) + '.'  FROM [Entity]  WHERE Entity_Key <> @Entity_Key And EntityID <> @SchemaName_Out And TRIM(EntityID) <> ''
                    Union
                        SELECT '[' + ltrim([EntityID]) + '].' FROM [Entity] WHERE Entity_Key <> @Entity_Key And EntityID <> @SchemaName_Out And TRIM(EntityID) <> '' ";

                    // The replacement is the output schema in brackets plus a dot, or empty when
                    // none is set, which strips the prefix. Example: schema "dw" turns "from
                    // sales.orders" into "from [dw].orders".
                    string sPrefix = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "" : "[" + DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim() + "].";

                    SqlCommand cmdReferences = new SqlCommand(sSQL, sqlReferences);
                    // A CommandTimeout of 0 sets no time limit on this query.
                    cmdReferences.CommandTimeout = 0;
                    cmdReferences.Parameters.AddWithValue("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value);
                    cmdReferences.Parameters.AddWithValue("@SchemaName_Out", (object)DSDataWarehouse.DefaultSchemaName_Out ?? string.Empty);
                    SqlDataReader drReferences = cmdReferences.ExecuteReader();

                    while (drReferences.Read())
                    {
                        // Each row is a case-insensitive substring test against the statement as
                        // already rewritten by earlier rows.
                        string isEntityField = drReferences.GetValue(0).ToString().Trim().ToLower();
                        if (tStatement.ToLower().Contains(isEntityField))
                        {
                            bHaveDs = true;
                            tStatement = tStatement.DSReplace(isEntityField, sPrefix, StringComparison.CurrentCultureIgnoreCase);
                        }
                    }
                    drReferences.Close();
                }
                catch (Exception exReferences)
                {
                    bHaveDs = false;
                }
            }

            if (bHaveDs)
                TQuery.Text = tStatement;

            return bHaveDs;
        }
        #endregion

        #region private void HighlightText(string text)

        /// <summary>
        /// Paints a green background on each occurrence of text. start moves one past each found
        /// position, and the loop runs while start lies before the last occurrence. Example: "ab"
        /// in "ab xab" has last index 4. Pass one finds 0 and sets start to 1; pass two finds 4 and
        /// sets start to 5, ending the loop.
        /// </summary>
        private void HighlightText(string text)
        {
            int start = 0;

            string text2 = TQuery.Text;
            // Assigning the text back through empty drops all earlier formatting, including old
            // highlights.
            TQuery.Text = string.Empty;
            TQuery.Text = text2;

            while (text != "" && start < TQuery.Text.LastIndexOf(text))   // "" only clears (Mono's RichTextBox.Find throws on it)
            {
                TQuery.Find(text, start, TQuery.TextLength, RichTextBoxFinds.None);
                TQuery.SelectionBackColor = Color.Green;
                start = TQuery.Text.IndexOf(text, start) + 1;
            }
        }

        #endregion

        #region private void TurnOffDataSourceMapping()

        /// <summary>
        /// Moves Default.BuildColumnsList from Off to CancelOnProgress. It logs only when the flag
        /// is in another state, such as InProgress; CancelOnProgress stays silent.
        /// </summary>
        private void TurnOffDataSourceMapping()
        {
            if (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.Off)
                Default.BuildColumnsList = (int) DSCModelBase.ProcessOnFlag.CancelOnProgress;

            if (Default.BuildColumnsList != (int) DSCModelBase.ProcessOnFlag.CancelOnProgress)
                Default.DSUtilLog("Turn Off Data Source Mapping", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
        }

        #endregion

        #region private void lTurnOffBuildColumnsList()

        /// <summary>
        /// Stops a running column-list build. An Off flag becomes CancelOnProgress and nothing else
        /// happens. Any state other than CancelOnProgress logs, shows a wait notice, calls
        /// TurnOffDataSourceMapping, then blocks in WaittoFinishBuildColumnsList.
        /// </summary>
        private void lTurnOffBuildColumnsList()
        {
            if (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.Off)
                Default.BuildColumnsList = (int) DSCModelBase.ProcessOnFlag.CancelOnProgress;

            // The try/catch/finally is the whole body of this if, so cleanup runs only in that
            // case, and also when the catch returns. Cleanup releases access, disposes
            // Default.cancelToken, stores a fresh source and clears the notice.
            if (Default.BuildColumnsList != (int)DSCModelBase.ProcessOnFlag.CancelOnProgress)
                try
                {
                    Default.DSUtilLog("Turn Off Build Columns List", "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                    lNotification.Text = "Process in progress is being closed, wait for its completion!";
                    TurnOffDataSourceMapping();
                    WaittoFinishBuildColumnsList();
                }
                catch
                {
                    return;
                }
            finally
            {
                LoadControl.RefreshControl.ReleaseAccess_Allowed(0);
                Default.cancelToken.Dispose();
                Default.cancelToken = new CancellationTokenSource();
                lNotification.Text = String.Empty;
            }
        }

        /// <summary>
        /// Blocks the calling thread while a build is InProgress. It sets the flag to Calceled and
        /// sleeps 0.3 × DSConstantArea.DefaultTimeThreadSleep milliseconds per turn until something
        /// else moves the flag off Calceled. A flag put back to InProgress is set to Calceled again
        /// on the next turn. An Off flag becomes CancelOnProgress and the method returns at once.
        /// </summary>
        private void WaittoFinishBuildColumnsList()
        {
            if (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.Off)
                Default.BuildColumnsList = (int) DSCModelBase.ProcessOnFlag.CancelOnProgress;

            if (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.InProgress)
                do
                {
                    if (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.InProgress)
                        Default.BuildColumnsList = (int) DSCModelBase.ProcessOnFlag.Calceled;
                    Thread.Sleep((int) (0.3*DSConstantArea.DefaultTimeThreadSleep));
                } while (Default.BuildColumnsList == (int) DSCModelBase.ProcessOnFlag.Calceled);
        }
        #endregion

        #region public static DSDealingProtocol PopulateDealingProtocol()

        public static DSDealingProtocol PopulateDealingProtocol()
        {
            return MetadataSystemBase.ExecReader<DSDealingProtocol>(
            string.Format(
            @" DECLARE @DealingProtocol_Key int = 0;
                        SELECT top (1) @DealingProtocol_Key = DealingProtocol_Key
                            FROM [DealingProtocol] WITH(NOLOCK)
                        WHERE 
                            [Entity_Key] = @Entity_Key and 
                            [Demandant_PID] = {0} and
                            [Status] = {1};

                        UPDATE [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                                SET [Status] = {2},
								[Demandant_PID] = -{3} 
                                    From [DealingProtocol] Where 
                                DealingProtocol_Key = @DealingProtocol_Key;

                        SELECT  [DealingProtocol_Key], COALESCE([ObjectID],0) as ObjectID, COALESCE([ObjectType], 0) as ObjectType, [RequestCode]
                            FROM [DealingProtocol] WITH(NOLOCK)
                        WHERE DealingProtocol_Key = @DealingProtocol_Key", DSConstantArea.EnvrmProcessID,
                    (int) DSCModelBase.UpdateStatus.ToDo, (int) DSCModelBase.UpdateStatus.Adopted, DSConstantArea.EnvrmProcessID),
                MainConnector.MetaDataSystem.ConnectionStrings, FillDealingProtocolResume,
                new SqlParameter[] { new SqlParameter("@Entity_Key", (object)Default.vEntity_Key ?? DBNull.Value) });
        }

        #endregion

    }
}
