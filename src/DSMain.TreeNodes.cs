/*
 * Builds the form's two tree views: data sources and their tables in tvwSourceTables, warehouse
 * sources in tvwDWTables, and column child nodes under statement nodes. A column node comes from
 * FillTreeViewFastWithColumns, which looks up the statement in Default.dicStatement by the node's
 * Name parsed as an int, picks an image index in the shared static DSDesign.Iconcode and passes it
 * to ReturnNodeType for the label. Root nodes get a LOADING_TEXT_NODE placeholder child, and
 * tables are added to a source root later from Default.metadataObj. The two root builders change
 * their trees inside Invoke, and most methods log failures through Default.DSUtilLog instead of
 * throwing.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using static EvveRo.DSDesign;

namespace EvveRo
{
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Web;
    using System.Web.Script.Serialization;
    using static System.Net.Mime.MediaTypeNames;
    using System.Management;
    using System.Net.Http;
    using System.Text.Json;

    public partial class DSMain : Form
    {
        /// <summary>
        /// Builds a column node for field, but attaches it under node only when field's name
        /// matches an entry of undefinedColumnQuery. The check compares names with line feeds
        /// removed, trimmed and passed through DSUnBracket, and applies the same steps to both
        /// sides. A matched name is then removed from the caller's list, so the list shrinks across
        /// successive calls.
        /// </summary>
        private static void FillTreeViewFastWithTableColumns(TreeNode node, DSC.Model.DsField field, List<string> undefinedColumnQuery)
        {
            try
            {
                TreeNode fieldNodeTemp = FillTreeViewFastWithColumns(node, field);
                if (undefinedColumnQuery.Any(f => DSToolkitBase.DSUnBracket(f.Replace("\n", "").Trim()) == DSToolkitBase.DSUnBracket(field.name.Replace("\n", "").Trim())))
                {
                    // node.Name must parse as an int key of dicStatement. Otherwise the exception
                    // is caught below and logged, and no node is added.
                    int id = int.Parse(node.Name);
                    Default.dicStatement[id].Work_CtrlColumnName.IndexOf(field.name);
                    node.Nodes.Add(fieldNodeTemp);
                    // List.Remove takes out only the first entry equal to this string. It returns
                    // false and changes nothing when no entry is equal.
                    undefinedColumnQuery.Remove(DSToolkitBase.DSUnBracket(field.name.Replace("\n", "").Trim()));
                }
            }
            catch (Exception ex)
            { Default.DSUtilLog("[DS ERROR: ERL 3338 ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_append); }
        }
        
        /// <summary>
        /// Returns a node for one column of the statement whose key is node.Name, or null after
        /// logging any exception. The image index starts at 2 and may be raised by the mapping in
        /// dicSourceTarget or by the statement's target column. It is kept in the static
        /// DSDesign.Iconcode, so each call resets it before choosing.
        /// </summary>
        private static TreeNode FillTreeViewFastWithColumns(TreeNode node, DsField field)
        {
            try
            {
                DSDesign.Iconcode = 2;
                // Name, type and isPk are changed below on the object returned by Clone, not
                // through the caller's field variable.
                field = (DsField)field.Clone();
                string fieldNameTemp = field.name.Replace("\n", "");
                // Key format for dicSourceTarget is statement id, underscore, column name with
                // line feeds removed. For example, statement 42 and field "CustId" give
                // "42_CustId". Unlike the match in FillTreeViewFastWithTableColumns, this name is
                // not trimmed or unbracketed.
                string colFullName = node.Name + "_" + fieldNameTemp;
                field.name = fieldNameTemp;

                var nIdStatement = int.Parse(node.Name);
                var statementObject = Default.dicStatement[nIdStatement];
                // Finds the statement column whose TargetColumnName equals the field name after
                // DSLowerUnBracket on both sides. It is null when none matches, and every later
                // branch that reads it checks for null first.
                var columnObj = statementObject.vStamentColumnsList.FirstOrDefault(f => EvveRo.RENBELIX.DSToolkitBase.DSLowerUnBracket(f.TargetColumnName) == EvveRo.RENBELIX.DSToolkitBase.DSLowerUnBracket(field.name));
                // Only a non-blank TargetType replaces the field's type. The displayed type is
                // what ReturnDwTypeAsVarchar50 derives from the column object.
                if (columnObj != null && !string.IsNullOrWhiteSpace(columnObj.TargetType))
                {
                    field.type = DSDesign.ReturnDwTypeAsVarchar50(columnObj);
                }

                // A mapping entry takes priority over the column-object checks below. Within it,
                // the order is: both key flags give 7, the warehouse key flag alone gives 8, and a
                // non-empty xpress gives 6. Otherwise the icon stays 2.
                if (DSDesign.dicSourceTarget.ContainsKey(colFullName))
                {

                    SourceTargetNew sourceTgt = DSDesign.dicSourceTarget[colFullName];

                    if (CheckIfStIsPk(sourceTgt))
                    {
                        DSDesign.Iconcode = 7;
                    }
                    else if (CheckIfStIsPkDW(sourceTgt))
                    {
                        DSDesign.Iconcode = 8;
                    }
                    else if (!string.IsNullOrEmpty(sourceTgt.xpress))
                    {
                        DSDesign.Iconcode = 6;
                    }   
                    // isPk on the clone is true only when both isPk and isPkDw hold.
                    // ReturnNodeType uses it to show a key column's varchar(max) as varchar(50).
                    field.isPk = CheckIfStIsPk(sourceTgt);                    
                }
                else if (field.isPkDw && columnObj != null && string.IsNullOrEmpty(columnObj.TransformSQL))
                {
                    DSDesign.Iconcode = 7;
                }
                else if (field.isPkDw && columnObj != null && !string.IsNullOrEmpty(columnObj.TransformSQL))
                {
                    DSDesign.Iconcode = 8;
                }
                else if (columnObj != null && !string.IsNullOrEmpty(columnObj.TransformSQL))
                {
                    DSDesign.Iconcode = 6;
                }
                
                return ReturnNodeType(field, DSDesign.Iconcode);
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 3339 ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_append);
            }

            return null;
        }

        /// <summary>
        /// Accepts "true" in any letter case or "1". Any other text gives false, and a null isPkDw
        /// throws from ToLower.
        /// </summary>
        private static bool CheckIfStIsPkDW(SourceTargetNew sourceTgt)
        {
            return (sourceTgt.isPkDw.ToLower() == "true" || sourceTgt.isPkDw.ToLower() == "1");
        }

        /// <summary>
        /// Both flags must hold. For example, isPk "1" with isPkDw "False" returns false, so
        /// FillTreeViewFastWithColumns moves on to CheckIfStIsPkDW and, if that also fails, checks
        /// xpress.
        /// </summary>
        private static bool CheckIfStIsPk(SourceTargetNew sourceTgt)
        {
            return (sourceTgt.isPk.ToLower() == "true" || sourceTgt.isPk.ToLower() == "1")
                && (sourceTgt.isPkDw.ToLower() == "true" || sourceTgt.isPkDw.ToLower() == "1");
        }

        /// <summary>
        /// Label is the DSUnBracket form of the name plus a type text. Name keeps field.name as
        /// given, and iconNumber is used for both the normal and the selected image. On an
        /// exception it returns the empty TreeNode created first, never null.
        /// </summary>
        public static TreeNode ReturnNodeType(DSC.Model.DsField field, int iconNumber)
        {
            TreeNode fldNode = new TreeNode();

            try
            {
                // Types for which GetTypeWithoutSize is true, or that contain "(max)", are shown
                // as the field's own type in lower case inside parentheses. All other types take
                // their text from DSToolkit.GetAdjustedTypeFromRootField, which is appended
                // without added parentheses.
                if (DSCMapping.GetTypeWithoutSize(field.type) || field.type.ToLower().Contains("(max)"))
                {
                    // Example: a key field typed "VARCHAR(MAX)" lowers to "varchar(max)" and is
                    // shown as "(varchar(50))". A non-key field keeps "(varchar(max))".
                    string typeText = field.isPk && field.type.ToLower() == "varchar(max)" ? "varchar(50)" : field.type.ToLower();
                    string t = string.Empty;
                    // A type text of "0" leaves t empty, so the label is just the name followed by
                    // a space.
                    if (typeText != "0")
                        t = "(" + typeText + ")";

                    fldNode = new TreeNode(DSToolkitBase.DSUnBracket(field.name) + " " + t, iconNumber, iconNumber) { Name = field.name };

                }
                else
                {
                    var dt = DSToolkit.GetAdjustedTypeFromRootField(field);
                    fldNode = new TreeNode(DSToolkitBase.DSUnBracket(field.name) + " " + dt, iconNumber, iconNumber) { Name = field.name };
                }
                return fldNode;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("[DS ERROR: ERL 3397 ] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_append);
            }
            return fldNode;
        }

        /// <summary>
        /// Adds one child per column parsed from the statement's query, sorted case-insensitively
        /// in the current culture by the DSUnBracket form of each name. Each child starts as
        /// "(Undefined)" with icon 2. The label and Name use the column text as returned, without
        /// unbracketing.
        /// </summary>
        private static void FillTreeViewFastWithFieldListFromQuery(TreeNode node)
        {
            foreach (var s in ExtractFieldsFromQuery(int.Parse(node.Name), true).OrderBy(s => DSToolkitBase.DSUnBracket(s), StringComparer.CurrentCultureIgnoreCase))
            {

                //fill one Field ONLY one statement/source table is not predefined (editing mode).
                string type = "(Undefined)";
                int icon = 2;
                // Same key format as dicSourceTarget keys, except DSUnBracket is applied to the
                // whole "id_column" string. This one key indexes both editedTypeColumns and
                // dicSourceTarget.
                var fullTempColName = DSToolkitBase.DSUnBracket(node.Name + "_" + s);

                // A non-empty edited type replaces "(Undefined)" in the label and switches the
                // icon to 6.
                if (editedTypeColumns.ContainsKey(fullTempColName) && !string.IsNullOrEmpty(editedTypeColumns[fullTempColName]))
                {
                    type = editedTypeColumns[fullTempColName];

                    icon = 6;
                }

                if (DSDesign.dicSourceTarget.ContainsKey(fullTempColName))
                {
                    // Only the exact text "1" counts here, and only isPk is read. This differs
                    // from CheckIfStIsPk, which also accepts "true" in any case and requires
                    // isPkDw. A key overrides the edited icon 6 with 7.
                    if (DSDesign.dicSourceTarget[fullTempColName].isPk == "1")
                    {
                        icon = 7;
                    }
                }

                TreeNode fieldNodeTemp = new TreeNode(s + " " + type, icon, icon) { Name = s };
                node.Nodes.Add(fieldNodeTemp);
            }
        }

        /// <summary>
        /// Returns the statement's Work_CtrlColumnName list itself, not a copy, so changes by the
        /// caller reach the statement. Any exception, such as a missing key or a failing
        /// BuildColumnList, is swallowed, and the method returns whatever list was assigned by
        /// then, usually the empty one.
        /// </summary>
        private static List<string> ExtractFieldsFromQuery(int SelectedStatementID, bool IsParse)
        {
            var listOfAllColumns = new List<string>();
            DSC.Model.DSStatement statement = null;
            try
            {
                statement = Default.dicStatement[SelectedStatementID];

                // The column list is rebuilt from DSDesign.tQueryProp, not from the statement's
                // stored SQL. This happens when that text differs from vStatement_SQLStatement or
                // when isnull_Work_CtrlColumnName reports the list as null.
                if (DSDesign.tQueryProp != statement.vStatement_SQLStatement || DSCMapping.isnull_Work_CtrlColumnName(statement))
                {
                    DSCMapping.BuildColumnList(DSDesign.tQueryProp, stmCurr: statement, IsParse);
                }
                // A single column of "*" or "" makes it fetch the statement again by key and call
                // BuildColumnList a second time with the same arguments.
                if (statement.Work_CtrlColumnName.Count() == 1)
                {
                    if (statement.Work_CtrlColumnName[0].Equals("*") || statement.Work_CtrlColumnName[0].Equals(""))
                    {
                        statement = Default.dicStatement[SelectedStatementID];
                        DSCMapping.BuildColumnList(DSDesign.tQueryProp, stmCurr: statement, IsParse); //display Star
                    }

                }
                listOfAllColumns = statement.Work_CtrlColumnName;
            }
            catch { }
            return listOfAllColumns;
        }        

        /// <summary>
        /// Sets the progress texts, mode and title read by the display before enabling
        /// tProcessExecutionNotification. Step and table-line texts are cleared, and the percent
        /// text is reset to three spaces.
        /// </summary>
        private void StartDisplayAsync(int GMode, string Title, String line)
        {

            RefreshUIDisplay.DSTskDispStep = String.Empty;
            RefreshUIDisplay.DSTskDispPerc = "   ";
            RefreshUIDisplay.DSTskEvTbLine = String.Empty;
            Default.DSTskbrLGMode = GMode;
            RefreshUIDisplay.DSTskTitleSup = Title;
            RefreshUIDisplay.DSTskEvCpLine = line;

            // Debug logging of the title happens only when DSLog.bDebug_on is set.
            if (global::ds.tools.lib.DSLog.bDebug_on) Default.DSDebugMode(RefreshUIDisplay.DSTskTitleSup);

            tProcessExecutionNotification.Enabled = true;

        }

        /// <summary>
        /// Makes cUpdatedate hold and select the trimmed, unbracketed sFilterColumns. The selection
        /// change happens between DisableCOptionSelectedIndexChangedRun and
        /// EnableCOptionSelectedIndexChangedRun, and a log line follows.
        /// </summary>
        private void UpdatedateSelected(int stmId, string sFilterColumns)
        {
            // The list is rebuilt when it is empty, when its first item is empty, or when it lacks
            // the name.
            if ((cUpdatedate.Items.Count == 0) || (String.IsNullOrEmpty(cUpdatedate.Items[0].ToString())) || ((cUpdatedate.Items.Count > 0) && (cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())) < 0)))
            {
                // An empty name skips the reload. The fallback below then adds an empty entry and
                // selects it.
                if (!String.IsNullOrEmpty(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())))
                {
                    if ((cUpdatedate.Items.Count > 0) || (cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())) == -1))
                        cUpdatedate.Items.Clear();

                    // Items are reloaded for stmId after the clear. The name itself is added only
                    // if the reload leaves the list empty.
                    LoadUpdatedate_SelectedIndex(stmId);

                    if (cUpdatedate.Items.Count == 0)
                        cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));

                }
            }
            DisableCOptionSelectedIndexChangedRun();
            cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
            // IndexOf returns -1 when the name is still absent, so the name is appended and
            // selected.
            if (cUpdatedate.SelectedIndex == -1)
            {
                cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
                cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
            }
            EnableCOptionSelectedIndexChangedRun();
            // stmId must be a key of dicStatement; a missing key throws here.
            Default.DSUtilLog("   " + Default.dicStatement[stmId].vStatement_Name_Statement + ", Load Control with (" + DSToolkitBase.DSUnBracket(sFilterColumns.Trim()) + ")", "_", DSConstantArea.ETLExecutableName, IconCode_append);
        }

        private void PrepareDefaultToAddTableInDw()
        {

            // Starts the progress display in mode 2 with a fixed title and line.
            StartDisplayAsync(2, "Refreshing Source Metadata", "         Reading information ");

        }

        /// <summary>
        /// True only for a selected level-0 node with no children. A root built with the
        /// LOADING_TEXT_NODE placeholder has one child, so it returns false until that child is
        /// removed.
        /// </summary>
        private bool ExpandRootDataSourceNode()
        {
            return tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Level == 0
                        && tvwSourceTables.SelectedNode.Nodes.Count == 0;
        }

        private bool IsToAddDataSourceTableInDW()
        {
            // Level 1 is a node one step below a root of tvwSourceTables.
            return tvwSourceTables.SelectedNode != null && tvwSourceTables.SelectedNode.Level == 1;
        }


        /// <summary>
        /// Adds missing table nodes under the tvwSourceTables root whose Name is dataSourceKey. A
        /// key absent from metadataObj changes nothing but the progress line. A root with that Name
        /// must exist, because Nodes[string] returns null and the calls on it would throw without a
        /// catch here.
        /// </summary>
        private void ExpandTablesNodesUsingMetadataObj(int dataSourceKey)
        {
            if (Default.metadataObj.Count > 0 && Default.metadataObj.ContainsKey(dataSourceKey))
            {
                GenericRoot reference = Default.metadataObj[dataSourceKey];
                
                // A present key with a null value triggers LoadMetadataObject for this one key,
                // and the dictionary is read again.
                if (reference == null)
                {
                    DSControlMetaData.LoadMetadataObject(true, "", new int[] { dataSourceKey });
                    reference = Default.metadataObj[dataSourceKey];
                }

                if (reference == null)
                {
                    Default.DSUtilLog("DS Error [ 1000," + DSToolkitBase.LineNumber(2803) + "] Cannot retrieve Datasource tables or datasource is empty!", "_", DSConstantArea.ETLExecutableName, IconCode_append, true, global::ds.tools.lib.DSLog.bDebug_on, false, true);
                    // This early return skips the final clear, so DSTskEvTbLine keeps its earlier
                    // text.
                    return;
                }
                var refTables = reference.tables.OrderBy(v => v.Value.showName);

                RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                foreach (var dt in refTables)
                {
                    // Each table name is appended to the progress line as it is processed, in
                    // showName order.
                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + dt.Value.showName;
                    var tableName = DSToolkitBase.DSUnBracket(dt.Value.showName);
                    // A leading "dbo." is removed before the duplicate check and for the node
                    // Name, so "dbo.Orders" and "Orders" count as the same node. Repeated calls
                    // skip tables already present.
                    if (!tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.ContainsKey(tableName.StartsWith("dbo.") ? tableName.Replace("dbo.", "") : tableName))
                    {
                        if (tableName.StartsWith("dbo."))
                        {
                            tableName = tableName.Replace("dbo.", "");
                        }
                        // Type "T" gets icon 1. Any other Type must parse as an int for
                        // GetStatementObjectType, or int.Parse throws.
                        int tblIcon = (dt.Value.Type == "T") ? 1 : GetStatementIcon(GetStatementObjectType(int.Parse(dt.Value.Type)));
                        // Text comes from the dictionary key, while Name and ToolTipText use the
                        // adjusted showName.
                        var tableNode = new TreeNode(dt.Key, tblIcon, tblIcon)
                        {
                            Name = tableName,
                            ToolTipText = tableName
                        };
                        tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Add(tableNode);
                    }
                }

                //Update Source Alias if exist
                if (tvwDWTables.Nodes.ContainsKey(dataSourceKey.ToString()))
                {
                    // The alias is copied to the tvwDWTables root only when a root with the same
                    // key exists and the alias is not empty.
                    if (!string.IsNullOrEmpty(reference.alias))
                        tvwDWTables.Nodes[dataSourceKey.ToString()].Text = reference.alias.Trim();
                }

            }

            RefreshUIDisplay.DSTskEvTbLine = string.Empty;
        }

        /// <summary>
        /// Adds root nodes for data sources not yet in tvwSourceTables, on the UI thread through
        /// Invoke. A dsKey of 0 or below means all sources, and a positive dsKey means only that
        /// one. The loop writes vDataSource_Out_Schema and, when it is empty, vDataSource_Alias
        /// back into Default.dicDataSource entries.
        /// </summary>
        private void AddDataSourceNodesUsingDicDatasource(int dsKey = 0)
        {
            this.Invoke((MethodInvoker)delegate 
            {
                try
                {
                    var nodeList = new List<TreeNode>();
                    TreeNode virtualDWNode = null;

                    // Sorting happens before the alias fallback below. A source with a null or
                    // empty alias therefore sorts ahead of named ones, though its node later shows
                    // the name.
                    var dicSorted = Default.dicDataSource.OrderBy(v => v.Value.vDataSource_Alias).ToList();
                    var currentNodes = new HashSet<string>(tvwSourceTables.Nodes.Cast<TreeNode>().Select(n => n.Name));
                    
                    foreach (var item in dicSorted)
                    {
                        var key = item.Key;

                        if (dsKey > 0 && item.Key != dsKey) continue;

                        // Keys already shown and negative keys are skipped; key 0 is accepted.
                        if (!currentNodes.Contains(key.ToString()) && key >= 0)
                        {


                            item.Value.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(item.Value.vDataSource_Schema) ? item.Value.vDataSource_Schema.Trim() : "");
                            if (string.IsNullOrEmpty(item.Value.vDataSource_Alias) && !string.IsNullOrEmpty(item.Value.vDataSource_Name))
                            {
                                item.Value.vDataSource_Alias = item.Value.vDataSource_Name;
                            }

                            // A warehouse source gets IconCode_DSDW, and other sources get their
                            // type's icon. Busy status overrides both with the refresh icon.
                            DataSourceIconcode = item.Value.vDataSource_isDW ?
                                                                IconCode_DSDW :
                                                                ChooseDataSourceIconCode(item.Value.vDataSource_TypeID);

                            if (item.Value.vDataSource_Status == DataSourceStatus.Busy) DataSourceIconcode = IconCode_Refresh;

                            int paramToolTip = 0;
                            var toolTip = string.IsNullOrEmpty(item.Value.vDataSource_ToolTip) ?
                                          DSToolkit.GetDsCard(item.Value, paramToolTip) :
                                          item.Value.vDataSource_ToolTip;

                            try
                            {
                                TreeNode rootNode = new TreeNode(item.Value.vDataSource_Alias, DataSourceIconcode, DataSourceIconcode)
                                {
                                    Name = key.ToString(),
                                    ToolTipText = toolTip
                                };
                                // The placeholder child gives the root an expand arrow before any
                                // tables are loaded.
                                rootNode.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });

                                // Key 1 is held back and added after all other roots.
                                if (key == 1)
                                    virtualDWNode = rootNode;
                                else
                                    nodeList.Add(rootNode);
                            }
                            catch
                            {
                                // Any exception while creating the node is logged with the alias
                                // message, and that source is skipped.
                                Default.DSUtilLog("DS Error [ 1078," + DSToolkitBase.LineNumber(2889) + "] An unexpected behavior happened! Datasource Alias is null!", "_", DSConstantArea.ETLExecutableName, IconCode_append);
                            }
                            
                            // With a positive dsKey, the loop stops once that source is handled.
                            if (dsKey > 0 && item.Key == dsKey)
                                break;
                        }
                    }

                    // Both paths add the nodes in alias order.
                    if (nodeList.Count == 1)
                    {
                        tvwSourceTables.Nodes.Add(nodeList[0]);
                    }
                    else if (nodeList.Count > 1)
                    {
                        tvwSourceTables.Nodes.AddRange(nodeList.ToArray());
                    }

                    //DS VirtualDW ALWAYS AT THE END
                    if (virtualDWNode != null)
                        tvwSourceTables.Nodes.Add(virtualDWNode);
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog(" [DS Error 10100 " + DSToolkitBase.LineNumber(2905) + "] An unexpected behavior happened!"
                                       , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_append,true);
                }
            });

        }

        /// <summary>
        /// Maps a source type id to an image index for tvwSourceTables. MSSQL, EXCEL, EXCEL_ONLINE
        /// and CLICKUP use literal indexes, and Extract_API and any unlisted id get
        /// IconCode_Undefined.
        /// </summary>
        public int ChooseDataSourceIconCode(int vDataSource_TypeID)
        {
            switch (vDataSource_TypeID)
            {
                case ((int)DataSource_Type.MSSQL):
                    return 0;
                case ((int)DataSource_Type.ODBC):
                    return IconCode_Odbc;
                case ((int)DataSource_Type.ODATA):
                    return IconCode_Odata;
                case ((int)DataSource_Type.EXCEL):
                    return 16;
                case ((int)DataSource_Type.EXCEL_ONLINE):
                    return 59;
                case ((int)DataSource_Type.CSV):
                    return IconCode_CSV;
                case ((int)DataSource_Type.ACCESS):
                    return IconCode_Access;
                case ((int)DataSource_Type.POSTGRES):
                    return IconCode_Postg;
                case ((int)DataSource_Type.GSHEET):
                    return IconCode_GooSht;
                case ((int)DataSource_Type.MYSQL):
                    return IconCode_MySql;
                case ((int)DataSource_Type.ORACLE):
                    return IconCode_Ora;
                case ((int)DataSource_Type.CLICKUP):
                    return 49;
                case ((int)DataSource_Type.MARIADB):
                    return IconCode_MariaDB;
                case ((int)DataSource_Type.SQLITE):
                    return IconCode_SQLite;
                case ((int)DataSource_Type.Extract_API):
                    return IconCode_Undefined;
                default:
                    return IconCode_Undefined;
            }
        }
        
        /// <summary>
        /// Picks a statement's image index, checking conditions in this order. Object type 7 in
        /// source 1 gives the view icon even when frozen. Object type 10 in source -1 gives the
        /// script icon or its frozen form. Any other frozen statement (Work_Ctrl_isFreeze exactly
        /// 1) gives IconCode_tablefreeze.
        /// </summary>
        private static int ChooseDWIconTableCode(DSC.Model.DSStatement statement, bool isEdited = false)
        {
            bool istblFrozen = statement.Work_Ctrl_isFreeze == 1;
            if (statement.vStatement_ObjectType == 7 && statement.vStatement_DataSource_Key == 1)
            {
                return Iconcode_DS_View;
            } else if (statement.vStatement_ObjectType == 10 && statement.vStatement_DataSource_Key == -1)
            {
                return (istblFrozen) ? IconCode_TsqlFreeze : IconCode_TSQLScript;
            }
            else if (istblFrozen)
            {
                return IconCode_tablefreeze;
            }
            // vStatement_LoadType must parse as an int, or this throws to the caller. Example:
            // load type "3" with isEdited true gives IconCode_upsertEdit; with isEdited false it
            // gives IconCode_upsert.
            int dwType = int.Parse(statement.vStatement_LoadType);
            if (isEdited)
            {
                return dwType switch
                {
                    2 => IconCode_replaceEdit,
                    3 => IconCode_upsertEdit,
                    4 => IconCode_appendEdit,
                    _ => IconCode_allEdit,
                };
            }
            // Unlisted load types fall back to image 1 when not edited.
            return dwType switch
            {
                2 => IconCode_replace,
                3 => IconCode_upsert,
                4 => IconCode_append,
                _ => 1,
            };
        }

        /// <summary>
        /// Same type-to-icon mapping for tvwDWTables with its own indexes. It has an OBJECT case
        /// and no Extract_API case, so Extract_API falls to IconCode_Undefined.
        /// </summary>
        private int ChooseDSDWIconCode(int vDataSource_TypeID)
        {
            switch (vDataSource_TypeID)
            {
                case ((int)DataSource_Type.MSSQL):
                    return IconCode_MsSSvs;
                case ((int)DataSource_Type.ODBC):
                    return IconCode_OdbCs;
                case ((int)DataSource_Type.ODATA):
                    return IconCode_OdatAs;
                case ((int)DataSource_Type.EXCEL):
                    return IconCode_XLSs;
                case ((int)DataSource_Type.EXCEL_ONLINE):
                    return 59;
                case ((int)DataSource_Type.CSV):
                    return IconCode_CSVs;
                case ((int)DataSource_Type.ACCESS):
                    return 30;
                case ((int)DataSource_Type.POSTGRES):
                    return IconCode_PostGs;
                case ((int)DataSource_Type.GSHEET):
                    return IconCode_GooShTs;
                case ((int)DataSource_Type.MYSQL):
                    return IconCode_MySqLs;
                case ((int)DataSource_Type.ORACLE):
                    return IconCode_OrAs;
                case ((int)DataSource_Type.CLICKUP):
                    return 49;
                case ((int)DataSource_Type.MARIADB):
                    return IconCode_MariaDBs;
                case ((int)DataSource_Type.SQLITE):
                    return IconCode_SQLites;
                case ((int)DataSource_Type.OBJECT):
                    return IconCode_Objects;
                default:
                    return IconCode_Undefined;
            }
        }

        /// <summary>
        /// Clears and rebuilds tvwDWTables on the UI thread. Sorted source roots come first, then
        /// the data-catalog root, then the SQL-scripts root. Each root gets a placeholder child,
        /// and the form is set to EditMode.All and redrawn.
        /// </summary>
        private void AddAllDwNodes()
        {
            this.Invoke((MethodInvoker)delegate
            {
                try
                {
                    tvwDWTables.Nodes.Clear();
                    var toolTip = string.Empty;

                    var nodeList = new List<TreeNode>();
                    TreeNode dwSourceNode = null;
                    TreeNode virtualSQLScripts = null;
                    TreeNode virtualDataCatalog = null;

                    // Sources that own at least one statement get a node, and the warehouse's own
                    // source (key 1, the data catalog) always; sources missing from dicDataSource
                    // are skipped.
                    var distinctDs = Default.dicStatement.Values.Select(p => p.vStatement_DataSource_Key).Append(1).Distinct().ToList();
                    foreach (int dsKey in distinctDs)
                    {
                        if (!Default.dicDataSource.ContainsKey(dsKey)) continue;

                        var item = Default.dicDataSource[dsKey];
                        DataSourceIconcode = ChooseDSDWIconCode(item.vDataSource_TypeID);
                        
                        // Only the first source with TypeID -1 becomes the scripts root, always
                        // named "-1". A later one falls through and gets a regular node.
                        if (virtualSQLScripts == null && item.vDataSource_TypeID == -1)
                        {
                            virtualSQLScripts = new TreeNode(item.vDataSource_Name, IconCode_Objects, IconCode_Objects)
                            {
                                Name = "-1",
                                ToolTipText = "SQL Scripts:"
                            };
                            virtualSQLScripts.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });
                            continue;
                        } 
                        else if (virtualDataCatalog == null && item.vDataSource_Key == 1)
                        {
                            virtualDataCatalog = new TreeNode(item.vDataSource_Name, IconCode_DSDW, IconCode_DSDW)
                            {
                                Name = item.vDataSource_Key.ToString(),
                                ToolTipText = DSConstantArea.EnvrmDSDWNam
                            };
                            virtualDataCatalog.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });
                            continue;
                        }

                        // The statement count for this source goes into the tooltip card.
                        var countStatements = Default.dicStatement.Count(d => d.Value.vStatement_DataSource_Key == dsKey);
                        toolTip = DSToolkit.GetDsDwCard(item, countStatements);

                        string schemaName = DSDataWarehouse.DSWhatIsMySchemaName(Default.dicDataSource[dsKey].vDataSource_Out_Schema);
                        // Stripping "dbo." changes the alias stored in dicDataSource, not just the
                        // label.
                        if (item.vDataSource_Alias.StartsWith("dbo."))
                        {
                            item.vDataSource_Alias = item.vDataSource_Alias.Replace("dbo.", "");
                        }

                        // Multi-tenant mode shows the alias alone; otherwise the label is "alias -
                        // schema".
                        if (DSDataWarehouse.MultiTenant)
                        {

                            dwSourceNode =  new TreeNode(item.vDataSource_Alias,
                                                                 DataSourceIconcode, DataSourceIconcode)
                            {
                                Name = item.vDataSource_Key.ToString(),
                                ToolTipText = toolTip
                            };

                        }
                        else
                        {
                            dwSourceNode = new TreeNode(item.vDataSource_Alias + " - " + schemaName,
                                                                 DataSourceIconcode, DataSourceIconcode)
                            {
                                Name = item.vDataSource_Key.ToString(),
                                ToolTipText = toolTip
                            };

                        }
                        dwSourceNode.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1) { Name = LOADING_TEXT_NODE });

                        nodeList.Add(dwSourceNode);

                    }
                    if (nodeList.Count > 0)
                    {
                        // Roots are ordered by Text with string.CompareTo, which compares using
                        // the current culture.
                        nodeList.Sort((a, b) => a.Text.CompareTo(b.Text));
                        tvwDWTables.Nodes.AddRange(nodeList.ToArray());
                        nodeList.Clear();

                    }

                    //DS Data Catalog 
                    if (virtualDataCatalog != null)
                        tvwDWTables.Nodes.Add(virtualDataCatalog);

                    //SQLScripts always last
                    if (virtualSQLScripts != null)
                        tvwDWTables.Nodes.Add(virtualSQLScripts);

                    Editmode = (int)EditMode.All;
                    Edit_display();

                }
                catch (Exception ex)
                {
                    // Any exception, including one from Edit_display, ends here. A failure in the
                    // loop leaves the tree empty after the earlier Clear, and Editmode is not set.
                    Default.DSUtilLog(string.Format("DS Error [ 2077," + DSToolkitBase.LineNumber(3176) + "] An unexpected behavior happened! Contact support@vendor.example for assistance.")
                    , Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, global::ds.tools.lib.DSLog.bDebug_on, false, true);
                }
            });
        }
    }
}
