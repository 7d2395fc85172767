/*
 * Lets the main form build and keep its data source and warehouse tree views. Data source root
 * nodes come from Default.dicDataSource, and table nodes come from Default.metadataObj. Column
 * nodes come from statement column lists, with icons that show primary-key and transformation
 * state taken from DSDesign.dicSourceTarget or the statement's own columns. It also picks icon
 * codes by data source type and load type, and moves the source tree selection to the table behind
 * a chosen warehouse node. It prepares a data source for a change of origin by clearing its
 * connection fields and opening the dialog for the new type. RefreshUIDisplay's static fields
 * carry progress text to the notification display, which StartDisplayAsync resets before it starts
 * the timer.
 */
using CsvHelper;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Microsoft.ApplicationInsights;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Timers;
using System.Web;
using System.Web.Security;
using System.Windows.Forms;


namespace EvveRo
{
    public partial class DSMain : Form
    {

        #region Mehtods

        private void ProcessExecutionNotificationDisplay()
        {

            // Any exception here is logged with code 7782 and not rethrown. Debug mode writes a
            // debug line, and then command-line runs go to the local log, while other runs go to
            // the product log.
            try
            {
                // evoid show  an empty form
                if (!this.Visible)
                {
                    return;
                }

                // Counts carriage returns in the accumulated event text, so each line ended with
                // '\r' adds one.
                int linhascont = DSToolkitBase.DSCharOccur(RefreshUIDisplay.DSTskEvTbLine, '\r');


                // The backward walk only runs when the text holds the line-skip marker and has
                // more than 30 lines.
                if (RefreshUIDisplay.DSTskEvTbLine.Contains(DSConstantArea.gAppCstLineSkip)
                    && linhascont > 30)
                {
                    int st = 0;
                    int next = 0;

                    // Starts at the last character and searches backwards for the marker. Each hit
                    // counts one entry and moves the start four characters before that hit. The
                    // walk ends when no marker is left, when the start falls below zero, or when
                    // the count passes IconCode_OdatAs.
                    st = RefreshUIDisplay.DSTskEvTbLine.Length - 1;
                    linhascont = 0;
                    while (st > -1 && next > -1)
                    {
                        next = RefreshUIDisplay.DSTskEvTbLine.LastIndexOf(DSConstantArea.gAppCstLineSkip, st);
                        if (next > -1)
                        {
                            st = next - 4;
                            linhascont++;
                        }
                        if (linhascont > IconCode_OdatAs || next == -1)
                        {
                            break;
                        }
                    }
                }

                if (!this.Visible)
                {
                    this.Visible = true;
                }


            }
            catch (Exception ex)
            {
                if (DSLog.bDebug_on)
                {
                    Default.DSDebugMode("[DS ERROR: 7782] - " + ex.Message);
                }
                if (DSConstantArea.ComandLineAtive)
                {

                    Default.DSlogNow("[DS ERROR: 7782] - " + ex.Message, DSLog.bWriteLocalTXT);
                }
                else
                {
                    Default.DSUtilLog("[DS ERROR: 7782] - " + ex.Message, "", Default.gAppCnstETLProdNam, 1, false, DSLog.bDebug_on, false, true);
                }
            }
        }


        /// <summary>
        /// Handles a selection in the warehouse tree. A level 1 node is a statement whose Name is
        /// its statement id, and a deeper node takes the id from its parent. The data source node
        /// is the statement's parent, and its Name is looked up among the source tree's root nodes
        /// only. Example: schema "sales" and table "Orders" look for a child named "sales.Orders".
        /// Schema "dbo" also accepts a child named just "Orders", because
        /// ExpandTablesNodesUsingMetadataObj strips the "dbo." prefix from table node names. When
        /// no match is found, or the data source has no children, the data source node itself is
        /// selected.
        /// </summary>
        private void FindOriginalTableAndSchemaName(System.Windows.Forms.TreeViewEventArgs e)
        {
            int stId = int.Parse(e.Node.Level == 1 ? e.Node.Name : e.Node.Parent.Name);
            string dwTableName = Default.dicStatement[stId].vStatement_DsTableName;
            string dwSchemaName = Default.dicStatement[stId].vStatement_DsSchemaName;
            string originalTableName = string.IsNullOrEmpty(dwSchemaName) ? dwTableName : dwSchemaName + "." + dwTableName;

            string dsNodeName = e.Node.Level == 1 ? e.Node.Parent.Name : e.Node.Parent.Parent.Name;
            TreeNode dsNode = tvwSourceTables.Nodes.Find(dsNodeName, false)[0];

            if (dsNode.Nodes.Count > 0)
            {
                bool isFindOriginalTableSuccess = false;
                try
                {
                    if (dsNode.Nodes.ContainsKey(originalTableName))
                    {
                        tvwSourceTables.SelectedNode = dsNode.Nodes[originalTableName];
                        isFindOriginalTableSuccess = true;
                    }
                    else if (DSToolkitBase.DSLowerUnBracket(dwSchemaName) == "dbo"
                        && dsNode.Nodes.ContainsKey(dwTableName))
                    {
                        tvwSourceTables.SelectedNode = dsNode.Nodes[dwTableName];
                        isFindOriginalTableSuccess = true;
                    }
                }
                catch (Exception)
                {
                    isFindOriginalTableSuccess = false;
                }

                if (!isFindOriginalTableSuccess)
                {
                    tvwSourceTables.SelectedNode = dsNode;
                }
            }
            else
            {
                tvwSourceTables.SelectedNode = dsNode;
            }
        }

