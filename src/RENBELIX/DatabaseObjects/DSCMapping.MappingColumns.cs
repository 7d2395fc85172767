/*
 * Builds the per-statement column mapping for a load from the cached metadata dictionary, plus
 * helpers for delta filter SQL and a light SQL syntax check. CreateMappingColumns finds the
 * statement's source table in Default.metadataObj and loads the metadata first if it is missing.
 * It then works out the list of column names and, for each name, reads the type, size, precision,
 * scale and PK order from the metadata, or falls back to VARCHAR(max). Each column goes to
 * MappingColumns, which updates the matching DSStatementColumns entry or appends a new one. State
 * is shared through stmCurr's Work_* fields, Default.bDSMappedTable and RefreshControl.
 * ParseSQLServerSyntax relies on GetIndexesToIgnore to skip bracketed, commented and curly-brace
 * spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    {
        /// <summary>
        ///     Structural mapping for statement query.
        /// </summary>
        /// <param name="stmCurr">Statement reference.</param>
        public static void CreateMappingColumns(ref DSStatement stmCurr, bool IsParse)
        {
            // When no parse is requested the method returns at once, leaving stmCurr and
            // Default.bDSMappedTable untouched.
            if (!IsParse) return;

            try
            {
                // A statement already flagged for remap reset that still holds stored columns
                // keeps its current column list, so a failed earlier pass is not repeated.
                if (stmCurr.Work_Ctrl_RemapReset && stmCurr.vStamentColumnsList.Count > 0) return;

                string MPSourceType = "";
                string MPColumn_Name = "";
                string MPDMType = "";
                string MPSize = string.Empty;
                string MPPrecision = "";
                string MPScale = string.Empty;
                bool MPPK = false;

                var MPTable = (stmCurr.vStatement_DsSchemaName != "" ? stmCurr.vStatement_DsSchemaName + "." : "")
                    .Replace("dbo.", "") + stmCurr.vStatement_DsTableName;
                // The key used against metadataObj.tables is the unbracketed name returned here,
                // so bracketed and plain table names resolve to the same entry.
                MPTable =
                    DSToolkitBase.DSUnBracket(DSStatement.GetOriginalTableFromStatement(stmCurr),
                        false); // Information in Metadata is always from the main table if there is a View
                var vDataSource = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                // 3ro IF.If the COLUMN dictionary is not created yet, start it.
                if (Default.metadataObj.Count == 0 ||
                    !Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) ||
                    (Default.metadataObj.ContainsKey(stmCurr.vStatement_DataSource_Key) &&
                     Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables.ContainsKey(MPTable) &&
                     Default.metadataObj[stmCurr.vStatement_DataSource_Key].tables[MPTable].fields.Count == 0))
                {
                    // Reached when the dictionary is empty, lacks this data source, or holds the
                    // table with zero fields; a table simply absent from an existing source does
                    // not trigger a reload. Stored JSON metadata is preferred, otherwise the data
                    // source is mapped live.
                    if (!string.IsNullOrEmpty(vDataSource.vDataSource_DictionaryMetadada))
                        vDataSource.JsonToDSRoot();
                    else
                        DSDatasource.MappingDatasource(false, stmCurr.vStatement_DataSource_Key);
                }

                // Find the source table name
                GenericRoot aux = null;
                MainConnector.DataWarehouse.Direct_Command = string.Empty;
                // Wrapping the lookup means a missing key leaves aux null and takes the "not
                // found" branch below instead of the outer catch.
                try
                {
                    aux = Default.metadataObj[stmCurr.vStatement_DataSource_Key];
                }
                catch
                {
                }

                if (aux == null || aux.tables.Count == 0)
                {
                    Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement +
                                      ", Attention table not found in Metadata Dictionary.", "_",
                        DSConstantArea.ETLExecutableName, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                    // Setting Work_Ctrl_RemapReset here works with the early return at the top: a
                    // later call with stored columns keeps them instead of remapping.
                    stmCurr.Work_Ctrl_RemapReset = true;
                    Default.bDSMappedTable = false;
                    return;
                }

                DsTable daux = null;
                // The exact key is tried first; the fallback below drops everything up to the
                // first dot, e.g. "sales.Orders" is retried as "Orders". With no dot, IndexOf
                // gives -1 and the same full name is looked up again.
                if (aux != null && aux.tables.ContainsKey(MPTable))
                    daux = aux.tables[MPTable];

                if (daux == null && aux != null &&
                    aux.tables.ContainsKey(MPTable.Substring(MPTable.IndexOf(".") + 1)))
                    daux = aux.tables[MPTable.Substring(MPTable.IndexOf(".") + 1)];

                // Mapping also stops when there are no parsed column names and no column list
                // string yet, since nothing could be iterated.
                if (daux == null || daux.fields.Count == 0 ||
                    (stmCurr.Work_CtrlColumnName.Count() == 0 && string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList)))
                {
                    Default.DSUtilLog("              " + stmCurr.vStatement_Name_Statement +
                                      ", Attention table with missing columns in Metadata Dictionary.", "_",
                        DSConstantArea.ETLExecutableName, 39, false, global::ds.tools.lib.DSLog.bDebug_on);
                    stmCurr.Work_Ctrl_RemapReset = true;
                    Default.bDSMappedTable = false;
                    return;
                }

                // 5TO IF. Forcing preselected columns when necessary, used for specific operations at certain times. Column loading control may be required.
                if (LoadControl.RefreshControl.StructuralInspector) GetColumnList_bySourceInfo(stmCurr);

                // The column list comes from the stored columns when any exist, otherwise from the
                // SQL text, using the cached light statement or computing one with
                // Light_Statement.
                if (string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    if (stmCurr.vStamentColumnsList.Count > 0)
                        stmCurr.Work_CtrlColumnSList = GetColumnList_byMemo(stmCurr);
                    else
                        stmCurr.Work_CtrlColumnSList = GetColumnList_byStatement(string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light)
                            ? Light_Statement(stmCurr.vStatement_SQLStatement)
                            : stmCurr.vStatement_SQLStatement_Light, stmCurr);
                }

                if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList))
                {
                    BuildCtrlColumn(stmCurr);
                    PolishingCtrlColumn(stmCurr);
                }
                else
                {
                    // An empty list after both attempts is handled like a missing table: flagged
                    // for remap reset and reported as unmapped.
                    stmCurr.Work_Ctrl_RemapReset = true;
                    Default.bDSMappedTable = false;
                    return;
                }

                // ClearWork empties every work string, including the UK and delta strings rebuilt
                // just below, so this call must precede them. ClearSequencTable then marks every
                // stored column as not existing, so columns not seen in this pass stay flagged
                // that way.
                ClearWork(stmCurr);
                int Sequence = 0;
                int PkSequence = 0;
                ClearSequencTable(ref stmCurr);

                // Commas become "],[" before DSBracket is applied, e.g. "ID,CODE" becomes
                // "ID],[CODE", so MappingColumns can search for a single bracketed name inside
                // this string.
                stmCurr.Work_LoadUKColumns = DSToolkitBase.DSBracket(stmCurr.vStatement_LoadUKColumns.ToString().Trim()
                    .Replace(",", "],["));
                stmCurr.Work_DeltaColumnCntrl = stmCurr.ActiveFilterColumnsName.ToString().Trim();

                try
                {
                    // Mode 0 is called before the loop, mode 1 once per column inside
                    // MappingColumns, and mode 2 after the loop.
                    DisplayInfoStructure(0);
                    foreach (var ColunmName in stmCurr.Work_CtrlColumnName)
                    {
                        // Three matches are tried in turn, all case-insensitive: the plain name,
                        // then the metadata name against the bracketed column name, then both
                        // names bracketed.
                        var idx = daux.fields.FindIndex(delegate(DsField f) { return f.name.Equals(ColunmName, StringComparison.CurrentCultureIgnoreCase); });
                        if (idx == -1) idx = daux.fields.FindIndex(delegate(DsField f) { return f.name.Equals(DSToolkitBase.DSBracket(ColunmName), StringComparison.CurrentCultureIgnoreCase); });
                        if (idx == -1) idx = daux.fields.FindIndex(delegate(DsField f) { return DSToolkitBase.DSBracket(f.name).Equals(DSToolkitBase.DSBracket(ColunmName), StringComparison.CurrentCultureIgnoreCase); });
                        if (idx >= 0)
                        {
                            var field = daux.fields[idx];
                            MPColumn_Name = field.name;
                            MPSourceType = field.sourceType.ToUpper();
                            MPSize = field.size;
                            MPPrecision = field.precision;
                            MPScale = field.scale;
                            MPPK = field.isPk.Equals(true);
                            // Empty metadata values default to size -1 and precision and scale 0,
                            // so the int.Parse calls below receive numbers.
                            MPSize = string.IsNullOrEmpty(MPSize) ? "-1" : MPSize;
                            MPPrecision = string.IsNullOrEmpty(MPPrecision) ? "0" : MPPrecision;
                            MPScale = string.IsNullOrEmpty(MPScale) ? "0" : MPScale;
                            MPDMType = field.type;
                            PkSequence = field.PkOrder;
                        }
                        else
                        {
                            // A column missing from the metadata is still mapped, as a non-PK
                            // VARCHAR(max) with size -1.
                            MPColumn_Name = ColunmName;
                            MPSourceType = "VARCHAR(max)";
                            MPSize = "-1";
                            MPPrecision = "0";
                            MPScale = "0";
                            MPPK = false;
                            MPDMType = "VARCHAR(max)";
                            PkSequence = 0;
                        }

                        // Sequence counts every column, found or not, giving a 1-based physical
                        // order.
                        Sequence++;
                        long xtmp;
                        // A non-numeric size keeps its part before the first comma, e.g. "18,2"
                        // becomes "18"; any other text, "max" included, becomes -1.
                        if (!long.TryParse(MPSize, out xtmp))
                        {
                            if (MPSize.Contains(","))
                                MPSize = MPSize.Split(',')[0];
                            else if (MPSize.Contains("max"))
                                MPSize = "-1";
                            else
                                MPSize = "-1";
                        }

                        // Any source type containing "char(0)" is widened to VARCHAR(255) with
                        // size -1.
                        if (MPSourceType.ToLower().Contains("char(0)"))
                        {
                            MPSourceType = "VARCHAR(255)";
                            MPSize = "-1";
                            MPPrecision = MPScale = "0";
                            MPDMType = "VARCHAR(255)";
                        }

                        // A non-numeric precision or scale makes int.Parse throw here, which ends
                        // the loop for the remaining columns and lands in the catch below.
                        MappingColumns(ref stmCurr, Sequence, MPColumn_Name, MPSourceType, MPDMType, int.Parse(MPSize),
                            int.Parse(MPPrecision), int.Parse(MPScale), MPPK, PkSequence);
                    }

                    DisplayInfoStructure(2);
                }
                catch (Exception ex)
                {
                    RefreshControl.MergeMessageResult(string.Format(
                        "[DS ERROR : 01052.{4}] The query failed during table mapping. :{0}.{6}invalid syntax or components: {1} {6}'{2}'{6}",
                        Default.DSinfo_TableName, ex.Message, stmCurr.Work_LoadStatement,
                        DSConstantArea.gAppCstLineSkip, DSToolkitBase.LineNumber(637), "", DSConstantArea.gAppCstLineSkip));
                    // Only this flag and the merged message record the failure; columns mapped
                    // before the error remain in vStamentColumnsList.
                    Default.bDSMappedTable = false;
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the column loop, such as a data source key missing from
                // Default.dicDataSource.
                RefreshControl.MergeMessageResult(string.Format(
                    "[DS ERROR : 01052.{3}] The query failed during table mapping. :{0}.\r\nInvalid syntax or components : {1} \r\n'{2}'",
                    Default.DSinfo_TableName, ex.Message, stmCurr.Work_LoadStatement, DSToolkitBase.LineNumber(646)),
                    true);
                Default.bDSMappedTable = false;
            }
        }


        /// <summary>
        ///     Structural mapping of columns
        /// </summary>
        /// <param name="iMpgFisicalOrder">Column Position </param>
        /// <param name="MPColumn_Name">Column Name</param>
        /// <param name="sMpgColumnNativeType">NATIVE type column from source</param>
        /// <param name="iMpgColumn_Lgth">Column Length</param>
        /// <param name="iMpgColumn_Prcs">Precision</param>
        /// <param name="iMpgColumn_Scle">Scale</param>
        /// <param name="bMpgColumnSourceIsPK">Is source column PK</param>
        public static void MappingColumns(ref DSStatement stmCurr, int iMpgFisicalOrder, string MPColumn_Name,
            string sMpgColumnNativeType, string sMpgColumnDWDefaut, int iMpgColumn_Lgth, int iMpgColumn_Prcs,
            int iMpgColumn_Scle, bool bMpgColumnSourceIsPK, int iSrcPKSequence, bool sForce = false)
        {
            // Any exception is logged and swallowed here, so the caller's loop continues with the
            // next column.
            try
            {
                bool isUK;
                int iTrgPKSequence;
                string sTransformType;

                if (string.IsNullOrEmpty(stmCurr.WorkMappingColumns_SourcePK))
                    stmCurr.WorkMappingColumns_SourcePK = string.Empty;

                // Columns with an empty name are ignored.
                if (string.IsNullOrEmpty(MPColumn_Name)) return;

                if (stmCurr.Work_LoadFinalStructureinDW != null && stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(MPColumn_Name)))
                    return; // Series column is already in the list of columns in DW Structural

                //Standardization
                ColumnConvert(stmCurr);

                // N-types have their length halved when it is above 1, e.g. NVARCHAR with length
                // 100 is carried on as 50; lengths of -1 or 1 are left alone.
                if (iMpgColumn_Lgth > 1)
                {
                    if (sMpgColumnDWDefaut.ToUpper().Contains("NVARCHAR") || sMpgColumnDWDefaut.ToUpper().Contains("NCHAR"))
                        iMpgColumn_Lgth /= 2;
                }

                // UK membership is a case-insensitive substring test of the bracketed name against
                // the bracketed UK list, e.g. "[ID]" is found in "[ID],[CODE]".
                isUK = DSToolkitBase.DSBracket(stmCurr.Work_LoadUKColumns.ToString().Replace(",", "],[").ToUpper())
                    .Contains(DSToolkitBase.DSBracket(MPColumn_Name.ToUpper()));

                // The source PK flag is recomputed from the PK order, so a positive iSrcPKSequence
                // alone decides it, whatever value was passed in.
                iTrgPKSequence = iSrcPKSequence;
                bMpgColumnSourceIsPK = iTrgPKSequence > 0;

                // The target key position is the number of commas before the column in the UK
                // list, plus one. E.g. in "[A],[B]" column B is found at index 4, the prefix
                // "[A],[" holds one comma, so the sequence is 2.
                if (isUK)
                    iTrgPKSequence = (DSToolkitBase.DSCharOccur(stmCurr.Work_LoadUKColumns.Substring(0,
                        stmCurr.Work_LoadUKColumns.ToLower().IndexOf(
                            DSToolkitBase.DSBracket(MPColumn_Name.ToLower())) + 1), ',') + 1);

                //-->> Resize columns to match the type of column that will be created.
                sMpgColumnDWDefaut = AdjustingSize(sMpgColumnDWDefaut, iMpgColumn_Lgth, iMpgColumn_Prcs, iMpgColumn_Scle);
                // A TIMESTAMP target is stored as VARCHAR(23) with length 23.
                if (sMpgColumnDWDefaut.ToUpper().Equals("TIMESTAMP"))
                {
                    sMpgColumnDWDefaut = "VARCHAR(23)";
                    iMpgColumn_Lgth = 23;
                }

                // The target type starts as the adjusted DW type and may be replaced by a type
                // from vStatement_SourceTargetColumns below.
                sTransformType = sMpgColumnDWDefaut;
                var iColumnIndex = -1;
                // The index of an already stored column with the same bracketed name, compared
                // case-insensitively; -1 means the column is new.
                if (stmCurr.vStamentColumnsList.Count > 0)
                    iColumnIndex = stmCurr.vStamentColumnsList.FindIndex(x => 
                    DSToolkitBase.DSBracket(x.SourceColumnName).Equals(DSToolkitBase.DSBracket(MPColumn_Name), StringComparison.CurrentCultureIgnoreCase));

                var SourceTypeMirrored = string.Empty;
                string vVal = string.Empty;

                // Entries are separated by ';', each as "source|type|value|aux", e.g.
                // "Price|DECIMAL(18,2)|ROUND(Price,2)|". A type is applied only if ThisTypeValid
                // accepts it, and a non-empty value becomes TransformSQL. The Contains check is
                // only a quick pre-filter; the loop compares names exactly.
                if (!string.IsNullOrEmpty(stmCurr.vStatement_SourceTargetColumns) &&
                    DSToolkitBase.DSLowerUnBracket(stmCurr.vStatement_SourceTargetColumns)
                        .Contains(DSToolkitBase.DSLowerUnBracket(MPColumn_Name) + @"|"))
                {
                    foreach (var item in stmCurr.vStatement_SourceTargetColumns.Split(';'))
                        if (item.Trim() != "")
                        {
                            // An entry whose name matches but has fewer than four parts throws
                            // here and is logged by this method's catch.
                            string[] translator = item.Split('|');
                            if (DSToolkitBase.DSLowerUnBracket(translator[0]) ==
                                DSToolkitBase.DSLowerUnBracket(MPColumn_Name))
                            {
                                string sType = translator[1];
                                string sVal = translator[2];
                                string Aux = translator[3];
                                if (!string.IsNullOrEmpty(sType) && ThisTypeValid(sType))
                                    sTransformType = sType;
                                if (string.IsNullOrEmpty(sVal)) break;
                                vVal = sVal;
                                break;
                            }
                        }
                }

                bMpgColumnSourceIsPK = iSrcPKSequence > 0;

                if (iColumnIndex > -1)
                {
                    if (!string.IsNullOrEmpty(stmCurr.vStamentColumnsList[iColumnIndex].SourceTypeMirrored))
                    {
                        SourceTypeMirrored = stmCurr.vStamentColumnsList[iColumnIndex].SourceTypeMirrored;
                    }
                    else
                    {
                        SourceTypeMirrored = GetBasicFormat(sTransformType);
                    }
                }
                else
                    SourceTypeMirrored = GetBasicFormat(sTransformType);
                SourceTypeMirrored = GetBasicFormat(sMpgColumnNativeType);

                // Prints one fixed-width row: the name padded to 50 characters, with longer names
                // kept whole, and the type and size columns cut to 20 characters.
                DisplayInfoStructure(1,
                    "|" + (MPColumn_Name + string.Concat(Enumerable.Repeat(" ", 50))).Substring(0,
                        MPColumn_Name.Length > 50 ? MPColumn_Name.Length :
                        50) + " | "
                    + (sMpgColumnNativeType + " (" + SourceTypeMirrored + ")" + string.Concat(Enumerable.Repeat(" ", 20))).Substring(0, 20) + "| "
                    + (sMpgColumnDWDefaut + string.Concat(Enumerable.Repeat(" ", 20))).Substring(0, 20) + " | "
                    + (string.Format("{0};{1}.{2}", iMpgColumn_Lgth, iMpgColumn_Prcs, iMpgColumn_Scle) + string.Concat(Enumerable.Repeat(" ", 20))).Substring(0, 20) + "  |  ");

                // An existing column is updated in place; its PK sequence is passed as 0 unless
                // the source column is a PK.
                if (iColumnIndex > -1)
                {
                    AdjustingColumn(ref stmCurr, MPColumn_Name, iColumnIndex, sMpgColumnDWDefaut, sMpgColumnNativeType, SourceTypeMirrored,
                        iMpgColumn_Lgth,
                        iMpgColumn_Prcs, iMpgColumn_Scle, bMpgColumnSourceIsPK ? iSrcPKSequence : 0,
                        iMpgFisicalOrder,
                        vVal
                    );
                }
                else
                {
                    // Flags that column definitions changed whenever a new column is appended.
                    RefreshControl.Save_Column_Definitions = true;
                    // ColumnID is the list count plus one, taken before the Add below. Target name
                    // equals the source name, and the target is nullable.
                    var load = new DSStatementColumns
                    {
                        //Configuration columns
                        Entity_Key = int.Parse(Default.vEntity_Key.ToString()),
                        StatementID = stmCurr.vStatement_ID,
                        ColumnID = stmCurr.vStamentColumnsList.Count + 1,

                        //Source Physical
                        SourceColumnName = MPColumn_Name,
                        SourceType = sMpgColumnNativeType,
                        Temp_Tbl_Type = sMpgColumnDWDefaut,
                        SourcePK = bool.Parse(bMpgColumnSourceIsPK.ToString()),
                        SourcePKSequence = bMpgColumnSourceIsPK ? iSrcPKSequence : 0,

                        //Control table
                        Temp_Tbl_ForceVMax = sForce,
                        TransformSQL = vVal,
                        Load_ReplaceFilter = 0,
                        Load_UpsertFilter = 0,
                        Load_FilterValue = null,
                        Load_FilterOperator = null,

                        //Target Physical
                        TargetColumnName = MPColumn_Name,
                        TargetType = sTransformType,
                        TargetPK = isUK,
                        TargetPKSequence = isUK ? iTrgPKSequence : 0,
                        TargetIsNulls = true,
                        SourceTypeMirrored = SourceTypeMirrored,
                        Ctrl_Exist = true,
                        Ctrl_SortMapping = iMpgFisicalOrder
                    };

                    stmCurr.vStamentColumnsList.Add(load);
                    // NMappingColumns runs after the Add, so it sees the new entry in the list.
                    NMappingColumns(ref stmCurr, iMpgColumn_Lgth, iMpgColumn_Prcs, iMpgColumn_Scle);
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(
                    "[DS ERROR: Gmp480] General table mapping failure, check the field origin size " + MPColumn_Name + "(" +
                    sMpgColumnDWDefaut + ")!",
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true);
            }
        }


        /// <summary>
        /// Builds the comparison suffix for the delta filter, stores it in
        /// RefreshControl.Delta_Conditional_Target_Value and returns it. An empty source value
        /// gives " IS NOT NULL ".
        /// </summary>
        public static string LoadCondition(string Delta_DataType_Target, string Delta_Conditional_Source_Value)
        {
            RefreshControl.Delta_Conditional_Target_Value = " IS NOT NULL ";
            if (!string.IsNullOrEmpty(Delta_Conditional_Source_Value))
            {
                switch (Delta_DataType_Target.ToUpper())
                {
                    // DATE is tested first, so DATETIME and SMALLDATETIME also take this branch,
                    // e.g. "2020-01-31" becomes " >= CONVERT(DATETIME, '2020-01-31')".
                    case var t when t.Contains("DATE"):
                        RefreshControl.Delta_Conditional_Target_Value = " >= CONVERT(DATETIME, '" +
                                                                        Delta_Conditional_Source_Value.Replace("'", "''") + "')";
                        break;

                    // Numeric types are compared unquoted, e.g. INT with "100" gives " >= 100";
                    // BIGINT and SMALLINT match through "INT".
                    case var t when t.Contains("BIT") || t.Contains("FLOAT") || t.Contains("MONEY") ||
                                    t.Contains("DECIMAL") || t.Contains("INT"):
                        RefreshControl.Delta_Conditional_Target_Value = " >= " + Delta_Conditional_Source_Value;
                        break;

                    default:
                        // Other types are quoted with inner quotes doubled, e.g. O'Brien gives "
                        // >= 'O''Brien'".
                        RefreshControl.Delta_Conditional_Target_Value = " >= '" +
                                                                        Delta_Conditional_Source_Value.Replace("'", "''") + "'";
                        break;
                }
            }

            return RefreshControl.Delta_Conditional_Target_Value;
        }


        /// <summary>
        /// Returns true when the table's metadata is not usable yet: empty dictionary, unknown key,
        /// table not present under its unbracketed name, or a table with no fields.
        /// </summary>
        public static bool ThisTableisinDicMetadataObj(string _tableName, int _Key)
        {
            return Default.metadataObj.Count == 0 || !Default.metadataObj.ContainsKey(_Key) ||
                   !Default.metadataObj[_Key].tables.ContainsKey(DSToolkitBase.DSUnBracket(_tableName, false)) ||
                   Default.metadataObj[_Key].tables[DSToolkitBase.DSUnBracket(_tableName, false)].fields.Count == 0;
        }

        /// <summary>
        ///     Clear mapping information from the work table.
        /// </summary>
        public static void ClearSequencTable(ref DSStatement stmCurr)
        {
            // Resets the existence flag, sort order and source PK sequence of every stored column,
            // so that only columns seen in the current pass get them set again.
            try {
            if (stmCurr.vStamentColumnsList.Count > 0)
                foreach (var item in stmCurr.vStamentColumnsList) {
                    item.Ctrl_Exist = false;
                    item.Ctrl_SortMapping = 0;
                    item.SourcePKSequence = 0;
                }
            } catch (Exception ex) {
                Default.DSUtilLog(
                    "[DS ERROR: MP7743] General table mapping failure, check data sources!",
                    Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true);
            }
        }


        /// <summary>
        /// Sets the delta size, CONVERT and CAST expressions and the null-or-empty comparison from
        /// RefreshControl.Delta_DataType_Target. Cases are tested in order, so any "date" type wins
        /// first and "smallint" or "bigint" reach the numeric branch.
        /// </summary>
        public static void FilterGetTarget()
        {
            switch (RefreshControl.Delta_DataType_Target.ToLower())
            {
                case var n1 when n1.Contains("date"):
                    RefreshControl.Delta_Size = "19";
                    // Style 126 is the ISO 8601 format; Char(19) keeps it down to whole seconds,
                    // e.g. "2020-01-31T12:30:45".
                    RefreshControl.Delta_Convert = "CONVERT(Char(" + RefreshControl.Delta_Size + "), @DV_LMDT, 126)";
                    RefreshControl.Delta_Cast = "CAST(@DVC_LMDT as " + RefreshControl.Delta_DataType_Target + ")";
                    // A plain "date" type gets the default literal without a time part; other date
                    // types get the full timestamp form.
                    RefreshControl.Delta_Value_NullOrEmpty =
                        RefreshControl.Delta_DataType_Target.ToLower() == "date" ? " = '1754-01-01'" : " = '1754-01-01 00:00:00.000'";
                    break;

                case var n0 when n0.Contains("bit"):
                    RefreshControl.Delta_Size = "50";
                    RefreshControl.Delta_Convert = "CONVERT(Char(" + RefreshControl.Delta_Size + "), @DV_LMDT, 1)";
                    RefreshControl.Delta_Cast = "CAST(@DVC_LMDT as " + RefreshControl.Delta_DataType_Target + ")";
                    RefreshControl.Delta_Value_NullOrEmpty = " = 0";
                    break;

                case var n0 when n0.Contains("float") || n0.Contains("real"):
                    RefreshControl.Delta_Size = "50";
                    RefreshControl.Delta_Convert = "CONVERT(Char(" + RefreshControl.Delta_Size + "), @DV_LMDT, 3)";
                    RefreshControl.Delta_Cast = "CAST(@DVC_LMDT as " + RefreshControl.Delta_DataType_Target + ")";
                    RefreshControl.Delta_Value_NullOrEmpty = " = 0";
                    break;

                case var n0 when n0.Contains("money") || n0.Contains("decimal") || n0.Contains("numeric") || n0.Contains("int"):
                    RefreshControl.Delta_Size = "50";
                    RefreshControl.Delta_Convert = "CONVERT(Char(" + RefreshControl.Delta_Size + "), @DV_LMDT, 2)";
                    RefreshControl.Delta_Cast = "CAST(@DVC_LMDT as " + RefreshControl.Delta_DataType_Target + ")";
                    RefreshControl.Delta_Value_NullOrEmpty = " = 0";
                    break;

                // Any other type, e.g. varchar, is converted as text of size 200 and compares
                // against an empty string.
                case var n0:
                    RefreshControl.Delta_Size = "200";
                    RefreshControl.Delta_Convert = "CONVERT(Char(" + RefreshControl.Delta_Size + "), @DV_LMDT)";
                    RefreshControl.Delta_Cast = "CAST(@DVC_LMDT as " + RefreshControl.Delta_DataType_Target + ")";
                    RefreshControl.Delta_Value_NullOrEmpty = " = ''";
                    break;
            }
        }


        public static List<(string token, int Start, int Length, int line)> ParseSQLServerSyntax(string sql)
        {
            // Local function to calculate the line number at a position
            int CountLines(string str, int endPos)
            {
                return str.Substring(0, endPos).Split('\n').Length;
            }

            var errors = new List<(string Message, int Start, int Length, int LineNumber)>();

            try
            {
                var ignoreIndexes = GetIndexesToIgnore(sql);
                var bracketStack = new Stack<int>();
                var braceStack = new Stack<int>();

                // Syntax validation using Stacks with exact line calculation
                for (int i = 0; i < sql.Length; i++)
                {
                    // Bracket and brace balance is checked on the raw text; the ignore list is
                    // applied only to the regex rules below.
                    if (sql[i] == '[') bracketStack.Push(i);
                    else if (sql[i] == ']')
                    {
                        if (bracketStack.Count == 0)
                            errors.Add(
                                new("Unmatched closing bracket", i, i + 1,
                                    CountLines(sql, i)));
                        else bracketStack.Pop();
                    }

                    if (sql[i] == '{') braceStack.Push(i);
                    else if (sql[i] == '}')
                    {
                        if (braceStack.Count == 0)
                            errors.Add(new("Unmatched closing curly brace",
                                i, i + 1, CountLines(sql, i)));
                        else braceStack.Pop();
                    }
                }

                // Unclosed openers are reported after the scan, the last one opened first.
                while (bracketStack.Count > 0)
                {
                    int pos = bracketStack.Pop();
                    errors.Add(new("Unmatched opening bracket", pos, pos + 1,
                        CountLines(sql, pos)));
                }

                while (braceStack.Count > 0)
                {
                    int pos = braceStack.Pop();
                    errors.Add(new("Unmatched opening curly brace", pos, pos + 1,
                        CountLines(sql,pos)));
                }

                // Regex rules validation
                var regexRules = new Dictionary<string, string>
                {
                    // Valid if SELECT is followed by characters and not by '('
                    { "SELECT", @"\bSELECT\b(?!\s*\()(?=\s*\S)" },
                    // FROM must be followed by identifier or specific symbols, but not '('
                    { "FROM", @"\bFROM\b(?!\s*\()\s*([;!?@#%^&*{}\|\=:\'<>?/])" },
                    // Valid ONLY if DELETE is NOT followed by WHERE
                    { "DELETE", @"\bDELETE\b(?![\s\S]*WHERE)" },
                    // Valid ONLY if INSERT is followed by identifier or specific symbols
                    { "INSERT", @"\bINSERT\b(?!\s*\()\s*([;!?@#%^&*{}\|\=:\'<>?/])" }
                };

                // An error is added only for DELETE and for rules whose pattern has a capture
                // group, so a SELECT match adds none. FROM and INSERT report the symbol that
                // follows the keyword.
                foreach (var rule in regexRules)
                {
                    // The DELETE rule matches when no WHERE, in any case, appears anywhere later
                    // in the text. E.g. "DELETE FROM t" is flagged but "DELETE FROM t WHERE x = 1"
                    // is not, and a WHERE in a later statement also clears it.
                    var matches = Regex.Matches(sql, rule.Value, RegexOptions.IgnoreCase);
                    foreach (Match m in matches)
                    {
                        // Avoid errors if the keyword is inside strings or comments
                        if (!Enumerable.Range(m.Index, m.Length).Intersect(ignoreIndexes).Any())
                        {
                            if (rule.Key != "DELETE" && m.Groups.Count > 1)
                            {
                                int groupIndex = m.Groups[1].Index;
                                int length = m.Groups[1].Length;
                                errors.Add(new($"The {rule.Key} statement is followed by an invalid symbol '{m.Groups[1].Value}'", groupIndex, groupIndex + length, 0));
                            }
                            else if (rule.Key == "DELETE")
                            {
                                // Handled specifically since DELETE only validates the absence of WHERE
                                errors.Add(new($"The DELETE statement should be followed by WHERE", m.Index, m.Index + m.Length, 0));
                            }
                        }
                    }
                }
            }
            catch { }

            return errors;
        }

        // Helper to avoid flagging keywords inside brackets, comments, or strings
        public static List<int> GetIndexesToIgnore(string text)
        {
            // Collects every character index covered by bracketed names, block comments, line
            // comments and curly-brace spans. Overlapping spans add duplicate indexes, and any
            // exception returns what was gathered so far.
            var ignoreIndexes = new List<int>();
            try
            {
                // Object/Alias names
                var bracketRegex = new Regex(@"\[(.*?)\]", RegexOptions.IgnoreCase);
                foreach (Match m in bracketRegex.Matches(text))
                    for (int i = m.Index; i < m.Index + m.Length; i++) ignoreIndexes.Add(i);

                // Block comments
                var blockCommentRegex = new Regex(@"/\*.*?\*/", RegexOptions.Singleline);
                foreach (Match m in blockCommentRegex.Matches(text))
                    for (int i = m.Index; i < m.Index + m.Length; i++) ignoreIndexes.Add(i);

                // Line comments
                var lineCommentRegex = new Regex(@"--.*?(?=\r\n|\n|$)", RegexOptions.Multiline);
                foreach (Match m in lineCommentRegex.Matches(text))
                    for (int i = m.Index; i < m.Index + m.Length; i++) ignoreIndexes.Add(i);

                // Curly braces (dynamic variables)
                var curlyRegex = new Regex(@"\{.*?\}", RegexOptions.Singleline);
                foreach (Match m in curlyRegex.Matches(text))
                    for (int i = m.Index; i < m.Index + m.Length; i++) ignoreIndexes.Add(i);

            }
            catch { }

            return ignoreIndexes;
        }

        /// <summary>
        /// Uses a substring test on the upper-cased type, so "VARCHAR(50)" and "SMALLINT" pass
        /// while "UNIQUEIDENTIFIER" fails. A null type throws, which is why the caller checks for
        /// null or empty first.
        /// </summary>
        public static bool ThisTypeValid(string sType)
        {
            return new[]
            {
                "VARCHAR", "NVARCHAR", "CHAR", "NCHAR", "INT",
                "BIGINT", "FLOAT", "REAL", "DECIMAL", "NUMERIC", "MONEY", "BIT",
                "DATE", "DATETIME", "DATETIME2", "SMALLDATETIME", "TIME"
            }.Any(t => sType.ToUpper().Contains(t));
        }


        /// <summary>
        ///     Clear the strings in memory for columns created
        /// </summary>
        public static void ClearWork(DSStatement stmCurr)
        {
            // One chained assignment sets all six work strings to the same empty string before
            // they are rebuilt for the next mapping.
            stmCurr.Work_LoadFinalStructureinDW =
                stmCurr.Work_LoadTempStructure =
                    stmCurr.Work_LoadInsertColumns =
                        stmCurr.Work_LoadTMP2FinalTransformations =
                            stmCurr.Work_LoadUKColumns =
                                stmCurr.Work_DeltaColumnCntrl = string.Empty;
        }
    }
}
