/*
 * Builds and maintains the warehouse side of the ETL designer's table trees, and turns a source
 * table chosen by the user into a new warehouse statement. AddTablesToDSinDW fills a data source's
 * root node from the shared statement dictionary. AddDataSourceTableToDataWarehouse takes a node
 * from the source tree and reads its metadata, loading it first when needed during a sync. It then
 * creates the warehouse root node if it is missing, rejects or renames clashing names through
 * FindTableSchemaInDicStatement, and adds the statement to Default.dicStatement. Last, it adds and
 * sorts the child node and clears old metadata rows for the new ID. Selection events on
 * tvwDWTables are switched off while the tree is rebuilt, and ControlUIBlockUse disables editing
 * controls for read-only licence plans.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using EvveRo.CustomControls;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using ST = EvveRo.RENBELIX.Model.DSToolkit;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;
using Label = System.Windows.Forms.Label;
using Task = System.Threading.Tasks.Task;
using File = System.IO.File;
using ds.tools.lib;

namespace EvveRo
{
    public partial class DSMain : Form
    {
        #region Splited
        #endregion

        #region Global Methods

        #region ETL UI Operations
        /// <summary>
        /// Adds one child node per statement of data source dsKey under that data source's root
        /// node, ordered by statement name. Statements that already have a node (matched by node
        /// Name = statement ID) are skipped, so repeated calls add only new ones. When showColumns
        /// is true, each new node gets a placeholder child so it shows an expand arrow.
        /// </summary>
        public static void AddTablesToDSinDW(string dsKey, ref object sender, bool showColumns)
        {
            #region Valid if object
            // The guard has its own try, so any exception while probing a disposed or invalid
            // control ends the call silently without logging.
            try
            {
                if (sender == null || !(sender is TreeViewFast)) return;
                TreeViewFast tvwSender = (TreeViewFast)sender;
                if (tvwSender.IsDisposed == true || tvwSender.Nodes == null) return;
                if (!tvwSender.Nodes.ContainsKey(dsKey)) return;
            }
            catch (Exception)
            {
                return;
            }
            #endregion
            try
            {
                TreeNode tvwMain = null;
                tvwMain = ((TreeViewFast)sender).Nodes.ContainsKey(dsKey) ? ((TreeViewFast)sender).Nodes[dsKey] : null;
                if (tvwMain == null) return;
                // SelectMany yields a one-element or empty array per entry, which keeps only
                // statements whose data source key equals dsKey. dsKey must parse as an int, or
                // the outer catch logs the failure.
                List<KeyValuePair<int, DSStatement>> serializedList = Default.dicStatement
                    .SelectMany(s => s.Value.vStatement_DataSource_Key == int.Parse(dsKey) ? new[] { s } : new KeyValuePair<int, DSStatement>[] { })
                    .ToList()
                    .OrderBy(v => v.Value.vStatement_Name_Statement).ToList();
                List<TreeNode> nodes = new List<TreeNode>();
                foreach (var item in serializedList)
                {
                    string tableName = item.Value.vStatement_Name_Statement.Replace("dbo.", "");
                    string sSchemaName = item.Value.vStatement_DsSchemaName;
                    string tdsDescription = string.Empty;
                    // SQL script statements get no output schema; every other type starts from the
                    // data source's out schema.
                    string schemaNameDW = item.Value.vStatement_ObjectType != (int)DSObjectType.DSSQLScripts ?
                            Default.dicDataSource[int.Parse(dsKey)].vDataSource_Out_Schema : string.Empty;
                    string tooltip = item.Value.vStatement_Name_Statement;
                    // The node text and tooltip become "TargetSchema.Name" when
                    // Work_TargetSchemaName is set, otherwise just the name, with every "dbo."
                    // removed; for example, schema "stage" and name "dbo.Orders" give
                    // "stage.Orders".
                    tableName = tooltip = (!string.IsNullOrEmpty(item.Value.Work_TargetSchemaName) ? item.Value.Work_TargetSchemaName 
                        + "." + item.Value.vStatement_Name_Statement : item.Value.vStatement_Name_Statement ?? "").Replace("dbo.", "");
                    // Node keys are statement IDs, so this lookup among the root's direct children
                    // is what prevents duplicate nodes.
                    if (tvwMain.Nodes.Find(item.Value.vStatement_ID.ToString(), false).Count() == 0)
                    {
                        // The row-count lines are added only for a positive count; the format
                        // turns 12345 into "12,345" (culture dependent), followed by the last
                        // refresh time.
                        if (item.Value.Work_TotalRowCount > 0)
                            tdsDescription = String.Format(@"{0}Row Count : {1:#,##0}{2}Loaded at:{3}",
                                DSConstantArea.gAppCstLineSkip, item.Value.Work_TotalRowCount, DSConstantArea.gAppCstLineSkip, item.Value.LastDataRefreshAt);
                        int iconCodeTable = ChooseDWIconTableCode(item.Value);
                        // For these statements the schema shown in the tooltip is resolved from
                        // the default out schema, the data source schema and the statement's
                        // TargetSchemaName.
                        if (item.Value.vStatement_ObjectType != IconCode_DSDW) schemaNameDW = EvveRo.RENBELIX.DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, schemaNameDW, item.Value.TargetSchemaName);
                        // Tables and views list their schema unless the warehouse is multi-tenant,
                        // and tables also show their load type. Types not matched here keep the
                        // name-only tooltip set above.
                        switch (item.Value.vStatement_ObjectType)
                        {
                            case (int)DSObjectType.DSTable:
                                tooltip = "Table: " + item.Value.vStatement_Name_Statement 
                                    + " " + (DSDataWarehouse.MultiTenant ? "" : DSConstantArea.gAppCstLineSkip + "Schema: " + schemaNameDW)  
                                    + " " + DSConstantArea.gAppCstLineSkip + "Load Type: "
                                    + ST.GetStmLoadTypeName(item.Value.vStatement_LoadType, item.Value.Work_Ctrl_isFreeze) + tdsDescription;
                                break;
                            case (int)DSObjectType.DSView:
                                tooltip = "View: " + item.Value.vStatement_Name_Statement + " "
                                   + (DSDataWarehouse.MultiTenant ? "" : DSConstantArea.gAppCstLineSkip + "Schema: " + schemaNameDW);
                                break;
                            case (int)DSObjectType.DSSQLScripts:
                                tooltip = "SQL Scripts: " + item.Value.vStatement_Name_Statement;
                                break;
                        }
                        // The tooltip always starts with "ID: " and the dictionary key, on its own
                        // line.
                        TreeNode tableNode = new TreeNode(tableName, iconCodeTable, iconCodeTable)
                        {
                            Name = item.Value.vStatement_ID.ToString(),
                            ToolTipText = string.Format("ID: {0}{1}{2}", item.Key, DSConstantArea.gAppCstLineSkip, tooltip)
                        };
                        if (showColumns) tableNode.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });
                        tvwMain.Nodes.Add(tableNode);
                    }  
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the root may be left with only part of
                // its children added.
                Default.DSUtilLog($"DS Error [2078,{DSToolkitBase.LineNumber(3266)}] - AddTablesToDSinDW - " +
                               $"An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), 
                               DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Returns the first index whose text sorts after text (current culture, case ignored),
        /// which keeps an already sorted collection sorted. For example, with ["Alpha", "Gamma"]
        /// and "Beta" it returns 1, and with an empty collection it returns 0.
        /// </summary>
        private int FindInsertIndex(TreeNodeCollection nodes, string text)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (string.Compare(text, nodes[i].Text, StringComparison.CurrentCultureIgnoreCase) < 0)
                    return i;
            }
            return nodes.Count; // Insere no final se nenhum for menor
        }

        /// <summary>
        /// Adds the source-tree node _dsNode, whose parent's Name is the data source key, to the
        /// warehouse as a new statement. It returns the selected statement ID, or 0 when it stops
        /// early. A non-empty updatedAtDW marks a sync call: metadata is reloaded only then, a name
        /// clash aborts instead of offering a rename, pending edits are confirmed without asking,
        /// and the new node is not selected.
        /// </summary>
        private int AddDataSourceTableToDataWarehouse(TreeNode _dsNode, bool _isView, string updatedAtDW = "")
        {
            bool IsSync() { return updatedAtDW != ""; }
            string tableLocalisedName = string.Empty, tablename = string.Empty, statement = string.Empty;
            // All the work runs only while the metadata connection has not failed; otherwise the
            // connection message is logged and the current selection is returned.
            if (!DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure)
            {
                #region Safe Lock
                // If locked mode is on but the user lock can't be taken, locked mode is turned
                // off, the edit display is refreshed, and the call returns 0. When locked mode was
                // never on, the call also returns 0, so the caller must have entered locked mode
                // first.
                if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    Default.gAppFlagLockedmode = false;
                    Edit_display();
                    return 0;
                }
                if (!Default.gAppFlagLockedmode) return 0;
                #endregion
                StatementStatus = (int)DSStatementState.SavingTheChanges;
                string tableTextFinal = _dsNode.Text;
                int dskey = int.Parse(_dsNode.Parent.Name);
                // Metadata is looked up first by the node text with brackets and "dbo." removed,
                // then, for dotted names, with brackets removed but the schema kept. When neither
                // key exists the method returns 0.
                var tblNameClearBr = DSToolkitBase.DSUnBracket(_dsNode.Text, false).Replace("dbo.", "");
                DsTable tableMetadataObj = null; int datastype;
                if (Default.metadataObj[dskey].tables.ContainsKey(tblNameClearBr))
                    tableMetadataObj = Default.metadataObj[dskey].tables[tblNameClearBr];
                else if (_dsNode.Text.Split(new char[] { '.' }).Length > 1 &&
                    Default.metadataObj[dskey].tables.ContainsKey(DSToolkitBase.DSUnBracket(_dsNode.Text, false)))
                    tableMetadataObj = Default.metadataObj[dskey].tables[DSToolkitBase.DSUnBracket(_dsNode.Text, false)];
                else return 0;
                #region Get tablename, statement
                try
                {
                    if (tableMetadataObj != null)
                    {
                        // Metadata lacking fields or a statement is reloaded only during a sync,
                        // and only for non-OData sources, using a loader chosen by source type.
                        // The entry is then read again by the raw node text; if that key is
                        // missing, the catch below sets the statement to "*".
                        if (tableMetadataObj.fields.Count == 0 || tableMetadataObj.statement == null || tableMetadataObj.statement.Trim() == "")
                        {
                            if (IsSync())
                            {
                                datastype = Default.dicDataSource[dskey].vDataSource_TypeID;
                                if (!RefreshControl.IsOdata((DataSource_Type)datastype))
                                {
                                    switch ((DataSource_Type)datastype)
                                    {
                                        case DataSource_Type.ODBC:
                                        case DataSource_Type.Extract_API:
                                            DSControlMetaData.LoadMetadataObject(false, _dsNode.Text, dskey);
                                            break;
                                        // When the stored range has no ':', a default range of
                                        // rows 1–2 on the sheet named after the node is used and
                                        // appended to the spreadsheet ID after '|'. Connection
                                        // errors are only logged. If the sheet's metadata then has
                                        // fields, the extra GSheet load is skipped.
                                        case DataSource_Type.GSHEET:
                                            DSCGSheetMetaData.AssembleSpredsheetIdAndRange(Default.dicDataSource[dskey].vDataSource_GSpredsheetID, out string spreadsheetId, out string range);
                                            if (!range.Contains(':')) // verify if range missing
                                            {
                                                range = tableTextFinal + "!A1:2";
                                                spreadsheetId += "|" + range;
                                            }
                                            try
                                            {
                                                DSCGSheetMetaData.GetConnectionGSheetMetadata(spreadsheetId, tableTextFinal);
                                            }
                                            catch (Exception ex)
                                            {
                                                Default.DSUtilLog("Can't connect to Google Spredsheet Server", Default.GetExceptionInformation(ex),
                                                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                            }

                                            if (Default.metadataObj.ContainsKey(dskey))
                                            {
                                                var sheetTable = Default.metadataObj[dskey].tables.FirstOrDefault(t => t.Key == tableTextFinal);
                                                if (sheetTable.Value?.fields.Count > 0) break;
                                            }
                                            DSControlMetaData.LoadGSheetMetadataObject(false, tableTextFinal, dskey);
                                            break;
                                        default: DSControlMetaData.LoadMetadataObject(false, tableTextFinal, dskey); break;
                                    }
                                }
                            }

                            tableMetadataObj = Default.metadataObj[dskey].tables[tableTextFinal];
                        }
                    }

                    LlControl = (int)LogControl.Mode.DataSource;
                    if (tableMetadataObj != null) statement = tableMetadataObj.statement;
                }
                catch { statement = "*"; }
                #endregion
                try
                {
                    // Selection events stay off for the whole block; the finally re-enables them
                    // even on the early returns inside.
                    DisableTwDWTablesSelectRun(); // Suppress delegates when it's necessary
                    #region Add code for statement
                    if (!string.IsNullOrEmpty(statement))
                    {
                        tablename = DSToolkitBase.DSUnBracket(tableMetadataObj.name.Trim(), false);
                        var ds = Default.dicDataSource[dskey];
                        // The out schema is recomputed and written back to the shared data source
                        // entry. Multi-tenant warehouses always use the default out schema;
                        // otherwise it is derived from the data source schema, or from the default
                        // when that is empty.
                        if (!DSDataWarehouse.MultiTenant)//#New Parameter , if the property is not upgrade
                            ds.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(
                                !string.IsNullOrEmpty(ds.vDataSource_Schema) ? ds.vDataSource_Schema.ToString().Trim()
                                : DSDataWarehouse.DefaultSchemaName_Out);
                        else ds.vDataSource_Out_Schema = DSDataWarehouse.DefaultSchemaName_Out;
                        string schemaOut = ds.vDataSource_Out_Schema;
                        if (!string.IsNullOrEmpty(tablename))
                            tableLocalisedName = tablename;
                        // Find node datasource in right side 
                        TreeNode[] _aDataSourceDw = tvwDWTables.Nodes.Find(dskey.ToString(), false);

                        // Data source key 1 gets its own icon and a " (Reimport)" suffix, and its
                        // root node is appended at the end. Other roots are inserted in
                        // alphabetical order. Root text is always "Alias - schemaOut", which
                        // FindNodeText later splits on '-'.
                        int iconCodeTable =
                            ds.vDataSource_Key == 1 ? ChooseDSDWIconCode(-1) : ChooseDSDWIconCode(ds.vDataSource_TypeID);
                        if (_aDataSourceDw == null || _aDataSourceDw.Length == 0)
                        {
                            _dsNode.Parent.Text = ds.vDataSource_Key == 1
                                ? ds.vDataSource_Alias + " (Reimport)" : ds.vDataSource_Alias;
                            // Correct the dictonary then the other flow will work properly
                            if (ds.vDataSource_Key == 1) tvwDWTables.Nodes.Add(_dsNode.Parent.Name, _dsNode.Parent.Text + " - " + schemaOut, iconCodeTable, iconCodeTable);//Mandatory, even if the schema is empty
                            else
                            {
                                int insertIndexRoot = FindInsertIndex(tvwDWTables.Nodes, _dsNode.Parent.Text);
                                tvwDWTables.Nodes.Insert(insertIndexRoot, _dsNode.Parent.Name, _dsNode.Parent.Text + " - " + schemaOut, iconCodeTable, iconCodeTable);//Mandatory, even if the schema is empty
                            }
                        }

                        // #Statement in dwetl control table - will insert in the dictonary
                        if (FindTableSchemaInDicStatement(tableLocalisedName, schemaOut, dskey, "", IsSync()))
                        {
                            if (IsSync())
                            {
                                MessageBox.Show("Already exist a object (view or table) in ETL. Rename or delete the object first, before adding " + tableLocalisedName, this.Text.ToString(), MessageBoxButtons.OK,
                                  MessageBoxIcon.Warning);
                                return 0;
                            }
                            else if (MessageBox.Show(tableLocalisedName + " already exists. Add it as " + tableLocalisedName + "(n)?", this.Text.ToString(), MessageBoxButtons.OKCancel,
                                  MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                            {
                                int ic = 1;
                                tableLocalisedName = string.Format("{0}({1})", tablename, ic);
                                while (FindTableSchemaInDicStatement(tableLocalisedName, schemaOut, dskey))
                                {
                                    ic++;
                                    tableLocalisedName = string.Format("{0}({1})", tablename, ic);
                                }
                            }
                            else
                            {
                                TQuery.Clear(); TQuery.Text = statement; return 0;
                            }
                        }

                        // Pending edits are saved before the new statement is created. If the user
                        // confirms but Confirm leaves Editmode at Edition, nothing is added and 0
                        // is returned. If the user declines, the last selected statement is
                        // reloaded into the UI.
                        if (IsSync()) Confirm();
                        else if (Editmode == Edition || StatementModify)
                        {
                            if (MessageBox.Show("Do you want to confirm the changes to Table " + tQname.Text.ToString().Trim() + "?", this.Text.ToString(), MessageBoxButtons.YesNo,
                                  MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                Confirm();// Will save the change in the edit tabpage and set Editmode as zero
                                if (Editmode == Edition) return 0;
                            }
                            else
                            {
                                if (LastSelectedStatementID > -1) { Editmode = unedited; TransferMemo2UI(LastSelectedStatementID); }
                            }
                        }

                        // #Statement - new instance for the statement dictonary - transfer the source table (code) to the statement definitions dictonary
                        #region TQuery
                        Editmode = unedited; ClearUpdatedate_SelectedIndex();
                        // The option change handler is suppressed while the option, key and
                        // load-type controls are cleared and re-enabled.
                        DisableCOptionSelectedIndexChangedRun();// Supress delegates when it's necessary 
                        cOptionValue.Text = tPK.Text = string.Empty; rLTRPC.Enabled = rLTRWC.Enabled = rLTUPD.Enabled = rLTAPP.Enabled = cUpdatedate.Enabled = TQuery.Enabled = true;
                        EnableCOptionSelectedIndexChangedRun();// Sets back the delegates
                        TQuery.Clear(); TQuery.Text = statement;
                        // If the generated ID is already a key, no statement is created and the
                        // method returns the previous selection.
                        int id = Default.GenerateStatementId();
                        if (!Default.dicStatement.ContainsKey(id))
                        {
                            // New statements default to load type "1", no unique key columns and a
                            // target name equal to the localised name. TargetSchemaName is set to
                            // the source schema only when the metadata type is a view.
                            var DSStatement = new DSStatement()
                            {
                                vStatement_Entity_Key = int.Parse(Default.vEntity_Key),
                                vStatement_ID = id,
                                vStatement_Name_Statement = tableLocalisedName,
                                vStatement_SQLStatement = tableMetadataObj.statement,
                                ActiveFilterColumnsName = "",
                                vStatement_LoadUKColumns = tPK.Text,
                                LoadOperatorDelta = "",
                                LoadConstantDelta = cOptionValue.Text.ToString().Trim(),
                                vStatement_LoadType = "1",
                                vStatement_StatementType = QlStatementTypeMode,
                                vStatement_DataSource_Key = dskey,
                                vStatement_DsSchemaName = tableMetadataObj.schema,
                                vStatement_DsTableName = tablename,
                                Work_UI_IsStructModify = false,
                                vStatement_SourceTargetColumns = string.Empty,
                                TargetTableName = tableLocalisedName,
                                TargetSchemaName = int.Parse(tableMetadataObj.Type) == (int)DSObjectType.DSView ? tableMetadataObj.schema : string.Empty,
                                vStatement_ObjectType = _isView ? (int)DSObjectType.DSView : (int)DSObjectType.DSTable,
                                vStatement_UpdatedAtDW = updatedAtDW
                            };
                            // Columns are copied from the table metadata, and both remap flags
                            // start cleared.
                            DSStatement.InsertFieldsInStmColList(tableMetadataObj, DSStatement);
                            DSStatement.Work_Ctrl_Remapping = false; DSStatement.Work_Ctrl_RemapReset = false;
                            Default.dicStatement.Add(id, DSStatement);

                            // The key list shown in the UI is built from the load unique-key
                            // columns with brackets removed and trailing commas trimmed.
                            SetPksList(DSToolkitBase.DSUnBracket(DSStatement.vStatement_LoadUKColumns, false).TrimEnd(','));
                            int iconCodePoint = GetStatementIcon((DSObjectType)DSStatement.vStatement_ObjectType);
                            TreeNode tnkey = new TreeNode(DSToolkitBase.DSUnBracket(tableLocalisedName, false), iconCodePoint, iconCodePoint)
                            {
                                Name = id.ToString(),
                                ToolTipText = tableLocalisedName + DSConstantArea.gAppCstLineSkip + "Load Type: "
                                + ST.GetStmLoadTypeName("1", 0)
                            };
                            // The new node is added, then siblings are re-sorted by text with
                            // selection events suppressed, because sorting clears and re-adds
                            // every child.
                            int keyNodePosn = tvwDWTables.Nodes[dskey.ToString()].Nodes.Add(tnkey);
                            StatementStatus = (int)DSStatementState.Viewing;
                            DisableTwDWTablesSelectRun();
                            SortChildNodesAlphabetically(tvwDWTables.Nodes[dskey.ToString()]);
                            EnableTwDWTablesSelectRun();
                            // Removes any StatementColumn rows and type-1 JobStep rows in the
                            // metadata database that are stored under this entity and the new ID,
                            // so no earlier rows remain attached to it. The values are passed as
                            // SQL parameters.
                            string ssql = "\r\n                                    DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and StatementID = @StatementID;\r\n" +
                              "                                    DELETE FROM [JobStep] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and [Statement_Key] = @StatementID and type = 1 ;";
                            bool rt = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(ssql, DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                            DatabaseObjects.MainConnector.MetaDataSystem.LogOn, DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On,
                            new SqlParameter[] { new SqlParameter("@Entity_Key", System.Data.SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) }, new SqlParameter("@StatementID", System.Data.SqlDbType.Int) { Value = id } });
                            // Only interactive calls expand and select the new node; selection
                            // events are enabled again by then. The previous selection then moves
                            // to LastSelectedStatementID, and both last-selection fields take the
                            // new ID if none was set.
                            if (!IsSync()) { tvwDWTables.Nodes[dskey.ToString()].Expand(); tvwDWTables.SelectedNode = tvwDWTables.Nodes[dskey.ToString()].Nodes[id.ToString()]; }
                            LlControl = (int)LogControl.Mode.DW; LastSelectedStatementID = SelectedStatementID; SelectedStatementID = id;
                            if (LastSelectedID == -1) LastSelectedStatementID = LastSelectedID = SelectedStatementID;
                        }
                        #endregion 
                    }
                    else
                    {
                        // An empty statement creates nothing and just clears the query box and the
                        // schema label.
                        TQuery.Text = string.Empty;
                        lSchemaname.Text = string.Empty;
                    }
                    #endregion
                }
                finally
                {
                    EnableTwDWTablesSelectRun(); //Sets back the delegates
                }
                // The flag stops rLTRPC's CheckedChanged handler from running while it is checked;
                // tQname shows the localised name, which is empty when no statement was created.
                _suppressRLTRPCCheckedChanged = true; rLTRPC.Checked = true; _suppressRLTRPCCheckedChanged = false;
                Editmode = unedited; tQname.Text = tableLocalisedName;
            }
            else if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure) Default.DSUtilLog(DatabaseObjects.MainConnector.MetaDataSystem.Message_Unable_Connect, "",
             DSConstantArea.ETLExecutableName, IconCode_append, false, false, false, true);
            // Both CreatedStmId and the return value are SelectedStatementID: the new ID on
            // success, otherwise whatever was selected before.
            CreatedStmId = SelectedStatementID;
            return SelectedStatementID;
        }

        /// <summary>
        /// Rebuilds the children in text order by clearing and re-adding them; OrderBy is stable,
        /// so nodes with equal text keep their relative order.
        /// </summary>
        private void SortChildNodesAlphabetically(TreeNode parentNode)
        {
            List<TreeNode> sortedNodes = parentNode.Nodes.Cast<TreeNode>()
                                                .OrderBy(n => n.Text)
                                                .ToList();

            parentNode.Nodes.Clear();

            foreach (TreeNode node in sortedNodes)
            {
                parentNode.Nodes.Add(node);
            }
        }

        // tvwDWTables
        private bool FindNodeText(TreeNodeCollection nodes, string textToFind, string schema)
        {

            // Level-1 nodes are compared to textToFind ignoring case. A level-0 root is searched
            // recursively only when the part of its text after the first '-', trimmed, equals
            // schema exactly; "Sales - stage" gives "stage". The loop stops at the first match.
            bool found = false;
            foreach (TreeNode node in nodes)
            {
                if (node.Level == 1) found = node.Text.ToLower().Equals(textToFind.ToLower());
                else if (node.Level == 0 && node.Nodes.Count > 0 && node.Text.Split(new char[] { '-' })[1].Trim().Equals(schema)) found = FindNodeText(node.Nodes, textToFind, schema);
                if (found) break;
            }
            return found;
        }

        /// <summary>
        /// Tells whether a statement name already exists in the given output schema. A non-empty
        /// stmId leaves that one statement (the table being renamed) out of the search.
        /// </summary>
        private bool FindTableSchemaInDicStatement(string tableName, string schema, int dskey, string stmId = "", bool _isSync = false)
        {
            // For data source 1 the full name is the bare table name when schema is empty or
            // "dbo", otherwise "schema.name". It is compared case-insensitively with that source's
            // statements and, outside a sync, with the metadata show names.
            if (dskey == 1)
            {
                string fullname = string.IsNullOrEmpty(schema) || schema == "dbo" ? tableName : schema + "." + tableName;
                if (Default.dicStatement.Where(d => d.Value.vStatement_DataSource_Key == 1).Any(t => t.Value.vStatement_Name_Statement.ToLower() == fullname.ToLower()))
                    return true;
                else if (!_isSync && Default.metadataObj.ContainsKey(dskey) && Default.metadataObj[dskey].tables.Any(t => DSToolkitBase.DSUnBracket(t.Value.showName, false).ToLower() == (schema + "." + tableName).ToLower()))
                    return true;
            }
            // The search name has its brackets removed and a leading "dbo." stripped.
            string
                _tableName = DSToolkitBase.DSUnBracket(tableName, false);
            if (_tableName.StartsWith("dbo."))
                _tableName = _tableName.Replace("dbo.", "");
            string[] ssnames;
            bool multitenant = DSDataWarehouse.MultiTenant;
            string tableRoot = string.Empty;
            try
            {
                // Single-tenant matches need the exact trimmed out schema of the statement's data
                // source and equal lower-cased, unbracketed names. Multi-tenant matches compare
                // only the part after the first dot of the statement name ("stage.Orders" gives
                // "Orders") and compare schemas ignoring case and brackets.
                foreach (var sKey in Default.dicStatement)
                {
                    // An exception for one statement skips just that statement, for example when
                    // its data source key is not in dicDataSource.
                    try
                    {
                        if (stmId != "" && stmId == sKey.Key.ToString()) continue;
                        string nschema = Default.dicDataSource[sKey.Value.vStatement_DataSource_Key].vDataSource_Out_Schema.Trim();
                        if (!multitenant && schema.Equals(nschema) &&
                            Default.dicDataSource.ContainsKey(sKey.Value.vStatement_DataSource_Key)
                            && DSToolkitBase.DSLowerUnBracket(_tableName).Equals(DSToolkitBase.DSLowerUnBracket(sKey.Value.vStatement_Name_Statement)))
                        {
                            return true;
                        }
                        else
                        {
                            ssnames = sKey.Value.vStatement_Name_Statement.Split(new char[] { '.' });
                            if (ssnames.Length > 1) tableRoot = ssnames[1];
                            else tableRoot = ssnames[0];
                            if (multitenant && DSToolkitBase.DSLowerUnBracket(_tableName).Equals(DSToolkitBase.DSLowerUnBracket(tableRoot)) 
                                 && DSToolkitBase.DSLowerUnBracket(nschema) == DSToolkitBase.DSLowerUnBracket(schema)) return true;
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// True when the selected source-tree node is a root, that is, a data source.
        /// </summary>
        private bool IfRootDsNodeSelected()
        {
            return (tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Level == 0);
        }

        /// <summary>
        /// True when the selected warehouse-tree node is a root, that is, a data source.
        /// </summary>
        private bool IfRootDwNodeSelected()
        {
            return (tvwDWTables.SelectedNode != null && tvwDWTables.SelectedNode.Level == 0);
        }


        /// <summary>
        /// Disables the Postgres add entry when the platform value equals IconCode_GooShTs.
        /// AccessShare and BasicShare plans lose add, delete and duplicate. BasicShare also loses
        /// design, rename, CSV download, query editing and load-type controls, then calls
        /// DisplayNotificationAction. Any exception, such as a missing menu item key, is swallowed.
        /// </summary>
        private void ControlUIBlockUse()
        {
            try
            {
                if (DSConstantArea.EnvrmPltfmBits == IconCode_GooShTs) MenuDsBtnAdd.Items["APostgres"].Enabled = false;
                // Turn off read-only elements/fields
                switch (Default.vEntity_License)
                {
                    #region Read-only - RECEIVE Plan
                    case (int)CurrentLicense.AccessShare:
                        case (int)CurrentLicense.BasicShare:
                            bDsAddTable.Enabled = bDsAdd.Enabled =
                            bDsDelete.Enabled =
                            MenuDataSource.Items["addTableToolStripMenuItem"].Enabled =
                            MenuDataSource.Items["addToolStripMenuItem"].Enabled =
                            MenuDataSource.Items["deleteToolStripMenuItem"].Enabled =
                            MenuTargetTable.Items["Add"].Enabled =
                            MenuTargetTable.Items["Delete"].Enabled =
                            MenuTargetTable.Items["Duplicate"].Enabled =
                            b_Add.Enabled = b_Delete.Enabled = b_Duplicate.Enabled = false;
                        if (Default.vEntity_License == (int)CurrentLicense.BasicShare)
                        {
                                MenuTargetTable.Items["Design"].Enabled =
                        MenuTargetTable.Items["Download2CSV"].Enabled =
                        MenuTargetTable.Items["Rename"].Enabled =
                            b_Design.Enabled = b_Rename.Enabled = bParse.Enabled = btnConfirm.Enabled = bSaveall.Enabled = TQuery.Enabled =
                                pLTControls.Enabled = rLTRPC.Enabled = rLTRWC.Enabled = rLTUPD.Enabled = rLTAPP.Enabled = false;
                            if (Default.vEntity_License != (int)CurrentLicense.BasicShare && string.IsNullOrEmpty(DSInstanceControl.WatchDog_Notify)) DSInstanceControl.WatchDog_Notify = "Runtime mode!";
                        else DisplayNotificationAction();
                        }
                        break;
                        #endregion
                }
            }
            catch
            {
            }
        }
        #endregion

        #endregion
    }
}
