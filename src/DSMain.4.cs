/*
 * Builds and edits the tree of warehouse tables (tvwDWTables) from the in-memory data source and
 * statement dictionaries, and adds a source table to the warehouse as a new statement.
 * AddAllDwNodes creates one root per data source that has statements, named by the data source key
 * and holding a single placeholder child. AddTablesToDSinDW later swaps that placeholder for the
 * real statement nodes the first time a root is expanded. AddDataSourceTableToDataWarehouse takes
 * a source-table node, makes sure its metadata is loaded, and picks a name that does not clash,
 * using FindTableSchemaInDicStatement. It then registers a new DSStatement, adds its tree node and
 * clears any stored column and job-step rows for the new ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.ApplicationInsights;
using EvveRo.CustomControls;
using System.Security.Principal;

namespace EvveRo
    {
        public partial class DSMain : System.Windows.Forms.Form
        {
        /// <summary>
        /// Maps a data source type ID to its tree icon index. Values outside the listed cases fall
        /// to the generic warehouse icon, so an unknown type still gets an icon. For example, the
        /// MSSQL type returns IconCode_MsSSvs, while ACCESS and CLICKUP return the literal indexes
        /// given here rather than named constants.
        /// </summary>
        private int ChooseDWIconCode(int vDataSource_TypeID)
        {
            switch ((DataSource_Type)vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                    return IconCode_MsSSvs;
                case DataSource_Type.ODBC:
                    return IconCode_OdbCs;
                case DataSource_Type.ODATA:
                    return IconCode_OdatAs;
                case DataSource_Type.EXCEL:
                    return IconCode_XLSs;
                case DataSource_Type.CSV:
                    return IconCode_CSVs;
                case DataSource_Type.ACCESS:
                    return 30;
                case DataSource_Type.POSTGRES:
                    return IconCode_PostGs;
                case DataSource_Type.GSHEET:
                    return IconCode_GooShTs;
                case DataSource_Type.MYSQL:
                    return IconCode_MySqLs;
                case DataSource_Type.ORACLE:
                    return IconCode_OrAs;
                case DataSource_Type.CLICKUP:
                    return 49;
                case DataSource_Type.MARIADB:
                    return IconCode_MariaDBs;
                case DataSource_Type.SQLITE:
                    return IconCode_SQLites;
                default:
                    return IconCode_ZDWs;
            }
        }

        /// <summary>
        /// Fills tvwDWTables with one root node per distinct data source referenced by any
        /// statement, sorted by display text, and then resets the form to non-edit mode. Any
        /// exception is logged rather than rethrown, so the tree may end up partly filled or empty.
        /// </summary>
        private void AddAllDwNodes()
        {
            try
            {
                string toolTipText = string.Empty;
                // The keys come from the statements, not from dicDataSource, so a data source with
                // no statements gets no root.
                var datasourceKeys = Default.dicStatement.Values.Select(p => p.vStatement_DataSource_Key).Distinct().ToList();
                var treeNodeAll = new List<TreeNode>();

                foreach (var dsKey in datasourceKeys)
                {
                    DSDatasource ds;
                    // Keys of zero or below, and keys with no matching data source, are skipped
                    // silently.
                    if (dsKey > 0 && Default.dicDataSource.ContainsKey(dsKey))
                    {
                        ds = Default.dicDataSource[dsKey];
                        // Warehouse data sources always get the warehouse icon; others get the
                        // icon for their type.
                        Iconcode = ds.vDataSource_isDW ? IconCode_ZDWs : ChooseDWIconCode(ds.vDataSource_TypeID);
                        // Counts this data source's statements for the tooltip card. For example,
                        // three statements with this key give a count of 3.
                        int contTable = Default.dicStatement.Count(d => d.Value.vStatement_DataSource_Key == dsKey);
                        toolTipText = ds.vDataSource_isDW ? DSConstantArea.EnvrmDSDWNam : DSToolkit.GetDsDwCard(ds, contTable);
                        var mySchemaName = DSDataWarehouse.DSWhatIsMySchemaName(Default.dicDataSource[dsKey].vDataSource_Out_Schema);
                        var dsTreeElement = treeNodeAll.FirstOrDefault(n => n.Name == ds.vDataSource_Key.ToString());
                        if (dsTreeElement == null)
                        {
                            // Replace removes every "dbo." in the alias, not just the leading one.
                            // This changes the alias on the shared DSDatasource object, so later
                            // readers see the stripped value.
                            if(ds.vDataSource_Alias.StartsWith("dbo."))
                            {
                                ds.vDataSource_Alias = ds.vDataSource_Alias.Replace("dbo.", "");
                            }
                            // Key 1 is labelled as the reimports source. Outside multi-tenant mode
                            // the text takes the form "Alias - schema", which is the form
                            // FindNodeText splits on the last '-'.
                            if (DSDataWarehouse.MultiTenant)
                            {
                                dsTreeElement = new TreeNode(ds.vDataSource_Key == 1 ? ds.vDataSource_Alias + " (Reimports)" : ds.vDataSource_Alias,
                                        Iconcode, Iconcode) { Name = ds.vDataSource_Key.ToString(), ToolTipText = toolTipText };
                            }
                            else
                            {
                                dsTreeElement = new TreeNode(ds.vDataSource_Key == 1 ? ds.vDataSource_Alias + " (Reimports)" : ds.vDataSource_Alias + " - " + mySchemaName, Iconcode, Iconcode)
                                { Name = ds.vDataSource_Key.ToString(), ToolTipText = toolTipText };
                            }
                            treeNodeAll.Add(dsTreeElement);
                        }
                        // The placeholder child makes the root expandable without loading its
                        // tables yet. AddTablesToDSinDW detects this placeholder and replaces it
                        // with the real table nodes.
                        dsTreeElement.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });
                    }
                }

                // Nodes are sorted before insertion and added in one AddRange call instead of one
                // at a time.
                tvwDWTables.Nodes.AddRange(treeNodeAll.OrderBy(a => a.Text).ToArray());
                Editmode = 0;
                Edit_display();

            }
            catch (Exception ex)
			{
                Default.DSUtilLog(string.Format("DS Error [ 2077,{0}] An unexpected behavior happened! Contact support@vendor.example for assistance.", DSToolkitBase.LineNumber(3045)),
                    Default.GetExceptionInformation(ex).ToString(),
                    Default.gAppCnstETLProdNam, 1, bDebug_on: DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Fills the root whose Name is dsKey with one node per statement of that data source,
        /// sorted by statement name. sender must be a TreeViewFast; if no root has that key the
        /// method returns without doing anything. Errors are logged, not thrown.
        /// </summary>
        public static void AddTablesToDSinDW(string dsKey, object sender, bool showColumns)
        {
            try
            {
                TreeNode parent = ((TreeViewFast)sender).Nodes.ContainsKey(dsKey) ?
                ((TreeViewFast)sender).Nodes[dsKey] : null;

                if (parent == null)
                    return;

                // A root that still has only one child, or still has the placeholder, has never
                // been filled. It is cleared and reloaded here, so later calls skip the reload.
                if (parent.Nodes.Count == 1 || parent.Nodes.ContainsKey(LOADING_TEXT_NODE))//to get only one time
                {
                    parent.Nodes.Clear();
                    LoadAllTableForDataSources((TreeViewFast)sender, int.Parse(parent.Name));
                }

                // Copies the statements into a new dictionary, keeps those whose data source key
                // equals dsKey, and orders them by statement name. dsKey must parse as an int,
                // otherwise the exception ends up in the catch below.
                var stmDic = Default.dicStatement.ToDictionary(kv => kv.Key, kv => kv.Value)
                    .SelectMany(s => s.Value.vStatement_DataSource_Key == int.Parse(dsKey) ? new[] { s } : new KeyValuePair<int, DSStatement>[] { })
                    .ToDictionary(kv => kv.Key, kv => kv.Value)
                    .OrderBy(v => v.Value.vStatement_Name_Statement);

                foreach (var project in stmDic)
                {
                    string projectTextNODE = project.Value.vStatement_Name_Statement.Replace("dbo.", "");
                    string toolTipText = "";
                    string _mySchemaName_new = "";
                    // Statement nodes are named by statement ID, so a statement that already has a
                    // node is not added twice on repeated calls.
                    if (parent.Nodes.Find(project.Value.vStatement_ID.ToString(), false).Length == 0)
                    {
                        // The row count and load time go into the tooltip only when rows have been
                        // counted. For example, 12345 rows appear as "Row Count : 12,345".
                        if (project.Value.Work_TotalRowCount > 0)
                        {
                            toolTipText = String.Format("{0}Row Count : {1:#,##0}{2}Loaded at:{3}", DSConstantArea.gAppCstLineSkip, project.Value.Work_TotalRowCount, DSConstantArea.gAppCstLineSkip, project.Value.LastDataRefreshAt);
                        }
                        var iconCode = ChooseDWIconTableCode(project.Value, false);
                        // The schema line is built only outside multi-tenant mode; in multi-tenant
                        // mode the tooltip leaves it out.
                        if (!DSDataWarehouse.MultiTenant)
                        {
                            _mySchemaName_new = DSDataWarehouse.TBWhatIsMySchemaName(DSDataWarehouse.DefaultSchemaName_Out, _mySchemaName_new, project.Value.TargetSchemaName);
                        }
                        var node = new TreeNode(projectTextNODE, iconCode, iconCode)
                        {
                            Name = project.Value.vStatement_ID.ToString(),
                            ToolTipText = string.Format("ID: {0}{1}{2} {3}{4}Load Type: {5}{6}",
                                project.Key, DSConstantArea.gAppCstLineSkip, project.Value.vStatement_Name_Statement,
                                DSDataWarehouse.MultiTenant ? "" : DSConstantArea.gAppCstLineSkip + "Schema: " + _mySchemaName_new, DSConstantArea.gAppCstLineSkip,
                            	DSToolkit.GetStmLoadTypeName(project.Value.vStatement_LoadType, project.Value.Work_Ctrl_isFreeze),toolTipText)
						};
                        // When columns are to be shown, each table node gets its own placeholder
                        // child, so its columns can also be loaded on demand.
                        if (showColumns)
						{
                            node.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });
                        }
                        TreeNode childNode = node;
                        parent.Nodes.Add(childNode);
                    }
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [2078,{0}] - AddTablesToDSinDW - An unexpected behavior happened! Contact support@vendor.example for assistance.", DSToolkitBase.LineNumber(3098)),
                    Default.GetExceptionInformation(ex).ToString(),
                    Default.gAppCnstETLProdNam,
                    1, bDebug_on: DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Turns the source-table node dsNode into a new warehouse statement. Its parent's Name
        /// must be the data source key. Returns 0 when the user lock fails, the table is not found,
        /// or the user cancels; otherwise it returns SelectedStatementID. The method also resets
        /// the editing controls and changes several pieces of form state.
        /// </summary>
        private int AddDataSourceTableToDataWarehouse(TreeNode dsNode)
        {
            int ii;
            string sSchemaName = string.Empty;
            string DatasourceTableName = string.Empty;
            string sStatement = string.Empty;
            TreeNode node = dsNode;
            if (!MainConnector.MetaDataSystem.ConnectionFailure)
            {
                // The method only goes on when locked mode is on and User_Lock succeeds. A failed
                // lock turns locked mode off and refreshes the display before returning 0.
                if (Default.gAppFlagLockedmode)
                {
                    if (!Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                    {
                        Default.gAppFlagLockedmode = false; // error
                        Edit_display();
                        return 0;
                    }
                }
                if (!Default.gAppFlagLockedmode)
                {
                    return 0;
                }
                StatementStatus = 1;

                string tableTextFinal = node.Text;
                DsTable obj = null;
                ii = int.Parse(node.Parent.Name);

                // Looks the table up by its full node text first. If that fails, it uses the part
                // after the last dot, so a node "sales.Orders" resolves to the metadata entry
                // "Orders".
                if (Default.metadataObj[ii].tables.ContainsKey(node.Text))
                {
                    obj = Default.metadataObj[ii].tables[tableTextFinal];
                }
                else
                {
                    var semDS = node.Text.Split('.');
                    if (semDS.Length > 1 && Default.metadataObj[ii].tables.ContainsKey(semDS[semDS.Length - 1]))
                    {
                        obj = Default.metadataObj[ii].tables[semDS[semDS.Length - 1]];
                        tableTextFinal = semDS[semDS.Length - 1];
                    }
                    else
                    {
                        return 0;
                    }
                }

                try
                {
                    if (obj != null)
                    {
                        // Metadata is loaded on demand only when the table has no fields or no
                        // statement text yet.
                        if (obj.fields.Count == 0 || obj.statement == null || obj.statement.Trim() == "")
                        {
                            int type = Default.dicDataSource[ii].vDataSource_TypeID;

                            switch ((DataSource_Type)type)
                            {
                                // For ACCESS nothing is loaded here, and the entry is just read
                                // again below.
                                case DataSource_Type.ACCESS:
                                    break;
                                case DataSource_Type.ODBC:
                                    DSControlMetaData.LoadMetadataObject(false, node.Text, new int[] { ii });
                                    break;
                                case DataSource_Type.GSHEET:
									String sSpreadSheetID, sRange;

									DSCGSheetMetaData.AssembleSpredsheetIdAndRange(
										Default.dicDataSource[ii].vDataSource_GSpredsheetID, out sSpreadSheetID, out sRange);

									// When the configured range has no ':', a range covering the
									// first two rows of the sheet is built and appended after '|'.
									// For example, table "Orders" gives "Orders!A1:2".
									if (!sRange.Contains(':')) //without ':' the range was not defined
                                    {
                                        sRange = tableTextFinal + "!A1:2";
                                        sSpreadSheetID = sSpreadSheetID + "|" + sRange;
                                    }
                                    // A failed Google Sheets connection is logged with reconnect
                                    // enabled, and execution continues to the metadata check
                                    // below.
                                    try
                                    {
                                        DSCGSheetMetaData.GetConnectionGSheetMetadata(sSpreadSheetID, tableTextFinal);
                                    }
                                    catch (Exception ex)
                                    {
                                        Default.DSUtilLog("Can't connect to Google Spredsheet Server",
                                            Default.GetExceptionInformation(ex).ToString(),
                                            Default.gAppCnstETLProdNam, 1, bDebug_on: DSLog.bDebug_on, ComandLineAtive: DSConstantArea.ComandLineAtive, Reconnect: true);
                                    }
                                    // If the sheet call already filled the table's fields, the
                                    // second GSheet metadata load is skipped.
                                    if (Default.metadataObj.ContainsKey(ii))
                                    {
                                        var elementToFind = Default.metadataObj[ii].tables.FirstOrDefault(t => t.Key == tableTextFinal);
                                        if (elementToFind.Value?.fields.Count > 0)
                                            break;
                                    }
                                    DSControlMetaData.LoadGSheetMetadataObject(false, tableTextFinal, new int[] { ii });
                                    break;
                                default:
                                	DSControlMetaData.LoadMetadataObject(false, tableTextFinal, new int[] { ii });
                                    break;
                            }

                            // Re-reads the entry after loading, because the loaders update
                            // Default.metadataObj and do not hand back a table object.
                            obj = Default.metadataObj[ii].tables[tableTextFinal];
                        }
                    }

                    LlControl = 1;
                    if (obj != null)
                    { sStatement = obj.statement; }

                }
                catch
                {
                    // Any failure during lookup or loading sets the statement to "*", which is not
                    // empty, so the add continues with that text.
                    sStatement = "*";
                }

                try
                {
                    // Stops tvwDWTables selection events while nodes are added and selected. The
                    // finally block turns them back on on every path, early returns included.
                    DisableTwDWTablesSelectRun();
                    if (!string.IsNullOrEmpty(sStatement))
                    {
                        DatasourceTableName = DSToolkitBase.DSUnBracket(obj.name.Trim(), false);
                        var ds = Default.dicDataSource[ii];

                        // Outside multi-tenant mode the output schema comes from the data source's
                        // own schema, falling back to the default output schema. In multi-tenant
                        // mode it is always the default. The value is written back onto the shared
                        // data source object.
                        if (!DSDataWarehouse.MultiTenant)
                        {
                            ds.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(
                                !string.IsNullOrEmpty(ds.vDataSource_Schema) ? ds.vDataSource_Schema.ToString().Trim() : DSDataWarehouse.DefaultSchemaName_Out);
                        }
                        else ds.vDataSource_Out_Schema = DSDataWarehouse.DefaultSchemaName_Out;
                        var sDSSchemaName = ds.vDataSource_Out_Schema;

                        string newDefaultNodeToDWlist = DatasourceTableName;
                        if (!string.IsNullOrEmpty(newDefaultNodeToDWlist))
                        {
                            sSchemaName = newDefaultNodeToDWlist;
                        }

                        // ii was parsed from node.Parent.Name, so this finds the warehouse root
                        // for the same data source. If there is none, one is created with the same
                        // Name, which lets the indexer used further down find it.
                        TreeNode[] SelectedDWNodeTrv = tvwDWTables.Nodes.Find(ii.ToString(), false);

                        int Iconcode = ds.vDataSource_Key == 1 ? ChooseDWIconCode(-1) : ChooseDWIconCode(ds.vDataSource_TypeID);

                        if (SelectedDWNodeTrv == null || !SelectedDWNodeTrv.Any())
                        {
                            node.Parent.Text = ds.vDataSource_Key == 1 ? ds.vDataSource_Alias + " (Reimports)" : ds.vDataSource_Alias;
                            tvwDWTables.Nodes.Add(node.Parent.Name, node.Parent.Text + " - " + sDSSchemaName, Iconcode, Iconcode);
                        }

                        // When the name already exists in that schema, the user can accept a
                        // numbered name or cancel. Cancel shows the source statement in TQuery and
                        // returns 0.
                        if (FindTableSchemaInDicStatement(sSchemaName, sDSSchemaName, ii))
						{
                            if (MessageBox.Show(sSchemaName + " already exists. Add it as " + sSchemaName + "(n)?",
								base.Text.ToString(), MessageBoxButtons.OKCancel,
								MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.OK)
							{
                                // Appends the first free number. If "Orders" and "Orders(1)" are
                                // taken, the loop tries "Orders(2)" and stops at the first name
                                // FindTableSchemaInDicStatement does not report.
                                int i = 1;
                                sSchemaName = String.Format("{0}({1})", sSchemaName, i);
                                while (FindTableSchemaInDicStatement(sSchemaName, sDSSchemaName, ii))
								{
                                    i++;
                                    sSchemaName = String.Format("{0}({1})", DatasourceTableName, i);
                                }
                                newDefaultNodeToDWlist = sSchemaName;
                            }
							else
							{
                                TQuery.Clear();
                                TQuery.Text = sStatement;
                                return 0;
                            }
                        }

                        // Pending edits to the current statement must be handled first. Yes saves
                        // them, and if edit mode is still on after saving the add is abandoned. No
                        // reloads the last selected statement into the UI.
                        if (Editmode == 1 || StatementModify == 1)
						{
                            if (MessageBox.Show("Do you want to confirm the changes to Table " + tQname.Text.ToString().Trim() + "?",
								base.Text.ToString(), MessageBoxButtons.YesNo,
								MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
							{
                                bConfirm();
                                if (Editmode == 1)
                                {
                                    return 0;
                                }
                            }
                            else
							{
								if (LastSelectedStatementID > -1)
								{
									Editmode = 0;
									TransferMemo2UI(LastSelectedStatementID);
								}
							}
                        }

                        //if any situation there are some non-expected behavior, initial condition for work area
                        Editmode = 0;
                        ClearUpdatedate_SelectedIndex();
                        // COption change events are turned off while its text and the load-type
                        // controls are reset, so the reset does not start that handler. They are
                        // turned back on before the query text is filled in.
                        DisableCOptionSelectedIndexChangedRun();
                        cOptionValue.Text = tPK.Text = string.Empty;
                        RadioButton rb_rLTRPC = rLTRPC, rb_rLTRWC = rLTRWC, rb_rLTUPD = rLTUPD, rb_rLTAPP = rLTAPP;
                        TQuery.Enabled = cUpdatedate.Enabled = rb_rLTAPP.Enabled = rb_rLTUPD.Enabled = rb_rLTRWC.Enabled = rb_rLTRPC.Enabled = true;
                        EnableCOptionSelectedIndexChangedRun();
                        TQuery.Clear();
                        TQuery.Text = sStatement;

                        // A fresh statement ID names both the tree node and the dictionary entry,
                        // which keeps the two linked by ID.
                        int STMPAssy = Default.GenerateStatementId();

                        TreeNode StmNode = new TreeNode(DSToolkitBase.DSUnBracket(sSchemaName, false), 1, 1)
                        {
                            Name = STMPAssy.ToString(),
                            ToolTipText = sSchemaName + DSConstantArea.gAppCstLineSkip + "Load Type: " + DSToolkit.GetStmLoadTypeName("1", 0)
                        };

                        // The node goes under the warehouse root whose Name is the data source
                        // key, which either existed already or was created above.
                        tvwDWTables.Nodes[node.Parent.Name].Nodes.Add(StmNode);

                        StatementStatus = 1;
                        DisableTwDWTablesSelectRun();
                        tvwDWTables.TreeViewNodeSorter = new NodeSorter();
                        tvwDWTables.Sort();
                        tvwDWTables.SelectedNode = node;
                        EnableTwDWTablesSelectRun();

                        var stmId = STMPAssy;

                        // The statement is registered only if its ID is not already in use. It
                        // starts with load type "1", no target schema, and columns copied from the
                        // table metadata.
                        if (!Default.dicStatement.ContainsKey(stmId))
                        {
                            DSStatement dSStatement = new DSStatement
                            {
                                vStatement_Entity_Key = int.Parse(Default.vEntity_Key),
                                vStatement_ID = stmId,
                                vStatement_Name_Statement = sSchemaName,
                                vStatement_SQLStatement = obj.statement,
                                ActiveFilterColumnsName = "",
                                vStatement_LoadPKColumns = tPK.Text,
                                LoadOperatorDelta = "",
                                LoadConstantDelta = cOptionValue.Text.ToString().Trim(),
                                vStatement_LoadType = "1",
                                vStatement_StatementType = QlStatementTypeMode,
                                vStatement_DataSource_Key = ii,
                                vStatement_DsSchemaName = obj.schema,
                                vStatement_DsTableName = DatasourceTableName,
                                Work_UI_IsStructModify = false,
                                vStatement_SourceTargetColumns = "",
                                TargetTableName = sSchemaName,
                                TargetSchemaName = ""
                            };

                            dSStatement.InsertFieldsInStmColList(obj, dSStatement);
                            dSStatement.Work_Ctrl_Remapping = false;
                            dSStatement.Work_Ctrl_RemapReset = false;
                            Default.dicStatement.Add(stmId, dSStatement);
                            // tPK was cleared above, so the PK list is normally empty here.
                            // Brackets and a trailing comma are stripped before it is passed on.
                            SetPksList(DSToolkitBase.DSUnBracket(dSStatement.vStatement_LoadPKColumns, false).TrimEnd(','));
                        }

                        // Deletes any stored column rows and type-1 job steps for this entity and
                        // statement ID, so the new statement starts with no stored column or
                        // job-step rows. The values are sent as parameters, not built into the SQL
                        // text.
                        string sqlMy = @"
                                    DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and StatementID = @StatementID;
                                    DELETE FROM [JobStep] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and [Statement_Key] = @StatementID and type = 1 ;";
                        SqlParameter[] parameters =
                        {
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                            new SqlParameter("@StatementID", SqlDbType.Int) { Value = stmId }
                        };

                        MainConnector.MetaDataSystem.ExecuteNonQuery(sqlMy, DSConstantArea.DefaultCommandTimeout, true, true, parameters);

                        tvwDWTables.SelectedNode = StmNode;
                        LlControl = 1;
                        // The previous selection becomes the last-selected one. When nothing was
                        // selected before (LastSelectedID is -1), both are set to the new
                        // statement.
                        LastSelectedStatementID = SelectedStatementID;
                        SelectedStatementID = stmId;

                        if (LastSelectedID == -1)
                        {
                            LastSelectedStatementID = LastSelectedID = SelectedStatementID;
                        }
                    }
                    else
                    {
                        // With no statement text nothing is added, and the query and schema labels
                        // are cleared.
                        TQuery.Text = string.Empty;
                        lSchemaname.Text = string.Empty;
                    }
                }
                finally
                {
                    EnableTwDWTablesSelectRun();
                }

                rLTRPC.Checked = true;
                Editmode = 0;
                tQname.Text = sSchemaName;
            }
            else
            {
                // This branch runs only when the metadata connection has failed; it logs the IPv4
                // metadata message and the method then returns the current SelectedStatementID.
                if (MainConnector.MetaDataSystem.ConnectionFailure)
                    Default.DSUtilLog(Default.gAppCnstMessIPv4Metadata,
                        "", Default.gAppCnstETLProdNam, IconCode_append, false, false, false, true);
            }

            // On success this is the new statement ID. On the empty-statement path it is whatever
            // was selected before.
            return SelectedStatementID;

        }

        /// <summary>
        /// Case-insensitive search of level-1 node texts. It only looks under roots whose text
        /// after the last '-' equals schema exactly, e.g. "Sales - dw" yields "dw".
        /// </summary>
        private bool FindNodeText(TreeNodeCollection nodes, string textToFind, string schema) // Method to find if Table exists
        {
            // Once a match is found the loop breaks, and the |= keeps the result true through any
            // recursive calls.
            bool hasEqual = false;
            foreach (TreeNode node in nodes)
            {
                if (node.Level == 1)
                {
                    hasEqual |= node.Text.ToLower().Equals(textToFind.ToLower());
                }
                else if (node.Level == 0)
                {
                    int dashIndex = node.Text.LastIndexOf('-');
                    if (node.Nodes.Count > 0 && dashIndex >= 0 && node.Text.Substring(dashIndex + 1).Trim().Equals(schema))
                    {
                        hasEqual |= FindNodeText(node.Nodes, textToFind, schema);
                    }
                }
                if (hasEqual)
                {
                    break;
                }
            }
            return hasEqual;
        }

        /// <summary>
        /// Reports whether tableName already exists as a statement under schema. When stmId is
        /// given, only the statement with that key is checked. Key 1 also matches on "schema.table"
        /// or on its metadata table names. Per-statement errors are swallowed, so a statement whose
        /// data source is missing is simply skipped.
        /// </summary>
        private bool FindTableSchemaInDicStatement(string tableName, string schema, int dskey, string stmId = "")
        {
            if (dskey == 1)
            {
                // For the reimports source, "dw" and "Orders" give "dw.Orders", which is compared
                // to statement names ignoring case. A bare table name also counts as taken if it
                // is already in key 1's metadata.
                string fullname = string.IsNullOrEmpty(schema) ? tableName : schema + "." + tableName;
                if (Default.dicStatement.Any(t => t.Value.vStatement_Name_Statement.ToLower() == fullname.ToLower()))
                {
                    return true;
                }

                if (Default.metadataObj.ContainsKey(dskey) &&
                    Default.metadataObj[dskey].tables.Any(t => t.Key.ToLower() == tableName.ToLower()))
                {
                    return true;
                }
            }

            string semNewSchemaName = DSToolkitBase.DSUnBracket(tableName, false);
            if
                (semNewSchemaName.StartsWith("dbo."))
            {
                //Caso a tabela exista no schema default (dbo), remover o schema e fazer a validação por nome somente
                semNewSchemaName = semNewSchemaName.Replace("dbo.", "");
            }

            bool DSMultiTenant = DSDataWarehouse.MultiTenant;
            string semSchemaDW = string.Empty;
            try
            {
                foreach (KeyValuePair<int, DSStatement> dsStatement in from i in Default.dicStatement
                                                                       select i)
                {
                    string SchemaDW;
                    try
                    {
                        if (stmId != "")
                        {
                            if (stmId != dsStatement.Key.ToString())
                            {
                                continue;
                            }
                        }

                        // This indexer throws for a missing data source key, which the inner catch
                        // turns into skipping that statement.
                        SchemaDW = Default.dicDataSource[dsStatement.Value.vStatement_DataSource_Key].vDataSource_Out_Schema.Trim();
                        // Outside multi-tenant mode the schema must equal the data source's output
                        // schema exactly, including case. The names are compared lowercased and
                        // without brackets.
                        if (!DSMultiTenant)
                        {
                            if (schema.Equals(SchemaDW) && Default.dicDataSource.ContainsKey(dsStatement.Value.vStatement_DataSource_Key) &&
                                (DSToolkitBase.DSLowerUnBracket(semNewSchemaName).Equals(DSToolkitBase.DSLowerUnBracket(dsStatement.Value.vStatement_Name_Statement))))
                            {
                                return true;
                            }
                        }

                        // In multi-tenant mode the compared name is the second dot-separated part
                        // of the statement name, or the whole name when there is no dot. For
                        // example, "dw.Orders" gives "Orders".
                        var schemaArray = dsStatement.Value.vStatement_Name_Statement.Split('.');
                        if (schemaArray.Length > 1)
                            semSchemaDW = schemaArray[1]; //EXISTING OUT DEFAULT
                        else
                            semSchemaDW = schemaArray[0];


                        if (DSMultiTenant &&
                            (DSToolkitBase.DSLowerUnBracket(semNewSchemaName).Equals(DSToolkitBase.DSLowerUnBracket(semSchemaDW))
                            && DSToolkitBase.DSLowerUnBracket(SchemaDW).Equals(DSToolkitBase.DSLowerUnBracket(schema))))
                        {
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

    
        /// <summary>
        /// True only when tvwSourceTables has a selected node at root level, meaning a data source
        /// rather than a table.
        /// </summary>
        private bool IfRootDsNodeSelected()
		{
            return tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Level == 0;
		}

        /// <summary>
        /// Same check as above, for tvwDWTables.
        /// </summary>
        private bool IfRootDwNodeSelected()
        {
            return tvwDWTables.SelectedNode != null && tvwDWTables.SelectedNode.Level == 0;
        }

    }
}
