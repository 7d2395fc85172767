/*
 * Tracks the editing state of the DSMain form and handles the data source tree and statement
 * editor. The suppress flags and their Enable/Disable pairs stop tree-view and combo-box handlers
 * from running while the code itself changes those controls; EditStatementChecked brackets
 * UpdatedateSelected with such a pair. DeleteDataSource runs a metadata delete built by its caller
 * and then, if the user agrees, drops the warehouse tables named in that source's Statement rows.
 * EditStatementChecked compares the editor fields with the cached statement in
 * Default.dicStatement, sets Editmode and then calls Edit_display.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using EvveRo.CustomControls;
using EvveRo.RENBELIX;

namespace EvveRo
{
    public partial class DSMain : System.Windows.Forms.Form
    {
        private int QlStatementTypeMode = 0;

        private int SortMode = 0;

        private bool Save = true;

        /// <summary>
        /// Edit-state codes compared with Editmode; EditStatementChecked itself only ever assigns
        /// unedited or Edition.
        /// </summary>
        private const int unedited = 0;
        private const int Edition = 1;
        private const int EditSaved = 2;
        private const int EditCommited = 30;

        private int DataSourceIconcode;
        /// <summary>
        /// Public icon codes, most of them unique; ClickUp/ClickUps share 49 and
        /// ExcelOnline/ExcelOnlines share 59, so code that works from the number alone cannot tell
        /// those pairs apart.
        /// </summary>
        public const int Iconcode_Database = 0;
        public const int Iconcode_DS_Table = 1;
        public const int IconCode_ColumnBase = 2;
        public const int IconCode_ColumnModi = 6;
        public const int IconCode_ColumnPKBs = 7;
        public const int IconCode_ColumnPKMd = 8;
        public const int IconCode_DSDW = 11;
        public const int IconCode_CSV = 15;
        public const int IconCode_XLS = 16;
        public const int IconCode_GooSht = 17;
        public const int IconCode_Access = 18;
        public const int IconCode_MySql = 19;
        public const int IconCode_Odata = 20;
        public const int IconCode_Odbc = 21;
        public const int IconCode_Ora = 22;
        public const int IconCode_Postg = 23;
        public const int IconCode_ZDWs = 24;
        public const int IconCode_PostGs = 25;
        public const int IconCode_OrAs = 26;
        public const int IconCode_OdatAs = 27;
        public const int IconCode_OdbCs = 28;
        public const int IconCode_MySqLs = 29;
        public const int IconCode_AccesSs = 30;
        public const int IconCode_MsSSvs = 31;
        public const int IconCode_GooShTs = 32;
        public const int IconCode_XLSs = 33;
        public const int IconCode_CSVs = 34;
        public const int IconCode_tablefreeze = 36;
        public const int IconCode_replace = 37;
        public const int IconCode_upsert = 38;
        public const int IconCode_append = 39;
        public const int IconCode_allEdit = 40;
        public const int IconCode_appendEdit = 41;
        public const int IconCode_replaceEdit = 42;
        public const int IconCode_upsertEdit = 43;
        public const int IconCode_Refresh = 44;
        public const int IconCode_MariaDB = 45;
        public const int IconCode_MariaDBs = 46;
        public const int IconCode_SQLite = 47;
        public const int IconCode_SQLites = 48;

        public const int IconCode_ClickUps = 49;
        public const int IconCode_ClickUp = 49;

        public const int Iconcode_DS_View = 50;
        public const int IconCode_allProgress = 51;
        public const int IconCode_appendProgress = 52;
        public const int IconCode_replaceProgress = 53;
        public const int IconCode_upsertProgress = 54;
        public const int IconCode_Objects = 55;
        public const int IconCode_TSQLScript = 56;

        public const int IconCode_Undefined = 57;
        public const int IconCode_TsqlFreeze = 58;

        public const int IconCode_ExcelOnline = 59;
        public const int IconCode_ExcelOnlines = 59;

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, while this System.Timers.Timer
        /// raises Elapsed on a thread-pool thread unless a SynchronizingObject is set, so its
        /// handler cannot touch controls directly.
        /// </summary>
        private System.Windows.Forms.Timer tNotificationandAccessControl;

        private System.Timers.Timer tProcessExecutionNotification;

        private int searchedResultIndex;
        private int currIndex;

        /// <summary>
        /// Each flag is named for the handler it silences; in this part only the two tvwDWTables
        /// flags and the two combo-box flags are set, through the Enable/Disable methods below.
        /// </summary>
        public bool _suppressTvwDWTablesBeforeSelect = false;
        public bool _suppressTvwDWTablesAfterSelect = false;
        public bool _suppressRLTRPCCheckedChanged = false;
        public bool _suppressRLTRWCCheckedChanged = false;
        public bool _suppressRLTUPDCheckedChanged = false;
        public bool _suppressRLTAPPCheckedChanged = false;
        public bool _suppressCOptionValueSelectedIndexChanged = false;
        public bool _suppressCUpdatedateSelectedIndexChanged = false;
        public bool _suppressClonedTreeViewAfterCheck = false;


        #region File Class methods 


        #region DataSource Interaction ==========================================================================================


        /// <summary>
        /// Acts only when the run flag is off, so repeated calls change nothing; it turns the flag
        /// on and clears both tree-view suppress flags together.
        /// </summary>
        public void EnableTwDWTablesSelectRun()
        {
            if (!tvwDWTablesSelectRun)
            { tvwDWTablesSelectRun = true; _suppressTvwDWTablesAfterSelect = false; _suppressTvwDWTablesBeforeSelect = false; }
        }

        /// <summary>
        /// Mirror of EnableTwDWTablesSelectRun: acts only when the run flag is on, turns it off and
        /// sets both tree-view suppress flags so the select handlers stand down.
        /// </summary>
        public void DisableTwDWTablesSelectRun()
        {
            if (tvwDWTablesSelectRun)
            { tvwDWTablesSelectRun = false; _suppressTvwDWTablesAfterSelect = true; _suppressTvwDWTablesBeforeSelect = true; }
        }

        /// <summary>
        /// Acts only when the flag is off; it re-arms both combo-box handlers at once, cOptionValue
        /// and cUpdatedate.
        /// </summary>
        public void EnableCOptionSelectedIndexChangedRun()
        {
            if (!cOptionSelectedIndexChangedRun)
            { cOptionSelectedIndexChangedRun = true; _suppressCOptionValueSelectedIndexChanged = false; _suppressCUpdatedateSelectedIndexChanged = false; }
        }

        /// <summary>
        /// Silences both combo-box handlers while the code sets their values; callers must pair it
        /// with EnableCOptionSelectedIndexChangedRun or the handlers stay off.
        /// </summary>
        public void DisableCOptionSelectedIndexChangedRun()
        {
            if (cOptionSelectedIndexChangedRun)
            { cOptionSelectedIndexChangedRun = false; _suppressCOptionValueSelectedIndexChanged = true; _suppressCUpdatedateSelectedIndexChanged = true; }
        }

        /// <summary>
        /// Applies one enabled state per button and mirrors four of them onto the context menu
        /// items, which are looked up by name and so must exist in MenuDataSource; bDsChange has no
        /// menu item here.
        /// </summary>
        public void SetDSButtonsState(bool _delete, bool _change, bool _properties, bool _refresh, bool _AddTable)
        {
            bDsDelete.Enabled = _delete;
            bDsChange.Enabled = _change;
            bDsRefresh.Enabled = _refresh;
            bDsProperties.Enabled = _properties;
            bDsAddTable.Enabled = _AddTable;

            // Reads bDsAddTable.Enabled just after it was set, so the menu item always ends up
            // equal to _AddTable.
            MenuDataSource.Items["addTableToolStripMenuItem"].Enabled = bDsAddTable.Enabled;
            MenuDataSource.Items["deleteToolStripMenuItem"].Enabled = _delete;
            MenuDataSource.Items["propertiesToolStripMenuItem"].Enabled = _properties;
            MenuDataSource.Items["refreshToolStripMenuItem"].Enabled = _refresh;
            // Called only after every button and menu state is set.
            ControlUIBlockUse();
        }


        /// <summary>
        /// sb arrives holding the metadata delete SQL built by the caller; after that runs, the
        /// same builder is cleared and reused for the DROP script.
        /// </summary>
        private void DeleteDataSource(int DSkey, System.Text.StringBuilder sb)
        {
            try
            {
                DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(sb.ToString(),
                                    DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                                    DatabaseObjects.MainConnector.MetaDataSystem.LogOn,
                                    DatabaseObjects.MainConnector.MetaDataSystem.RetryCommand_On, null, false);

                // Runs only after the metadata delete has succeeded, because any exception from
                // ExecuteNonQuery jumps to the outer catch.
                CTBase.SetUpdatedAt_byDSource();

                if (System.Windows.Forms.MessageBox.Show("Delete the data warehouse physical table(s) as well?", "Delete confirmed?", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    sb.Clear();
                    // The Statement rows are read over a direct SqlConnection to the metadata
                    // database, but the DROP batch is sent to the data warehouse connector.
                    using (SqlConnection oMyConnection = new SqlConnection(DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        // Any exception in the drop phase is caught here and ignored, so the outer
                        // catch logs only failures of the metadata delete.
                        try
                        {
                            oMyConnection.Open();
                            // DISTINCT keeps statements that share a target from producing
                            // duplicate drop blocks; a missing TargetTableName falls back to
                            // Name_Statement and a missing schema falls back to @DefaultSchema.
                            string vSelectCommand = "SELECT Distinct COALESCE(TargetTableName,[Name_Statement]) as [Name], COALESCE(TargetSchemaName,@DefaultSchema) as [Schema] FROM [Statement] WHERE DataSource_Key = @DSkey";

                            string schemaName = string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) ? "" : "[" + DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim() + "].";

                            string RunIDInstance_Old = DSInstanceControl.RunIDInstance_Old;
                            DSInstanceControl.RunIDInstance_Old = DSInstanceControl.NewInstance(false);

                            SqlCommand oCommand = new SqlCommand(vSelectCommand, oMyConnection);
                            oCommand.CommandTimeout = DatabaseObjects.MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds;
                            oCommand.Parameters.AddWithValue("@DefaultSchema", DSDataWarehouse.DefaultSchemaName_Out ?? "");
                            oCommand.Parameters.AddWithValue("@DSkey", DSkey);
                            // SequentialAccess requires columns to be read in order, which the
                            // loop does: column 0, then column 1.
                            using (SqlDataReader rdr = oCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                            {
                                while (rdr.Read())
                                {
                                    string tblName = rdr.GetValue(0).ToString().Trim();
                                    // Each row overwrites schemaName, so the default computed
                                    // above is replaced before any use in the loop.
                                    schemaName = rdr.GetValue(1).ToString().Trim();

                                    // The schema is unbracketed, loses its trailing dot and is
                                    // quoted for the N'...' comparison, while Default.DSBracket
                                    // formats it for the DROP target.
                                    string tblSchema = Default.DSQuotMarks(DSToolkitBase.DSUnBracket(schemaName.ToString(), false).TrimEnd('.'));
                                    // Doubles ']' so the name stays valid inside [ ]; for example,
                                    // a]b becomes [a]]b].
                                    string tblBracketName = tblName.ToString().Trim().Replace("]", "]]");
                                    // For each table three guarded drops are emitted, for the base
                                    // name, name_Temp and name_Temp2; IF EXISTS skips whichever is
                                    // absent, and the block ends with
                                    // DSConstantArea.MarksEndBatchBlocks.
                                    sb.Append("IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) \r\n" +
                                                    "WHERE name = N'" + Default.DSQuotMarks(tblName.ToString().Trim()) + "' and schema_Name(schema_id) = N'" + tblSchema + "') \r\n" +
                                                "DROP TABLE " + Default.DSBracket(schemaName.ToString()) + ".[" + tblBracketName + "];\r\n" +

                                           "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) \r\n" +
                                                    "WHERE name = N'" + Default.DSQuotMarks(tblName.ToString().Trim()) + "_Temp' and schema_Name(schema_id) = N'" + tblSchema + "') \r\n" +
                                                "DROP TABLE " + Default.DSBracket(schemaName.ToString()) + ".[" + tblBracketName + "_Temp];\r\n" +

                                           "IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) \r\n" +
                                                    "WHERE name = N'" + Default.DSQuotMarks(tblName.ToString().Trim()) + "_Temp2' and schema_Name(schema_id) = N'" + tblSchema + "') \r\n" +
                                                "DROP TABLE " + Default.DSBracket(schemaName.ToString()) + ".[" + tblBracketName + "_Temp2]; \r\n" +
                                           DSConstantArea.MarksEndBatchBlocks);
                                }
                            }

                            // With no matching Statement rows the builder stays empty and nothing
                            // is sent to the warehouse.
                            if (sb.Length > 0)
                            {
                                // The boolean result only chooses which log entry is written; on
                                // failure, RefreshControl.ComandResult is logged as the detail.
                                if (DatabaseObjects.MainConnector.DataWarehouse.ExecuteRemoteNonQuery(
                                                    sb.ToString(),
                                                    DatabaseObjects.MainConnector.DataWarehouse.SQLCommandTimeoutSeconds,
                                                    DatabaseObjects.MainConnector.DataWarehouse.NewInstance_On,
                                                    DatabaseObjects.MainConnector.DataWarehouse.LogOn,
                                                    DatabaseObjects.MainConnector.DataWarehouse.RetryCommand_On,
                                                    DatabaseObjects.MainConnector.DataWarehouse.ProcessWait_Off, null))
                                { Default.DSUtilLog("Remote process Completed Success!(" + DSToolkitBase.LineNumber(156) + ")", "", 
                                    DSConstantArea.ETLExecutableName, 300, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.gAppFlagDebugO_on, false, false, 0, 0); }
                                else
                                { Default.DSUtilLog("Remote process General failure!(" + DSToolkitBase.LineNumber(158) + ")", DatabaseObjects.LoadControl.RefreshControl.ComandResult, 
                                    DSConstantArea.ETLExecutableName, 300, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.gAppFlagDebugO_on, false, false, 0, 0); }
                            }

                            // Puts back the run ID that was saved before the drop batch was sent.
                            DSInstanceControl.RunIDInstance_Old = RunIDInstance_Old;
                        }
                        catch (Exception)
                        { ;}
                    }
                }
            }
            catch (Exception ex)
            { Default.DSUtilLog("DS Error [ 9761," + DSToolkitBase.LineNumber(173) + "]", Default.GetExceptionInformation(ex).ToString(), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, false, true, 0, 0); }
        }


        /// <summary>
        /// A node's Name holds its statement ID: level 1 parses the node itself and level 2 parses
        /// its parent, so a level-2 node under a parent named 42 returns 42; any other level, no
        /// selection or a parse failure returns -1.
        /// </summary>
        private int GetStatementIDfromTvwDW(int level)
        {
            try
            {
                if (tvwDWTables.SelectedNode == null) { return -1; }

                if (level == 1) { return int.Parse(tvwDWTables.SelectedNode.Name); }
                if (level == 2) { return int.Parse(tvwDWTables.SelectedNode.Parent.Name); }
                return -1;
            }
            catch
            { return -1; }
        }

        /// <summary>
        /// Decides Editmode by comparing the editor controls with the cached Default.dicStatement
        /// entry, refreshes the cached extracted fields when the query changed, and then updates
        /// the display.
        /// </summary>
        private void EditStatementChecked()
        {
            // Returns at once for license value 8, so neither Editmode nor the display is touched.
            if (Default.vEntity_License == 8) { return; }

            // With an update-date column chosen, the MaxCommandSQL placeholder in cOptionValue is
            // replaced by MaxFunctionUpdatedate() before any comparison takes place.
            if (!string.IsNullOrEmpty(cUpdatedate.Text) && cOptionValue.Text.Trim() == DSConstantArea.MaxCommandSQL.Trim())
            {
                cOptionValue.Text = MaxFunctionUpdatedate();
            }

            try
            {
                // With no remembered ID, the ID is taken from the selected node's level; a level-0
                // node gives -1 and the method returns.
                if (LastSelectedStatementID < 0) { if (tvwDWTables.SelectedNode != null) LastSelectedStatementID = GetStatementIDfromTvwDW(tvwDWTables.SelectedNode.Level); }
                if (LastSelectedStatementID == -1) { return; }

                // Both queries are lowercased, passed through ClearTabulator and trimmed; if the
                // dictionary entry is missing, dicQuery keeps the editor text, so the two compare
                // equal.
                string normalQuery = DSC.DatabaseObjects.DSCMapping.ClearTabulator(TQuery.Text.ToString().ToLower()).Trim();
                string dicQuery = normalQuery;

                try { dicQuery = DSC.DatabaseObjects.DSCMapping.ClearTabulator(Default.dicStatement[LastSelectedStatementID].vStatement_SQLStatement.ToLower()).Trim(); }
                catch { }

                string normQuery1 = dicQuery;
                string normQuery2 = normalQuery;

                // Repeats until stable: runs of spaces next to brackets collapse, and spaces
                // around commas beside brackets vanish, so "[a] , [b]" becomes "[a],[b]" and
                // layout-only differences are ignored.
                while (normQuery1.Contains("]  ") || normQuery1.Contains("  [")) { normQuery1 = normQuery1.Replace("]  ", "] ").Replace("  [", " ["); }
                while (normQuery1.Contains("] ,") || normQuery1.Contains(", [")) { normQuery1 = normQuery1.Replace("] ,", "],").Replace(", [", ",["); }
                while (normQuery2.Contains("]  ") || normQuery2.Contains("  [")) { normQuery2 = normQuery2.Replace("]  ", "] ").Replace("  [", " ["); }
                while (normQuery2.Contains("] ,") || normQuery2.Contains(", [")) { normQuery2 = normQuery2.Replace("] ,", "],").Replace(", [", ",["); }

                // StatementModify uses the bracket-normalized pair, whereas the Editmode test
                // below compares dicQuery with normalQuery without that extra step.
                StatementModify = (normQuery1 != normQuery2);

                // Re-evaluated only while not already in Edition and only when LastSelectedID
                // matches the entry's ID; once Edition is set, this method keeps it.
                if (LastSelectedStatementID > -1 && Editmode != Edition && LastSelectedID == Default.dicStatement[LastSelectedStatementID].vStatement_ID)
                {
                    // Any difference sets Edition: the name, the query, the unbracketed key
                    // columns, the filter column, the delta constant, the load type against
                    // LlControl, or the freeze flag as 1/0.
                    if (tQname.Text.ToString().Trim() != Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim() ||
                        dicQuery != normalQuery ||
                        DSToolkitBase.DSUnBracket(tPK.Text.ToString(), false).Trim() != DSToolkitBase.DSUnBracket(Default.dicStatement[LastSelectedStatementID].vStatement_LoadUKColumns, false).Trim() ||
                        DSToolkitBase.DSUnBracket(cUpdatedate.Text.ToString().Trim(), false) != DSToolkitBase.DSUnBracket(Default.dicStatement[LastSelectedStatementID].ActiveFilterColumnsName.Trim(), false) ||
                        Default.dicStatement[LastSelectedStatementID].LoadConstantDelta.Trim() != cOptionValue.Text.ToString().Trim() ||
                        LlControl != System.Convert.ToInt32(Default.dicStatement[LastSelectedStatementID].vStatement_LoadType) ||
                        (bFreeze ? 1 : 0) != Default.dicStatement[LastSelectedStatementID].Work_Ctrl_isFreeze)
                    {
                        Editmode = Edition;
                    } else { Editmode = unedited; }
                }

                if (Editmode == Edition)
                {
                    // Applies only to load types 2 and 3, and only when the trimmed raw query
                    // differs from the stored one and extracted fields are cached.
                    if (LlControl == 2 || LlControl == 3)
                    {
                        if (TQuery.Text.ToString().Trim() != Default.dicStatement[LastSelectedStatementID].vStatement_SQLStatement.Trim() && QlStatement_ExtractFields[LastSelectedStatementID] != null)
                        {
                            string updatedate = cUpdatedate.Text.ToString().Trim();

                            // Clearing the cache first means UpdatedateSelected works from the
                            // edited query rather than stale fields.
                            QlStatement_ExtractFields[LastSelectedStatementID] = null;
                            if (!string.IsNullOrEmpty(updatedate))
                            {
                                if (!string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].ActiveFilterColumnsName))
                                { LoadUpdatedate_SelectedIndex(LastSelectedStatementID); }

                                // The combo-box handlers are silenced so that setting the
                                // update-date selection here does not call back into them.
                                DisableCOptionSelectedIndexChangedRun();
                                UpdatedateSelected(LastSelectedStatementID, updatedate);
                                EnableCOptionSelectedIndexChangedRun();
                            }
                        }
                    }
                }
                // Reached on every path except the early returns and exceptions, so the display
                // always reflects the Editmode just computed.
                Edit_display();
            }
            catch (System.Exception ex) 
            { Default.DSUtilLog("[DS ERROR: ERL 4241] - " + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, IconCode_append, false, ds.tools.lib.DSLog.bDebug_on, false, false, 0, 0); }
        }

        #endregion DataSource Interaction ==========================================================================================

        #endregion File Class methods
    }
}
