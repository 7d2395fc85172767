/*
 * Reads the column layout of a PostgreSQL query, turns each column into a SQL Server
 * data-warehouse type, and bulk-copies the query's rows into a SQL Server output table. Mapping
 * goes from MappingNativeColumns to GetTableFromStatementPostgres, which reads a key-info schema
 * through GetDataTableFromStatement and calls SetTypeToDW for each column not yet known. Loading
 * goes through MountControls, which rewrites RefreshControl.Data_Source_Statement into a
 * delta-filtered query, and then ExecuteBulkCopy, which fills a DataTable through
 * FillTargetTablePotgresData and writes it with SqlBulkCopy. State is passed through static
 * members of Default and RefreshControl, so the delta filter only takes effect when MountControls
 * runs before ExecuteBulkCopy.
 */
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static EvveRo.RENBELIX.Model.DSStatement;
using static EvveRo.RENBELIX.Model.DSStatementColumns;
using Npgsql;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Stateless holder of static methods; everything they read or change lives in the DSStatement
    /// passed in or in the static Default, RefreshControl and DSCMapping members.
    /// </summary>
    public class RENBELIXPostgresLoad
    {
        /// <summary>
        /// Feeds every field of the table built from the statement's PostgreSQL schema into
        /// DSCMapping.MappingColumns, one column at a time, in the order
        /// GetTableFromStatementPostgres returned them.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            string sMpgColumn_Name = string.Empty, sMpgColumn_Type, sMpgColumn_Pcts, sMpgColumn_Scle;
            bool vMpgColumn_IsNull;
            bool vMpgColumn_isDefault; 
            int vMpgColumnOrder = 0;

            try
            {
                // Runs the statement against the source to get its schema, merged with the columns
                // already listed on stmCurr.
                DsTable RawTable = GetTableFromStatementPostgres(stmCurr);

                DSCMapping.DisplayInfoStructure(0);

                foreach (DsField rfld in RawTable.fields)
                {
                    sMpgColumn_Name = rfld.name;
                    string sMpgColumnSourceType = rfld.sourceType;
                    string sMpgColumn_Lgth = rfld.size;
                    sMpgColumn_Scle = rfld.scale;
                    vMpgColumn_IsNull = rfld.isNull;
                    vMpgColumn_isDefault = false;
                    sMpgColumn_Pcts = rfld.precision;
                    sMpgColumn_Type = rfld.type;
                    var vMpgColumn_PkOrder = rfld.PkOrder;
                    // isDefault is set only by the default branch of SetTypeToDW, so this warns
                    // about a source type that had no explicit mapping and fell back to
                    // varchar(max); the column is still mapped.
                    if (rfld.isDefault)
                        Default.DSUtilLog($"[DS Warning : 01056,Postgres,{DSToolkitBase.LineNumber()}] Failed during the table mapping column {sMpgColumn_Name} in table {Default.DSinfo_TableName}, unexpected format({sMpgColumnSourceType}).", "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);

                    // Length, precision and scale are normalised first because the next call
                    // parses all three with int.Parse.
                    DSCMapping.NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Pcts, ref sMpgColumn_Lgth);
                    // Any parse or mapping exception leaves the loop at once, so the columns
                    // before it stay mapped and the rest are skipped; the single catch below
                    // reports the failure together with the statement text.
                    DSCMapping.MappingColumns(ref stmCurr, vMpgColumnOrder, sMpgColumn_Name, sMpgColumnSourceType, sMpgColumn_Type, int.Parse(sMpgColumn_Lgth), int.Parse(sMpgColumn_Pcts), int.Parse(sMpgColumn_Scle), vMpgColumn_isDefault, vMpgColumn_PkOrder);
                    DSCMapping.DisplayInfoStructure(2);
                }
            }
            catch (Exception e)
            {
                // Errors are reported through RefreshControl rather than rethrown, so callers get
                // no exception from a failed mapping.
                RefreshControl.MergeMessageResult($"[DS ERROR : 01052.{DSToolkitBase.LineNumber()},POSTGRES] The query failed during table mapping. :{Default.DSinfo_TableName}.\r\nInvalid syntax or components: {e.Message}\r\n'{stmCurr.Work_StatementTemp}'", true);
            }
        }

        /// <summary>
        /// Builds a DsTable from the statement's columns plus any result column reported by the
        /// PostgreSQL schema read that is not yet in that list.
        /// </summary>
        public static DsTable GetTableFromStatementPostgres(DSStatement stmCurr)
        {
            DsTable oTable = null;
            
            DataTable dt = new DataTable();
            // The SQL is unbracketed before it goes to PostgreSQL. When the connection fails, dt
            // is left as the empty table created above, the loop below does nothing and only the
            // existing statement columns come back.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.DSUnBracket(), ref dt, stmCurr.vStatement_DataSource_Key);

            // The existing column list is the starting point; schema rows only add to it or
            // replace key columns.
            oTable = stmCurr.ConvertStmColListinTable();

            string columnSize = "";
            string vColumnName = string.Empty;
            string NumericPrecision = "0", NumericScale = "0";
            // Each row of a schema table describes one result column, with fields such as
            // ColumnName, ColumnSize, NumericPrecision, NumericScale, AllowDBNull and IsKey.
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                vColumnName = dr["ColumnName"].ToString().Trim();
                // Names are compared lowercased and bracketed, so a column already on the
                // statement in either case or bracket form is not added again.
                if (oTable.fields.FirstOrDefault(f => f.name.ToLower().DSBracket() == dr["ColumnName"].ToString().ToLower().DSBracket()) == null)
                {
                    columnSize = dr["ColumnSize"].ToString();
                    try
                    {
                        // Empty precision or scale (DBNull turns into an empty string) becomes
                        // "0", so the size rules below always compare numbers held as text.
                        NumericPrecision = !string.IsNullOrEmpty(dr["NumericPrecision"].ToString()) ? dr["NumericPrecision"].ToString() : "0";
                        NumericScale = !string.IsNullOrEmpty(dr["NumericScale"].ToString()) ? dr["NumericScale"].ToString() : "0";
                        // Size rules, checked in order: with no precision and no scale, ColumnSize
                        // is used (or "0"); with precision only, the precision is used; with both
                        // above zero, "p,s" is used. Other combinations keep the raw ColumnSize.
                        if (NumericScale == "0" && NumericPrecision == "0")
                        {
                            columnSize = !string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0";
                        }
                        else if (!string.IsNullOrEmpty(NumericPrecision) && NumericScale == "0")
                        {
                            columnSize = NumericPrecision;
                        }
                        else
                            if (!string.IsNullOrEmpty(NumericScale) && !string.IsNullOrEmpty(NumericPrecision) && int.Parse(NumericScale) > 0 && int.Parse(NumericPrecision) > 0)
                        {
                            // For example precision "10" and scale "2" give columnSize "10,2".
                            columnSize = NumericPrecision + "," + NumericScale;
                        }
                        // The numeric ProviderType is turned into the name of the matching
                        // NpgsqlDbType member, lowercased. When no member matches, Enum.GetName
                        // returns null, ToLower throws, and the catch below logs the column and
                        // skips it.
                        var vColumnSourceType = Enum.GetName(typeof(NpgsqlDbType), int.Parse(dr["ProviderType"].ToString().Trim())).ToLower().Replace("system.", "");
                        // SetTypeToDW receives size, precision and scale by ref and may rewrite
                        // them, for example to "-1" for varchar(max) or to 18 and 4 for an unsized
                        // numeric. Its isDefault output marks a type that had no explicit mapping.
                        DsField ds = new EvveRo.RENBELIX.Model.DsField()
                        {
                            name = Default.DSValidColumn(vColumnName),
                            type = SetTypeToDW(ref columnSize, ref NumericPrecision, ref NumericScale, out bool vMpgColumn_isDefault, vColumnSourceType),
                            isDefault = vMpgColumn_isDefault,
                            precision = NumericPrecision,
                            scale = NumericScale,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE"),
                        };

                        // A sized target type keeps the size SetTypeToDW may have rewritten; an
                        // unsized one, such as int or datetime, takes the raw ColumnSize.
                        ds.size = ds.type.Contains('(') ? columnSize : (!string.IsNullOrEmpty(dr["ColumnSize"].ToString()) ? dr["ColumnSize"].ToString() : "0");
                        // A "(size)" suffix is added to the source type unless the size is empty,
                        // the type already has parentheses, or DSCMapping.GetTypeWithoutSize says
                        // the type carries no size.
                        ds.sourceType = vColumnSourceType + ((columnSize != "" && !vColumnSourceType.Contains("(") && !DSCMapping.GetTypeWithoutSize(vColumnSourceType)) ? $"({columnSize})" : "");
                        // A "(-1)" suffix comes from a size SetTypeToDW set to -1 for a max type;
                        // in that case the warehouse type is stored as the source type instead.
                        if (ds.sourceType.Contains("(-1)"))
                            ds.sourceType = ds.type;
                        // A key column found by its lowercased, unbracketed name replaces the
                        // existing entry in place, which keeps the column order; other columns are
                        // appended at the end.
                        if (ds.isPk)
                        {
                            if (oTable.fields.Exists(f => f.name.DSLowerUnBracket().Equals(ds.name.DSLowerUnBracket())))
                                oTable.fields[oTable.fields.FindIndex(f => f.name.DSLowerUnBracket().Equals(ds.name.DSLowerUnBracket()))] = ds;
                            else
                                oTable.fields.Add(ds);
                        }
                        else
                            oTable.fields.Add(ds);
                    }
                    catch (Exception e)
                    {
                        // A failing column is logged and skipped, so the returned table can hold
                        // fewer columns than the query returns.
                        Default.DSUtilLog("[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + stmCurr.vStatement_SQLStatement + DSConstantArea.gAppCstLineSkip, "", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }
            }
            // The result is never null, because it starts from the statement's own column list.
            return oTable;
        }

        /// <summary>
        /// Fills dt with the schema table of the statement's result, not with data, using the
        /// connection string of the given data source key.
        /// </summary>
        public static void GetDataTableFromStatement(string statemnt, ref  DataTable dt, int DataSource_Key)
        {
            string ErrResult = string.Empty;
            try
            {
                // The connection is disposed when the using block ends, including on the early
                // return below.
                using (NpgsqlConnection cnt = new NpgsqlConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        cnt.Open();
                    }
                    catch (Exception e)
                    {
                        // An open failure reports the data source by name, marks the table as not
                        // mapped through Default.bDSMappedTable, and returns with dt unchanged.
                        ErrResult += $"[DS ERROR : 0306.{DSToolkitBase.LineNumber()},Postgres] {Default.DSinfo_TableName} - {e.Message}{DSConstantArea.gAppCstLineSkip}";
                        RefreshControl.MergeMessageResult($"[DS ERROR: Postgres 0303,{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName}: There was an error communicating with the data source ({Default.dicDataSource[DataSource_Key].vDataSource_Name}). Check your credentials and try again. If this error persists, contact your data base administrator.{DSConstantArea.gAppCstLineBreak}{DSConstantArea.gAppCstLineBreak}- {e.Message}", true);
                        Default.bDSMappedTable = false;
                        return;
                    }
                    // A CommandTimeout of 0 removes the time limit on the command.
                    var vSqlCommand = new NpgsqlCommand(statemnt, cnt) { CommandTimeout = 0 };

                    Default.DSUtilLog(statemnt.ToString(), "_", DSConstantArea.ETLExecutableName, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);
                    // KeyInfo asks the provider for key and base-column details, which fill the
                    // IsKey column read by GetTableFromStatementPostgres.
                    using (var reader = vSqlCommand.ExecuteReader(CommandBehavior.KeyInfo))
                    {
                        // The schema table replaces the caller's DataTable through the ref
                        // parameter.
                        dt = reader.GetSchemaTable();
                        reader.Dispose();
                        vSqlCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors after the connection opens are only logged, not rethrown, so the caller
                // goes on with whatever dt holds.
                ErrResult = "[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + statemnt + DSConstantArea.gAppCstLineSkip;
                Default.DSUtilLog(ErrResult, "", DSConstantArea.ETLExecutableName, 40, true, false);
            }
        }

        /// <summary>
        /// Runs the statement on PostgreSQL and appends its rows into the caller's DataTable;
        /// unlike GetDataTableFromStatement, it rethrows failures after logging them.
        /// </summary>
        public static void FillTargetTablePotgresData(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            string ErrResult = string.Empty;
            try
            {
                using (NpgsqlConnection cnt = new NpgsqlConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        cnt.Open();
                    }
                    catch (Exception e)
                    {
                        RefreshControl.MergeMessageResult($"[DS ERROR : 0306.{DSToolkitBase.LineNumber()},Postgres] {Default.DSinfo_TableName} - {e.Message}{DSConstantArea.gAppCstLineSkip}");
                    }
                    var vSqlCommand = new NpgsqlCommand(statemnt, cnt) { CommandTimeout = 0 }; ;
                    Default.DSUtilLog(statemnt.ToString(), "_", DSConstantArea.ETLExecutableName, 39, ds.tools.lib.DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);
                    // With ReturnProviderSpecificTypes off, the adapter fills standard CLR types,
                    // which SqlBulkCopy can write to SQL Server.
                    using (var vDataAdapter = new NpgsqlDataAdapter(vSqlCommand))
                    {
                        vDataAdapter.ReturnProviderSpecificTypes = false;
                        // Fill adds rows to the existing table and matches result columns to the
                        // table's columns by name, so columns the caller has already defined keep
                        // their types.
                        vDataAdapter.Fill(dt);
                        vDataAdapter.Dispose();
                        vSqlCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Default.DSUtilLog("[DS ERROR ERL 137 - Npgsql] " + Default.DSinfo_TableName + " - " + e.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + statemnt + DSConstantArea.gAppCstLineSkip, "", DSConstantArea.ETLExecutableName, 40, true, false);
                // The rethrow ends the load in ExecuteBulkCopy, whose outer catch reports it and
                // returns.
                throw;
            }
        }

        /// <summary>
        /// Loads the PostgreSQL result into RefreshControl.Output_TableName. DSBulkCopyConfirm has
        /// to arrive as 0 for a load to be tried; it leaves as 1 after a successful write, -1 after
        /// a warehouse connection failure or cancellation, and 0 when the write failed.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // The column-mapping flag starts from the data source's setting and may be switched on
            // or off in this call when collation errors occur.
            bool vBulkCopyColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;
            bool vErrorMapping = false;
            bool vMappingRetried = false;
            // Loading runs only on a platform reporting other than 32 bits; both exits of the try
            // below return, so only the 32-bit case reaches the last line.
            if (DSConstantArea.EnvrmPltfmBits != 32)
            {
                try
                {
                    // The loop runs one pass, plus at most one retry guarded by vMappingRetried.
                    while (true)
                    {
                        try
                        {
                            // With mappings on and no columns on the statement yet, a native remap
                            // is forced to build the column list; any failure here is ignored and
                            // the load goes ahead.
                            if (vBulkCopyColumnMappings)
                                if (stmCurr.vStamentColumnsList.Count == 0)
                                {
                                    Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                    stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                                    DSCMapping.MappingNativeTable(stmCurr, true);
                                }
                        }
                        catch { }


                        // A new warehouse connection and DataTable are made on each pass, so a
                        // retry starts with no rows left over from the failed attempt.
                        using (SqlConnection myDWConnection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            DataTable myDWDataSet = new DataTable();
                            try
                            {
                                myDWConnection.Open();
                                // After the warehouse connection opens, the data source entry is
                                // marked Connected when it was in any other state.
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }
                            catch (Exception e)
                            {
                                LocalComandResult += $"[DS ERROR : 0307.7407] {Default.DSinfo_TableName} - {e.Message}{DSConstantArea.gAppCstLineSkip}{DSConstantArea.gAppCstLineSkip}{MainConnector.DataWarehouse.Direct_Command}{DSConstantArea.gAppCstLineSkip}";
                                RefreshControl.MergeMessageResult(LocalComandResult);
                                // Setting -1 skips the load block below, so the pass falls through
                                // to break.
                                DSBulkCopyConfirm = -1;
                            }
                            // A cancellation raised before loading also turns the confirm value to
                            // -1, which skips the load.
                            try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                            catch (Exception)
                            {
                                DSBulkCopyConfirm = -1;
                            }
                            // Only a confirm value still at 0 tries the copy; a caller passing 1
                            // or -1 gets no load.
                            if (DSBulkCopyConfirm == 0)
                            {
                                Default.DSUtilLog($"Command -> {RefreshControl.Data_Source_Statement}", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                                // Reading the destination's insert columns first gives the
                                // DataTable the destination's column set and types before the
                                // PostgreSQL rows are added into it by name.
                                string vsqlCommand = $"SELECT {stmCurr.Work_LoadInsertColumns} FROM {RefreshControl.Output_TableName}";
                                SqlDataAdapter vDataAdapter = new SqlDataAdapter(new SqlCommand(vsqlCommand, myDWConnection) { CommandTimeout = 0 });
                                vDataAdapter.Fill(myDWDataSet);

                                // MountControls quotes the delta column as [name] in SQL Server
                                // style. Turning brackets into double quotes gives PostgreSQL
                                // identifier quoting before the statement is sent through Npgsql.
                                // Brackets inside string literals and comments stay as written.
                                FillTargetTablePotgresData(System.Text.RegularExpressions.Regex.Replace(RefreshControl.Data_Source_Statement, @"'(?:[^']|'')*'|--[^\r\n]*|/\*[\s\S]*?\*/|[\[\]]", m => m.Value.Length > 1 ? m.Value : "\"").Trim(), ref myDWDataSet, stmCurr.vStatement_DataSource_Key);

                                try
                                {
                                    // The test compares the DataTable's column count with the
                                    // statement's column count; a failing test counts as no
                                    // mapping error.
                                    vErrorMapping = DSCMapping.ColumnConsistencyTest(myDWDataSet.Columns.Count, stmCurr.vStamentColumnsList.Count());
                                }
                                catch (Exception)
                                {
                                    vErrorMapping = false;
                                }

                                // TableLock takes a bulk-update lock on the destination for the
                                // copy.
                                using (var myDWSqlBulkCopy = new SqlBulkCopy(myDWConnection, SqlBulkCopyOptions.TableLock, null))
                                {
                                    myDWSqlBulkCopy.DestinationTableName = RefreshControl.Output_TableName;
                                    // Rows are sent in batches of the configured size, with no
                                    // timeout and with streaming enabled.
                                    myDWSqlBulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                    myDWSqlBulkCopy.BulkCopyTimeout = 0;
                                    myDWSqlBulkCopy.EnableStreaming = true;
                                    try
                                    {
                                        // With mappings off, SqlBulkCopy matches columns by
                                        // ordinal position, so the DataTable's column order has to
                                        // line up with the destination.
                                        if (vBulkCopyColumnMappings)
                                        {
                                            List<SqlBulkCopyColumnMapping> stmCopyColumnMapping = new List<SqlBulkCopyColumnMapping>();

                                            // DSColumnMapping's list is used when it returns true;
                                            // when it returns false, every DataTable column is
                                            // mapped to the destination column of the same name.
                                            if (RefreshControl.DSColumnMapping(stmCurr, ref stmCopyColumnMapping, vsqlCommand, Load_Content_ColumnCID))
                                                foreach (SqlBulkCopyColumnMapping bcm in stmCopyColumnMapping)
                                                    myDWSqlBulkCopy.ColumnMappings.Add(bcm);
                                            else
                                                foreach (System.Data.DataColumn vDataColumn in myDWDataSet.Columns)
                                                    myDWSqlBulkCopy.ColumnMappings.Add(vDataColumn.ColumnName, vDataColumn.ColumnName);
                                        }

                                        myDWSqlBulkCopy.WriteToServer(myDWDataSet);
                                        // Success is set only after WriteToServer returns, so an
                                        // exception from the write leaves the value at 0.
                                        DSBulkCopyConfirm = 1;
                                        // The row count is only worked out in debug mode; if
                                        // reading the DataTable fails, the count is read from the
                                        // warehouse's _Temp output table.
                                        if (DSLog.bDebug_on)
                                        {
                                            int vLinesCount = 0;
                                            try
                                            {
                                                vLinesCount = myDWDataSet.Rows.Count;
                                            }
                                            catch
                                            {
                                                vLinesCount = MainConnector.DataWarehouse.DSCount($"{DSDataWarehouse.TableName_Out}_Temp", $"{DSDataWarehouse.TableSchemaName_Out ?? ""}");
                                            }
                                            RefreshControl.DSBulkCopy_RowCount = vLinesCount;
                                            Default.DSUtilLog($"Command successfully! {vLinesCount} rows loaded", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        }

                                    }
                                    catch (InvalidOperationException ioe)
                                    {
                                        // Here the rethrow leaves through the finally below and
                                        // then the outer catch, which returns. So the single retry
                                        // at the bottom of the loop is skipped. When vErrorMapping
                                        // is true the exception is reported and the retry check
                                        // still runs.
                                        if (!vErrorMapping)
                                        {
                                            DSCMapping.Rebuild_Remapping(stmCurr);
                                            throw;
                                        }
                                        // This point is reached only when vErrorMapping is true:
                                        // the error is recorded, and the retry check after the
                                        // finally still runs.
                                        LocalComandResult = $"[DS ERROR Postgres: 0311.{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName} - {ioe.Message}{DSConstantArea.gAppCstLineSkip}";
                                        RefreshControl.MergeMessageResult(LocalComandResult);
                                    }
                                    catch (Exception e)
                                    {
                                        // These message fragments are treated as collation or
                                        // column-mapping failures. The first such failure with
                                        // mappings off turns them on, both locally and in the
                                        // shared data source entry, so the retry below and later
                                        // loads use mappings.
                                        if (e.Message.ToLower().Contains("o id '") || e.Message.Contains("the locale id '") || e.Message.Contains("columnmapping"))
                                        {
                                            if (!vBulkCopyColumnMappings)
                                            {
                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = vBulkCopyColumnMappings = true;
                                            }
                                            else
                                            { 
                                                // A collation failure that happens while mappings
                                                // are already on turns them off for this call and
                                                // records the collation message; the retry check
                                                // then fails and the loop ends.
                                                vBulkCopyColumnMappings = false;
                                                LocalComandResult = $"[DS ERROR Postgres: 0311.{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{DSConstantArea.gAppCstLineSkip}"+ e.Message + DSConstantArea.gAppCstLineSkip;
                                            }
                                        }
                                        else
                                            LocalComandResult = $"[DS ERROR Postgres: 0311.{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName} - {e.Message}{DSConstantArea.gAppCstLineSkip}";
                                        // Every failure caught here is reported, including the
                                        // collation case that only switched mappings on and left
                                        // the message empty.
                                        RefreshControl.MergeMessageResult(LocalComandResult);
                                    }
                                    finally
                                    {
                                        // Cleanup errors are swallowed so that the cancellation
                                        // check and the logging below still run.
                                        try
                                        {
                                            vDataAdapter.Dispose();
                                        }
                                        catch { }
                                        try
                                        {
                                            myDWSqlBulkCopy.Close();
                                        }
                                        catch { }
                                        // A cancellation noticed here sets -1 even after a
                                        // successful write, replacing the 1 set above.
                                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                                        catch (Exception)
                                        {
                                            DSBulkCopyConfirm = -1;
                                        }

                                        // The detailed structure log is written only when mappings
                                        // ended up off, a message was recorded and no success or
                                        // cancellation was set.
                                        if ((!vBulkCopyColumnMappings) && LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                        {
                                            Default.DSUtilLog($"[DS ERROR : 4304,Postgres]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW
                                                , $"Statement : {RefreshControl.Data_Source_Statement}"
                                                + $"\r\nSql structure: Temporary Table({stmCurr.Work_LoadTempStructure})\r\n               Data Warehouse ({stmCurr.Work_LoadFinalStructureinDW}) \r\n               Transformation ({stmCurr.Work_LoadTMP2FinalTransformations}) "
                                                , DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                        }
                                    }
                                    // For example, a first failure with mappings on sets
                                    // vMappingRetried and runs one more pass; a second failure
                                    // finds it set and the loop breaks.
                                    if (DSBulkCopyConfirm != 1 && vBulkCopyColumnMappings && !vMappingRetried)
                                    {
                                        vMappingRetried = true;
                                        Default.DSUtilLog("Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        continue;
                                    }
                                }
                            }
                            // Reached after a success, after a second failure, or when the load
                            // was skipped because of a connection failure or cancellation.
                            break;
                        }
                    }
                    // Leaving here still runs the outer finally.
                    return;
                }
                catch (Exception e)
                {
                    // Same collation rule as the inner catch, for failures raised outside the
                    // bulk-copy try, such as a failing Fill; only the change kept in the shared
                    // data source entry lasts past this call.
                    if (e.Message.ToLower().Contains("o id '") || e.Message.Contains("the locale id '") || e.Message.Contains("columnmapping"))
                    {
                        if (!vBulkCopyColumnMappings)
                        {
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = vBulkCopyColumnMappings = true;
                        }
                        else
                        {
                            vBulkCopyColumnMappings = false;
                            LocalComandResult = $"[DS ERROR Postgres: 0311.7426] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n"+ e.Message + DSConstantArea.gAppCstLineSkip;
                        }
                    }
                    else
                        LocalComandResult = $"[DS ERROR Postgres: 0311.{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName} - {e.Message}" + DSConstantArea.gAppCstLineSkip;
                    RefreshControl.MergeMessageResult(LocalComandResult);
                    // No retry happens from this path: the outer catch ends the call after
                    // reporting.
                    return;
                }
                finally
                {
                    // The outer finally runs on every return from the try, so a late cancellation
                    // again turns the confirm value to -1.
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); }
                    catch (Exception)
                    {
                        DSBulkCopyConfirm = -1;
                    }
                    // The 4306 log is written only for a failure that left the confirm value at 0
                    // and a message recorded.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                    {
                        Default.DSUtilLog($"[DS ERROR : 4306,Postgres]  " + Default.DSinfo_TableName + $"\r\n{LocalComandResult}\r\n{stmCurr.Work_LoadTempStructure}\r\n{stmCurr.Work_LoadFinalStructureinDW}"
                            , $"Statement : {RefreshControl.Data_Source_Statement}"
                            + $"\r\nSql structure: Temporary Table({stmCurr.Work_LoadTempStructure})\r\n               Data Warehouse ({stmCurr.Work_LoadFinalStructureinDW}) \r\n               Transformation ({stmCurr.Work_LoadTMP2FinalTransformations}) ",
                            DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }
            }
            // Only the 32-bit case reaches this line, since both paths through the try return
            // before it.
            LocalComandResult = $"[DS ERROR : 10477] {Default.DSinfo_TableName} - The connection unavailable for 32-bit platform. \r\n";
        }
        /// <summary>
        /// Wraps RefreshControl.Data_Source_Statement in an outer query that keeps rows whose delta
        /// control column is at least the stored delta value, ordered by that column; it has to run
        /// before ExecuteBulkCopy reads the statement.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            // Types are matched by substring, checked in case order, so a type such as DATETIME
            // hits the date case before the numeric one, and BIGINT or SMALLINT falls under INT.
            string vdataType = RefreshControl.Delta_DataType_Source.ToUpper();
            switch (vdataType)
            {
                // Date deltas default to the lowest date when empty; the value is quoted, with
                // embedded single quotes doubled.
                case string s when s.Contains("DATE"):
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                        RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";
                    // The ISO "T" between date and time becomes a space, giving a plain date-time
                    // literal.
                    RefreshControl.Delta_Conditional_Source_Value = RefreshControl.Delta_Conditional_Source_Value.Replace("T", " ");
                    RefreshControl.Data_Source_Statement = $"SELECT * FROM ({RefreshControl.Data_Source_Statement}) AS DSRESULT " +
                        $" WHERE DSRESULT.[{DSConstantArea.DeltaColumnCntrl}] >= '{RefreshControl.Delta_Conditional_Source_Value.Replace("'", "''")}' " +
                        $"ORDER by DSRESULT.[{DSConstantArea.DeltaColumnCntrl}]";
                    break;
                // Numeric deltas default to 0 and are placed into the SQL unquoted, so the stored
                // value is used as written.
                case string s when s.Contains("BIT") || s.Contains("FLOAT") || s.Contains("MONEY") || s.Contains("DECIMAL") || s.Contains("INT"):
                    if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
                        RefreshControl.Delta_Conditional_Source_Value = "0";
                    RefreshControl.Data_Source_Statement = $"SELECT * FROM ({RefreshControl.Data_Source_Statement}) AS DSRESULT " +
                        $" WHERE DSRESULT.[{DSConstantArea.DeltaColumnCntrl}] >= {RefreshControl.Delta_Conditional_Source_Value} " +
                        $"ORDER by DSRESULT.[{DSConstantArea.DeltaColumnCntrl}]";
                    break;
                // Other types compare against a quoted literal; a null delta value becomes an
                // empty literal, because the null-conditional call yields null and interpolation
                // writes it as nothing.
                default:
                    RefreshControl.Data_Source_Statement = $"SELECT * FROM ({RefreshControl.Data_Source_Statement}) AS DSRESULT " +
                        $" WHERE DSRESULT.[{DSConstantArea.DeltaColumnCntrl}] >= '{RefreshControl.Delta_Conditional_Source_Value?.Replace("'", "''")}' " +
                        $"ORDER by DSRESULT.[{DSConstantArea.DeltaColumnCntrl}]";
                    break;
            }
        }

        /// <summary>
        /// Maps a lowercased source type name, with any "system." prefix removed, to a SQL Server
        /// type, and rewrites the length, precision or scale passed by ref where the chosen type
        /// needs them.
        /// </summary>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, out bool isDefault, string sMpgColumnDWTempType = "")
        {
            isDefault = false;
            string sMpgColumnDWType;
            switch (sMpgColumnDWTempType.ToLower().Replace("system.", ""))
            {
                case "character varying":
                case "varchar":
                case "string":
                case "char":
                    // Character types up to 255 keep their length, for example 100 gives
                    // varchar(100); above 255, for example 300, they become varchar(max) and the
                    // length is set to "-1". Int64.Parse throws on a length that is not a plain
                    // integer.
                    if (Int64.Parse(sMpgColumn_Lgth) > 255)
                    {
                        sMpgColumn_Lgth = "-1";
                        sMpgColumnDWType = $"varchar(max)";
                    }
                    else
                    sMpgColumnDWType = $"varchar({sMpgColumn_Lgth})";
                    break;
                // Time-of-day types, with or without time zone, are carried as text of length 40.
                case "timetz":
                case "time":
                case "time without time zone":
                case "time with time zone":
                    sMpgColumnDWType = $"varchar(40)";
                    sMpgColumn_Lgth = "40";
                    break;
                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone":
                case "timestamp":
                case "timestamptz":
                    // Date and timestamp types, with or without time zone, all become datetime,
                    // and the length is left as given.
                    sMpgColumnDWType = "datetime";
                    break;
                case "boolean":
                case "bool":
                case "bit":
                    sMpgColumnDWType = "bit";
                    break;
                // The small serial types map to tinyint, while int2 and smallint map to smallint.
                case "serial2":
                case "smallserial":
                    sMpgColumnDWType = "tinyint";
                    break;
                case "int2":
                case "smallint":
                    sMpgColumnDWType = "smallint";
                    break;
                case "integer":
                case "serial4":
                case "number":
                case "serial":
                case "int4":
                case "int":
                case "int32":
                    sMpgColumnDWType = "int";
                    break;
                case "bytea":
                    sMpgColumnDWType = "varbinary(max)";
                    break;
                case "serial8":
                case "bigint":
                case "int8":
                case "bigserial":
                    sMpgColumnDWType = "bigint";
                    break;
                case "float4":
                case "real":
                    sMpgColumnDWType = "real";
                    break;
                case "double":
                case "double precision":
                    sMpgColumnDWType = "float";
                    break;
                case "uuid":
                    sMpgColumnDWType = "uniqueidentifier";
                    break;
                // numeric keeps precision and scale when the scale is above 0, or uses precision
                // with scale 0; otherwise it becomes numeric(18,4). Convert.ToInt16 throws on
                // values above 32767.
                case "numeric":
                    if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && !string.IsNullOrEmpty(sMpgColumn_Scle) && Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sMpgColumnDWType = $"numeric({sMpgColumn_Prcs},{sMpgColumn_Scle})";
                    else
                        if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && Convert.ToInt16(sMpgColumn_Prcs) > 0)
                        sMpgColumnDWType = $"numeric({sMpgColumn_Prcs},0)";
                    else
                    {
                        // The fallback precision and scale are written back to the caller, so the
                        // stored field reports 18 and 4.
                        sMpgColumnDWType = $"numeric(18,4)";
                        sMpgColumn_Prcs = "18";
                        sMpgColumn_Scle = "4";
                    }
                    break;
                case "decimal":
                    // decimal follows the numeric rules except that a precision-only column gets
                    // scale 2, for example precision 10 gives decimal(10,2), and the scale passed
                    // by ref is left as it was.
                    if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && !string.IsNullOrEmpty(sMpgColumn_Scle) && Convert.ToInt16(sMpgColumn_Scle) > 0)
                        sMpgColumnDWType = $"decimal({sMpgColumn_Prcs},{sMpgColumn_Scle})";
                    else
                        if (!string.IsNullOrEmpty(sMpgColumn_Prcs) && Convert.ToInt16(sMpgColumn_Prcs) > 0)
                        sMpgColumnDWType = $"decimal({sMpgColumn_Prcs},2)";
                    else
                    {
                        // As with numeric, the decimal fallback writes precision 18 and scale 4
                        // back to the caller.
                        sMpgColumnDWType = $"decimal(18,4)";
                        sMpgColumn_Prcs = "18";
                        sMpgColumn_Scle = "4";
                    }

                    break;
                // Unbounded text and JSON types go to varchar(max), with length -1 marking the max
                // size.
                case "text":
                case "json":
                case "jsonb":
                    sMpgColumnDWType = $"varchar(max)";
                    sMpgColumn_Lgth = "-1";
                    break;

                // Any unlisted type also becomes varchar(max) with length -1, and isDefault is
                // raised so that MappingNativeColumns logs a warning for the column.
                default:
                    sMpgColumnDWType = $"varchar(max)";

                    sMpgColumn_Lgth = "-1";
                    isDefault = true;
                    break;
            }
            return sMpgColumnDWType;
        }
    }
}