        /// <summary>
        /// Sets the five toolbar button states from the node level. A level 1 node turns on only
        /// the fifth flag. The root node named "1" turns on the second and fourth. Any other root
        /// node turns on the first four. Nodes at other levels leave the buttons as they are.
        /// </summary>
        private void RefreshToolButtonsAndCurrDS(TreeNode dsNode)
        {

            if (dsNode.Level == 1)
            {
                SetDSButtonsState(false, false, false, false, true);
            }
            else if (dsNode.Level == 0)
            {
                if (int.Parse(dsNode.Name) == 1)
                {
                    SetDSButtonsState(false, true, false, true, false);
                }
                else
                {
                    SetDSButtonsState(true, true, true, true, false);
                }
            }
        }



        /// <summary>
        /// Adds a column node to a statement node only when the column is among
        /// undefinedColumnQuery. Names are compared after removing line feeds, trimming and
        /// unbracketing both sides. After a match, the unbracketed name is removed from that list,
        /// so a later field with the same cleaned name finds no exact entry to remove. Errors are
        /// logged with code 3338 and no node is added.
        /// </summary>
        private static void FillTreeViewFastWithTableColumns(TreeNode node, DsField field, List<string> undefinedColumnQuery)
        {
            try
            {
                TreeNode fieldNode = FillTreeViewFastWithColumns(node, field);

                // if table in select statment is diferent from table that provide those columns
                bool foundColumnQuery = undefinedColumnQuery.Any(f => DSToolkitBase.DSUnBracket(f.Replace("\n", "").Trim()) == DSToolkitBase.DSUnBracket(field.name.Replace("\n", "").Trim()));
                if (foundColumnQuery)
                {
                    var intNode = int.Parse(node.Name);
                    _ = Default.dicStatement[intNode].Work_CtrlColumnName.IndexOf(field.name);
                    node.Nodes.Add(fieldNode);
                    _ = undefinedColumnQuery.Remove(DSToolkitBase.DSUnBracket(field.name.Replace("\n", "").Trim()));
                }
            }
            catch (Exception erp)
            {
                Default.DSUtilLog("[DS ERROR: ERL 3338 ] - " + erp.Message, Default.GetExceptionInformation(erp).ToString(), Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// Builds, but does not attach, the tree node for one column of the statement whose id is
        /// node.Name. Icon code 2 is the plain default. A design entry keyed "statementId_column"
        /// (for example "12_CustomerId") takes priority. With that entry, a primary key without an
        /// expression gets 7, a primary key with an expression gets 8, and an expression alone gets
        /// 6. Without a design entry, the statement column whose target name matches
        /// case-insensitively and unbracketed decides in the same way, using field.isPkDw and
        /// TransformSQL. The icon is kept in the shared DSDesign.Iconcode. Returns null after a
        /// logged error with code 3339.
        /// </summary>
        private static TreeNode FillTreeViewFastWithColumns(TreeNode node, DsField field)
        {
            try
            {
                DSDesign.Iconcode = 2;

                // Remove whitespace and line break
                string fieldName = field.name.Trim().Replace("\n", "");
                string key = node.Name + "_" + fieldName;
                // Writes the cleaned name back into the caller's field object. Later comparisons
                // and the node Name therefore use it without line feeds or outer spaces.
                field.name = fieldName;
                DSStatementColumns dsStCol = Default.dicStatement[int.Parse(node.Name)].vStamentColumnsList.FirstOrDefault(f => DSToolkitBase.DSLowerUnBracket(f.TargetColumnName) == DSToolkitBase.DSLowerUnBracket(field.name));

                // Check design changed
                if (DSDesign.dicSourceTarget.ContainsKey(key))
                {
                    SourceTargetNew sourceTgt = DSDesign.dicSourceTarget[key];

                    // is pk and without transformation
                    if (CheckIfStIsPk(sourceTgt) && string.IsNullOrEmpty(sourceTgt.xpress))
                    {
                        DSDesign.Iconcode = 7;
                    }
                    // is Pk and with transformation
                    else if (CheckIfStIsPk(sourceTgt) && !string.IsNullOrEmpty(sourceTgt.xpress))
                    {
                        DSDesign.Iconcode = 8;
                    }
                    // is not Pk and have transformation
                    else if (!string.IsNullOrEmpty(sourceTgt.xpress))
                    {
                        DSDesign.Iconcode = 6;
                    }

                    // Only a design entry updates field.isPk and the type. A blank design type
                    // keeps the field's own type. ReturnNodeType reads isPk to decide the
                    // varchar(max) display.
                    field.isPk = CheckIfStIsPk(sourceTgt);
                    field.type = sourceTgt.columnType.Trim() != "" ? sourceTgt.columnType : field.type;
                }
                // is Pk and without transformation
                else if (field.isPkDw && dsStCol != null && string.IsNullOrEmpty(dsStCol.TransformSQL))
                {
                    DSDesign.Iconcode = 7;
                }
                // is Pk and with transformation
                else if (field.isPkDw && dsStCol != null && !string.IsNullOrEmpty(dsStCol.TransformSQL))
                {
                    DSDesign.Iconcode = 8;
                }
                // is not Pk and have transformation
                else if (dsStCol != null && !string.IsNullOrEmpty(dsStCol.TransformSQL))
                {
                    DSDesign.Iconcode = 6;
                }
                // Get nodetType considering the Iconcode parameter
                return ReturnNodeType(field, DSDesign.Iconcode);
            }
            catch (Exception erp)
            {
                Default.DSUtilLog("[DS ERROR: ERL 3339 ] - " + erp.Message, Default.GetExceptionInformation(erp).ToString(), Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
            }

            return null;
        }

        /// <summary>
        /// Treats the stored flag as a primary key when it reads "true" or "1", in any letter case.
        /// </summary>
        private static bool CheckIfStIsPk(SourceTargetNew sourceTgt)
        {
            return sourceTgt.isPkDw.ToLower() == "true" || sourceTgt.isPkDw.ToLower() == "1";
        }

        /// <summary>
        /// Formats a column node whose text is unbracketed and whose Name is the field name as
        /// given. For basic types, or any type containing "(max)", the lowercased type is shown in
        /// parentheses. A primary key typed exactly varchar(max) is shown as varchar(50), so "[Id]"
        /// with type VARCHAR(MAX) and isPk becomes "Id (varchar(50))". Other types use
        /// DSToolkit.GetAdjustedTypeFromRootField and are appended after a space. On error the
        /// empty node created first is returned, not null.
        /// </summary>
        public static TreeNode ReturnNodeType(DsField field, int iconNumber)
        {
            TreeNode newNode = new TreeNode();

            try
            {
                // It is a basic type
                if (DSCMapping.GetTypeWithoutSize(field.type) || field.type.ToLower().Contains("(max)"))
                {
                    string type = field.isPk
                                    && field.type.ToLower() == "varchar(max)"
                                ? "varchar(50)"
                                : field.type.ToLower();

                    newNode = new TreeNode(DSToolkitBase.DSUnBracket(field.name) + " (" + type + ")", iconNumber, iconNumber)
                    {
                        Name = field.name,
                    };
                }
                // It is specific type
                else
                {
                    string type = DSToolkit.GetAdjustedTypeFromRootField(field);

                    newNode = new TreeNode(DSToolkitBase.DSUnBracket(field.name) + " " + type, iconNumber, iconNumber)
                    {
                        Name = field.name,
                    };
                }
            }
            catch (Exception erp)
            {
                Default.DSUtilLog("[DS ERROR: ERL 3397 ] - " + erp.Message, Default.GetExceptionInformation(erp).ToString(), Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
            }
            return newNode;
        }

        /// <summary>
        /// Adds one node per column name parsed from the statement's query. Each node shows
        /// "(Undefined)" with icon 2 unless editedTypeColumns holds a non-empty type for the
        /// unbracketed "statementId_column" key; in that case the node shows that type with icon 6.
        /// A design entry whose isPk is exactly "1" switches the icon to 7 but keeps the text.
        /// Unlike CheckIfStIsPk, "true" does not count here.
        /// </summary>
        private static void FillTreeViewFastWithFieldListFromQuery(TreeNode node)
        {

            List<string> listStr = ExtractFieldsFromQuery(int.Parse(node.Name), true);

            foreach (string row in listStr)
            {
                string type = "(Undefined)";
                int iconCode = 2;
                string key = DSToolkitBase.DSUnBracket(node.Name + "_" + row);
                if (editedTypeColumns.ContainsKey(key) && !string.IsNullOrEmpty(editedTypeColumns[key]))
                {
                    type = editedTypeColumns[key];
                    iconCode = 6;
                }
                if (DSDesign.dicSourceTarget.ContainsKey(key) && DSDesign.dicSourceTarget[key].isPk == "1")
                {
                    iconCode = 7;
                }
                TreeNode queryNode = new TreeNode(row + " " + type, iconCode, iconCode)
                {
                    Name = row,
                };
                node.Nodes.Add(queryNode);
            }
        }

        /// <summary>
        /// Returns the statement's column name list. An unknown id leaves tStatement null, and the
        /// NullReferenceException that follows is swallowed, so the result is an empty list. The
        /// list is the statement's own List object, so changes made by a caller show up in the
        /// statement.
        /// </summary>
        private static List<string> ExtractFieldsFromQuery(int SelectedStatementID, bool IsParse)
        {
            List<string> listStr = new List<string>();

            DSStatement tStatement = null;
            try
            {
                tStatement = Default.dicStatement[SelectedStatementID];
            }
            catch { }
            try
            {
                // Rebuilds the column list from DSDesign.tQueryProp when that query text differs
                // from the statement's stored SQL, when the list is empty, or when its first entry
                // is empty.
                if (DSDesign.tQueryProp != tStatement.vStatement_SQLStatement
                    || tStatement.Work_CtrlColumnName.Count == 0
                    || string.IsNullOrEmpty(tStatement.Work_CtrlColumnName[0]))
                {
                    DSCMapping.BuildColumnList(DSDesign.tQueryProp, tStatement, IsParse);
                }

                // A single "*" or empty entry means the columns could not be resolved yet. The
                // statement is fetched again and the list rebuilt once more before it is returned.
                if (tStatement.Work_CtrlColumnName.Count() == 1)
                {
                    if (tStatement.Work_CtrlColumnName[0].Equals("*") ||
                        tStatement.Work_CtrlColumnName[0].Equals("")
                        )
                    {
                        tStatement = Default.dicStatement[SelectedStatementID];
                        DSCMapping.BuildColumnList(DSDesign.tQueryProp, tStatement, IsParse);

                    }
                }
                listStr = tStatement.Work_CtrlColumnName;
            }
            catch { }

            return listStr;
        }

        /// <summary>
        /// Resets the step text, the percentage (three spaces) and the event lines, then sets the
        /// mode, title and caption line. The timer is enabled last, so its first tick sees the new
        /// title and empty lines instead of text left from an earlier run.
        /// </summary>
        private void StartDisplayAsync(int GMode, string Title, string line)
        {
            RefreshUIDisplay.DSTskDispStep = string.Empty;
            RefreshUIDisplay.DSTskDispPerc = "   ";
            RefreshUIDisplay.DSTskEvTbLine = string.Empty;

            Default.DSTskbrLGMode = GMode;
            RefreshUIDisplay.DSTskTitleSup = Title;
            RefreshUIDisplay.DSTskEvCpLine = line;
            if (DSLog.bDebug_on) Default.DSDebugMode(RefreshUIDisplay.DSTskTitleSup);

            tProcessExecutionNotification.Enabled = true;
        }

        //Load Control Parameters
        private void UpdatedateSelected(int iTM2UI, string sFilterColumns)
        {

            // The cleaned filter value is sFilterColumns trimmed and unbracketed. The combo box is
            // rebuilt when it is empty, when its first item is empty, or when the cleaned filter
            // is not among its items.
            if (cUpdatedate.Items.Count == 0
                || string.IsNullOrEmpty(cUpdatedate.Items[0].ToString())
                || (cUpdatedate.Items.Count > 0 && cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())) < 0))
            {
                // An empty cleaned filter skips the rebuild. In that case the items are kept and
                // only the selection below runs.
                if (!string.IsNullOrEmpty(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())))
                {
                    if (cUpdatedate.Items.Count > 0 || cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim())) == -1)
                    {
                        cUpdatedate.Items.Clear();
                    }
                    // Reloads candidate columns for this statement after clearing. If the reload
                    // adds nothing, the filter itself becomes the only item.
                    LoadUpdatedate_SelectedIndex(iTM2UI);
                    if (cUpdatedate.Items.Count == 0)
                    {
                        _ = cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
                    }
                }
            }

            DisableCOptionSelectedIndexChangedRun();
            // Selection happens while the selected-index handler is turned off. A value still
            // missing is appended and then selected, so the combo always ends on the filter value,
            // even when that value is empty.
            cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
            if (cUpdatedate.SelectedIndex == -1)
            {
                _ = cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
                cUpdatedate.SelectedIndex = cUpdatedate.Items.IndexOf(DSToolkitBase.DSUnBracket(sFilterColumns.Trim()));
            }
            EnableCOptionSelectedIndexChangedRun();

            Default.DSUtilLog("   " + Default.dicStatement[iTM2UI].vStatement_Name_Statement + ", Load Control with (" + DSToolkitBase.DSUnBracket(sFilterColumns.Trim()) + ")", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
        }

        /// <summary>
        /// Starts the notification display in mode 2 before source metadata is read for adding a
        /// table.
        /// </summary>
        private void PrepareDefaultToAddTableInDw()
        {
            StartDisplayAsync(2, "Refreshing Source Metadata", "         Reading information ");
        }

        /// <summary>
        /// True only when a root data source node is selected and it has no children. A node that
        /// got the loading placeholder in AddDataSourceNodesUsingDicDatasource has one child, so it
        /// returns false.
        /// </summary>
        private bool ExpandRootDataSourceNode()
        {
            return tvwSourceTables.SelectedNode != null
                        && tvwSourceTables.SelectedNode.Level == 0
                        && (tvwSourceTables.SelectedNode.Nodes.Count == 0);
        }

        private bool IsToAddDataSourceInDW()
        {
            return tvwSourceTables.SelectedNode != null
                && tvwSourceTables.SelectedNode.Level == 1;
        }

        /// <summary>
        /// Does nothing unless metadataObj holds this key. A key stored with a null value triggers
        /// a metadata reload for that single data source, and the value is read again. If it is
        /// still null, the method logs error 1000 and returns before clearing the event text.
        /// </summary>
        private void ExpandTablesNodesUsingMetadataObj(int dataSourceKey)
        {
            if (Default.metadataObj.Count > 0 && Default.metadataObj.ContainsKey(dataSourceKey))
            {
                GenericRoot actDatasource = Default.metadataObj[dataSourceKey];

                if (actDatasource == null)
                {
                    DSControlMetaData.LoadMetadataObject(true, "", new int[] { dataSourceKey });
                    actDatasource = Default.metadataObj[dataSourceKey];
                }

                if (actDatasource == null)
                {
                    Default.DSUtilLog("DS Error [ 1000," + DSToolkitBase.LineNumber(2737) + "] Cannot retrieve Datasource tables or datasource is empty!", "_", Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false, true);
                    return;
                }
                else
                {

                    // Tables are added in order of their shown names. Each name is also appended
                    // to the event text after the line-skip marker, which is the text
                    // ProcessExecutionNotificationDisplay counts backwards.
                    var orderTableNames = actDatasource.tables.OrderBy(v => v.Value.showName).ToList();
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    foreach (var tableItem in orderTableNames)
                    {


                        RefreshUIDisplay.DSTskEvTbLine += DSConstantArea.gAppCstLineSkip + " " + tableItem.Value.showName;

                        string nodeName = DSToolkitBase.DSUnBracket(tableItem.Value.showName);
                        // The duplicate check uses the unbracketed name before any "dbo." prefix
                        // is removed. The node is then named and shown without that prefix.
                        if (!tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.ContainsKey(nodeName))
                        {
                            if (nodeName.StartsWith("dbo."))
                            {
                                nodeName = nodeName.Replace("dbo.", "");
                            }

                            // Type "T" gets icon 1. Any other Type is parsed as an integer, where
                            // 1 also gets icon 1 and other values get the view icon. A Type that
                            // is neither "T" nor an integer makes int.Parse throw, and nothing
                            // here catches it.
                            int iconCode = tableItem.Value.Type == "T"
                                ? /* is table */  1
                                : /* is view */  int.Parse(tableItem.Value.Type) == 1 ? 1 : Iconcode_DS_View;

                            TreeNode tableNodeTv = new TreeNode(nodeName, iconCode, iconCode)
                            {
                                Name = nodeName,
                                ToolTipText = nodeName
                            };

                            _ = tvwSourceTables.Nodes[dataSourceKey.ToString()].Nodes.Add(tableNodeTv);

                        }
                    }

                    // The matching warehouse root node is relabeled with the data source alias
                    // when one is set.
                    if (tvwDWTables.Nodes.ContainsKey(dataSourceKey.ToString())
                        && !string.IsNullOrEmpty(actDatasource.alias))
                    {
                        tvwDWTables.Nodes[dataSourceKey.ToString()].Text = actDatasource.alias;
                    }
                }
            }
            RefreshUIDisplay.DSTskEvTbLine = string.Empty;
        }
        /// <summary>
        /// Builds root nodes for data sources on the UI thread through Invoke. Data sources are
        /// sorted by alias. A positive dsKey limits the work to that one key and stops after it.
        /// Keys that already have a node are skipped, so repeated calls add only new data sources.
        /// </summary>
        private void AddDataSourceNodesUsingDicDatasource(int dsKey = 0)
        {
            this.Invoke
           (
              (MethodInvoker)delegate ()
              {

                  List<TreeNode> datanodeList = new List<TreeNode>();

                  foreach (KeyValuePair<int, DSDatasource> actDatasource in Default.dicDataSource.OrderBy(v => v.Value.vDataSource_Alias).ToDictionary(kv => kv.Key, kv => kv.Value))
                  {
                      if (dsKey > 0 && actDatasource.Key != dsKey) { continue; }

                      if (!tvwSourceTables.Nodes.ContainsKey(actDatasource.Key.ToString()))
                      {



                          // Computes the output schema from the trimmed source schema, or from an
                          // empty string when there is none, before the node is built.
                          actDatasource.Value.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(actDatasource.Value.vDataSource_Schema)
                              ? actDatasource.Value.vDataSource_Schema.ToString().Trim()
                              : "");

                          // case datasource does not has alias, this apply only to older metadatas
                          if (string.IsNullOrEmpty(actDatasource.Value.vDataSource_Alias) && !string.IsNullOrEmpty(actDatasource.Value.vDataSource_Name))
                          {
                              actDatasource.Value.vDataSource_Alias = actDatasource.Value.vDataSource_Name;
                          }

                          // A warehouse data source uses icon 11, and others get their icon by
                          // type. A Busy status overrides either with the refresh icon. The
                          // tooltip is the warehouse name constant, else the stored tooltip, else
                          // a card built by DSToolkit.GetDsCard with key 0.
                          Iconcode = actDatasource.Value.vDataSource_isDW ? 11 : ChooseIconCode(actDatasource.Value.vDataSource_TypeID);

                          if (actDatasource.Value.vDataSource_Status == DataSourceStatus.Busy)
                          {
                              Iconcode = IconCode_Refresh;
                          }

                          int key = 0;
                          string toolTip = actDatasource.Value.vDataSource_isDW ? DSConstantArea.EnvrmDSDWNam :
                              string.IsNullOrEmpty(actDatasource.Value.vDataSource_ToolTip)
                              ? DSToolkit.GetDsCard(actDatasource.Value, key)
                              : actDatasource.Value.vDataSource_ToolTip;

                          if (!string.IsNullOrEmpty(actDatasource.Value.vDataSource_Alias))
                          {
                              TreeNode datsourceNode = new TreeNode(actDatasource.Value.vDataSource_Alias.ToString(), Iconcode, Iconcode)
                              {
                                  Name = actDatasource.Key.ToString(),
                                  ToolTipText = toolTip,
                              };

                              // Data sources with stored dictionary metadata get a loading
                              // placeholder child. The node can then show an expand glyph before
                              // its tables are read.
                              if (!string.IsNullOrEmpty(actDatasource.Value.vDataSource_DictionaryMetadada))
                              {
                                  _ = datsourceNode.Nodes.Add(new TreeNode(DSMain.LOADING_TEXT_NODE, 1, 1)
                                  {
                                      Name = LOADING_TEXT_NODE,
                                  });
                              }

                              datanodeList.Add(datsourceNode);
                          }
                          else
                          {
                              Default.DSUtilLog("DS Error [ 1078," + DSToolkitBase.LineNumber(2812) + "] An unexpected behavior happened! Datasource Alias is null!", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_on, false, false);
                          }

                          if (dsKey > 0 && actDatasource.Key == dsKey)
                          {
                              break;
                          }

                      }
                  }

                  // With a dsKey, or with a single node, only the first node is added. Otherwise
                  // all collected nodes are added in one AddRange call.
                  if (datanodeList.Count > 0 && (dsKey > 0 || datanodeList.Count == 1))
                  {
                      tvwSourceTables.Nodes.Add(datanodeList[0]);
                  }
                  else
                  {
                      tvwSourceTables.Nodes.AddRange(datanodeList.ToArray());
                  }
              }
           );
        }

