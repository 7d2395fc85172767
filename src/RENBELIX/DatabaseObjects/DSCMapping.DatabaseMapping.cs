/*
 * Static DSCMapping helpers that prepare the column list and column types of a load statement (a
 * DSStatement) for mapping, and rewrite the SQL text to match. BuildColumnList picks the text to
 * search and builds Work_CtrlColumnSList, either from the statement's column dictionary or from
 * the statement itself. BuildCtrlColumn then splits that string into Work_CtrlColumnName, and
 * PolishingCtrlColumn strips aliases, qualifiers and expressions from each name before rebuilding
 * the string and Work_CtrlColumnType from vStamentColumnsList. ColumnListExpandingExplicitly puts
 * that list in place of a '*' in Work_LoadStatement. Work_Ctrl_ColumnReset tells these methods
 * when the list must be rebuilt, and several helpers write shared static fields on Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Drawing;
using System.Data;
using System.Data.SQLite;
using Google.Protobuf.WellKnownTypes;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using ColumnDefinition = Microsoft.SqlServer.TransactSql.ScriptDom.ColumnDefinition;




namespace EvveRo.RENBELIX.DatabaseObjects
{
    #region DatabaseMapping

    public partial class DSCMapping
    {
        /// <summary>
        /// [removing the [] )] from the column type and/or defining the maximum column size.
        /// </summary>
        /// <param name="Column_Type"></param>
        /// <param name="Column_Lgth"></param>
        /// <param name="Column_Prcs"></param>
        /// <param name="Column_Scle"></param>
        /// <returns></returns>
        public static string AdjustingSize(string Column_Type, Int32 Column_Lgth, Int32 Column_Prcs, Int32 Column_Scle)
        {
            string Work_Result = string.Empty;

            // Every test below runs on the lower-cased type, so the returned type is lower case
            // too; a null type throws here. The branches are tried in order, so "bigint" or
            // "datetime2" hit the first (no size) branch before any other test.
            Column_Type = Column_Type.ToLower();

            // Remover o size dos tipos que não tem tamanho ou o size é irrelevante como o datetime ou money. e no caso do INT isto não afeta o funcionamento o retorno neste caso é informação na tela.
            if (Column_Type.Contains("date") || Column_Type.Contains("time") || Column_Type.Equals("bit") || Column_Type.Equals("image") || Column_Type.Contains("int") || Column_Type.Equals("real") || Column_Type.Contains("money") || Column_Type.Equals("float") || Column_Type.Equals("text")) { Work_Result = string.Empty; }
            // Definir a quantidade de casas decimais.
            else if (Column_Type.Contains("numer") || Column_Type.Contains("decimal"))
            {
                // Scale is kept only when 0 < scale < precision; otherwise it becomes 0. Example:
                // precision 18, scale 2 gives "(18,2)"; precision 10, scale 10 gives "(10,0)".
                Work_Result = (Column_Scle > 0) && (Column_Scle < Column_Prcs) ? "(" + Column_Prcs.ToString().Trim() + "," + Column_Scle.ToString().Trim() + ")" : "(" + Column_Prcs.ToString().Trim() + ",0)";
            }
            // Definir o tamanho da coluna
            else if (Column_Type.Contains("char") || Column_Type.Contains("bina"))
            {
                // Lengths from 1 to 7999 are written out; 0, negative or 8000 and above become
                // "(max)". Example: varchar with length 9000 gives "varchar(max)".
                Work_Result = (Column_Lgth > 0) && (Column_Lgth < 8000) ? "(" + Column_Lgth.ToString().Trim() + ")" : "(max)";
            }

            // Any size already in the type, from its first "(" onward, is dropped before the new
            // suffix is added. Example: "DECIMAL(18, 2)" with precision 12 and scale 4 becomes
            // "decimal(12,4)". A type that matches no branch keeps no size.
            Column_Type = (Column_Type.Contains("(") ? Column_Type.Substring(0, Column_Type.IndexOf("(")) : Column_Type) + Work_Result;
            return Column_Type;
        }

        /// <summary>
        /// Normalizes a column type by removing the spaces around commas and the comma after a closing parenthesis.
        /// </summary>
        /// <param name="SQLType"></param>
        /// <returns>Returns the normalized column type.</returns>
        public static string AjustColumnType(string SQLType)
        {
            // Spaces around commas are removed only when " ," occurs; a string that has only ", "
            // is returned with its spaces.
            if (SQLType.Contains(" ,"))
            {
                while ((SQLType.Contains(" ,")) || (SQLType.Contains(", ")))
                {
                    // One Replace pass does not clear runs of spaces: "a  ,b" becomes "a ,b" after
                    // one pass, so the loop repeats until neither pattern is left.
                    SQLType = SQLType.Replace(" ,", ",").Replace(", ", ",");
                }
            }
            if (SQLType.Contains("),"))
            {
                // Example: "decimal(18,2)," becomes "decimal(18,2)"; "),),"-style runs are also
                // cleared by the loop.
                while (SQLType.Contains("),")) { SQLType = SQLType.Replace("),", ")"); }
            }


            return SQLType;
        }  

        /// <summary>
        /// Apply verification in the words defined as idle. search for the acronyms and return true or false.
        /// DSToolkit.UnsupportedStatement(txtSQL.Text.Replace(Environment.NewLine, " "), "DISTINCT)
        /// </summary>
        /// <param name="sStatement"></param>
        /// <param name="sWord"></param>
        /// <returns>true or false</returns>
        public static bool UnsupportedFunction(string sStatement, string sWord)
        {
            Boolean Work_Result = false;
            // Only the statement is upper-cased, so sWord must already be upper case to match. A
            // statement without FROM always returns false.
            if ((sStatement.ToUpper().Contains(sWord)) && (sStatement.ToUpper().Contains("FROM")))
            {
                // The word counts only when it follows the last FROM. Example: in "SELECT A FROM T
                // ORDER BY A" with "ORDER", the last FROM is at 9 and "ORDER " at 16, so the
                // result is true; in "SELECT DISTINCT A FROM T" with "DISTINCT" it is false.
                Int32 x = sStatement.ToString().ToUpper().LastIndexOf("FROM");
                if ((sStatement.ToString().ToUpper().LastIndexOf(sWord + " ") > x)) { Work_Result = true; }
                if ((Default.bDSMappedTable) && (sStatement.ToString().ToUpper().LastIndexOf(sWord + " ") > x)) { Work_Result = true; }
                // With Default.bDSMappedTable set, the word no longer needs a trailing space, so a
                // word glued to the next token after the last FROM also counts.
                if ((Default.bDSMappedTable) && (sStatement.ToString().ToUpper().LastIndexOf(sWord) > x)) { Work_Result = true; }

                if (Work_Result)
                {
                    // A match is also reported through MergeMessageResult, with the current line
                    // number and Default.DSinfo_TableName in the message.
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 0818.{0}]|| " +
                        "Unsupported Function in this source:", DSToolkitBase.LineNumber()) + Default.DSinfo_TableName, false);
                }
            }
            return Work_Result;
        }

        /// <summary>
        /// Writes one line of the column detail table to the log: Type 1 writes sDetails as a row,
        /// Type 2 a 122-dash rule, and any other value the header block (rule, headings, rule),
        /// ignoring the passed sDetails.
        /// </summary>
        public static void DisplayInfoStructure(int Type, string sDetails = "")
        {
            switch (Type)
            {
                case 1:
                    Default.DSUtilLog("                " + sDetails
                            , "_", DSConstantArea.ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false);
                    break;
                case 2:
                    Default.DSUtilLog("                " + new string('-', 122)
                            , "_", DSConstantArea.ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false);
                    break;
                default:
                    Default.DSUtilLog("                " + new string('-', 122)
                            , "_", DSConstantArea.ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false);

                    // Each heading is padded with spaces and then cut to a fixed width (50, then
                    // 20, 20 and 20), so the columns line up however long the heading text is.
                    sDetails = "|" + ("Column Name" + new string(' ', 50)).Substring(0, 50) + " | "
                                    + ("Source Type" + new string(' ', 20)).Substring(0, 20) + "| "
                                    + ("ETL Type" + new string(' ', 20)).Substring(0, 20) + " | "
                                    + ("Size details" + new string(' ', 20)).Substring(0, 20) + "  |  ";
                    Default.DSUtilLog("                " + sDetails
                        , "_", DSConstantArea.ETLExecutableName, 39
                        , false, DSLog.bDebug_on, false);

                    Default.DSUtilLog("                " + new string('-', 122)
                        , "_", DSConstantArea.ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false);
                    break;
            }

        }

        /// <summary>
        /// Extracting the column settings. ex. col_x | col_y separating the arrays on the screen.
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void ColumnConvert(DSStatement stmCurr)
        {
            // The source-target column string is split on ';'. Each entry is expected to hold
            // "name|type"; the results go into static fields on Default that other code reads.
            Default.DSCNTGetTConvet = stmCurr.vStatement_SourceTargetColumns.ToString();
            Default.ChangLstColumn = Default.DSCNTGetTConvet.ToString().Split(';').ToList();

            Default.DS_ChangLstColumn = string.Empty;
            // ConvetColumn is cleared so repeated calls do not pile up entries from earlier
            // statements.
            Default.ConvetColumn.Clear();
            for (int i = 0; i <= Default.ChangLstColumn.Count - 1; i++)
            {
                // Empty entries and entries without '|' are skipped and stay in ChangLstColumn
                // unchanged, not upper-cased.
                if ((Default.ChangLstColumn[i] != "") && (Default.ChangLstColumn[i].Contains("|")))
                {
                    // Example: "colA|int;colB|varchar;" adds ["colA","int"] and ["colB","varchar"]
                    // to ConvetColumn, rewrites the entries to "COLA" and "COLB", and builds
                    // ";COLA;COLB".
                    Default.ConvetColumn.Add(Default.ChangLstColumn[i].Split('|'));
                    // Reconstruindo apenas com os nome das coluna as colunas origem ignorando o type.
                    Default.ChangLstColumn[i] = Default.ChangLstColumn[i].Substring(0, Default.ChangLstColumn[i].IndexOf('|')).ToUpper();
                    Default.DS_ChangLstColumn = Default.DS_ChangLstColumn + ";" + Default.ChangLstColumn[i].ToUpper();
                }
            }
            // A closing ';' is added only when at least one name was collected, so each name is
            // framed by semicolons, as in ";COLA;COLB;"; no names leaves the field empty.
            Default.DS_ChangLstColumn = Default.DS_ChangLstColumn+(string.IsNullOrEmpty(Default.DS_ChangLstColumn)?"":";");


            // An entry such as "|int" adds an empty name, giving ";;" in the string; this
            // collapses it.
            Default.DS_ChangLstColumn = Default.DS_ChangLstColumn.Replace(";;",";");
        }

        /// <summary>
        /// Explicit definitions of columns in the (*) 
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void ColumnListExpandingExplicitly(DSStatement stmCurr,  bool Force = false)
        {

            // Nothing is rewritten unless the statement is flagged for remapping or Force is
            // passed; the closing log check still runs.
            if(stmCurr.Work_Ctrl_Remapping || Force)
            {
                if (!IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                {
                    // When IsAsteriskColumnList is false, the list must pass ValidCtrColumnLst and
                    // be non-empty, or the method returns before any rewrite and without logging.
                    if (!ValidCtrColumnLst(stmCurr, Light_Statement(stmCurr.Work_LoadStatement))) { return; }
                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)) { return; }
                }

                string SQLSpecialChar = " ";
                string SQLProcedure = stmCurr.Work_LoadStatement;
                string SQLTemp = string.Empty;

                // For "SELECT * FROM (...)" the outer part up to the first "(" is set aside in
                // SQLTemp, so only the inner query is searched and rewritten, and the outer "*"
                // stays.
                if (stmCurr.Work_LoadStatement.Replace(" ", "").ToUpper().StartsWith("SELECT*FROM("))
                {
                    SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf("("));
                    SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf("("));
                }

                // These patterns spot a '*' with or without surrounding spaces or a following
                // bracket.
                if (SQLProcedure.Contains(SQLSpecialChar + "*" + SQLSpecialChar) || //SELECT * FROM
                    SQLProcedure.Contains(SQLSpecialChar + "*[") ||   //SELECT *[COLUMN] FROM
                    SQLProcedure.Contains("*" + SQLSpecialChar) || //SELECT*FROM
                    SQLProcedure.Contains("*[") ||   //SELECT*[COLUMN] FROM
                    SQLProcedure.Contains("SELECT" + "*" + "FROM"))
                {
                    // The simple path runs only when DSStringOccur counts a single '*' in the
                    // searched part and a list exists; any other case goes through the
                    // pattern-by-pattern rewrite below.
                    if ((Default.DSStringOccur(SQLProcedure, "*") == 1) && (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                    {
                        // The star is padded with spaces, double padding is collapsed, and " * "
                        // is replaced by the padded list. Example: "SELECT * FROM T" with list
                        // "[A],[B]" becomes "SELECT [A],[B] FROM T"; with the "FROM (" split,
                        // "SELECT * FROM (SELECT * FROM T) X" becomes "SELECT * FROM (SELECT
                        // [A],[B] FROM T) X".
                        stmCurr.Work_LoadStatement = SQLTemp + SQLProcedure
                                        .Replace("*", SQLSpecialChar + "*" + SQLSpecialChar)
                                        .Replace(SQLSpecialChar + SQLSpecialChar + "*" + SQLSpecialChar + SQLSpecialChar, SQLSpecialChar + "*" + SQLSpecialChar)
                                        .Replace(SQLSpecialChar + "*" + SQLSpecialChar, SQLSpecialChar + "" + stmCurr.Work_CtrlColumnSList + "" + SQLSpecialChar);
                    }
                    else
                    {
                        // A space-free upper-case copy is used only to detect patterns; the
                        // rewrites below work on Work_LoadStatement itself.
                        string SQLValidation = stmCurr.Work_LoadStatement.Replace(SQLSpecialChar, string.Empty).ToUpper();
                        // The third test also covers the first two: any statement starting with
                        // "SELECT*" once spaces are removed takes this branch.
                        if (SQLValidation.StartsWith("SELECT*FROM(") ||
                            SQLValidation.StartsWith("SELECT*FROM[") ||
                            SQLValidation.StartsWith("SELECT*"))
                        {
                            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                            {
                                // The text around the first '*' is kept, and only that star is
                                // replaced by the padded list.
                                SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf("*"));
                                SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf("*") + 1);
                                stmCurr.Work_LoadStatement = SQLTemp + SQLSpecialChar + stmCurr.Work_CtrlColumnSList + SQLSpecialChar + SQLProcedure;
                                SQLValidation = stmCurr.Work_LoadStatement;
                            }
                        }
                        else
                        {
                            // Each pass below replaces the '*' of one "*," with the padded list
                            // and keeps the comma, repeating while the space-free statement still
                            // contains "*,".
                            string SQLfind = "*,";
                            if (SQLValidation.Contains(SQLfind))
                            {
                                while (stmCurr.Work_LoadStatement.Replace(SQLSpecialChar, "").Contains(SQLfind) && (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                                {
                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace("*" + SQLSpecialChar, "*");
                                    if (stmCurr.Work_LoadStatement.Contains(SQLfind))
                                    {
                                        if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                                        {
                                            // SQLTemp stops just before the '*' and SQLProcedure
                                            // starts at the comma, so only the star is dropped.
                                            SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf(SQLfind));
                                            SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf(SQLfind)+ 1);
                                            stmCurr.Work_LoadStatement = SQLTemp + SQLSpecialChar + stmCurr.Work_CtrlColumnSList + SQLSpecialChar + SQLProcedure;
                                        }
                                    }
                                    SQLValidation = stmCurr.Work_LoadStatement;
                                }
                            }

                            SQLfind = "*FROM"; // quando tem mais de um * na qyuery executada ficava ***FROM, removenso o do meio deixa a query correta
                            if (SQLValidation.Contains(SQLfind))
                            {
                                while (stmCurr.Work_LoadStatement.Replace(SQLSpecialChar, "").Contains(SQLfind) && (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                                {
                                    // The regex collapses spaces between '*' and FROM, and spaces
                                    // before the star are removed, so the IndexOf of "*FROM" below
                                    // finds the star next to FROM.
                                    stmCurr.Work_LoadStatement = Regex.Replace(stmCurr.Work_LoadStatement.Replace(SQLSpecialChar + "*", "*"), @"\* +FROM", "*FROM");
                                    if (stmCurr.Work_LoadStatement.Contains(SQLfind))
                                    {
                                        if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                                        {
                                            SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf(SQLfind));
                                            SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf(SQLfind) + 1);
                                            stmCurr.Work_LoadStatement = SQLTemp + SQLSpecialChar + stmCurr.Work_CtrlColumnSList + SQLSpecialChar + SQLProcedure;
                                        }
                                    }
                                    SQLValidation = stmCurr.Work_LoadStatement;
                                }
                            }
                            // Mirror of the "*," case: SQLTemp keeps the comma (index + 1) and
                            // SQLProcedure skips the star (index + 2).
                            SQLfind = ",*";
                            if (SQLValidation.Contains(SQLfind))
                            {
                                // This loop tests SQLValidation, which is set to the rewritten
                                // statement at the end of each pass.
                                while (SQLValidation.Contains(SQLfind) && (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                                {
                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace("*" + SQLSpecialChar, "*");
                                    if (stmCurr.Work_LoadStatement.Contains(SQLfind) && (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                                    {
                                        SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf(SQLfind) + 1);
                                        SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf(SQLfind) + 2);
                                        stmCurr.Work_LoadStatement = SQLTemp + SQLSpecialChar + stmCurr.Work_CtrlColumnSList + SQLSpecialChar + SQLProcedure;
                                    }
                                    SQLValidation = stmCurr.Work_LoadStatement;
                                }
                            }

                            SQLfind = "SELECT*"; // retirar o espaço: SELECT VENDE_DETALHE.*, VENDE_REPORT.SALESQUANTITY

                            if (SQLValidation.Contains(SQLfind))
                            {
                                while (stmCurr.Work_LoadStatement.Replace(SQLSpecialChar, "").Contains(SQLfind))
                                {
                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace(SQLSpecialChar + "*", "*");
                                    if (stmCurr.Work_LoadStatement.Contains(SQLfind))
                                    {
                                        // SQLTemp ends after "SELECT" (IndexOf + length - 1), and
                                        // SQLProcedure starts after the '*', so the list goes
                                        // between them. Unlike the other loops, this one runs even
                                        // when the list is empty, and then the star is simply
                                        // removed.
                                        SQLTemp = stmCurr.Work_LoadStatement.Substring(0, stmCurr.Work_LoadStatement.IndexOf(SQLfind) + SQLfind.Length - 1);
                                        SQLProcedure = stmCurr.Work_LoadStatement.Substring(stmCurr.Work_LoadStatement.IndexOf(SQLfind) + SQLfind.Length);
                                        stmCurr.Work_LoadStatement = SQLTemp + SQLSpecialChar + stmCurr.Work_CtrlColumnSList + SQLSpecialChar + SQLProcedure;
                                    }
                                    SQLValidation = stmCurr.Work_LoadStatement;
                                }
                            }

                        }
                        // SQLValidation replaces the statement here unless it is still only the
                        // space-free upper-case copy of the statement.
                        if (SQLValidation != stmCurr.Work_LoadStatement.Replace(SQLSpecialChar, string.Empty).ToUpper())
                            stmCurr.Work_LoadStatement = SQLValidation;
                    }

                    // The expansion is logged only when the rewritten statement is no longer an
                    // asterisk column list.
                    if (!IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                    {
                        Default.DSUtilLog("              Expanding the list and columns explicitly -> " + stmCurr.Work_CtrlColumnSList
                            , "_", DSConstantArea.ETLExecutableName, 39
                                    , false, DSLog.bDebug_on, false);
                    }
                }
            }

            // This runs whether or not the rewrite above took place, so a statement left without
            // an asterisk list is always logged.
            if (!IsAsteriskColumnList(stmCurr.Work_LoadStatement))
            {
                Default.DSUtilLog("              Fitting the fields, this procedure must have an explicit declaration."
                    , "_", DSConstantArea.ETLExecutableName, 39
                                    , false, DSLog.bDebug_on, false);
            }
            return;
        }

        /// <summary>
        /// Marks the statement columns that belong to the unique key and sets their position in it.
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void BuildTargetPKSequence(DSStatement stmCurr)
        {
            try
            {
                // An empty column list or an empty unique-key string leaves all TargetPK flags as
                // they were.
                if (stmCurr.vStamentColumnsList.Count > 0 && !string.IsNullOrEmpty(stmCurr.vStatement_LoadUKColumns))
                {
                    // The key list is lower-cased, and names are matched in bracketed lower-case
                    // form, so "[code]" does not match inside "[code2]".
                    string lstUKcolumns = Default.DSSplitColumnCommaWithBracket(stmCurr.vStatement_LoadUKColumns.ToLower());
                    foreach (var dsStmntCols in stmCurr.vStamentColumnsList)
                    {
                        // Every column is reset first, so a column dropped from the key loses an
                        // earlier sequence.
                        dsStmntCols.TargetPKSequence = 0;
                        dsStmntCols.TargetPK = false;
                        if (lstUKcolumns.Contains(DSToolkitBase.DSBracket(dsStmntCols.TargetColumnName.ToLower())))
                        {
                            // The 1-based key position is the number of commas before the match
                            // plus one. Example: with "[id],[code]" and column "Code", "[code]" is
                            // at index 5, the prefix "[id],[" has one comma, so TargetPKSequence
                            // is 2.
                            Int32 idx = (lstUKcolumns.IndexOf(DSToolkitBase.DSBracket(dsStmntCols.TargetColumnName.ToLower()))) + 1;
                            Int32 qtd = (DSToolkitBase.DSCharOccur(lstUKcolumns.Substring(0, idx), ',')) + 1;
                            dsStmntCols.TargetPKSequence = qtd;
                            dsStmntCols.TargetPK = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not thrown again; columns handled before the failure keep
                // their new values.
                Default.DSUtilLog("DS Error [997] - BuildTargetPKSequence - " + ex.Message, Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName, 40,
                     DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Basic word search with LINQ for the xColumn query selection within the Working Statement
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void BuildCtrlColumn(DSStatement stmCurr)
        {
            DSSocket.LineTracker("    BuildCtrlColumn");


            // The delimiter must not occur in any column name, or the split would cut a name
            // apart: ';' is used if absent, else '|'.
            string SQLSpecialChar = ";";
            try
            {
                if (stmCurr.Work_CtrlColumnSList.ToString().Contains(SQLSpecialChar))
                {
                    SQLSpecialChar = "|";
                }

                // If '|' is also present, the first character from DSKeyword.PSWSpecialChar that
                // is absent from the list is used; if every one is present, '|' stays.
                if (stmCurr.Work_CtrlColumnSList.ToString().Contains(SQLSpecialChar))
                {
                    for (Int32 i = 0; i < DSKeyword.PSWSpecialChar.Count; i++)
                    {
                        if (!stmCurr.Work_CtrlColumnSList.ToString().Contains(DSKeyword.PSWSpecialChar[i].ToString()))
                        {
                            SQLSpecialChar = DSKeyword.PSWSpecialChar[i].ToString();
                            break;
                        }
                    }
                }

                // The lists are reset and Work_Ctrl_ColumnReset is set before the new names are
                // written.
                ClearCtrlColumn(stmCurr);

                // Each "],[" between names becomes the delimiter, the string is split on it, and
                // every piece is then passed through DSBracket.
                stmCurr.Work_CtrlColumnName = Default.DSSplitColumnCommaWithBracket(stmCurr.Work_CtrlColumnSList).Replace("],[", SQLSpecialChar).Split(SQLSpecialChar.ToCharArray()).ToList();

                for (int i = 0; i < stmCurr.Work_CtrlColumnName.Count; i++)
                {
                    stmCurr.Work_CtrlColumnName[i] = DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[i]);
                }                
            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [998] - BuildCtrlColumn - " + ex.Message, Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName, 40,
                     DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false);
            }
        }

        /// <summary>
        /// Resets both working lists to Default.String_Occurrence, sets Work_Ctrl_ColumnReset so
        /// callers rebuild the list, and sets Work_IsComplex to -1.
        /// </summary>
        public static void ClearCtrlColumn(DSStatement stmCurr)
        {
            stmCurr.Work_CtrlColumnName = stmCurr.Work_CtrlColumnType = Default.String_Occurrence;
            stmCurr.Work_Ctrl_ColumnReset = true;
            stmCurr.Work_IsComplex = -1;
        }

        /// <summary>
        /// Elimporting row by row of the columns cleaned up on the listbox leaving the
        /// polished list
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void PolishingCtrlColumn(DSStatement stmCurr, bool reset = false)
        {
            DSSocket.LineTracker("    PolishingCtrlColumn");


            try
            {
                // The names are split first only when a list string exists and
                // isnull_Work_CtrlColumnName reports no names.
                if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    if (isnull_Work_CtrlColumnName(stmCurr)) BuildCtrlColumn(stmCurr);
                }
                // The OData flag depends on the statement's data source type and is passed to
                // TruncateAfterWord when aliases are cut.
                bool isOdata = EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl
                                .IsOdata((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID);

                // A name count that differs from the dictionary column count forces the list
                // string to be rebuilt at the end.
                if (stmCurr.Work_CtrlColumnName.Count() != stmCurr.vStamentColumnsList.Count)
                {
                    reset = true;
                }

                    Int32 iL = 0;
                for (iL = 0; iL < stmCurr.Work_CtrlColumnName.Count; iL++) // separas as colunas com ,  poderia ser [LOOK em vez de . para separar as colunas??] - fica de olho mais funciona.
                {
                    if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[iL]))
                    {
                        // A bare name is bracketed only when its bracketed form already appears in
                        // the list string.
                        if (!stmCurr.Work_CtrlColumnName[iL].Trim().StartsWith("[") &&
                            (stmCurr.Work_CtrlColumnSList.Contains(stmCurr.Work_CtrlColumnName[iL]))
                            && stmCurr.Work_CtrlColumnSList.Contains(DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[iL])))
                        {
                            stmCurr.Work_CtrlColumnName[iL] = DSToolkitBase.DSBracket(stmCurr.Work_CtrlColumnName[iL]);
                        }

                        //Remover os “ ” que começa um começa antes ou depois do nome do campo, deveria estar estornando como erro de lógica.
                        if (stmCurr.Work_CtrlColumnName[iL].StartsWith(" ") || (stmCurr.Work_CtrlColumnName[iL].EndsWith(" ")))
                        {
                            stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Trim();
                            reset = true;
                        }

                        // Remover do nome da coluna a estrutura que definiam valores nulos do BD de origem.
                        if (stmCurr.Work_CtrlColumnName[iL].ToLower().Contains("(") || (stmCurr.Work_CtrlColumnName[iL].ToLower().Contains(")")))
                        {
                            int countIn = DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], '(');
                            int countOut = DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], ')');
                            // Unbalanced parentheses mean a comma inside a function call split an
                            // expression. The piece is joined onto the next entry and blanked
                            // here. Example: "ISNULL(A" and "0) AS [X]" become "" and "ISNULL(A,0)
                            // AS [X]", which is then processed on the next pass. A last entry that
                            // is unbalanced is simply blanked.
                            if (countIn != countOut)
                            {
                                if (iL < stmCurr.Work_CtrlColumnName.Count - 1)
                                {
                                    stmCurr.Work_CtrlColumnName[iL + 1] = stmCurr.Work_CtrlColumnName[iL] + "," + stmCurr.Work_CtrlColumnName[iL + 1];
                                }
                                stmCurr.Work_CtrlColumnName[iL] = string.Empty;
                                reset = true;
                                continue;
                            }
                        }

                        // For an unbracketed name with a space, the text from the last space on is
                        // kept, the space included. Example: "SUM(A) TOTAL" becomes " TOTAL".
                        if (stmCurr.Work_CtrlColumnName[iL].Contains(" ") && DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], '[') == 0)
                        {
                            stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf(" "));
                            reset = true;
                        }

                        // A '[' after position 0 marks a qualifier or expression in front of a
                        // bracketed name. Example: "T.[Name]" becomes "[Name]".
                        if (stmCurr.Work_CtrlColumnName[iL].LastIndexOf("[") > 0)
                        {
                            stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf("["));
                            reset = true;
                        }

                        if (DSToolkitBase.DSStringContainsAS(stmCurr.Work_CtrlColumnName[iL]))
                        {
                            if (DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], '[') > 1)
                            {
                                // With more than one '[' and an AS directly before a bracket or
                                // after ')', only the last bracketed part, the alias, is kept.
                                if (stmCurr.Work_CtrlColumnName[iL].ToLower().Contains("as[") || (stmCurr.Work_CtrlColumnName[iL].ToLower().Contains("as ["))
                                    || (stmCurr.Work_CtrlColumnName[iL].ToLower().Contains(")as ")))
                                {
                                    stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].ToLower().LastIndexOf("["));
                                    reset = true;
                                }
                            }

                            // Anything that is still not a single bracketed name but has AS is cut
                            // by TruncateAfterWord and then unbracketed.
                            if (!((DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], '[') == 1) && (stmCurr.Work_CtrlColumnName[iL].StartsWith("["))
                                && (stmCurr.Work_CtrlColumnName[iL].EndsWith("]"))))
                            {
                                if (DSToolkitBase.DSStringContainsAS(stmCurr.Work_CtrlColumnName[iL]))
                                {
                                    stmCurr.Work_CtrlColumnName[iL] = DSToolkitBase.DSUnBracket(TruncateAfterWord(stmCurr.Work_CtrlColumnName[iL], "AS", isOdata), false);
                                    reset = true;
                                }
                            }
                        }

                        stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL];

                        // Removendo o alias da consulta.
                        if (stmCurr.Work_CtrlColumnName[iL].Contains(")") && (stmCurr.Work_CtrlColumnName[iL].Contains(")")))
                        {
                            // Text after the last ')' is kept. A bracketed name is cut only when
                            // it holds more than one '(', so a single "(...)" inside brackets
                            // stays part of the name. Example: "COUNT(*)X" becomes "X".
                            if (stmCurr.Work_CtrlColumnName[iL].StartsWith("[") && (stmCurr.Work_CtrlColumnName[iL].EndsWith("]")))
                            {
                                if (DSToolkitBase.DSCharOccur(stmCurr.Work_CtrlColumnName[iL], '(') > 1)
                                {
                                    stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf(")") + 1);
                                }
                            }
                            else
                            {
                                stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf(")") + 1);
                            }
                            reset = true;
                        }

                        // Verify that the columns in the query have SchemaBD. 
                        if (stmCurr.Work_CtrlColumnName[iL].Contains("."))
                        {
                            // Schema or table qualifiers are dropped. Example: "[T].[Col]" becomes
                            // "[Col]" and "dbo.T.Col" becomes "Col".
                            if (stmCurr.Work_CtrlColumnName[iL].StartsWith("[") && (stmCurr.Work_CtrlColumnName[iL].EndsWith("]")))
                            {
                                if (stmCurr.Work_CtrlColumnName[iL].Contains(".["))
                                {
                                    stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf(".[") + 1);
                                    reset = true;
                                }
                                if (stmCurr.Work_CtrlColumnName[iL].Contains("]."))
                                {
                                    stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf("].") + 2);
                                    reset = true;
                                }
                            }
                            else
                            {
                                stmCurr.Work_CtrlColumnName[iL] = stmCurr.Work_CtrlColumnName[iL].Substring(stmCurr.Work_CtrlColumnName[iL].LastIndexOf(".") + 1);
                                reset = true;
                            }
                        }

                        // Names are stored unbracketed.
                        stmCurr.Work_CtrlColumnName[iL] = DSToolkitBase.DSUnBracket(stmCurr.Work_CtrlColumnName[iL], false);


                    }

                }

                // Clearing the list string makes BuildWorkColumnListbyStamentColumnsList rebuild
                // it from the dictionary columns.
                if (reset) stmCurr.Work_CtrlColumnSList = string.Empty;
                BuildWorkColumnListbyStamentColumnsList(stmCurr);
                // If the rebuild produced nothing, for example when no column has Ctrl_Exist, the
                // list is taken from the load statement through ValidCtrColumnLst.
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)) ValidCtrColumnLst(stmCurr, stmCurr.Work_LoadStatement);

            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [2379] - PolishingCtrlColumn - " + ex.Message, Default.GetExceptionInformation(ex)
                    , DSConstantArea.ETLExecutableName, 40,
                     DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false);
            }

        }

        /// <summary>
        /// work column formatting definition
        /// </summary>
        /// <param name="stmCurr"></param>
        public static void BuildWorkColumnListbyStamentColumnsList(DSStatement stmCurr)
        {
            DSSocket.LineTracker("    BuildWorkColumnListbyStamentColumnsList");

            string Work_CtrlColumnType = string.Empty;

            // The list is rebuilt when it is empty, when the type count differs from the column
            // count, or when the name count differs from it. n bracketed names have n-1 "],["
            // separators, hence the +1.
            if ((string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)) || (stmCurr.Work_CtrlColumnType.Count != stmCurr.vStamentColumnsList.Count) || 
                (Default.DSStringOccur(stmCurr.Work_CtrlColumnSList, "],[") + 1) != stmCurr.vStamentColumnsList.Count )
            {
                if (stmCurr.vStamentColumnsList.Count > 0)
                {
                    stmCurr.Work_CtrlColumnSList = string.Empty;
                    for (Int32 i = 0; i < stmCurr.vStamentColumnsList.Count; i++)
                    {
                        // Only columns with Ctrl_Exist are used. Example: A(int, exists),
                        // B(varchar, not), C(date, exists) give "[A],[C]" and types
                        // ["int","date"].
                        if (stmCurr.vStamentColumnsList[i].Ctrl_Exist)
                        {
                            stmCurr.Work_CtrlColumnSList = stmCurr.Work_CtrlColumnSList + (stmCurr.Work_CtrlColumnSList == "" ? "" : ",") + DSToolkitBase.DSBracket(stmCurr.vStamentColumnsList[i].SourceColumnName);
                            Work_CtrlColumnType = Work_CtrlColumnType + (Work_CtrlColumnType == "" ? "" : ",") + stmCurr.vStamentColumnsList[i].SourceTypeMirrored;
                        }
                    }
                    // When no column qualifies, the list string stays empty, while
                    // Work_CtrlColumnType and the reset flag are left as they were.
                    if (!string.IsNullOrEmpty(Work_CtrlColumnType))
                    {
                        stmCurr.Work_CtrlColumnType = Work_CtrlColumnType.Replace(",", ";").Split(';').ToList();
                        stmCurr.Work_Ctrl_ColumnReset = false;
                    }
                }
            }
        }

        /// <summary>
        /// Null or blank text returns false. Example: "select *\r\nfrom t" matches, because the
        /// pattern ignores case and \s* spans the line break, while "SELECT COUNT(*) FROM T" does
        /// not, since the star must follow SELECT and white space only.
        /// </summary>
        public static bool ContainsSelectStar(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return false;

            // \b = boundary; (?i) = case-insensitive; \* = literal star
            // Negative lookahead skips a bracketed name framed by blank lines before the `*`
            string pattern = @"(?i)\bSELECT\b\s*(?!\r\n\r\n\[.*?\]\r\n\r\n)\*";



            // Singleline lets '.' in the lookahead match line breaks as well.
            return Regex.IsMatch(sql, pattern, RegexOptions.Singleline);
        }

        public static void BuildColumnList(string SQLStatement, DSStatement stmCurr, bool IsParse)
        {
            // Without IsParse nothing is built and the existing lists are kept.
            if (!IsParse) return;
            DSSocket.LineTracker("    BuildColumnList");

            string iLSearchLists = "";
            string Work_CtrlColumnType = string.Empty;

            // Outside interface mode the stored light statement is searched, after Work_Statement
            // is called whenever the passed SQL differs from it; in interface mode the passed SQL
            // is lightened directly.
            if (!DSConstantArea.IsActiveInterface)
            {
                if (SQLStatement != stmCurr.vStatement_SQLStatement_Light)
                {
                    Work_Statement(stmCurr);
                }
                iLSearchLists = stmCurr.vStatement_SQLStatement_Light;
            }
            else
            {
                iLSearchLists = Light_Statement(SQLStatement);
            }


            if (stmCurr != null)
            {
                if (!stmCurr.Work_Ctrl_Remapping && stmCurr.vStamentColumnsList.Count > 0)
                {
                    Default.DSUtilLog("              " + "Definition of the list by the Dictionary statement Column."
                          , "_", DSConstantArea.ETLExecutableName, 39
                                  , false, DSLog.bDebug_on, false);
                    if (!ValidCtrColumnLst(stmCurr, iLSearchLists)) return; // se sair da search list

                    string Work_CtrlColumnName_schValid = stmCurr.Work_CtrlColumnSList.ToLower();
                    stmCurr.Work_CtrlColumnSList = string.Empty;
                    // In interface mode, a SELECT-star query lists the columns in TargetColumnName
                    // order; otherwise the dictionary order is kept.
                    var linqL = DSConstantArea.IsActiveInterface && ContainsSelectStar(iLSearchLists)? stmCurr.vStamentColumnsList.OrderBy(a => a.TargetColumnName).ToList(): stmCurr.vStamentColumnsList; 
                    foreach (var dsStmntCols in linqL)
                    {
                        if (dsStmntCols.Ctrl_Exist)
                        {
                            string Work_CtrlColumnType_stmCurr = DSToolkitBase.DSLowerUnBracket(dsStmntCols.SourceColumnName);
                            // Each matched dictionary column adds its bracketed source name and
                            // mirrored type, so names and types stay in step.
                            if (GetColumnContainedIn(Work_CtrlColumnName_schValid, DSToolkitBase.DSLowerUnBracket(Work_CtrlColumnType_stmCurr)))
                            {
                                stmCurr.Work_CtrlColumnSList = stmCurr.Work_CtrlColumnSList + (stmCurr.Work_CtrlColumnSList == "" ? "" : ",") + Light_Statement(DSToolkitBase.DSBracket(dsStmntCols.SourceColumnName));
                                Work_CtrlColumnType = Work_CtrlColumnType + (Work_CtrlColumnType == "" ? "" : ",") + dsStmntCols.SourceTypeMirrored;
                            }
                            else if (Work_CtrlColumnName_schValid.ToLower().Contains(DSToolkitBase.DSLowerUnBracket(dsStmntCols.SourceColumnName)) && (" " + Work_CtrlColumnName_schValid.ToLower() + ",").Contains(" " + DSToolkitBase.DSLowerUnBracket(dsStmntCols.SourceColumnName) + ","))
                            {
                                // A column found in the old list as a whole item, framed as "
                                // name," so "b" matches in "a, b" but not in "ab", yet not matched
                                // by GetColumnContainedIn, drops the dictionary result and falls
                                // back to the statement path below.
                                stmCurr.Work_CtrlColumnSList = string.Empty;
                                Work_CtrlColumnType = string.Empty;
                                break;
                            }
                        }
                    }
                    // When the reset flag is set, the names are split and polished; after that,
                    // the types built from the dictionary here replace whatever the polishing
                    // left.
                    if (Work_CtrlColumnType != "")
                    {
                        if (stmCurr.Work_Ctrl_ColumnReset)
                        {
                            BuildCtrlColumn(stmCurr);
                            PolishingCtrlColumn(stmCurr);
                        }
                        stmCurr.Work_CtrlColumnType = Work_CtrlColumnType.Replace(",", ";").Split(';').ToList();
                       
                    }
                }

                // This path runs when the dictionary path was skipped, found nothing, or gave up.
                if (Work_CtrlColumnType == "")
                {
                    Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement + ", List definition by statement.", "_", DSConstantArea.ETLExecutableName, 39
                            , false, DSLog.bDebug_on, false);

                    Boolean bBkpCtrlColumn = false;

                    // The flag is set before validation, so names are rebuilt unless
                    // ValidCtrColumnLst clears it.
                    stmCurr.Work_Ctrl_ColumnReset = true;
                    if (!ValidCtrColumnLst(stmCurr, Light_Statement(SQLStatement))) return; // se sair da search list

                    if (stmCurr.Work_Ctrl_ColumnReset)
                    {
                        BuildCtrlColumn(stmCurr);
                        PolishingCtrlColumn(stmCurr, bBkpCtrlColumn);
                    }
                    if (bBkpCtrlColumn)
                    {
                        BuildCtrlColumn(stmCurr);
                        PolishingCtrlColumn(stmCurr);
                    }
                }
            }
        }

        /// <summary>
        /// Apply the word search and truncate all columns following the word defined in StringName
        /// abc select count(DISTINCT *) FROM xpto; --> abc select count from xpto;
        /// ([Validate * ignored *])
        /// </summary>
        /// <param name="sStatement"></param>
        /// <param name="sWord"></param>
        /// <returns>string</returns>
        public static string TruncateBeforeWord(string sStatement, string sWord)
        {
            // As in UnsupportedFunction, sWord must be upper case, and a statement without FROM
            // comes back only trimmed.
            if ((sStatement.ToUpper().Contains(sWord)) && (sStatement.ToUpper().Contains("FROM")))
            {
                // Each of the four cuts keeps the text before one form of the word (" W ", " W",
                // "W ", then "W"), only when that form first occurs after the first FROM; FROM is
                // looked up again after every cut. A form that is absent gives -1 and never cuts.
                if (sStatement.ToString().ToUpper().IndexOf(" " + sWord + " ") > sStatement.ToString().ToUpper().IndexOf("FROM"))
                {
                    sStatement = sStatement.Substring(0, sStatement.ToString().ToUpper().IndexOf(" " + sWord + " "));
                }

                if (sStatement.ToString().ToUpper().IndexOf(" " + sWord) > sStatement.ToString().ToUpper().IndexOf("FROM"))
                {
                    sStatement = sStatement.Substring(0, sStatement.ToString().ToUpper().IndexOf(" " + sWord));
                }

                if ((sStatement.ToString().ToUpper().IndexOf(sWord + " ") > sStatement.ToString().ToUpper().IndexOf("FROM")))
                {
                    sStatement = sStatement.Substring(0, sStatement.ToString().ToUpper().IndexOf(sWord + " "));
                }

                // Example: "SELECT A FROM T ORDER BY A" with "ORDER" is cut at " ORDER " (15 > 9)
                // to "SELECT A FROM T", and the later checks find nothing.
                if (sStatement.ToString().ToUpper().IndexOf(sWord) > sStatement.ToString().ToUpper().IndexOf("FROM"))
                {
                    sStatement = sStatement.Substring(0, sStatement.ToString().ToUpper().IndexOf(sWord));
                }
            }
            // The result is trimmed, so the cut leaves no trailing space.
            return sStatement.Trim();
        }


    }
    #endregion

}
