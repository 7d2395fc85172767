/*
 * Loads a Google Sheets tab into the data warehouse. ExecuteBulkCopy reads the sheet into a
 * DataTable and writes it to the output table with SqlBulkCopy, and GetGSheetDT reads a sheet's
 * structure and rows into a DataTable for a statement. ExecuteBulkCopy runs in a loop that makes
 * at most one extra pass, taken when a collation, locale or column-mapping failure switches
 * name-based column mapping on. Progress is reported through the ref flag DSBulkCopyConfirm: 0
 * means proceed, 1 means the write succeeded and -1 means cancelled. The shared cancel token in
 * Default is checked before the copy, after it and at the end of each pass, and errors inside the
 * loop go to RefreshControl.MergeMessageResult and the debug log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;
using ds.tools.lib;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using System.Security.Cryptography;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// Holds no fields of its own; shared state is read and written through Default, MainConnector
    /// and the statement object passed in.
    /// </summary>
    public static class DSCGSheetLoad
    {
        #region Gsheet To database Bulk Copy

        /// <summary>
        /// DSBulkCopyConfirm must be 0 on entry for any copy to happen; with any other value the
        /// sheet read and the write are skipped and the loop ends after one pass. LocalComandResult
        /// is a value parameter that serves as a working message buffer: each error text is built
        /// in it and handed to MergeMessageResult. The finally-block debug logs fire when it is
        /// non-empty while the flag is still 0.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID,
                                                                                string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            // Result of comparing the sheet's column count with the statement's column list. It
            // decides whether an InvalidOperationException from the copy triggers a remap and
            // rethrow, or is only reported.
            bool ColConsistencyTest = false;
            // Local copy of the data source's mapping switch. When mapping is switched on, both
            // this copy and the shared data source entry are set, so the change also applies to
            // later loads of that data source.
            bool Active_SqlBulkCopy = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings;
            // Set only when a mapping-related failure turns mapping on in the inner catch. It
            // allows exactly one extra pass of the loop and is cleared before that pass starts.
            bool RetryWithMapping = false;
            // Each pass opens a fresh connection. The loop ends at the break after the using block
            // or at the break in the outer catch, and continues only for the single mapping retry.
            while (true)
            {
                try
                {
                    // Create and open the connection in a using block. This
                    // ensures that all resources will be closed and disposed
                    // when the code exits.
                    using (SqlConnection destinationConnection =
                               new SqlConnection(
                                   MainConnector.DataWarehouse.ConnectionStrings))
                    {
                        #region Opening SQL Destination connection
                        try
                        {
                            // A failed open is reported but does not stop the method; the sheet is
                            // still read and the bulk copy below is still attempted on this
                            // connection.
                            destinationConnection.Open();
                            // On success, the shared data source status is set to Connected if it
                            // held any other value.
                            if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status !=
                                DataSourceStatus.Connected)
                            {
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status =
                                    DataSourceStatus.Connected;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message carries the data warehouse's direct command text after
                            // two line breaks before it is merged into the shared result.
                            LocalComandResult =
                                $"[DS ERROR : 0307.7407] {Default.DSinfo_TableName} - " +
                                ex.Message + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip +
                                MainConnector.DataWarehouse.Direct_Command;
                            RefreshControl.MergeMessageResult(LocalComandResult, false);
                        }

                        #endregion

                        #region Check the Cansellation Flag

                        // ThrowIfCancellationRequested throws only when cancellation has been
                        // requested, so the catch turns a pending cancel into DSBulkCopyConfirm =
                        // -1. The finally logs the cancellation whichever way the try ended.
                        try
                        {
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception ex)
                        {
                            DSBulkCopyConfirm = -1;
                        }
                        finally
                        {
                            if (Default.cancelToken.Token.IsCancellationRequested)
                            {
                                Default.DSUtilLog(
                                    $" Is Cancellation Requested : {stmCurr.vStatement_Name_Statement} - Process failed! ", "_",
                                    DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on,
                                    DSConstantArea.ComandLineAtive, true, 50000);
                            }
                        }
                        #endregion

                        // Continues only when the caller passed 0 and no cancellation was seen;
                        // otherwise the using block ends and the loop breaks without reading the
                        // sheet.
                        if (DSBulkCopyConfirm == 0)
                        {
                            Default.DSUtilLog($"Command -> {Data_Source_Statement.ToString()}", "_", DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);

                            #region Build Data Table 
                            string tableName = DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName);
                            // The unbracketed statement table name is passed, together with the
                            // spreadsheet ID stored on the statement's data source entry, to
                            // GetGSheetLoad.
                            DataTable dt = DSCGSheetMetaData.GetGSheetLoad(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_GSpredsheetID, tableName, stmCurr);

                            #endregion
                            // Check if the Statement is well structured to proceed with business sql structure and Statement Column Mapping consistency  
                            try
                            {
                                // Compares the sheet's column count with the count of the
                                // statement's column list. Any exception while testing, such as dt
                                // being null, counts as a failed test.
                                ColConsistencyTest = DSCMapping.ColumnConsistencyTest(dt.Columns.Count, stmCurr.vStamentColumnsList.Count());
                            }
                            catch (Exception ex)
                            {
                                ColConsistencyTest = false;
                            }

                            #region Executa BULK INSERT

                            if (DSBulkCopyConfirm == 0)
                            {
                                // TableLock holds a bulk update lock on the destination for the
                                // whole copy, and no external transaction is passed.
                                using (SqlBulkCopy bulkCopy =
                                           new SqlBulkCopy(
                                               destinationConnection,
                                               SqlBulkCopyOptions.TableLock,
                                               null))
                                {
                                    // Set up the bulk copy object.
                                    bulkCopy.DestinationTableName = Output_TableName;
                                    bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                    // A timeout of 0 means the write has no time limit, so a long
                                    // load is never cut off by the timeout.
                                    bulkCopy.BulkCopyTimeout = 0;

                                    // Enables streaming of SqlDataReader to SqlBulkCopy
                                    // https://www.codeproject.com/Articles/1016675/Using-Multi-Threading-and-Streaming-with-SqlBulkC
                                    bulkCopy.EnableStreaming = true;


                                    #region Some bulkCopy related to mapping.

                                    try
                                    {
                                        // When mapping is on and DSColumnMapping returns true,
                                        // columns are matched through the mappings it built.
                                        // Otherwise SqlBulkCopy matches source and destination
                                        // columns by ordinal position.
                                        if (Active_SqlBulkCopy)
                                        {
                                            List<SqlBulkCopyColumnMapping> ColMapping =
                                                new List<SqlBulkCopyColumnMapping>();
                                            if (DSColumnMapping(stmCurr, ref ColMapping, Data_Source_Statement,
                                                    Load_Content_ColumnCID))
                                            {
                                                foreach (SqlBulkCopyColumnMapping colMp in ColMapping)
                                                {
                                                    bulkCopy.ColumnMappings.Add(colMp);
                                                }
                                            }
                                        }
                                        #endregion

                                        #region BULK INSERT or MERGE SYNC

                                        // If this throws, DSBulkCopyConfirm stays 0, so the
                                        // finally block logs the error details and the retry check
                                        // below can fire.
                                        bulkCopy.WriteToServer(dt);
                                        #endregion
                                        // Set only after WriteToServer returns, so a value of 1
                                        // means the rows reached the server.
                                        DSBulkCopyConfirm = 1;

                                        #region Determine how many lines of details has return in Bulk Copy.

                                        if (DSLog.bDebug_on)
                                        {
                                            // The row count is filled only while it is still 0. It
                                            // is taken from the DataTable; if reading that fails,
                                            // the rows of the output temp table are counted
                                            // instead, using the table name with _Temp appended
                                            // and its schema (an empty string when there is none).
                                            if (DSBulkCopy_RowCount == 0)
                                            {
                                                int vCountVisualRows = 0;
                                                try
                                                {
                                                    vCountVisualRows = dt.Rows.Count;
                                                }
                                                catch { vCountVisualRows = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? ""); }
                                                DSBulkCopy_RowCount = vCountVisualRows;
                                            }

                                            Default.DSUtilLog($"Command successfully! {DSBulkCopy_RowCount} rows loaded", "_",
                                                DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        }
                                        #endregion
                                    }
                                    catch (System.InvalidOperationException ioe)
                                    {
                                        // With mismatched column counts, the statement's mapping
                                        // is rebuilt and the exception rethrown. The rethrow
                                        // passes through the finally below and out of the using
                                        // block to the outer catch, which reports it and breaks
                                        // out of the loop without a retry.
                                        if (!ColConsistencyTest)
                                        {
                                            DSCMapping.Rebuild_Remapping(stmCurr);
                                            throw;
                                        }
                                        else
                                        {
                                            // With consistent column counts the failure is only
                                            // reported, and the pass then ends normally after the
                                            // finally.
                                            LocalComandResult =
                                                $"[DS ERROR GSheet: 0311.{DSToolkitBase.LineNumber(129)}] {Default.DSinfo_TableName} - {ioe.Message}" +
                                                DSConstantArea.gAppCstLineSkip;
                                            RefreshControl.MergeMessageResult(LocalComandResult, false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Execption control. Retry SqlBulkCopy without Mapping Collumns
                                        if (ex.Message.ToLower().Contains("o id '") ||
                                            ex.Message.Contains("the locale id '") || ex.Message.Contains("columnmapping"))
                                        {
                                            // Only the first message test lowercases the text; the
                                            // other two are case-sensitive. If mapping was off, it
                                            // is switched on for this run and on the shared data
                                            // source, and RetryWithMapping arms one more pass. If
                                            // mapping was already on, it is switched off locally
                                            // only and a collate-mismatch message is written, so
                                            // no retry follows.
                                            if (!Active_SqlBulkCopy)
                                            {
                                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key]
                                                        .BulkCopyColumnMappings = Active_SqlBulkCopy = RetryWithMapping = true;
                                            }
                                            else
                                            {
                                                Active_SqlBulkCopy = false;
                                                LocalComandResult =
                                                    $"[DS ERROR GSheet: 0311.7426] {Default.DSinfo_TableName}" +
                                                    $"  - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field. " +
                                                    DSConstantArea.gAppCstLineSkip + ex.Message +
                                                    DSConstantArea.gAppCstLineSkip;
                                            }
                                        }
                                        else
                                            LocalComandResult =
                                                $"[DS ERROR GSheet: 0311.{DSToolkitBase.LineNumber(129)}] {Default.DSinfo_TableName} - {ex.Message}" +
                                                DSConstantArea.gAppCstLineSkip;
                                        // Every path through this catch merges LocalComandResult,
                                        // including the retry path, where it still holds whatever
                                        // text it had before this catch.
                                        RefreshControl.MergeMessageResult(LocalComandResult, false);
                                    }
                                    finally
                                    {
                                        #region Check the Cansellation Flag

                                        // Second cancellation check, made after the write attempt:
                                        // a cancel requested during the copy turns even a
                                        // successful 1 into -1.
                                        try
                                        {
                                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                                        }
                                        catch (Exception ex)
                                        {
                                            DSBulkCopyConfirm = -1;
                                        }
                                        finally
                                        {
                                            if (Default.cancelToken.Token.IsCancellationRequested)
                                            {
                                                Default.DSUtilLog(
                                                    $" Is Cancellation Requested : {stmCurr.vStatement_Name_Statement}" +
                                                    $" - Process failed! ", "_", DSConstantArea.ETLExecutableName
                                                    , 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive,
                                                    true, 50000);
                                            }
                                        }
                                        #endregion
                                        #region DEBUG TEST

                                        // Detailed failure log showing the temp structure, the
                                        // final structure and the transformations. It is skipped
                                        // after success (1) and after cancellation (-1).
                                        if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                                        {
                                            Default.DSUtilLog($"[DS ERROR : 4304,GSheet] {Default.DSinfo_TableName}" +
                                                              $"\r\n\t\t\t\t\t\t\t\t\t\t{LocalComandResult}" +
                                                              $"\r\n\t\t\t\t\t\t\t\t\t\t{stmCurr.Work_LoadTempStructure}" +
                                                              $"\r\n\t\t\t\t\t\t\t\t\t\t{stmCurr.Work_LoadFinalStructureinDW}",
                                                $"Statement : {Data_Source_Statement}" +
                                                $"\r\n\t\t\t\t\t\t\t\t\t\tSql structure: Temporary Table({stmCurr.Work_LoadTempStructure})" +
                                                $"\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Data Warehouse ({stmCurr.Work_LoadFinalStructureinDW}) " +
                                                $"\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t   Transformation ({stmCurr.Work_LoadTMP2FinalTransformations}) ",
                                                DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                        }
                                        #endregion
                                    }
                                    // Loops back once when the copy has not succeeded and mapping
                                    // is on. This covers the pass where mapping was just switched on
                                    // at 184. A cancelled run also lands here with -1, but the
                                    // next pass skips the copy because of the check at 84 and
                                    // leaves at 254.
                                    if (DSBulkCopyConfirm != 1 & Active_SqlBulkCopy & RetryWithMapping)
                                    {
                                        // Cleared before continuing, so a failure on the retry
                                        // pass cannot start another loop.
                                        RetryWithMapping = false;
                                        Default.DSUtilLog($"Set Active nominal column mapping", "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        // Leaving through continue disposes the bulk copy and the
                                        // connection and runs the outer finally; the next pass
                                        // then reopens the connection and rebuilds the DataTable
                                        // with mapping on.
                                        continue;
                                    }
                                }
                            }

                            #endregion
                        }
                    }
                    // Reached when a pass ends without a retry, whether the copy was skipped,
                    // failed and was reported, or succeeded.
                    break;
                }
                catch (Exception ex1)
                {
                    // Catches the rethrown consistency failure and anything else thrown outside
                    // the inner try, such as from reading the sheet. The same message test as the
                    // inner catch toggles mapping, but RetryWithMapping is not set and the loop
                    // always breaks here. Switching mapping on here therefore only affects later
                    // loads through the shared data source entry.
                    if (ex1.Message.ToLower().Contains("o id '") ||
                        ex1.Message.Contains("the locale id '") || ex1.Message.Contains("columnmapping"))
                    {
                        if (!Active_SqlBulkCopy)
                        {
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key]
                                    .BulkCopyColumnMappings = Active_SqlBulkCopy = true;
                        }
                        else
                        {
                            Active_SqlBulkCopy = false;
                            LocalComandResult =
                                $"[DS ERROR GSheet: 0311.{DSToolkitBase.LineNumber(176)}] {Default.DSinfo_TableName}" +
                                $" - Attention: Collate mismatch has occurred, and must be adjusted, this procedure " +
                                $"can be explicitly enforced in the SQL Statement, for each field." +
                                DSConstantArea.gAppCstLineSkip + ex1.Message +
                                DSConstantArea.gAppCstLineSkip;
                        }
                    }
                    else
                        LocalComandResult =
                                $"[DS ERROR GSheet: 0311.{DSToolkitBase.LineNumber(181)}] " +
                                $"{Default.DSinfo_TableName} - {ex1.Message}{DSConstantArea.gAppCstLineSkip}"
                            ;

                    RefreshControl.MergeMessageResult(LocalComandResult, false);
                    break;
                }
                finally
                {
                    #region Check the Cansellation Flag

                    // Third cancellation check, run at the end of every pass, including the pass
                    // before a retry and after either break.
                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception ex)
                    {
                        DSBulkCopyConfirm = -1;
                    }
                    finally
                    {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                        {
                            Default.DSUtilLog(
                                $" Is Cancellation Requested : {stmCurr.vStatement_Name_Statement}"
                                + $" - Process failed! ", "_", DSConstantArea.ETLExecutableName, 1,
                                false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                        }
                    }
                    #endregion
                    #region DEBUG TEST

                    // Same detailed failure log as inside the copy block, tagged 4306, under the
                    // same conditions: the message is non-empty and the flag is still 0.
                    if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
                    {
                        Default.DSUtilLog($"[DS ERROR : 4306,GSheet]  {Default.DSinfo_TableName}" +
                                          $"\r\n\t\t\t\t\t{LocalComandResult}" +
                                          $"\r\n\t\t\t\t\t{stmCurr.Work_LoadTempStructure}" +
                                          $"\r\n\t\t\t\t\t{stmCurr.Work_LoadFinalStructureinDW}",
                            $"Statement : {Data_Source_Statement}" +
                            $"\r\n\t\t\t\t\tSql structure: Temporary Table({stmCurr.Work_LoadTempStructure})" +
                            $"\r\n\t\t\t\t\t\t\t\t   Data Warehouse ({stmCurr.Work_LoadFinalStructureinDW}) " +
                            $"\r\n\t\t\t\t\t\t\t\t   Transformation ({stmCurr.Work_LoadTMP2FinalTransformations}) ",
                            DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                    }

                    #endregion
                }
            }
        }
        #endregion
        #region Read the structure from Given sheet

        /// <summary>
        /// Builds a DataTable for a statement directly from an online sheet. The ref dt serves as
        /// both the fallback and the output: it is replaced only when the read succeeds, and
        /// returned unchanged when the ID is null or empty or any step throws.
        /// </summary>
        public static DataTable GetGSheetDT(string spredsheetId,
                        string sStatementTableName, ref DataTable dt, DSStatement stmCurr)
        {
            // Option to import files online : try not using this dt!
            if (!string.IsNullOrEmpty(spredsheetId))
            {
                try
                {
                    // Overwrites spredsheetId and yields range from the incoming value through
                    // AssembleSpredsheetIdAndRange.
                    DSCGSheetMetaData.AssembleSpredsheetIdAndRange( spredsheetId, out spredsheetId, out string range);
                    // When the range has no ':', a default range is built from the statement's
                    // table name. For table Orders and ID X, range becomes Orders!A1:100 and
                    // spredsheetId becomes X|Orders!A1:100. When the range has a ':', spredsheetId
                    // keeps only what AssembleSpredsheetIdAndRange returned.
                    if (!range.Contains(':'))
                    {
                        range = $"{sStatementTableName}!A1:100";
                        spredsheetId = $"{spredsheetId}|{range}";
                    }
                    // Get Schema from the online file!

                    Google.Apis.Sheets.v4.Data.Spreadsheet gSheetGenData = DSCGSheetMetaData.GetConnectionGSheetPreview(spredsheetId, sStatementTableName);
                    // A null preview is turned into an exception, so it is reported the same way
                    // as a failed connection.
                    if (gSheetGenData == null)
                        throw new Exception("This spreedsheet's connection didn't return any data or structure, review the Datasource" +
                            " parameters for Google Sheets.");

                    // The only place dt is replaced; gSheetGenData is passed by ref.
                    dt = DSCGSheetMetaData.FillDataTableFromGoogleSheets(sStatementTableName, ref gSheetGenData, stmCurr);
                }
                catch (Exception ex)
                {
                    // Errors go to DSUtilError and are not rethrown, so the caller gets back
                    // whatever dt held before the call.
                    ex.DSUtilError(true);
                }
            }

            return dt;
        }

        #endregion


    }
}
