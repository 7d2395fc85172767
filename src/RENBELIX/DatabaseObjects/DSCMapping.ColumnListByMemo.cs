/*
 * Derives the list of source columns a statement loads, as a bracketed comma-separated string. The
 * list comes from cached control lists, the statement's mapped columns or the data source's
 * metadata, and the statement's mapping columns are kept in step with it. GetColumnList_byMemo
 * drives the work: it cuts the column list out of the SQL text with ColumnList_SimplesStatement
 * and tests each candidate name against it with GetColumnContainedIn. It then drops mapping
 * columns that no longer match through ClearColumnsList, which also deletes their persisted rows.
 * State is shared through the statement's Work_ fields and flags and Default's metadata and data
 * source caches, and a marker in Default.GetColumnList_stack guards against re-entry.
 */
#region Using directives
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
#endregion

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// This is a DataStream Core Class File  it works directly with database connections and Statement objects
    /// </summary>
    public partial class DSCMapping
    {

        #region Fields_Structural

        private List<DSStatementColumns> Fields_NotFound_Dic = new List<DSStatementColumns>();
        #endregion

        #region Constructors_Destructors

        #endregion

        #region Methods                                                                                    


        /// <summary>
        /// Cuts the column list out of the last SELECT in sStatement: the text after SELECT and
        /// after a leading keyword such as TOP 10, up to the FROM that closes it. For "SELECT TOP
        /// 10 a, b FROM t" the result is "a, b". Any exception, such as a WITH statement with no
        /// SELECT, yields an empty string, and an empty result is logged under TName.
        /// </summary>
        public static string ColumnList_SimplesStatement(string TName, string sStatement)
        {
            string ReturnObj = "";
            int ColumnListTo;

            try
            {
                // Keywords are searched on an upper-cased copy, so they are found in any case; the
                // positions found are then applied to the original text.
                int FromPosition = sStatement.ToUpper().LastIndexOf("WITH ");
                int SelectPosition;

                if (FromPosition == -1)
                {
                    FromPosition = sStatement.ToUpper().LastIndexOf("WITH[");
                }


                // The last SELECT in the text is taken, so with nested or chained queries the
                // columns come from the SELECT that appears last. The bare SELECT form is the
                // fallback when neither a space nor a bracket follows the keyword.
                SelectPosition = sStatement.ToUpper().LastIndexOf("SELECT ");
                if (SelectPosition < 0)
                {
                    SelectPosition = sStatement.ToUpper().LastIndexOf("SELECT[");
                }

                if (SelectPosition < 0)
                {
                    SelectPosition = sStatement.ToUpper().LastIndexOf("SELECT");
                }

                // With a WITH clause the text is cut to start at that SELECT and the position is
                // reset to 0, so later searches run only over the final query.
                if (FromPosition >= 0)
                {
                    sStatement = sStatement.Substring(SelectPosition);
                    SelectPosition = 0;
                }

                // Skips the six letters of SELECT; SelectPosition now points at the first
                // character after the keyword.
                SelectPosition += 6;


                string sWork;
                // Only statements holding a comma get the prefix skip below; without one the list
                // runs straight from after SELECT, so in "SELECT a FROM t" it is "a".
                if (sStatement.ToUpper().Contains(","))
                {
                    // TransformSQL is reused here as an offset: the distance from just after
                    // SELECT to the first comma, which is the end of the first column.
                    int TransformSQL = sStatement.Substring(SelectPosition).IndexOf(",");

                    // When the comma sits at offset 0 or is not found after SELECT, the whole
                    // remainder is examined instead.
                    if (!(TransformSQL > 0) & (SelectPosition < sStatement.Length))
                    {
                        TransformSQL = sStatement.Substring(SelectPosition).Length;
                    }

                    // sTeste holds the first column together with any prefix. The cut point moves
                    // to its first bracket, or else to its last ')' or space, whichever comes
                    // later, so keywords such as DISTINCT or TOP (5) are skipped. For " TOP 10 a"
                    // the last space is at offset 7, leaving " a".
                    string sTeste = sStatement.Substring(SelectPosition, TransformSQL);
                    if (sTeste.Contains("["))
                    {
                        TransformSQL = sTeste.IndexOf("[");
                    }
                    else if (sTeste.Contains(")") && sTeste.Contains(" "))
                    {
                        TransformSQL = sTeste.LastIndexOf(")") > sTeste.LastIndexOf(" ") ? sTeste.LastIndexOf(")") : sTeste.LastIndexOf(" ");
                    }
                    else if (sTeste.Contains(")"))
                    {
                        TransformSQL = sTeste.LastIndexOf(")");
                    }
                    else if (sTeste.Contains(" "))
                    {
                        TransformSQL = sTeste.LastIndexOf(" ");
                    }

                    // A cut at offset 0 is ignored, leaving the position just after SELECT.
                    if (TransformSQL > 0)
                    {
                        SelectPosition += TransformSQL;
                    }
                }

                sWork = sStatement.Substring(SelectPosition);

                // The end is the last FROM in the remainder. In the bracket and space forms the +1
                // keeps the closing bracket or the space inside the cut, and Trim later drops the
                // space; with no FROM at all the rest of the text is taken.
                if (sWork.ToUpper().Contains("]FROM ["))
                {
                    ColumnListTo = sWork.ToUpper().LastIndexOf("]FROM [") + 1;
                }
                else if (sWork.ToUpper().Contains("]FROM "))
                {
                    ColumnListTo = sWork.ToUpper().LastIndexOf("]FROM ") + 1;
                }
                else if (sWork.ToUpper().Contains(" FROM ["))
                {
                    ColumnListTo = sWork.ToUpper().LastIndexOf(" FROM [") + 1;
                }
                else if (sWork.ToUpper().Contains(" FROM "))
                {
                    ColumnListTo = sWork.ToUpper().LastIndexOf(" FROM ") + 1;
                }
                else if (sWork.ToUpper().Contains("FROM"))
                {
                    ColumnListTo = sWork.ToUpper().LastIndexOf("FROM");
                }
                else
                {
                    ColumnListTo = sWork.Length;
                }

                // ColumnListTo is an offset into sWork, which starts at SelectPosition, so it
                // serves directly as the Substring length.
                ReturnObj = sStatement.Substring(SelectPosition, ColumnListTo).Trim();
            }
            catch
            {
                ReturnObj = string.Empty;
            }

            if (string.IsNullOrEmpty(ReturnObj))
            {
                Default.DSUtilLog("              " + TName + ", Simple query with statement as base(memory).", "_", DSConstantArea.ETLExecutableName,
                                                                                                           39,
                                                                                                           false,
                                                                                                           DSLog.bDebug_on);
            }

            // A list holding an AS alias is rewritten through the comma-splitting and bracketing
            // helpers before it is returned.
            if (DSToolkitBase.DSStringContainsAS(ReturnObj))
            {
                ReturnObj = DSToolkitBase.DSDualBracket(Default.DSSplitColumnCommaWithBracket(ReturnObj));
            }

            return ReturnObj;

        }


        /// <summary>
        /// Returns the bracketed, comma-separated source columns of stmCurr, building or refreshing
        /// its mapping columns on the way. Existing mapped columns are used when present and no
        /// remap reset is pending. Otherwise the data source metadata is loaded and the table's
        /// fields are filtered against the column list. A swallowed exception returns whatever was
        /// built so far.
        /// </summary>
        public static string GetColumnList_byMemo(DSStatement stmCurr)
        {
            string ReturnObj = string.Empty;

            // A nested call made while an "M" marker is on the stack returns empty at once. This
            // return sits before the try, so the finally of this call cannot pop the outer call's
            // marker.
            if (Default.GetColumnList_stack.Contains("M")) { return ReturnObj; }

            bool IsAsterisk = false;

            try
            {
                DSSocket.LineTracker("    GetColumnList_byMemo", DSToolkitBase.LineNumber(), false);


                // Pushed here and popped in the finally, so every path after this point removes
                // it.
                Default.GetColumnList_stack += "M";

                // Stays "*" for asterisk statements, which lets every candidate column pass
                // GetColumnContainedIn.
                string sPotencialColumnList = "*";

                // A load statement already on the object is preferred; otherwise the stored SQL is
                // reduced through Light_Statement.
                string SQLStatement = string.IsNullOrEmpty(stmCurr.Work_LoadStatement) ? DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.Work_LoadStatement;

                IsAsterisk = IsAsteriskColumnList(SQLStatement);

                if (!IsAsterisk)
                {
                    // The control column list is built once and cached on the statement; a second
                    // build is attempted when polishing leaves it empty.
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        stmCurr.Work_CtrlColumnSList = DSCMapping.GetColumnList_byStatement(SQLStatement, stmCurr);

                        PolishingCtrlColumn(stmCurr, false);
                    }

                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        sPotencialColumnList = stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(SQLStatement, stmCurr);
                    }
                    else
                    {
                        sPotencialColumnList = stmCurr.Work_CtrlColumnSList;
                    }
                }

                if (stmCurr != null)
                {
                    if (stmCurr.vStamentColumnsList.Count > 0)
                    {
                        // A first mapping column with no name or named * stands for an unexpanded
                        // list, so all mappings are dropped and rebuilt from metadata below.
                        if (string.IsNullOrEmpty(stmCurr.vStamentColumnsList[0].SourceColumnName) || DSToolkitBase.DSUnBracket(stmCurr.vStamentColumnsList[0].SourceColumnName, false) == "*")
                        {
                            stmCurr.vStamentColumnsList.Clear();
                        }
                    }

                    // Existing mapping columns are filtered against the column list here; the
                    // metadata branch runs when there are none or when Work_Ctrl_RemapReset asks
                    // for a rebuild.
                    if (stmCurr.vStamentColumnsList.Count > 0 && !stmCurr.Work_Ctrl_RemapReset)
                    {

                        if (string.IsNullOrEmpty(sPotencialColumnList))
                        {
                            if (string.IsNullOrEmpty(stmCurr.Work_LoadStatement))
                            {
                                stmCurr.Work_LoadStatement = DSCMapping.Light_Statement(stmCurr.vStatement_SQLStatement);
                            }

                            sPotencialColumnList = ColumnList_SimplesStatement(stmCurr.vStatement_Name_Statement, stmCurr.Work_LoadStatement);
                        }

                        if (!string.IsNullOrEmpty(sPotencialColumnList))
                        {
                            foreach (DSStatementColumns stmColumns in stmCurr.vStamentColumnsList)
                            {
                                if (stmColumns != null)
                                {
                                    try
                                    {
                                        // Each column's transformation is normalised first; the
                                        // label only names the column in a failure log.
                                        stmColumns.TransformSQL = DSCMapping.DsAjustTransformation(" " + DSToolkitBase.DSBracket(stmCurr.vStatement_Name_Statement) + "." + stmColumns.TargetColumnName + ".", stmColumns.TransformSQL);

                                        if (DSCMapping.GetColumnContainedIn(sPotencialColumnList, DSToolkitBase.DSLowerUnBracket(stmColumns.SourceColumnName)))
                                        {
                                            // Duplicates are skipped by a substring test on the
                                            // bracketed name within the list built so far.
                                            if (!ReturnObj.Contains(DSToolkitBase.DSBracket(stmColumns.SourceColumnName)))
                                            {
                                                ReturnObj = ReturnObj + (ReturnObj == "" ? "" : ",") + DSToolkitBase.DSBracket(stmColumns.SourceColumnName);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        else
                        {
                            // With no column list to test against, every mapping column is taken.
                            foreach (DSStatementColumns stmColumns in stmCurr.vStamentColumnsList)
                            {
                                try
                                {
                                    if (!ReturnObj.Contains(DSToolkitBase.DSBracket(stmColumns.SourceColumnName)))
                                    {
                                        ReturnObj = ReturnObj + (ReturnObj == "" ? "" : ",") + DSToolkitBase.DSBracket(stmColumns.SourceColumnName);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        DSDatasource dataSource_aux = null;


                        // When the shared cache lacks this source, its metadata is deserialised
                        // from the stored JSON. If the data source lookup fails, the exception
                        // reaches the outer catch and the result stays empty.
                        if (Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key))
                        {
                            dataSource_aux = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];

                            if (!string.IsNullOrEmpty(dataSource_aux.vDataSource_DictionaryMetadada))
                            {
                                dataSource_aux.JsonToDSRoot();
                            }
                        }

                        // If the cache holds other sources but still not this one, the source is
                        // mapped outside the interactive interface; inside it, only a log entry is
                        // written.
                        if (Default.metadataObj.Count > 0 && !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key))
                        {
                            if (!DSConstantArea.IsActiveInterface)
                            {
                                DSDatasource.MappingDatasource(false, stmCurr.vStatement_DataSource_Key);
                            }
                            else
                            {
                                Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", @@@@@@@@@@@@@@@@@@@@.", "_", DSConstantArea.ETLExecutableName,
                                                                                                                39,
                                                                                                                false,
                                                                                                                DSLog.bDebug_on);
                            }
                        }

                        GenericRoot dataSource = null;

                        if (Default.metadataObj.Count > 0 && Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key))
                        {
                            dataSource = Default.metadataObj[stmCurr.vStatement_DataSource_Key];
                        }

                        if (dataSource != null && dataSource.tables.Count > 0)
                        {
                            // This value is immediately replaced by the table name read from the
                            // statement itself, without brackets.
                            string sTName_SrcOld = (stmCurr.vStatement_DsSchemaName != "" ? stmCurr.vStatement_DsSchemaName + "." : "").Replace("dbo.", "") + stmCurr.vStatement_DsTableName;

                            sTName_SrcOld = DSToolkitBase.DSUnBracket(DSStatement.GetOriginalTableFromStatement(stmCurr), false);

                            if (!string.IsNullOrEmpty(sTName_SrcOld))
                            {
                                // For complex queries, a MySQL, MariaDB, Oracle or PostgreSQL
                                // statement gets its table from a dialect-specific routine. Other
                                // types leave ctTable null and fall through to the name lookup.
                                bool IsItQueryComplex = IsQueryComplex((string.IsNullOrEmpty(stmCurr.Work_LoadStatement) ? stmCurr.vStatement_SQLStatement : stmCurr.Work_LoadStatement), stmCurr);
                                DsTable ctTable = null;

                                if (IsItQueryComplex)
                                {
                                    switch ((DataSource_Type)stmCurr.vStatement_StatementType)
                                    {
                                        case DataSource_Type.MYSQL:
                                        case DataSource_Type.MARIADB:
                                            ctTable = DSCMySqlLoad.GetTableFromStatementMySQL(stmCurr);
                                            break;
                                        case DataSource_Type.ORACLE:
                                            ctTable = DSCOracleLoad.GetTableFromStatementOracle(stmCurr);
                                            break;
                                        case DataSource_Type.POSTGRES:
                                            ctTable = RENBELIXPostgresLoad.GetTableFromStatementPostgres(stmCurr);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    sTName_SrcOld = DSToolkitBase.DSUnBracket(DSStatement.GetOriginalTableFromStatement(stmCurr), false);
                                }


                                // Looks the table up by name, ignoring brackets, then by the part
                                // after the first dot, so "sales.orders" can match a table keyed
                                // "orders".
                                ctTable = ctTable ?? dataSource.tables.FirstOrDefault(t => DSToolkitBase.DSUnBracket(t.Key, true) == DSToolkitBase.DSUnBracket(sTName_SrcOld, true)).Value;

                                if (ctTable == null && sTName_SrcOld.Contains("."))
                                {
                                    ctTable = dataSource.tables.FirstOrDefault(t => DSToolkitBase.DSUnBracket(t.Key, true) == DSToolkitBase.DSUnBracket(sTName_SrcOld.Substring(sTName_SrcOld.IndexOf(".") + 1), true)).Value;
                                }
                                // The column list is recomputed from the SQL text here, replacing
                                // the one chosen earlier.
                                sPotencialColumnList = ColumnList_SimplesStatement(stmCurr.vStatement_Name_Statement, SQLStatement);

                                if (ctTable != null && ctTable.fields.Count > 0)
                                {
                                    ReturnObj = string.Empty;


                                    // Collects the metadata fields named in the column list, in
                                    // metadata order.
                                    foreach (DsField metaColumn in ctTable.fields)
                                    {
                                        if (DSCMapping.GetColumnContainedIn(sPotencialColumnList, DSToolkitBase.DSLowerUnBracket(metaColumn.name)))
                                        {
                                            if (!ReturnObj.Contains(DSToolkitBase.DSBracket(metaColumn.name)))
                                            {
                                                ReturnObj = ReturnObj + (ReturnObj == "" ? "" : ",") + DSToolkitBase.DSBracket(metaColumn.name);
                                            }
                                        }
                                    }

                                    //Copy Structure to CtrlColumn
                                    if (!string.IsNullOrEmpty(ReturnObj) & IsAsterisk)
                                    {
                                        // For an asterisk query with no control types yet, the
                                        // metadata list becomes the control column list. Splitting
                                        // at "],[" turns "[a],[b]" into "[a]" and "[b]" without
                                        // cutting at commas inside brackets.
                                        if (stmCurr.Work_CtrlColumnType.Count == 0 || (stmCurr.Work_CtrlColumnType.Count == 1 && string.IsNullOrEmpty(stmCurr.Work_CtrlColumnType[0])))
                                        {
                                            stmCurr.Work_CtrlColumnName = ReturnObj.Replace("],[", "];[").Split(';').ToList();
                                            stmCurr.Work_CtrlColumnSList = ReturnObj;

                                            // Mapping columns are created when none exist or
                                            // StructuralInspector is on, and Work_Ctrl_Remapping
                                            // is then set for later calls.
                                            if (stmCurr.vStamentColumnsList.Count == 0 || StructuralInspector)
                                            {
                                                CreateMappingColumns(ref stmCurr, stmCurr.Work_Ctrl_Remapping);
                                                stmCurr.Work_Ctrl_Remapping = true;
                                            }

                                            DSCMapping.ColumnListExpandingExplicitly(stmCurr, false);
                                        }
                                    }
                                }
                                // A count mismatch between control names and mapping columns flags
                                // a column reset, which triggers the full rebuild below; both
                                // reset flags are cleared before the rebuild runs.
                                if (!stmCurr.Work_Ctrl_ColumnReset && stmCurr.Work_CtrlColumnName.Count() != stmCurr.vStamentColumnsList.Count)
                                {
                                    stmCurr.Work_Ctrl_ColumnReset = true;
                                }
                                if (stmCurr.vStamentColumnsList.Count == 0 || stmCurr.Work_Ctrl_ColumnReset)
                                {
                                    stmCurr.Work_Ctrl_RemapReset = stmCurr.Work_Ctrl_ColumnReset = false;

                                    CreateMappingColumns(ref stmCurr, true);
                                    BuildCtrlColumn(stmCurr);
                                    PolishingCtrlColumn(stmCurr, false);
                                }
                                if (stmCurr.vStamentColumnsList.Count > 0)
                                {
                                    ReturnObj = string.Empty;

                                    // The result is rebuilt from the mapping columns, and
                                    // Ctrl_Exist marks those the column list still names;
                                    // ClearColumnsList then removes the unmarked ones.
                                    foreach (DSStatementColumns stmColumns in stmCurr.vStamentColumnsList)
                                    {
                                        if (DSCMapping.GetColumnContainedIn(sPotencialColumnList, DSToolkitBase.DSLowerUnBracket(stmColumns.SourceColumnName)))
                                        {
                                            stmColumns.Ctrl_Exist = true;

                                            if (!ReturnObj.Contains(DSToolkitBase.DSBracket(stmColumns.SourceColumnName)))
                                            {
                                                ReturnObj = ReturnObj + (ReturnObj == "" ? "" : ",") + DSToolkitBase.DSBracket(stmColumns.SourceColumnName);
                                            }
                                        }
                                        else
                                        {
                                            stmColumns.Ctrl_Exist = false;
                                        }
                                    }
                                }

                                ClearColumnsList(stmCurr);
                            }


                            if (!string.IsNullOrEmpty(ReturnObj))
                            {
                                Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", Simple query with Active List (memory - root).", "_", DSConstantArea.ETLExecutableName,
                                                                                                               39,
                                                                                                               false,
                                                                                                               DSLog.bDebug_on);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            finally
            {
                // Pops this call's "M" marker even when an exception was swallowed.
                DSCMapping.Remove_List_stack(stmCurr, "M");
            }

            return ReturnObj;

        }

        /// <summary>
        /// Removes every mapping column whose Ctrl_Exist is false and deletes the persisted ones
        /// from the StatementColumn table in a single statement. Columns with a key of 0 or less
        /// are only dropped from memory.
        /// </summary>
        private static void ClearColumnsList(DSStatement stmCurr)
        {
            bool stopLoop = true;
            string str_StatementColumn_Key = string.Empty;
            // Removing from a List inside its own foreach would throw, so each removal breaks out
            // and the scan restarts, until one full pass removes nothing.
            while (stopLoop)
            {
                stopLoop = false;

                foreach (DSStatementColumns stmColumns in stmCurr.vStamentColumnsList)
                {
                    if (!stmColumns.Ctrl_Exist)
                    {
                        if (stmColumns.StatementColumn_Key > 0)
                        {
                            // Keys are integers, so the joined text, such as "12,15", forms a
                            // plain numeric IN list.
                            str_StatementColumn_Key += $"{(string.IsNullOrEmpty(str_StatementColumn_Key) ? "" : ",")}{stmColumns.StatementColumn_Key}";
                        }

                        stopLoop = true;
                        stmCurr.vStamentColumnsList.Remove(stmColumns);
                        break;
                    }
                }
            }

            // No DELETE is issued when no persisted column was removed.
            if (!string.IsNullOrEmpty(str_StatementColumn_Key))
            {
                MetaDataSystem.ExecuteNonQuery("DELETE FROM [StatementColumn] WHERE [StatementColumn_Key] IN (" + str_StatementColumn_Key + ")", MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, null, false);
            }
        }

        /// <summary>
        /// Returns sTransformation with CHAR(max) casts patched. Null or empty input is returned
        /// unchanged, and sLabel is used only in the failure log.
        /// </summary>
        public static string DsAjustTransformation(string sLabel, string sTransformation)
        {
            if (!string.IsNullOrEmpty(sTransformation))
            {
                try
                {

                    // This exact, case-sensitive fragment empties the whole transformation, which
                    // then skips the replacement below.
                    if (sTransformation.Contains("Char(max)), max"))
                    {
                        sTransformation = string.Empty;
                    }

                    // The leading space keeps VARCHAR(MAX) and NCHAR(MAX) from matching. "
                    // CHAR(MAX)" in any case becomes " Varchar(max)", so "CAST(x AS char(max))"
                    // turns into "CAST(x AS Varchar(max))".
                    if (sTransformation.ToLower().Contains(" char(max)"))
                    {
                        sTransformation = DSToolkitBase.DSReplace(sTransformation, " Char(max)", " Varchar(max)", StringComparison.CurrentCultureIgnoreCase);
                    }
                }
                catch (Exception exception)
                {
                    Default.DSUtilLog("              " + sLabel + ", Failure in the final column transformation assembly..", Default.GetExceptionInformation(exception),
                                                                                                                                 DSConstantArea.ETLExecutableName,
                                                                                                                                 39,
                                                                                                                                 false,
                                                                                                                                 DSLog.bDebug_on);

                    sTransformation = "";
                }

            }

            return sTransformation;
        }

        /// <summary>
        /// Builds the connection string for a data source on first use and stores it on the data
        /// source entry, so later calls return the stored value.
        /// </summary>
        public static string GetConnectionStrings(int DataSource_Key)
        {
            string returnObj;

            if (string.IsNullOrEmpty(Default.dicDataSource[DataSource_Key].vDataSource_ConnectionStrings))
            {
                returnObj = DSToolkit.MountConnectionStrings(Default.dicDataSource[DataSource_Key]);

                Default.dicDataSource[DataSource_Key].vDataSource_ConnectionStrings = returnObj;
            }

            returnObj = Default.dicDataSource[DataSource_Key].vDataSource_ConnectionStrings;
            return returnObj;
        }


        /// <summary>
        /// True when ColumnName appears in ColumnsList as a whole name: bracketed, or bounded by
        /// commas, spaces, a leading dot or the ends of the list. A "*" or asterisk list accepts
        /// every name and an empty list accepts none. The list is lower-cased but ColumnName is
        /// not, so callers pass it lower-cased. For "a.id, name", "id" matches through ".id,".
        /// </summary>
        public static bool GetColumnContainedIn(string ColumnsList, string ColumnName)
        {
            string sColumnsList = ColumnsList.ToLower();

            if (DSToolkitBase.DSUnBracket(sColumnsList, false) == "*") { return true; }
            if (string.IsNullOrEmpty(sColumnsList)) { return false; }

            bool retorno = true;

            if (IsAsteriskColumnList(sColumnsList)) { return retorno; }


            // The non-short-circuit & evaluates every test; the name counts as absent only when
            // all of them fail.
            if (!sColumnsList.Contains(DSToolkitBase.DSBracket(ColumnName)) &
                !sColumnsList.Contains("," + DSToolkitBase.DSUnBracket(ColumnName, false) + ",") &
                !sColumnsList.Contains("." + DSToolkitBase.DSUnBracket(ColumnName, false) + ",") &
                !sColumnsList.Contains("." + DSToolkitBase.DSUnBracket(ColumnName, false) + " ") &
                !sColumnsList.Contains("," + DSToolkitBase.DSUnBracket(ColumnName, false) + " ") &
                !sColumnsList.Contains(" " + DSToolkitBase.DSUnBracket(ColumnName, false) + ",") &
                !sColumnsList.Contains(" " + DSToolkitBase.DSUnBracket(ColumnName, false) + " ") &
                !sColumnsList.StartsWith(DSToolkitBase.DSUnBracket(ColumnName, false) + ",") &
                !sColumnsList.StartsWith(DSToolkitBase.DSUnBracket(ColumnName, false) + " ") &
                !sColumnsList.EndsWith("," + DSToolkitBase.DSUnBracket(ColumnName, false)) &
                !sColumnsList.EndsWith(" " + DSToolkitBase.DSUnBracket(ColumnName, false)) &
                !sColumnsList.EndsWith("." + DSToolkitBase.DSUnBracket(ColumnName, false)) &
                !sColumnsList.StartsWith(" " + DSToolkitBase.DSUnBracket(ColumnName, false)) &
                !sColumnsList.Equals(DSToolkitBase.DSUnBracket(ColumnName, false)))
            {
                retorno = false;
            }

            return retorno;
        }


        /// <summary>
        /// True when DECIMAL or NUMERIC appears anywhere in the type name, in any case; null gives
        /// false.
        /// </summary>
        public static bool GetTypeWithPrecision(string type)
        {
            if (type == null) { return false; }
            string vType = type.ToUpper();

            return vType.Contains("DECIMAL") || vType.Contains("NUMERIC");
        }

        /// <summary>
        /// True for types written without a size. Matching is by substring, so BIGINT,
        /// SMALLDATETIME and NTEXT are covered by INT, DATE and TEXT; null gives false.
        /// </summary>
        public static bool GetTypeWithoutSize(string type)
        {
            if (type == null) { return false; }
            string vType = type.ToUpper();

            return vType.Contains("INT") || vType.Contains("DATE") || vType.Contains("TIME") || vType.Contains("TEXT") || vType.Contains("BIT") || vType.Contains("UNIQUEI") || vType.Contains("REAL") || vType.Contains("IMAGE") || vType.Contains("FLOAT") || vType.Contains("MONEY") || vType.Contains("XML");
        }

        /// <summary>
        /// Maps a SQL type name to a one-letter format, C by default. The date and time test runs
        /// first, so "datetime" gives T while "timestamp" stays C. Bit, int types and real give I,
        /// image gives G, and numeric, money and float give N; decimal stays C.
        /// </summary>
        public static string GetBasicFormat(string SQLType)
        {
            string returnObj = "C";

            if (SQLType.ToLower() != "timestamp" && (SQLType.ToLower().Contains("date") || SQLType.ToLower().Contains("time")))
            {
                returnObj = "T";
            }
            else if (SQLType.ToLower().Equals("bit"))
            {
                returnObj = "I";
            }
            else if (SQLType.ToLower().Equals("image"))
            {
                returnObj = "G";
            }
            else if ((SQLType.ToLower().Contains("int") || SQLType.ToLower().Equals("real")))
            {
                returnObj = "I";
            }
            else if (SQLType.ToLower().Contains("numer") || SQLType.ToLower().Contains("money") || SQLType.ToLower().Equals("float"))
            {
                returnObj = "N";
            }

            return returnObj;
        }

        /// <summary>
        /// Decides whether a statement needs dialect-specific parsing and caches the answer on
        /// Work_IsComplex as 1 or 0, with -1 meaning not yet computed. Any of these makes it
        /// complex: no FROM, a GROUP BY, a JOIN or UNION with more than one FROM, or more than
        /// three SELECTs and FROMs. More than one of each with no table name on the statement also
        /// counts, as does an asterisk list with a comma or " as ".
        /// </summary>
        public static bool IsQueryComplex(string SQLStatement, DSStatement stmCurr)
        {
            // Verifica o cache primeiro
            if (stmCurr.Work_IsComplex > -1)
                return stmCurr.Work_IsComplex == 1;

            // Schema-qualified name with "dbo." dropped, so "dbo.orders" becomes "orders"; an
            // empty result enables the first rule below.
            string originalTableName = (stmCurr == null ? "" : (stmCurr.vStatement_DsSchemaName != "" ? stmCurr.vStatement_DsSchemaName + "." : "").Replace("dbo.", "") + stmCurr.vStatement_DsTableName);

            int iCountNSelect = Default.DSStringOccur(SQLStatement.ToUpper(), "SELECT");
            int iCountNFrom = Default.DSStringOccur(SQLStatement.ToUpper(), "FROM");



            // A plain "SELECT a FROM x JOIN y ON ..." has a single FROM, so the JOIN alone does
            // not make it complex; "SELECT a FROM t GROUP BY a" is complex through its GROUP BY.
            bool Work_Return = ((iCountNSelect > 1 && iCountNFrom > 1 && string.IsNullOrEmpty(originalTableName)) ||
                                                                (IsAsteriskColumnList(SQLStatement) && (SQLStatement.Contains(",") || SQLStatement.ToLower().Contains(" as ")))) ||
                                                                 (iCountNSelect > 3 && iCountNFrom > 3) ||
                                                                 (SQLStatement.ToUpper().Contains("JOIN") && iCountNFrom > 1) ||
                                                                 (Default.DSStringOccur(SQLStatement.ToUpper(), "GROUP BY") >= 1) ||
                                                                 ((SQLStatement.ToUpper().Contains("UNION") && iCountNFrom > 1)) ||
                                                                 !SQLStatement.ToUpper().Contains("FROM");

            // Armazena o resultado no cache do stmCurr
            stmCurr.Work_IsComplex = Work_Return ? 1 : 0;

            return Work_Return;
        }


        public static void NormalizeLengthPrecisionScale(ref string sMpgColumn_Scle, ref string sMpgColumn_Prcs, ref string sMpgColumn_Lgth)
        {
            // Null or empty values become "0". A decimal's size "precision,scale", such as
            // "10,2", keeps its precision as the length; other values are passed through
            // unvalidated.
            if (string.IsNullOrEmpty(sMpgColumn_Lgth))
            { sMpgColumn_Lgth = "0"; }
            else if (sMpgColumn_Lgth.Contains(","))
            { sMpgColumn_Lgth = sMpgColumn_Lgth.Split(',')[0].Trim(); }
            // Precision and scale are only defaulted and never split, so a "10,2" passed as
            // precision stays as it is.
            if (string.IsNullOrEmpty(sMpgColumn_Prcs))
            { sMpgColumn_Prcs = "0"; }
            if (string.IsNullOrEmpty(sMpgColumn_Scle))
            { sMpgColumn_Scle = "0"; }
        }
        #endregion
    }
}