        /// <summary>
        /// Maps the data source type id to an image index. MSSQL and any unlisted type map to 0.
        /// Excel and ClickUp use the literal indexes 16 and 49, and the rest use named icon
        /// constants.
        /// </summary>
        public int ChooseIconCode(int vDataSource_TypeID)
        {
            int nIconCode;
            switch ((DataSource_Type)vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                    nIconCode = 0;
                    break;
                case DataSource_Type.ODBC:
                    nIconCode = IconCode_Odbc;   // Connections.ODBC
                    break;
                case DataSource_Type.ODATA:
                    nIconCode = IconCode_Odata;   // Connections.OData
                    break;
                case DataSource_Type.EXCEL:
                    nIconCode = 16;   // Connections.Excel
                    break;
                case DataSource_Type.CSV:
                    nIconCode = IconCode_CSV;   // Connections.TXT
                    break;
                case DataSource_Type.ACCESS:
                    nIconCode = IconCode_Access;   // Connections.Access
                    break;
                case DataSource_Type.POSTGRES:
                    nIconCode = IconCode_Postg;   // Connections.Postgres
                    break;
                case DataSource_Type.GSHEET:
                    nIconCode = IconCode_GooSht;   // Connections.GSheet
                    break;
                case DataSource_Type.MYSQL:
                    nIconCode = IconCode_MySql;   // Connections.MySQL
                    break;
                case DataSource_Type.ORACLE:
                    nIconCode = IconCode_Ora;   // Connections.Oracle
                    break;
                case DataSource_Type.CLICKUP:
                    nIconCode = 49;   // Connections.Clickup
                    break;
                case DataSource_Type.MARIADB:
                    nIconCode = IconCode_MariaDB;   // Connections.MariaDB
                    break;
                case DataSource_Type.SQLITE:
                    nIconCode = IconCode_SQLite;   // Connections.SQLite
                    break;
                default:
                    nIconCode = 0;
                    break;
            }

            return nIconCode;
        }

