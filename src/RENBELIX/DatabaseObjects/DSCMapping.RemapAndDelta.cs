/*
 * Prepares a statement's column mapping and its delta (incremental load) control before a load.
 * Remapacolumn clears the sequence table and hands the statement to the native column mapper for
 * its data source type. Rebuild_Remapping empties the column list and flags the statement for
 * remapping. GetDeltaControl resets delta state on the statement and on the shared static
 * LoadControl.RefreshControl, chooses the filter column by job type and builds the delta function
 * text. When that column is in the column list, it calls SetDeltaControl, which fills in the
 * operator, filter value, target column and data types and then calls FilterGetTarget.
 */
using System;
using ds.tools.lib;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects.Load;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class DSCMapping
    {
        private static void Remapacolumn(DSStatement stmCurr)
        {
            // Nothing is remapped while an interface is active, so the existing column mapping is
            // kept as it is.
            if (!DSConstantArea.IsActiveInterface)
            {
                // The sequence table is cleared before any mapper runs, so each mapper starts from
                // an empty mapping.
                ClearSequencTable(ref stmCurr);
                // The data source key is looked up directly in the dictionary, so a key that is
                // not present throws instead of reaching the default branch.
                switch ((DataSource_Type)Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID)
                {
                    // These source types get no native column mapping here; only the sequence
                    // table clearing above applies to them.
                    case DataSource_Type.ODATA:
                    case DataSource_Type.GSHEET:
                    case DataSource_Type.Extract_API:
                        break;
                    case DataSource_Type.MSSQL:
                        DSCMSSQLServerLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.ODBC:
                        DSCODBCLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.EXCEL:
                    case DataSource_Type.CSV:
                    case DataSource_Type.ACCESS:
                        DSCMSECALoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.POSTGRES:
                        RENBELIXPostgresLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.MYSQL:
                    case DataSource_Type.MARIADB:
                        DSCMySqlLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.ORACLE:
                        DSCOracleLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.CLICKUP:
                        RENBELIXClickupLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.SQLITE:
                        DSCSQLiteLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    case DataSource_Type.EXCEL_ONLINE:
                        DSCExcelOnlineLoad.MappingNativeColumns(ref stmCurr);
                        break;
                    default:
                        // An unknown type is only logged, not thrown, and the statement keeps the
                        // sequence table that was just cleared.
                        Default.DSUtilLog("[DS ERROR: MP7670] General table mapping failure, check data sources!", "", DSConstantArea.ETLExecutableName, 1, true, false, false, false, 0, 0);
                        break;
                }
            }
        }

        public static void Rebuild_Remapping(DSStatement stmCurr)
        {
            // Remove all columns in source and target;
            stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
            // Both remap flags are set and both the column list and the control column string are
            // emptied, so the columns can be rebuilt from the source.
            stmCurr.vStamentColumnsList.Clear();
            stmCurr.Work_CtrlColumnSList = "";

            ClearCtrlColumn(stmCurr);
            Default.DSUtilLog("There is an inconsistency in the column list of the table; it needs to be remapped according to the source, starting the process...", "", DSConstantArea.ETLExecutableName, 40, true, DSLog.gAppFlagDebugO_on, false, false, 0, 0);

        }
        public static bool ColumnConsistencyTest(int CountSource, int CountTarget)
        {
            // Only the counts are compared: 12 source and 11 target columns give false, while two
            // lists of equal length with different names still give true.
            return CountSource == CountTarget;
        }

        public static void GetDeltaControl(DSStatement stmCurr)
        {
            // Filter, key and delta column strings are reset first, so values from an earlier
            // statement cannot leak into this one.
            stmCurr.ActiveFilterColumnsName = stmCurr.Work_LoadUKColumns = stmCurr.Work_DeltaColumnCntrl = "";
            LoadControl.RefreshControl.ClearDelta();
            LoadControl.RefreshControl.Load_ControlIsConstant = false;

            // Only job types 2 and 3 get a full delta setup; every other job type only sets the
            // filter and key columns, and only when key columns exist.
            if (LoadControl.RefreshControl.Work_JobType == 2 || LoadControl.RefreshControl.Work_JobType == 3)
            {

                if (LoadControl.RefreshControl.Work_JobType == 2)
                {
                    stmCurr.ActiveFilterColumnsName = stmCurr.ReplaceFilterColumnsName;
                    // The template, with the unbracketed filter column put in for the placeholder,
                    // is compared with the constant delta text. When they are equal, the constant
                    // adds nothing and the value is left empty, so the default function is built
                    // further down instead.
                    if (DSConstantArea.MaxCommandSQL.Replace(DSConstantArea.DeltaColumnCntrl, DSToolkitBase.DSUnBracket(stmCurr.ActiveFilterColumnsName.ToString(), false)) == stmCurr.LoadConstantDelta.ToString().Trim())
                    {
                        LoadControl.RefreshControl.Delta_ColumnControlValue = "";
                    }
                    else
                    {
                        LoadControl.RefreshControl.Delta_ColumnControlValue = stmCurr.LoadConstantDelta.ToString().Trim();
                    }
                }
                else if (LoadControl.RefreshControl.Work_JobType == 3)
                {
                    stmCurr.ActiveFilterColumnsName = stmCurr.UpsertFilterColumnsName;
                }

                // Replace turns a key list such as "a,b" into "a],[b" before DSBracket is applied
                // to the whole string.
                stmCurr.Work_LoadUKColumns = DSToolkitBase.DSBracket(stmCurr.vStatement_LoadUKColumns.ToString().Trim().Replace(",", "],["));
                stmCurr.Work_DeltaColumnCntrl = DSToolkitBase.DSBracket(stmCurr.ActiveFilterColumnsName);
                // The trimmed source/target column list is stored in a shared static field on
                // Default, not on the statement.
                Default.DSCNTGetTConvet = stmCurr.vStatement_SourceTargetColumns.ToString().Trim();

                // A custom constant delta value takes priority. Otherwise the template is filled
                // with the bracketed filter column.
                if (!string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_ColumnControlValue))
                {
                    LoadControl.RefreshControl.Delta_Function = DSToolkitBase.DSDualBracket(LoadControl.RefreshControl.Delta_ColumnControlValue, false);
                }
                else
                {
                    LoadControl.RefreshControl.Delta_Function = DSToolkitBase.DSDualBracket(DSConstantArea.MaxCommandSQL.Replace(DSConstantArea.DeltaColumnCntrl, Default.DSSplitColumnCommaWithBracket(stmCurr.Work_DeltaColumnCntrl)), false);
                }

                // Both sides go through DSBracket and are compared ignoring case under the current
                // culture. When no source column matches, SetDeltaControl is not called.
                int nPosArray = stmCurr.vStamentColumnsList.FindIndex(x => DSToolkitBase.DSBracket(x.SourceColumnName).Equals(DSToolkitBase.DSBracket(stmCurr.ActiveFilterColumnsName), StringComparison.CurrentCultureIgnoreCase));

                if (nPosArray >= 0)
                {
                    var Row = stmCurr.vStamentColumnsList[nPosArray];
                    SetDeltaControl(stmCurr, Row);
                }
            }
            else
            {
                // For other job types, key columns decide whether any filter column is set at all.
                if (!string.IsNullOrEmpty(stmCurr.vStatement_LoadUKColumns))
                {
                    stmCurr.ActiveFilterColumnsName = stmCurr.UpsertFilterColumnsName;
                    // The upsert filter column is preferred, and the replace filter column is the
                    // fallback when it is empty.
                    if (string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName)) stmCurr.ActiveFilterColumnsName = stmCurr.ReplaceFilterColumnsName;
                    stmCurr.Work_DeltaColumnCntrl = DSToolkitBase.DSBracket(stmCurr.ActiveFilterColumnsName);
                    stmCurr.Work_LoadUKColumns = DSToolkitBase.DSBracket(stmCurr.vStatement_LoadUKColumns.ToString().Trim().Replace(",", "],["));
                }
            }
        }

        public static void SetDeltaControl(DSStatement stmCurr, DSStatementColumns stmCol)
        {
            // This checks the statement's load type, not the job type; int.Parse throws a
            // FormatException if Work_LoadType is not numeric.
            if (int.Parse(stmCurr.Work_LoadType) == 2 || int.Parse(stmCurr.Work_LoadType) == 3)
            {
                // The delta settings are applied only while the target type, source type or size
                // is still empty. Because Delta_Size is never set here, a later call can still
                // pass this check if the size stays empty.
                if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_DataType_Target) || string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_DataType_Source) || string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Size))
                {
                    stmCol.Load_FilterOperator = ">=";  // Default Operator for Delta;

                    // An empty filter value takes the computed delta function. For load type 2, an
                    // existing filter value instead replaces the function.
                    if (string.IsNullOrEmpty(stmCol.Load_FilterValue))
                    {
                        stmCol.Load_FilterValue = LoadControl.RefreshControl.Delta_Function;
                    }
                    else if (int.Parse(stmCurr.Work_LoadType) == 2)
                    {
                        LoadControl.RefreshControl.Delta_Function = stmCol.Load_FilterValue;
                    }

                    // For load type 3, the function is rebuilt from the template for this column
                    // when its lowercased, unbracketed text does not mention the column.
                    if (int.Parse(stmCurr.Work_LoadType) == 3 && !DSToolkitBase.DSLowerUnBracket(LoadControl.RefreshControl.Delta_Function).Contains(DSToolkitBase.DSLowerUnBracket(stmCol.SourceColumnName)))
                    {
                        LoadControl.RefreshControl.Delta_Function = DSToolkitBase.DSDualBracket(DSConstantArea.MaxCommandSQL.Replace(DSConstantArea.DeltaColumnCntrl, Default.DSSplitColumnCommaWithBracket(stmCol.SourceColumnName)), false);
                    }
                    // From this point the delta control refers to the target column name instead
                    // of the filter column.
                    stmCurr.Work_DeltaColumnCntrl = DSToolkitBase.DSBracket(stmCol.TargetColumnName);

                    // The target type must be stored before GetSourceTypeDelta runs, because that
                    // method compares against it.
                    LoadControl.RefreshControl.Delta_DataType_Target = stmCol.TargetType.ToLower();
                    LoadControl.RefreshControl.Delta_DataType_Source = GetSourceTypeDelta(stmCol);
                    FilterGetTarget();
                }
            }
        }

        private static string GetSourceTypeDelta(DSStatementColumns stmCol)
        {
            string SourceType = "varchar(50)";

            if (ThisTypeValid(stmCol.SourceType))
            {
                SourceType = stmCol.SourceType.ToLower();
            }
            else
            {
                SourceType = stmCol.Temp_Tbl_Type.ToLower();
                if (LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Trim() != SourceType.ToLower().Trim()) // Only if source type is different
                {
                    switch (stmCol.SourceTypeMirrored.ToUpper())
                    {
                        case "T":
                            SourceType = "date";
                            break;
                        case "N":
                            SourceType = "numeric";
                            break;
                        case "I":
                            SourceType = "int";
                            break;
                        default:
                            SourceType = "char";
                            break;
                    }
                }
            }

            // A timestamp source always ends up as "date" and overrides the result above.
            // Otherwise a warning is logged only when neither type text contains the other: int
            // against bigint is accepted, while date against numeric is logged.
            if (stmCol.SourceType.ToLower() == "timestamp")
            {
                SourceType = "date";
            }
            else if (LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Trim() != SourceType.ToLower().Trim()
                                                                               && !SourceType.ToLower().Contains(LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Trim())
                                                                               && !LoadControl.RefreshControl.Delta_DataType_Target.ToLower().Contains(SourceType.ToLower().Trim()))
            {
                Default.DSUtilLog(string.Format("[DS Warning : 5850,{0}]  Different column({1}) formatting: original ({2}), equivalent ({3}) and final ({4}). Check the source mapping or transformation conditions in Designe.",
                                                                  DSToolkitBase.LineNumber(), stmCol.Load_FilterValue, stmCol.SourceType, SourceType, stmCol.TargetType), "", DSConstantArea.ETLExecutableName, 40, DSLog.bDebug_on, false, false, false, 0, 0);
            }

            // The type is returned even when the warning was logged, so a mismatch does not stop
            // the load.
            return SourceType;
        }

        public static bool ValidTableInDictionary(DSStatement stmCurr, DSDatasource dsd)
        {
            // Returns true when the original table is not yet in the metadata dictionary for this
            // source key. When the table is there, VerifyOutdated is called and decides the
            // result, so only a cached table on a current source gives false.
            return !ThisTableisinDicMetadataObj(DSStatement.GetOriginalTableFromStatement(stmCurr), dsd.vDataSource_Key) || DSDatasource.VerifyOutdated(dsd.vDataSource_Key);
        }

    }
}
