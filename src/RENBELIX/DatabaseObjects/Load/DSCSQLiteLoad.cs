/*
 * Reads the column schema of a SQLite query, turns each column into a model field with a SQL
 * Server type, and copies the query's rows into a SQL Server output table. On the mapping path,
 * NCreateMappingColumns calls GetTableFromStatementSQLite, which uses GetDataTableFromStatement to
 * get the schema and SetTypeToDW to convert each declared type before handing the fields to
 * RENBELIXMapping. On the load path, MountControls can wrap
 * LoadControl.RefreshControl.Data_Source_Statement in a delta filter, and ExecuteBulkCopy reads
 * that same statement. ExecuteBulkCopy shapes a DataTable from the output table, fills it through
 * FillTargetTableSQLiteData and writes it with SqlBulkCopy, retrying once with explicit column
 * mappings after collation or mapping errors. Failures are reported through MergeMessageResult,
 * the log and the shared Default.bDSMappedTable flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace EvveRo.RENBELIX.DatabaseObjects.Load
{
    /// <summary>
    /// Static helpers only; all state they share lives in Default, LoadControl.RefreshControl and
    /// the statement objects passed by ref.
    /// </summary>
    class DSCSQLiteLoad
    {
        public delegate void DoException(string message);
        public delegate void DoPreview();
        /// <summary>
        /// Maps every field of the statement's table into stmCurr through RENBELIXMapping. Any
        /// failure is reported as an error and ends the mapping.
        /// </summary>
        public static void NCreateMappingColumns(ref Model.DSStatement stmCurr)
        {
            string sMgpSourceColumn = string.Empty;
            string sMpgColumnType;
            string sMpgColumn_Scle;
            string sMpgColumn_Lgth;
            string sMpgColumn_Prcs;

            string sMpgColumnTempType = string.Empty;
            int index = 0;

            try
            {
                // The returned table holds the statement's own column list plus any schema columns
                // not already in it, each already converted by SetTypeToDW.
                Model.DsTable dsTable = GetTableFromStatementSQLite(stmCurr);
                // Start and the IfDiffersThenClose call after the loop bracket the per-field
                // mapping; an exception inside the loop skips the closing call.
                RENBELIXMapping.DisplayInfoStructure(RENBELIXMapping.ModeInfoStructure.Start);
                foreach (var dsfield in dsTable.fields)
                {
                    sMgpSourceColumn = dsfield.name;
                    sMpgColumnTempType = dsfield.sourceType;
                    sMpgColumn_Prcs = dsfield.precision;
                    sMpgColumn_Scle = dsfield.scale;
                    var sMgpNullable = dsfield.isNull;
                    sMpgColumnType = dsfield.type;
                    sMpgColumn_Lgth = dsfield.size;
                    var isPk = dsfield.isPk;
                    var PkOrder = dsfield.PkOrder;
                    // isDefault is true when SetTypeToDW did not recognise the declared type and
                    // fell back to varchar(255); the column is still mapped, and only a warning is
                    // merged (passing false, unlike the catch below, which passes true).
                    if (dsfield.isDefault)
                    {
                        LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS Warning : 01056,05,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).", DSToolkitBase.LineNumber(), sMgpSourceColumn, Default.DSinfo_TableName, sMpgColumnTempType), false);
                    }
                    // Positions are 1-based: the first field is mapped with index 1, the second
                    // with 2.
                    index += 1;               
                    // The three strings are normalised in place, because they are parsed as
                    // integers on the next lines.
                    RENBELIXMapping.NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Prcs, ref sMpgColumn_Lgth);
                    RENBELIXMapping.NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Prcs, ref sMpgColumn_Lgth);
                    // int.Parse throws on any length, precision or scale that is still not a plain
                    // integer; the catch below then ends the loop, so none of the later fields are
                    // mapped.
                    RENBELIXMapping.MappingColumns(ref stmCurr, index, sMgpSourceColumn, sMpgColumnTempType, sMpgColumnType, int.Parse(sMpgColumn_Lgth), int.Parse(sMpgColumn_Prcs), int.Parse(sMpgColumn_Scle), isPk, PkOrder);
                }
                RENBELIXMapping.DisplayInfoStructure(RENBELIXMapping.ModeInfoStructure.IfDiffersThenClose);
            }
            catch (Exception ex)
            {
                // Reported as an error (true) and includes the working statement text so the
                // failing column set can be traced.
                LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01052.{0},SQLite] The connection failed during the table mapping :{1}.\r\nInvalid syntax or components.\r\n'{2}'\r\n{3}", DSToolkitBase.LineNumber(), Default.DSinfo_TableName, stmCurr.Work_StatementTemp, ex.Message), true);
            }
        }

        /// <summary>
        /// Builds a DsTable by merging the statement's declared columns with the schema that SQLite
        /// reports for the statement's result.
        /// </summary>
        public static Model.DsTable GetTableFromStatementSQLite(Model.DSStatement stmCurr)
        {
            Model.DsTable dsTable = null;
            System.Data.DataTable columnDetails = new System.Data.DataTable();

            // SQL Server style [name] quoting is turned into backtick quoting, which SQLite
            // accepts, before the statement is run for its schema.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.Replace("[", "`").Replace("]", "`")
                                      , ref columnDetails
                                      , stmCurr.vStatement_DataSource_Key);
            // If the schema query failed, columnDetails stays empty and this table is returned
            // with only the statement's own columns.
            dsTable = stmCurr.ConvertStmColListinTable();

            string dataTypeName = "";
            string colName = string.Empty;
            string NumericPrecision = "0";
            string NumericScale = "0";

            foreach (System.Data.DataRow row in columnDetails.Rows)
            {
                colName = row["ColumnName"].ToString().Trim();
                // Schema columns that already exist in the table, compared case-insensitively
                // after DSBracket on both sides, are skipped so the declared fields are kept.
                if (dsTable.fields.FirstOrDefault(f => DSToolkitBase.DSBracket(f.name.ToLower()) == DSToolkitBase.DSBracket(row["ColumnName"].ToString().ToLower())) != null)  continue;

                // dataTypeName holds the size text used for the type, not a type name; it starts
                // as ColumnSize and is refined below.
                dataTypeName = row["ColumnSize"].ToString();
                try
                {
                    // An empty precision or scale (DBNull converts to an empty string) becomes
                    // "0", so the comparisons below always see a numeric text.
                    NumericPrecision = !string.IsNullOrEmpty(row["NumericPrecision"].ToString()) ? row["NumericPrecision"].ToString() : "0";
                    NumericScale = !string.IsNullOrEmpty(row["NumericScale"].ToString()) ? row["NumericScale"].ToString() : "0";

                    // The size text is chosen from precision and scale: 0 and 0 gives ColumnSize,
                    // for example "255"; precision 10 and scale 0 gives "10"; precision 10 and
                    // scale 2 gives "10,2".
                    if (NumericScale == "0" && NumericPrecision == "0")
                    {
                        dataTypeName = !string.IsNullOrEmpty(row["ColumnSize"].ToString()) ? row["ColumnSize"].ToString() : "0";
                    }
                    else if (!string.IsNullOrEmpty(NumericPrecision) && NumericScale == "0")
                    {
                        dataTypeName = NumericPrecision;
                    }
                    else if (!string.IsNullOrEmpty(NumericScale) && !string.IsNullOrEmpty(NumericPrecision) && int.Parse(NumericScale) > 0 && int.Parse(NumericPrecision) > 0)
                    {
                        dataTypeName = NumericPrecision != null ? NumericPrecision + "," + NumericScale : !string.IsNullOrEmpty(row["ColumnSize"].ToString()) ? row["ColumnSize"].ToString() : "0";
                    }

                    // The declared SQLite type, lowercased, such as "integer" or "numeric(10,2)";
                    // SetTypeToDW parses any size inside its parentheses.
                    var sMpgColumnTempReference = row["DataTypeName"].ToString().Trim().ToLower();

                    // Initialiser members run in order, so type is computed first and precision
                    // and scale below receive the values SetTypeToDW wrote through its ref
                    // arguments.
                    var dsfield = new Model.DsField
                    {
                        name = Default.DSValidColumn(colName),
                        type = SetTypeToDW(ref dataTypeName, ref NumericPrecision, ref NumericScale, out bool isDefault, sMpgColumnTempReference),
                        isDefault = isDefault,
                        precision = NumericPrecision,
                        scale = NumericScale,
                        isNull = row["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                        isPk = row["IsKey"].ToString().ToUpper().Equals("TRUE"),
                    };
                    // A mapped type with parentheses takes the size text, which SetTypeToDW may
                    // have set to "-1" for a max type; otherwise the schema's ColumnSize is used,
                    // or "0" if it is empty.
                    dsfield.size = dsfield.type.Contains('(') 
                                    ? dataTypeName 
                                    : !string.IsNullOrEmpty(row["ColumnSize"].ToString()) ? row["ColumnSize"].ToString() : "0";
                    // The size is appended to the source type only when there is one, the declared
                    // type has no parentheses yet and GetTypeWithoutSize returns false; for
                    // example "text" with size "255" becomes "text(255)".
                    dsfield.sourceType = sMpgColumnTempReference + ((dataTypeName != "" && !sMpgColumnTempReference.Contains("(")  && !RENBELIXMapping.GetTypeWithoutSize(sMpgColumnTempReference) )? "(" + dataTypeName + ")" : "");

                    // A key column whose name, after DSLowerUnBracket, matches a field already
                    // present replaces that field in place so the key flags are kept; any other
                    // column is appended.
                    if (dsfield.isPk && dsTable.fields.Exists(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(dsfield.name))))
                    {
                        dsTable.fields[dsTable.fields.FindIndex(f => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(dsfield.name)))] = dsfield;
                    }
                    else
                    {
                        dsTable.fields.Add(dsfield);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one schema row is only logged; that column is left out and the
                    // loop goes on with the next row.
                    Default.DSUtilLog("[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - "
                                            + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip
                                            + stmCurr.vStatement_SQLStatement + DSConstantArea.gAppCstLineSkip, "", Default.gAppCnstETLProdNam, 40, true, ds.tools.lib.DSLog.bDebug_on);
                }
            }
            return dsTable;
        }

        /// <summary>
        /// Runs the statement against the SQLite source chosen by DataSource_Key, only to read its
        /// result schema, and replaces dt with that schema table.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref System.Data.DataTable dt, int DataSource_Key)
        {
            string stmtResult = string.Empty;
            try
            {
                using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(RENBELIXMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        stmtResult += "[DS ERROR : 0306." + DSToolkitBase.LineNumber() + ",SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip;
                        LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR: SQLite 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}", DSToolkitBase.LineNumber(),
                                                                             Default.DSinfo_TableName, Default.dicDataSource[DataSource_Key].vDataSource_Name, DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, ex.Message), true);
                        // On an open failure dt is left as the caller passed it, and the false
                        // flag tells later steps that the table was not mapped.
                        Default.bDSMappedTable = false;
                        return;
                    }

                    // CommandTimeout 0 removes the time limit on the command.
                    System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(statemnt, con)
                    {
                        CommandTimeout = 0
                    };
                    Default.DSUtilLog(statemnt.ToString(), "_", Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on);

                    // KeyInfo asks the provider for key details, so the schema table's IsKey
                    // column can be filled; no data rows are read.
                    using (System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader(System.Data.CommandBehavior.KeyInfo))
                    {
                        // dt is reassigned, which is why it is passed by ref: the caller's empty
                        // table is replaced by one row per result column with ColumnName,
                        // ColumnSize, NumericPrecision, NumericScale, DataTypeName, AllowDBNull
                        // and IsKey.
                        dt = reader.GetSchemaTable(); //build schema table
                        reader.Dispose();
                    }
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged, merged as an error and recorded in bDSMappedTable;
                // nothing is rethrown, so the caller carries on with whatever dt holds.
                stmtResult = "[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + statemnt + DSConstantArea.gAppCstLineSkip;
                Default.DSUtilLog(stmtResult, "", Default.gAppCnstETLProdNam, 40, true, false);
                LoadControl.RefreshControl.MergeMessageResult(stmtResult, true);
                Default.bDSMappedTable = false;
            }
        }

        /// <summary>
        /// Fills dt with the rows of the SQLite statement; ExecuteBulkCopy passes in a table whose
        /// columns already carry the warehouse names and types.
        /// </summary>
        public static void FillTargetTableSQLiteData(string statemnt, ref System.Data.DataTable dt, int DataSource_Key)
        {
            string stmtResult = string.Empty;
            try
            {
                using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(RENBELIXMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        // An open failure is only merged as a message (false) and the method goes
                        // on to the fill.
                        LoadControl.RefreshControl.MergeMessageResult("[DS ERROR : 0306." + DSToolkitBase.LineNumber() + ",SQLite] " + Default.DSinfo_TableName + " - " + ex.Message, false);
                    }

                    System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(statemnt, con)
                    {
                        CommandTimeout = 0
                    };
                    Default.DSUtilLog(statemnt.ToString(), "_", Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on);

                    System.Data.SQLite.SQLiteDataAdapter adapter = new System.Data.SQLite.SQLiteDataAdapter(command);
                    // The FillError handler lets the fill skip rows whose values cannot be stored
                    // in dt's columns instead of stopping the whole load.
                    adapter.FillError += new FillErrorEventHandler(DataAdapter_FillError);
                    // False makes the adapter return standard .NET types, which can be stored in
                    // the warehouse-typed columns of dt.
                    adapter.ReturnProviderSpecificTypes = false;
                    // The adapter matches result columns to dt's existing columns by name, so the
                    // SQLite rows land in the typed columns prepared by the caller.
                    adapter.Fill(dt);
                    adapter.Dispose();

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                stmtResult = "[DS ERROR ERL 137 - SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + statemnt + DSConstantArea.gAppCstLineSkip;
                Default.DSUtilLog(stmtResult, "", Default.gAppCnstETLProdNam, 40, true, false);
                // The exception is logged here and rethrown, so ExecuteBulkCopy's outer catch
                // classifies it and reports it.
                throw;
            }
        }

        /// <summary>
        /// Copies the SQLite rows of Data_Source_Statement into the output table; DSBulkCopyConfirm
        /// ends as 1 on success and -1 on cancellation or a failed warehouse connection.
        /// </summary>
        public static void ExecuteBulkCopy(
                           ref Model.DSStatement stmCurr
                           , string LocalComandResult
                           , ref int DSBulkCopyConfirm
                           , string Load_Definition_ColumnCID
                           , string Load_Name_ColumnCID
                           , string Load_Content_ColumnCID
                            )
        {
            // The per-source setting decides whether explicit column mappings are used; it can be
            // switched on at run time below and is written back to the data source.
            bool cntrlBulkCopyColumnMappings = Convert.ToBoolean(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings);

            // On a 32-bit platform the method returns before any copy is attempted, leaving
            // DSBulkCopyConfirm as it was.
            if (DSConstantArea.EnvrmPltfmBits == DSConstantArea.pltfmBits.x32bits)
            {
                LocalComandResult = "[DS ERROR : 10477] " + Default.DSinfo_TableName + " - The connection unavailable for 32-bit platform. " + DSConstantArea.gAppCstLineSkip;
                return;
            }

            // The loop repeats only through the continue after a failed copy with mappings on;
            // every other path returns.
            while (true)
            {
                try
                {
                    // With mappings on and no column list on the statement, the mapping table is
                    // rebuilt first; any failure here is swallowed and the copy is still tried.
                    if (cntrlBulkCopyColumnMappings && stmCurr.vStamentColumnsList.Count == 0) 
                    {
                        Default.DSUtilLog("Build column mapping", "_", Default.gAppCnstETLProdNam, 60, false, ds.tools.lib.DSLog.bDebug_on);

                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true; //all columns will be removed, if its necessary after, mapping table will create it again.
                        RENBELIXMapping.NMappingTable(ref stmCurr, true);                    
                    }
                }
                catch { }

                try
                {
                    // Connection to the SQL Server warehouse; the SQLite side is opened separately
                    // inside FillTargetTableSQLiteData.
                    using (Microsoft.Data.SqlClient.SqlConnection LoadDbConn2Multi = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                    {
                        DataTable dt = new DataTable();

                        try
                        {
                            LoadDbConn2Multi.Open();

                            // After the warehouse connection opens, the statement's data source is
                            // marked Connected if it was not already.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                        }
                        catch (Exception ex)
                        {
                            // A failed open sets DSBulkCopyConfirm to -1, which skips the copy
                            // below; the method then returns normally.
                            LocalComandResult += "[DS ERROR : 0307.7407,SQLite] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;
                            LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false);
                            DSBulkCopyConfirm = -1;
                        }

                        try
                        {
                            // A cancellation request turns into -1 here so no copy starts.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception)
                        {
                            DSBulkCopyConfirm = -1;
                        }

                        // The copy runs only while DSBulkCopyConfirm is still 0, so a caller value
                        // other than 0 or an earlier -1 skips it.
                        if (DSBulkCopyConfirm == 0)
                        {
                            Default.DSUtilLog("Command -> " + LoadControl.RefreshControl.Data_Source_Statement.ToString(), "_", Default.gAppCnstETLProdNam, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, ds.tools.lib.DSLog.bDebug_on);

                            // Filling from the output table gives dt the warehouse column names
                            // and types; any rows the table already holds are cleared, so they are
                            // not copied in again. The SQLite rows are then appended into those
                            // typed columns.
                            string localStatement = "SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + LoadControl.RefreshControl.Output_TableName;
                            var dataAdapter = new Microsoft.Data.SqlClient.SqlDataAdapter(new Microsoft.Data.SqlClient.SqlCommand(localStatement, LoadDbConn2Multi) { CommandTimeout = 0 });
                            dataAdapter.Fill(dt);
                            dt.Clear();

                            //Data_Source_Statement is formatted to SQLite
                            FillTargetTableSQLiteData(LoadControl.RefreshControl.Data_Source_Statement.Replace("[", "`").Replace("]", "`")
                                                    , ref dt
                                                    , stmCurr.vStatement_DataSource_Key);

                            // BulkCopyTimeout 0 removes the time limit; rows are sent in batches
                            // of BulkCopyLinesBatchSize.
                            using (Microsoft.Data.SqlClient.SqlBulkCopy Bulk = new Microsoft.Data.SqlClient.SqlBulkCopy(LoadDbConn2Multi))
                            {
                                Bulk.DestinationTableName = LoadControl.RefreshControl.Output_TableName; //SQLServer table
                                Bulk.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                Bulk.BulkCopyTimeout = 0;

                                try
                                {
                                    // With mappings on, the list from DSColumnMapping is used when
                                    // it succeeds; otherwise each dt column is mapped to the
                                    // destination column of the same name. With mappings off,
                                    // SqlBulkCopy matches columns by position.
                                    if (cntrlBulkCopyColumnMappings)
                                    {
                                        System.Collections.Generic.List<Microsoft.Data.SqlClient.SqlBulkCopyColumnMapping> clientColumnList = new System.Collections.Generic.List<Microsoft.Data.SqlClient.SqlBulkCopyColumnMapping>();
                                        if (LoadControl.RefreshControl.DSColumnMapping(stmCurr, ref clientColumnList, localStatement, Load_Content_ColumnCID))
                                        {
                                            foreach (var sqlBulkCopyColumnMapping in clientColumnList)
                                                Bulk.ColumnMappings.Add(sqlBulkCopyColumnMapping);
                                        }
                                        else
                                            foreach (System.Data.DataColumn col in dt.Columns)
                                                Bulk.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                                    }

                                    Bulk.WriteToServer(dt);
                                    DSBulkCopyConfirm = 1;
                                    // The row count is only worked out when debug logging is on;
                                    // if reading dt fails, the count is taken from the temporary
                                    // table and stored in DSBulkCopy_RowCount.
                                    if (ds.tools.lib.DSLog.bDebug_on)
                                    {
                                        int dtCount = 0;
                                        try
                                        {
                                            dtCount = dt.Rows.Count;
                                        }
                                        catch
                                        {
                                            dtCount = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");
                                            LoadControl.RefreshControl.DSBulkCopy_RowCount = dtCount;
                                        }

                                        Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded", dtCount), "_", Default.gAppCnstETLProdNam, 60, false, ds.tools.lib.DSLog.bDebug_on);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Messages containing "o id '", "the locale id '" or
                                    // "columnmapping" are treated as collation or mapping errors.
                                    // Trace: mappings off, such an error turns them on and stores
                                    // the setting, and the check after finally retries. If the
                                    // retry fails the same way, mappings go off, the collation
                                    // message is set and no further retry happens.
                                    if (ex.Message.ToLower().Contains("o id '") || ex.Message.ToLower().Contains("the locale id '") || ex.Message.ToLower().Contains("columnmapping"))
                                    {
                                        if (cntrlBulkCopyColumnMappings == false)
                                        {
                                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = cntrlBulkCopyColumnMappings = true;
                                        }
                                        else
                                        {
                                            cntrlBulkCopyColumnMappings = false;
                                            LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{1}] {0} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{2}", Default.DSinfo_TableName, DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip) + ex.Message + DSConstantArea.gAppCstLineSkip;
                                        }
                                    }
                                    else
                                    {
                                        // Any other error turns mappings off, so the check after
                                        // finally does not retry.
                                        cntrlBulkCopyColumnMappings = false;
                                        LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{1}] {0} - {2}{3}", Default.DSinfo_TableName, DSToolkitBase.LineNumber(), ex.Message, DSConstantArea.gAppCstLineSkip);
                                    }

                                    LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false);
                                }
                                finally
                                {
                                    // Each cleanup step is wrapped on its own, so a failing
                                    // dispose or close cannot hide the copy's result.
                                    try
                                    {
                                        dataAdapter.Dispose();
                                    }
                                    catch { }

                                    try
                                    {
                                        Bulk.Close();
                                    }
                                    catch { }

                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception)
                                    {
                                        DSBulkCopyConfirm = -1;
                                    }

                                    // Detailed structures are logged only when no retry is coming,
                                    // a message exists and the copy neither succeeded nor was
                                    // cancelled.
                                    if (cntrlBulkCopyColumnMappings == false)
                                    {
                                        if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                            Default.DSUtilLog("[DS ERROR : 4304,SQLite]  " + LocalComandResult + "\r\n\t\t\t\t\t\t\t\t\t\t" + stmCurr.Work_LoadTempStructure + "\r\n\t\t\t\t\t\t\t\t\t\t" + stmCurr.Work_LoadFinalStructureinDW
                                                            , "Statement : " + LoadControl.RefreshControl.Data_Source_Statement + "\r\n\t\t\t\t\t\t\t\t\t\tSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") "
                                                            , Default.gAppCnstETLProdNam, 40, true, ds.tools.lib.DSLog.bDebug_on);
                                    }
                                }

                                // A failed copy with mappings now on starts the loop again; the
                                // outer finally below still runs before the next pass.
                                if (DSBulkCopyConfirm != 1 && cntrlBulkCopyColumnMappings == true)
                                {
                                    Default.DSUtilLog("Set Active nominal column mapping", "_", Default.gAppCnstETLProdNam, 60, false, ds.tools.lib.DSLog.bDebug_on);
                                    continue; //new attempt
                                }
                            }
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Same classification as the inner catch, but this path always returns, so
                    // switching mappings on here only affects later calls through the stored data
                    // source setting.
                    if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping"))
                    {
                        if (cntrlBulkCopyColumnMappings == false)
                        {
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = cntrlBulkCopyColumnMappings = true;
                        }
                        else
                        {
                            cntrlBulkCopyColumnMappings = false;
                            LocalComandResult = "[DS ERROR SQLite: 0311.7426] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" + ex.Message + DSConstantArea.gAppCstLineSkip;
                        }
                    }
                    else
                    {
                        LocalComandResult = string.Format("[DS ERROR SQLite: 0311.{1}] {0} - {2}", Default.DSinfo_TableName, DSToolkitBase.LineNumber(), ex.Message) + DSConstantArea.gAppCstLineSkip;
                    }

                    LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false);
                    return;
                }
                finally
                {
                    // This finally also runs when continue leaves the try, so cancellation is
                    // checked and the message logged before each retry as well as at the end.
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception)
                    {
                        DSBulkCopyConfirm = -1;
                    }

                    if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                        Default.DSUtilLog("[DS ERROR : 4306,SQLite]  " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + LocalComandResult + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW
                                        , "Statement : " + LoadControl.RefreshControl.Data_Source_Statement + DSConstantArea.gAppCstLineSkip + "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" + DSConstantArea.gAppCstLineSkip + "               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") " + DSConstantArea.gAppCstLineSkip + "               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") "
                                        , Default.gAppCnstETLProdNam, 40, true, ds.tools.lib.DSLog.bDebug_on);
                }
            }
        }

        /// <summary>
        /// Wraps Data_Source_Statement in a subquery that keeps rows whose DeltaColumnCntrl is at
        /// least the last delta value, ordered by that column; each call adds one more wrapping
        /// layer.
        /// </summary>
        public static void MountControls(ref Model.DSStatement stmCurr)
        {
            switch (LoadControl.RefreshControl.Delta_DataType_Source.ToUpper())
            {
                // DATE is tested first, so any type containing it, including date-and-time names,
                // is compared as quoted text.
                case var dataType when dataType.Contains("DATE"):
                    if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                    {
                        LoadControl.RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";
                    }
                    // The T separator of an ISO 8601 timestamp becomes a space before the value is
                    // quoted.
                    LoadControl.RefreshControl.Delta_Conditional_Source_Value = LoadControl.RefreshControl.Delta_Conditional_Source_Value.Replace("T", " ");
                    LoadControl.RefreshControl.Data_Source_Statement = "SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                                                                      " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + LoadControl.RefreshControl.Delta_Conditional_Source_Value.Replace("'", "''") + "'" +
                                                                      " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
                    break;
                // Types containing BIT, FLOAT, MONEY, DECIMAL or INT compare against the value
                // without quotes; an empty value becomes 0.
                case var dataType when dataType.Contains("BIT") || dataType.Contains("FLOAT") || dataType.Contains("MONEY") || dataType.Contains("DECIMAL") || dataType.Contains("INT"):
                    if (string.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value))
                    {
                        LoadControl.RefreshControl.Delta_Conditional_Source_Value = "0";
                    }
                    LoadControl.RefreshControl.Data_Source_Statement = "SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                                                                      " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= " + LoadControl.RefreshControl.Delta_Conditional_Source_Value +
                                                                      " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
                    break;
                default:
                    // Any other type compares as quoted text; a null value becomes an empty
                    // string, so the filter is >= ''.
                    LoadControl.RefreshControl.Data_Source_Statement = "SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + ") AS DSRESULT " +
                                                                      " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + (LoadControl.RefreshControl.Delta_Conditional_Source_Value ?? "").Replace("'", "''") + "'" +
                                                                      " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
                    break;
            }


        }

        /// <summary>
        /// Converts a lowercased SQLite declared type into a SQL Server type string, rewriting
        /// length, precision and scale through the ref arguments; isDefault reports an unrecognised
        /// type.
        /// </summary>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, 
                                        out bool isDefault, string sMpgColumnDWTempType = "")
        {   //https://www.sqlite.org/datatype3.html
            isDefault = false;

            // Sizes inside parentheses override the incoming ones: "varchar(50)" gives length "50"
            // and base "varchar"; "numeric (10,2)", which has a space before the parenthesis, is
            // split on spaces instead and gives "10,2".
            if (sMpgColumnDWTempType.Contains("("))
            {
                if (sMpgColumnDWTempType.Split('(')[0].Contains(" "))
                {
                    sMpgColumn_Lgth = sMpgColumnDWTempType.Split(' ')[1].Replace("(", "").Replace(")", "");
                    sMpgColumnDWTempType = sMpgColumnDWTempType.Split(' ')[0];
                }
                else
                {
                    sMpgColumn_Lgth = sMpgColumnDWTempType.Split('(')[1].Replace(")", "").Replace(" ", "");
                    sMpgColumnDWTempType = sMpgColumnDWTempType.Split('(')[0];
                }

                // A comma means precision and scale: "10,2" sets precision "10" and scale "2",
                // while the length text keeps "10,2".
                if (sMpgColumn_Lgth.Contains(","))
                {
                    sMpgColumn_Prcs = sMpgColumn_Lgth.Split(',')[0].Trim();
                    sMpgColumn_Scle = sMpgColumn_Lgth.Split(',')[1].Trim();
                }
            }

            string sMpgColumnType = string.Empty;

            // Only these exact base names are recognised; for example, a base of "varchar" falls
            // to the default branch.
            switch (sMpgColumnDWTempType.ToLower().Trim())
            {
                case @"text":
                    // Lengths over 255 become varchar(max) with length -1, so a size of 1000 gives
                    // varchar(max) and 100 gives varchar(100); a non-numeric length throws to the
                    // caller.
                    if (int.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        sMpgColumnType = "varchar(max)";
                    }
                    else
                        sMpgColumnType = @"varchar(" + sMpgColumn_Lgth + ")";
                    break;

                case @"datetime":
                    sMpgColumnType = @"datetime";
                    break;

                case @"blob":
                    sMpgColumnType = @"varbinary(max)";
                    sMpgColumn_Lgth = "-1";
                    break;

                case @"integer":
                    sMpgColumnType = @"int";
                    break;

                case @"numeric":
                    // A positive scale gives numeric(p,s), for example numeric(10,2); a scale of 0
                    // gives numeric(10).
                    if (System.Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sMpgColumnType = @"numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")";
                    else
                        sMpgColumnType = @"numeric(" + sMpgColumn_Prcs + ")";
                    break;

                case @"real":
                    sMpgColumnType = @"real";
                    break;

                default:
                    // Unknown types become varchar(255) with length 255 and precision 0, leaving
                    // the scale as it was, and are flagged through isDefault.
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    sMpgColumnType = "varchar(255)";
                    isDefault = true;
                    break;
            }
            return sMpgColumnType;
        }

        /// <summary>
        /// Reports the row error as a message and in the log, then sets Continue so the fill skips
        /// the bad row and keeps loading the rest.
        /// </summary>
        private static void DataAdapter_FillError(object sender, FillErrorEventArgs e)
        {
            LoadControl.RefreshControl.MergeMessageResult("[DS ERROR : SQLite 0495] " + e.Errors.Message, false);
            Default.DSUtilLog("[DS ERROR : SQLite 0495] Data error during Fill: " + e.Errors.Message, "", Default.gAppCnstETLProdNam, 40, true, false);
            e.Continue = true;
        }
    }
}