        /// <summary>
        /// A frozen statement (Work_Ctrl_isFreeze equal to 1) returns the freeze icon at once, even
        /// when it is a view. Otherwise load types 2, 3 and 4 choose the replace, upsert and append
        /// icons, in their edited variants when isEdited is set. Other load types give
        /// IconCode_allEdit when edited and 1 when not. Object type 7 then replaces any of these
        /// with the view icon, so load type "3" on a view yields Iconcode_DS_View. A non-numeric
        /// load type makes int.Parse throw.
        /// </summary>
        private static int ChooseDWIconTableCode(DSStatement statement, bool isEdited = false)
        {

            int iconCode;
            bool vWork_Ctrl_isFreeze = statement.Work_Ctrl_isFreeze == 1;
            int vStatement_LoadType = int.Parse(statement.vStatement_LoadType);
            if (vWork_Ctrl_isFreeze)
            {
                return IconCode_tablefreeze;
            }
            else
            {
                if (isEdited)
                {
                    iconCode =
                        vStatement_LoadType switch
                        {
                            2 => IconCode_replaceEdit,
                            3 => IconCode_upsertEdit,
                            4 => IconCode_appendEdit,
                            _ => IconCode_allEdit,
                        };
                }
                else
                {
                    iconCode =
                        vStatement_LoadType switch
                        {
                            2 => IconCode_replace,
                            3 => IconCode_upsert,
                            4 => IconCode_append,
                            _ => 1,
                        };
                }
            }

            // is view
            if (statement.vStatement_ObjectType == 7)
            {
                iconCode = Iconcode_DS_View;
            }

            return iconCode;
        }


