/*
 * Derives the source table and schema names from a statement's load text and writes them to the
 * metadata Statement table. It also cleans SQL text by removing comments and collapsing
 * whitespace, and it resolves a statement's control column list. Work_Statement fills the work
 * text fields from the lightened statement, and SetTableName and GetColumnList read those fields.
 * Resolving a column list falls through statement parsing, the memo, source inspection and the
 * statement's column list, and the resolvers call one another. The shared GetColumnList_stack
 * string holds one marker letter per active resolver, so a nested call with the same letter
 * returns at once; Remove_List_stack clears a letter and may set Work_Ctrl_ColumnReset.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ds.tools.lib.DSLog;
using static EvveRo.Default;
using static EvveRo.RENBELIX.DSToolkitBase;
using static EvveRo.RENBELIX.DSConstantArea;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    {
        /// <summary>
        /// Parses only simple queries. It takes the text after the last FROM, cuts off an OData
        /// query string, drops an alias after a closing bracket and removes parentheses. A dot then
        /// splits the schema from the table, and both parts are unbracketed. For complex text, or
        /// text with several SELECT or FROM keywords, the name fields keep their previous values,
        /// and the update below still runs whenever vStatement_DsTableName is non-empty.
        /// </summary>
        public static void SetTableName(RENBELIX.Model.DSStatement stmCurr)
        {
            // Without load text there is nothing to parse, so nothing is traced or written.
            // Work_Statement must have filled Work_LoadStatement before this is called.
            if (string.IsNullOrEmpty(stmCurr.Work_LoadStatement)) return;

            // Trace call only; it does not affect the result.
            RENBELIX.DSSocket.LineTracker(
                " SetTableName", DSToolkitBase.LineNumber(), false);

            // OData sources get extra keyword handling in TruncateAfterWord and have their query
            // string cut from the name below.
            bool isOdata = DatabaseObjects.LoadControl.RefreshControl.IsOdata(
                (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID);

            string TableName = "";
            // Despite its name, this flag is true when the statement is too complex to parse. It
            // starts from IsQueryComplex and can only turn true further down.
            bool isNotRobust = IsQueryComplex(stmCurr.Work_LoadStatement, stmCurr);

            if (!isNotRobust)
            {
                // Both counts run on an uppercased copy, so keyword case does not matter. A second
                // SELECT or FROM, as in a subquery, means the table cannot be taken from a single
                // FROM clause.
                int count1 = Default.DSStringOccur(stmCurr.Work_LoadStatement.ToUpper(), "SELECT");
                if (Default.DSStringOccur(stmCurr.Work_LoadStatement.ToUpper(), "FROM") > 1 || count1 > 1)
                    isNotRobust = true;
            }

            if (!isNotRobust)
            {
                // Example: "SELECT [a],[b] FROM [dbo].[Orders] o" matches the "] FROM [" pattern
                // and yields "[dbo].[Orders] o". An empty result means no FROM pattern matched.
                TableName = TruncateAfterWord(stmCurr.Work_LoadStatement, "FROM", isOdata).TrimStart();

                // Guards against the whole statement coming back unchanged, which would otherwise
                // be read as a table name.
                if (TableName == stmCurr.Work_LoadStatement)
                    TableName = "";

                // For OData the text after FROM can carry options. Everything from the first '?'
                // is dropped, or from the first '&' when there is no '?', so "Orders?$top=5"
                // becomes "Orders".
                if (isOdata)
                {
                    if ((TableName.Contains("?") || TableName.Contains("&")))
                    {
                        if (TableName.Contains("?"))
                            TableName = TableName.Substring(0, TableName.IndexOf("?"));
                        else
                            TableName = TableName.Substring(0, TableName.IndexOf("&"));
                    }
                }

                // Drops an alias that follows a bracketed name. For "[dbo].[Orders] o" the first
                // space is at 14 and the first ']' at 4. The text before the space holds two
                // brackets of each kind, so the name becomes "[dbo].[Orders]". When the first
                // space comes before the first ']', as inside "[Order Items]", the text is left
                // for the steps below.
                if (TableName.Contains("]") && TableName.Contains(" "))
                {
                    int pos1 = TableName.IndexOf(" ");
                    int pos2 = TableName.IndexOf("]");
                    if (pos1 > pos2)
                    {
                        int count1 = Default.DSStringOccur(TableName.Substring(0, pos1), "]");
                        int count2 = Default.DSStringOccur(TableName.Substring(0, pos1), "[");
                        if (count1 == count2)
                        {
                            TableName = TableName.Substring(0, pos1).TrimEnd();
                        }
                        else
                        {
                            if (count1 < count2)
                                pos2 = TableName.IndexOf("]", pos2);

                            count1 = Default.DSStringOccur(TableName.Substring(0, pos2), "]");
                            if (count1 > 0 && count1 == count2)
                            {
                                TableName = TableName.Substring(0, count1).TrimEnd();
                            }
                        }
                    }
                }

                // Parentheses are stripped rather than parsed, so a name written as "(dbo.Orders)"
                // becomes "dbo.Orders".
                if (TableName.Contains("(") || TableName.Contains(")"))
                {
                    TableName = TableName.Replace("(", "").Replace(")", "");
                }

                // Only the first two dot-separated parts are read: the first becomes the schema
                // and the second the table. For a three-part name, the leading part therefore
                // lands in the schema field.
                if (TableName.Contains("."))
                {
                    string[] strTN = TableName.Split('.');
                    stmCurr.vStatement_DsSchemaName = DSUnBracket(strTN[0]);

                    // These three cuts shorten the table part. It is cut after its first closing
                    // bracket when more text follows that bracket, then up to and including its
                    // first inner space, which drops trailing text such as an alias.
                    if (Default.DSStringOccur(strTN[1], "]") > 1)
                        strTN[1] = strTN[1].Substring(0, strTN[1].IndexOf("]") + 1);

                    if (strTN[1].Contains("]") && !strTN[1].EndsWith("]"))
                        strTN[1] = strTN[1].Substring(0, strTN[1].IndexOf("]") + 1);

                    if (strTN[1].Contains(" ") && !strTN[1].EndsWith(" "))
                        strTN[1] = strTN[1].Substring(0, strTN[1].IndexOf(" ") + 1);

                    stmCurr.vStatement_DsTableName = DSUnBracket(strTN[1]);
                }
                else
                {
                    // Without a dot the schema is cleared, so an empty schema is written to the
                    // metadata rather than a value left over from an earlier parse.
                    stmCurr.vStatement_DsSchemaName = "";

                    // Same trimming as in the dotted case, applied to the whole name.
                    if (Default.DSStringOccur(TableName, "]") > 1)
                        TableName = TableName.Substring(0, TableName.IndexOf("]") + 1);

                    if (TableName.Contains("]") && !TableName.EndsWith("]"))
                        TableName = TableName.Substring(0, TableName.IndexOf("]") + 1);

                    if (TableName.Contains(" ") && !TableName.EndsWith(" "))
                        TableName = TableName.Substring(0, TableName.IndexOf(" ") + 1);

                    stmCurr.vStatement_DsTableName = DSUnBracket(TableName);
                }
            }

            // Only a non-empty table name is written. The parameter names here must match the ones
            // used in the SQL text below.
            if (!string.IsNullOrEmpty(stmCurr.vStatement_DsTableName))
            {
                SqlParameter[] arrSqlParameter = {
                        new SqlParameter(
                            "@DsTableNamer"
                            , SqlDbType.NVarChar)
                            {
                                Value = stmCurr.vStatement_DsTableName
                            },
                        new SqlParameter(
                            "@DsSchemaName"
                            , SqlDbType.NVarChar)
                            {
                                Value = stmCurr.vStatement_DsSchemaName
                            },
                        new SqlParameter
                            {
                                ParameterName = "@Entity_Key",
                                Value = vEntity_Key
                            },
                        new SqlParameter
                            {
                                ParameterName = "@StatementID",
                                Value = stmCurr.vStatement_ID
                            }
                        };

                // Updates only the current version row (VersionSequential = 0) of this statement
                // under the entity in vEntity_Key, and stamps UpdatedAt. The hints ask for
                // row-level update locks. Timeout, logging and retry come from the metadata
                // connection's own settings.
                MainConnector.MetaDataSystem.ExecuteNonQuery(
                    "\r\n" +
                    "                        UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)  SET [SourceTableName] = @DsTableNamer,\r\n" +
                    "                            [SourceSchemaName] = @DsSchemaName, UpdatedAt = getdate()\r\n" +
                    "                             From [Statement]  WHERE Entity_Key = @Entity_Key and VersionSequential = 0 and\r\n" +
                    "                                [StatementID]  = @StatementID;",
                    MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds,
                    MainConnector.MetaDataSystem.LogOn,
                    MainConnector.MetaDataSystem.RetryCommand_On,
                    arrSqlParameter, false);
            }
        }
        /// <summary>
        /// Returns the trimmed text after the keyword, or an empty string when no pattern matched.
        /// The keyword is searched in an uppercased copy, trying patterns of surrounding brackets,
        /// parentheses and spaces in a fixed order. The first pattern that occurs wins, and the cut
        /// is made at its last occurrence, even if a later pattern appears further on. Positions
        /// found in the uppercased copy are applied to the original, which keeps its case.
        /// </summary>
        public static string TruncateAfterWord(
            string sStatement, string sWord, bool isOdata = false)
        {
            sWord = sWord.ToUpper();
            // wStatement is searched for positions, while temp keeps the uppercased input for the
            // no-change test at the end.
            string wStatement = sStatement.ToUpper();
            string temp = sStatement.ToUpper();

            if (wStatement.Contains(sWord))
            {
                // The offset skips the bracket, the space and the keyword, leaving a leading space
                // that the final Trim removes. For example, "SELECT [a] FROM [t]" returns "[t]".
                if (wStatement.Contains("] " + sWord + " ["))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf("] " + sWord + " [") + sWord.Length + 2);
                }
                else if (wStatement.Contains("]" + sWord + "["))
                {
                    // Without spaces, the offset skips just the bracket and the keyword, so the
                    // result starts at the opening bracket: "[a]FROM[t]" gives "[t]".
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf("]" + sWord + "[") + sWord.Length + 1);
                }
                else if (wStatement.Contains("]" + sWord + " "))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf("]" + sWord + " ") + sWord.Length + 1);
                }
                else if (wStatement.Contains(")" + sWord + " "))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(")" + sWord + " ") + sWord.Length + 1);
                }
                else if (wStatement.Contains(" " + sWord + "["))
                {
                    // With a space before the keyword and a bracket or parenthesis after it, the
                    // offset skips the space and the keyword. The result then starts at that
                    // bracket or parenthesis; SetTableName later strips a leading '('.
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(" " + sWord + "[") + sWord.Length + 1);
                }
                else if (wStatement.Contains(" " + sWord + "("))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(" " + sWord + "(") + sWord.Length + 1);
                }
                else if (wStatement.Contains(")" + sWord + "("))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(")" + sWord + "(") + sWord.Length + 1);
                }
                else if (wStatement.Contains("]" + sWord + "("))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf("]" + sWord + "(") + sWord.Length + 1);
                }
                else if (wStatement.Contains("] " + sWord + " ("))
                {
                    // "] FROM (" is checked only after all the patterns above, so text that also
                    // contains any earlier pattern is cut there instead.
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf("] " + sWord + " (") + sWord.Length + 2);
                }
                else if (sWord.Contains("=") && wStatement.Contains(sWord))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(sWord) + sWord.Length);
                }
                else if (wStatement.Contains(" " + sWord + " "))
                {
                    sStatement = sStatement.Substring(
                        wStatement.LastIndexOf(" " + sWord + " ") + sWord.Length + 1);
                }

                // For OData a second pass runs on the already cut text. A keyword containing '$'
                // is cut at its first occurrence, then any remaining space-delimited occurrence is
                // cut again.
                if (isOdata)
                {
                    if (sWord.Contains("$") && sStatement.ToString().ToUpper().Contains(sWord))
                    {
                        // IndexOf rather than LastIndexOf, so this cut happens at the first
                        // occurrence in the remaining text.
                        sStatement = sStatement.Substring(
                            sStatement.ToString().ToUpper().IndexOf(sWord) + sWord.Length);
                    }
                    if (sStatement.ToString().ToUpper().Contains(" " + sWord + " "))
                    {
                        sStatement = sStatement.ToString().Substring(
                            sStatement.ToString().ToUpper().IndexOf(" " + sWord + " ") + sWord.Length + 1);
                    }
                }
            }

            // Comparing against the uppercased input makes uncut text come back empty, which
            // callers read as "keyword not found".
            if (temp == sStatement.ToUpper())
                sStatement = "";

            return sStatement.Trim();
        }

        /// <summary>
        /// Fills Work_CtrlColumnSList from a chain of sources. The first block runs only when
        /// columns exist but the first has no target name. If the statement has AS aliases and the
        /// control names are unusable, the column list is rebuilt from the lightened statement.
        /// Otherwise the memo is used when the control-name count fits the columns, else the
        /// statement is parsed. Any remaining gap goes to GetColumnList for sources that are
        /// neither OData nor GSheet, and finally to parsing the lightened statement.
        /// </summary>
        static void BWork_CtrlColumnSList(
            RENBELIX.Model.DSStatement stmCurr, String SQLStatement)
        {
            if (stmCurr.vStamentColumnsList.Count > 0 &&
                string.IsNullOrEmpty(stmCurr.vStamentColumnsList[0].TargetColumnName))
            {
                if (DSStringContainsAS(SQLStatement))
                {
                    if (isnull_Work_CtrlColumnName(stmCurr))
                    {
                        // The list is cleared first so BuildColumnList starts from an empty column
                        // list.
                        stmCurr.vStamentColumnsList.Clear();
                        BuildColumnList(
                            Light_Statement(SQLStatement), stmCurr, true);
                    }
                }
                else
                {
                    // && binds tighter than ||, so the memo is chosen when the counts match, or
                    // when there is a single, empty control name.
                    if (stmCurr.Work_CtrlColumnName.Count == stmCurr.vStamentColumnsList.Count ||
                        stmCurr.Work_CtrlColumnName.Count == 1 &&
                        string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]))
                    {
                        stmCurr.Work_CtrlColumnSList = GetColumnList_byMemo(stmCurr);
                    }
                    else
                    {
                        stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(
                            SQLStatement, stmCurr);
                    }
                }
            }

            // Here the flag covers GSheet sources as well, so neither OData nor GSheet falls back
            // to GetColumnList.
            bool isOdata = DatabaseObjects.LoadControl.RefreshControl.IsOdata(
            (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID) ||
                           DatabaseObjects.LoadControl.RefreshControl.IsGSheet(
            (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID);

            if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && !isOdata)
                stmCurr.Work_CtrlColumnSList = GetColumnList(SQLStatement, stmCurr);

            // Last resort: parse the lightened statement directly. This can still leave the field
            // empty, which the caller checks.
            if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
            {
                stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(
                    Light_Statement(SQLStatement), stmCurr);
            }
        }

        /// <summary>
        /// Makes sure Work_CtrlColumnSList agrees with the statement's columns, rebuilding it and
        /// the control columns when needed. Returns false on a nested call, a null statement,
        /// missing SQL text, a failed build or any exception. The finally step always clears the
        /// 'V' marker.
        /// </summary>
        public static bool ValidCtrColumnLst(
            RENBELIX.Model.DSStatement stmCurr, String SQLStatement = "")
        {
            // This check sits before the try, so a nested call leaves the outer call's marker in
            // place for the outer call's own finally to remove.
            if (GetColumnList_stack.Contains("V")) // looping
                return false;

            try
            {
                // The marker is added inside the try, so the finally removes it on every exit from
                // here on.
                GetColumnList_stack += "V";

                if (stmCurr != null)
                {
                    // A list of n bracketed names holds n-1 "],[" separators. "[a],[b],[c]" has
                    // two, so it fits three columns; with four columns it is discarded and
                    // rebuilt. Single-column statements skip this test.
                    if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) &&
                        stmCurr.vStamentColumnsList.Count > 1 &&
                        Default.DSStringOccur(stmCurr.Work_CtrlColumnSList, "],[") + 1 != stmCurr.vStamentColumnsList.Count)
                    {
                        stmCurr.Work_CtrlColumnSList = String.Empty;
                    }

                    if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    {
                        // Falls back to the stored statement text when no SQL was passed in.
                        if (string.IsNullOrEmpty(SQLStatement))
                            SQLStatement = stmCurr.vStatement_SQLStatement;

                        if (string.IsNullOrEmpty(SQLStatement))
                            return false;

                        BWork_CtrlColumnSList(
                            stmCurr, SQLStatement);

                        if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                        {
                            DSUtilLog(
                                "              " + stmCurr.vStatement_Name_Statement + ", Column list : Failure",
                                "_", ETLExecutableName, 39, false, bDebug_Mapping, false);
                            return false;
                        }

                        // Unusable control names force a reset, and a reset builds the control
                        // columns before polishing them. The reset flag may already have been set
                        // by Remove_List_stack during the nested resolvers.
                        if (isnull_Work_CtrlColumnName(stmCurr))
                        {
                            stmCurr.Work_Ctrl_ColumnReset = true;
                        }

                        if (stmCurr.Work_Ctrl_ColumnReset)
                        {
                            BuildCtrlColumn(stmCurr);
                            PolishingCtrlColumn(stmCurr, false);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every path past the guard, including the early returns inside the try,
                // and can set Work_Ctrl_ColumnReset on the statement.
                Remove_List_stack(stmCurr, "V");
            }
        }

        public static string RemoveSqlComments(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            return System.Text.RegularExpressions.Regex.Replace(
                    System.Text.RegularExpressions.Regex.Replace(
                        System.Text.RegularExpressions.Regex.Replace(
                            input,
                            @"/\*.*?\*/", "", System.Text.RegularExpressions.RegexOptions.Singleline),
                        @"--[^\r\n]*(?=\r\n|\n|$)", "", System.Text.RegularExpressions.RegexOptions.Multiline),
                    @"^\s*$\r?\n?", "", System.Text.RegularExpressions.RegexOptions.Multiline)
                .Trim(); 
        }
        /// <summary>
        /// Unlike RemoveSqlComments, each comment character becomes a space and line breaks are
        /// kept, so the text keeps its length and every later character keeps its position and
        /// line. One alternation handles both comment kinds. Because a line comment excludes CR and
        /// LF, Singleline only affects block comments.
        /// </summary>
        public static string MaskSqlComments(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            return System.Text.RegularExpressions.Regex.Replace(
                input,
            @"/\*.*?\*/|--[^\r\n]*",
            match =>
            {
                char[] chars = match.Value.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (chars[i] != '\r' && chars[i] != '\n')
                        chars[i] = ' ';
                }
                return new string(chars);
            },
            System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        /// <summary>
        /// Does nothing when all three fields are already set. Otherwise an existing light text is
        /// copied into both work fields. Without one, the light text is computed from
        /// vStatement_SQLStatement and stored in all three fields.
        /// </summary>
        public static void Work_Statement(RENBELIX.Model.DSStatement stmCurr)
        {
            if (string.IsNullOrEmpty(stmCurr.Work_LoadStatement) ||
                string.IsNullOrEmpty(stmCurr.Work_StatementTemp) ||
                string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light))
            {
                if (!string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light))
                {
                    stmCurr.Work_LoadStatement = stmCurr.Work_StatementTemp =
                        stmCurr.vStatement_SQLStatement_Light;

                    return;
                }

                stmCurr.Work_LoadStatement = stmCurr.Work_StatementTemp =
                stmCurr.vStatement_SQLStatement_Light =
                    string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ?
                        Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light;
            }
        }

        /// <summary>
        /// Clearing all three makes the next Work_Statement recompute them from
        /// vStatement_SQLStatement.
        /// </summary>
        public static void Work_Statement_Clear(RENBELIX.Model.DSStatement stmCurr)
        {
            stmCurr.Work_LoadStatement = 
            stmCurr.Work_StatementTemp = 
            stmCurr.vStatement_SQLStatement_Light = String.Empty;
        }

        /// <summary>
        /// Full cleanup runs only when the text contains a tab, a line break, '-' or '*', the
        /// characters that layout or comments bring in. Spaces are then collapsed around brackets
        /// and commas: "[a]  ,  [b]" becomes "[a] , [b]" after the first loop and "[a],[b]" after
        /// the second.
        /// </summary>
        public static String Light_Statement(
            string SQLStatement)
        {
            if (SQLStatement.Contains("\t") ||
                SQLStatement.Contains("\n") ||
                SQLStatement.Contains("-") || SQLStatement.Contains("*"))
            {
                SQLStatement = DSUnWithoutHarps(
                    SQLStatement.Trim());

                // Comments are removed before ClearTabulator turns line breaks into spaces,
                // because a line comment ends at its line break and would otherwise swallow the
                // rest of the text.
                SQLStatement = RemoveSqlComments(SQLStatement);

                SQLStatement = ClearTabulator(SQLStatement); 
            }

            if (SQLStatement.Contains(" "))
            {
                // The loops repeat because one Replace pass can leave a shorter run that still
                // matches: four spaces before a bracket shrink to three, then to one.
                while ((SQLStatement.Contains("]  ") || SQLStatement.Contains("  [")))
                {
                    SQLStatement = SQLStatement.Replace("]  ", "] ").Replace("  [", " [");
                }

                while ((SQLStatement.Contains("] ,") || SQLStatement.Contains(", [")))
                {
                    SQLStatement = SQLStatement.Replace("] ,", "],").Replace(", [", ",[");
                }
            }

            // Only the trace label differs between these branches; the returned text is the same.
            if (SQLStatement.Contains(",") &&
                !(SQLStatement.StartsWith("[") && SQLStatement.StartsWith("]")))
                RENBELIX.DSSocket.LineTracker(
                    "    Light_Statement " + SQLStatement,
                    DSToolkitBase.LineNumber(), false);
            else
                RENBELIX.DSSocket.LineTracker(
                    "      Light_Column " + SQLStatement,
                    DSToolkitBase.LineNumber(), false);

            return SQLStatement;
        }

        /// <summary>
        /// Removes spaces and character 160 on either side of tabs, '\n' and the gAppCstLineSkip
        /// sequence, and spaces between commas and those separators. Each remaining separator then
        /// becomes one space. Example: "x,\n  y" loses both spaces after the break, the
        /// comma-adjacent break is dropped, and the result is "x,y".
        /// </summary>
        public static string ClearTabulator(string SQLStatement)
        {
            if (!string.IsNullOrEmpty(SQLStatement))
            {
                // Three rounds are needed because removing one pair can create a pair for a rule
                // that ran earlier in the same round. For example, a space, character 160 and a
                // tab in a row first lose the 160, leaving " \t" for the next round.
                for (int i = 0; i < 3; i++)
                {
                    while (SQLStatement.Contains(" " + DSConstantArea.gAppCstLineSkip))
                        SQLStatement = SQLStatement.Replace(
                            " " + DSConstantArea.gAppCstLineSkip, DSConstantArea.gAppCstLineSkip);

                    while (SQLStatement.Contains(" \t"))
                        SQLStatement = SQLStatement.Replace(" \t", "\t");

                    while (SQLStatement.Contains(" \n"))
                        SQLStatement = SQLStatement.Replace(" \n", "\n");

                    while (SQLStatement.Contains(DSConstantArea.gAppCstLineSkip + " "))
                        SQLStatement = SQLStatement.Replace(
                            DSConstantArea.gAppCstLineSkip + " ", DSConstantArea.gAppCstLineSkip);

                    while (SQLStatement.Contains("\t "))
                        SQLStatement = SQLStatement.Replace("\t ", "\t");

                    while (SQLStatement.Contains("\n "))
                        SQLStatement = SQLStatement.Replace("\n ", "\n");

                    while (SQLStatement.Contains(", " + DSConstantArea.gAppCstLineSkip))
                        SQLStatement = SQLStatement.Replace(
                            ", " + DSConstantArea.gAppCstLineSkip, "," + DSConstantArea.gAppCstLineSkip);

                    while (SQLStatement.Contains(", \t"))
                        SQLStatement = SQLStatement.Replace(", \t", ",\t");

                    while (SQLStatement.Contains(", \n"))
                        SQLStatement = SQLStatement.Replace(", \n", ",\n");

                    while (SQLStatement.Contains(DSConstantArea.gAppCstLineSkip + " ,"))
                        SQLStatement = SQLStatement.Replace(
                            DSConstantArea.gAppCstLineSkip + " ,", DSConstantArea.gAppCstLineSkip + ",");

                    while (SQLStatement.Contains("\t ,"))
                        SQLStatement = SQLStatement.Replace("\t ,", "\t,");

                    while (SQLStatement.Contains("\n ,"))
                        SQLStatement = SQLStatement.Replace("\n ,", "\n,");

                    while (SQLStatement.Contains(
                        DSConstantArea.gAppCstLineSkip + ", "))
                        SQLStatement = SQLStatement.Replace(
                            DSConstantArea.gAppCstLineSkip + ", ", DSConstantArea.gAppCstLineSkip + ",");

                    while (SQLStatement.Contains("\t, "))
                        SQLStatement = SQLStatement.Replace("\t, ", "\t,");

                    while (SQLStatement.Contains("\n, "))
                        SQLStatement = SQLStatement.Replace("\n, ", "\n,");

                    while (SQLStatement.Contains(
                        $"{Convert.ToChar(160)}" + DSConstantArea.gAppCstLineSkip))
                        SQLStatement = SQLStatement.Replace(
                            $"{Convert.ToChar(160)}" + DSConstantArea.gAppCstLineSkip, DSConstantArea.gAppCstLineSkip);

                    while (SQLStatement.Contains($"{Convert.ToChar(160)}\t"))
                        SQLStatement = SQLStatement.Replace($"{Convert.ToChar(160)}\t", "\t");

                    while (SQLStatement.Contains($"{Convert.ToChar(160)}\n"))
                        SQLStatement = SQLStatement.Replace($"{Convert.ToChar(160)}\n", "\n");

                    while (SQLStatement.Contains(
                        DSConstantArea.gAppCstLineSkip + $"{Convert.ToChar(160)}"))
                        SQLStatement = SQLStatement.Replace(
                            DSConstantArea.gAppCstLineSkip + $"{Convert.ToChar(160)}", DSConstantArea.gAppCstLineSkip);

                    while (SQLStatement.Contains($"\t{Convert.ToChar(160)}"))
                        SQLStatement = SQLStatement.Replace($"\t{Convert.ToChar(160)}", "\t");

                    while (SQLStatement.Contains($"\n{Convert.ToChar(160)}"))
                        SQLStatement = SQLStatement.Replace($"\n{Convert.ToChar(160)}", "\n");
                }

                // Comma-adjacent separators are dropped before the last step turns separators into
                // spaces, so ",\n" ends up as "," rather than ", ".
                SQLStatement = SQLStatement.Trim().Replace(
                    "," + DSConstantArea.gAppCstLineSkip, ",").Replace(",\t", ",").Replace(",\n", ",");
                SQLStatement = SQLStatement.Trim().Replace(
                    DSConstantArea.gAppCstLineSkip + ",", ",").Replace("\t,", ",").Replace("\n,", ",");
                SQLStatement = SQLStatement.Trim().Replace(
                    DSConstantArea.gAppCstLineSkip, " ").Replace("\t", " ").Replace("\n", " ");
            }

            return SQLStatement;
        }

        /// <summary>
        /// Resolves the control column list through a fallback chain. Complex queries, statements
        /// without columns and restructuring try the source first (when restructuring), then the
        /// memo or the statement's column list. Other statements use the memo when columns exist,
        /// and otherwise the parsed statement. Any exception is swallowed and whatever list was
        /// found so far is returned, possibly empty, and the 'Q' marker is always removed.
        /// </summary>
        public static string GetColumnList(
            String SQLStatement, RENBELIX.Model.DSStatement stmCurr)
        {
            string ColumnList = String.Empty;

            if (GetColumnList_stack.Contains("Q")) // looping
                return ColumnList;

            try
            {
                GetColumnList_stack += "Q";

                RENBELIX.DSSocket.LineTracker(
                    "    GetColumnList", DSToolkitBase.LineNumber(), false);

                // When the stored light text differs from the passed statement, the work fields
                // are cleared so Work_Statement rebuilds them. They are rebuilt from
                // vStatement_SQLStatement, not from the argument.
                if (string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ||
                    stmCurr.vStatement_SQLStatement_Light.Trim() != SQLStatement.Trim())
                    Work_Statement_Clear(stmCurr);

                Work_Statement(stmCurr);

                // Complexity is judged on the argument here, unlike in GetColumnList_byStatement.
                bool isComplexQuery =
                    IsQueryComplex(SQLStatement, stmCurr);

                bool isValidCtrColumn = stmCurr != null &&
                                        stmCurr.vStamentColumnsList.Count > 0;

                // && binds tighter than ||, so StructuralInspector alone makes this true, whatever
                // the statement's remap flag says.
                bool isReStruct = stmCurr != null &&
                                  stmCurr.Work_Ctrl_RemapReset ||
                                  DatabaseObjects.LoadControl.RefreshControl.StructuralInspector;

                // OData and GSheet sources are parsed from the statement text before the source
                // itself is inspected.
                bool isRestAPIDestination =
                    DatabaseObjects.LoadControl.RefreshControl.IsOdata(
                        (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID) ||
                    DatabaseObjects.LoadControl.RefreshControl.IsGSheet(
                        (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID);

                if (stmCurr != null)
                {
                    if (isComplexQuery ||
                        !isValidCtrColumn ||
                        isReStruct)
                    {
                        if (isReStruct)
                        {
                            // Restructuring discards the current list so the sources below produce
                            // a fresh one.
                            stmCurr.Work_CtrlColumnSList = String.Empty;
                            if (isRestAPIDestination)
                                ColumnList = GetColumnList_byStatement(
                                    Light_Statement(SQLStatement), stmCurr);

                            // For other sources, or when parsing found nothing, the source is
                            // inspected through GetColumnList_bySourceInfo, which has its own 'I'
                            // marker guard.
                            if (string.IsNullOrEmpty(ColumnList))
                                ColumnList = GetColumnList_bySourceInfo(stmCurr);
                        }

                        if (string.IsNullOrEmpty(ColumnList))
                            ColumnList = GetColumnList_byMemo(stmCurr);

                        if (string.IsNullOrEmpty(ColumnList))
                        {
                            // With every source empty, the list is built from vStamentColumnsList
                            // and read back from the work field; the result may still be empty.
                            BuildWorkColumnListbyStamentColumnsList(stmCurr);
                            ColumnList = stmCurr.Work_CtrlColumnSList;
                        }
                        else
                        {
                            // A found list is also stored on the statement so later checks see it.
                            stmCurr.Work_CtrlColumnSList = ColumnList;
                        }
                    }
                }

                // Second chain, reached whenever the list is still empty. Restructuring or missing
                // columns go to the source, while complex queries that have columns try the memo
                // first.
                if (string.IsNullOrEmpty(ColumnList))
                {
                    if (stmCurr != null &&
                        (isComplexQuery ||
                        !isValidCtrColumn ||
                         isReStruct))
                    {
                        if (isReStruct || !isValidCtrColumn)
                        {
                            ColumnList =
                                GetColumnList_bySourceInfo(stmCurr);
                        }
                        else
                        {
                            ColumnList = GetColumnList_byMemo(stmCurr);
                            if (string.IsNullOrEmpty(ColumnList))
                                ColumnList = GetColumnList_bySourceInfo(stmCurr);
                        }
                    }
                    else if (isValidCtrColumn)
                        ColumnList = GetColumnList_byMemo(stmCurr);
                    else
                        ColumnList = GetColumnList_byStatement(
                            SQLStatement, stmCurr);
                }

                // Parsing the statement is the final fallback for every path.
                if (string.IsNullOrEmpty(ColumnList))
                    ColumnList = GetColumnList_byStatement(
                        SQLStatement, stmCurr);

                // The work field is reused when still nothing was found. The else branch, which
                // clears Work_Ctrl_Remapping, runs when a list was found and also when both are
                // empty.
                if (string.IsNullOrEmpty(ColumnList) &&
                    !string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                    ColumnList = stmCurr.Work_CtrlColumnSList;
                else
                    stmCurr.Work_Ctrl_Remapping = false;
            }
            catch (Exception)
            {
            }
            finally
            {
                Remove_List_stack(stmCurr, "Q");
            }

            return ColumnList;
        }

        /// <summary>
        /// Parses the column list out of a simple statement. Complexity is judged on the work load
        /// text, or on the raw statement when that is empty, not on the argument. A star-style list
        /// is replaced by the memo's list, and a parsed list gets the same bracket and comma space
        /// collapsing as in Light_Statement. Errors give an empty string, and the finally step can
        /// set Work_Ctrl_ColumnReset through Remove_List_stack.
        /// </summary>
        public static string GetColumnList_byStatement(
            string SQLStatement, RENBELIX.Model.DSStatement stmCurr)
        {
            string ColumnList = string.Empty;

            RENBELIX.DSSocket.LineTracker(
                "    GetColumnList_byStatement", DSToolkitBase.LineNumber(), false);

            try
            {
                if (string.IsNullOrEmpty(SQLStatement))
                    return ColumnList;

                if (!IsQueryComplex(
                    string.IsNullOrEmpty(stmCurr.Work_LoadStatement) ?
                        stmCurr.vStatement_SQLStatement : stmCurr.Work_LoadStatement, stmCurr))
                {
                    ColumnList = ColumnList_SimplesStatement(
                        stmCurr.vStatement_Name_Statement, SQLStatement);

                    if (IsAsteriskColumnList(ColumnList))
                    {
                        ColumnList = GetColumnList_byMemo(stmCurr);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ColumnList))
                        {
                            while ((ColumnList.Contains("]  ") || ColumnList.Contains("  [")))
                                ColumnList = ColumnList.Replace("]  ", "] ").Replace("  [", " [");

                            while ((ColumnList.Contains("] ,") || ColumnList.Contains(", [")))
                                ColumnList = ColumnList.Replace("] ,", "],").Replace(", [", ",[");
                        }
                    }
                }
            }
            catch
            {
                ColumnList = string.Empty;
            }
            finally
            {
                Remove_List_stack(stmCurr, "S");
            }

            return ColumnList;
        }

        /// <summary>
        /// True when the control names cannot be used against the columns. That is the case with no
        /// list string, no names, an empty first name, names equal to String_Occurrence, or a name
        /// count that differs from the column count. The Count check comes before the index, so an
        /// empty list never reaches [0].
        /// </summary>
        public static bool isnull_Work_CtrlColumnName(RENBELIX.Model.DSStatement stmCurr)
        {
            return string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) ||
                stmCurr.Work_CtrlColumnName.Count == 0 ||
                string.IsNullOrEmpty(stmCurr.Work_CtrlColumnName[0]) ||
                stmCurr.Work_CtrlColumnName == String_Occurrence ||
                stmCurr.Work_CtrlColumnName.Count() != stmCurr.vStamentColumnsList.Count;
        }

        /// <summary>
        /// A weaker check: it looks only at the list string and whether any columns exist, not at
        /// the names.
        /// </summary>
        public static bool isnull_Work_CtrlColumnSList(RENBELIX.Model.DSStatement stmCurr)
        {
            return string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) ||
                stmCurr.vStamentColumnsList.Count == 0;
        }

        /// <summary>
        /// Replace removes every occurrence of the marker. Without a statement nothing else is done.
        /// With an active interface the reset flag is always set; otherwise only when the control
        /// names are unusable.
        /// </summary>
        private static void Remove_List_stack(RENBELIX.Model.DSStatement stmCurr, string Control)
        {
            GetColumnList_stack = GetColumnList_stack.Replace(
                Control, String.Empty);

            if (stmCurr == null)
                return;

            if (!DSConstantArea.IsActiveInterface)
            {
                if (isnull_Work_CtrlColumnName(stmCurr))
                {
                    stmCurr.Work_Ctrl_ColumnReset = true;
                }
            }
            else
            {
                stmCurr.Work_Ctrl_ColumnReset = true;
            }
        }

        /// <summary>
        /// Tells whether a list or statement selects with a star. A bare "*" is true. Otherwise
        /// spaces are removed and the text is uppercased, so "SELECT t.* FROM [x]" becomes
        /// "SELECTT.*FROM[X]" and matches "*FROM". "SELECT COUNT(*) FROM t" matches no pattern and
        /// is false, as is any text without exactly one SELECT and one FROM, unless it starts with
        /// SELECT*FROM followed by '(' or '['.
        /// </summary>
        public static bool IsAsteriskColumnList(string Statementx)
        {
            bool isAsteriskColumnList = false;
            string Statement = Statementx;

            if (Statement.Trim() == "*")
                return true;

            if (Statement.Contains("*"))
            {
                Statement = Statement.Replace(" ", "").ToUpper();

                if (Statement.StartsWith("SELECT*FROM(") ||
                    Statement.StartsWith("SELECT*FROM["))
                {
                    isAsteriskColumnList = true;
                }
                else
                {
                    int count1 = Default.DSStringOccur(Statement, "SELECT");
                    int count2 = Default.DSStringOccur(Statement, "FROM");

                    if (count1 == 1 && count2 == 1)
                    {
                        if (Statement.Contains("*,"))
                            isAsteriskColumnList = true;
                        else
                        if (Statement.Contains(",*"))
                            isAsteriskColumnList = true;
                        else
                        if (Statement.Contains("*FROM"))
                            isAsteriskColumnList = true;
                        else
                        if (Statement.StartsWith("SELECT*"))
                            isAsteriskColumnList = true;
                    }
                }
            }

            return isAsteriskColumnList;
        }

        /// <summary>
        /// Rebuilds the column list from the source. Control state and results are cleared first.
        /// When BuildColumnsList is 3, the work state is reset, the remap flags are set and
        /// MappingNativeTable is asked to map the table; a failed mapping clears the columns. OData
        /// and GSheet statements with AS aliases are then parsed, with the memo as the fallback.
        /// Exceptions are swallowed, leaving whatever list was found before the error.
        /// </summary>
        public static string GetColumnList_bySourceInfo(RENBELIX.Model.DSStatement stmCurr)
        {
            string ColumnList = string.Empty;

            // The guard sits before the try, so a nested call returns empty without removing the
            // outer call's 'I' marker.
            if (GetColumnList_stack.Contains("I")) // looping
                return ColumnList;

            RENBELIX.DSSocket.LineTracker(
                "    GetColumnList_bySourceInfo", DSToolkitBase.LineNumber(), false);

            try
            {
                GetColumnList_stack += "I";

                // The old list is cleared before any rebuild, so it does not survive a rebuild
                // attempt.
                stmCurr.Work_CtrlColumnSList = String.Empty;
                ClearCtrlColumn(stmCurr);

                DatabaseObjects.LoadControl.RefreshControl.ClearResult();

                bool isBuildColumns = true;

                if (stmCurr != null)
                {
                    // BuildColumnsList is shared state, so setting it here also changes it for
                    // every later call.
                    if (BuildColumnsList == 0)
                        BuildColumnsList = 3;// All extractor with null values
                                             // have columns extracted from source destination.

                    if (BuildColumnsList == 3)
                    {
                        DSUtilLog("              *3  Dictionary statement Column (ColumnsList) is null.",
                            "_", ETLExecutableName, 39, false, bDebug_on, false);

                        ClearWork(stmCurr);

                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;

                            BuildWorkColumnListbyStamentColumnsList(stmCurr);

                        isBuildColumns = MappingNativeTable(
                            stmCurr, true);
                    }

                    DatabaseObjects.LoadControl.RefreshControl.ClearResult();

                    // A failed native mapping leaves the statement with no columns, no list string
                    // and no control columns.
                    if (!isBuildColumns)
                    {
                        stmCurr.vStamentColumnsList.Clear();
                        stmCurr.Work_CtrlColumnSList = String.Empty;
                        ClearCtrlColumn(stmCurr);
                    }

                    if (
                        DatabaseObjects.LoadControl.RefreshControl.IsOdata(
                            (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID) ||
                        DatabaseObjects.LoadControl.RefreshControl.IsGSheet(
                            (DataSource_Type)dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID))
                    {
                        // The lowercased " as " test detects aliases only in the light text.
                        // Without one, OData and GSheet statements go straight to the memo.
                        if (stmCurr.vStatement_SQLStatement_Light.ToLower().Contains(" as "))
                        {
                            ColumnList = GetColumnList_byStatement(
                                string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ?
                                    Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light,
                                    stmCurr);
                        }
                    }
                }

                if (string.IsNullOrEmpty(ColumnList))
                    ColumnList = GetColumnList_byMemo(stmCurr);

                if (string.IsNullOrEmpty(ColumnList))
                    ColumnList = GetColumnList_byMemo(stmCurr);
            }
            catch (Exception)
            {
            }
            finally
            {
                Remove_List_stack(stmCurr, "I");

                // The success note is logged only when a list was found, after the marker has been
                // removed.
                if (!string.IsNullOrEmpty(ColumnList))
                    DSUtilLog("              " + stmCurr.vStatement_Name_Statement +
                        ", Complex query or reset with active connection.",
                            "_", ETLExecutableName, 39, false, bDebug_on, false);
            }

            return ColumnList;
        }
    }
}
