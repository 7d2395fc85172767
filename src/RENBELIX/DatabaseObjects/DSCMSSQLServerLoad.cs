using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using ds.tools.lib;
using static EvveRo.RENBELIX.DSToolkitBase;
using System.Collections;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Has only static methods and returns nothing. Results are read back from the ref DSStatement
    /// argument, the ref confirmation counter and the shared static members, so callers must
    /// inspect those after each call.
    /// </summary>
    public class DSCMSSQLServerLoad
    {
        //===============================================
        // Mapping metadata
        //=============================================== 
        public static void MappingNativeColumns(ref RENBELIX.Model.DSStatement stmCurr)
        {
            // Outer guard: any exception not handled by the inner blocks lands in the last catch
            // of this method, which reports it, logs it and marks the table as not mapped, so the
            // method never throws to its caller.
            try
            {
                // Collects the primary key columns of the statement's own table, each passed
                // through DSBracket, in key_ordinal order. The position in this list later becomes
                // the 1-based key number of a column, so the order of insertion matters.
                ArrayList primaryKeyColumns = new ArrayList();

                // Per-row buffers, overwritten for each column the catalog reader returns; they
                // are kept as strings because NormalizeLengthPrecisionScale adjusts them by ref
                // before they are parsed to int.
                string columns = string.Empty,
                    columnDataType = string.Empty,
                    columnName = string.Empty,
                    columnMaxLength = string.Empty,
                    columnPrecision = string.Empty,
                    columnScale = string.Empty;
                bool isNullable = false,
                    isPrimaryKey = false;
                // columnNr is incremented once per catalog row, giving 1, 2, 3, ... in column_id
                // order; primaryKeyColumnNr is 0 for a column that is not part of the key.
                int columnNr = 0,
                    primaryKeyColumnNr = 0;

                // The connection string is chosen by the statement's data source key; the same
                // string serves the probe connection and the metadata connection below.
                var connectionString = DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);

                // Candidate catalog batches, tried in list order; the first one whose reader
                // completes without an exception ends the loop further down, so earlier entries
                // take priority.
                List<string> listSqlCMD = new List<string>();

                // The first connection is opened only to prove the source is reachable and to
                // capture its server name; it is closed at the end of this using block before any
                // query runs. A failure here reports the data source name, clears bDSMappedTable
                // and returns without trying the catalog queries.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    try
                    {
                        conn.Open();

                        // DSinfo_SRVNAME is filled once from SqlConnection.DataSource, which is
                        // the server part of the connection string, and is left alone when
                        // something already set it.
                        if (String.IsNullOrEmpty(Default.DSinfo_SRVNAME))
                        {
                            Default.DSinfo_SRVNAME = conn.DataSource.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Error text carries the table being loaded, the configured data source
                        // name and the driver's message, separated by two line breaks.
                        LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR: SQLServer 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}",
                                                        LineNumber(46), Default.DSinfo_TableName, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name, DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, ex.Message), true, "");
                        Default.bDSMappedTable = false;
                        return;
                    }
                }

                // Cleared before mapping starts; the failure paths below pass Direct_Command to
                // DSUtilLog as the command text.
                MainConnector.DataWarehouse.Direct_Command = string.Empty;
                string _mounting_foot_step = string.Empty;

                //------------------------------------
                // Select field reading start
                if (stmCurr.Work_StatementTemp.ToUpper().StartsWith("SELECT"))
                {
                    // SELECT TOP(000) ... INTO creates a local temp table with the result's
                    // columns and types but no rows, so the source query is described without
                    // moving data. The test looks at Work_StatementTemp, but the text wrapped is
                    // Work_LoadStatement. For example, with TableName_Out "Sales" the batch
                    // creates #Sales from (statement) AS [CLONE_Sales].
                    _mounting_foot_step = "SELECT TOP(000) * into [#" + DSDataWarehouse.TableName_Out + "] FROM (" + stmCurr.Work_LoadStatement + ") AS [CLONE_" + DSDataWarehouse.TableName_Out + "]";
                    // One batch does three things: drop a leftover temp table of the same name,
                    // create it again through the TOP(0) clone, then read its columns from tempdb
                    // catalog views joined to sys.types. Index views are left-joined and COALESCE
                    // turns a missing is_primary_key into 0; a table made by SELECT ... INTO has
                    // no indexes, so here key numbering relies on primaryKeyColumns. ORDER BY
                    // c.column_id keeps the source column order.
                    listSqlCMD.Add(@"IF OBJECT_ID(N'tempdb..#" + DSQuotMarks(DSDataWarehouse.TableName_Out) + @"', N'U') IS NOT NULL 
                                                    DROP TABLE[#" + DSDataWarehouse.TableName_Out + @"];
                                                 " + _mounting_foot_step + @";
                                                 SELECT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision,
                                                          c.scale ,c.is_nullable,COALESCE(i.is_primary_key, 0) 'Primary Key'
                                                      FROM tempdb.sys.columns c  INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id
                                                        LEFT OUTER JOIN tempdb.sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id
                                                        LEFT OUTER JOIN tempdb.sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id
                                                            WHERE c.object_id = OBJECT_ID('tempdb.dbo.[#" + DSQuotMarks(DSDataWarehouse.TableName_Out) + @"]') ORDER BY c.column_id;");
                }
                else if ((stmCurr.Work_StatementTemp.ToUpper().StartsWith("WITH")
                        & (stmCurr.Work_StatementTemp.ToUpper().Contains("SELECT "))
                        && stmCurr.Work_StatementTemp.ToUpper().IndexOf("SELECT ") != stmCurr.Work_StatementTemp.ToUpper().LastIndexOf("SELECT ")))
                {
                    // A WITH statement can only be cloned from its final query, because a CTE
                    // header cannot sit inside a derived table. The branch requires at least two
                    // distinct "SELECT " positions in the statement, that is, a CTE body plus an
                    // outer query.
                    int _start_point = 0;
                    _start_point = stmCurr.Work_LoadStatement.ToUpper().LastIndexOf("SELECT ");

                    // DSReplace inserts '|' before each "SELECT " regardless of case, so splitting
                    // yields the text before the first SELECT at index 0, followed by one piece
                    // per SELECT. For "WITH a AS (SELECT x FROM t) SELECT x FROM a" the pieces are
                    // "WITH a AS (", "SELECT x FROM t) " and "SELECT x FROM a".
                    var listComands = DSReplace(stmCurr.Work_LoadStatement, "SELECT ", "|SELECT ", StringComparison.CurrentCultureIgnoreCase).Split('|').ToList();
                    // Walks from the last SELECT piece backwards and stops before index 2, so
                    // index 1 (the first SELECT, inside the first CTE) is never used as the split
                    // point. With the three pieces of the example, only index 2 is tried; each
                    // index adds one candidate batch.
                    for (var _middel_point = listComands.Count - 1; _middel_point >= 2; _middel_point--)
                    {
                        // Both strings are upper-cased so the piece is found in the original
                        // statement whatever its case; everything before that position is kept as
                        // the CTE header of the candidate.
                        _start_point = stmCurr.Work_LoadStatement.ToUpper().IndexOf(listComands[_middel_point].ToUpper());
                        // The candidate is the CTE header, followed by a TOP(0) clone of
                        // everything from the split point onward. TrimEnd(';') removes trailing
                        // semicolons so the tail can sit inside the parentheses of the derived
                        // table. The composed text is then passed through
                        // DSCMapping.Light_Statement. In the example the tail is "SELECT x FROM
                        // a".
                        _mounting_foot_step = DSCMapping.Light_Statement(stmCurr.Work_LoadStatement.Substring(0, _start_point)
                                                           + @" 
                                            SELECT TOP(000) * into [#" + DSDataWarehouse.TableName_Out + @"] 
                                            FROM (" + stmCurr.Work_LoadStatement.Substring(_start_point).TrimEnd(';') + ") AS [CLONE_" + DSDataWarehouse.TableName_Out + "];");

                        // Same drop, clone and catalog read as the SELECT branch, built once per
                        // split point so a later candidate is tried when an earlier one fails to
                        // compile.
                        listSqlCMD.Add(@"IF OBJECT_ID(N'tempdb..#" + DSDataWarehouse.TableName_Out + @"', N'U') IS NOT NULL 
                                                        DROP TABLE [#" + DSDataWarehouse.TableName_Out + @"];
                                                        " + _mounting_foot_step + @";
                                                        SELECT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision, 
                                                                    c.scale ,c.is_nullable,COALESCE(i.is_primary_key, 0) 'Primary Key' 
                                                             FROM tempdb.sys.columns c  INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id 
                                                                LEFT OUTER JOIN tempdb.sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id 
                                                                LEFT OUTER JOIN tempdb.sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id 
                                                                    WHERE c.object_id = OBJECT_ID('tempdb.dbo.[#" + DSQuotMarks(DSDataWarehouse.TableName_Out) + @"]') ORDER BY c.column_id;");
                    }
                }
                else
                {
                    //-------------------------------------------------------------------------------
                    // Read data types    
                    listSqlCMD.Add(@"SELECT DISTINCT c.name 'Column Name',t.Name 'Data type',c.max_length 'Max Length',c.precision ,c.scale ,c.is_nullable,MAX(CAST(COALESCE(i.is_primary_key, 0) AS int)) 'Primary Key'
                                                    FROM  sys.columns c 
                                                        INNER JOIN  sys.types t ON c.user_type_id = t.user_type_id
                                                            LEFT OUTER JOIN sys.index_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id
                                                            LEFT OUTER JOIN sys.indexes i ON ic.object_id = i.object_id AND ic.index_id = i.index_id
                                                            WHERE c.object_id = OBJECT_ID('" + DSQuotMarks(DSDataWarehouse.TableName_Out) + @"')
                                                            GROUP BY c.name, t.Name, c.max_length, c.precision, c.scale, c.is_nullable
                                                            ORDER BY 7 desc,1");
                }


                // The second connection runs the key lookup and the candidate batches. Statements
                // that start with neither SELECT nor qualifying WITH get one candidate instead: a
                // sys.columns read of the object named by TableName_Out. That read groups away the
                // duplicate rows produced by several indexes, takes MAX of is_primary_key cast to
                // int, and orders key columns first and then by name.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        // When the driver's message names the temp table, the failure came from
                        // the cloned statement, so the text is marked as a syntax or component
                        // problem rather than a plain connection fault.
                        string Message = ex.Message;
                        if (Message.Contains("#" + DSDataWarehouse.TableName_Out))
                        {
                            Message = "Invalid syntax or components: " + ex.Message;
                        }
                        LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR :  5555].{0}] Connection failed while mapping table: {1} - {2}",
                                                                                                               LineNumber()
                                                                                                              , Default.DSinfo_TableName
                                                                                                              , Message), true, "");
                        Default.bDSMappedTable = false;
                        return;
                    }

                    try
                    {
                        // Becomes true only when one candidate's reader is read to its end; if
                        // every candidate throws, the table is marked as not mapped after the
                        // loop.
                        bool candidateMapped = false;
                        // A CommandTimeout of 0 lets the catalog batches and the key lookup run
                        // without a time limit. One command object is reused, with only
                        // CommandText changed per query.
                        using (var cmd = new SqlCommand("", conn) { CommandTimeout = 0 })
                        {
                            SqlDataReader SqlDReader = null;

                            // The key lookup is best effort: any exception, such as an unknown
                            // object name, is swallowed, and primaryKeyColumns keeps whatever was
                            // read, possibly nothing, so every column then gets key number 0.
                            try
                            {
                                // Create mapping of primary keys
                                var _tableName = string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) ? stmCurr.vStatement_DsTableName : stmCurr.vStatement_DsSchemaName + "." + stmCurr.vStatement_DsTableName;
                                // The name is the table alone or schema.table; when both parts are
                                // empty there is nothing for OBJECT_ID to resolve, so the lookup
                                // is skipped.
                                if (!string.IsNullOrEmpty(_tableName))
                                {
                                    // Reads only the primary key index of the statement's own
                                    // table, joined down to the column names, ordered by key
                                    // position so list order equals key order.
                                    cmd.CommandText = @"select s.name as SchemaName, t.name as TableName, tc.name as ColumnName, ic.key_ordinal as KeyOrderNr
                                                        from
                                                            sys.schemas s
                                                            inner join sys.tables t on s.schema_id=t.schema_id
                                                            inner join sys.indexes i on t.object_id=i.object_id
                                                            inner join sys.index_columns ic on i.object_id=ic.object_id and i.index_id=ic.index_id
                                                            inner join sys.columns tc on ic.object_id=tc.object_id and ic.column_id=tc.column_id
                                                        where i.is_primary_key=1 and i.object_id = OBJECT_ID('" + DSQuotMarks(_tableName) + "') order by ic.key_ordinal";

                                    SqlDReader = cmd.ExecuteReader();
                                    while (SqlDReader.Read())
                                    {
                                        // Names go through DSBracket so that the later IndexOf
                                        // compares them in the same form as the catalog column
                                        // names, which pass through DSBracket too.
                                        primaryKeyColumns.Add(DSBracket(SqlDReader["ColumnName"].ToString()));
                                    }
                                    // The reader must be closed before the same command and
                                    // connection execute the next batch, because the connection
                                    // does not allow a second open reader.
                                    SqlDReader.Close();
                                }
                            }
                            catch { }

                            // Each candidate is tried in turn. A failure logs error 01055 with the
                            // load statement and moves on, while a success breaks out, so at most
                            // one candidate feeds MappingColumns completely.
                            foreach (var _cmd in listSqlCMD)
                            {
                                try
                                {
                                    //---------------------------------------------
                                    // Command for execution
                                    cmd.CommandText = _cmd;
                                    // In these batches the DROP and SELECT ... INTO return no
                                    // result set, so the reader's first result is the catalog
                                    // query; column ordinals 0 to 6 follow its select list.
                                    SqlDReader = cmd.ExecuteReader();

                                    //---------------------------------------------
                                    // Reset Out Put table            
                                    DSCMapping.DisplayInfoStructure(0, "");

                                    while (SqlDReader.Read())
                                    {
                                        // Values are read by ordinal: name, type, max_length,
                                        // precision, scale, is_nullable and the key flag. The type
                                        // name is upper-cased so later type checks can compare in
                                        // one case.
                                        columnName = SqlDReader.GetValue(0).ToString();
                                        columnDataType = SqlDReader.GetValue(1).ToString().ToUpper();
                                        columnMaxLength = SqlDReader.GetValue(2).ToString();
                                        columnPrecision = SqlDReader.GetValue(3).ToString();
                                        columnScale = SqlDReader.GetValue(4).ToString();
                                        // Comparing the boxed value with true gives false for
                                        // DBNull as well as for 0.
                                        isNullable = SqlDReader.GetValue(5).Equals(true);

                                        // Convert.ToBoolean accepts both the bit from the
                                        // temp-table query and the int produced by MAX(CAST(... AS
                                        // int)) in the table query; any nonzero value means a key
                                        // column.
                                        isPrimaryKey = Convert.ToBoolean(SqlDReader.GetValue(6));

                                        // The upper-cased type name is passed twice to
                                        // MappingColumns, once as the column text and once as the
                                        // data type.
                                        columns = columnDataType;

                                        columnNr++;

                                        // The column's 1-based position in the key list. With keys
                                        // ["OrderId", "LineNo"] after DSBracket, column LineNo
                                        // gives IndexOf 1, so key number 2; a column not in the
                                        // list gives -1 + 1 = 0, the same as when no keys were
                                        // found.
                                        primaryKeyColumnNr = primaryKeyColumns.Count > 0 ? primaryKeyColumns.IndexOf(DSBracket(columnName)) + 1 : 0;

                                        // Adjusts max length, precision and scale by ref before
                                        // int.Parse. A value that still does not parse throws,
                                        // which abandons this candidate in the catch below and
                                        // moves on to the next one.
                                        DSCMapping.NormalizeLengthPrecisionScale(ref columnScale, ref columnPrecision, ref columnMaxLength);

                                        DSCMapping.MappingColumns(ref stmCurr
                                                       , columnNr
                                                       , columnName
                                                       , columns
                                                       , columnDataType
                                                       , int.Parse(columnMaxLength)
                                                       , int.Parse(columnPrecision)
                                                       , int.Parse(columnScale)
                                                       , isPrimaryKey
                                                       , primaryKeyColumnNr);
                                    }

                                    // Closing here, after every row has been handed to
                                    // MappingColumns, frees the connection; only then is the
                                    // candidate counted as mapped and the loop left.
                                    SqlDReader.Close();

                                    candidateMapped = true;
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // Reports the failing candidate with TableName_Out and the
                                    // full load statement; there is no return, so the loop goes on
                                    // to the next candidate.
                                    LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01055.{0}] The Table ({1}) failed during the mapping : Invalid syntax or components: {2} {3}'{4}'"
                                                                                                      , LineNumber()
                                                                                                      , DSDataWarehouse.TableName_Out
                                                                                                      , ex.Message
                                                                                                      , DSConstantArea.gAppCstLineSkip
                                                                                                      , stmCurr.Work_LoadStatement), true, "");
                                }
                            }
                        }

                        //---------------------------------------------
                        // Reset Out Put table            
                        if (!candidateMapped)
                        {
                            // No candidate completed, so bDSMappedTable is cleared. The display
                            // call below still runs, so the output structure display is finished
                            // in both outcomes.
                            Default.bDSMappedTable = false;
                        }
                        DSCMapping.DisplayInfoStructure(2, "");
                    }
                    catch (Exception ex)
                    {
                        // Catches failures outside the per-candidate handling, such as creating
                        // the command. It reports error 01052 with the load statement, logs it,
                        // clears bDSMappedTable and returns.
                        LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01052.{0}] The query failed during table mapping. :{1}.{2}invalid syntax or components: {3} {4}'{5}'{6}"
                                                                                                      , LineNumber()
                                                                                                      , Default.DSinfo_TableName
                                                                                                      , DSConstantArea.gAppCstLineSkip
                                                                                                      , ex.Message
                                                                                                      , DSConstantArea.gAppCstLineSkip
                                                                                                      , stmCurr.Work_LoadStatement
                                                                                                      , DSConstantArea.gAppCstLineSkip), true, "");

                        // Writes the merged command result to the utility log, with Direct_Command
                        // as the command text; Direct_Command was cleared earlier in this method.
                        Default.DSUtilLog("            " + LoadControl.RefreshControl.ComandResult, MainConnector.DataWarehouse.Direct_Command, DSConstantArea.ETLExecutableName, 1, false, false, false, false, 0, 0);

                        Default.bDSMappedTable = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Last-resort handler for the whole method, for example a missing data source key
                // in dicDataSource. It reports and logs the same way as the inner handler and
                // clears bDSMappedTable.
                LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01052.{0}] The query failed during table mapping. :{1}.{2}invalid syntax or components: {3} {4}'{5}'"
                                                                                                                  , LineNumber()
                                                                                                                  , Default.DSinfo_TableName
                                                                                                                  , DSConstantArea.gAppCstLineSkip
                                                                                                                  , ex.Message
                                                                                                                  , DSConstantArea.gAppCstLineSkip
                                                                                                                  , stmCurr.Work_LoadStatement), true, "");

                Default.DSUtilLog("            " + LoadControl.RefreshControl.ComandResult, MainConnector.DataWarehouse.Direct_Command, DSConstantArea.ETLExecutableName, 1, false, false, false, false, 0, 0);

                Default.bDSMappedTable = false;
            }
        }

        //=============================================== 
        // Bulk: Copy temp to Fact table
        // reference https://docs.microsoft.com/pt-br/dotnet/api/system.data.sqlclient.sqlbulkcopy?view=netframework-4.7.2
        //=============================================== 
        public static void ExecuteBulkCopy(ref RENBELIX.Model.DSStatement stmCurr
                                     , string LocalComandResult
                                     , ref int DSBulkCopyConfirm
                                     , string Load_Definition_ColumnCID
                                     , string Load_Name_ColumnCID
                                     , string Load_Content_ColumnCID)
        {

            // Counts passes of the outer loop. The server-side insert paths run only on pass 1,
            // and the bulk-copy path sets attempt to 3 to stop a second remapping retry.
            int attempt = 0;
            // Turns on the "CID" load mode, in which extra columns from the Load_*_ColumnCID
            // arguments are added to the temp table and the insert. On pass 1 it may be set; if
            // that pass does not confirm, the loop starts again, the first branch below clears it
            // and rebuilds the _Temp table without the extra columns, and the mode stays off for
            // every later pass.
            bool enableTableLockOnInsert = false;
            // Starts from the data source's BulkCopyColumnMappings setting; the error handling
            // below flips it when the server reports a column-mapping problem.
            bool SchemaMapping = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;
            // Separator placed between the insert columns and the CID name/content lists: "," when
            // Load_Name_ColumnCID has text, otherwise empty, so a missing CID list leaves no
            // dangling comma.
            string _bulkInsertDetailColumnsHistory = (string.IsNullOrEmpty(Load_Name_ColumnCID) ? "" : ",");
            // Result of DSCMapping.ColumnConsistencyTest on the reader's field count against the
            // mapped column count. When it is false, an InvalidOperationException from the bulk
            // copy is sent to the remapping path.
            bool Direct_Command_Run;

            // Outer retry loop. It ends with break after a source connection failure or when no
            // retry rule below applies; it restarts when CID mode failed or when a syntax failure
            // allows falling back to the light statement.
            while (true)
            {
                attempt++;

                String currentDataInstance = string.Empty,
                    sourceDataInstance = string.Empty,
                    currentDataBase = string.Empty;
                // Connection string of the source data source; the source-side bulk-copy reader
                // also uses it.
                var connectionString = DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);

                //---------------------------------------
                // Prepare temporary tables before delta analysis
                if (enableTableLockOnInsert)
                {
                    // Reached only on a pass after CID mode was tried: the mode is switched off
                    // and [schema].[TableName_Out_Temp] is dropped and created again from
                    // Work_LoadTempStructure alone, without the CID definition columns.
                    // MarksEndBatchBlocks separates the drop batch from the create batch.
                    enableTableLockOnInsert = false;
                    MainConnector.DataWarehouse.ExecuteNonQuery(@"
                            " + LoadControl.RefreshControl.IF_Exist_Object_Table(DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "_Temp] " + DSConstantArea.MarksEndBatchBlocks + @"
                            " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "_Temp] (" + stmCurr.Work_LoadTempStructure + ");"
                            , MainConnector.DataWarehouse.SQLCommandTimeoutSeconds
                            , MainConnector.DataWarehouse.LogOn
                            , MainConnector.DataWarehouse.RetryCommand_On
                            , MainConnector.DataWarehouse.ProcessWait_Off);
                }
                else if (LoadControl.RefreshControl.Work_JobType == 1 && attempt == 1)
                {
                    // CID mode is chosen only on pass 1 of a refresh with Work_JobType 1, only
                    // when a CID definition is given or the source is data source key 1, and only
                    // for a statement that DSCMapping.IsQueryComplex does not flag.
                    if (!String.IsNullOrEmpty(Load_Definition_ColumnCID) || stmCurr.vStatement_DataSource_Key == 1)
                    {
                        if (!DSCMapping.IsQueryComplex(LoadControl.RefreshControl.Data_Source_Statement, stmCurr))
                        {
                            enableTableLockOnInsert = true;
                        }
                    }
                }

                // Configured names are loaded first: the source instance and database, and the
                // instance of data source key 1, which is used as the destination instance in the
                // comparisons below.
                if (!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName))
                {
                    sourceDataInstance = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName;
                }

                if (!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Databasename))
                {
                    currentDataBase = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Databasename;
                }

                if (!string.IsNullOrEmpty(Default.dicDataSource[1].vDataSource_InstanceName))
                {
                    currentDataInstance = Default.dicDataSource[1].vDataSource_InstanceName;
                }

                string _workStatus;
                // Both tests check the same configured value, so this block runs only when the
                // source has no configured instance name. Live connections are then used to find
                // out where the source and warehouse really are.
                if (String.IsNullOrEmpty(sourceDataInstance) && String.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName))
                {
                    // Validate source connection

                    using (SqlConnection connSource = new SqlConnection(connectionString))
                    {
                        // Opening the source also records the data source as Connected.
                        try
                        {
                            // Source Connection
                            connSource.Open();
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                            {
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                            }
                        }
                        catch (Exception ex)
                        {
                            // LocalComandResult is a by-value parameter, so text appended here is
                            // local to this call; it feeds MergeMessageResult and the retry rules
                            // at the end of the loop.
                            LocalComandResult += "[DS ERROR : 0306." + LineNumber() + "] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip;

                            // A source that cannot be reached ends the whole method: the
                            // confirmation becomes -1, bDSMappedTable is cleared and the break
                            // leaves the outer retry loop.
                            DSBulkCopyConfirm = -1;

                            LoadControl.RefreshControl.MergeMessageResult(string.Format("[DS ERROR: SQLServer 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}- {5}",
                                                            LineNumber(), Default.DSinfo_TableName, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name, DSConstantArea.gAppCstLineBreak, DSConstantArea.gAppCstLineBreak, ex.Message), true, "");

                            Default.bDSMappedTable = false;
                            break;
                        }

                        // Destination connection
                        using (SqlConnection connDest = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            try
                            {
                                // The destination is the warehouse connection string. An open
                                // failure is reported and sets the confirmation to -1, which keeps
                                // the bulk-copy block below from running.
                                connDest.Open();
                            }
                            catch (Exception ex)
                            {
                                LocalComandResult += "[DS ERROR : 0307.7407] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;

                                LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false, "");

                                DSBulkCopyConfirm = -1;
                            }

                            try
                            {
                                // ThrowIfCancellationRequested throws only when cancellation was
                                // requested. The catch turns that into confirmation -1, and the
                                // finally writes the cancellation notice to the log.
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                DSBulkCopyConfirm = -1;
                            }
                            finally
                            {
                                if (Default.cancelToken.Token.IsCancellationRequested)
                                {
                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                }
                            }

                            // Validate connections and if bulk insert process should be done by param or fast load
                            string _destWorkStatus = connDest.WorkstationId;
                            // Replaces the configured names with the live values: instance names
                            // from SqlConnection.DataSource, and the source database name through
                            // DSBracket. _workStatus keeps the source workstation id.
                            currentDataInstance = connDest.DataSource;
                            _workStatus = connSource.WorkstationId;
                            currentDataBase = DSBracket(connSource.Database);
                            sourceDataInstance = connSource.DataSource;

                            // Slow load / Auto Count
                            if (stmCurr.vStatement_DataSource_Key == 1 && !LoadControl.RefreshControl.Data_Source_Statement.ToUpper().Contains(DSBracket(DSDataWarehouse.DefaultSchemaName_Out.ToUpper())))
                            {
                                // When the source is data source key 1 and its statement does not
                                // already contain the bracketed default output schema, that schema
                                // is appended to the database prefix used for qualifying table
                                // names in the direct insert.
                                currentDataBase += '.' + DSBracket(DSDataWarehouse.DefaultSchemaName_Out);
                            }

                            // Normalizing SqlClient infor
                            if (_destWorkStatus.ToLower() == _workStatus.ToLower()
                                && !string.IsNullOrEmpty(currentDataInstance) && (currentDataInstance.ToLower() != sourceDataInstance.ToLower()))
                            {
                                // Runs when both connections report the same workstation id but
                                // different data source strings, so two spellings of one server
                                // can be compared by the name the servers report. @@SERVERNAME can
                                // be NULL, which turns into an empty string, and
                                // SERVERPROPERTY('MACHINENAME') is used instead. Any error is
                                // ignored and the connection strings' names are kept.
                                try
                                {
                                    currentDataInstance = new SqlCommand("SELECT @@SERVERNAME AS 'Server Name'", connDest) { CommandTimeout = MainConnector.DataWarehouse.SQLCommandTimeoutSeconds }.ExecuteScalar().ToString();
                                    if (string.IsNullOrEmpty(currentDataInstance)) currentDataInstance = new SqlCommand("SELECT SERVERPROPERTY('MACHINENAME')  AS 'Server Name'"
                                                                                                                       , connDest) { CommandTimeout = MainConnector.DataWarehouse.SQLCommandTimeoutSeconds }.ExecuteScalar().ToString();

                                    sourceDataInstance = new SqlCommand("SELECT @@SERVERNAME AS 'Server Name'", connSource) { CommandTimeout = MainConnector.DataWarehouse.SQLCommandTimeoutSeconds }.ExecuteScalar().ToString();
                                    if (string.IsNullOrEmpty(sourceDataInstance)) sourceDataInstance = new SqlCommand("SELECT SERVERPROPERTY('MACHINENAME')  AS 'Server Name'"
                                                                                                                        , connSource) { CommandTimeout = MainConnector.DataWarehouse.SQLCommandTimeoutSeconds }.ExecuteScalar().ToString();
                                }
                                catch { }
                            }

                            // SqlClient Credential
                            try
                            {
                                // When a SqlCredential is attached to a connection, its text is
                                // appended to that connection's instance name; without one the
                                // names are left unchanged. Any error here is ignored.
                                currentDataInstance +=
                                   connDest.Credential == null ? ""
                                   : String.Format(" - {0} ", connDest.Credential);

                                sourceDataInstance +=
                                   connSource.Credential == null ? ""
                                   : String.Format(" - {0} ", connSource.Credential);
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                //------------------------------------
                // Prepare Temporary Table
                if (enableTableLockOnInsert)
                {
                    // In CID mode the output temp table [schema].[TableName_Out_Temp] is rebuilt
                    // with the CID definition columns in front of Work_LoadTempStructure, so the
                    // inserts below can fill those extra columns.
                    MainConnector.DataWarehouse.ExecuteNonQuery(@"
                            " + LoadControl.RefreshControl.IF_Exist_Object_Table(DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "_Temp] " + DSConstantArea.MarksEndBatchBlocks + @"
                            " + LoadControl.RefreshControl.IF_NOT_Exist_Object_Table(DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "_Temp] (" + Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");"
                            , MainConnector.DataWarehouse.SQLCommandTimeoutSeconds
                            , MainConnector.DataWarehouse.LogOn
                            , MainConnector.DataWarehouse.RetryCommand_On
                            , MainConnector.DataWarehouse.ProcessWait_Off);
                }

                // The server-side insert paths are tried only on the first pass; retries go
                // straight to the bulk copy.
                if (attempt == 1)
                {
                    // The warehouse can run the insert itself only when the source is the
                    // warehouse, or when the normalized instance names (lower-cased, brackets
                    // removed) match.
                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW || DSLowerUnBracket(currentDataInstance) == DSLowerUnBracket(sourceDataInstance))
                    {
                        // The simple INSERT ... SELECT is used only when the statement, with
                        // spaces removed, contains the insert column list with spaces removed,
                        // does not start with WITH, and does not select with an asterisk column
                        // list; otherwise the columns could not be paired safely by position.
                        if (LoadControl.RefreshControl.Data_Source_Statement.Replace(" ", "").Contains(stmCurr.Work_LoadInsertColumns.Replace(" ", ""))
                               && !LoadControl.RefreshControl.Data_Source_Statement.TrimStart().ToLower().StartsWith("with") // MSSQL and PostgreSQL
                               && !DSCMapping.IsAsteriskColumnList(stmCurr.Work_LoadStatement)
                          )
                        {
                            // Inserts the statement's rows straight into
                            // [schema].[TableName_Out_Temp] WITH (TABLOCK), listing the columns
                            // explicitly so positions match Work_LoadInsertColumns.
                            string _mouting_foot_step = @"Insert into [" + DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"].[" + DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp] WITH (TABLOCK) (" + stmCurr.Work_LoadInsertColumns + @") 
                                                 " + LoadControl.RefreshControl.Data_Source_Statement + ";";
                            // Only run when the source is the warehouse itself; a same-instance
                            // source goes on to the name-rewriting paths below.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW)
                            {
                                if (MainConnector.DataWarehouse.ExecuteNonQuery(_mouting_foot_step, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                                {
                                    // Success is confirmed by counting rows in the _Temp table.
                                    // Zero rows leaves the confirmation at 0, so the rewriting
                                    // paths and then the bulk copy still get their chance.
                                    var CountTmpLines = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");
                                    if (CountTmpLines > 0)
                                    {
                                        DSBulkCopyConfirm = 1;
                                        LoadControl.RefreshControl.DSBulkCopy_RowCount = stmCurr.Work_LoadRowCount = CountTmpLines;
                                        Default.DSUtilLog(String.Format("            Direct Command! {0} rows loaded.", CountTmpLines), _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                    }
                                }
                                else
                                {
                                    Default.DSUtilLog("            " + "Direct command failure!", _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                }
                            }

                            // Fallback when the plain insert was not confirmed. On this first pass
                            // attempt < 2 always holds, so the real filters are that
                            // IsQueryComplex returns false and, below, that the statement does not
                            // join with ON.
                            if (DSBulkCopyConfirm != 1
                                    && attempt < 2 && !DSCMapping.IsQueryComplex(LoadControl.RefreshControl.Data_Source_Statement, stmCurr))
                            {
                                if (!(LoadControl.RefreshControl.Data_Source_Statement.ToUpper().Contains(" JOIN ")
                                     && LoadControl.RefreshControl.Data_Source_Statement.ToUpper().Contains(" ON ")
                                    ))
                                {
                                    // Needs either a configured source instance or live instance
                                    // names that match, so that three-part names built from
                                    // currentDataBase resolve on the warehouse server.
                                    if (!String.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName)
                                        || (!string.IsNullOrEmpty(currentDataInstance) && DSLowerUnBracket(currentDataInstance) == DSLowerUnBracket(sourceDataInstance))
                                        )
                                    {
                                        // Stores the detected names in dicDataSource, but only
                                        // where they are empty, so later passes and later
                                        // statements on the same source reuse them without probing
                                        // connections again.
                                        if (string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName))
                                        {
                                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_InstanceName = sourceDataInstance;
                                        }

                                        if (string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Databasename))
                                        {
                                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Databasename = currentDataBase;
                                        }

                                        if (string.IsNullOrEmpty(Default.dicDataSource[1].vDataSource_InstanceName))
                                        {
                                            Default.dicDataSource[1].vDataSource_InstanceName = currentDataInstance;
                                        }

                                        // posJpin will hold the split point after the last FROM
                                        // keyword; UnionSelect will hold the outer SELECT of a
                                        // WITH statement.
                                        int posJpin = 0;
                                        string _workCommand = LoadControl.RefreshControl.Data_Source_Statement;

                                        String UnionSelect = String.Empty;

                                        // This part of the command refers to the command that can use the local instance
                                        if (_workCommand.ToUpper().StartsWith("WITH"))
                                        {
                                            // Spacing around FROM and JOIN is normalized so the
                                            // later " FROM " and " JOIN " searches and
                                            // replacements see one space on each side. Each loop
                                            // repeats until no match remains, so "FROM    t" ends
                                            // as "FROM t" and "]FROM[" ends as "] FROM [".
                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "FROM  ", "FROM ", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("FROM  "));

                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "FROM[", "FROM [", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("FROM["));

                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "]FROM", "] FROM", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("]FROM"));

                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "JOIN  ", "JOIN ", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("JOIN  "));

                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "JOIN[", "JOIN [", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("JOIN["));

                                            do
                                            {
                                                _workCommand = DSReplace(_workCommand, "]JOIN", "] JOIN", StringComparison.CurrentCultureIgnoreCase);
                                            } while (_workCommand.ToUpper().Contains("]JOIN"));


                                            // For a WITH statement the text is cut at the last
                                            // SELECT: UnionSelect keeps the outer query and
                                            // _workCommand keeps only the CTE header, so the
                                            // INSERT can be placed between them.
                                            UnionSelect = _workCommand.Substring(_workCommand.ToUpper().LastIndexOf("SELECT"));
                                            _workCommand = _workCommand.Substring(0, _workCommand.ToUpper().LastIndexOf("SELECT"));
                                        }

                                        // posJpin points at the character just after the FROM
                                        // keyword, whichever pattern matches, and LastIndexOf
                                        // picks the last FROM. For "SELECT a, b FROM t", " FROM "
                                        // is at 11, so posJpin is 16: leftJoin is "SELECT a, b
                                        // FROM", rigthJoin is "t", and posJpin - 5 = 11 splits the
                                        // text into "SELECT a, b" and " FROM t".
                                        if (_workCommand.ToUpper().Contains("]FROM ["))
                                        {
                                            posJpin = _workCommand.ToUpper().LastIndexOf("]FROM [") + 5;
                                        }
                                        else if (_workCommand.ToUpper().Contains(" FROM ["))
                                        {
                                            posJpin = _workCommand.ToUpper().LastIndexOf(" FROM [") + 5;
                                        }
                                        else if (_workCommand.ToUpper().Contains(" FROM "))
                                        {
                                            posJpin = _workCommand.ToUpper().LastIndexOf(" FROM ") + 5;
                                        }

                                        _mouting_foot_step = String.Empty;
                                        // A posJpin of 0 means no FROM was found; then no
                                        // rewriting is attempted and the bulk copy path decides.
                                        if (posJpin != 0)
                                        {
                                            string rigthJoin = _workCommand.Substring(posJpin).TrimStart();
                                            string leftJoin = _workCommand.Substring(0, posJpin);

                                            // With the warehouse as source, the statement already
                                            // names warehouse tables, so it runs unchanged and
                                            // inserts straight into Output_TableName.
                                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW)
                                            {
                                                if (string.IsNullOrEmpty(UnionSelect))
                                                {

                                                    // CID variant for a plain SELECT: the CID names are
                                                    // appended to the insert column list and the CID
                                                    // contents to the select list just before FROM. With
                                                    // columns "a, b" and source "SELECT a, b FROM t"
                                                    // this gives roughly "Insert into out (a, b, names)
                                                    // SELECT a, b, contents FROM t;". TrimEnd(',')
                                                    // removes a trailing comma from each CID list.
                                                    if (enableTableLockOnInsert && _workCommand.ToUpper().Trim().StartsWith("SELECT"))
                                                    {
                                                        _mouting_foot_step = @"
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + _bulkInsertDetailColumnsHistory + Load_Name_ColumnCID.TrimEnd(',') + @") 
                                                " + _workCommand.Substring(0, posJpin - 5) + _bulkInsertDetailColumnsHistory + Load_Content_ColumnCID.TrimEnd(',') + _workCommand.Substring(posJpin - 5) + ";";
                                                    }
                                                    else
                                                    {
                                                        _mouting_foot_step = "Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + ") " + _workCommand + ";";
                                                    }
                                                }
                                                else
                                                {
                                                    // CID variant with a CTE: the header comes first,
                                                    // then the INSERT, then the outer query with the CID
                                                    // contents placed right after its SELECT keyword.
                                                    // IndexOf("SELECT") + 7 skips the keyword and one
                                                    // following character. Here the CID lists come
                                                    // first, so they are used untrimmed and the insert
                                                    // column list is trimmed instead.
                                                    if (enableTableLockOnInsert && UnionSelect.ToUpper().Trim().StartsWith("SELECT"))
                                                    {
                                                        _mouting_foot_step = _workCommand + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + Load_Name_ColumnCID + stmCurr.Work_LoadInsertColumns.TrimEnd(',') + @") 
                                                 SELECT " + Load_Content_ColumnCID + UnionSelect.Substring(UnionSelect.ToUpper().IndexOf("SELECT") + 7) + ";";
                                                    }
                                                    else
                                                    {
                                                        _mouting_foot_step = _workCommand + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + @") 
                                                 " + UnionSelect + ";";
                                                    }
                                                }

                                                // ExecuteNonQuery returning true is taken as success
                                                // here; the row count check further down can still
                                                // reset the confirmation.
                                                if (MainConnector.DataWarehouse.ExecuteNonQuery(_mouting_foot_step, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                                                {
                                                    DSBulkCopyConfirm = 1;
                                                }
                                            }

                                            // Used when the source is not the warehouse or the
                                            // direct insert failed: tables are qualified with
                                            // currentDataBase + ".[dbo]." so the warehouse can
                                            // read the source database by three-part name. This is
                                            // skipped when the database prefix or the FROM tail
                                            // already mentions dbo. For example, prefix "[Stage]"
                                            // turns "t JOIN u ON ..." into "[Stage].[dbo].t JOIN
                                            // [Stage].[dbo].u ON ...".
                                            if (DSBulkCopyConfirm != 1)
                                            {
                                                if (!currentDataBase.ToUpper().Contains("[DBO]")
                                                    && !rigthJoin.ToUpper().Contains("[DBO]")
                                                    && !currentDataBase.ToUpper().Contains("DBO.")
                                                    && !rigthJoin.ToUpper().Contains("DBO.")
                                                    )
                                                {
                                                    if (string.IsNullOrEmpty(UnionSelect))
                                                    {
                                                        if (enableTableLockOnInsert && leftJoin.ToUpper().Trim().StartsWith("SELECT"))
                                                        {
                                                            _mouting_foot_step = "Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + _bulkInsertDetailColumnsHistory + Load_Name_ColumnCID.TrimEnd(',') + @") 
                                                " + _workCommand.Substring(0, posJpin - 5) + _bulkInsertDetailColumnsHistory + Load_Content_ColumnCID.TrimEnd(',') + " FROM " + currentDataBase + ".[dbo]." + (rigthJoin.ToUpper().Contains(" JOIN ") ? DSReplace(rigthJoin, " JOIN ", " JOIN " + currentDataBase + ".[dbo]." + "", StringComparison.CurrentCultureIgnoreCase) : rigthJoin) + ";";
                                                        }
                                                        else
                                                        {
                                                            // Keeps the source select list and FROM keyword,
                                                            // then adds the qualified first table and qualifies
                                                            // each table after " JOIN " in the remaining text.
                                                            _mouting_foot_step = "Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + @") 
                                                       " + leftJoin + " " + currentDataBase + ".[dbo]." + (rigthJoin.ToUpper().Contains(" JOIN ") ? DSReplace(rigthJoin, " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) : rigthJoin) + ";";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (enableTableLockOnInsert && UnionSelect.ToUpper().Trim().StartsWith("SELECT"))
                                                        {

                                                            // In the CTE header every " FROM " and " JOIN " is
                                                            // qualified, then the INSERT and the outer query
                                                            // with CID contents follow, as in the
                                                            // warehouse-source CTE variant.
                                                            _mouting_foot_step = DSReplace(DSReplace(_workCommand, " FROM ", " FROM " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + Load_Name_ColumnCID + stmCurr.Work_LoadInsertColumns + @") 
                                                   SELECT " + Load_Content_ColumnCID + UnionSelect.Substring(UnionSelect.ToUpper().IndexOf("SELECT") + 7) + ";";
                                                        }
                                                        else
                                                        {

                                                            _mouting_foot_step = DSReplace(DSReplace(_workCommand, " FROM ", " FROM " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + @") 
                                                   " + UnionSelect + ";";
                                                        }
                                                    }

                                                    // A true result confirms the load; the row count
                                                    // check further down may still reset it.
                                                    if (MainConnector.DataWarehouse.ExecuteNonQuery(_mouting_foot_step, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                                                    {
                                                        DSBulkCopyConfirm = 1;
                                                    }
                                                }

                                                // Mounting the complete Join
                                                if (DSBulkCopyConfirm != 1 && !currentDataBase.ToUpper().Contains("[DBO]") && !currentDataBase.ToUpper().Contains("DBO.")
                                                    && !rigthJoin.ToUpper().Contains("[DBO]") && !rigthJoin.ToUpper().Contains("DBO.")
                                                    && !rigthJoin.ToUpper().Contains("].[")
                                                        )
                                                {
                                                    // Second rewrite, tried only while still
                                                    // unconfirmed, and only when the FROM tail has no
                                                    // "].[" two-part name, so no table already carrying
                                                    // a schema gets a second prefix.
                                                    if (string.IsNullOrEmpty(UnionSelect))
                                                    {
                                                        if (enableTableLockOnInsert && leftJoin.ToUpper().Trim().StartsWith("SELECT"))
                                                        {
                                                            // This CID case qualifies only the first " FROM " of
                                                            // the tail, and only when currentDataBase does not
                                                            // appear in it yet; JOIN targets are left as they
                                                            // are in this variant.
                                                            string rigthJoinStep1 = _workCommand.Substring(posJpin - 5);

                                                            if (!rigthJoinStep1.Contains(currentDataBase))
                                                            {
                                                                rigthJoinStep1 = DSReplace(rigthJoinStep1, " FROM ", " FROM " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase);
                                                            }

                                                            _mouting_foot_step = @"
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + _bulkInsertDetailColumnsHistory + Load_Name_ColumnCID.TrimEnd(',') + @") 
                                                " + _workCommand.Substring(0, posJpin - 5) + _bulkInsertDetailColumnsHistory + Load_Content_ColumnCID.TrimEnd(',') + rigthJoinStep1 + ";";

                                                        }
                                                        else
                                                        {
                                                            // The non-CID form matches the first rewrite: the
                                                            // first table and each JOIN target get the database
                                                            // and dbo prefix.
                                                            _mouting_foot_step = @"
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                           + " (" + stmCurr.Work_LoadInsertColumns + @") 
                                                 " + leftJoin + " " + currentDataBase + ".[dbo]." + (rigthJoin.ToUpper().Contains(" JOIN ") ? DSReplace(rigthJoin, " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) : rigthJoin) + ";";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // CTE forms qualify every FROM and JOIN in the
                                                        // header before appending the INSERT and the outer
                                                        // query, with or without CID contents.
                                                        if (enableTableLockOnInsert && UnionSelect.ToUpper().Trim().StartsWith("SELECT"))
                                                        {
                                                            _mouting_foot_step = @"
                                            " + DSReplace(DSReplace(_workCommand, " FROM ", " FROM " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                               + " (" + Load_Name_ColumnCID + stmCurr.Work_LoadInsertColumns + @") 
                                                 SELECT " + Load_Content_ColumnCID + UnionSelect.Substring(UnionSelect.ToUpper().IndexOf("SELECT") + 7) + ";";
                                                        }
                                                        else
                                                        {
                                                            _mouting_foot_step = @"
                                            " + DSReplace(DSReplace(_workCommand, " FROM ", " FROM " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase), " JOIN ", " JOIN " + currentDataBase + ".[dbo].", StringComparison.CurrentCultureIgnoreCase) + @" 
                                            Insert into " + LoadControl.RefreshControl.Output_TableName
                                                               + " (" + stmCurr.Work_LoadInsertColumns + @") 
                                                 " + UnionSelect + ";";
                                                        }
                                                    }

                                                    if (MainConnector.DataWarehouse.ExecuteNonQuery(_mouting_foot_step, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                                                    {
                                                        DSBulkCopyConfirm = 1;
                                                    }
                                                }
                                            }

                                            // A reported success is checked against the number of
                                            // rows now in [schema].[TableName_Out_Temp]. Zero rows
                                            // puts the confirmation back to 0, so the bulk copy
                                            // below loads the data instead; a positive count is
                                            // stored as the row count of the statement and of the
                                            // refresh.
                                            if (DSBulkCopyConfirm == 1)
                                            {
                                                int CountTmpLines = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");
                                                if (CountTmpLines > 0)
                                                {
                                                    LoadControl.RefreshControl.DSBulkCopy_RowCount = stmCurr.Work_LoadRowCount = CountTmpLines;
                                                    Default.DSUtilLog(String.Format("            Direct Command! {0} rows loaded.", CountTmpLines), _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                                }
                                                else
                                                {
                                                    DSBulkCopyConfirm = 0;
                                                }
                                            }
                                            else
                                            {
                                                // Logs the last composed command that failed; the
                                                // confirmation stays as it was, so the bulk copy
                                                // below runs when it is still 0.
                                                Default.DSUtilLog("            " + "Direct command failure!", _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //------------------------------------
                // GeneralBulkCopy start
                if (DSBulkCopyConfirm == 0)
                {
                    // Bulk-copy loop. Each pass ends with break, except the retry with column
                    // mapping switched on and the switch to Work_StatementTemp, which continue. A
                    // confirmation of -1 from cancellation or a failed warehouse connection keeps
                    // this block from being entered at all.
                    while (true)
                    {
                        // Each pass starts with CheckAllowed_access for this statement and
                        // DSTimers.LoadPingTableON, before any connection is opened.
                        LoadControl.RefreshControl.CheckAllowed_access(stmCurr.vStatement_Key, stmCurr.vStatement_Name_Statement, stmCurr.TablesAssociates, "11");
                        DSTimers.LoadPingTableON();

                        try
                        {
                            // When mapping by name is wanted but the statement has no mapped
                            // columns yet, the remap flags are set and
                            // DSCMapping.MappingNativeTable builds them. Errors here are ignored
                            // and the copy goes ahead with whatever mapping exists.
                            if (SchemaMapping && stmCurr.vStamentColumnsList.Count == 0)
                            {
                                Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, false, false, 0, 0);
                                stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                                DSCMapping.MappingNativeTable(stmCurr, true);
                            }
                        }
                        catch
                        {
                        }

                        // Leaves without copying if the confirmation is already 1 at the start of
                        // this pass.
                        if (DSBulkCopyConfirm == 1) { break; }
                        try
                        {

                            string _workCommand = LoadControl.RefreshControl.Data_Source_Statement;

                            // In CID mode the CID contents are injected after the opening SELECT
                            // keyword; Substring(6) drops that keyword. SELECT TOP statements are
                            // left alone, since a list placed after SELECT would come before TOP.
                            // For "SELECT a FROM t" with contents "'x' AS c," the reader runs
                            // "Select 'x' AS c, a FROM t".
                            if (enableTableLockOnInsert && _workCommand.ToUpper().StartsWith("SELECT") && !_workCommand.ToUpper().Replace(" ", "").StartsWith("SELECTTOP"))
                            {
                                _workCommand = "Select " + Load_Content_ColumnCID + _workCommand.Substring(6);
                            }

                            // This reader connection uses the source connection string. An open
                            // failure is only reported, so the next ExecuteReader fails and that
                            // failure is handled below.
                            using (var connDest = new SqlConnection(connectionString))
                            {

                                try
                                {
                                    // Source Connection
                                    connDest.Open();
                                }
                                catch (Exception ex)
                                {
                                    LocalComandResult += "[DS ERROR : 0306." + LineNumber() + "] " + Default.DSinfo_TableName + " - " + ex.Message;

                                    LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                                }

                                // A CommandTimeout of 0 means the source query may run without a
                                // time limit while the bulk copy drains it.
                                using (var cmd = new SqlCommand(_workCommand, connDest) { CommandTimeout = 00000000 })
                                {

                                    Default.DSUtilLog(cmd.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);

                                    SqlDataReader SqlDReader = null;

                                    try
                                    {
                                        // SequentialAccess, chosen by
                                        // DSConstantArea.CommandBehavior, makes the reader stream
                                        // each row's columns in order instead of buffering the
                                        // row, which matches the streaming bulk copy.
                                        if (DSConstantArea.CommandBehavior)
                                        {
                                            SqlDReader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                                        }
                                        else
                                        {
                                            SqlDReader = cmd.ExecuteReader();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // If the optimized statement fails to execute and differs
                                        // from Work_StatementTemp, the refresh statement, the load
                                        // statement and the working command are all replaced by
                                        // Work_StatementTemp. The continue then restarts the
                                        // bulk-copy loop after disposing these connections. When
                                        // they are already equal, execution goes on with no
                                        // reader, and the consistency test below becomes false.
                                        if (stmCurr.Work_LoadStatement != stmCurr.Work_StatementTemp)
                                        {
                                            LoadControl.RefreshControl.Data_Source_Statement = _workCommand = stmCurr.Work_LoadStatement = stmCurr.Work_StatementTemp;
                                            continue;
                                        }
                                    }

                                    try
                                    {
                                        // Compares the reader's field count with the number of
                                        // mapped columns; any exception, such as a missing reader,
                                        // counts as inconsistent.
                                        Direct_Command_Run = DSCMapping.ColumnConsistencyTest(SqlDReader.FieldCount, stmCurr.vStamentColumnsList.Count());
                                    }
                                    catch (Exception)
                                    {
                                        Direct_Command_Run = false;
                                    }

                                    // Second connection, to the warehouse, which receives the bulk
                                    // copy. An open failure sets the confirmation to -1 so the
                                    // copy is skipped.
                                    using (var conn_2 = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                                    {

                                        try
                                        {
                                            // Destination Connection
                                            conn_2.Open();
                                        }
                                        catch (Exception ex)
                                        {
                                            LocalComandResult += "[DS ERROR : 0307.7407] " + Default.DSinfo_TableName + " - " + ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + MainConnector.DataWarehouse.Direct_Command + DSConstantArea.gAppCstLineSkip;

                                            LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false, "");

                                            DSBulkCopyConfirm = -1;
                                        }
                                        finally
                                        {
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
                                                {
                                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                                }
                                            }
                                        }

                                        if (DSBulkCopyConfirm == 0)
                                        {
                                            Default.DSUtilLog("Conventional load!", _workCommand, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                            // TableLock takes a bulk-update table lock for the
                                            // whole copy, and no external transaction is passed.
                                            // BulkCopyTimeout 0 removes the time limit, and
                                            // EnableStreaming makes SqlBulkCopy read from the
                                            // IDataReader as it writes instead of loading all rows
                                            // first.
                                            using (var bulkInsert = new SqlBulkCopy(conn_2, SqlBulkCopyOptions.TableLock, null))
                                            {
                                                bulkInsert.DestinationTableName = LoadControl.RefreshControl.Output_TableName;
                                                bulkInsert.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                                bulkInsert.BulkCopyTimeout = 0;
                                                bulkInsert.EnableStreaming = true;

                                                try
                                                {
                                                    // With name mapping on, the mappings come from
                                                    // DSColumnMapping and are added only when it returns
                                                    // true. With no mappings added, SqlBulkCopy pairs
                                                    // columns by ordinal position.
                                                    if (SchemaMapping)
                                                    {
                                                        List<SqlBulkCopyColumnMapping> ColumnMapping = new List<SqlBulkCopyColumnMapping>();

                                                        if (LoadControl.RefreshControl.DSColumnMapping(stmCurr, ref ColumnMapping, _workCommand, Load_Content_ColumnCID))
                                                        {
                                                            foreach (var m in ColumnMapping)
                                                            {
                                                                bulkInsert.ColumnMappings.Add(m);
                                                            }
                                                        }
                                                    }

                                                    // Write from the source to the destination.
                                                    bulkInsert.WriteToServer(SqlDReader);
                                                    // The confirmation is set as soon as WriteToServer
                                                    // returns; the loaded row count is then read from
                                                    // [schema].[TableName_Out_Temp] and logged.
                                                    DSBulkCopyConfirm = 1;

                                                    int countTempLines = 0;

                                                    // Record counting
                                                    countTempLines = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");

                                                    LoadControl.RefreshControl.DSBulkCopy_RowCount = stmCurr.Work_LoadRowCount = countTempLines;
                                                    Default.DSUtilLog(String.Format("Command successfully! {0} rows loaded.", countTempLines), _workCommand, DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, false, false, 0, 0);
                                                }
                                                catch (System.InvalidOperationException ex)
                                                {
                                                    // An InvalidOperationException goes through
                                                    // remapping when the column counts disagreed or the
                                                    // message contains one of the listed fragments; only
                                                    // the first test lower-cases the message. Setting
                                                    // attempt to 3 blocks the name-mapping retry,
                                                    // Rebuild_Remapping resets the mapping, and the
                                                    // rethrow reaches the handler around this pass.
                                                    // Other InvalidOperationExceptions are swallowed,
                                                    // and the confirmation stays 0.
                                                    if (!Direct_Command_Run || ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping") || ex.Message.Contains("inval") || ex.Message.Contains("column") || ex.Message.Contains("local"))
                                                    {
                                                        // Invalid attempt to read when no data is present.
                                                        attempt = 3;
                                                        DSCMapping.Rebuild_Remapping(stmCurr);
                                                        throw;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {

                                                    // On the first pass with the warehouse as source, a
                                                    // failed bulk copy falls back to a server-side
                                                    // INSERT ... WITH (TABLOCK) into the _Temp table,
                                                    // confirmed only by a positive row count.
                                                    if (attempt == 1 && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_isDW)
                                                    {

                                                        string _mouting_foot_step = @"
                                                    Insert into [" + DSQuotMarks(DSDataWarehouse.TableSchemaName_Out) + @"].[" + DSQuotMarks(DSDataWarehouse.TableName_Out) + @"_Temp] WITH (TABLOCK)
                                                        (" + stmCurr.Work_LoadInsertColumns + @") 
                                                            " + LoadControl.RefreshControl.Data_Source_Statement + ";";
                                                        if (MainConnector.DataWarehouse.ExecuteNonQuery(_mouting_foot_step, MainConnector.DataWarehouse.SQLCommandTimeoutSeconds, MainConnector.DataWarehouse.LogOn, MainConnector.DataWarehouse.RetryCommand_On, MainConnector.DataWarehouse.ProcessWait_Off))
                                                        {
                                                            var CountTmpLines = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "");
                                                            if (CountTmpLines > 0)
                                                            {
                                                                DSBulkCopyConfirm = 1;
                                                                LoadControl.RefreshControl.DSBulkCopy_RowCount = stmCurr.Work_LoadRowCount = CountTmpLines;
                                                                Default.DSUtilLog(String.Format("            Direct Command! {0} rows loaded.", CountTmpLines), _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Default.DSUtilLog("            " + "Direct command failure!", _mouting_foot_step, DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on, false, false, 0, 0);
                                                        }
                                                    }

                                                    if (DSBulkCopyConfirm != 1)
                                                    {
                                                        // A message with one of these fragments switches
                                                        // column mapping. If it was off, it is turned on and
                                                        // saved on the data source so later loads start with
                                                        // it. If it was already on, it is turned off and the
                                                        // collation warning is prepared. Any other message
                                                        // is reported with its text only.
                                                        if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping"))
                                                        {
                                                            if (!SchemaMapping)
                                                            {
                                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = SchemaMapping = true;
                                                            }
                                                            else
                                                            {
                                                                SchemaMapping = false;
                                                                LocalComandResult = $"[DS ERROR MSSQL: 0311.{LineNumber()}] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{DSConstantArea.gAppCstLineSkip}" + ex.Message + DSConstantArea.gAppCstLineSkip;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            LocalComandResult = $"[DS ERROR MSSQL: 0311.{LineNumber()}] {Default.DSinfo_TableName} - {ex.Message}{DSConstantArea.gAppCstLineSkip}";
                                                        }

                                                        LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                                                    }
                                                }
                                                finally
                                                {
                                                    try
                                                    {
                                                        // The SqlBulkCopy is closed explicitly, with errors
                                                        // ignored; the using block disposes it again
                                                        // afterwards.
                                                        bulkInsert?.Close();
                                                    }
                                                    catch
                                                    {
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
                                                        {
                                                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                                        }
                                                    }

                                                    // Detail logging happens only when mapping by name
                                                    // is off, an error message exists and nothing was
                                                    // loaded. It records the temp and final structures,
                                                    // the statement and its transformations.
                                                    if (!SchemaMapping && LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                                    {
                                                        Default.DSUtilLog(@"[DS ERROR : 4304,MSSQL Server] " + LocalComandResult + @"
                                            " + stmCurr.Work_LoadTempStructure + @"
                                            " + stmCurr.Work_LoadFinalStructureinDW, @"Statement : " + LoadControl.RefreshControl.Data_Source_Statement + @"
                                            Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + @")
                                            Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + @") 
                                            Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, false, false, 0, 0);
                                                    }

                                                }

                                                // A single retry with mapping by name: when the
                                                // first pass failed and mapping is now on, attempt
                                                // is set to 3 and the loop starts over. The next
                                                // failure cannot pass attempt < 2 again, so it ends
                                                // the loop.
                                                if ((attempt < 2 && !(DSBulkCopyConfirm == 1)) && SchemaMapping)
                                                {
                                                    attempt = 3;
                                                    Default.DSUtilLog("Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on, false, false, 0, 0);
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    // Ends the bulk-copy loop after one pass that did not ask for
                                    // a retry, whether or not rows were copied.
                                    break;
                                }
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Handles exceptions rethrown from the remapping path or thrown while
                            // opening or reading. The same fragment rules switch column mapping on
                            // or off as in the bulk copy handler, the message is reported, and the
                            // loop ends without another pass.
                            if (ex.Message.ToLower().Contains("o id '") || ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping"))
                            {
                                if (!SchemaMapping)
                                {
                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = SchemaMapping = true;
                                }
                                else
                                {
                                    SchemaMapping = false;
                                    LocalComandResult = $"[DS ERROR MSSQL: 0311.7426] {Default.DSinfo_TableName} - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. {DSConstantArea.gAppCstLineSkip}{ex.Message}{DSConstantArea.gAppCstLineSkip}";
                                }
                            }
                            else
                            {
                                LocalComandResult = $"[DS ERROR MSSQL: 0311.7431] {Default.DSinfo_TableName} - {ex.Message}{DSConstantArea.gAppCstLineSkip}";
                            }
                            LoadControl.RefreshControl.MergeMessageResult(LocalComandResult, false, "");
                            break;
                        }
                        finally
                        {
                            // Runs after every pass, including passes left with continue: a
                            // requested cancellation turns the confirmation into -1 and writes the
                            // cancellation notice.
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
                                {
                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                }
                            }

                            // Outside CID mode, an error message together with an unconfirmed load
                            // is logged with both structures and the transformations. In CID mode
                            // the outer loop retries first.
                            if (!enableTableLockOnInsert && LocalComandResult != "" && DSBulkCopyConfirm != 1)
                            {
                                Default.DSUtilLog(@"[DS ERROR : 4306,MSSQL Server]  " + Default.DSinfo_TableName + @"
                                " + LocalComandResult + @"
                                " + stmCurr.Work_LoadTempStructure + @"
                                " + stmCurr.Work_LoadFinalStructureinDW, @"Statement : " + LoadControl.RefreshControl.Data_Source_Statement + @"
                                Sql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure + @")
                                               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW + @") 
                                               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations + ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on, false, false, 0, 0);
                            }
                        }
                    }
                }

                // An unconfirmed CID-mode load retries the whole method body. The next pass
                // switches CID mode off and rebuilds the _Temp table without the CID columns, so
                // this branch cannot fire twice.
                if (DSBulkCopyConfirm != 1 && enableTableLockOnInsert)
                {
                    LocalComandResult = "";
                    continue;
                }
                else
                if (LocalComandResult != "" && DSBulkCopyConfirm != 1 && LocalComandResult.Contains("syntax") && LocalComandResult.Contains("0311")
                    && (LoadControl.RefreshControl.Data_Source_Statement != stmCurr.Work_LoadStatement)
                    )
                {
                    // After a syntax error reported under code 0311, the statement falls back to
                    // vStatement_SQLStatement_Light once. Work_LoadStatement is set to the same
                    // text as Data_Source_Statement, so the check that they differ fails on the
                    // next pass and the loop ends if the light statement also fails.
                    Default.DSUtilLog("The default statement is returned. Optimized command failed.", @"
							DSStCMD   ->  " + LoadControl.RefreshControl.Data_Source_Statement + @" 
							Statement ->  " + stmCurr.Work_LoadStatement + @" 
							Light     ->  " + stmCurr.vStatement_SQLStatement_Light, DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on, false, false, 0, 0);

                    LoadControl.RefreshControl.Data_Source_Statement = stmCurr.Work_LoadStatement = stmCurr.vStatement_SQLStatement_Light;
                    LocalComandResult = "";
                    continue;
                }
                else
                    break;

            }
        }

        /// <summary>
        /// Rewrites LoadControl.RefreshControl.Data_Source_Statement in place for a delta load. A
        /// CTE header of a WITH statement is split off, the remaining query is wrapped in a filter
        /// of DeltaColumnCntrl &gt;= the stored delta value, ordered by that column, and the header
        /// is put back in front.
        /// </summary>
        public static void MountControls()
        {
            // -------------------------------------
            // Reset the Mount Controls
            // -------------------------------------
            var bulkInsertFoot = LoadControl.RefreshControl.Data_Source_Statement;
            // Holds the CTE header after DSCMapping.Light_Statement, or stays empty when the
            // statement has no qualifying WITH header.
            var _workStep = string.Empty;

            // -------------------------------------
            // Start Light Mounting
            // -------------------------------------
            // Reference to the local instance looped name
            if (bulkInsertFoot.ToUpper().StartsWith("WITH") && bulkInsertFoot.ToUpper().Contains("SELECT ") && bulkInsertFoot.ToUpper().IndexOf("SELECT ")
               != bulkInsertFoot.ToUpper().LastIndexOf("SELECT "))
            {
                // The WITH split reuses the pipe-splitting idea of MappingNativeColumns, but the
                // break makes the loop run at most once. Only the last SELECT piece is used, and
                // only when there are at least three pieces. For "WITH a AS (SELECT x FROM t)
                // SELECT x FROM a" the header is "WITH a AS (SELECT x FROM t) " and the statement
                // becomes "SELECT x FROM a".
                int _start_point = bulkInsertFoot.ToUpper().LastIndexOf("SELECT ");

                var listComands = DSReplace(bulkInsertFoot, "SELECT ", "|SELECT ", StringComparison.CurrentCultureIgnoreCase).Split('|').ToList();
                for (var _middel_point = listComands.Count - 1; _middel_point >= 2; _middel_point--)
                {
                    _start_point = bulkInsertFoot.ToUpper().IndexOf(listComands[_middel_point].ToUpper());
                    _workStep = DSCMapping.Light_Statement(bulkInsertFoot.Substring(0, _start_point)
                                                       + @"
                        ");
                    // The statement keeps only the outer query from the split point on. The
                    // position was found in bulkInsertFoot, which holds the same text, so the
                    // offset applies unchanged.
                    LoadControl.RefreshControl.Data_Source_Statement = LoadControl.RefreshControl.Data_Source_Statement.Substring(_start_point);
                    break;
                }
            }

            // Mount Delta Control Filter - for SQL Server This part of the command works with the source preferably
            // to avoid the conversion of data attributes en masse when there is a filter in the field that will control the delta logic
            switch (LoadControl.RefreshControl.Delta_DataType_Source.ToUpper())
            {
                // Case order matters: any type name containing DATE, such as DATETIME or
                // SMALLDATETIME, is caught here before the numeric test. An empty delta value
                // defaults to '1900-01-01', and the value is compared through CONVERT(DATETIME,
                // ...) so the filter compares dates, not strings.
                case string str when str.Contains("DATE"):
                    if (String.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value)) { LoadControl.RefreshControl.Delta_Conditional_Source_Value = "1900-01-01"; }

                    LoadControl.RefreshControl.Data_Source_Statement = @"SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + @") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= CONVERT(DATETIME, '" + LoadControl.RefreshControl.Delta_Conditional_Source_Value + "') ORDER by [" + DSConstantArea.DeltaColumnCntrl + "]";
                    break;

                // BIT, FLOAT, MONEY, DECIMAL and any name containing INT (INT, BIGINT, SMALLINT)
                // compare against the value unquoted, with 0 when no delta value is stored. For
                // example, a value of 250 gives WHERE [delta column] >= 250.
                case string str when str.Contains("BIT") || str.Contains("FLOAT") || str.Contains("MONEY") || str.Contains("DECIMAL") || str.Contains("INT"):
                    if (String.IsNullOrEmpty(LoadControl.RefreshControl.Delta_Conditional_Source_Value)) { LoadControl.RefreshControl.Delta_Conditional_Source_Value = "0"; }
                    LoadControl.RefreshControl.Data_Source_Statement = @"SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + @") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= " + LoadControl.RefreshControl.Delta_Conditional_Source_Value + " ORDER by [" + DSConstantArea.DeltaColumnCntrl + "]";
                    break;
                // Other types compare against the value in quotes with no default, so an empty
                // delta value becomes >= ''.
                default:
                    // Default will test without format the data type
                    LoadControl.RefreshControl.Data_Source_Statement = @"SELECT * FROM (" + LoadControl.RefreshControl.Data_Source_Statement + @") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= '" + LoadControl.RefreshControl.Delta_Conditional_Source_Value + "' ORDER by [" + DSConstantArea.DeltaColumnCntrl + "]";
                    break;
            }


            // The CTE header must come before the wrapping SELECT, because a WITH clause cannot
            // sit inside the derived table. Without a header only whitespace is added in front.
            LoadControl.RefreshControl.Data_Source_Statement = @"
                " + _workStep + @" 
                " + LoadControl.RefreshControl.Data_Source_Statement;


        }


    }
}
