/*
 * Turns a data source statement into a warehouse load. MappingNativeColumns opens the source
 * through OLE DB and reads only the result schema of the load statement. It then translates each
 * new column's .NET type into a SQL Server column type and hands it to DSCMapping.MappingColumns.
 * ExecuteBulkCopy writes the rows into RefreshControl.Output_TableName with SqlBulkCopy, reading
 * either a CSV file loaded through CsvHelper or an OLE DB reader. MountControls wraps
 * RefreshControl.Data_Source_Statement in a delta filter, and DSColumnMapping turns the
 * statement's existing columns into name-based bulk copy mappings. State is shared through static
 * members of Default, RefreshControl and DSConstantArea and through the DSStatement passed by
 * reference, whose Work_ fields are rewritten in place; errors are caught and merged into
 * RefreshControl messages and logs, not thrown to the caller.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;
using System.Collections.Generic;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using System.IO;
using CsvHelper.Configuration;
using CsvHelper;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Holds only static methods and no state of its own. Each call reads and writes the shared
    /// static members of Default, RefreshControl and DSConstantArea. Results of one call, such as
    /// Default.bDSMappedTable, Default.DSColumnIsKey or RefreshControl.TableNameSource, therefore
    /// stay visible to the next call and to other code that reads them.
    /// </summary>
    public class DSCMSECALoad
    {
        /// <summary>
        /// Maps the columns of stmCurr.Work_LoadStatement into the statement's structure. It opens
        /// the source with OLE DB, trims stmCurr.Work_StatementTemp down to its column list and
        /// runs the load statement with CommandBehavior.SchemaOnly. For each schema row whose
        /// bracketed name is not already in Work_LoadFinalStructureinDW, it picks a SQL Server type
        /// and passes it to DSCMapping.MappingColumns with a running ordinal. A failure to open
        /// sets Default.bDSMappedTable to false and returns; any other exception is caught by the
        /// handler at the end, so the caller never sees an exception.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            try
            {
                // Per-column working values. The three native ints are reset for each schema row
                // and then rewritten by the type switch. The map* strings carry the final values
                // through DSCMapping.NormalizeLengthPrecisionScale before they are parsed back to
                // int for the mapping call.
                string toutField = string.Empty;
                string toutType = string.Empty;
                string sMpgColumnNativeType = string.Empty;
                int DSColumnSizeNative = 0;
                int DSColumnNumericPrecisionNative = 0;
                int DSColumnNumericScaleNative = 0;
                string mapFieldName = string.Empty;
                string mapFieldType = string.Empty;
                string mapFieldsize = string.Empty;
                string mapForignFieldprecision = string.Empty;
                string mapForignFieldscale = string.Empty;
                bool mapForignFieldKey = false;
                string iconnectionstr = string.Empty;
                // Ordinal handed to DSCMapping.MappingColumns. It counts only the columns added in
                // this call and starts at 1 for the first new column.
                int renbelixCountColumns = 0;
                // The connection string comes from DSCMapping.GetConnectionStrings for the
                // statement's data source key. The using block disposes the connection on every
                // exit path, including the early returns inside the open failure handler.
                using (OleDbConnection Cnn2000 = new OleDbConnection(DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key)))
                {
                    try
                    {
                        Cnn2000.Open();
                    }
                    catch (Exception ex)
                    {
                        // Open failures are sorted by message text. The engine-installation
                        // message is chosen when RefreshControl.ComandResult mentions
                        // accessdatabaseengine, or when Default.Mserror mentions both extern and
                        // component. Both checks read shared results left by earlier operations,
                        // not ex itself.
                        if ((RefreshControl.ComandResult != string.Empty && RefreshControl.ComandResult.ToLower().Contains("accessdatabaseengine"))
                            || (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component")))
                        {
                            // When the accumulated result ends with exe' followed by the line-skip
                            // constant, a run of spaces is appended before the new message is
                            // merged into it.
                            if (RefreshControl.ComandResult.ToLower().EndsWith("exe'" + DSConstantArea.gAppCstLineSkip))
                                RefreshControl.ComandResult += "                                   ";
                            RefreshControl.MergeMessageResult("[DS ERROR : 0303,AccessDatabaseEngine, Data Source Name: " + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Alias + "] Table opening failure(" +
                                Default.DSinfo_TableName + ") " + DSConstantArea.gAppCstLineSkip + "                                       There is an unexpected problem with the operation of the drive or components in this datasource check the installation of the Microsoft Access Database Engine.", true, "");
                        }
                        else
                        {

                            // A message containing both open and cannot produces the credential
                            // message. The method then marks the table unmapped and returns at
                            // once, without reaching the shared exit below.
                            if (ex.Message.Contains("open") && ex.Message.Contains("cannot"))
                            {
                                RefreshControl.MergeMessageResult(
                                            string.Format("[DS ERROR: AccessDatabaseEngine 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator."
                                                                + "{3}" + "{4}- {5}", DSToolkitBase.LineNumber(64), Default.DSinfo_TableName,
                                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                                                DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, ex.Message), true, "");
                                Default.bDSMappedTable = false;
                                return;
                            }
                            else if (ex.Message.ToLower().Contains("connectionstring"))
                            {
                                // A message mentioning connectionstring is reported as a file that
                                // is held exclusively or lacks permissions. The thread then sleeps
                                // for three times DSConstantArea.DefaultTimeThreadSleep
                                // milliseconds, truncated to int; for example, 500 gives a 1500 ms
                                // pause before the method returns.
                                RefreshControl.MergeMessageResult("[DS ERROR : 0303,AccessDatabaseEngine, Data Source Name: " + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Alias + "] The table mapping failed:" +
                                    Default.DSinfo_TableName + " - The Microsoft Access database engine cannot open or write to the file ''.It is already opened exclusively by another user, or you need permission to view and write its data.", true, "");
                                System.Threading.Thread.Sleep(((int)(DSConstantArea.DefaultTimeThreadSleep * 3)));
                            }
                            else
                                RefreshControl.MergeMessageResult("[DS ERROR : 0303,AccessDatabaseEngine, Data Source Name: " + Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Alias + "] The table mapping failed:" +
                                    Default.DSinfo_TableName + " - " + ex.Message, true, "");
                        }
                        // Every branch that has not already returned ends here. The table counts
                        // as unmapped, and no schema read is attempted.
                        Default.bDSMappedTable = false;
                        return;
                    }
                    // Cuts the working text down toward the bare column list. Example: SELECT TOP
                    // 10 [a],[b] FROM t becomes TOP 10 [a],[b] FROM t, since Substring(6) drops
                    // the keyword and Trim removes the following space.
                    if (stmCurr.Work_StatementTemp.StartsWith("SELECT ", StringComparison.CurrentCultureIgnoreCase))
                    {
                        stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Substring(6).Trim();
                    }
                    // Returns without mapping when DSCMapping.UnsupportedFunction returns true for
                    // UNION. Default.bDSMappedTable is not changed on this path.
                    if (DSCMapping.UnsupportedFunction(stmCurr.Work_StatementTemp, "UNION"))
                        return;

                    // With TOP n, all text before the first [ is dropped, so TOP 10 [a],[b] FROM t
                    // becomes [a],[b] FROM t. Without brackets, TOP is cut and then everything up
                    // to the first space, so TOP 10 a,b FROM t becomes a,b FROM t with a leading
                    // space. Text with no space left makes Substring throw, and the final catch
                    // takes it.
                    if (stmCurr.Work_StatementTemp.StartsWith("TOP ", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (stmCurr.Work_StatementTemp.Contains("["))
                            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.ToString().Substring(stmCurr.Work_StatementTemp.ToString().ToUpper().IndexOf("["));
                        else
                        {
                            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Substring(3).Trim();
                            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.ToString().Substring(stmCurr.Work_StatementTemp.ToString().ToUpper().IndexOf(" "));
                        }
                    }

                    // Collapses the spacing around brackets and commas so the column list has one
                    // regular form.
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("]  ", "] ").Replace("  [", " [");
                    // Example: [a] , [b] becomes [a], [b] after the first replacement and [a],[b]
                    // after the second.
                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("] ,", "],").Replace(", [", ",[");
                    // Splits the text at FROM with two DSCMapping helpers. The TruncateAfterWord
                    // result becomes RefreshControl.TableNameSource. The TruncateBeforeWord result
                    // replaces the working text, which the GETDESCRIPTION recovery below treats as
                    // the comma-separated column list.
                    LoadControl.RefreshControl.TableNameSource = DSCMapping.TruncateAfterWord(stmCurr.Work_StatementTemp, "FROM");
                    stmCurr.Work_StatementTemp = DSCMapping.TruncateBeforeWord(stmCurr.Work_StatementTemp, "FROM");
                    // Runs until a break. A successful pass or a reported error ends the loop;
                    // only the GETDESCRIPTION recovery loops again, with a rewritten load
                    // statement.
                    do
                    {
                        try
                        {
                            using (OleDbCommand oleexecobj = new OleDbCommand("", Cnn2000))
                            {
                                oleexecobj.CommandText = stmCurr.Work_StatementTemp;

                                DataTable schemaTable = new DataTable();
                                // The schema is read from Work_LoadStatement, which becomes the
                                // command text here. SchemaOnly returns column metadata without
                                // fetching any rows.
                                oleexecobj.CommandText = stmCurr.Work_LoadStatement.ToString();
                                using (OleDbDataReader myReader = oleexecobj.ExecuteReader(CommandBehavior.SchemaOnly))
                                {
                                    schemaTable = myReader.GetSchemaTable();
                                }
                                // DSCMapping.DisplayInfoStructure is called with 0 before the
                                // columns are walked, and with 2 only after a pass has finished
                                // without an exception.
                                DSCMapping.DisplayInfoStructure(0, "");
                                if (schemaTable != null)
                                {
                                    foreach (DataRow tMapping in schemaTable.Rows)
                                    {
                                        // Columns already present in the final warehouse structure
                                        // are skipped, so running the mapping again adds no
                                        // duplicates. Only newly mapped columns advance
                                        // renbelixCountColumns.
                                        if (!stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(tMapping["ColumnName"].ToString())))
                                        {
                                            // Resets the values so nothing from the previous
                                            // column carries over. Each int.Parse throws on a
                                            // value that is not an integer, such as an empty one.
                                            // That sends control to the catch below, which ends
                                            // the pass with any columns mapped so far already
                                            // passed on.
                                            DSColumnNumericPrecisionNative = DSColumnSizeNative = DSColumnNumericScaleNative = 0;
                                            mapForignFieldscale = mapForignFieldprecision = mapFieldsize = string.Empty;
                                            toutField = tMapping["ColumnName"].ToString();
                                            DSColumnSizeNative = int.Parse(tMapping["ColumnSize"].ToString());
                                            DSColumnNumericPrecisionNative = int.Parse(tMapping["NumericPrecision"].ToString());
                                            DSColumnNumericScaleNative = int.Parse(tMapping["NumericScale"].ToString());
                                            sMpgColumnNativeType = tMapping["DataType"].ToString().ToLower();
                                            toutType = string.Empty;

                                            // Keys are the lowercased full names of the .NET type
                                            // in the schema's DataType column, such as
                                            // system.int32 or system.byte[].
                                            switch (sMpgColumnNativeType)
                                            {
                                                case "system.string":
                                                case "system.char":
                                                    // Text length comes from NumericPrecision, not
                                                    // ColumnSize. Example: ColumnSize 50 with
                                                    // NumericPrecision 50 gives VARCHAR(50) with size
                                                    // 50. ColumnSize 300, or NumericPrecision 0, gives
                                                    // VARCHAR(MAX) with size -1. Precision and scale are
                                                    // cleared in both cases.
                                                    if (DSColumnSizeNative > 255 || DSColumnNumericPrecisionNative < 1)
                                                    {
                                                        toutType = "varchar(max)";
                                                        DSColumnNumericPrecisionNative = DSColumnNumericScaleNative = 0;
                                                        DSColumnSizeNative = -1;
                                                    }
                                                    else
                                                    {
                                                        toutType = "varchar(" + DSColumnNumericPrecisionNative + ")";
                                                        DSColumnSizeNative = DSColumnNumericPrecisionNative;
                                                        DSColumnNumericPrecisionNative = DSColumnNumericScaleNative = 0;
                                                    }
                                                    break;
                                                case "system.date":
                                                case "system.datetime":
                                                    toutType = "datetime";
                                                    break;
                                                case "system.boolean":
                                                    toutType = "bit";
                                                    break;
                                                // Binary arrays and single bytes get size 0. Their
                                                // precision and scale pass through from the schema
                                                // unchanged.
                                                case "system.byte[]":
                                                    toutType = "image";
                                                    DSColumnSizeNative = 0;
                                                    break;
                                                case "system.byte":
                                                    toutType = "tinyint";
                                                    DSColumnSizeNative = 0;
                                                    break;
                                                case "system.int16":
                                                    toutType = "smallint";
                                                    break;
                                                case "system.integer":
                                                case "system.int32":
                                                    toutType = "int";
                                                    break;
                                                case "system.long":
                                                case "system.int64":
                                                    toutType = "bigint";
                                                    break;
                                                case "system.single":
                                                    toutType = "real";
                                                    break;
                                                case "system.double":
                                                    toutType = "float";
                                                    break;
                                                case "system.numeric":
                                                    // A positive scale is replaced by a fixed scale of
                                                    // 6, and the size becomes 6 as well. Example:
                                                    // precision 18 with scale 2 gives NUMERIC(18, 6),
                                                    // size 6, scale 6. Scale 0 gives NUMERIC(18) and
                                                    // keeps the schema's size.
                                                    if (DSColumnNumericScaleNative > 0)
                                                    {
                                                        DSColumnSizeNative = DSColumnNumericScaleNative = 6;
                                                        toutType = "numeric(" + DSColumnNumericPrecisionNative + ", " + DSColumnSizeNative + ")";
                                                    }
                                                    else
                                                        toutType = "numeric(" + DSColumnNumericPrecisionNative + ")";
                                                    break;
                                                case "system.decimal":
                                                    // Follows the same rule as numeric, without the
                                                    // space. Example: precision 10 with scale 4 gives
                                                    // DECIMAL(10,6) with size 6 and scale 6; scale 0
                                                    // gives DECIMAL(10).
                                                    if (DSColumnNumericScaleNative > 0)
                                                    {
                                                        toutType = "decimal(" + DSColumnNumericPrecisionNative + ",6)";
                                                        DSColumnSizeNative = DSColumnNumericScaleNative = 6;
                                                    }
                                                    else
                                                        toutType = "decimal(" + DSColumnNumericPrecisionNative + ")";
                                                    break;
                                                // Only precision is cleared; the schema's size and
                                                // scale pass through to the mapping.
                                                case "system.guid":
                                                    toutType = "uniqueidentifier";
                                                    DSColumnNumericPrecisionNative = 0;
                                                    break;
                                                // Unlisted types fall back to VARCHAR(255), and a
                                                // warning is written to the utility log. The size
                                                // ends as -1, because the assignments after the log
                                                // replace the earlier copy of precision.
                                                default:
                                                    toutType = "varchar(255)";
                                                    DSColumnSizeNative = DSColumnNumericPrecisionNative;
                                                    DSColumnNumericPrecisionNative = DSColumnNumericScaleNative = 0;
                                                    Default.DSUtilLog(string.Format("[DS Warning : 01056,Excel,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                        DSToolkitBase.LineNumber(255), toutField, Default.DSinfo_TableName, sMpgColumnNativeType), "", DSConstantArea.ETLExecutableName, 1, true);
                                                    DSColumnNumericPrecisionNative = DSColumnNumericScaleNative = 0;
                                                    DSColumnSizeNative = -1;
                                                    break;
                                            }
                                            if (toutType != "")
                                            {
                                                // The type text is uppercased, so the mapping
                                                // receives forms such as VARCHAR(MAX) or NUMERIC(18,
                                                // 6).
                                                toutType = toutType.ToUpper();
                                                // A column whose unbracketed name matches
                                                // stmCurr.ActiveFilterColumnsName, ignoring case, is
                                                // flagged as key. The flag is written to the shared
                                                // Default.DSColumnIsKey before it is copied into
                                                // mapForignFieldKey, so it stays set for readers
                                                // after this column.
                                                if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName) && DSToolkitBase.DSUnBracket(toutField.ToUpper(), false) == DSToolkitBase.DSUnBracket(stmCurr.ActiveFilterColumnsName.ToString().ToUpper(), false))
                                                    Default.DSColumnIsKey = true;
                                                else
                                                {
                                                    Default.DSColumnIsKey = false;

                                                }

                                                mapFieldName = toutField.ToString();
                                                mapFieldType = toutType.ToString();
                                                mapFieldsize = DSColumnSizeNative.ToString();
                                                mapForignFieldprecision = DSColumnNumericPrecisionNative.ToString();
                                                mapForignFieldscale = DSColumnNumericScaleNative.ToString();
                                                mapForignFieldKey = Default.DSColumnIsKey;
                                                // Builds the native type label: the lowercased type
                                                // name without system., plus the final size in
                                                // parentheses for strings. Example: system.string
                                                // mapped to VARCHAR(50) becomes string(50), and one
                                                // mapped to VARCHAR(MAX) becomes string(-1).
                                                // system.int32 becomes int32.
                                                sMpgColumnNativeType = sMpgColumnNativeType.ToLower().Replace("system.", "").ToLower() + (sMpgColumnNativeType.ToLower().Contains("string") && !sMpgColumnNativeType.ToLower().Contains("(") ? $"({DSColumnSizeNative})" : "");

                                                // The ordinal rises before the call, so the first
                                                // new column is passed as 1, the second as 2,
                                                // however many columns were skipped as already
                                                // present.
                                                renbelixCountColumns++;
                                                // Length, precision and scale go by reference as
                                                // strings through
                                                // DSCMapping.NormalizeLengthPrecisionScale. They are
                                                // parsed back to int for DSCMapping.MappingColumns,
                                                // with a trailing 0 argument.
                                                DSCMapping.NormalizeLengthPrecisionScale(ref mapForignFieldscale, ref mapForignFieldprecision, ref mapFieldsize);

                                                DSCMapping.MappingColumns(ref stmCurr, renbelixCountColumns, mapFieldName, sMpgColumnNativeType
                                                                            , mapFieldType, int.Parse(mapFieldsize), int.Parse(mapForignFieldprecision), int.Parse(mapForignFieldscale), mapForignFieldKey, 0);
                                            }
                                            else
                                                RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01056,11,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                    DSToolkitBase.LineNumber(284), mapFieldName, Default.DSinfo_TableName, sMpgColumnNativeType), false, "");
                                        }
                                    }
                                }
                            }
                            // Reached only when the schema read and every column mapping finished
                            // without an exception; the break then ends the loop.
                            DSCMapping.DisplayInfoStructure(2, "");
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Recovery for a GETDESCRIPTION error when the load statement contains
                            // no *. The column list is bracketed, so a,b becomes [a],[b]; Trim
                            // applies before the outer brackets are added. The result then goes
                            // through DSToolkitBase.DSDualBracket.
                            if (ex.Message.ToUpper().Contains("GETDESCRIPTION")
                                && !stmCurr.Work_LoadStatement.Contains("*"))
                            {
                                string dscfinalQuoted = "[" + stmCurr.Work_StatementTemp.Replace(",", "],[").Trim() + "]";
                                dscfinalQuoted = DSToolkitBase.DSDualBracket(dscfinalQuoted, false);

                                string renbelixTempSQL = stmCurr.Work_LoadStatement.ToString();
                                // If the raw list is still in the load statement and the bracketed
                                // form is not, the raw list is replaced by the bracketed one.
                                // Otherwise the bracketed form is replaced by *, and once * is
                                // present this recovery no longer applies to a later failure.
                                if (renbelixTempSQL.Contains(stmCurr.Work_StatementTemp) && !stmCurr.Work_LoadStatement.Contains(dscfinalQuoted))
                                    stmCurr.Work_LoadStatement = renbelixTempSQL.Replace(stmCurr.Work_StatementTemp, dscfinalQuoted);
                                else
                                    stmCurr.Work_LoadStatement = renbelixTempSQL.Replace(dscfinalQuoted, "*");
                                // The rewritten statement goes through DSCMapping.Light_Statement,
                                // and continue retries the schema read with it.
                                stmCurr.Work_LoadStatement = DSCMapping.Light_Statement(stmCurr.Work_LoadStatement);
                                continue;
                            }
                            // For any other failure, the load statement is copied into the working
                            // text so the 03041 message shows the full query. The loop then ends.
                            stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement.ToString();
                            RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 03041.{0}] The query failed during table mapping. :{1}.\nInvalid syntax or components: {2}\n'{3}'",
                                DSToolkitBase.LineNumber(316), Default.DSinfo_TableName, ex.Message, stmCurr.Work_StatementTemp.ToString()), true, "");
                            break;
                        }
                    } while (true);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the open and schema handlers, such as a Substring index
                // error while trimming the statement. When the data source has stored connection
                // strings, they are rebuilt with DSToolkit.MountConnectionStrings from the data
                // source entry.
                RefreshControl.MergeMessageResult(ex.Message, false, "");
                if (!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ConnectionStrings))
                {
                    DSDatasource tConn = Default.dicDataSource[stmCurr.vStatement_DataSource_Key];
                    tConn.vDataSource_ConnectionStrings = DSToolkit.MountConnectionStrings(tConn);
                }
            }
        }

        /// <summary>
        /// Copies the current statement's rows into RefreshControl.Output_TableName. The caller's
        /// DSBulkCopyConfirm must be 0 for any copy to start. It ends as 1 after WriteToServer
        /// returns, or as -1 on open failure, unreadable CSV, cancellation or exhausted retries.
        /// The body is one do-while pass that a failed copy can repeat through continue, after
        /// SetRetry has cleared the column list so the top of the loop rebuilds the mapping.
        /// LocalComandResult collects error text for the final structure log.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // Retries taken so far. The gates after each copy allow a retry only while this is at
            // most 1, so the retry path gives a statement at most two copy attempts.
            int RETRYBulkCopyColumnMappingsCont = 0;
            // When true and the statement has no columns, the top of the loop rebuilds the column
            // list. A collation or column mapping error switches it off, and the retry gate
            // switches it back on before the next pass.
            bool BulkCopyColumnMappings = true;
            // Holds the result of DSCMapping.ColumnConsistencyTest on the source and mapped column
            // counts. When it is false, an InvalidOperationException from the copy triggers
            // DSCMapping.Rebuild_Remapping and is rethrown to an outer handler instead of being
            // reported where it occurred.
            bool ColumnConsistencyOn = false;
            do
            {

                try
                {
                    // Sets both remap flags and builds the column list through
                    // DSCMapping.MappingNativeTable. Any exception is swallowed, so the copy still
                    // runs, possibly with no named mappings.
                    if (BulkCopyColumnMappings && stmCurr.vStamentColumnsList.Count == 0)
                    {
                        Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 50, true, DSUL_Debug: DSLog.bDebug_on);
                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                        DSCMapping.MappingNativeTable(stmCurr, true);
                    }
                }
                catch
                {
                }

                try
                {
                    string iconnectionstr = DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);
                    DataTable dtCsvMetadata = new DataTable();
                    OleDbDataReader oleDbDataReader = null;

                    // For data source type 4 with CsvFlatFile set to 1, the whole file is read
                    // into dtCsvMetadata in memory, taking the first record as the header and
                    // parsing with invariant culture. The file path comes from
                    // DSToolkit.GetFileNameFromCsvStrConn.
                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 4
                        && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_CsvFlatFile == 1)
                    {
                        
                        using (StreamReader reader = new StreamReader(DSToolkit.GetFileNameFromCsvStrConn(iconnectionstr, stmCurr.vStatement_ID)))
                        {
                            CsvConfiguration csvConfiguration = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture);
                            csvConfiguration.HasHeaderRecord = true;
                            using (CsvReader csvReader = new CsvReader(reader, csvConfiguration))
                            {
                                try
                                {
                                    using (CsvDataReader csvDR = new CsvDataReader(csvReader))
                                    {
                                        dtCsvMetadata.Load(csvDR);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Default.DSUtilLog(string.Format("[DS ERROR: 9001.{0}] GetCsvTextMetaData - Table in a unexpected format - {1}", DSToolkitBase.LineNumber(379), ex.Message),
                                        Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, true);
                                    // An unreadable file logs 9001 and marks the load failed. The
                                    // break then leaves the retry loop; the outer finally still
                                    // runs first.
                                    DSBulkCopyConfirm = -1;
                                    break;
                                }
                            }
                        }

                        try
                        {
                            // Compares the CSV column count with the statement's mapped column
                            // count. An exception here counts as inconsistent.
                            ColumnConsistencyOn = DSCMapping.ColumnConsistencyTest(dtCsvMetadata.Columns.Count, stmCurr.vStamentColumnsList.Count());
                        }
                        catch (Exception ex)
                        {
                            ColumnConsistencyOn = false;
                        }
                    }

                    // Same test as above: the CSV flat file copies from the DataTable, and every
                    // other source goes to the OLE DB branch, which runs only while
                    // DSBulkCopyConfirm is still 0.
                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 4
                        && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_CsvFlatFile == 1
                        )
                    {
                        using (SqlConnection sqlRENBELIX_Connection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            // A failed warehouse open is only appended to both result strings;
                            // execution continues to the cancellation check and the copy.
                            try { sqlRENBELIX_Connection.Open(); }
                            catch (Exception ex)
                            {
                                RefreshControl.ComandResult += "[DS ERROR : 0307." + DSToolkitBase.LineNumber(399) + "] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;
                                LocalComandResult += "[DS ERROR : 0307." + DSToolkitBase.LineNumber(400) + "] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;
                            }
                            try
                            {
                                // Cancellation check. ThrowIfCancellationRequested throws once
                                // Default.cancelToken is cancelled, the catch marks the load -1
                                // and the finally logs it. A cancelled run therefore never reaches
                                // the copy, which needs 0.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                            }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                            }

                            if (DSBulkCopyConfirm == 0)
                            {
                                // TableLock takes a bulk update lock on the destination for the
                                // copy. A timeout of 0 removes the time limit, and rows are sent
                                // in batches of DSConstantArea.BulkCopyLinesBatchSize.
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlRENBELIX_Connection, SqlBulkCopyOptions.TableLock, null))
                                {
                                    bulkCopy.DestinationTableName = RefreshControl.Output_TableName;
                                    bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.EnableStreaming = true;
                                    try
                                    {
                                        List<SqlBulkCopyColumnMapping> bulkCopyColumnList = new List<SqlBulkCopyColumnMapping>();
                                        // Named mappings are added only when the statement has
                                        // columns; otherwise SqlBulkCopy matches the DataTable's
                                        // columns to the destination by position. This path does
                                        // not check BulkCopyColumnMappings.
                                        if (DSColumnMapping(stmCurr, ref bulkCopyColumnList))
                                        {
                                            foreach (SqlBulkCopyColumnMapping group in bulkCopyColumnList)
                                            {
                                                bulkCopy.ColumnMappings.Add(group);
                                            }
                                        }
                                        bulkCopy.WriteToServer(dtCsvMetadata);
                                        // Set only after WriteToServer returns, so 1 means the
                                        // whole DataTable was written.
                                        DSBulkCopyConfirm = 1;
                                        Default.DSUtilLog(string.Format("Command successfully!"), "_", DSConstantArea.ETLExecutableName);
                                    }
                                    catch (InvalidOperationException ioe)
                                    {
                                        // With an inconsistent column count, the remapping is
                                        // rebuilt and the exception is rethrown past the retry
                                        // gate to the outer catch. With a consistent count, it is
                                        // recorded as 0314.
                                        if (!ColumnConsistencyOn)
                                        {
                                            DSCMapping.Rebuild_Remapping(stmCurr);
                                            throw;
                                        }
                                        LocalComandResult = string.Format("[DS ERROR MSECA: 0314.{2}] {0} - {1}{3}", Default.DSinfo_TableName, ioe.Message, DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip);
                                        RefreshControl.ComandResult += LocalComandResult;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Collation and column mapping errors are detected by
                                        // message text and toggle the mapping flag. With mappings
                                        // on, they are switched off and the 0313 collate notice is
                                        // recorded. With mappings already off, they are switched
                                        // back on, in the data source entry too. Every other error
                                        // is recorded as 0314.
                                        if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '")
                                          || ex.Message.Contains("columnmapping"))
                                        {
                                            if (!BulkCopyColumnMappings)
                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = BulkCopyColumnMappings = true;
                                            else
                                            {
                                                BulkCopyColumnMappings = false;
                                                LocalComandResult = string.Format("[DS ERROR MSECA: 0313.{2}] {0} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{1}", Default.DSinfo_TableName, DSConstantArea.gAppCstLineSkip, DSToolkitBase.LineNumber()) + ex.Message + DSConstantArea.gAppCstLineSkip;
                                            }
                                        }
                                        else
                                            LocalComandResult = string.Format("[DS ERROR MSECA: 0314.{2}] {0} - {1}{3}", Default.DSinfo_TableName, ex.Message, DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip);
                                        RefreshControl.ComandResult += LocalComandResult;
                                    }
                                    finally
                                    {
                                        // Errors from Close are ignored, and cancellation is
                                        // checked again after the copy.
                                        try { bulkCopy.Close(); } catch { }
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch
                                        {
                                            DSBulkCopyConfirm = -1;
                                        }
                                        finally
                                        {
                                            if (Default.cancelToken.Token.IsCancellationRequested)
                                                Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_",
                                                DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                        }
                                        // The detailed structure dump is logged only when this
                                        // attempt switched mappings off, an error text exists and
                                        // no outcome has been set.
                                        if (!BulkCopyColumnMappings && LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                            Default.DSUtilLog("[DS ERROR : 4304,MSECA] " + LocalComandResult + "\n" + stmCurr.Work_LoadTempStructure + "\n"
                                                                + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + RefreshControl.Data_Source_Statement
                                                                + "\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure
                                                                + ")\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW
                                                                + ") \n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                                                DSConstantArea.ETLExecutableName, 40, true, DSUL_Debug: DSLog.bDebug_on);
                                    }

                                    // Retry gate for a copy that did not set 1. Trace: with the
                                    // counter at 0 the gate passes, SetRetry raises it to 1 and
                                    // continue restarts the loop. A second failure raises it to 2
                                    // and the load is marked -1. A -1 left by cancellation still
                                    // passes the gate, but the next pass skips the copy because it
                                    // needs 0.
                                    if (DSBulkCopyConfirm != 1 && RETRYBulkCopyColumnMappingsCont <= 1)
                                    {
                                        if (!BulkCopyColumnMappings)
                                            BulkCopyColumnMappings = true;

                                        Default.DSUtilLog("Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName);
                                        SetRetry(stmCurr, DSBulkCopyConfirm, ref RETRYBulkCopyColumnMappingsCont, ref BulkCopyColumnMappings);

                                        if (RETRYBulkCopyColumnMappingsCont <= 1)
                                            continue;
                                        else
                                            DSBulkCopyConfirm = -1;
                                    }
                                }
                            }
                        }
                    }
                    else if (DSBulkCopyConfirm == 0)
                    {
                        // Every source other than the CSV flat file is read through an OLE DB
                        // reader on RefreshControl.Data_Source_Statement and copied straight from
                        // that reader.
                        Default.DSUtilLog("Command -> " + RefreshControl.Data_Source_Statement.ToString(), "_",
                                        DSConstantArea.ETLExecutableName, 39, false, DSUL_Debug: DSLog.bDebug_on);

                        try
                        {
                            using (OleDbConnection Cnn2000 = new OleDbConnection(iconnectionstr))
                            {
                                try
                                {
                                    Cnn2000.Open();
                                    // A successful open marks the data source Connected in the
                                    // shared Default.dicDataSource entry.
                                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                                    {
                                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An open failure records two messages, marks the load -1 and
                                    // the table unmapped, and break leaves the retry loop after
                                    // the outer finally has run.
                                    LocalComandResult = "[DS ERROR : 0306." + DSToolkitBase.LineNumber() + "] " + Default.DSinfo_TableName + " - " + ex.Message;
                                    RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                                    DSBulkCopyConfirm = -1;

                                    RefreshControl.MergeMessageResult(
                                            string.Format("[DS ERROR: AccessDatabaseEngine 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator."
                                                                + "{3}" + "{4}- {5}", DSToolkitBase.LineNumber(), Default.DSinfo_TableName,
                                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                                                DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, ex.Message), true, "");
                                    Default.bDSMappedTable = false;
                                    break;
                                }

                                using (OleDbCommand cmd = new OleDbCommand(RefreshControl.Data_Source_Statement, Cnn2000))
                                {
                                    // The OLE DB command gets a 10 second timeout to execute. The
                                    // reader stays open so that SqlBulkCopy can read rows from it
                                    // during the copy.
                                    cmd.CommandTimeout = 10;
                                    oleDbDataReader = cmd.ExecuteReader();
                                    try
                                    {
                                        // Compares the reader's field count with the mapped column
                                        // count. An exception here counts as inconsistent.
                                        ColumnConsistencyOn = DSCMapping.ColumnConsistencyTest(oleDbDataReader.FieldCount, stmCurr.vStamentColumnsList.Count());
                                    }
                                    catch (Exception ex)
                                    {
                                        ColumnConsistencyOn = false;
                                    }

                                    if (DSBulkCopyConfirm == 0)
                                    {
                                        using (SqlConnection sqlRENBELIX_Connection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                                        {
                                            try { sqlRENBELIX_Connection.Open(); }
                                            catch (Exception ex)
                                            {
                                                LocalComandResult = LocalComandResult + "[DS ERROR : 0307." + DSToolkitBase.LineNumber() + "] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command;
                                                RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                                            }
                                            try
                                            {
                                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                                            }
                                            catch
                                            {
                                                DSBulkCopyConfirm = -1;
                                            }
                                            finally
                                            {
                                                if (Default.cancelToken.Token.IsCancellationRequested)
                                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                            }

                                            if (DSBulkCopyConfirm == 0)
                                            {
                                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlRENBELIX_Connection, SqlBulkCopyOptions.TableLock, null))
                                                {
                                                    bulkCopy.DestinationTableName = RefreshControl.Output_TableName;
                                                    bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                                    bulkCopy.EnableStreaming = true;
                                                    bulkCopy.BulkCopyTimeout = 0;

                                                    bulkCopy.EnableStreaming = true;
                                                    try
                                                    {
                                                        // Unlike the CSV path, named mappings depend on the
                                                        // flag here. They come from
                                                        // RefreshControl.DSColumnMapping, which also
                                                        // receives the source statement and
                                                        // Load_Content_ColumnCID.
                                                        if (BulkCopyColumnMappings)
                                                        {
                                                            List<SqlBulkCopyColumnMapping> bulkCopyColumnList = new List<SqlBulkCopyColumnMapping>();
                                                            if (RefreshControl.DSColumnMapping(stmCurr, ref bulkCopyColumnList, RefreshControl.Data_Source_Statement, Load_Content_ColumnCID))
                                                            {
                                                                foreach (SqlBulkCopyColumnMapping group in bulkCopyColumnList)
                                                                {
                                                                    bulkCopy.ColumnMappings.Add(group);
                                                                }
                                                            }
                                                        }

                                                        bulkCopy.WriteToServer(oleDbDataReader);
                                                        // Set only after WriteToServer has read the OLE DB
                                                        // reader to its end.
                                                        DSBulkCopyConfirm = 1;
                                                        // In debug mode, the loaded count is taken with
                                                        // DSCount on the output table name plus _Temp in the
                                                        // output schema. The count is stored in
                                                        // RefreshControl.DSBulkCopy_RowCount and logged.
                                                        if (DSLog.bDebug_on)
                                                        {
                                                            int renbelixRower = 0;
                                                            renbelixRower = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");
                                                            RefreshControl.DSBulkCopy_RowCount = renbelixRower;
                                                            Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", renbelixRower), "_", DSConstantArea.ETLExecutableName);
                                                        }

                                                    }
                                                    catch (InvalidOperationException ioe)
                                                    {
                                                        // Same rule as the CSV path: an inconsistent column
                                                        // count rebuilds the remapping and rethrows, here to
                                                        // the catch around the OLE DB branch. A consistent
                                                        // count merges 0312.
                                                        if (!ColumnConsistencyOn)
                                                        {
                                                            DSCMapping.Rebuild_Remapping(stmCurr);
                                                            throw;
                                                        }
                                                        LocalComandResult = string.Format("[DS ERROR MSECA: 0312.{2}] {0} - {1}{3}", Default.DSinfo_TableName, ioe.Message, DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip);
                                                        RefreshControl.MergeMessageResult(LocalComandResult, false, ioe.Message);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '")
                                                          || ex.Message.Contains("columnmapping"))
                                                        {
                                                            if (!BulkCopyColumnMappings)
                                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = BulkCopyColumnMappings = true;
                                                            else
                                                            {
                                                                BulkCopyColumnMappings = false;
                                                                LocalComandResult = string.Format("[DS ERROR MSECA: 0311.{2}] {0} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{1}",
                                                                        Default.DSinfo_TableName, DSConstantArea.gAppCstLineSkip, DSToolkitBase.LineNumber()) + ex.Message + DSConstantArea.gAppCstLineSkip;
                                                            }
                                                        }
                                                        else
                                                            LocalComandResult = string.Format("[DS ERROR MSECA: 0312.{2}] {0} - {1}{3}", Default.DSinfo_TableName, ex.Message, DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip);

                                                        RefreshControl.MergeMessageResult(LocalComandResult, false, ex.Message);
                                                        // A message containing 1753 also calls
                                                        // RefreshControl.SetAbortProcess after the error has
                                                        // been merged.
                                                        if (ex.Message.Contains("1753"))
                                                            RefreshControl.SetAbortProcess();
                                                    }
                                                    finally
                                                    {
                                                        try { bulkCopy.Close(); } catch { }
                                                        try
                                                        {
                                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                                        }
                                                        catch
                                                        {
                                                            DSBulkCopyConfirm = -1;
                                                        }
                                                        finally
                                                        {
                                                            if (Default.cancelToken.Token.IsCancellationRequested)
                                                                Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                                        }

                                                        // Logs the same structure dump as the CSV path,
                                                        // under the same conditions.
                                                        if (!BulkCopyColumnMappings && LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                                            if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                                                Default.DSUtilLog("[DS ERROR : 4304,MSECA] " + LocalComandResult + "\n" + stmCurr.Work_LoadTempStructure + "\n"
                                                                                    + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + RefreshControl.Data_Source_Statement
                                                                                    + "\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure
                                                                                    + ")\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW
                                                                                    + ") \n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                                                                    DSConstantArea.ETLExecutableName, 40, true, DSUL_Debug: DSLog.bDebug_on);
                                                    }

                                                    // Applies the same retry gate as the CSV path, with
                                                    // the same limit of one retry.
                                                    if (DSBulkCopyConfirm != 1 && RETRYBulkCopyColumnMappingsCont <= 1)
                                                    {
                                                        if (!BulkCopyColumnMappings)
                                                            BulkCopyColumnMappings = true;

                                                        Default.DSUtilLog("Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName);
                                                        SetRetry(stmCurr, DSBulkCopyConfirm, ref RETRYBulkCopyColumnMappingsCont, ref BulkCopyColumnMappings);

                                                        if (RETRYBulkCopyColumnMappingsCont <= 1)
                                                            continue;
                                                        else
                                                            DSBulkCopyConfirm = -1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Handles errors escaping the OLE DB branch, including a rethrown
                            // InvalidOperationException. For a source other than type 4, when
                            // DSConstantArea.CommandBehavior is on, that static flag is switched
                            // off for later calls and DSBulkCopyConfirm is left unchanged.
                            // Otherwise 0333 is reported, with a flat file hint for type 4, and
                            // the load is marked -1.
                            if (DSConstantArea.CommandBehavior && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != 4)
                            {
                                DSConstantArea.CommandBehavior = false;
                                Default.DSUtilLog(" Command Behavior  Off" + RefreshControl.Data_Source_Statement.ToString(), Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 39, false, DSUL_Debug: DSLog.bDebug_on);
                            }
                            else
                            {
                                LocalComandResult = string.Format("[DS ERROR MSECA: 0333.{1}] {0} \nIt was not possible to open this file, according to the message: \n{2}", Default.DSinfo_TableName, DSToolkitBase.LineNumber(), ex.Message);

                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 4)
                                {
                                    LocalComandResult += "\nTry again later or change the loading module to Flat File!";
                                }
                                RefreshControl.MergeMessageResult(LocalComandResult, true, ex.Message);
                                DSBulkCopyConfirm = -1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Last-resort handler for anything else in the pass, including a rethrow from
                    // the CSV copy. It reports the error without changing DSBulkCopyConfirm.
                    LocalComandResult = "[DS ERROR : 0311.8673] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip;
                    RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                }
                finally
                {
                    // Runs after every pass, including one ended by continue or break, so
                    // cancellation is checked again each time.
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch
                    {
                        DSBulkCopyConfirm = -1;
                    }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                    }

                    // When an error text exists but no outcome has been set, the statement's
                    // temporary, warehouse and transformation structures are logged with it.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                        Default.DSUtilLog("[DS ERROR : 4304,MSECA] " + LocalComandResult + "\n" + stmCurr.Work_LoadTempStructure + "\n"
                                          + stmCurr.Work_LoadFinalStructureinDW, "Statement : " + RefreshControl.Data_Source_Statement
                                          + "\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure
                                          + ")\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW
                                          + ") \n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ",
                                          DSConstantArea.ETLExecutableName, 40, true, DSUL_Debug: DSLog.bDebug_on);
                }
                // A pass ends the loop here; only the continue statements in the retry gates start
                // another pass.
                break;
            } while (true);
        }

        /// <summary>
        /// Prepares a retry by raising the counter. When the copy did not succeed, it also turns
        /// mappings back on and clears the statement's column list. The counter is passed by
        /// reference, so the caller's gate sees the new value immediately.
        /// </summary>
        private static void SetRetry(DSStatement stmCurr, int DSBulkCopyConfirm, ref int RETRYBulkCopyColumnMappingsCont, ref bool BulkCopyColumnMappings)
        {
            RETRYBulkCopyColumnMappingsCont = (RETRYBulkCopyColumnMappingsCont + 1);
            if (DSBulkCopyConfirm != 1 && RETRYBulkCopyColumnMappingsCont > 0)
            {
                if (!BulkCopyColumnMappings)
                    BulkCopyColumnMappings = true;

                // Emptying the list makes the Count == 0 check at the top of ExecuteBulkCopy true
                // again, so DSCMapping.MappingNativeTable rebuilds the columns on the next pass.
                stmCurr.vStamentColumnsList.Clear();
                Default.DSUtilLog($"Set Active nominal column mapping #{RETRYBulkCopyColumnMappingsCont}", "_", DSConstantArea.ETLExecutableName);
            }
        }

        /// <summary>
        /// Wraps RefreshControl.Data_Source_Statement as a subquery named DSRESULT, filtered on
        /// DSConstantArea.DeltaColumnCntrl being at least
        /// RefreshControl.Delta_Conditional_Source_Value and ordered by that column. The literal's
        /// form follows the upper-cased Delta_DataType_Source: # delimiters for date types, none
        /// for numeric types, and single quotes otherwise or when the type is null.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            string renbelixDeltaDataSource = RefreshControl.Delta_DataType_Source?.ToUpper();
            if (renbelixDeltaDataSource != null)
            {
                // DATE is tested first, so DATETIME and SMALLDATETIME use the date form. An empty
                // value is replaced by the code's default date literal.
                if (renbelixDeltaDataSource.Contains("DATE"))
                {
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                        RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";

                    RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                            " WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= #" + RefreshControl.Delta_Conditional_Source_Value + "# ORDER by " + DSConstantArea.DeltaColumnCntrl;
                    // A value whose time part is T00:00:00 loses that part before the closing #. A
                    // value with any other time part keeps it, and the next line turns its T into
                    // a space; that replacement applies to every occurrence of the value in the
                    // statement.
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Replace("T00:00:00#", "#");
                    RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Replace(RefreshControl.Delta_Conditional_Source_Value, RefreshControl.Delta_Conditional_Source_Value.Replace("T", " "));
                    return;
                }
                else if (renbelixDeltaDataSource.Contains("BIT") || renbelixDeltaDataSource.Contains("FLOAT") || renbelixDeltaDataSource.Contains("MONEY") || renbelixDeltaDataSource.Contains("DECIMAL") || renbelixDeltaDataSource.Contains("INT") || renbelixDeltaDataSource.Contains("DOUBLE"))
                {
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                        RefreshControl.Delta_Conditional_Source_Value = "0";

                    RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                            " WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= " + RefreshControl.Delta_Conditional_Source_Value + " ORDER by " + DSConstantArea.DeltaColumnCntrl;
                    return;
                }
            }
            // Fallback for a null type or any other type name. The value is quoted with single
            // quotes, and an empty or null value gives >= ''.
            RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                " WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= '" + RefreshControl.Delta_Conditional_Source_Value + "' ORDER by " + DSConstantArea.DeltaColumnCntrl;
        }
        /// <summary>
        /// Fills bulkCopyColumnList with one source-to-destination mapping, both names bracketed by
        /// DSToolkitBase.DSBracket, for each column whose Ctrl_Exist is set. It returns whether the
        /// statement had any columns at all. A true result can still leave no entries when no
        /// column has Ctrl_Exist, and callers then add no mappings.
        /// </summary>
        public static bool DSColumnMapping(DSStatement stmCurr, ref List<SqlBulkCopyColumnMapping> bulkCopyColumnList)
        {
            if (stmCurr.vStamentColumnsList.Count > 0)
            {
                Default.DSUtilLog("Active nominal column mapping", "_", DSConstantArea.ETLExecutableName);

                foreach (DSStatementColumns TMetaData in stmCurr.vStamentColumnsList)
                {
                    // Columns without Ctrl_Exist get no mapping. Once any mapping is added,
                    // SqlBulkCopy copies only the mapped source columns.
                    if (TMetaData.Ctrl_Exist)
                    {
                        string sourceColumn = DSToolkitBase.DSBracket(TMetaData.SourceColumnName);
                        string destinationColumn = DSToolkitBase.DSBracket(TMetaData.TargetColumnName);
                        SqlBulkCopyColumnMapping scopeColumn = new SqlBulkCopyColumnMapping(sourceColumn, destinationColumn);
                        bulkCopyColumnList.Add(scopeColumn);
                    }
                }
                return true;
            }
            return false;
        }
    }
}
