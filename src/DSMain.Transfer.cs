/*
 * Moves one statement's load settings between the in-memory statement dictionary and the editor
 * controls of the main form, and builds column data for the tree views. TransferMemo2UI copies a
 * Default.dicStatement entry into the name and SQL boxes, the filter-column combo (cUpdatedate),
 * the delta-value combo (cOptionValue) and the load-type radios. TransferUI2Memo writes those
 * controls back and re-derives column lists and mappings when the SQL was parsed and modified. The
 * two share sUICTUpsert, sUICTReplace, LlControl, bFreeze and the QlStatement_ExtractFields cache.
 * While combos and trees are filled in code, their change handlers are switched off by
 * Disable…/Enable… pairs. The remaining helpers turn JSON or stored column strings into tables and
 * lists, and expand a warehouse tree node into column nodes with size, precision and scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class DSMain
    {
        /// <summary>
        /// Fills the editor from the statement stmId. A missing key in dicStatement or
        /// dicDataSource, or a non-numeric load type, throws; the catch at the end logs it and
        /// leaves the form partly filled.
        /// </summary>
        private void TransferMemo2UI(int stmId)
        {
            try
            {
                var stm = Default.dicStatement[stmId];

                // ObjectId and ObjectType are set first because the table/non-table branch further
                // down reads RefreshControl.ObjectType.
                RefreshControl.ObjectId   = stmId;
                RefreshControl.ObjectType = (int)GetStatementObjectType(stm.vStatement_ObjectType);

                tQname.Text = stm.vStatement_Name_Statement;
                TQuery.Text = stm.vStatement_SQLStatement;

                // Only refresh UI query highlighting after object type is known.
                HighlightQueryNow();

                string dspName = string.Empty;
                var    dspKey  = stm.vStatement_DataSource_Key;

                // Only show Out_Schema when NOT multi-tenant.
                if (!DSDataWarehouse.MultiTenant)
                {
                    var outSchema = Default.dicDataSource[dspKey].vDataSource_Out_Schema;
                    dspName = string.IsNullOrEmpty(outSchema) ? string.Empty : outSchema.Trim();
                }

                // Builds the label prefix. With one data source and out schema "dbo", dspName
                // becomes "dbo." and the label reads "(dbo.Orders)". With two data sources, one
                // named "Sales", the label is "(Sales - Orders)" without a schema and "(Sales -
                // dbo.Orders)" with one. In multi-tenant mode no schema part is ever added.
                if (Default.dicDataSource.Count > 1)
                {
                    var dspNamePart = Default.dicDataSource[dspKey].vDataSource_Name.Trim();
                    dspName = string.IsNullOrEmpty(dspName)
                        ? dspNamePart + " - "
                        : dspNamePart + " - " + dspName + ".";
                }
                else if (!string.IsNullOrEmpty(dspName))
                {
                    dspName += ".";
                }

                lSchemaname.Text = "(" + dspName + stm.vStatement_Name_Statement + ")";

                // Stops the cOptionValue change handler so the programmatic resets below don't run
                // it. It is switched back on before each normal return.
                DisableCOptionSelectedIndexChangedRun();

                // The chained assignment empties the PK box, the delta text and both cached filter
                // strings, so nothing from the previously shown statement survives.
                tPK.Text               =
                cOptionValue.Text      =
                sUICTReplace           =
                sUICTUpsert            = string.Empty;
                cUpdatedate.SelectedIndex = -1;

                // Trailing commas are trimmed after unbracketing, so the PK box never ends with a
                // separator.
                SetPksList(DSToolkitBase.DSUnBracket(stm.vStatement_LoadUKColumns).TrimEnd(','));

                // Nulls become empty strings, so the IsNullOrEmpty tests and string comparisons
                // below treat a missing filter and a blank one the same way.
                var upsertFilter  = stm.UpsertFilterColumnsName  ?? string.Empty;
                var replaceFilter = stm.ReplaceFilterColumnsName ?? string.Empty;
                sUICTUpsert  = upsertFilter;
                sUICTReplace = replaceFilter;

                // KEEP THIS - it handles the CREATION of MaxXXXX when needed.
                var loadDelta = stm.LoadConstantDelta.Trim();
                // If the stored delta is still the raw MaxCommandSQL template, it is replaced by
                // the expression MaxFunctionUpdatedate builds from the current cUpdatedate text.
                // That expression is empty when no filter column text is present.
                var maxCmd    = DSConstantArea.MaxCommandSQL.Trim();

                if (loadDelta == maxCmd)
                {
                    stm.LoadConstantDelta = MaxFunctionUpdatedate();
                }

                // Calculate the filter value FIRST.
                var lFilter = stm.ActiveFilterColumnsName ?? string.Empty;

                // Reconciles the three filter names. With no active filter, the replace filter
                // wins over the upsert filter. For example, active "", replace "" and upsert
                // "ModDate" make active and sUICTUpsert "ModDate". With an active filter, each
                // empty per-mode filter copies it: active "ModDate" and upsert "" set
                // UpsertFilterColumnsName to "ModDate".
                if (string.IsNullOrEmpty(lFilter))
                {
                    if (!string.IsNullOrEmpty(replaceFilter))
                        stm.ActiveFilterColumnsName = sUICTReplace = lFilter = replaceFilter;
                    else if (!string.IsNullOrEmpty(upsertFilter))
                        stm.ActiveFilterColumnsName = sUICTUpsert  = lFilter = upsertFilter;
                }
                else
                {
                    if (string.IsNullOrEmpty(sUICTUpsert))  stm.UpsertFilterColumnsName  = sUICTUpsert  = lFilter;
                    if (string.IsNullOrEmpty(sUICTReplace)) stm.ReplaceFilterColumnsName = sUICTReplace = lFilter;
                }

                // LlControl has not yet been reassigned from this statement (that happens further
                // down), so this test uses the value it held when the method was entered.
                PKRequired.Visible = LlControl == 3 && string.IsNullOrEmpty(tPK.Text);

                // ONLY proceed if we actually have a filter to report or process.
                if (!string.IsNullOrEmpty(lFilter) && cUpdatedate.Text != lFilter)
                {
                    // Uses the cached light SQL when present, otherwise derives it from the full
                    // statement.
                    var stmStatement = string.IsNullOrEmpty(stm.vStatement_SQLStatement_Light)
                        ? DSCMapping.Light_Statement(stm.vStatement_SQLStatement)
                        : stm.vStatement_SQLStatement_Light;

                    DSCMapping.ValidCtrColumnLst(stm, stmStatement);

                    // int.Parse throws on a non-numeric load type. Only types 2 and 3 are logged:
                    // 3 is labelled Upsert and 2 Replace.
                    int ldType = int.Parse(stm.vStatement_LoadType);
                    if (ldType == 2 || ldType == 3)
                    {
                        string isUpsert = (ldType == 3) ? "Upsert" : "Replace";
                        Default.DSUtilLog(
                            "   " + stm.vStatement_Name_Statement +
                            ", Transfer Memo2UI  Load Control with (Ative," + isUpsert +
                            " ->'" + lFilter +
                            "'/ Replace ->'" + replaceFilter +
                            "'/Upsert ->'" + upsertFilter + "')",
                            "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
                    }

                    // Empties the delta combo completely before it is rebuilt from the active
                    // value and the max expression.
                    cOptionValue.Items.Clear();
                    cOptionValue.SelectedIndex = -1;
                    cOptionValue.Text          = string.Empty;

                    ClearUpdatedate_SelectedIndex();

                    if (!string.IsNullOrEmpty(lFilter))
                    {
                        // Refills the filter-column list from the parsed query, then passes the
                        // active filter to UpdatedateSelected.
                        LoadUpdatedate_SelectedIndex(stmId);
                        UpdatedateSelected(stmId, lFilter);
                    }

                    // Turns the handler off again, because LoadUpdatedate_SelectedIndex and
                    // ClearUpdatedate_SelectedIndex switch it back on when they finish.
                    DisableCOptionSelectedIndexChangedRun();

                    // The active delta goes in first. The max expression is added only if absent.
                    // Sorting then reorders the items, so the selection is found by IndexOf. An
                    // empty active value was never added, so IndexOf gives -1 and nothing is
                    // selected.
                    var activeValue = stm.LoadConstantDelta.Trim();

                    if (!string.IsNullOrEmpty(activeValue))
                        cOptionValue.Items.Add(activeValue);

                    // Always calculate and ensure the MaxFunction is present if a filter exists.
                    var maxFunction = MaxFunctionUpdatedate();

                    // Double-check the filter again before manipulat the combobox.
                    if (!string.IsNullOrEmpty(lFilter))
                    {
                        if (!cOptionValue.Items.Contains(maxFunction))
                            cOptionValue.Items.Add(maxFunction);

                        cOptionValue.Sorted        = true;
                        cOptionValue.SelectedIndex = cOptionValue.Items.IndexOf(activeValue);
                    }

                }

                // From here on LlControl reflects this statement's load type.
                LlControl         = int.Parse(stm.vStatement_LoadType);

                LastSelectedID    = stm.vStatement_ID;

                // All four load-type radios start enabled and unchecked. Later steps disable some
                // of them or check exactly one.
                rLTUPD.Enabled    =
                rLTAPP.Enabled    =
                rLTRWC.Enabled    =
                rLTRPC.Enabled    = true;

                rLTUPD.Checked    =
                rLTAPP.Checked    =
                rLTRWC.Checked    =
                rLTRPC.Checked    = false;

                // When a filter column is chosen and the delta is empty or still the raw template,
                // a concrete max expression is built from that column.
                var delta = stm.LoadConstantDelta.Trim();

                if (!string.IsNullOrEmpty(cUpdatedate.Text))
                    if (delta == maxCmd || string.IsNullOrEmpty(delta))
                        stm.LoadConstantDelta = MaxFunctionUpdatedate();


                // Ensure the current delta/max-delta value is available for reporting.
                if (!string.IsNullOrEmpty(stm.LoadConstantDelta) &&
                    !cOptionValue.Items.Contains(stm.LoadConstantDelta))
                {
                    // Keeps the stored delta selectable even when the filter block above was
                    // skipped and the combo was not rebuilt.
                    cOptionValue.Items.Add(stm.LoadConstantDelta);
                }

                // For data sources where RefreshControl.IsGSheet is true, the load type is forced
                // to Replace, and only the Replace radio (rLTRPC) remains enabled.
                if (RefreshControl.IsGSheet((DataSource_Type)Default.dicDataSource[dspKey].vDataSource_TypeID))
                {
                    if (LlControl != (int)LoadUpdate_Type.Replace)
                        LlControl = (int)LoadUpdate_Type.Replace;

                    rLTRWC.Enabled =
                    rLTUPD.Enabled =
                    rLTAPP.Enabled = false;
                }

                // Views and other non-table objects leave every load-type radio disabled and
                // unchecked. The return skips the delta text and the radio selection below, but
                // bFreeze is still loaded and the option handler re-enabled.
                if (RefreshControl.ObjectType != (int)ObjectType.Table)
                {
                    rLTAPP.Enabled =
                    rLTUPD.Enabled =
                    rLTRWC.Enabled =
                    rLTRPC.Enabled = false;
                    bFreeze = (stm.Work_Ctrl_isFreeze == 1);
                    EnableCOptionSelectedIndexChangedRun();
                    return;
                }

                // Reached only for tables: shows the stored delta as the combo text.
                cOptionValue.Text = stm.LoadConstantDelta.Trim();

                // Maps LlControl onto one radio. Replace and any unrecognised value fall to
                // rLTRPC, and Upsert also reveals the tEditPK control.
                switch (LlControl)
                {
                    case (int)LoadUpdate_Type.ReplaceWithClear:
                        rLTRWC.Checked = true;
                        break;
                    case (int)LoadUpdate_Type.Upsert:
                        rLTUPD.Checked = true;
                        tEditPK.Visible = true;
                        break;
                    case (int)LoadUpdate_Type.Append:
                        rLTAPP.Checked = true;
                        break;
                    default:
                        rLTRPC.Checked = true;
                        break;
                } 


                // Only the value 1 counts as frozen; any other stored value clears bFreeze.
                bFreeze = (stm.Work_Ctrl_isFreeze == 1);

                EnableCOptionSelectedIndexChangedRun();

                lNotification.Text = string.Empty;

            }
            catch (Exception ex)
            {
                // Logs under ERL 4680 and returns. Controls already changed keep their new values.
                Default.DSUtilLog("[DS ERROR: ERL 4680] - Memo2UI - " + ex.Message, Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>
        /// Returns MaxCommandSQL with every occurrence of DeltaColumnCntrl replaced by the
        /// unbracketed filter column name. Returns an empty string when no filter column text is
        /// set.
        /// </summary>
        private string MaxFunctionUpdatedate()
        {
            return !string.IsNullOrEmpty(cUpdatedate.Text)
                ? DSConstantArea.MaxCommandSQL.Replace(DSConstantArea.DeltaColumnCntrl,
                    DSToolkitBase.DSUnBracket(cUpdatedate.Text))
                : string.Empty;
        }

        /// <summary>
        /// Writes the editor back into statement stmID. In order, it decides whether mappings must
        /// be recalculated, stores and processes the SQL, rebuilds the control column list, copies
        /// the UI fields, recomputes each column's filter flags, and finally rebuilds mappings when
        /// required. Any exception is logged, and the changes made up to that point stay on the
        /// statement.
        /// </summary>
        private void TransferUI2Memo(int stmID)
        {
            try
            {
                var reCalc          = false;
                var stm             = Default.dicStatement[stmID];
                var dataSourceEntry = Default.dicDataSource[stm.vStatement_DataSource_Key];

                //Clear existing mappings for decimal precision/scale recalculation.
                if (IsParse && StatementModify && !DSCMapping.IsAsteriskColumnList(stm.Work_CtrlColumnSList))
                {
                    // Marks every column as absent from the control list. The per-column loop
                    // further down sets Ctrl_Exist back for names found in Work_CtrlColumnSList.
                    foreach (var stmColumn in stm.vStamentColumnsList.ToList())
                        stmColumn.Ctrl_Exist = false;
                }

                // A forced recalculation needs all three conditions: the data source has agent
                // device key -1, this environment is the master device, and the statement was
                // modified.
                if (Default.dicDataSource[stm.vStatement_DataSource_Key].vDataSource_AgentDevice_Key ==
                    -1 && DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK)
                {
                    if (StatementModify) reCalc = true;
                }

                // RemapReset is recorded before the SQL is processed. It may be raised to true
                // later when the statement is parsed and modified.
                stm.Work_Ctrl_RemapReset = reCalc;

                var queryWithoutComments =
                    DSCMapping.RemoveSqlComments(TQuery.Text);

                // The comparison ignores SQL comments, so an edit that only changes comments does
                // not clear the statement's work state.
                if (DSCMapping.RemoveSqlComments(stm.vStatement_SQLStatement) != queryWithoutComments)
                    DSCMapping.Work_Statement_Clear(stm);

                stm.vStatement_SQLStatement = TQuery.Text;

                // The raw editor text is stored first so that Work_Statement processes the new
                // SQL.
                DSCMapping.Work_Statement(stm);

                stm.Work_UI_IsEditing = true;

                // Rebuild path: empties the control list and control columns, rebuilds the column
                // list from the light SQL, and creates mapping columns only when that rebuild
                // produced columns.
                if (reCalc)
                {
                    stm.Work_CtrlColumnSList = string.Empty;

                    DSCMapping.ClearCtrlColumn(stm);

                    if (string.IsNullOrEmpty(stm.Work_CtrlColumnSList))
                        DSCMapping.BuildColumnList(stm.vStatement_SQLStatement_Light, stm, IsParse);

                    //Guard: If BuildColumnList has an error because of OpenConnection.
                    if (stm != null && stm.vStamentColumnsList.Count > 0)
                    {
                        stm.Work_CtrlColumnSList =
                            DSCMapping.GetColumnList_byStatement(stm.vStatement_SQLStatement_Light, stm);
                        DSCMapping.CreateMappingColumns(ref stm, IsParse);
                    }
                }

                // A parsed and modified statement always forces a remap. Setting reCalc here also
                // triggers the full mapping rebuild at the end of the method.
                if (IsParse && StatementModify)
                {
                    reCalc = true;
                    stm.Work_Ctrl_RemapReset = true;

                    // Validate and remove columns not in the new SELECT statement
                    DSCMapping.ValidCtrColumnLst(stm, stm.vStatement_SQLStatement_Light);
                }

                // Fallback so the control column list is never left empty when it can be derived
                // from the light SQL.
                if (string.IsNullOrEmpty(stm.Work_CtrlColumnSList))
                    stm.Work_CtrlColumnSList =
                        DSCMapping.GetColumnList_byStatement(stm.vStatement_SQLStatement_Light, stm);

                if (IsParse)
                    DSCMapping.ValidCtrColumnLst(
                        stm,
                        DSCMapping.Light_Statement(stm.vStatement_SQLStatement_Light)
                    );

                // A pending column reset rebuilds the control columns and then polishes them with
                // false.
                if (stm.Work_Ctrl_ColumnReset)
                {
                    DSCMapping.BuildCtrlColumn(stm);
                    DSCMapping.PolishingCtrlColumn(stm, false);
                }

                // The editor name becomes both the target table name and the statement name.
                stm.TargetTableName =
                    stm.vStatement_Name_Statement = tQname.Text;

                stm.vStatement_LoadUKColumns = tPK.Text;
                stm.ActiveFilterColumnsName  = cUpdatedate.Text;

                // Views are always stored with the Replace load type whatever radio is checked;
                // every other object type stores LlControl as text.
                stm.vStatement_LoadType =
                    stm.vStatement_ObjectType == (int)ObjectType.View
                        ? ((int)LoadUpdate_Type.Replace).ToString()
                        : LlControl.ToString();

                // The delta is trimmed so a value typed with surrounding spaces matches the combo
                // entries on the next load.
                stm.LoadConstantDelta        = cOptionValue.Text.Trim();
                stm.Work_Ctrl_isFreeze       = bFreeze ? 1 : 0;
                stm.ActiveFilterColumnsName  = cUpdatedate.Text;
                stm.UpsertFilterColumnsName  = sUICTUpsert;
                stm.ReplaceFilterColumnsName = sUICTReplace;

                // Update the appropriate filter column name based on the selected load type
                if (LlControl == (int)LoadUpdate_Type.ReplaceWithClear)
                    stm.ReplaceFilterColumnsName = stm.ActiveFilterColumnsName;

                if (LlControl == (int)LoadUpdate_Type.Upsert)
                    stm.UpsertFilterColumnsName = stm.ActiveFilterColumnsName;

                // Normalises nulls to empty strings. The ToUpper calls in the loop below would
                // throw on null.
                if (string.IsNullOrEmpty(stm.ActiveFilterColumnsName)) stm.ActiveFilterColumnsName = string.Empty;
                if (string.IsNullOrEmpty(stm.ReplaceFilterColumnsName)) stm.ReplaceFilterColumnsName = string.Empty;
                if (string.IsNullOrEmpty(stm.UpsertFilterColumnsName)) stm.UpsertFilterColumnsName = string.Empty;

                // Publishes the trimmed delta to RefreshControl as well as to the statement.
                RefreshControl.Delta_ColumnControlValue = cOptionValue.Text.Trim();

                pLTControls.Enabled =
                pLtype.Enabled = true;

                // Uppercased active filter list, searched below for each column's position.
                var lFilter = Default.DSSplitColumnCommaWithBracket(stm.ActiveFilterColumnsName.ToUpper());

                foreach (var stmColumn in
                         stm.vStamentColumnsList.ToList())
                {
                    // A column whose bracketed name is not found in the replace (or upsert) filter
                    // list loses that flag. Columns that are found keep their current position
                    // value. The test is a substring Contains on the split result.
                    if (!Default.DSSplitColumnCommaWithBracket(
                            Default.dicStatement[stmID].ReplaceFilterColumnsName.ToUpper())
                        .Contains(Default.DSBracket(stmColumn.SourceColumnName.ToUpper())))
                        stmColumn.Load_ReplaceFilter = 0;

                    if (!Default.DSSplitColumnCommaWithBracket(
                            Default.dicStatement[stmID].UpsertFilterColumnsName.ToUpper())
                        .Contains(Default.DSBracket(stmColumn.SourceColumnName.ToUpper())))
                        stmColumn.Load_UpsertFilter = 0;

                    // Every column's filter value and operator are reset. Only the column matching
                    // cUpdatedate gets them back, with operator ">=" and the trimmed delta as
                    // value. Its position is the number of commas in lFilter before the first
                    // character of its bracketed name, plus one, so a name after two commas gives
                    // 3. If the name is missing, IndexOf gives -1, the substring is empty, and the
                    // position is 1.
                    stmColumn.Load_FilterValue    = string.Empty;
                    stmColumn.Load_FilterOperator = string.Empty;
                    // Try to capture the filter column value if it's not empty.
                    if (!string.IsNullOrEmpty(cUpdatedate.Text.ToString()) &&
                        DSToolkitBase.DSLowerUnBracket(stmColumn.SourceColumnName) ==
                        DSToolkitBase.DSLowerUnBracket(cUpdatedate.Text.ToString()))
                    {
                        // The following instruction works for Unique Index like (xx,AA,Bb,Cc,Dd).
                        // It counts the commas (,) before the column to get its position.
                        int loadControlValue = DSToolkitBase.DSCharOccur(
                            lFilter.Substring(0,
                                lFilter.IndexOf(
                                    Default.DSBracket(stmColumn.SourceColumnName.ToUpper())) + 1),
                            ',') + 1;

                        // Load mode: (int)LoadUpdate_Type.ReplaceWithClear & (int)LoadUpdate_Type.Upsert
                        if (LlControl == (int)LoadUpdate_Type.ReplaceWithClear)
                            stmColumn.Load_ReplaceFilter = loadControlValue;
                        // The position is stored only for the matching mode: ReplaceWithClear sets
                        // Load_ReplaceFilter and Upsert sets Load_UpsertFilter. Other load types
                        // leave both unchanged.
                        if (LlControl == (int)LoadUpdate_Type.Upsert)
                            stmColumn.Load_UpsertFilter = loadControlValue;

                        stmColumn.Load_FilterValue    = cOptionValue.Text.ToString().Trim();
                        stmColumn.Load_FilterOperator = ">=";
                    }

                    // Restores Ctrl_Exist for columns whose bracketed source name appears in the
                    // control column list, undoing the reset done at the start.
                    if (!stmColumn.Ctrl_Exist)
                        stmColumn.Ctrl_Exist =
                            stm.Work_CtrlColumnSList.Contains(Default.DSBracket(stmColumn.SourceColumnName));
                }

                // Recalculate the precision and scale of the decimal columns.
                // Create Mapping columns from Statement.
                if (reCalc || stm != null && stm.vStamentColumnsList.Count == 0)
                {
                    // A full rebuild happens only when the SQL was parsed and modified: columns,
                    // control list and control columns are emptied and rebuilt, then the mapping
                    // is re-invoked. An empty column list without a modification leaves the list
                    // empty.
                    if (IsParse && StatementModify)
                    {
                        stm.vStamentColumnsList.Clear();
                        stm.Work_CtrlColumnSList = string.Empty;
                        DSCMapping.ClearCtrlColumn(stm);
                        //BuildColumnList:
                        //  Mounts list of columns and types in Work_CtrlColumnSList based on DataTable calculation.
                        //  Creates the list of columns in DSStatement.vStamentColumnsList by calling the function QueryTableStruct,
                        //  which adds columns mapping with default values.
                        DSCMapping.BuildColumnList(stm.vStatement_SQLStatement_Light, stm, IsParse);
                        DSControlMetaData.InvokeMappingFromStm(ref dataSourceEntry, ref stm, reCalc);
                    }
                }

                // Once a structural modification is recorded it stays set; otherwise it is
                // recomputed on each write-back.
                if (stm.Work_UI_IsStructModify == false)
                    stm.Work_UI_IsStructModify = IsStructuralModification(stm.vStatement_ID);
            }
            catch (Exception ex)
            {
                // Logged under ERL 4630. Fields assigned before the failure remain on the
                // statement.
                Default.DSUtilLog("[DS ERROR: ERL 4630 ] - " + ex.Message, Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false);
            }
        }

        /// <summary>
        /// Renames both the statement and its target table, marks the statement as being edited and
        /// updates the name box. A missing stmId throws here, with no catch.
        /// </summary>
        private void TransferRename(int stmId, string Name)
        {
            Default.dicStatement[stmId].TargetTableName = Default.dicStatement[stmId].vStatement_Name_Statement = Name;
            Default.dicStatement[stmId].Work_UI_IsEditing = true;
            tQname.Text = Name;
        }

        /// <summary>
        /// Rebuilds the filter-column list. ClearUpdatedate_SelectedIndex empties the whole
        /// QlStatement_ExtractFields cache, for every statement, and switches the handler back on.
        /// The Disable call that follows is therefore needed to keep the handler off during the
        /// refill. Both branches re-extract the fields, cache them under stmId and add each
        /// non-empty unbracketed field, but only when IsParse is true. The finally block switches
        /// the handler on even if extraction throws.
        /// </summary>
        private void LoadUpdatedate_SelectedIndex(int stmId)
        {
            // Maintain the filter column combo value and don't erase it when the tables menu is refreshed.

            try
            {
                // The combo's SelectedText is saved before the clear and written back after the
                // refill, but only when it was non-empty.
                var cUpdatedate_SelectedText = cUpdatedate.SelectedText;
                ClearUpdatedate_SelectedIndex();

                // This should be the generic logic to re-analyze the source statement.
                DisableCOptionSelectedIndexChangedRun();
                if (IsParse)
                {
                    if (!QlStatement_ExtractFields.ContainsKey(stmId) ||
                        (QlStatement_ExtractFields.ContainsKey(stmId) && QlStatement_ExtractFields[stmId] == null))
                    {
                        var lStatement_ExtractFields = ExtractFieldsFromQuery(stmId, IsParse);
                        QlStatement_ExtractFields[stmId] = lStatement_ExtractFields;

                        foreach (var field in lStatement_ExtractFields)
                            if (!string.IsNullOrEmpty(DSToolkitBase.DSUnBracket(field.Trim())))
                                cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(field.Trim()));
                    }
                    else
                    {
                        var lStatement_ExtractFields = ExtractFieldsFromQuery(stmId, IsParse);
                        QlStatement_ExtractFields[stmId] = lStatement_ExtractFields;

                        foreach (var field in QlStatement_ExtractFields[stmId])
                            if (!string.IsNullOrEmpty(DSToolkitBase.DSUnBracket(field.Trim())))
                                cUpdatedate.Items.Add(DSToolkitBase.DSUnBracket(field.Trim()));
                    }
                }

                // Refresh the combo and restore the backup only if it is not empty.
                cUpdatedate.DropDownStyle = ComboBoxStyle.DropDownList;
                // With DropDownList style, the user can pick only the listed field names.
                cUpdatedate.Refresh();

                if (!string.IsNullOrEmpty(cUpdatedate_SelectedText))
                    cUpdatedate.SelectedText = cUpdatedate_SelectedText;
            }
            finally
            {
                EnableCOptionSelectedIndexChangedRun();
            }
        }

        /// <summary>
        /// Deselects before clearing the items, so the combo never points at a removed item. The
        /// extracted-field cache is dropped for all statements.
        /// </summary>
        private void ClearUpdatedate_SelectedIndex()
        {
            DisableCOptionSelectedIndexChangedRun();
            cUpdatedate.SelectedIndex = -1;
            cUpdatedate.Items.Clear();
            QlStatement_ExtractFields.Clear();
            EnableCOptionSelectedIndexChangedRun();
        }

        private void RemoveStatementFromQLs(int stmId)
        {
            // Removes only the dictionary entry; a missing key is a no-op.
            Default.dicStatement.Remove(stmId);
        }

        /// <summary>
        /// Mouse-move handler on a container. Disabled WinForms controls raise no mouse events, so
        /// the parent finds the child under the pointer itself. toolTipBtn.Tag holds the control
        /// whose tooltip is showing. Leaving that disabled child, or moving onto an enabled one,
        /// hides the tooltip and clears Tag. A new tooltip is shown only when Tag is null, at the
        /// child's lower-right corner, 8 pixels lower.
        /// </summary>
        private void ShowTootTipInDisabledButton(object sender, MouseEventArgs e)
        {
            var btn = sender as Control;

            if (btn == null)
                return;

            // Find the child control at the current mouse location.
            var child = btn.GetChildAtPoint(e.Location);

            // Guard: show tooltip only for disabled and visible controls, otherwise hide.
            if (child == null || child.Enabled)
            {
                child = toolTipBtn.Tag as Control;
                if (child != null)
                {
                    toolTipBtn.Tag = null;
                    toolTipBtn.Hide(child);
                }

                return;
            }

            // Guard: don't show tooltip for invisible controls or while one is shown.
            if (!child.Visible || toolTipBtn.Tag != null)
                return;

            // Get the tooltip text.
            var txt = toolTipBtn.GetToolTip(child);

            toolTipBtn.Tag = child;
            toolTipBtn.Show(txt, child, child.Width, child.Height + 8);
        }

        #region Nodes

        /// <summary>
        /// Clears both trees: the data source tree first, then the warehouse tree.
        /// </summary>
        private void AllClearNodes()
        {
            ClearDSNodes();
            ClearDWNodes();
        }

        /// <summary>
        /// Clear datasource (left) TreeViewFast object.
        /// </summary>
        private void ClearDSNodes()
        {
            tvwSourceTables.Nodes.Clear();
        }

        /// <summary>
        /// Clear datawarehouse (right) TreeViewFast object.
        /// </summary>
        private void ClearDWNodes()
        {
            // Clearing the nodes can change the selection, so the warehouse select handler is
            // suspended around it.
            DisableTwDWTablesSelectRun();
            tvwDWTables.Nodes.Clear();
            EnableTwDWTablesSelectRun();
        }

        #endregion

        /// <summary>
        /// Expects a JSON array of objects. The first object's keys, sorted alphabetically, become
        /// untyped columns. For [{"b":1,"a":2},{"a":3}], the columns are a and b, and the second
        /// row's b stays DBNull. An empty object stops the loop. A later key missing from the first
        /// object, a non-object element, or null input throws. The empty catch then returns
        /// whatever rows were already built.
        /// </summary>
        public static DataTable JsonToDataTable(string json)
        {
            var dt = new DataTable();
            try
            {
                var jsSerializer = new JavaScriptSerializer {MaxJsonLength = Int32.MaxValue};
                var dataTable = jsSerializer.Deserialize<ArrayList>(json);
                if (dataTable.Count > 0)
                {
                    foreach (Dictionary<string, object> i in dataTable)
                    {
                        if (i.Keys.Count() == 0)
                            break;

                        if (dt.Columns.Count == 0)
                        {
                            var columns = i.Keys.ToList();
                            columns.Sort();
                            foreach (var key in columns)
                                dt.Columns.Add(key);
                        }

                        var newRow = dt.NewRow();

                        foreach (var item in i.Keys)
                            newRow[item] = i[item];

                        dt.Rows.Add(newRow);
                    }
                }
            }
            catch { }
            return dt;
        }

        /// <summary>
        /// Builds the list from the statement's stored source/target string. Any failure is logged
        /// as 4207, and the list is returned as far as it was filled.
        /// </summary>
        private static List<SourceTargetNew> UpdateTreeViewFastTableColumns(int stmId)
        {
            var lstST = new List<SourceTargetNew>();

            try
            {
                AdjustSourceTargetColumns(stmId, Default.dicStatement[stmId].vStatement_SourceTargetColumns, lstST);
            }
            catch (Exception ex)
            {
                var strXMsg = string.Format(@"DS Error [4207,{0}] An unexpected behavior happened! Contact support@etlvendor.example for assistance."
                    , DSToolkitBase.LineNumber());

                Default.DSUtilLog(strXMsg, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName
                    , 1, false, DSLog.bDebug_on, false, true);
            }

            return lstST;
        }

        /// <summary>
        /// Builds the list from live column objects and rebuilds the shared static
        /// editedTypeColumns. It clears that store first, so entries for every other statement are
        /// dropped too.
        /// </summary>
        private static List<SourceTargetNew> UpdateTreeViewFastTableColumnsFromStmColumns(
            int stmId, List<DSStatementColumns> stmColumns)
        {
            var lstST = new List<SourceTargetNew>();

            try
            {
                editedTypeColumns.Clear();

                foreach (DSStatementColumns value in stmColumns)
                {
                    // Only show Source(blue)/Target(red) when xpress isn't null or target pk change
                    if (!string.IsNullOrEmpty(value.TransformSQL) || value.TargetPK
                                                                  || (!value.Temp_Tbl_Type.Equals(value.TargetType)))
                    {
                        var item = new SourceTargetNew
                        {
                            // use target column name when source is new target column, such as 'AAA
                            fieldName = value.SourceColumnName ?? value.TargetColumnName,
                            columnType = value.TargetType ?? value.SourceType,
                            xpress = value.TransformSQL,
                            isPk = (value.SourcePK ? "1" : "0"),
                            isVMax = (value.Temp_Tbl_ForceVMax ? "1" : "0"),
                            isPkDw = (value.TargetPK ? "1" : "0")
                        };

                        item.fieldName = DSToolkitBase.DSUnBracket(item.fieldName);

                        // The key combines statement id and unbracketed field name: statement 12
                        // and field Amount give "12_Amount". The value is the shown column type.
                        editedTypeColumns.Add(
                            DSToolkitBase.DSUnBracket($"{stmId}_{item.fieldName}"),
                            item.columnType);

                        lstST.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                var strXMsg = string.Format(@"DS Error [4206,{0}] An unexpected behavior happened! Contact support@etlvendor.example for assistance."
                    , DSToolkitBase.LineNumber());

                Default.DSUtilLog(strXMsg, Default.GetExceptionInformation(ex),
                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }

            return lstST;
        }

        /// <summary>
        /// Parses entries separated by ';' with parts separated by '|': name, type, expression,
        /// isPk, isVMax, isPkDw. Blank entries are skipped. With only five parts, isPk is copied as
        /// the sixth, so "ID|int||1|0" gets isPkDw "1". With four parts the copy lands in position
        /// five, so reading the sixth part throws. With fewer than four parts, reading list[3]
        /// throws. The caller catches and logs both.
        /// </summary>
        private static void AdjustSourceTargetColumns(int stmId, string fields, List<SourceTargetNew> listST)
        {
            editedTypeColumns.Clear();

            foreach (var sList in fields.Split(';'))
                if (sList.Trim() != "")
                {
                    var list = sList.Split('|').ToList();

                    if (list.Count < 6)
                        list.Add(list[3]);

                    var item = new SourceTargetNew
                    {
                        fieldName = DSToolkitBase.DSUnBracket(list[0]),
                        columnType = list[1],
                        xpress = list[2],
                        isPk = list[3],
                        isVMax = list[4],
                        isPkDw = list[5]
                    };

                    editedTypeColumns.Add(DSToolkitBase.DSUnBracket($"{stmId}_{item.fieldName}"), item.columnType);
                    listST.Add(item);
                }
        }

        private void SetPksList(string _LoadUKColumns)
        {
            tPK.Text = _LoadUKColumns;
        }

        /// <summary>
        /// Summary: Verify Data Source has induced tables - Proposal | Development | Search for "DataSource_FullLoad_Completed"
        /// </summary>
        /// <param name="dspk">DataSource Key</param>
        /// <returns>True if the data source has induced tables</returns>
        private bool VerifyDataSourceIsConnected(int dspk)
        {
            // A data source counts as connected when its metadata object has tables, or when the
            // design tree node keyed by its number has children.
            return (Default.metadataObj.ContainsKey(dspk) && Default.metadataObj[dspk].tables.Count > 0)
                   || (DSDesign.SourceTableForDW.Nodes.ContainsKey(dspk.ToString()) &&
                       DSDesign.SourceTableForDW.Nodes[dspk.ToString()].Nodes.Count > 0);
        }

        /// <summary>
        /// Summary: Expands selected data warehouse (right) node to display its tables and columns
        /// </summary>
        /// <param name="selectedNode">Selected node to expand.</param>
        /// <param name="_keysOrder">Reordered table keys - Development </param>
        private void ExpandTableDWfromStatement(TreeNode selectedNode, SortedList<int, string> _keysOrder)
        {
            // Acts only on level-1 nodes, whose Name must parse as a statement id. The node's
            // children are rebuilt from MountDesignData rows, which supply fieldCol, dwCol, PK and
            // PKTarget. A positive PK or PKTarget value sets the flag. Parse failures are logged
            // as 5800.
            try
            {
                // Only for the tables (1) skip fields (0) and root (-1).
                if (selectedNode.Level != 1)
                    return;

                var stmID = int.Parse(selectedNode.Name);

                var dtStruct =
                    DSDesign.MountDesignData(stmID, _keysOrder);

                if (selectedNode.GetNodeCount(false) > 0)
                    selectedNode.Nodes.Clear();

                // Selecting the node in code with the handler off keeps the warehouse select
                // handler from running during expansion.
                DisableTwDWTablesSelectRun();
                tvwDWTables.SelectedNode = selectedNode;
                EnableTwDWTablesSelectRun();

                foreach (DataRow row in dtStruct.Rows)
                {
                    var dsField = new DsField
                    {
                        name = row["fieldCol"].ToString(),
                        type = row["dwCol"].ToString(),
                        isPk = int.Parse(row["PK"].ToString()) > 0,
                        isPkDw = int.Parse(row["PKTarget"].ToString()) > 0
                    };


                    var datatype = new string[0];
                    var size = "";
                    var precision = "";
                    var scale = "";

                    // Size comes from the lowercased type split at '('. For nchar and varchar,
                    // "max" gives "0", a positive number gives that number, and anything else
                    // gives "0". All other types keep the text between the parentheses:
                    // "decimal(18,2)" gives "18,2", "nvarchar(max)" gives "max", and "int" gives
                    // "0".
                    datatype = dsField.type.ToLower().Split('(');

                    // Adjusting 'size' for (n)char and (n)varchar types
                    if (datatype[0].ToLower().Equals("nchar") || datatype[0].ToString().ToLower().Equals("varchar"))
                        if (datatype.Length > 1)
                        {
                            if (datatype[1].ToLower().Contains("max"))
                            {
                                size = "0";
                            }
                            else
                            {
                                try
                                {
                                    if (int.Parse(datatype[1].TrimEnd(')').ToString()) > 0)
                                        size = int.Parse(datatype[1].TrimEnd(')').ToString()).ToString();
                                }
                                catch
                                {
                                    size = "0";
                                }
                            }
                        }
                        else
                        {
                            size = "0";
                        }
                    else
                        size = datatype.Length > 1
                            ? datatype[1].TrimEnd(')').Trim() == string.Empty
                                ? "0"
                                : datatype[1].TrimEnd(')').Trim()
                            : "0";

                    // Covers varchar(0) and nchar(0), which leave size empty in the branch above.
                    if (string.IsNullOrEmpty(size))
                    {
                        size = "0";
                    }


                    //Adjusting 'precision' and 'scale' for decimal types
                    if (size.Replace(".", ",").Contains(","))
                    {
                        string[] decimalParts = size.Replace(".", ",").Split(new char[] { ',' });
                        precision = decimalParts[0].Trim() == string.Empty ? "0" : decimalParts[0].Trim();
                        scale = decimalParts[1].Trim() == string.Empty ? "0" : decimalParts[1].Trim();
                    }

                    dsField.size = size;
                    dsField.precision = precision;
                    dsField.scale = scale;

                    // Each parsed field becomes a child node appended under the expanded table
                    // node.
                    var child = FillTreeViewFastWithColumns(selectedNode, dsField);
                    selectedNode.Nodes.Add(child);
                }
            }
            catch (Exception e)
            {
                Default.DSUtilLog(
                    $"DS Error [5800,{DSToolkitBase.LineNumber()}].{e.Message}",
                    Default.GetExceptionInformation(e),
                    DSConstantArea.ETLExecutableName, 1, false, false, false, true);
            }
        }
    }
}