        #endregion


        #region Prepare data to Changing DataSourceOrigin

        private DSDatasource PrepareDataSourceToChangeOrigin(int typeId, int dsKey)
        {
            // A fresh DSDatasource in Default.dataSourceToChange is handed to Copy on the stored
            // entry before any field is cleared. This same object is what the method returns.
            Default.dataSourceToChange = new DSDatasource();
            Default.dicDataSource[dsKey].Copy(Default.dataSourceToChange);

            // Clears every connection, file, credential and metadata field of the stored data
            // source and sets the new type id. Delimiters are reset to "[" and "]" with both
            // delimiter flags set to 1, so the dialog for the new type starts from empty settings.
            DSToolkit.DSDatasourceEdit(dsKey, (DSDatasource dtsAux) =>
            {
                dtsAux.vDataSource_ServerName = string.Empty;
                dtsAux.vDataSource_DBName = string.Empty;
                dtsAux.vDataSource_ODBC_DNS = string.Empty;
                dtsAux.vDataSource_ExcelFilePath = string.Empty;
                dtsAux.vDataSource_OURL = string.Empty;
                dtsAux.vDataSource_OSchema = string.Empty;
                dtsAux.vDataSource_Username = string.Empty;
                dtsAux.vDataSource_Password = string.Empty;
                dtsAux.vDataSource_AutenticationType = 0;
                dtsAux.vDataSource_PwdLocked = true;
                dtsAux.vDataSource_CsvFilePath = string.Empty;
                dtsAux.vDataSource_CsvFileDelimiter = string.Empty;
                dtsAux.vDataSource_ExcelFileVersion = 0;
                dtsAux.vDataSource_FileHeader = 0;
                dtsAux.vDataSource_ORead = 0;
                dtsAux.vDataSource_OPause = 0;
                dtsAux.vDataSource_TypeID = typeId;
                dtsAux.vDataSource_CsvFileHeader = 0;
                dtsAux.vDataSource_CsvFileType = 0;
                dtsAux.sDataSource_Description = string.Empty;
                dtsAux.vDataSource_ConnectionStrings = string.Empty;
                dtsAux.vDataSource_AccessFilePath = string.Empty;
                dtsAux.vDataSource_AccessFileVersion = 0;
                dtsAux.vDataSource_DelimiterLeftChar = "[";
                dtsAux.vDataSource_DelimiterRightChar = "]";
                dtsAux.vDataSource_DelimiterTableName = 1;
                dtsAux.vDataSource_DelimiterColumnName = 1;
                dtsAux.vDataSource_DictionaryMetadada = string.Empty;
                dtsAux.vDataSource_Out_Schema = string.Empty;

            });

            // The user watchdog is switched off while the modal dialog is open and switched back
            // on after the alias and schema are settled. A type with no case here opens no dialog,
            // but the steps after the dialog still run.
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            switch ((DataSource_Type)typeId)
            {
                case DataSource_Type.MSSQL:
                    CTDataSSQL wCTDataSSQL = new CTDataSSQL(dsKey);
                    _ = wCTDataSSQL.ShowDialog();
                    break;
                case DataSource_Type.ODBC:
                    CTDataSODBC_DNSs wCTDataSODBC_DSNs = new CTDataSODBC_DNSs(dsKey);
                    _ = wCTDataSODBC_DSNs.ShowDialog();
                    break;
                case DataSource_Type.ODATA:
                    CTDataSOdata wCTDataSOdata = new CTDataSOdata(dsKey);
                    _ = wCTDataSOdata.ShowDialog();
                    break;
                case DataSource_Type.EXCEL:
                    CTDataSExcel wCTDataSExcel = new CTDataSExcel(dsKey);
                    _ = wCTDataSExcel.ShowDialog();
                    break;
                case DataSource_Type.CSV:
                    CTDataSTextCSV wCTDataSTextCSV = new CTDataSTextCSV(dsKey);
                    _ = wCTDataSTextCSV.ShowDialog();
                    break;
                case DataSource_Type.ACCESS:
                    CTDataAccess wCTDataAccess = new CTDataAccess(dsKey);
                    _ = wCTDataAccess.ShowDialog();
                    break;
                case DataSource_Type.POSTGRES:
                    CTDataSPostgres wCTDataSPostgres = new CTDataSPostgres(dsKey);
                    _ = wCTDataSPostgres.ShowDialog();
                    break;
                case DataSource_Type.MYSQL:
                    CTDataSMySql wCTDataMySql = new CTDataSMySql(dsKey);
                    _ = wCTDataMySql.ShowDialog();
                    break;
                case DataSource_Type.ORACLE:
                    CTDataSOracle wCTDataSOracle = new CTDataSOracle(dsKey);
                    _ = wCTDataSOracle.ShowDialog();
                    break;
                case DataSource_Type.CLICKUP:
                    CTDataClickup gDataClickUp = new CTDataClickup(dsKey);
                    _ = gDataClickUp.ShowDialog();
                    break;
                case DataSource_Type.SQLITE:
                    CTDataSQLite gDataSQLite = new CTDataSQLite(dsKey);
                    _ = gDataSQLite.ShowDialog();
                    break;
                case DataSource_Type.MARIADB:
                    CTDataSMariaDb gDataSMariaDb = new CTDataSMariaDb(dsKey);
                    _ = gDataSMariaDb.ShowDialog();
                    break;
                case DataSource_Type.GSHEET:
                    CTDataSGSheet gDataSGSheet = new CTDataSGSheet(dsKey);
                    _ = gDataSGSheet.ShowDialog();
                    break;
            }

            // After the dialog, a missing alias, or one that differs from the name, is replaced by
            // the name, and the output schema is cleared. The output schema is then recomputed
            // from the current source schema, in the same way as when nodes are built.
            if (Default.dicDataSource[dsKey].vDataSource_Alias == null
                || Default.dicDataSource[dsKey].vDataSource_Alias.ToString() != Default.dicDataSource[dsKey].vDataSource_Name.ToString())
            {
                DSToolkit.DSDatasourceEdit(dsKey, (DSDatasource dtsAux) =>
                {
                    dtsAux.vDataSource_Alias = Default.dicDataSource[dsKey].vDataSource_Name;
                    dtsAux.vDataSource_Out_Schema = string.Empty;
                });
            }

            Default.dicDataSource[dsKey].vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(!string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDataSource_Schema)
                ? Default.dicDataSource[dsKey].vDataSource_Schema.ToString().Trim()
                : "");

            DSTimers.AsyncUICntrlUserWatchDog_On();
            return Default.dataSourceToChange;
        }

        #endregion
    }
}
