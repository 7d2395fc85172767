/*
 * Adds a new target table or view statement, or duplicates the selected one, in the data-warehouse
 * tree of DSMain. Both paths run the same steps in order: check that the button is enabled and a
 * node is selected, save or cancel any pending edit, take the user lock, pick a name not already
 * in Default.dicStatement, generate a statement id, add a tree node and a DSStatement under that
 * id, delete metadata rows keyed by the id, and run a remote SELECT INTO against the data
 * warehouse. teditname.Text carries the chosen name through every step. Editmode, StatementModify,
 * SelectedStatementID and LastSelectedStatementID are shared form state, and the later steps read
 * them back after setting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;

using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo
{
    public partial class DSMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Adding an element to the tree
        /// </summary>
        /// <param name="obj">View IF is not show type view table</param>
        private void AddObject(string obj)
        {
            // Any exception below goes to the catch at the end, which logs it and returns. Work
            // done before the exception, such as a tree node already added, stays in place.
            try
            {
                // Also guards calls that do not come from the button itself, so a disabled Add
                // does nothing.
                if(!b_Add.Enabled) return;

                if (tvwDWTables.SelectedNode == null)
                {
                    // With no selection, every button state is turned off except the eighth flag,
                    // and the user is told to select a node.
                    SetDWTButtonsState(false, false, false, false, false, false, false, true, false, false, false, false);
                    MessageBox.Show("At least one tree node must be selected to proceed with this action", "Information",
                                                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                /// Check for the editing condition
                if (Editmode == Edition || StatementModify)
                {
                    // With an edit pending, No cancels the add. Yes saves the statement whose id
                    // is the selected node's Name, which must parse as an int. If Editmode is
                    // still Edition after the save, the add stops, so it only goes on when saving
                    // leaves Edition.
                    if (MessageBox.Show("Confirm changes and Add Table?", this.Text.ToString(),
                                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The statement id is read from the node's Name, not its text.
                        this.SaveInMemory(int.Parse(this.tvwDWTables.SelectedNode.Name));
                        if (Editmode == Edition)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                /// Check for the exclusive lock for the statement 
                if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                {
                    // The lock could not be taken, so locked mode is cleared and the display is
                    // refreshed to the current state before giving up.
                    Default.gAppFlagLockedmode = false;

                    /// Delive the most recent state / status
                    Edit_display();
                    return;
                }

                this.StatementStatus = 1;
                teditname.Text = "New Target Table";
                if (obj == "view")
                {
                    teditname.Text = "New Target View";
                }

                // tBasename keeps the unsuffixed name so each retry builds from the base rather
                // than stacking suffixes: "New Target Table" becomes "New Target Table(1)", then
                // "New Target Table(2)", with no space before the parenthesis.
                string tBasename = teditname.Text;

                // This schema is used only for the uniqueness check, together with the
                // data-warehouse data source key.
                string tSchema = DSToolkit.CurrentDataSourceDW(0).vDataSource_Out_Schema.Trim();

                /// Check for class:DSTool Object Exist In Dictionary
                if (this.FindTableSchemaInDicStatement(teditname.Text, tSchema, Default.CurrentDataSourceKeyDW, string.Empty))
                {
                    // The loop runs only when the base name is already taken, so a free base name
                    // gets no suffix.
                    int i = 1;
                    teditname.Text = string.Format("{0}({1})", teditname.Text, i);
                    while (this.FindTableSchemaInDicStatement(teditname.Text, tSchema, Default.CurrentDataSourceKeyDW, string.Empty))
                    {
                        i++;
                        teditname.Text = string.Format("{0}({1})", tBasename, i);
                    }
                }

                LlControl = 1;

                int nNodeKeyId;
                // This one id is the node's Name, the dictionary key, vStatement_ID and the
                // @Statement_Key SQL parameter.
                nNodeKeyId = Default.GenerateStatementId();
                this.SelectedStatementID = nNodeKeyId;
                LastSelectedStatementID = nNodeKeyId;

                int nIconCode;
                nIconCode = Iconcode_DS_Table;
                

                if (obj == "view")
                {
                    nIconCode = Iconcode_DS_View;
                }

                // Worked out from the icon before the node exists, then kept in IsCreated at the
                // very end.
                string tTableNamebyISCreate = GetStatementNameByIcon(nIconCode);

                // The node text is unbracketed, while the statement keeps teditname.Text as typed.
                // Tag joins the data source key and the name with "_". The tooltip shows load type
                // "1", which matches vStatement_LoadType below.
                TreeNode treeNode = new TreeNode(teditname.Text.DSUnBracket(),
                                                                nIconCode, nIconCode)
                {
                    Name = nNodeKeyId.ToString(),
                    ToolTipText = teditname.Text.ToString() + DSConstantArea.gAppCstLineSkip + "Load Type: " +
                                        DSToolkit.GetStmLoadTypeName("1", 0),
                    Tag = Default.CurrentDataSourceKeyDW.ToString() + "_" + teditname.Text
                };

                // A selected child node gets the new node as a sibling under its parent root. A
                // selected root node gets it as a child. Both lookups go through the root's Name
                // key.
                if (tvwDWTables.SelectedNode != null)
                {
                    if (tvwDWTables.SelectedNode.Parent != null)
                    {
                        tvwDWTables.Nodes[tvwDWTables.SelectedNode.Parent.Name].Nodes.Add(treeNode);
                    }
                    else
                    {
                        tvwDWTables.Nodes[tvwDWTables.SelectedNode.Name].Nodes.Add(treeNode);
                    }
                }

                // vStatement_ObjectType is 1 for the table icon and 7 otherwise, that is for a
                // view. TargetSchemaName starts empty, so the schema chosen further down falls
                // back to the data source.
                DSStatement newStatement = new DSStatement()
                {
                    vStatement_Entity_Key = int.Parse(Default.vEntity_Key),
                    vStatement_ID = nNodeKeyId,
                    vStatement_Name_Statement = teditname.Text,
                    vStatement_SQLStatement = string.Empty,
                    ActiveFilterColumnsName = string.Empty,
                    vStatement_LoadUKColumns = string.Empty,
                    LoadOperatorDelta = string.Empty,
                    LoadConstantDelta = string.Empty,
                    vStatement_LoadType = "1",
                    vStatement_SourceTargetColumns = string.Empty,
                    vStatement_StatementType = QlStatementTypeMode,
                    vStatement_DataSource_Key = Default.CurrentDataSourceKeyDW,
                    vStatement_ObjectType = (nIconCode == Iconcode_DS_Table) ? 1 : 7,
                    TargetTableName = teditname.Text,
                    TargetSchemaName = string.Empty,
                    Work_UI_IsEditing = true,
                };


                // Dictionary.Add throws on an existing key, which lands in the catch after the
                // tree node has already been added.
                Default.dicStatement.Add(nNodeKeyId, newStatement);

                Editmode = EditSaved;

                try
                {
                    // If GetTreeNodeStatement throws, the failure is swallowed and the selection
                    // is cleared instead.
                    tvwDWTables.SelectedNode = this.GetTreeNodeStatement(nNodeKeyId);
                }
                catch
                {
                    tvwDWTables.SelectedNode = null;
                }


                // Editmode is set to EditSaved again after the selection change. The new node is
                // then picked through the root whose Name is the data-warehouse data source key,
                // so it must sit under that root.
                Editmode = EditSaved;
                
                /// Forca para selecionar o node novo para evitar conseucencias futuras
                tvwDWTables.SelectedNode =
                                        this.tvwDWTables.Nodes[Default.CurrentDataSourceKeyDW.ToString()].Nodes[nNodeKeyId.ToString()];

                
                // The current forced run instance is saved and a new one is forced for the
                // metadata and remote calls. The saved value is put back after the remote command.
                string loadingInstanceKey = DSInstanceControl.RunIDInstance_Force;
                DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);

                ///
                /// Physical creation of the object requires deleting traces of use in the metadata
                ///
                string schemaName = string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].TargetSchemaName)
                                    ? Default.dicDataSource[Default.CurrentDataSourceKeyDW].vDataSource_Out_Schema
                                    : Default.dicStatement[LastSelectedStatementID].TargetSchemaName;

                // LastSelectedStatementID is now the new statement, whose TargetSchemaName is
                // empty, so the data source's output schema is used. If that is empty too, the
                // schema is "dbo".
                if (string.IsNullOrEmpty(schemaName)) { schemaName = "dbo"; }

                // Bracket-free, because the value is compared to schema_Name() and bracketed again
                // by DSBracket.
                schemaName = schemaName.DSUnBracket();

                // SQL AND binds tighter than OR, so the JobStep delete removes rows of this entity
                // that are either type 1 with a matching Statement_ID, or of any type with a
                // matching Statement_Key.
                string commandText = @"
                            DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE StatementID = @Statement_Key and Entity_Key = @Entity_Key;
                            DELETE FROM [JobStep] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and 
								                                (type = 1 and [Statement_ID] = @Statement_Key or [Statement_Key] = @Statement_Key);";

                // An empty vEntity_Key becomes -1. Otherwise it must parse as an int.
                SqlParameter[] SqlPrm = new SqlParameter[]
                {
                    new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = (string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)) },
                    new SqlParameter("@Statement_Key", SqlDbType.Int) { Value =  nNodeKeyId },
                };

                // Runs on the metadata connection with its timeout, logging and retry settings.
                MainConnector.MetaDataSystem.ExecuteNonQuery(commandText,
                                                                MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                                                MainConnector.MetaDataSystem.LogOn,
                                                                MainConnector.MetaDataSystem.RetryCommand_On,
                                                                SqlPrm);

                // Builds the watchdog text as schema[name], for example dbo[New Target Table].
                DSInstanceControl.WatchDog_Notify = "Consolidating the structural changes in table " +
                                                         schemaName.Trim() + "[" + teditname.Text.Trim() + "]";


                /// Inclusion of the schema information in the creation text
                if (MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                                                               @"
                                    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE 
                                            name = N'" + Default.DSQuotMarks(teditname.Text) +
                                            @"' and schema_Name(schema_id) = N'" + Default.DSQuotMarks(schemaName) +
                                            @"') 
                                          SELECT * into " + Default.DSBracket(schemaName) + "." +
                                                               Default.DSBracket(teditname.Text.Trim()) +
                                            @" 
                                                    FROM " + Default.DSBracket(schemaName) + "." +
                                                                Default.DSBracket(teditname.Text) +
                                            @" WITH (NOLOCK) ;",
                                                               MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                               MainConnector.DataWarehouse.NewInstance_On,
                                                               MainConnector.DataWarehouse.LogOn,
                                                               MainConnector.DataWarehouse.RetryCommand_On,
                                                               MainConnector.DataWarehouse.ProcessWait_Off))   
                {
                    // The remote batch runs SELECT INTO only when sys.objects has an object with
                    // this name in this schema. DSQuotMarks is used for values inside N'...'
                    // literals and DSBracket for identifiers. A true result is logged as success
                    // at level 300.
                    Default.DSUtilLog("Remote process Completed Success!" +
                                                                    "(" + DSToolkitBase.LineNumber(1796) + ")", "",
                                                                    DSConstantArea.ETLExecutableName,
                                                                    300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);

                }
                else
                {
                    // A failure is only logged, with RefreshControl.ComandResult as detail, and
                    // the add goes on.
                    Default.DSUtilLog("Remote process General failure!" +
                                                                "(" + DSToolkitBase.LineNumber(1798) + ")",
                                                                RefreshControl.ComandResult,
                                                                DSConstantArea.ETLExecutableName,
                                                                300, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);

                }


                // Put back the run instance saved before the metadata delete.
                DSInstanceControl.RunIDInstance_Force = loadingInstanceKey;
                _IsCreatingNewDWobject = true;
                // The flag is set before rename starts on the selected node, which is the new one.
                BeginRenameSelectedNode();

                // Ends in Edition with StatementModify true, so the next Add or Duplicate first
                // asks to confirm the pending changes.
                Editmode = Edition;
                this.StatementModify = true;
                Edit_display();
                IsCreated = tTableNamebyISCreate;


            }
            catch (System.Exception ex)
            {
                // Error code 1140 identifies this path in the log. The full exception text goes
                // along with it.
                Default.DSUtilLog("DS Error [1140," + DSToolkitBase.LineNumber(1812) + "] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
                return;
            }
        }       

        /// <summary>
        /// Duplicate table in this Entity
        /// </summary>
        private void Duplicate_Click(object sender, EventArgs e)
        {

            // Disabled button guard, as in AddObject.
            if(!b_Duplicate.Enabled) return;

            if (tvwDWTables.SelectedNode == null)
            {
                // Unlike AddObject, no selection just resets the buttons and shows no message.
                SetDWTButtonsState(false, false, false, false, false, false,
                                                false, true, false, false, false, false);
                return;
            }

            try
            {
                // Same confirm-and-save rule as AddObject: No cancels, and staying in Edition
                // after the save cancels too.
                if (Editmode == Edition || this.StatementModify)
                {
                    if (MessageBox.Show("Confirm changes and Duplicate Object?", this.Text.ToString(),
                                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        this.SaveInMemory(int.Parse(this.tvwDWTables.SelectedNode.Name));
                        if (Editmode == Edition)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                /// Se o registro nao existe no ultimo foco poe no node em foco 
                if (LastSelectedStatementID < 0 && this.tvwDWTables.SelectedNode != null)
                {
                    // With no remembered statement, the id is taken from the tree through
                    // GetStatementIDfromTvwDW(1).
                    LastSelectedStatementID = GetStatementIDfromTvwDW(1);
                }

                int nameInUse;

                // nameInUse is 1 when the candidate name is taken and -1 when it is free.
                nameInUse = -1;

                int copyCount;

                copyCount = 0;

                // Nothing happens, silently, when still in Edition or when no valid statement id
                // was found.
                if (Editmode != Edition && LastSelectedStatementID >= 0)
                {
                    /// Check for the exclusive lock for the statement 
                    if (Default.gAppFlagLockedmode && !Default.User_Lock(Default.vEntity_Key, Default.gAppFlagLockAtivate))
                    {
                        Default.gAppFlagLockedmode = false;

                        /// Delive the most recent state / status
                        Edit_display();
                        return;
                    }
                    this.StatementStatus = 1;
                    lTurnOffBuildColumnsList();

                    string originalName;

                    //Create by copy name for no contains scheme
                    string[] schemaAndTable = Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim().Split('.');

                    // A dotted name keeps its last segment as the table name, so "dw.Sales" gives
                    // "Sales", and schemaAndTable[0] ("dw") is the prefix used when checking
                    // names.
                    if (schemaAndTable.Length > 1)
                    {
                        originalName = schemaAndTable[schemaAndTable.Length - 1];
                    }
                    else
                    {
                        originalName = Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim();
                    }

                    teditname.Text = originalName;
                    // copyBase is the stem each candidate is built from.
                    string copyBase = originalName;

                    // Tries names until one is free. For "Sales": "Sales" is taken, so copyCount
                    // becomes 1 and the candidate "Sales - Copy (1)"; if that is taken too, "Sales
                    // - Copy (2)", and so on.
                    while (true)
                    {
                        if (schemaAndTable.Length > 1)
                        {
                            // For a dotted source, candidates are compared with the first segment
                            // plus "." plus the candidate, matching how the source name is stored.
                            nameInUse =
                                Default.dicStatement
                                .Values.Any(s => s.vStatement_Name_Statement == schemaAndTable[0] + "." + teditname.Text) ? 1 : -1;
                        }
                        else
                        {
                            nameInUse =
                                Default.dicStatement.Values.Any(s => s.vStatement_Name_Statement == teditname.Text) ? 1 : -1;
                        }

                        if (nameInUse < 0)
                        {
                            break;
                        }

                        copyCount = copyCount + 1;

                        // If a "- Copy" pattern already exists, remove the copy segment
                        if (CopyPatternRegex.IsMatch(copyBase))
                        {
                            // When CopyPatternRegex matches, the text from " - Copy" on is cut,
                            // for the length of " - Copy (n)" at the current count. Duplicating
                            // "Sales - Copy (1)" at count 1 cuts 11 characters and leaves "Sales".
                            copyBase = copyBase.Remove(copyBase.IndexOf(" - Copy"), (" - Copy (" + copyCount.ToString() +
                                                                                    ")").Length);
                        }


                        teditname.Text = copyBase + " - Copy (" + copyCount.ToString() + ")";
                    }


                    // Answering No leaves teditname holding the candidate name, but no statement,
                    // node or table is created.
                    if (MessageBox.Show("Duplicate this table in the data warehouse now?",
                                        this.Text.ToString(),
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The new key is generated only after the user confirms.
                        int tNewStatementKey = Default.GenerateStatementId();

                        tQname.Text = teditname.Text.Trim();

                        string treeNodeName = teditname.Text.DSUnBracket();

                        // The node uses image index 1 whatever the type of the source object.
                        TreeNode treeNode = new TreeNode(treeNodeName, 1, 1)
                        {
                            Name = tNewStatementKey.ToString(),
                            ToolTipText = treeNodeName.ToString() + DSConstantArea.gAppCstLineSkip + "Load Type: " +
                                                    DSToolkit.GetStmLoadTypeName("1", 0),
                            Tag = Default.CurrentDataSourceKeyDW.ToString() + "_" + treeNodeName
                        };

                        // A child node makes the new node show as expandable in the TreeView.
                        treeNode.Nodes.Add(new TreeNode(LOADING_TEXT_NODE, 1, 1)
                        { Name = LOADING_TEXT_NODE });

                        // Needs a selected node with a parent. On a root node, Parent is null and
                        // the exception ends in the catch.
                        tvwDWTables.Nodes[tvwDWTables.SelectedNode.Parent.Name].Nodes.Add(treeNode);

                        // The copy is added only when the generated key is unused, so an existing
                        // entry is never overwritten.
                        if (!Default.dicStatement.ContainsKey(tNewStatementKey))
                        {
                            // A deep copy of the source, with id and name replaced. The remap
                            // flags are set, and delta and extraction sort settings are reset.
                            DSStatement newStatement = Default.dicStatement[LastSelectedStatementID].DeepCopy();

                            //Set the attributes for the new key statement
                            newStatement.vStatement_ID = tNewStatementKey;
                            newStatement.vStatement_Name_Statement = teditname.Text.Trim();
                            newStatement.Work_UI_IsEditing = true;
                            newStatement.Work_Ctrl_Remapping = true;
                            newStatement.Work_Ctrl_RemapReset = true;
                            newStatement.LoadOperatorDelta = string.Empty;
                            newStatement.ExtractionSortExpression = string.Empty;
                            newStatement.ExtractionSortType = 0;

                            // Each copied column is renumbered to the new statement id so it
                            // belongs to the copy.
                            foreach (DSStatementColumns sSC in newStatement.vStamentColumnsList)
                            {
                                sSC.StatementID = tNewStatementKey;
                            }

                            Default.dicStatement.Add(tNewStatementKey, newStatement);
                        }


                        //Save the current environment
                        Editmode = EditSaved;
                        SelectedStatementID = tNewStatementKey;
                        LastSelectedStatementID = SelectedStatementID;

                        // Selects the new node under the data-warehouse root, then confirms it
                        // through Confirm().
                        tvwDWTables.SelectedNode =
                                                this.tvwDWTables.Nodes[Default.CurrentDataSourceKeyDW.ToString()]
                                                                    .Nodes[tNewStatementKey.ToString()];
                        Confirm();

                        // Saves the forced run instance and forces a new one for the metadata and
                        // remote work. It is put back after the remote command.
                        string loadingInstanceKey = DSInstanceControl.RunIDInstance_Force;
                        DSInstanceControl.RunIDInstance_Force = DSInstanceControl.NewInstance(false);

                        ///
                        /// Physical creation of the object requires deleting traces of use in the metadata
                        ///
                        string schemaName = string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].TargetSchemaName)
                                            ? Default.dicDataSource[Default.CurrentDataSourceKeyDW].vDataSource_Out_Schema
                                            : Default.dicStatement[LastSelectedStatementID].TargetSchemaName;

                        // LastSelectedStatementID is now the copy, so its TargetSchemaName (or the
                        // data source schema, or "dbo") decides the schema.
                        if (string.IsNullOrEmpty(schemaName)) { schemaName = "dbo"; }

                        schemaName = schemaName.DSUnBracket();
                        // The source name is unbracketed before it is compared to sys.objects and
                        // bracketed again as the SELECT INTO source.
                        originalName = originalName.DSUnBracket();

                        // Here the first delete also has "type = 1" outside the parentheses, so
                        // only type-1 JobStep rows of the entity go. It deletes JobStep before
                        // StatementColumn, the reverse of AddObject.
                        string commandText = @"
                                            DELETE FROM [JobStep] WITH (ROWLOCK) WHERE Entity_Key = @Entity_Key and type = 1 and 
											                                (type = 1 and [Statement_ID] = @Statement_ID or [Statement_Key] = @Statement_ID);
                                            DELETE FROM [StatementColumn] WITH (ROWLOCK) WHERE StatementID = @Statement_ID and Entity_Key = @Entity_Key";

                        // An empty vEntity_Key becomes "-1" before parsing. Otherwise it must be
                        // numeric.
                        SqlParameter[] SqlPrm = new SqlParameter[]
                        {
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value =  int.Parse(string.IsNullOrEmpty(Default.vEntity_Key) ? "-1" : Default.vEntity_Key) },
                            new SqlParameter("@Statement_ID", SqlDbType.Int) { Value =  tNewStatementKey},
                        };

                        // Runs through MetadataSystemBase with the connection strings only, with
                        // no timeout or retry arguments, unlike AddObject.
                        MetadataSystemBase.ExecuteNonQuery(commandText,
                                                                MainConnector.MetaDataSystem.ConnectionStrings,
                                                                SqlPrm);

                        DSInstanceControl.WatchDog_Notify = "Consolidating the structural changes in table " +
                                                                 schemaName.Trim() + "[" + teditname.Text.Trim() + "]";


                        /// Inclusion of the schema information in the creation text
                        if (MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                                                                       @"
                                    IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE 
                                            name = N'" + Default.DSQuotMarks(originalName) +
                                                    @"' and schema_Name(schema_id) = N'" + Default.DSQuotMarks(schemaName) +
                                                    @"') 
                                          SELECT * into " + Default.DSBracket(schemaName) + "." +
                                                                Default.DSBracket(teditname.Text.Trim()) +
                                                    @" 
                                                    FROM " + Default.DSBracket(schemaName) + "." +
                                                                Default.DSBracket(originalName) +
                                                    @" WITH (NOLOCK) ;",
                                                                    MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                                    MainConnector.DataWarehouse.NewInstance_On,
                                                                    MainConnector.DataWarehouse.LogOn,
                                                                    MainConnector.DataWarehouse.RetryCommand_On,
                                                                    MainConnector.DataWarehouse.ProcessWait_Off))
                        {
                            // When the source exists, SELECT INTO creates the new table in the
                            // same schema from the source table's columns and rows. Success is
                            // logged at level 300.
                            Default.DSUtilLog("Remote process Completed Success!" +
                                                                            "(" + DSToolkitBase.LineNumber(1969) + ")",
                                                                            "",
                                                                            DSConstantArea.ETLExecutableName,
                                                                            300, DSLog.gAppFlagDebugO_on,
                                                                            DSLog.gAppFlagDebugO_on);
                        }
                        else
                        {
                            // A failure is logged with RefreshControl.ComandResult, and the
                            // duplicate still goes on to rename.
                            Default.DSUtilLog("Remote process General failure!" +
                                                                        "(" + DSToolkitBase.LineNumber(1971) + ")",
                                                                        RefreshControl.ComandResult,
                                                                        DSConstantArea.ETLExecutableName,
                                                                        300, DSLog.gAppFlagDebugO_on,
                                                                        DSLog.gAppFlagDebugO_on);

                        }


                        // Restore the run instance saved before the metadata delete.
                        DSInstanceControl.RunIDInstance_Force = loadingInstanceKey;


                        // Rename follows once the new statement and table exist.
                        this.RenameTable();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Error code 1078 identifies the duplicate path in the log.
                Default.DSUtilLog("DS Error [ 1078," + DSToolkitBase.LineNumber(1980) + "] An unexpected behavior happened! Contact support@vendor.example for assistance.", Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
                return;
            }

        }
    }
}
