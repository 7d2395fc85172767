/*
 * Reads the column layout of a MySQL or MariaDB source query, maps each column to a SQL Server
 * warehouse type, and bulk-loads the query's rows into the warehouse output table.
 * GetTableFromStatementMySQL gets the schema through GetDataTableFromStatement and turns each
 * schema row into a DsField with SetTypeToDW; MappingNativeColumns then hands those fields to
 * DSCMapping one ordinal at a time. ExecuteBulkCopy reads the output table's columns into a
 * DataTable, appends the source rows through FillTargetTableMySqlData and writes it with
 * SqlBulkCopy, retrying once with column mappings when the error text points to a locale or
 * mapping mismatch. MountControls rewrites the shared Data_Source_Statement that ExecuteBulkCopy
 * reads, so a delta filter only applies if it runs first. Most failures are logged or merged into
 * the shared DataWarehouse result rather than thrown.
 */
using System;
using System.Data;
using System.Linq;
using ds.tools.lib;
using MySql.Data.MySqlClient;
using EvveRo.RENBELIX.Model;
using System.Net.NetworkInformation;
using Microsoft.Data.SqlClient;
using DataWarehouse = EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;

/*===========================================================================
  Summary:   Function data MySQL.

 ---------------------------------------------------------------------------

===========================================================================*/

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Static helpers with no instance state. The methods that report errors label them MariaDB
    /// when the statement's data source type in Default.dicDataSource is MariaDB, and MySQL
    /// otherwise.
    /// </summary>
    public class DSCMySqlLoad
    {

        #region Function Mapping -> Procedures( Setting DS )  DS Mapping in exec ( create table ) main load structure automatic from source structure

        /// <summary>
        /// Procedures( Setting DS )  DS Mapping in exec ( create table ) main load structure automatic from source structure
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {


            // Ordinal passed to MappingColumns; it is incremented before each call, so the first
            // field gets 1, the second 2, and so on.
            int i = 0;
            // Any exception stops mapping the remaining fields, for example Int32.Parse on a
            // length that NormalizeLengthPrecisionScale left as something other than a plain
            // integer. Fields already passed to MappingColumns stay mapped, and the error is
            // merged into the run result with the working statement text.
            try
            {
                // The table holds the statement's existing column list first, followed by any
                // source columns that list did not already contain.
                DsTable sMpgStatement = GetTableFromStatementMySQL(stmCurr);
                DSCMapping.DisplayInfoStructure(0, "");
                foreach (DsField row in sMpgStatement.fields)
                {
                    string sMpgColumn_Name, sMpgColumn_ProTy, sMpgColumn_Prcs, sMpgColumn_Scle, sMpgColumn_DWTempType, sMpgColumn_Lgth;
                    bool sMpgColumn_AlwNull, sMpgColumn_Pk;
                    int sMpgColumn_PkOrder;

                    sMpgColumn_Name = row.name;  
                    sMpgColumn_ProTy = row.sourceType;
                    sMpgColumn_Prcs = row.precision;
                    sMpgColumn_Scle = row.scale;
                    sMpgColumn_AlwNull = row.isNull;
                    sMpgColumn_DWTempType = row.type;
                    sMpgColumn_Lgth = row.size;
                    sMpgColumn_Pk = row.isPk;
                    sMpgColumn_PkOrder = row.PkOrder;
                    // isDefault is set by SetTypeToDW when the source type matched none of its
                    // cases and fell back to varchar(255). The column is still mapped; only a
                    // warning is logged.
                    if (row.isDefault)
                        Default.DSUtilLog(string.Format("[DS Warning : 01056,MySQL,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).", DSToolkitBase.LineNumber(46), sMpgColumn_Name, Default.DSinfo_TableName, sMpgColumn_ProTy), "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);

                    i = i + 1;
                    //Reajuste de valores 
                    DSCMapping.NormalizeLengthPrecisionScale(ref sMpgColumn_Scle, ref sMpgColumn_Prcs, ref sMpgColumn_Lgth);

                    ////Mounting Table mapping with same format
                    DSCMapping.MappingColumns(ref stmCurr, i, sMpgColumn_Name, sMpgColumn_ProTy, sMpgColumn_DWTempType, Int32.Parse(sMpgColumn_Lgth), Int32.Parse(sMpgColumn_Prcs), Int32.Parse(sMpgColumn_Scle), sMpgColumn_Pk, sMpgColumn_PkOrder);
                }
                DSCMapping.DisplayInfoStructure(2, "");
            }
            catch (Exception caughtEx)
            {
                // The engine label only changes the error text. The exception is not rethrown, so
                // the caller continues with whatever mapping was built before the failure.
                var dbms = "MySQL";
                // ENGINE TYPE CURRENT
                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSourceTypes.MariaDB)  dbms = "MariaDB"; 

                // TRATAR ERRO QUE DA PARA INTERVIR 
                DataWarehouse.MergeMessageResult(string.Format("[DS ERROR : 01052.{0},{1}] The query failed during table mapping. : {2}.\r\nInvalid syntax or components: {3}\r\n'{4}'", DSToolkitBase.LineNumber(62), dbms, Default.DSinfo_TableName, caughtEx.Message, stmCurr.Work_StatementTemp), true, "");
            }
        }

        /// <summary>
        /// Based on sql statemente select get info structure and do maping in field auto type  by row 
        /// </summary>
        /// <param name="stmCurr"></param>
        public static DsTable GetTableFromStatementMySQL(DSStatement stmCurr)
        {
            
            // Builds one DsField per source column from the statement's result schema, merged into
            // the statement's current column list.
            DsTable table = null;

            DataTable dtSchemaTable = new DataTable();

            // Square brackets become MySQL backtick quoting before the statement is sent, so [col]
            // is sent as `col`. If the query fails, dtSchemaTable stays empty and the loop below
            // adds nothing.
            GetDataTableFromStatement(stmCurr.vStatement_SQLStatement.Replace("[", "`").Replace("]", "`"), ref dtSchemaTable, stmCurr.vStatement_DataSource_Key);

            // Starting from the statement's own column list means columns already known keep their
            // definitions and only unseen names are added.
            table = stmCurr.ConvertStmColListinTable();

            // These values are reassigned for every schema row before use, so nothing carries over
            // from one column to the next.
            string sMpgColumn_Lgth = "";
            string sMpgColumn_Name = string.Empty;
            string sMpgColumn_Prcs = "0";
            string sMpgColumn_Scle = "0";

            foreach (DataRow dr in dtSchemaTable.Rows)
            {

                sMpgColumn_Name = dr["ColumnName"].ToString().Trim();


                // Names are compared lowercase after DSBracket on both sides, so a difference only
                // in case or bracketing does not create a second field.
                if (table.fields.FirstOrDefault(f => DSToolkitBase.DSBracket(f.name.ToLower()) == DSToolkitBase.DSBracket(dr["ColumnName"].ToString().ToLower())) == null)
    
                {
                    sMpgColumn_Lgth = dr["ColumnSize"].ToString();
                    try
                    {
                        // Non-numeric columns report DBNull here, and DBNull's ToString is empty,
                        // so their precision and scale become "0".
                        sMpgColumn_Prcs = (!string.IsNullOrEmpty(dr["NumericPrecision"].ToString())) ? dr["NumericPrecision"].ToString() : "0";
                        sMpgColumn_Scle = (!string.IsNullOrEmpty(dr["NumericScale"].ToString())) ? dr["NumericScale"].ToString() : "0";
                        // Worked cases: precision and scale both 0 keep ColumnSize, so varchar(50)
                        // stays "50". Precision 10 with scale 0 gives "10". Precision 10 with
                        // scale 2 gives "10,2". Precision 0 with a nonzero scale matches no branch
                        // and keeps the ColumnSize set above.
                        if (sMpgColumn_Scle == "0" && sMpgColumn_Prcs == "0")
                        {
                            sMpgColumn_Lgth = (dr["ColumnSize"].ToString() != "") ? dr["ColumnSize"].ToString() : "0";
                        }
                        else if (sMpgColumn_Prcs != "" && sMpgColumn_Scle == "0")
                        {
                            sMpgColumn_Lgth = sMpgColumn_Prcs;
                        }
                        else if (sMpgColumn_Scle != "" && sMpgColumn_Prcs != "" && (Int32.Parse(sMpgColumn_Scle) > 0 && Int32.Parse(sMpgColumn_Prcs) > 0))
                        {
                            sMpgColumn_Lgth = sMpgColumn_Prcs + "," + sMpgColumn_Scle;
                        }

                        // ProviderType holds a MySqlDbType code. Its enum name in lowercase, e.g.
                        // VarChar gives "varchar", is the key SetTypeToDW switches on. An
                        // undefined code makes Enum.GetName return null, so ToLower throws and the
                        // catch logs and skips this column.
                        var ProviderType = Enum.GetName(typeof(MySqlDbType), Int32.Parse(dr["ProviderType"].ToString().Trim())).ToLower().Replace("system.", "");
                        bool isDefault;
                        // Object initializers assign in written order. SetTypeToDW runs in the
                        // type line and may rewrite length and precision through ref, so precision
                        // reads the adjusted value. isDefault is read only after the out parameter
                        // has been set.
                        DsField row = new DsField()
                        {
                            name = Default.DSValidColumn(sMpgColumn_Name),
                            type = SetTypeToDW(ref sMpgColumn_Lgth, ref sMpgColumn_Prcs, ref sMpgColumn_Scle, out isDefault, ProviderType),
                            isDefault = isDefault,
                            precision = sMpgColumn_Prcs,
                            scale = sMpgColumn_Scle,
                            isNull = dr["AllowDBNull"].ToString().ToUpper().Equals("TRUE"),
                            isPk = dr["IsKey"].ToString().ToUpper().Equals("TRUE")
                        };
                        // Size follows the mapped type. For types with a size, it is the length
                        // SetTypeToDW left: "-1" for varchar(max) and "10,2" for decimal(10,2).
                        // For unsized types such as datetime, it is the raw ColumnSize, or "0"
                        // when that is empty.
                        row.size = row.type.Contains('(') ?  sMpgColumn_Lgth : (!string.IsNullOrEmpty(dr["ColumnSize"].ToString())) ? dr["ColumnSize"].ToString() : "0";
                        // Rebuilds the source declaration, e.g. "varchar" with length "50" gives
                        // "varchar(50)". Nothing is appended when the length is empty, when the
                        // name already has a parenthesis, or when DSCMapping.GetTypeWithoutSize
                        // returns true for it.
                        row.sourceType = ProviderType + ((sMpgColumn_Lgth != "" && !ProviderType.Contains("(") && !DSCMapping.GetTypeWithoutSize(ProviderType)) ? "(" + sMpgColumn_Lgth + ")" : "");

                        // A key column whose name matches an existing field after DSLowerUnBracket
                        // replaces that field in place and keeps its position. Every other column
                        // is appended at the end.
                        if (row.isPk && table.fields.Exists((f) => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(row.name))))
                            table.fields[table.fields.FindIndex((f) => DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(row.name)))] = row;
                        else
                            table.fields.Add(row);
                    }
                    catch (Exception ex)
                    {

                        // ENGINE TYPE CURRENT
                        var dbms = "MySQL";
                        // A failure on one column is logged with the statement, and the loop moves
                        // on to the next schema row. The returned table simply lacks that column.
                        if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSourceTypes.MariaDB) dbms = "MariaDB";

                        Default.DSUtilLog(string.Concat("[DS ERROR ERL 137 - ", dbms, "] ",
                        Default.DSinfo_TableName, " - ", ex.Message, " \r\n\r\n\r\n", stmCurr.vStatement_SQLStatement), "", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Execute the query ( statemente ) in the database and return the result schema with Column header  
        /// </summary>
        /// <param name="statemnt">query( statemente )</param>
        /// <param name="dt">Schema table of the result</param>
        /// <param name="DataSource_Key">Data source key</param>
        public static void GetDataTableFromStatement(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            // Sets dt to the reader's schema table, with one row per result column. Its
            // ColumnName, ColumnSize, NumericPrecision, NumericScale, ProviderType, AllowDBNull
            // and IsKey values are what GetTableFromStatementMySQL reads.
            var ComandResult = string.Empty;

            // Process final result message
            var dbms = "MySQL";

            if (Default.dicDataSource[DataSource_Key].vDataSource_TypeID == (int)DataSourceTypes.MariaDB) dbms = "MariaDB";

            try
            {
                // The using block disposes the connection on every exit, including the early
                // return after a failed open.
                using (MySqlConnection connection = new MySqlConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception e)
                    {
                        ComandResult += string.Format("[DS ERROR : 0306.{0},{1}] {2} - {3}", DSToolkitBase.LineNumber(150), dbms, Default.DSinfo_TableName, e.Message);
                        DataWarehouse.MergeMessageResult(string.Format("[DS ERROR: MySQL 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}", DSToolkitBase.LineNumber(151), Default.DSinfo_TableName, Default.dicDataSource[DataSource_Key].vDataSource_Name, DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, e.Message), true, "");
                        // Marks the table mapping as failed for later steps and returns with dt
                        // unchanged.
                        Default.bDSMappedTable = false;
                        return;
                    }

                    // CommandTimeout 0 removes the time limit, so a slow query waits instead of
                    // failing on a timer.
                    MySqlCommand command = new MySqlCommand(statemnt, connection) { CommandTimeout = 0 };

                    Default.DSUtilLog(statemnt.ToString(), "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                    // KeyInfo asks the provider for key metadata so IsKey is filled in. Only the
                    // schema is taken; no data rows are read.
                    MySqlDataReader dataReader = command.ExecuteReader(CommandBehavior.KeyInfo);
                    dt = dataReader.GetSchemaTable();
                    dataReader.Dispose();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Failures after the open are only logged. They are neither merged into the run
                // result nor rethrown, and dt keeps whatever it held.
                ComandResult = "[DS ERROR ERL 137 - " + dbms + "] " + Default.DSinfo_TableName + " - " + ex.Message;
                Default.DSUtilLog(ComandResult, "", DSConstantArea.ETLExecutableName, 40, true);
            }
        }

        /// <summary>
        /// Execute the query ( statemente ) in the database and fill the result into the given table  
        /// </summary>
        /// <param name="statemnt">query( statemente )</param>
        /// <param name="dt">Table to fill</param>
        /// <param name="DataSource_Key">Data source key</param>
        public static void FillTargetTableMySqlData(string statemnt, ref DataTable dt, int DataSource_Key)
        {
            // Processo de erro interno 
            var ComandResult = string.Empty;
            // Process final result message
            var dbms = "MySQL";

            // Appends the statement's rows to dt. When dt already has columns, as in
            // ExecuteBulkCopy, values are placed into the columns with matching names and
            // converted to their types. The adapter's default schema handling adds any source
            // columns dt lacks.
            if (Default.dicDataSource[DataSource_Key].vDataSource_TypeID == (int)DataSourceTypes.MariaDB) dbms = "MariaDB";

            try
            {
                using (MySqlConnection connection = new MySqlConnection(DSCMapping.GetConnectionStrings(DataSource_Key)))
                {
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception e)
                    {
                        // A failed open is reported but does not return. The fill below is still
                        // attempted, and anything it throws is logged and rethrown by the outer catch.
                        DataWarehouse.MergeMessageResult(string.Format("[DS ERROR : 0306.{0},{1}] {2} - {3}", DSToolkitBase.LineNumber(188), dbms, Default.DSinfo_TableName, e.Message), false, "");
                    }

                    // Same unlimited timeout as the schema query, since a full source extract can
                    // run long.
                    MySqlCommand cmd = new MySqlCommand(statemnt, connection) { CommandTimeout = 0 };

                    Default.DSUtilLog(statemnt.ToString(), "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                    MySqlDataAdapter dataAdapter = new MySqlDataAdapter(cmd);
                    // Routes row-level errors to DataAdapter_FillError, which records them and
                    // lets the fill continue instead of aborting the whole extract.
                    dataAdapter.FillError += new FillErrorEventHandler(DataAdapter_FillError);
                    // Values arrive as standard .NET types rather than MySQL-specific ones, so
                    // they can be stored in dst's columns, which carry SQL Server types.
                    dataAdapter.ReturnProviderSpecificTypes = false;
                    dataAdapter.Fill(dt);
                    dataAdapter.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The statement text is logged with the error. Rethrowing lets ExecuteBulkCopy's
                // outer catch report the failure, so no bulk write happens for this pass.
                ComandResult = "[DS ERROR ERL 137 - " + dbms + "] " + Default.DSinfo_TableName + "  - " + ex.Message + DSConstantArea.gAppCstLineSkip + statemnt;
                Default.DSUtilLog(ComandResult, "", DSConstantArea.ETLExecutableName, 40, true);
                throw;
            }
        }
        /// <summary>
        /// Load the source query result into the data warehouse output table by bulk copy  
        /// </summary> 
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {

            // Starts from the data source's stored setting and may be switched during this call.
            // Switching it on is also written back to the data source, so later loads start with
            // mappings enabled.
            bool BulkCopyColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;

            // ENGINE TYPE CURRENT
            var dbms = "MySQL";

            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == (int)DataSourceTypes.MariaDB) dbms = "MariaDB";

            // Decides what happens on an InvalidOperationException from the copy: false means
            // remap and rethrow; true means report the error and stay in the loop.
            bool ColumnConsistencyError = false;
            // Set only when the error handler turns mappings on during this call; it allows
            // exactly one retry.
            bool MappingsJustEnabled = false;

            if (DSConstantArea.EnvrmPltfmBits != 32)
            {

                try
                {
                    // One warehouse connection serves the target-layout read and the bulk copy on
                    // every pass of the loop.
                    using (var connection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                    {
                        var dst = new DataTable();
                        
                        
                        try
                        {
                            connection.Open();
                            // A successful open marks the data source as Connected.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            {
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }
                        }
                        catch (Exception ex)
                        {
                            LocalComandResult += "[DS ERROR : 0307.7407,"+dbms+"] " + Default.DSinfo_TableName  + " - " + ex.Message + " " + MainConnector.DataWarehouse.Direct_Command;
                            DataWarehouse.MergeMessageResult(LocalComandResult, false, "");
                            // After a failed open, the flag is set to -1 and execution falls
                            // through. The loop below copies only while the flag equals
                            // DataCopyFail.
                            DSBulkCopyConfirm = -1;
                        }

                        do
                        {

                            try
                            {
                                // With mappings on but no known statement columns, the mapping is
                                // rebuilt first so DSColumnMapping has columns to work with. Any
                                // failure here is ignored, and the copy is still attempted.
                                if (BulkCopyColumnMappings)
                                    if (stmCurr.vStamentColumnsList.Count == 0)
                                    {
                                        Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                                        DSCMapping.MappingNativeTable(stmCurr, true);
                                    }
                            }
                            catch { }


                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception e)
                            {
                                // A pending cancellation turns the confirm flag into
                                // AbortBMCProcess, which the check below treats as a reason to
                                // stop.
                                DSBulkCopyConfirm = (int)DSLoadTablesStatus.AbortBMCProcess;
                            }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                {
                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                }
                            }

                            // Copying proceeds only while DSBulkCopyConfirm equals DataCopyFail.
                            // AbortBMCProcess from the cancellation check, or any other value,
                            // leaves the loop.
                            if (DSBulkCopyConfirm != (int)DSLoadTablesStatus.DataCopyFail) { break; }

                            Default.DSUtilLog("Command -> " + DataWarehouse.Data_Source_Statement.ToString(), "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false);


                            // Selecting the insert columns from the output table gives dst the
                            // warehouse column names and SQL Server types before the source rows
                            // are appended.
                            var command = "SELECT " + stmCurr.Work_LoadInsertColumns + " FROM " + DataWarehouse.Output_TableName;


                            var SqlAdapter = new SqlDataAdapter(new SqlCommand(command, connection));

                            SqlAdapter.SelectCommand.CommandTimeout = 0;
                            dst = new DataTable();
                            SqlAdapter.Fill(dst);

                            // If this throws, control leaves the loop for the outer catch and
                            // nothing is written for this pass.
                            FillTargetTableMySqlData(DataWarehouse.Data_Source_Statement.Replace("[", "`").Replace("]", "`"), ref dst, stmCurr.vStatement_DataSource_Key);

                            // A conversion or syntax message already present in the shared result
                            // aborts the whole process and returns before any bulk write.
                            if (!string.IsNullOrEmpty(DataWarehouse.ComandResult))
                                if (DataWarehouse.ComandResult.ToLower().Contains(@"convert") || DataWarehouse.ComandResult.ToLower().Contains(@"sintax"))
                                {
                                    DataWarehouse.SetAbortProcess();
                                    return;
                                }

                            try
                            {
                                // Compares the number of columns dst now holds with the
                                // statement's column list. An exception during the test leaves the
                                // flag false.
                                ColumnConsistencyError = DSCMapping.ColumnConsistencyTest(dst.Columns.Count, stmCurr.vStamentColumnsList.Count());
                            }
                            catch (Exception ex)
                            {
                                ColumnConsistencyError = false;
                            }

                            // TableLock takes a bulk update lock on the destination for the whole
                            // copy. The batch size comes from configuration, timeout 0 means no
                            // limit, and streaming is enabled.
                            using (SqlBulkCopy oSqlBulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock, null))
                            {
                                oSqlBulkCopy.DestinationTableName = DataWarehouse.Output_TableName;
                                oSqlBulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                oSqlBulkCopy.BulkCopyTimeout = 0;
                                oSqlBulkCopy.EnableStreaming = true;

                                try
                                {

                                    // Without explicit mappings, SqlBulkCopy matches source and
                                    // destination columns by ordinal. Here, DSColumnMapping's list
                                    // is used when it returns true; otherwise each dst column is
                                    // mapped to the destination column with the same name.
                                    if (BulkCopyColumnMappings)
                                    {
                                        var ColumnMapedList = new System.Collections.Generic.List<SqlBulkCopyColumnMapping>();

                                        if (DataWarehouse.DSColumnMapping(stmCurr, ref ColumnMapedList, command, Load_Content_ColumnCID))
                                        {

                                            foreach (var col in ColumnMapedList)
                                                oSqlBulkCopy.ColumnMappings.Add(col);

                                        }

                                        else
                                        {
                                            foreach (DataColumn col in dst.Columns)
                                                oSqlBulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);


                                        }
                                    }

                                    oSqlBulkCopy.WriteToServer(dst);
                                    // LoadCompleted is set only after WriteToServer returns, and
                                    // it ends the loop.
                                    DSBulkCopyConfirm = (int)DSLoadTablesStatus.LoadCompleted;

                                    if (DSLog.bDebug_on)
                                    {
                                        var RowCount = 0;
                                        // The count normally comes from dst. If reading it fails,
                                        // the warehouse temporary output table is counted instead,
                                        // and that count is also stored in DSBulkCopy_RowCount.
                                        try { RowCount = dst.Rows.Count; } catch {
                                            RowCount = (int)MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out??"", false);
                                            DataWarehouse.DSBulkCopy_RowCount = RowCount;
                                        };
                                        Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded", RowCount), "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                    }

                                }                                    
                                catch (System.InvalidOperationException ex)
                                {
                                    // When the column check found no error, the mapping is rebuilt
                                    // and the exception is rethrown. The finally below still runs,
                                    // then the outer catch handles it. Otherwise the error is only
                                    // reported here.
                                    if (!ColumnConsistencyError)
                                    {
                                        DSCMapping.Rebuild_Remapping(stmCurr);
                                        throw;
                                    }
                                    LocalComandResult = string.Format("[DS ERROR {0}: 0311.{1}] {2} - {3}{4}", dbms, DSToolkitBase.LineNumber(), Default.DSinfo_TableName, ex.Message, DSConstantArea.gAppCstLineSkip);
                                    DataWarehouse.MergeMessageResult(LocalComandResult, false, "");
                                }
                                catch (Exception ex2)
                                {
                                    // Messages mentioning a locale id or column mapping are
                                    // treated as a name or collation mismatch. The first time,
                                    // mappings are switched on and stored on the data source, so
                                    // the loop retries by name. If mappings were already on, they
                                    // are turned off and a collation warning is recorded instead.
                                    if (
                                    (ex2.Message.ToLower().Contains(@"o id '") || ex2.Message.ToLower().Contains(@"the locale id '") || ex2.Message.ToLower().Contains(@"columnmapping")))
                                    {
                                        if (!BulkCopyColumnMappings)
                                            //Configurar
                                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = BulkCopyColumnMappings = MappingsJustEnabled = true;
                                        else
                                        {
                                            BulkCopyColumnMappings = false;
                                            LocalComandResult = string.Format("[DS ERROR {0}: 0311.{1}] {2} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{3}", dbms ,DSToolkitBase.LineNumber(357),Default.DSinfo_TableName , DSConstantArea.gAppCstLineSkip) + ex2.Message + DSConstantArea.gAppCstLineSkip;
                                        }
                                    }
                                    else
                                    {

                                        LocalComandResult = string.Format("[DS ERROR {0}: 0311.{1}] {2} - {3}{4}", dbms ,DSToolkitBase.LineNumber(362),Default.DSinfo_TableName , ex2.Message, DSConstantArea.gAppCstLineSkip);

                                    }

                                    // An overflow in the message aborts the whole process, not
                                    // just this table.
                                    if (LocalComandResult.Contains("overflow"))
                                        DataWarehouse.SetAbortProcess();


                                    DataWarehouse.MergeMessageResult(LocalComandResult, false, "");
                                }

                                finally
                                {

                                    // The adapter and the bulk copy are released on every path;
                                    // errors while closing them are ignored.
                                    try { SqlAdapter.Dispose(); } catch { }
                                    try { oSqlBulkCopy.Close(); } catch { }


                                    try
                                    {
                                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (Exception ex)
                                    {
                                        DSBulkCopyConfirm = (int)DSLoadTablesStatus.AbortBMCProcess;
                                    }
                                    finally
                                    {
                                        if (Default.cancelToken.Token.IsCancellationRequested)
                                        {
                                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                        }
                                    }

                                    // The detailed structure log is written only when mappings are
                                    // off, a message exists and the copy still counts as failed. A
                                    // pass that has just enabled mappings for a retry therefore
                                    // does not log it.
                                    if (!BulkCopyColumnMappings && LocalComandResult != "" && DSBulkCopyConfirm == (int)DSLoadTablesStatus.DataCopyFail)
                                    {
                                        var Result = "[DS ERROR : 4304," + dbms + "]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW;
                                        Default.DSUtilLog(Result, "Statement : " + DataWarehouse.Data_Source_Statement + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") \r\n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                        DataWarehouse.MergeMessageResult(Result, true, "");
                                    }
                                }
                            }


                            // A failed copy loops again only right after mappings were switched on.
                            // Otherwise, or after a completed load, the loop exits.
                            if (DSBulkCopyConfirm != (int)DSLoadTablesStatus.LoadCompleted)
                            {
                                // Clearing the flag allows only one retry. A second failure in the
                                // retried pass reaches the break.
                                if (BulkCopyColumnMappings && MappingsJustEnabled)
                                {
                                    MappingsJustEnabled = false;
                                    Default.DSUtilLog("Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                }
                                else

                                    break;
                            }
                            else
                            {
                                break;
                            }

                        } while (true); // Do while
                    }
                }
                catch (Exception ex)
                {

                    // Catches errors thrown inside the loop outside the bulk-copy catches, such as
                    // a failed fill or a rethrown InvalidOperationException. The same locale and
                    // mapping test applies, but no retry follows; turning mappings on here only
                    // changes the stored setting for later loads.
                    if (
                        (ex.Message.ToLower().Contains(@"o id '") || ex.Message.ToLower().Contains(@"the locale id '") || ex.Message.ToLower().Contains(@"columnmapping")))
                    {
                        if (!BulkCopyColumnMappings)
                            //Configurar
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = BulkCopyColumnMappings = true;
                        else
                        {
                            BulkCopyColumnMappings = false;
                            LocalComandResult = "[DS ERROR " + dbms + ": 0311.7426] " + Default.DSinfo_TableName + " - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. \r\n" +
                                   ex.Message + DSConstantArea.gAppCstLineSkip;
                        }
                    }
                    else
                    {
                        LocalComandResult = string.Format("[DS ERROR {0}: 0311.{1}] {2} - {3}", dbms , DSToolkitBase.LineNumber(422),Default.DSinfo_TableName ,  ex.Message) + DSConstantArea.gAppCstLineSkip;
                    }
                                        
                    DataWarehouse.MergeMessageResult(LocalComandResult, false, "");
                }
                finally
                {

                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        // Cancellation is checked once more after the connection is released, so
                        // an abort is reported even if the copy itself finished.
                        DSBulkCopyConfirm = (int)DSLoadTablesStatus.AbortBMCProcess;
                    }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                        {
                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                        }
                    }

                    // Logs the statement and the temporary, final and transformation structures
                    // when a message was produced and the copy still counts as failed.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == (int)DSLoadTablesStatus.DataCopyFail)
                    {
                        Default.DSUtilLog("[DS ERROR : 4306," + dbms + "]  " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + LocalComandResult + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadTempStructure + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + stmCurr.Work_LoadFinalStructureinDW,
                        "Statement : " + DataWarehouse.Data_Source_Statement + DSConstantArea.gAppCstLineSkip +
                        "Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + ")" + DSConstantArea.gAppCstLineSkip +
                        "               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + ") " + DSConstantArea.gAppCstLineSkip +
                        "               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }
                }

            }
            else
            {
                // On 32-bit platforms nothing is loaded, and DSBulkCopyConfirm is left as passed
                // in.
                LocalComandResult = "[DS ERROR : 10477] " + Default.DSinfo_TableName + " - The connection unavailable for 32-bit platform. " + DSConstantArea.gAppCstLineSkip;
                DataWarehouse.MergeMessageResult(LocalComandResult, false, "");
            }
        }

        /// <summary>
        /// Turns the source statement into a delta query. It wraps the statement as DSRESULT, keeps
        /// rows whose delta control column is at or above the last loaded value, and orders by that
        /// column. The branch is chosen by substring of the delta data type, checked top to bottom.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            switch (DataWarehouse.Delta_DataType_Source.ToUpper())
            {
                // Any type containing DATE, including DATETIME, lands here. An empty last value
                // starts from the fixed default date. Every T becomes a space, so an ISO value
                // with a T separator compares as a MySQL date-time string.
                case string a when a.Contains("DATE"):
                    // Default last validated date
                    if (string.IsNullOrEmpty(DataWarehouse.Delta_Conditional_Source_Value))
                        DataWarehouse.Delta_Conditional_Source_Value = "1900-01-01";
                    // Ajust the command with time 
                    DataWarehouse.Delta_Conditional_Source_Value = DataWarehouse.Delta_Conditional_Source_Value.Replace(@"T", @" ");


                    DataWarehouse.Data_Source_Statement = @"SELECT * FROM (" + DataWarehouse.Data_Source_Statement + @") AS DSRESULT " +
                    " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + ToSqlLiteral(DataWarehouse.Delta_Conditional_Source_Value) + "'" +
                    " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;

                    break;
                // Substring matching means BIGINT, TINYINT and SMALLINT also fall here, and
                // DATETIME never does because the DATE case comes first. An empty value starts at
                // 0, and the value is inserted unquoted.
                case string a when a.Contains("BIT") || a.Contains("FLOAT") || a.Contains("MONEY") || a.Contains("DECIMAL") || a.Contains("INT"):
                    if (string.IsNullOrEmpty(DataWarehouse.Delta_Conditional_Source_Value))
                        // Default last validated value
                        DataWarehouse.Delta_Conditional_Source_Value = "0";

                    DataWarehouse.Data_Source_Statement = @"SELECT * FROM (" + DataWarehouse.Data_Source_Statement + @") AS DSRESULT " +
                        " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= " + DataWarehouse.Delta_Conditional_Source_Value + "" +
                        " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;

                    break;
                // Other types compare as quoted, escaped strings; an empty last value is compared
                // as ''.
                default:
                    DataWarehouse.Data_Source_Statement = @"SELECT * FROM (" + DataWarehouse.Data_Source_Statement + @") AS DSRESULT " +
                    " WHERE DSRESULT." + DSConstantArea.DeltaColumnCntrl + " >= '" + ToSqlLiteral(DataWarehouse.Delta_Conditional_Source_Value) + "'" +
                    " ORDER by DSRESULT." + DSConstantArea.DeltaColumnCntrl;
                    break;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted MySQL string literal.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            // Backslashes are doubled because MySQL treats them as escapes inside quoted strings
            // by default. Single quotes are doubled, so it's becomes it''s, and null gives an
            // empty string.
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion

        #region Transform / Formatting Source data type into Data Warehouse data base independent data type.

        /// <summary>
        /// Validation and gap filling for incorrect data types.
        /// </summary>
        /// <param name="sMpgColumn_Lgth"></param>
        /// <param name="sMpgColumn_Prcs"></param>
        /// <param name="sMpgColumn_Scle"></param>
        /// <param name="sMpgColumnDWTempType"></param>
        public static string SetTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, ref string sMpgColumn_Scle, out bool isDefault, string sMpgColumnDWTempType = "")
        {
            // Returns the SQL Server type for a provider type name and adjusts the ref length and
            // precision where a case needs it. isDefault starts false and is set only by the
            // fallback case.
            isDefault = false;
            var  popColumnDWTempType = "";
            // Matching ignores case and removes any "system." text, so lowercase MySqlDbType names
            // and the other spellings listed are all accepted.
            switch (sMpgColumnDWTempType.ToLower().Replace("system.", ""))
            {
                case "character varying":
                case "varchar":
                case "string":
                case "char":
                    // Lengths over 255 become varchar(max) with length "-1", so 300 gives
                    // varchar(max) and 50 gives varchar(50). A length that is not a plain integer
                    // makes Int64.Parse throw back to the caller.
                    if (Int64.Parse(sMpgColumn_Lgth) > 255)
                    {
                        // Forcing max size for columns larger than 255 characters
                        sMpgColumn_Lgth = "-1";
                        popColumnDWTempType = "varchar(max)";
                        break;
                    }
                    popColumnDWTempType = "varchar(" + sMpgColumn_Lgth + ")";
                    break;
                case "time":
                case "time without time zone":
                case "time with time zone":
                    // Time values are stored as text, and the length is set to match the
                    // varchar(40) so later size checks agree.
                    popColumnDWTempType = "varchar(40)";
                    sMpgColumn_Lgth = "40";
                    break;
                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone":
                case "timestamp":
                case "datetime":
                case "timestamptz":
                    // Every date and timestamp variant becomes datetime; the length is left as it
                    // came in.
                    popColumnDWTempType = "datetime";
                    break;
                case "boolean":
                case "bool":
                case "bit":
                    popColumnDWTempType = "bit";
                    break;
                case "smallserial":
                    popColumnDWTempType = "tinyint";
                    break;
                case "year":                    
                case "int2":
                case "smallint":
                    popColumnDWTempType = "smallint";
                    break;
                case "tinyint":
                    popColumnDWTempType = "tinyint";
                    break;
                case "integer":
                case "number":
                case "serial":
                case "int4":
                case "mediumint":
                case "int":
                case "int32":
                    popColumnDWTempType = "int";
                    break;
                case "blob":
                case "bytea":
                    popColumnDWTempType = "varbinary(max)";
                    break;
                case "geometry":
                    popColumnDWTempType = "varbinary(255)";
                    break;
                case "serial8":
                case "bigint":
                case "int8":
                case "bigserial":
                case "int64":
                    popColumnDWTempType = "bigint";
                    break;
                case "float4":
                case "real":
                    popColumnDWTempType = "real";
                    break;
                case "double":
                case "double precision":
                    popColumnDWTempType = "float";
                    break;
                case "uuid":
                    popColumnDWTempType = "uniqueidentifier";
                    break;
                case "numeric":
                    // Scale above 0 keeps both parts: precision 10 with scale 2 gives
                    // numeric(10,2), and scale 0 gives numeric(10). The scale must parse as a
                    // 16-bit integer.
                    if ((Convert.ToInt16(sMpgColumn_Scle)) > 0)
                    { popColumnDWTempType = "numeric(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")"; }
                    else
                        popColumnDWTempType = "numeric(" + sMpgColumn_Prcs + ")";
                    break;
                case "decimal":
                    // Same rule as numeric, e.g. decimal(10,2) or decimal(10).
                    if ((Convert.ToInt16(sMpgColumn_Scle)) > 0)
                    { popColumnDWTempType = "decimal(" + sMpgColumn_Prcs + "," + sMpgColumn_Scle + ")"; }
                    else
                        popColumnDWTempType = "decimal(" + sMpgColumn_Prcs + ")";
                    break;
                case "text":
                case "json":
                    // Length -1 marks the unlimited size, the same marker the long varchar case
                    // uses.
                    popColumnDWTempType = "varchar(max)";
                    sMpgColumn_Lgth = "-1"; // Default Size
                    break;
                default:
                    // Unlisted names fall back to varchar(255) with length 255 and precision 0.
                    // isDefault makes MappingNativeColumns log warning 01056 for the column.
                    popColumnDWTempType = "varchar(255)";
                    sMpgColumn_Lgth = "255"; // Default Size
                    sMpgColumn_Prcs = "0"; // Default Precision                    
                    isDefault = true;
                    break;
            }
            return popColumnDWTempType;
        }

        /// <summary>
        /// Row error handler that FillTargetTableMySqlData attaches to its adapter.
        /// </summary>
        private static void DataAdapter_FillError(object sender, FillErrorEventArgs e)
        {
            // Messages containing "convert" are not recorded. Any other message is recorded only
            // once, because the check skips a message already present in the shared result.
            if (!e.Errors.Message.ToLower().Contains("convert"))
            {
                if (!DataWarehouse.ComandResult.Contains("[DS ERROR : MySQL 0495] " + e.Errors.Message))
                {
                    DataWarehouse.SetMessageResult("[DS ERROR : MySQL 0495] Source Driver Converter : " + e.Errors.Message, true, e.Errors.Message);
                    Default.DSUtilLog("[DS ERROR : MySQL 0495] Data error during Fill: Source Driver Converter :" + e.Errors.Message, "", DSConstantArea.ETLExecutableName, 40, true);
                }
            }
            
            // Setting Continue keeps the fill going past the failing row instead of throwing out
            // of Fill.
            e.Continue = true;
        }

        #endregion
    }
}
