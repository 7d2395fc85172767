/*
 * Maps one source column into the types, keys and delta-control settings of a load statement, and
 * reconciles a stored column with freshly read metadata. NMappingColumns works on the statement's
 * last column. It strips and rebuilds the size suffix of the temp, source and target types, then
 * marks key columns and records them in shared static lists. It can also make the column the
 * delta-control filter and apply per-column type overrides. A finally block fills in default types
 * before a summary line is printed. AdjustingColumn compares a stored column with new type, size
 * and key data, and raises RefreshControl.Save_Column_Definitions when they differ.
 */
using EvveRo.RENBELIX.Constants;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using System;
using System.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    {
        /// <summary>
        /// Returns false only when the delta-control column ends up with a type rejected for an
        /// index key. Every other path, including exceptions that are caught and logged, returns
        /// true. The length, precision and scale arguments shape every size suffix built below. A
        /// precision above 0 always wins over the length.
        /// </summary>
        public static bool NMappingColumns(ref DSStatement stmCurr, int sMpgColumn_Lgth, int sMpgColumn_Prcs, int sMpgColumn_Scle)
        {
            // Always works on the most recently added column, so the caller must append the column
            // before calling. An empty list gives index -1, which fails here, before any try
            // block, and reaches the caller.
            int columnCur = (stmCurr.vStamentColumnsList.Count - 1);
            DSStatementColumns stmColumnCur = (DSStatementColumns)(stmCurr.vStamentColumnsList[columnCur]);
            // Lower-cases the temp type and drops everything from the first parenthesis onward, so
            // "NVARCHAR(50)" becomes "nvarchar". The code below then appends a fresh size suffix
            // to this bare name.
            stmColumnCur.Temp_Tbl_Type = (!stmColumnCur.Temp_Tbl_Type.Contains("(")) ? stmColumnCur.Temp_Tbl_Type.ToLower() : stmColumnCur.Temp_Tbl_Type.ToLower().Substring(0, stmColumnCur.Temp_Tbl_Type.IndexOf("("));
            var Column_Source_Name = DSToolkitBase.DSBracket(stmColumnCur.SourceColumnName);
            DSSocket.LineTracker("    NMappingColumns - " + Column_Source_Name, DSToolkitBase.LineNumber(), false);

            // When the statement's source/target column string lists this column as "name|"
            // (compared lower-case and without brackets), ColumnConvert runs on the statement
            // before any typing is done.
            if (!string.IsNullOrEmpty(stmCurr.vStatement_SourceTargetColumns) && DSToolkitBase.DSLowerUnBracket(stmCurr.vStatement_SourceTargetColumns).Contains(DSToolkitBase.DSLowerUnBracket(Column_Source_Name) + "|"))
            {
                DSCMapping.ColumnConvert(stmCurr);
            }
            // DS_ChangLstColumn is matched as a semicolon-delimited list, so an entry is found
            // only when it is wrapped in semicolons, as in ";cola;colb;". When the column is
            // found, the override loop near the end replaces the computed target type and
            // transform.
            bool SkipTyping = DSToolkitBase.DSLowerUnBracket(Default.DS_ChangLstColumn).Contains(";" + DSToolkitBase.DSLowerUnBracket(Column_Source_Name) + ";");
            bool Column_Source_TypeNumeric = false;
            try
            {
                // When this column is the configured entity-id column, all entity-id load scripts
                // are blanked. The name used for the comparison is blanked too, so no later column
                // in the run matches again.
                if (DSConstantArea.Activate_ColumnEntityId && EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Name_Column_EntityID.ToLower() == Column_Source_Name.ToLower())
                {
                    var by = string.Empty;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Script_Add_Column_Control = by;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Script_Column_EntityID = by;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Content_Column_EntityID = by;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Definition_Column_EntityID = by;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Name_Column_EntityID = by;
                }
                // Same pattern for the union-id column: the definition that was compared is
                // blanked along with its content, name and Load_MkUnionIDC.
                if (DSConstantArea.Activate_ColumnUnionId && EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Definition_Column_UnionID.ToLower() == Column_Source_Name.ToLower())
                {
                    var cf = string.Empty;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Content_Column_UnionID = cf;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Name_Column_UnionID = cf;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_Definition_Column_UnionID = cf;
                    EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl.Load_MkUnionIDC = cf;
                }
                // When this flag is true, every size-building block below is skipped and the type
                // keeps the bare name set above.
                Column_Source_TypeNumeric = GetTypeWithoutSize(stmColumnCur.Temp_Tbl_Type);

                // Turns a null transform into an empty string, so the Contains, Substring and
                // comparison calls below do not fail on null.
                if (string.IsNullOrEmpty(stmColumnCur.TransformSQL))
                {
                    stmColumnCur.TransformSQL = string.Empty;
                }

                // Runs only for the statement's active filter column, which becomes the
                // delta-control column for incremental loads.
                if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName) && DSToolkitBase.DSLowerUnBracket(Column_Source_Name).ToString() == DSToolkitBase.DSLowerUnBracket(stmCurr.ActiveFilterColumnsName.ToString()))
                {
                    string _FilterRuleColumnsName = Default.DSSplitColumnCommaWithBracket(stmCurr.ActiveFilterColumnsName.ToUpper());
                    // Counts the commas before the column in the upper-cased bracketed list and
                    // adds 1, which gives its 1-based position. For "[A],[B],[C]" and column B,
                    // IndexOf gives 4, the prefix "[A],[" has one comma, and the position is 2. If
                    // the column is missing, IndexOf is -1, the prefix is empty and the position
                    // is 1.
                    var _Filter_Column_Rule_Position = DSToolkitBase.DSCharOccur(_FilterRuleColumnsName.Substring(0, _FilterRuleColumnsName.IndexOf(DSToolkitBase.DSBracket(stmColumnCur.SourceColumnName.ToUpper())) + 1), ',') + 1;
                    // Work_LoadType must parse as an integer. A non-numeric value throws, and the
                    // outermost catch logs it as MP6683. Only one of the replace and upsert filter
                    // positions is set, depending on the load type.
                    if (int.Parse(stmCurr.Work_LoadType) == (int)eDSLoadType.LTRepl)
                        stmColumnCur.Load_ReplaceFilter = _Filter_Column_Rule_Position;
                    if (int.Parse(stmCurr.Work_LoadType) == (int)eDSLoadType.LTUpsert)
                        stmColumnCur.Load_UpsertFilter = _Filter_Column_Rule_Position;

                    // Records the column as the delta controller and sets a ">=" filter against
                    // RefreshControl.Delta_Function, so only rows at or beyond the delta value are
                    // loaded.
                    stmCurr.Work_DeltaColumnCntrl = Column_Source_Name;
                    stmColumnCur.Load_FilterOperator = ">=";
                    stmColumnCur.Load_FilterValue = RefreshControl.Delta_Function;
                    RefreshControl.Delta_DataType_Target = stmColumnCur.Temp_Tbl_Type.ToLower();
                    RefreshControl.Delta_DataType_Source = GetSourceTypeDelta(stmColumnCur);
                    RefreshControl.Delta_Size = "150";

                    // Builds the size suffix for the delta target type. Precision 18 and scale 2
                    // on "decimal" give "decimal(18,2)". Char or text types that contain max, with
                    // a length under 5 or over 200, get "(200)". Other char types get "(200)" when
                    // the length is under 5 and their own length otherwise, so "varchar" with
                    // length 30 becomes "varchar(30)".
                    if (!Column_Source_TypeNumeric)
                    {
                        if (sMpgColumn_Prcs > 0)
                        {
                            RefreshControl.Delta_DataType_Target += "(" + sMpgColumn_Prcs.ToString() + "," + sMpgColumn_Scle.ToString() + ")";
                        }
                        else
                        {
                            if (sMpgColumn_Prcs > 50)
                            {
                                RefreshControl.Delta_DataType_Target += "(50)";
                            }
                            else if (((RefreshControl.Delta_DataType_Target.ToLower().Contains("char") && RefreshControl.Delta_DataType_Target.ToLower().Contains("max")) || RefreshControl.Delta_DataType_Target.ToLower().Contains("text")) && ((Convert.ToInt16(sMpgColumn_Lgth) < 5) || (Convert.ToInt16(sMpgColumn_Lgth) > 200)))
                            {
                                {
                                    RefreshControl.Delta_DataType_Target += "(200)";
                                }
                            }
                            else if (RefreshControl.Delta_DataType_Target.ToLower().Contains("char"))
                            {
                                if (Convert.ToInt16(sMpgColumn_Lgth) < 5)
                                {
                                    RefreshControl.Delta_DataType_Target += "(200)";
                                }
                                else
                                {
                                    RefreshControl.Delta_DataType_Target += "(" + sMpgColumn_Lgth.ToString() + ")";
                                }
                            }
                        }
                    }
                    // Called only after the RefreshControl delta type, source type and size fields
                    // above have been filled in.
                    FilterGetTarget();
                    // Taken together, the condition holds when the delta target type contains
                    // "max", unless it also contains "char" and the length is over 200. The
                    // finally block still runs after the return below.
                    if ((RefreshControl.Delta_DataType_Target.ToLower().Contains("text") || RefreshControl.Delta_DataType_Target.ToLower().Contains("max") || ((RefreshControl.Delta_DataType_Target.ToLower().Contains("char") || RefreshControl.Delta_DataType_Target.ToLower().Contains("text")) && ((Convert.ToInt16(sMpgColumn_Lgth) < 5) || (Convert.ToInt16(sMpgColumn_Lgth) > 200)))) && !(RefreshControl.Delta_DataType_Target.ToLower().Contains("char") && Convert.ToInt16(sMpgColumn_Lgth) > 200) && RefreshControl.Delta_DataType_Target.ToLower().Contains("max"))
                    {
                        RefreshControl.MergeMessageResult("[DS Warning : 1750." + DSToolkitBase.LineNumber() + "] Column '" + stmCurr.Work_DeltaColumnCntrl + "' in table '" + DSDataWarehouse.TableName_Out + "' that is marked as a controler is of a type invalid for use as a key column in an index.", false, "");
                        return false;
                    }
                }
                else
                {
                    // Any column that is not the filter column has its replace and upsert filter
                    // positions reset to 0.
                    stmColumnCur.Load_ReplaceFilter = stmColumnCur.Load_ReplaceFilter = stmColumnCur.Load_UpsertFilter = 0;
                    // When a controller is already recorded and the column name contains the
                    // DSPRFX_FCTDAT prefix, the bracketed name is appended directly to
                    // Work_DeltaColumnCntrl, with no separator.
                    if ((stmCurr.Work_DeltaColumnCntrl != string.Empty) && (Default.DSPRFX_FCTDAT != string.Empty) && (Column_Source_Name.Contains(Default.DSPRFX_FCTDAT)))
                        stmCurr.Work_DeltaColumnCntrl = stmCurr.Work_DeltaColumnCntrl + DSToolkitBase.DSBracket(Column_Source_Name);
                }
                // A failure in the sizing and key logic is logged as MP6517. It does not stop the
                // override step that follows.
                try
                {
                    if (!Column_Source_TypeNumeric)
                    {
                        // Opens the size with "(" only. Each branch below closes it with a size
                        // and ")", so "varchar" becomes "varchar(" and then, for example,
                        // "varchar(30) ".
                        stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + "(";
                        stmColumnCur.TargetType = stmColumnCur.Temp_Tbl_Type;
                        // DSColumnIsKey is shared static state. It is reset here for each column
                        // before the three key tests below.
                        Default.DSColumnIsKey = false;
                        // Any transform present at this point is dropped for non-numeric types. A
                        // transform is rebuilt only for long key columns or by the override step.
                        stmColumnCur.TransformSQL = string.Empty;
                        // The source type gets a size only when it has none yet. A length of -1
                        // first gives "varchar(-1)". Removing "-1" leaves "varchar()", and
                        // removing "()" leaves a bare "varchar".
                        if (!stmColumnCur.SourceType.Contains("("))
                        {
                            stmColumnCur.SourceType = stmColumnCur.SourceType + "(";
                            if (sMpgColumn_Prcs > 0)
                            {
                                stmColumnCur.SourceType = stmColumnCur.SourceType + sMpgColumn_Prcs.ToString() + "," + sMpgColumn_Scle.ToString() + ")";
                            }
                            else
                            {
                                stmColumnCur.SourceType = stmColumnCur.SourceType + sMpgColumn_Lgth.ToString() + ")";
                            }
                            if ((stmColumnCur.SourceType.Contains("-1")))
                            {
                                stmColumnCur.SourceType = stmColumnCur.SourceType.Replace("-1", "").Replace("()", "");
                            }
                        }
                        // A column counts as a key if the DSinfo_DEFKey text contains its
                        // bracketed lower-case name, if its name contains the DSPRFX_FKey prefix,
                        // or if the source marks it as primary key. The tests run in that order,
                        // and each is skipped once the flag is set.
                        if ((!Default.DSColumnIsKey) && (Default.DSinfo_DEFKey != string.Empty) && Default.DSinfo_DEFKey.ToLower().Contains(DSToolkitBase.DSBracket(Column_Source_Name.ToLower())))
                            Default.DSColumnIsKey = true;
                        if ((!Default.DSColumnIsKey) && (Default.DSPRFX_FKey != string.Empty) && Column_Source_Name.ToLower().Contains(Default.DSPRFX_FKey.ToLower()))
                            Default.DSColumnIsKey = true;

                        if (!Default.DSColumnIsKey && stmColumnCur.SourcePK.Equals(true))
                        {
                            Default.DSColumnIsKey = true;
                        }

                        if (Default.DSColumnIsKey)
                        {
                            // Key columns with no sequence get sequence 1 on both source and
                            // target, so every key column has a sequence.
                            if (stmColumnCur.SourcePKSequence == 0)
                            {
                                stmColumnCur.TargetPKSequence = stmColumnCur.SourcePKSequence = 1;
                            }

                            stmColumnCur.TargetPK = stmColumnCur.SourcePK = true;
                            // Key values longer than 50, or with no positive length, are cast to
                            // varchar(50) in the transform.
                            if (((Convert.ToInt16(sMpgColumn_Lgth) > 50) | (Convert.ToInt16(sMpgColumn_Lgth) < 1)))
                                stmColumnCur.TransformSQL = "CAST(" + DSToolkitBase.DSBracket(Column_Source_Name) + " AS varchar(50))";

                            // Adds the bracketed name to the comma-separated unique-key list once.
                            // The comma is added only when the list already holds an entry.
                            if (!stmCurr.Work_LoadUKColumns.Contains(DSToolkitBase.DSBracket(Column_Source_Name)))
                                stmCurr.Work_LoadUKColumns = stmCurr.Work_LoadUKColumns + (string.IsNullOrEmpty(stmCurr.Work_LoadUKColumns) ? "" : ",") + DSToolkitBase.DSBracket(Column_Source_Name);
                            // For a length outside 1 to 255 the temp type becomes MAX, while the
                            // target key type is capped at 50. With length 0, "nvarchar(" gives
                            // temp "nvarchar(MAX)" and target "nvarchar(50)". The source type is
                            // closed only if it still ends with "(".
                            if (((sMpgColumn_Lgth < 1) | (sMpgColumn_Lgth > 255)))
                            {
                                stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + "MAX)";
                                stmColumnCur.SourceType = stmColumnCur.SourceType + (stmColumnCur.SourceType.EndsWith("(") ? "MAX) " : "");
                                stmColumnCur.TargetType = stmColumnCur.TargetType + "50)";
                            }
                            else
                            {
                                // Picks the target size. Precision and scale are used when
                                // GetTypeWithPrecision accepts the type and the precision is above
                                // 0. Otherwise the length is used.
                                if (GetTypeWithPrecision(stmColumnCur.TargetType) && sMpgColumn_Prcs > 0)
                                    stmColumnCur.TargetType = stmColumnCur.TargetType + sMpgColumn_Prcs.ToString() + "," + sMpgColumn_Scle.ToString() + ")";
                                else if (sMpgColumn_Prcs > 50)
                                    stmColumnCur.TargetType = stmColumnCur.TargetType + "50)";
                                else
                                    stmColumnCur.TargetType = stmColumnCur.TargetType + sMpgColumn_Lgth.ToString() + ")";
                                if (sMpgColumn_Lgth < 1 || sMpgColumn_Lgth > 255)
                                {
                                    stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + "MAX) ";
                                    Default.DS_DClmnLName = Default.DS_DClmnLName + "MAX), ";
                                }
                                else
                                {
                                    // The temp type copies the target size. DS_DClmnLName records
                                    // the size with a period between precision and scale, so 18
                                    // and 2 are written as "18.2), ".
                                    if (GetTypeWithPrecision(stmColumnCur.TargetType) && sMpgColumn_Prcs > 0)
                                    {
                                        stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + Convert.ToString(sMpgColumn_Prcs) + "," + Convert.ToString(sMpgColumn_Scle) + ") ";
                                        Default.DS_DClmnLName = Default.DS_DClmnLName + Convert.ToString(sMpgColumn_Prcs) + "." + Convert.ToString(sMpgColumn_Scle) + "), ";
                                    }
                                    else
                                    {
                                        stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + Convert.ToString(sMpgColumn_Lgth) + ") ";
                                        Default.DS_DClmnLName = Default.DS_DClmnLName + Convert.ToString(sMpgColumn_Lgth) + "), ";
                                    }
                                }
                            }
                            // DSCNTGetTConvet holds semicolon-separated entries of the form
                            // "name|type|transform|0|0". An entry that already exists with empty
                            // fields is filled in place: "name|||" gets the target type and the
                            // transform cut before its last " AS[", and "name||" gets the type
                            // only.
                            if (Default.DSCNTGetTConvet.Contains(Column_Source_Name + "|"))
                            {
                                if ((Default.DSCNTGetTConvet.Contains(Column_Source_Name + "|||") & stmColumnCur.TransformSQL.Contains(" AS[")))
                                    Default.DSCNTGetTConvet = Default.DSCNTGetTConvet.Replace(Column_Source_Name + "|||", Column_Source_Name + "|" + stmColumnCur.TargetType.ToLower() + "|" + stmColumnCur.TransformSQL.Substring(0, stmColumnCur.TransformSQL.LastIndexOf(" AS[")) + "|");
                                if ((Default.DSCNTGetTConvet.Contains(Column_Source_Name + "||")))
                                    Default.DSCNTGetTConvet = Default.DSCNTGetTConvet.Replace(Column_Source_Name + "||", Column_Source_Name + "|" + stmColumnCur.TargetType.ToLower() + "|");
                            }
                            else
                            {
                                // New entries are added only for target types without max. When
                                // the transform is just the column name, the transform field stays
                                // empty. Appending varchar(30) for colA to "x|int||0|0" gives
                                // "x|int||0|0;colA|varchar(30)||0|0".
                                if ((!stmColumnCur.TargetType.ToLower().Contains("max")))
                                {
                                    if (DSToolkitBase.DSUnBracket(stmColumnCur.TransformSQL.ToString(), false) == DSToolkitBase.DSUnBracket(Column_Source_Name.ToString(), false))
                                        Default.DSCNTGetTConvet = Default.DSCNTGetTConvet + (string.IsNullOrEmpty(Default.DSCNTGetTConvet) ? "" : ";") + Column_Source_Name + "|" + stmColumnCur.TargetType.ToLower() + "||0|0";
                                    else
                                        Default.DSCNTGetTConvet = Default.DSCNTGetTConvet + (string.IsNullOrEmpty(Default.DSCNTGetTConvet) ? "" : ";") + Column_Source_Name + "|" + stmColumnCur.TargetType.ToLower() + "|" + (stmColumnCur.TransformSQL.Contains(" AS[") ? stmColumnCur.TransformSQL.Substring(0, stmColumnCur.TransformSQL.LastIndexOf(" AS[")) : stmColumnCur.TransformSQL) + "|0|0";
                                }
                            }
                        }
                        else
                        {
                            // Non-key columns follow the same sizing rules as key columns, except
                            // that an out-of-range length makes both target and temp MAX.
                            if (((sMpgColumn_Lgth < 1) | (sMpgColumn_Lgth > 255)))
                            {
                                stmColumnCur.TargetType = stmColumnCur.TargetType + "MAX)";
                                stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + "MAX) ";
                                Default.DS_DClmnLName = Default.DS_DClmnLName + "MAX), ";
                            }
                            else
                            {
                                if (GetTypeWithPrecision(stmColumnCur.TargetType) && sMpgColumn_Prcs > 0)
                                {
                                    stmColumnCur.TargetType = stmColumnCur.TargetType + Convert.ToString(sMpgColumn_Prcs) + "," + Convert.ToString(sMpgColumn_Scle) + ")";
                                    stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + Convert.ToString(sMpgColumn_Prcs) + "," + Convert.ToString(sMpgColumn_Scle) + ") ";
                                    Default.DS_DClmnLName = Default.DS_DClmnLName + Convert.ToString(sMpgColumn_Prcs) + "." + Convert.ToString(sMpgColumn_Scle) + "), ";
                                }
                                else
                                {
                                    stmColumnCur.TargetType = stmColumnCur.TargetType + Convert.ToString(sMpgColumn_Lgth) + ")";
                                    stmColumnCur.Temp_Tbl_Type = stmColumnCur.Temp_Tbl_Type + Convert.ToString(sMpgColumn_Lgth) + ") ";
                                    Default.DS_DClmnLName = Default.DS_DClmnLName + Convert.ToString(sMpgColumn_Lgth) + "), ";
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var _Desc_Error = "[DS ERROR: MP6517] General column mapping failure" + ex.Message + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + Column_Source_Name + "|" + stmColumnCur.Temp_Tbl_Type + "|" + Convert.ToString(sMpgColumn_Lgth) + "|" + Convert.ToString(sMpgColumn_Prcs) + "|" + Convert.ToString(sMpgColumn_Scle) + "|" + Convert.ToString(stmColumnCur.TargetIsNulls) + "|" + Convert.ToString(stmColumnCur.SourcePK) + "|" + Convert.ToString(SkipTyping);
                    Default.DSUtilLog(_Desc_Error, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)LogType.TL_TypeError, true, false, false, false, 0, 0);
                }
                try
                {
                    // Override step for columns named in DS_ChangLstColumn. ChangLstColumn and
                    // ConvetColumn are read as parallel lists. The string array at the matching
                    // index holds the forced target type in element 1 and an optional transform in
                    // element 2. Empty elements leave the computed values in place.
                    if (SkipTyping)
                    {
                        for (int i = 0; i < Default.ChangLstColumn.Count; i++)
                        {
                            if (Default.ChangLstColumn[i].Trim() != string.Empty && DSToolkitBase.DSLowerUnBracket(Default.ChangLstColumn[i]) == DSToolkitBase.DSLowerUnBracket(Column_Source_Name))
                            {
                                if (((string[])Default.ConvetColumn[i])[1].ToString() != "")
                                    stmColumnCur.TargetType = ((string[])Default.ConvetColumn[i])[1].ToString();
                                if (((string[])Default.ConvetColumn[i]).Length > 2)
                                {
                                    if (((string[])Default.ConvetColumn[i])[2].ToString() != "")
                                    {
                                        stmColumnCur.TransformSQL = ((string[])Default.ConvetColumn[i])[2].ToString();
                                        // Brackets every occurrence of the column name in the
                                        // override transform before DSDualBracket runs, and clears
                                        // DSLDCVRFLSH once an override transform is applied.
                                        stmColumnCur.TransformSQL = DSToolkitBase.DSDualBracket(stmColumnCur.TransformSQL.Replace(Column_Source_Name, DSToolkitBase.DSBracket(Column_Source_Name)), false);
                                        Default.DSLDCVRFLSH = false;
                                    }
                                }
                                // When the overridden column is the filter column, SetDeltaControl
                                // runs again with the overridden type and transform.
                                if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName) && DSToolkitBase.DSLowerUnBracket(Column_Source_Name).ToString() == DSToolkitBase.DSLowerUnBracket(stmCurr.ActiveFilterColumnsName.ToString()))
                                {
                                    SetDeltaControl(stmCurr, stmColumnCur);
                                }
                                try
                                {
                                    // Adapts a hard-coded size of 50 to a single target size. For
                                    // transform "CAST([c] AS varchar(50))" and target
                                    // "varchar(30)", every "50" is replaced with "30". Targets
                                    // that already carry "(50)" or that have precision and scale
                                    // are left unchanged.
                                    if (stmColumnCur.TransformSQL.Contains("(50)") && !stmColumnCur.TargetType.Contains("(50)") && stmColumnCur.TargetType.Contains("(") && !stmColumnCur.TargetType.Contains(","))
                                        stmColumnCur.TransformSQL = stmColumnCur.TransformSQL.Replace("50", stmColumnCur.TargetType.Substring(stmColumnCur.TargetType.ToString().IndexOf("(")).Replace("(", "").Replace(")", ""));
                                    // Stops at the first matching override entry, whether or not
                                    // the size adjustment succeeded.
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    var _Desc_Error = "[DS ERROR: MP6653] General column mapping failure" + ex.Message + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + Column_Source_Name + "|" + stmColumnCur.Temp_Tbl_Type + "|" + Convert.ToString(sMpgColumn_Lgth) + "|" + Convert.ToString(sMpgColumn_Prcs) + "|" + Convert.ToString(sMpgColumn_Scle) + "|" + Convert.ToString(stmColumnCur.TargetIsNulls) + "|" + Convert.ToString(stmColumnCur.SourcePK) + "|" + Convert.ToString(SkipTyping);
                                    Default.DSUtilLog(_Desc_Error, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)LogType.TL_TypeError, true, false, false, false, 0, 0);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var _Desc_Error = "[DS ERROR: MP6673] General column mapping failure" + ex.Message + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + Column_Source_Name + "|" + stmColumnCur.Temp_Tbl_Type + "|" + Convert.ToString(sMpgColumn_Lgth) + "|" + Convert.ToString(sMpgColumn_Prcs) + "|" + Convert.ToString(sMpgColumn_Scle) + "|" + Convert.ToString(stmColumnCur.TargetIsNulls) + "|" + Convert.ToString(stmColumnCur.SourcePK) + "|" + Convert.ToString(SkipTyping);
                    Default.DSUtilLog(_Desc_Error, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)LogType.TL_TypeError, true, false, false, false, 0, 0);
                }
            }
            catch (Exception ex)
            {
                var _Desc_Error = "[DS ERROR: MP6683] General column mapping failure" + ex.Message + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + Column_Source_Name + "|" + stmColumnCur.Temp_Tbl_Type + "|" + Convert.ToString(sMpgColumn_Lgth) + "|" + Convert.ToString(sMpgColumn_Prcs) + "|" + Convert.ToString(sMpgColumn_Scle) + "|" + Convert.ToString(stmColumnCur.TargetIsNulls) + "|" + Convert.ToString(stmColumnCur.SourcePK) + "|" + Convert.ToString(SkipTyping);
                Default.DSUtilLog(_Desc_Error, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, (int)LogType.TL_TypeError, true, false, false, false, 0, 0);
            }
            finally
            {
                // Runs on every path, including the early return and logged failures, so the
                // target and temp types are never left empty. The default is NVARCHAR(max).
                if (string.IsNullOrEmpty(stmColumnCur.TargetType))
                {
                    stmColumnCur.TargetType = "NVARCHAR(max)";
                }

                if (string.IsNullOrEmpty(stmColumnCur.Temp_Tbl_Type))
                {
                    stmColumnCur.Temp_Tbl_Type = "NVARCHAR(max)";
                }

                // NCHAR(max) is rewritten, ignoring case, to NVARCHAR(max) in both the target and
                // temp types.
                stmColumnCur.TargetType = DSToolkitBase.DSReplace(stmColumnCur.TargetType, "NCHAR(max)", "NVARCHAR(max)", StringComparison.CurrentCultureIgnoreCase);
                stmColumnCur.Temp_Tbl_Type = DSToolkitBase.DSReplace(stmColumnCur.Temp_Tbl_Type, "NCHAR(max)", "NVARCHAR(max)", StringComparison.CurrentCultureIgnoreCase);
                // The transform is passed to DsAjustTransformation together with a "
                // [statement].column." prefix built from the statement and target column names.
                stmColumnCur.TransformSQL = DsAjustTransformation(" " + DSToolkitBase.DSBracket(stmCurr.vStatement_Name_Statement) + "." + stmColumnCur.TargetColumnName + ".", stmColumnCur.TransformSQL);
            }
            // The type details appear only when the temp and target types differ. The delta flag
            // shown depends on vStatement_LoadType, not on the Work_LoadType used earlier.
            string mInfo = (stmColumnCur.Temp_Tbl_Type.Trim().ToLower() != stmColumnCur.TargetType.Trim().ToLower() ? $"Source format: {stmColumnCur.SourceType}; Temp type: {stmColumnCur.Temp_Tbl_Type}; Target type: {stmColumnCur.TargetType}; Mirror format: {stmColumnCur.SourceTypeMirrored};" : "") +
                           " " + (stmColumnCur.SourcePK ? "IsPKSource: : True;" : "") +
                           " " + (stmColumnCur.TargetPK ? "IsPKTarget : True;" : "") +
                           " " + (int.Parse(stmCurr.vStatement_LoadType) == (int)eDSLoadType.LTRepl ? (stmColumnCur.Load_ReplaceFilter > 0 ? "Delta Control(Replace) : True;" : "") : (stmColumnCur.Load_UpsertFilter > 0 ? "Delta Control(Load_Upsert) : True;" : "")) +
                           " " + (string.IsNullOrEmpty(stmColumnCur.TransformSQL) ? "" : $" Transform: {stmColumnCur.TransformSQL};");
            if (!string.IsNullOrEmpty(mInfo.Trim()))
            {
                // Appends 120 spaces and cuts the result to 120 characters, so each line printed
                // between the pipes has a fixed width and long text is truncated.
                DisplayInfoStructure(1, "|" + String.Concat("        ", mInfo, String.Concat(Enumerable.Repeat(" ", 120))).Substring(0, 120) + "|");
            }
            // A temp type that lower-cases to exactly "stringmax)" is shortened to "string".
            if (stmColumnCur.Temp_Tbl_Type.ToLower() == "stringmax)")
            {
                stmColumnCur.Temp_Tbl_Type = "string";
            }
            return true;
        }

        /// <summary>
        /// Updates the stored column at index columnCur from newly read metadata and sets
        /// RefreshControl.Save_Column_Definitions when the name, source type, key flag or temp type
        /// changed. The sort order and existence flag are set on every call.
        /// </summary>
        public static void AdjustingColumn(ref DSStatement stmCurr, string Column_Source_Name, int columnCur, string Column_type, string Column_TypeNative, string sMpgColumnTypeMirrored, int Column_Lgth, int Column_Prcs, int Column_Scle, int Column_PKSequence, int iMpgFisicalOrder, string sTransformSQL)
        {
            DSStatementColumns stmColumnCur = (DSStatementColumns)(stmCurr.vStamentColumnsList[columnCur]);
            // Only the base name of the native type is kept here. The size is re-attached below
            // from the adjusted type.
            if (Column_TypeNative.Contains("("))
            {
                Column_TypeNative = Column_TypeNative.Substring(0, Column_TypeNative.IndexOf("("));
            }
            string mInfo = string.Empty;
            if (!stmColumnCur.Temp_Tbl_ForceVMax)
            {
                // Excel sources with an int or num target type are forced to a max temp type. When
                // no transform exists, one is generated: target "int" and source "Qty" give
                // "TRY_CONVERT(int,[Qty]) AS[Qty]". Its " AS[" form matches what NMappingColumns
                // cuts off.
                var dType = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID;
                if (dType.Equals((int)eDSDataSourceType.Excel))
                {
                    if (stmColumnCur.TargetType.ToLower().Contains("int") || stmColumnCur.TargetType.ToLower().Contains("num"))
                    {
                        stmColumnCur.Temp_Tbl_ForceVMax = true;
                        if (string.IsNullOrEmpty(stmColumnCur.TransformSQL.Trim()))
                        {
                            stmColumnCur.TransformSQL = "TRY_CONVERT(" + stmColumnCur.TargetType + ",[" + DSToolkitBase.DSUnBracket(stmColumnCur.SourceColumnName, false) + "]) AS[" + DSToolkitBase.DSUnBracket(stmColumnCur.SourceColumnName, false) + "]";
                        }
                    }
                }
            }
            // Any difference between the stored names and the given name, including case only,
            // renames both source and target to the given name and marks the definitions for
            // saving.
            if (stmColumnCur.SourceColumnName != Column_Source_Name || stmColumnCur.TargetColumnName != Column_Source_Name)
            {
                mInfo = $"Adjustment in the sensitive case {stmColumnCur.SourceColumnName} to {Column_Source_Name}";
                stmColumnCur.SourceColumnName = stmColumnCur.TargetColumnName = Column_Source_Name;
                RefreshControl.Save_Column_Definitions = true;
            }
            // The suffix from the last parenthesis of the adjusted type is appended to the native
            // name. With an adjusted type of "nvarchar(30)", native "varchar" becomes
            // "varchar(30)".
            var Column_Type2 = AdjustingSize(Column_type, Column_Lgth, Column_Prcs, Column_Scle);
            if (Column_Type2.Contains("("))
            {
                Column_TypeNative = Column_TypeNative + Column_Type2.Substring(Column_Type2.LastIndexOf("("));
            }
            // && binds tighter than ||. So a column already forced to max always gets
            // "varchar(max)", while the global force-max setting applies only to char temp types.
            if (stmColumnCur.Temp_Tbl_ForceVMax || Default.bDSLoadForceVMaxAll && stmColumnCur.Temp_Tbl_Type.ToLower().Contains("char"))
            {
                Column_Type2 = "varchar(max)";
            }
            // A transform passed in replaces the stored one after DsAjustTransformation runs on
            // it. An empty argument keeps the existing transform.
            if (!string.IsNullOrEmpty(sTransformSQL))
            {
                stmColumnCur.TransformSQL = DsAjustTransformation(" " + DSToolkitBase.DSBracket(stmCurr.vStatement_Name_Statement) + "." + stmColumnCur.TargetColumnName + ".", sTransformSQL);
            }

                // SourcePK is compared with the result of Column_PKSequence > 0, because > binds
                // tighter than !=. Sequence 2 with SourcePK true is no change. Sequence 0 with
                // SourcePK true is a change.
                bool bAdjustingColumnInfo = stmColumnCur.SourceType.ToLower().Trim() != Column_TypeNative.ToLower().Trim() || stmColumnCur.SourcePK != Column_PKSequence > 0 || stmColumnCur.Temp_Tbl_Type.ToLower().Trim() != Column_Type2.ToLower().Trim();
                // A changed key sequence alone still updates the source fields below, but it does
                // not raise the save flag in this statement.
                if ((bAdjustingColumnInfo || stmColumnCur.SourcePKSequence != Column_PKSequence))
                {
                    if (!RefreshControl.Save_Column_Definitions & bAdjustingColumnInfo)
                        RefreshControl.Save_Column_Definitions = true;
                    stmColumnCur.SourceType = Column_TypeNative.ToLower();
                    stmColumnCur.SourcePK = (Column_PKSequence) > 0;
                    stmColumnCur.SourcePKSequence = Column_PKSequence;
                    stmColumnCur.SourceTypeMirrored = sMpgColumnTypeMirrored;
                mInfo += "(Source format: " + stmColumnCur.SourceType + "; " + (stmColumnCur.SourcePK ? "IsPKSource: : True;" : "") + " Mirror format: " + stmColumnCur.SourceTypeMirrored + "; " + (int.Parse(stmCurr.vStatement_LoadType) == (int)eDSLoadType.LTRepl ? (stmColumnCur.Load_ReplaceFilter > 0 ? "Delta Control(Replace) : True;" : "") : (stmColumnCur.Load_UpsertFilter > 0 ? "Delta Control(Load_Upsert) : True;" : "")) + " " + (stmColumnCur.TargetPK ? "IsPKTarget : True;" : "");
                if (stmColumnCur.Temp_Tbl_Type.ToLower().Trim() != Column_Type2.ToLower().Trim())
                {
                    stmColumnCur.Temp_Tbl_Type = Column_Type2;

                    // The target type follows the new temp type only when there is no transform
                    // and force-max-all is off. The same value goes into
                    // TargetTypeConvertToAlterTBL.
                    if (string.IsNullOrEmpty(stmColumnCur.TransformSQL) && !Default.bDSLoadForceVMaxAll)
                    {
                        stmColumnCur.TargetType = stmColumnCur.TargetTypeConvertToAlterTBL = Column_Type2;
                    }

                    mInfo = mInfo + " Temp type: " + stmColumnCur.Temp_Tbl_Type + "; Target type: " + stmColumnCur.TargetType + ";" + (string.IsNullOrEmpty(stmColumnCur.TransformSQL) ? "" : " Transform: " + stmColumnCur.TransformSQL + ";");
                }
                mInfo += ")";

                // These validity checks run only when a change was detected. An invalid temp type
                // becomes varchar(max) before the target check, so an invalid target type falls
                // back to the already corrected temp type.
                if (!string.IsNullOrEmpty(stmColumnCur.Temp_Tbl_Type) && !ThisTypeValid(stmColumnCur.Temp_Tbl_Type))
                {
                    stmColumnCur.Temp_Tbl_Type = "varchar(max)";
                }
                if (!string.IsNullOrEmpty(stmColumnCur.TargetType) && !ThisTypeValid(stmColumnCur.TargetType))
                {
                    stmColumnCur.TargetType = stmColumnCur.Temp_Tbl_Type;
                }
                DisplayInfoStructure(1, "|" + String.Concat("        ", mInfo, String.Concat(Enumerable.Repeat(" ", 120))).Substring(0, 120) + "|");
            }
            
            // Set on every call, whether or not anything changed, so the column keeps its physical
            // order and is marked as present.
            stmColumnCur.Ctrl_SortMapping = iMpgFisicalOrder;
            stmColumnCur.Ctrl_Exist = true;
        }
    }
}
