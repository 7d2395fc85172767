/*
 * MountCommands makes one pass over the statement's column list. For every usable column it
 * appends to the final-table definition, the temp-table definition, the transform select list, the
 * insert column list and the control column lists, and it fills position-indexed key lists for
 * load types 2 and 3. For SQL Server sources it can rewrite Work_LoadStatement in place, wrapping
 * individual columns in CAST or CONVERT expressions. Columns absent from Work_CtrlColumnSList are
 * set aside in two lists; when Work_Ctrl_RemapReset is set they are removed from the statement and
 * reported through RefreshControl. After the loop it writes the key, filter and delta values back
 * to the statement, then calls ClearColumnsList and GetDeltaControl. Any exception inside the try
 * block becomes a merged error message in RefreshControl instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using System.Collections;
using System.Runtime.CompilerServices;
using ds.tools.lib;


namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    {
        //Load Matadata and Mount Commands

        public static void MountCommands(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {

            // Tracing comes first, then ClearWork runs on the statement before any of its Work_*
            // strings are appended to below.
            DSSocket.LineTracker("    Mount Commands", DSToolkitBase.LineNumber());
            ClearWork(stmCurr);

            // Gets one record per column whose type changes, that has a transform, or that is a
            // key: fields are separated by "|" and each record ends in "|0;".
            string SourceTargetColumns = string.Empty;
            // These ArrayLists are used as position-indexed slots: slot k-1 holds the column whose
            // sequence number is k. They are padded with empty strings, so gaps in the numbering
            // are allowed and are skipped when the lists are joined later.
            ArrayList UpsertKeysCtrl = new ArrayList();
            ArrayList FilterKeysCtrl = new ArrayList();
            ArrayList UpsertKeysValueCtrl = new ArrayList();
            ArrayList FilterKeysValueCtrl = new ArrayList();
            ArrayList UpsertKeysOperatorCtrl = new ArrayList();
            // Collects the Load_FilterOperator of every filter column that reaches
            // SetDeltaControl; it is only appended to within this method.
            string Work_LoadFinalStructureinDW_nbrace = string.Empty;
            List<DSStatementColumns> lstDSCMapping = new List<DSStatementColumns>();
            List<DSStatementColumns> lstXTraDSCMapping = new List<DSStatementColumns>();
            // One separator is shared by every string appended in the loop. It stays empty until
            // the final structure has content and then becomes ",", so all of those strings get
            // their commas in step.
            string SpaceComma = string.Empty;
            ClearCtrlColumn(stmCurr);
            // The source column names and their mirrored types are built in parallel; after the
            // loop they become Work_CtrlColumnSList and Work_CtrlColumnType.
            string literalSColumns = string.Empty;
            string literalTColumns = string.Empty;
            lstDSCMapping.Clear();
            lstXTraDSCMapping.Clear();

            // A Work_LoadType that is not numeric throws here, before the try block, so the catch
            // below does not handle it. Load type 2 takes the replace filter columns as the active
            // filter, type 3 takes the upsert ones, and any other type keeps the existing value.
            if (int.Parse(stmCurr.Work_LoadType) == 2)
            {
                stmCurr.ActiveFilterColumnsName = stmCurr.ReplaceFilterColumnsName;
            }

            if (int.Parse(stmCurr.Work_LoadType) == 3)
            {
                stmCurr.ActiveFilterColumnsName = stmCurr.UpsertFilterColumnsName;
            }

            try
            {
                //Verificar o Statement de Carga com motor
                bool loadStatementAwkward = IsQueryComplex(stmCurr.Work_LoadStatement, stmCurr);
                if (!loadStatementAwkward) loadStatementAwkward = stmCurr.Work_LoadStatement.ToUpper().Contains(" JOIN ");
                if (!loadStatementAwkward) loadStatementAwkward = stmCurr.Work_LoadStatement.ToUpper().Contains(".");

                // This is a lower-cased split of the control column list, used for membership
                // tests in the loop. It is recomputed inside the loop whenever it no longer equals
                // the lower-cased raw list, because ColumnListExpandingExplicitly may change
                // Work_CtrlColumnSList while the loop runs.
                string oneUnBracketedString = Default.DSSplitColumnCommaWithBracket(stmCurr.Work_CtrlColumnSList.ToLower());
                ColumnListExpandingExplicitly(stmCurr, IsAsteriskColumnList(stmCurr.Work_LoadStatement));

                //Mapeando e gerando os comandos de criação final

                foreach (EvveRo.RENBELIX.Model.DSStatementColumns strColumns in stmCurr.vStamentColumnsList)
                {
                    if (!string.IsNullOrEmpty(DSToolkitBase.DSUnBracket(strColumns.TargetColumnName, false)) && !stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(strColumns.TargetColumnName)))
                    {
                        // TargetTypeConvertToAlterTBL is seeded from the raw TargetType when it is
                        // empty, then passed through AjustColumnType like the other two types. All
                        // three are lower-cased, so the later Contains("char") tests match
                        // regardless of case.
                        if (string.IsNullOrEmpty(strColumns.TargetTypeConvertToAlterTBL)) strColumns.TargetTypeConvertToAlterTBL = strColumns.TargetType;
                        strColumns.TargetType = AjustColumnType(strColumns.TargetType).ToLower();
                        strColumns.Temp_Tbl_Type = AjustColumnType(strColumns.Temp_Tbl_Type).ToLower();
                        strColumns.TargetTypeConvertToAlterTBL = AjustColumnType(strColumns.TargetTypeConvertToAlterTBL).ToLower();
                        // Null filter values become empty strings, so they can be concatenated and
                        // copied into the key lists below without null checks.
                        if (string.IsNullOrEmpty(strColumns.Load_FilterValue)) strColumns.Load_FilterValue = string.Empty;
                        if (string.IsNullOrEmpty(strColumns.Load_FilterOperator)) strColumns.Load_FilterOperator = string.Empty;

                        // When the column is in the active filter list, its 1-based position there
                        // becomes its filter sequence. The position is the count of commas before
                        // the column's bracket, plus one. For example, if the split list reads
                        // [A],[B],[C] and the column is B, the substring "[A],[" has one comma,
                        // giving sequence 2.
                        if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName.ToString()) && Default.DSSplitColumnCommaWithBracket(stmCurr.ActiveFilterColumnsName.ToLower()).Contains(DSToolkitBase.DSBracket(strColumns.SourceColumnName.ToLower())))
                        {
                            string sTemUnBracketCtrlColumns = Default.DSSplitColumnCommaWithBracket(stmCurr.ActiveFilterColumnsName.ToUpper());
                            int TargetPKSequence = (DSToolkitBase.DSCharOccur(sTemUnBracketCtrlColumns.Substring(0, sTemUnBracketCtrlColumns.IndexOf(DSToolkitBase.DSBracket(strColumns.SourceColumnName.ToUpper())) + 1), ',') + 1);
                            // Type 2 stores the position in Load_ReplaceFilter and type 3 in
                            // Load_UpsertFilter. Any other type zeroes only Load_UpsertFilter and
                            // leaves Load_ReplaceFilter as it was.
                            if (int.Parse(stmCurr.Work_LoadType) == 2)
                            {
                                strColumns.Load_ReplaceFilter = TargetPKSequence;
                            }
                            else if (int.Parse(stmCurr.Work_LoadType) == 3)
                            {
                                strColumns.Load_UpsertFilter = TargetPKSequence;
                            }
                            else
                            {
                                strColumns.Load_UpsertFilter = 0;
                            }                            
                        }
                        else
                        {
                            // A column outside the active filter has both filter sequences zeroed,
                            // so it takes no slot in either filter list.
                            strColumns.Load_UpsertFilter = strColumns.Load_ReplaceFilter = 0;
                        }

                        //handling source mirrored column
                        strColumns.SourceTypeMirrored = GetBasicFormat(strColumns.Temp_Tbl_Type);

                        if (oneUnBracketedString != stmCurr.Work_CtrlColumnSList.ToLower())
                            oneUnBracketedString = Default.DSSplitColumnCommaWithBracket(stmCurr.Work_CtrlColumnSList.ToLower());

                        // A column missing from the control list is diverted and skips every
                        // remaining step. Columns with Ctrl_Exist go to the extra list, tested
                        // through GetColumnContainedIn; the others go to the mapping list, tested
                        // as a bracketed substring. Neither kind contributes to any structure
                        // string or key list.
                        if (strColumns.Ctrl_Exist)
                        {
                            if (!GetColumnContainedIn(oneUnBracketedString, strColumns.SourceColumnName.ToLower()))
                            {
                                lstXTraDSCMapping.Add(strColumns);
                                continue;
                            }
                        }
                        else
                        {
                            if (!oneUnBracketedString.ToLower().Contains(DSToolkitBase.DSBracket(strColumns.SourceColumnName.ToLower())))
                            {
                                lstDSCMapping.Add(strColumns);
                                continue;
                            }
                        }

                        //locking maximum extent of the destination column when not transforming - may disregard this step in some cases
                        {
                            // Unless ForceVMax is set, the temp type follows the adjusted target
                            // type. The forced branch then applies to ForceVMax columns, and also
                            // to every char-like temp type when bDSLoadForceVMaxAll is on.
                            if (!strColumns.Temp_Tbl_ForceVMax && strColumns.TargetType != strColumns.Temp_Tbl_Type) strColumns.Temp_Tbl_Type = strColumns.TargetType;
                            //Case Default.bDSLoadForceVMaxAll = true, apply this procedure for all indefined source lenth
                            if (strColumns.Temp_Tbl_ForceVMax || (Default.bDSLoadForceVMaxAll && strColumns.Temp_Tbl_Type.ToLower().Contains("char")))
                            {
                                strColumns.Temp_Tbl_Type = "varchar(max)";
                                // With no transform, the target type becomes varchar(max) as well.
                                // The exception is when the global flag is on and the target is
                                // already char-like; then the target keeps its own length.
                                if (string.IsNullOrEmpty(strColumns.TransformSQL.Trim()))
                                {
                                    if (!Default.bDSLoadForceVMaxAll || !strColumns.TargetType.Contains("char")) strColumns.TargetType = strColumns.Temp_Tbl_Type;
                                }

                                // For SQL Server sources the column list is expanded first. A cast
                                // is considered only for non-awkward statements where the column
                                // is not already aliased; aliases are checked with all spaces
                                // removed, as "as[name]" or "asname".
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)SourceEngine.SQLServer)
                                {
                                    ColumnListExpandingExplicitly(stmCurr, false);
                                    if (!loadStatementAwkward)
                                    {
                                        if (!stmCurr.Work_LoadStatement.ToLower().Replace(" ", "").Contains("as[" + DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName) + "]") && !stmCurr.Work_LoadStatement.ToLower().Replace(" ", "").Contains("as" + DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName)))
                                        {
                                            string newCast = string.Empty;

                                            // Date source types are converted to text with CONVERT
                                            // style 121; any other type is CAST to the temp type.
                                            // For example, a column Amount with temp type
                                            // varchar(max) becomes CAST([Amount] AS varchar(max))
                                            // AS[Amount].
                                            if (strColumns.SourceType.ToLower().Contains("date"))
                                            {
                                                newCast = "Convert(varchar, [" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "], 121) AS[" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "]";
                                            }
                                            else
                                            {
                                                newCast = "CAST([" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "] AS " + strColumns.Temp_Tbl_Type + ") AS[" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "]";
                                            }

                                            // The rewrite happens only when the column is not
                                            // already inside a cast, and when its plain and
                                            // bracketed names each occur fewer than two times in
                                            // the lower-cased statement. This keeps the
                                            // replacement to a single reference.
                                            if (!stmCurr.Work_LoadStatement.ToLower().Contains("cast([" + DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName) + "]") && !stmCurr.Work_LoadStatement.ToLower().Contains("cast(" + DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName)) && Default.DSStringOccur(stmCurr.Work_LoadStatement.ToLower(), DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName))<2 && Default.DSStringOccur(stmCurr.Work_LoadStatement.ToLower(), DSToolkitBase.DSBracket(strColumns.SourceColumnName.ToLower()))<2)
                                            {
                                                // A bracketed reference that is not "."-qualified is
                                                // replaced directly. Otherwise, unqualified
                                                // plain-name references are replaced when they
                                                // appear between a space/comma and a space/comma.
                                                // These String.Replace calls are case-sensitive.
                                                if (stmCurr.Work_LoadStatement.Contains(DSToolkitBase.DSBracket(strColumns.SourceColumnName)) && !stmCurr.Work_LoadStatement.Contains("." + DSToolkitBase.DSBracket(strColumns.SourceColumnName)))
                                                {
                                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace(DSToolkitBase.DSBracket(strColumns.SourceColumnName), newCast);
                                                }
                                                else if (!stmCurr.Work_LoadStatement.Contains("." + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false)))
                                                {
                                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace(" " + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + " ", " " + newCast + " ");
                                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace("," + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + " ", "," + newCast + " ");
                                                    stmCurr.Work_LoadStatement = stmCurr.Work_LoadStatement.Replace("," + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + ",", "," + newCast + ",");
                                                }
                                            }
                                            // The log entry is written only when the cast text
                                            // actually ended up in the statement, so a pattern
                                            // that failed to match leaves no log.
                                            if (stmCurr.Work_LoadStatement.Contains(newCast)) Default.DSUtilLog("              Adjusting the " + strColumns.SourceColumnName + " field, Force " + strColumns.SourceType + " source format to " + strColumns.Temp_Tbl_Type + " as described in Design." + Environment.NewLine + "\t\t\t\t\t\t\t\t\t\t\t\t   " + newCast, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                        }
                                    }
                                }
                                // After any rewrite, a forced column whose target is not char-like
                                // gets varchar(50) as its temp type. This overrides the
                                // varchar(max) set at the top of the branch.
                                if (!strColumns.TargetType.Contains("char")) strColumns.Temp_Tbl_Type = "varchar(50)";                              
                            }
                            else
                            {
                                // For non-forced SQL Server columns, a temp type or target type
                                // containing timestamp or rowversion is replaced by varchar(23).
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)SourceEngine.SQLServer)
                                {
                                    //handling timestamp/rowversion
                                    if (strColumns.Temp_Tbl_Type.ToLower().Contains("timestamp") || strColumns.Temp_Tbl_Type.ToLower().Contains("rowversion"))
                                    {
                                        strColumns.Temp_Tbl_Type = "varchar(23)";
                                    }
                                }

                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)SourceEngine.SQLServer)
                                {
                                    if (strColumns.TargetType.ToLower().Contains("timestamp") || strColumns.TargetType.ToLower().Contains("rowversion"))
                                    {
                                        strColumns.TargetType = "varchar(23)";
                                    }
                                }

                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)SourceEngine.SQLServer)
                                {
                                    // A timestamp or rowversion source with a char temp type is
                                    // converted to text explicitly. CONVERT(BINARY(8), ...)
                                    // followed by CONVERT style 1 gives "0x" plus 16 hex digits,
                                    // which is 18 characters and fits the varchar(23) set above.
                                    if (strColumns.SourceType.ToLower().Contains("timestamp") || strColumns.SourceType.ToLower().Contains("rowversion"))
                                    {
                                        if (strColumns.Temp_Tbl_Type.ToLower().Contains("char"))
                                        {
                                            // The rewrite is skipped when the column name already
                                            // appears directly before ")", that is, already inside
                                            // a call. DSReplace is given a case-insensitive
                                            // comparison here, unlike the casts above.
                                            if (!stmCurr.Work_LoadStatement.ToLower().Contains("[" + DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName) + "])") && !stmCurr.Work_LoadStatement.ToLower().Contains(DSToolkitBase.DSLowerUnBracket(strColumns.SourceColumnName) + ")"))
                                            {
                                                string newCast = "CONVERT(VARCHAR(23), CONVERT(BINARY(8),[" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "]), 1) AS [" + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "]";
                                                if (stmCurr.Work_LoadStatement.ToLower().Contains(DSToolkitBase.DSBracket(strColumns.SourceColumnName.ToLower())))
                                                {
                                                    stmCurr.Work_LoadStatement = DSToolkitBase.DSReplace(stmCurr.Work_LoadStatement, DSToolkitBase.DSBracket(strColumns.SourceColumnName), newCast, StringComparison.CurrentCultureIgnoreCase);
                                                }
                                                else if (stmCurr.Work_LoadStatement.ToLower().Contains(DSToolkitBase.DSUnBracket(strColumns.SourceColumnName.ToLower(), false)))
                                                {
                                                    stmCurr.Work_LoadStatement = DSToolkitBase.DSReplace(stmCurr.Work_LoadStatement, DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false), newCast, StringComparison.CurrentCultureIgnoreCase);
                                                }
                                                if (stmCurr.Work_LoadStatement.Contains(newCast)) Default.DSUtilLog("              Adjusting the " + strColumns.SourceColumnName + " field, converting timestamp/rowversion into char, this procedure must be explicit." + Environment.NewLine + "                                               " + newCast, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                            }
                                        }
                                    }
                                }

                                // For non-SQL Server sources, a byte source stored as image, under
                                // an asterisk statement with Work_Ctrl_Remapping set, triggers
                                // expansion of the column list.
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != (int)SourceEngine.SQLServer)
                                {
                                    if (strColumns.SourceType.ToLower().Contains("byte") && strColumns.Temp_Tbl_Type.ToLower().Contains("image") && IsAsteriskColumnList(stmCurr.Work_LoadStatement) && stmCurr.Work_Ctrl_Remapping)
                                    {
                                        ColumnListExpandingExplicitly(stmCurr, false);
                                    }
                                }
                            }
                        }

                        // Once the final structure is non-empty the separator stays ",". Nothing
                        // inside the loop resets it, so every later append in the loop is
                        // comma-led.
                        if (stmCurr.Work_LoadFinalStructureinDW != "")
                        {
                            SpaceComma = ",";
                        }

                        // Emission is keyed on the source name being absent from the temp
                        // structure, so two columns sharing a source name contribute only once.
                        // Final columns carry their own nullability, while temp columns are always
                        // NULL.
                        if (!stmCurr.Work_LoadTempStructure.Contains(DSToolkitBase.DSBracket(strColumns.SourceColumnName)))
                        {
                            stmCurr.Work_LoadFinalStructureinDW = stmCurr.Work_LoadFinalStructureinDW + SpaceComma
                            + DSToolkitBase.DSBracket(strColumns.TargetColumnName) + " " + strColumns.TargetType
                            + (strColumns.TargetIsNulls == true ? " NULL" : " NOT NULL");

                            stmCurr.Work_LoadTempStructure = stmCurr.Work_LoadTempStructure + SpaceComma
                            + DSToolkitBase.DSBracket(strColumns.SourceColumnName) + " " + strColumns.Temp_Tbl_Type + " NULL";

                            // This builds the select item from temp to final. With no transform,
                            // it is "[T]" if source and target match, else "[S] AS [T]". A
                            // transform already aliased or ending in the target name is used as
                            // is; otherwise it becomes "(expr) AS [T]". For example, transform a+b
                            // with target Total gives (a+b) AS [Total].
                            stmCurr.Work_LoadTMP2FinalTransformations = stmCurr.Work_LoadTMP2FinalTransformations + SpaceComma + (string.IsNullOrEmpty(strColumns.TransformSQL) ? DSToolkitBase.DSBracket(strColumns.SourceColumnName) == DSToolkitBase.DSBracket(strColumns.TargetColumnName) ? DSToolkitBase.DSBracket(strColumns.TargetColumnName) : DSToolkitBase.DSBracket(strColumns.SourceColumnName) + " AS " + DSToolkitBase.DSBracket(strColumns.TargetColumnName) : strColumns.TransformSQL.Contains(" AS" + DSToolkitBase.DSBracket(strColumns.TargetColumnName)) || strColumns.TransformSQL.Trim().EndsWith(DSToolkitBase.DSBracket(strColumns.TargetColumnName)) || strColumns.TransformSQL.Trim().EndsWith(DSToolkitBase.DSUnBracket(strColumns.TargetColumnName, false)) ? strColumns.TransformSQL : "(" + strColumns.TransformSQL + ") AS " + DSToolkitBase.DSBracket(strColumns.TargetColumnName));

                            literalSColumns = literalSColumns + SpaceComma + DSToolkitBase.DSBracket(strColumns.SourceColumnName);
                            literalTColumns = literalTColumns + SpaceComma + strColumns.SourceTypeMirrored;
                            stmCurr.Work_LoadInsertColumns = stmCurr.Work_LoadInsertColumns + SpaceComma + DSToolkitBase.DSBracket(strColumns.TargetColumnName);

                            // This global is overwritten for each emitted column, so after the
                            // loop it holds the last one as "name,temp type".
                            Default.DS_DClmnLName = DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false) + "," + strColumns.Temp_Tbl_Type;


                            // The key slot is placed by primary-key sequence. Sequence 3 in an
                            // empty list pads it to ["", "", [Col]]. A repeated sequence number
                            // overwrites the earlier column.
                            if (strColumns.TargetPKSequence > 0)
                            {
                                do
                                {
                                    if (UpsertKeysCtrl.Count < strColumns.TargetPKSequence) UpsertKeysCtrl.Add(string.Empty);
                                } while (UpsertKeysCtrl.Count < strColumns.TargetPKSequence);
                                UpsertKeysCtrl[strColumns.TargetPKSequence - 1] = DSToolkitBase.DSBracket(strColumns.TargetColumnName);
                            }

                            // Upsert filter slots work the same way. The operator list is padded
                            // in step with the value list and receives the column's
                            // Load_FilterValue at the same index.
                            if (strColumns.Load_UpsertFilter > 0 && int.Parse(stmCurr.Work_LoadType) == 3)
                            {
                                do
                                {
                                    if (UpsertKeysValueCtrl.Count < strColumns.Load_UpsertFilter)
                                    {
                                        UpsertKeysValueCtrl.Add(string.Empty);
                                        UpsertKeysOperatorCtrl.Add(string.Empty);
                                    }
                                } while (UpsertKeysValueCtrl.Count < strColumns.Load_UpsertFilter);
                                UpsertKeysValueCtrl[strColumns.Load_UpsertFilter - 1] = DSToolkitBase.DSBracket(strColumns.TargetColumnName);
                                UpsertKeysOperatorCtrl[strColumns.Load_UpsertFilter - 1] = strColumns.Load_FilterValue;
                            }
                            // Replace filter slots store the column and its filter value. An empty
                            // value falls back to LoadConstantDelta, which is also written back
                            // onto the column.
                            if (strColumns.Load_ReplaceFilter > 0 && int.Parse(stmCurr.Work_LoadType) == 2)
                            {
                                do
                                {
                                    if (FilterKeysCtrl.Count < strColumns.Load_ReplaceFilter)
                                    {
                                        FilterKeysCtrl.Add(string.Empty);
                                        FilterKeysValueCtrl.Add(string.Empty);
                                    }
                                } while (FilterKeysCtrl.Count < strColumns.Load_ReplaceFilter);
                                FilterKeysCtrl[strColumns.Load_ReplaceFilter - 1] = DSToolkitBase.DSBracket(strColumns.TargetColumnName);
                                FilterKeysValueCtrl[strColumns.Load_ReplaceFilter - 1] = strColumns.Load_FilterValue;

                                if (string.IsNullOrEmpty(strColumns.Load_FilterValue) && !string.IsNullOrEmpty(stmCurr.LoadConstantDelta))
                                {
                                    FilterKeysValueCtrl[strColumns.Load_ReplaceFilter - 1] = strColumns.Load_FilterValue = stmCurr.LoadConstantDelta;
                                }
                            }

                            // A record is added only when the target type differs from the temp
                            // type, a transform exists, or the column is a key. The type field is
                            // left empty when the two types are equal, and the transform is cut
                            // before its last " AS[" alias. Example: Total|decimal|a+b|0|0;
                            if (strColumns.TargetType != null && strColumns.Temp_Tbl_Type != null && strColumns.TransformSQL != null
                             && (strColumns.TargetType.ToLower().Trim() != strColumns.Temp_Tbl_Type.ToLower().Trim()
                             || !string.IsNullOrEmpty(strColumns.TransformSQL.Trim()) || strColumns.TargetPKSequence > 0))
                                SourceTargetColumns = SourceTargetColumns + strColumns.TargetColumnName + "|" + (strColumns.TargetType == strColumns.Temp_Tbl_Type ? "" : strColumns.TargetType) + "|" + (strColumns.TransformSQL.Contains(" AS[") ? strColumns.TransformSQL.Substring(0, strColumns.TransformSQL.LastIndexOf(" AS[")) : strColumns.TransformSQL.Trim()) + "|" + strColumns.TargetPKSequence.ToString().Trim() + "|0;";

                            // For load types 2 and 3, each column holding a filter slot is passed
                            // to SetDeltaControl, and its operator is collected.
                            if (int.Parse(stmCurr.Work_LoadType) == 2 || int.Parse(stmCurr.Work_LoadType) == 3)
                            {
                                if (strColumns.Load_ReplaceFilter > 0 || strColumns.Load_UpsertFilter > 0)
                                {
                                    SetDeltaControl(stmCurr, strColumns);
                                    Work_LoadFinalStructureinDW_nbrace += strColumns.Load_FilterOperator;
                                }
                            }


                        }

                    }
                }

                // With TruncateTable_on off, the final structure is rebuilt from the whole column
                // list, sorted case-insensitively by unbracketed target name. This list still
                // includes the diverted columns. The temp structure and the other strings keep the
                // loop order.
                if (!DSConstantArea.TruncateTable_on)
                {
                    SpaceComma = "";
                    stmCurr.Work_LoadFinalStructureinDW = string.Empty;
                    foreach (EvveRo.RENBELIX.Model.DSStatementColumns strColumns in stmCurr.vStamentColumnsList.OrderBy(c => DSToolkitBase.DSUnBracket(c.TargetColumnName, false), StringComparer.OrdinalIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(DSToolkitBase.DSUnBracket(strColumns.TargetColumnName, false)) && !stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(strColumns.TargetColumnName)))
                        {
                            if (stmCurr.Work_LoadFinalStructureinDW != "")
                            {
                                SpaceComma = ",";
                            }

                            stmCurr.Work_LoadFinalStructureinDW = stmCurr.Work_LoadFinalStructureinDW + SpaceComma
                            + DSToolkitBase.DSBracket(strColumns.TargetColumnName) + " " + strColumns.TargetType
                            + (strColumns.TargetIsNulls == true ? " NULL" : " NOT NULL");
                            SpaceComma = ",";
                        }
                    }
                }

                // Missing columns are handled only when no result message is pending, the mapping
                // list is non-empty, and the statement is not an asterisk select.
                string sListMissingColumns = string.Empty;
                if (string.IsNullOrEmpty(RefreshControl.ComandResult) && lstDSCMapping.Count > 0 && !IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                {
                    foreach (EvveRo.RENBELIX.Model.DSStatementColumns strColumns in lstDSCMapping)
                    {
                        // Under RemapReset each diverted column has Ctrl_Exist cleared and is
                        // removed from the statement's list. Only columns with a transform that
                        // are also TargetPK are named in the warning. Removing from
                        // vStamentColumnsList is possible here because the loop iterates the
                        // separate lstDSCMapping.
                        if (stmCurr.Work_Ctrl_RemapReset)
                        {
                            strColumns.Ctrl_Exist = false;
                            if (!string.IsNullOrEmpty(strColumns.TransformSQL) && strColumns.TargetPK)
                            {
                                sListMissingColumns = sListMissingColumns + (sListMissingColumns == "" ? "" : ",") + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false);
                            }
                            stmCurr.vStamentColumnsList.Remove(strColumns);
                        }
                    }

                    if (sListMissingColumns != "")
                    {
                        // The warning is merged into RefreshControl first, and the merged
                        // ComandResult is then what gets logged.
                        RefreshControl.MergeMessageResult("[DS Warning : 01058," + DSToolkitBase.LineNumber(340) + "] Failed during the table mapping column(s) (" + sListMissingColumns + ") in table " + Default.DSinfo_TableName + ", Column(s) not found in data source.", stmCurr.Work_Ctrl_RemapReset, "");
                        Default.DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 41, true, DSLog.bDebug_on, false, false, 0, 0);
                    }
                    // ClearColumnsList runs here only when this branch is entered, whether or not
                    // a warning was raised.
                    ClearColumnsList(stmCurr);
                    sListMissingColumns = string.Empty;
                }

                // Extra columns, those with Ctrl_Exist but absent from the control list, are
                // handled the same way. Here Ctrl_Exist is left unchanged.
                if (string.IsNullOrEmpty(RefreshControl.ComandResult) && lstXTraDSCMapping.Count > 0 && !IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                {
                    foreach (EvveRo.RENBELIX.Model.DSStatementColumns strColumns in lstXTraDSCMapping)
                    {
                        if (stmCurr.Work_Ctrl_RemapReset)
                        {
                            stmCurr.vStamentColumnsList.Remove(strColumns);
                            if (!string.IsNullOrEmpty(strColumns.TransformSQL) && strColumns.TargetPK)
                            {
                                sListMissingColumns = sListMissingColumns + (sListMissingColumns == "" ? "" : ",") + DSToolkitBase.DSUnBracket(strColumns.SourceColumnName, false);
                            }
                        }
                    }

                    if (sListMissingColumns != "")
                    {
                        RefreshControl.MergeMessageResult("[DS Warning : 01054," + DSToolkitBase.LineNumber(364) + "] Failed during the table mapping column(s) (" + sListMissingColumns + ") in table " + Default.DSinfo_TableName + ", Column(s) present in the Statement and not found in the data source, check the context regarding these field(s).", stmCurr.Work_Ctrl_RemapReset, "");
                        Default.DSUtilLog(RefreshControl.ComandResult, RefreshControl.ComandSourceError, DSConstantArea.ETLExecutableName, 41, true, DSLog.bDebug_on, false, false, 0, 0);
                    }
                    sListMissingColumns = string.Empty;

                }

                // The control list is replaced by the source columns actually emitted in the loop,
                // in loop order.
                stmCurr.Work_CtrlColumnSList = literalSColumns;

                // An asterisk statement with a non-empty control list is expanded to explicit
                // columns.
                if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && IsAsteriskColumnList(stmCurr.Work_LoadStatement))
                {
                    ColumnListExpandingExplicitly(stmCurr, false);
                }

                // BuildCtrlColumn and then PolishingCtrlColumn run only when Work_Ctrl_ColumnReset
                // is set.
                if (stmCurr.Work_Ctrl_ColumnReset)
                {
                    BuildCtrlColumn(stmCurr);
                    PolishingCtrlColumn(stmCurr, false);
                }

                // Commas become ";" before splitting, so every comma-separated piece becomes one
                // list entry. An empty string yields a list with a single empty entry.
                stmCurr.Work_CtrlColumnType = literalTColumns.Replace(",", ";").Split(new char[] { ';' }).ToList();


                // With nothing mapped, the table is flagged unmapped and a remap is requested, and
                // the method returns. This skips the key write-back, ClearColumnsList,
                // GetDeltaControl and the trailing expansion.
                if (string.IsNullOrEmpty(stmCurr.Work_LoadFinalStructureinDW))
                {
                    Default.bDSMappedTable = false;
                    stmCurr.Work_Ctrl_RemapReset = true;
                    return;
                }
     
                stmCurr.vStatement_SourceTargetColumns = SourceTargetColumns;
                
                // The unique-key list is rebuilt in sequence order, skipping empty padding slots
                // and entries already present.
                if (UpsertKeysCtrl.Count > 0)
                {
                    stmCurr.vStatement_LoadUKColumns = string.Empty;
                    for (int i = 0; i < UpsertKeysCtrl.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(UpsertKeysCtrl[i].ToString()) && !stmCurr.vStatement_LoadUKColumns.ToLower().Contains(DSToolkitBase.DSBracket(UpsertKeysCtrl[i].ToString().ToLower())))
                        {
                            stmCurr.vStatement_LoadUKColumns = stmCurr.vStatement_LoadUKColumns + (string.IsNullOrEmpty(stmCurr.vStatement_LoadUKColumns) ? "" : ",") + DSToolkitBase.DSBracket(UpsertKeysCtrl[i].ToString());
                        }
                    }
                }

                // ActiveFilterColumnsName is cleared and set again only if filter keys were found
                // for the current load type.
                stmCurr.ActiveFilterColumnsName = string.Empty;
                if (FilterKeysCtrl.Count > 0 || UpsertKeysValueCtrl.Count > 0)
                {

                    string Filter_columns = string.Empty;
                    string keySCols = string.Empty;
                    // For type 2 the filter columns and their values are joined in slot order.
                    // ReplaceFilterColumnsName is updated when its unbracketed, lower-cased form
                    // differs, and LoadConstantDelta receives the joined values.
                    if (int.Parse(stmCurr.Work_LoadType) == 2)
                    {
                        for (int i = 0; i < FilterKeysCtrl.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(FilterKeysCtrl[i].ToString()))
                            {
                                keySCols = keySCols + (string.IsNullOrEmpty(keySCols) ? "" : ",") + FilterKeysCtrl[i].ToString();
                                Filter_columns = Filter_columns + (string.IsNullOrEmpty(Filter_columns) ? "" : ",") + FilterKeysValueCtrl[i].ToString();
                            }
                        }

                        if (!string.IsNullOrEmpty(keySCols))
                        {
                            if (DSToolkitBase.DSUnBracket(stmCurr.ReplaceFilterColumnsName.ToLower(), false) != DSToolkitBase.DSUnBracket(keySCols.ToLower(), false))
                            {
                                stmCurr.ReplaceFilterColumnsName = DSToolkitBase.DSUnBracket(keySCols, false);
                            }

                            if (int.Parse(stmCurr.Work_LoadType) == 2)
                            {
                                stmCurr.ActiveFilterColumnsName = stmCurr.ReplaceFilterColumnsName;
                                stmCurr.LoadConstantDelta = Filter_columns;
                            }
                        }
                    }


                    // Both accumulators are reset so the type 3 pass starts empty.
                    keySCols = Filter_columns = string.Empty;
                    // For type 3 the upsert columns and their stored values are joined.
                    // UpsertFilterColumnsName is updated when it differs, and LoadConstantDelta is
                    // cleared.
                    if (int.Parse(stmCurr.Work_LoadType) == 3)
                    {
                        for (int i = 0; i < UpsertKeysValueCtrl.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(UpsertKeysValueCtrl[i].ToString()))
                            {
                                keySCols = keySCols + (string.IsNullOrEmpty(keySCols) ? "" : ",") + UpsertKeysValueCtrl[i].ToString();
                                Filter_columns = Filter_columns + (string.IsNullOrEmpty(Filter_columns) ? "" : ",") + UpsertKeysOperatorCtrl[i].ToString();
                            }
                        }

                        if (!string.IsNullOrEmpty(keySCols))
                        {
                            if (DSToolkitBase.DSUnBracket(stmCurr.UpsertFilterColumnsName.ToLower(), false) != DSToolkitBase.DSUnBracket(keySCols.ToLower(), false))
                            {
                                stmCurr.UpsertFilterColumnsName = DSToolkitBase.DSUnBracket(keySCols, false);
                            }

                            if (int.Parse(stmCurr.Work_LoadType) == 3)
                            {
                                stmCurr.ActiveFilterColumnsName = stmCurr.UpsertFilterColumnsName;
                                stmCurr.LoadConstantDelta = string.Empty;
                            }
                        }
                    }

                }

                // These two calls run only on the successful path, after all write-backs.
                ClearColumnsList(stmCurr);
                GetDeltaControl(stmCurr);

            }
            catch (Exception)
            {
                // Any exception in the mapping is turned into a merged error message that names
                // Default.DSColumnName when it is set. Execution then continues to the final
                // expansion.
                RefreshControl.MergeMessageResult("[DS ERROR : 5836," + DSToolkitBase.LineNumber(471) + "] Failed during the table mapping " + (Default.DSColumnName == "" ? "" : "column " + Default.DSColumnName + " in ") + "table " + Default.DSinfo_TableName + ". " + DSConstantArea.gAppCstLineSkip, false, "");
            }

            // This check runs after both the successful and the caught-error paths, re-expanding
            // an asterisk statement that still has a control column list.
            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && IsAsteriskColumnList(stmCurr.Work_LoadStatement))
            {
                ColumnListExpandingExplicitly(stmCurr, false);
            }
        }
    }
}
