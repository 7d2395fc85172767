/*
 * Maps the result columns of an ODBC source query into the statement's warehouse column list, and
 * then copies that query's rows into a SQL Server staging table named after the output table plus
 * "_Temp". MappingNativeColumns opens the data source and adapts the identifier quoting in
 * Work_StatementTemp to the detected driver. It then reads only the result schema and registers
 * each new column with a type chosen by SetOdbcTypeToDW. MountControls appends a delta filter and
 * an ORDER BY to Data_Source_Statement, writing dates as {d'…'} escapes that ExecuteBulkCopy's
 * driver rewrites and fallbacks search for. ExecuteBulkCopy runs that statement and streams or
 * buffers the rows through SqlBulkCopy, reporting through DSBulkCopyConfirm and shared Default and
 * RefreshControl state.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using System.Data.Odbc;
using System.Threading;
using System.CodeDom;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;

namespace EvveRo.RENBELIX.DatabaseObjects {
    /// <summary>
    /// Every member shown is static. The methods share state through Default, RefreshControl,
    /// MainConnector and the DSStatement passed by reference, and also through
    /// Data_Source_Statement and the Delta_ values they read unqualified, so the order in which
    /// callers run them decides what text each one sees.
    /// </summary>
    public class DSCODBCLoad
    {
       
        /// <summary>
        /// Reads only the result schema of Work_StatementTemp and registers each column not yet
        /// present in the final warehouse structure, with its mapped warehouse type, key flag and
        /// order. The schema query is tried up to four times, rewritten between tries; any failure
        /// left after that sets bDSMappedTable to false.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            /// <summary>
            /// These methods are sure enough to read structures from any anonymous interface (regardless of its type).
            /// </summary>

            Default.DSUtilLog("Mapping ODBC", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
            // Any exception not handled by the inner blocks ends in the outer catch, which reports
            // error 01056,01. That catch does not change bDSMappedTable, unlike the connection and
            // retry failures, which set it to false before returning.
            try
            {

                // These per-column work variables live outside the retry loop and are reset at the
                // start of each schema row. sMpgColumnType, sName and sTag end up holding the
                // size, precision and scale as text, because NormalizeLengthPrecisionScale takes
                // them as ref strings.
                string DSColumnName = string.Empty;
                string sMpgColumnType = string.Empty;
                string sMpgColumnSql = string.Empty;
                bool DSColumnIsKey = false;
                int DSColumnSizeNative = 0;
                int DSColumnNumericPrecisionNative = 0;
                int DSColumnNumericScaleNative = 0;
                string sMpgColumnNativeType = string.Empty;
                // nMpgColumnOrder is passed as zero for every column. nMpgColumnKeyOrder counts up
                // from one as columns are registered and is handed to MappingColumns as the
                // running count.
                int nMpgColumnOrder = 0;
                int nMpgColumnKeyOrder = 0;
                string sName = string.Empty;
                string sTag = string.Empty;
                string sClause = string.Empty;
                // Receives the mirrored type letter from SetOdbcTypeToDW. That method leaves it
                // untouched for many types, and it is not reset per row, so it can still hold an
                // earlier column's letter.
                string sMpgColumnTypeMirrored = string.Empty;

                // Key variable assignment
                string connectionString = DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);

                // Controlling the mapping of a table based on ODBC methods.
                bool bIsOracleOrPostgres = false;
                // These driver flags are set during detection. The mapping call below passes true
                // as its last argument only when all three stay false, and that makes timestamp
                // and rowversion columns map to varbinary(8) instead of datetime.
                bool bIsMySqlConnect = false;
                bool bIsCDataMonday = false;
                // The using block disposes the connection on every way out of the method,
                // including the early error returns after a failed open and after the fourth
                // failed schema read.
                using (OdbcConnection cnn = new OdbcConnection(connectionString))
                {
                    try
                    {
                        // The data source's timeout, in seconds, is used here for opening the
                        // connection and again below as the schema command's CommandTimeout.
                        int ConTimeout = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout;
                        cnn.ConnectionTimeout = ConTimeout;
                        // A failed open can show up in two ways: a non-empty
                        // MetadataSystemBase.SourceError after the call, or an exception. Both
                        // produce the same ODBC 0303 message naming the data source, set
                        // bDSMappedTable to false and end the method before any schema is read.
                        MetadataSystemBase.OpenWithTimeout(cnn, ConTimeout);

                        Default.DSUtilLog("OpenWithTimeout", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                        Default.DSUtilLog("OpenWithTimeout", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                        
                        if (!string.IsNullOrEmpty(MetadataSystemBase.SourceError))
                        {
                            RefreshControl.MergeMessageResult(
                                string.Format(@"[DS ERROR: ODBC 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}" +
                                    "- {5}",
                                    DSToolkitBase.LineNumber(), Default.DSinfo_TableName,
                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                    DSConstantArea.gAppCstLineBreak,
                                    DSConstantArea.gAppCstLineBreak,
                                    MetadataSystemBase.SourceError
                                    ),
                                true,
                                "");
                            Default.bDSMappedTable = false;
                            return;
                        }

                    }
                    catch (Exception Ex)
                    {
                        RefreshControl.MergeMessageResult(
                            string.Format(@"[DS ERROR: ODBC 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}" +
                                "- {5}",
                                DSToolkitBase.LineNumber(), Default.DSinfo_TableName,
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                DSConstantArea.gAppCstLineBreak,
                                DSConstantArea.gAppCstLineBreak,
                                Ex.Message),
                            true,
                            "");
                        Default.bDSMappedTable = false;
                        return;

                    }
                    
                    MainConnector.DataWarehouse.Direct_Command = string.Empty;
                    // Evaluation of capabilities and resources in the data source.
                    try
                    {
                        // Detection lowercases the server version string (held in the variable
                        // named error) and the driver name, then tests the branches in order, so
                        // only the first match rewrites Work_StatementTemp. Any exception while
                        // reading these properties is swallowed. The statement is then used as it
                        // is and all three flags stay false.
                        string error = cnn.ServerVersion?.ToString().ToLower() ?? string.Empty;
                        string driverName = cnn.Driver?.ToLower() ?? string.Empty;
                        // A server version containing "mongo" or "simba" turns bracket-quoted
                        // identifiers into backticks. For example, [Orders] becomes `Orders`.
                        if (error.Contains("mongo") || error.Contains("simba"))
                        {
                            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("[", "`").Replace("]", "`");
                        }
                        else if (driverName.Contains("cdata") && driverName.Contains("monday"))
                        {
                            bIsCDataMonday = true;
                            // For a driver whose name contains both "cdata" and "monday", brackets
                            // become double quotes only when IsAsteriskColumnList returns false
                            // for the statement. Otherwise the text is left as it is, but the flag
                            // is still set.
                            if (!DSCMapping.IsAsteriskColumnList(stmCurr.Work_StatementTemp))
                            {
                                stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp
                                                .Replace("[", "\"")
                                                .Replace("]", "\"");
                            }
                        }

                        else if (driverName.Contains("odbcci") || driverName.Contains("nqoa"))
                        {
                            // Driver names containing "odbcci" or "nqoa" set bIsMySqlConnect and
                            // switch brackets to double quotes, for example [Orders] to "Orders".
                            bIsMySqlConnect = true;
                            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp
                                            .Replace("[", "\"")
                                            .Replace("]", "\"");

                        }
                        else if (driverName.Contains("pvx"))  // ProvideX Driver
                        {
                            // For "pvx" drivers the statement loses its brackets through
                            // DSUnBracket. BulkCopySpecialOpen is also set on the data source
                            // entry, which ExecuteBulkCopy later reads to buffer the rows before
                            // copying.
                            stmCurr.Work_StatementTemp = DSToolkitBase.DSUnBracket(stmCurr.Work_StatementTemp, false);
                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopySpecialOpen = true;
                            if (stmCurr.Work_StatementTemp.ToUpper().Contains("ORDER BY"))
                            {
                                // The cut is made at the last ORDER BY, matched
                                // case-insensitively, and keeps everything before it, including
                                // the trailing space. For example, "SELECT a FROM t ORDER BY a"
                                // becomes "SELECT a FROM t ".
                                stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Substring(0, stmCurr.Work_StatementTemp.ToUpper().LastIndexOf("ORDER BY"));
                            }
                        }
                        else if (driverName.Contains("ora") || driverName.Contains("postgres"))
                        {
                            // Driver names containing "ora" or "postgres" only set the flag. Their
                            // statement text is not rewritten.
                            bIsOracleOrPostgres = true;
                        }

                    }
                    catch (Exception)
                    {
                        // Do Nothing
                    }
                    // cnn.Driver is read here outside the guarded detection block, so an exception
                    // from it goes to the method's outer catch rather than to the retry loop.
                    Default.DSUtilLog("Mapping ODBC\r\nDriver version:" + cnn.Driver.ToLower().Replace(".dll", "") + " - " + cnn.ServerVersion, "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on);

                    // The same command object serves every try. Only CommandText changes between
                    // tries, while the connection and timeout stay fixed.
                    OdbcCommand cmd = new OdbcCommand()
                    {
                        Connection = cnn,
                        CommandText = "",
                        CommandTimeout = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout
                    };

                    // iTry counts failed executions only. A fully processed schema leaves the loop
                    // through break, and each failure rewrites Work_StatementTemp before the next
                    // try.
                    int iTry = 0;
                    while (true)
                    {
                        
                        Default.DSUtilLog(" Command -> " + stmCurr.Work_StatementTemp, "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
                        

                        try
                        {
                            cmd.CommandText = stmCurr.Work_StatementTemp;
                            // Event records from the data source
                            DataTable rs;
                            // SchemaOnly asks the driver for column metadata without returning
                            // rows. GetSchemaTable yields one row per result column, with fields
                            // such as ColumnName, ColumnSize, NumericPrecision, NumericScale and
                            // DataType.
                            using (OdbcDataReader dataReader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                rs = dataReader.GetSchemaTable();
                            }

                            // Header in the mirrored table mapping
                            DSCMapping.DisplayInfoStructure(0, "");

                            foreach (DataRow c in rs.Rows)
                            {
                                // Initialization of variables for extraction of Mpg columns
                                nMpgColumnOrder =
                                DSColumnNumericScaleNative =
                                DSColumnNumericPrecisionNative =
                                DSColumnSizeNative = 0;

                                sTag =
                                sName =
                                sMpgColumnType = string.Empty;


                                // The lookup text is the name in brackets followed by one space;
                                // for example, column Id is searched as "[Id] " in
                                // Work_LoadFinalStructureinDW. A match skips the column, so
                                // columns already in the warehouse structure are not registered
                                // again and do not advance the key count.
                                DSColumnName = c["ColumnName"].ToString();
                                // Control variables
                                if (!stmCurr.Work_LoadFinalStructureinDW.Contains("[" + DSColumnName + "] "))
                                {
                                    // Size, precision and scale are parsed from their text form. A
                                    // schema value whose text is not an integer throws here, and
                                    // the whole try is then treated as a failure by the retry
                                    // handler below.
                                    DSColumnSizeNative = int.Parse(c["ColumnSize"].ToString());
                                    DSColumnNumericPrecisionNative = int.Parse(c["NumericPrecision"].ToString());
                                    DSColumnNumericScaleNative = int.Parse(c["NumericScale"].ToString());
                                    // DataType holds a .NET type name such as System.String. It is
                                    // lowercased here, and SetOdbcTypeToDW strips the "system."
                                    // prefix before matching.
                                    sMpgColumnNativeType = c["DataType"].ToString().ToLower();

                                    // Filters and exceptions
                                    if (!stmCurr.Work_LoadFinalStructureinDW.Contains("[" + DSColumnName + "] "))
                                    {
                                        // Recovery of data types "expected" in the DW
                                        sMpgColumnSql = SetOdbcTypeToDW(DSColumnName, ref DSColumnSizeNative, ref DSColumnNumericPrecisionNative, ref DSColumnNumericScaleNative, ref sMpgColumnTypeMirrored, sMpgColumnNativeType, (!bIsOracleOrPostgres && !bIsMySqlConnect && !bIsCDataMonday));

                                        // The mapped warehouse type comes back in lowercase, for
                                        // example "varchar(40)", and is kept in uppercase as
                                        // "VARCHAR(40)". An empty result is reported as error
                                        // 01056,03 and the column is skipped with continue, before
                                        // the key count advances.
                                        if (sMpgColumnSql != "")
                                        {
                                            sMpgColumnSql = sMpgColumnSql.ToUpper();
                                        }
                                        else
                                        {
                                            RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01056,03,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                      DSToolkitBase.LineNumber(), DSColumnName, Default.DSinfo_TableName, sMpgColumnNativeType), false, "");
                                            continue;
                                        }

                                        // Control key column
                                        if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName) && DSToolkitBase.DSUnBracket(DSColumnName.ToUpper(), false) == DSToolkitBase.DSUnBracket(stmCurr.ActiveFilterColumnsName.ToString().ToUpper(), false))
                                        {
                                            // A column counts as the key when its name equals
                                            // ActiveFilterColumnsName after both pass through
                                            // DSUnBracket and uppercasing, so differences in case
                                            // do not matter. The flag is written to
                                            // Default.DSColumnIsKey first and then copied into the
                                            // local.
                                            Default.DSColumnIsKey = true;
                                        }
                                        else
                                        {
                                            Default.DSColumnIsKey = false;
                                        }

                                        // Assignment
                                        nMpgColumnOrder = 0;
                                        DSColumnName = DSColumnName.ToString();
                                        sMpgColumnSql = sMpgColumnSql.ToString();
                                        // Size, precision and scale travel as text into
                                        // NormalizeLengthPrecisionScale and are parsed back into
                                        // integers for MappingColumns. For example, a decimal(18,
                                        // 2) column carries 21, 18 and 2, because SetOdbcTypeToDW
                                        // rewrites a decimal's size as precision plus scale plus
                                        // one.
                                        sMpgColumnType = DSColumnSizeNative.ToString();
                                        sName = DSColumnNumericPrecisionNative.ToString();
                                        sTag = DSColumnNumericScaleNative.ToString();
                                        DSColumnIsKey = Default.DSColumnIsKey;
                                        // sClause is the native type without its namespace, in
                                        // uppercase. For example, System.Int32 becomes
                                        // "system.int32", then "int32", then "INT32".
                                        sClause = sMpgColumnNativeType.ToLower().Replace("system.", "").ToUpper();


                                        // nMpgColumnKeyOrder is declared before the retry loop and
                                        // advances once per registered column, so the first column
                                        // that is mapped gets 1, the next 2, and so on.
                                        nMpgColumnKeyOrder++;
                                        DSCMapping.NormalizeLengthPrecisionScale(ref sTag, ref sName, ref sMpgColumnType);
                                        DSCMapping.MappingColumns(ref stmCurr, nMpgColumnKeyOrder, DSColumnName, sClause, sMpgColumnSql, int.Parse(sMpgColumnType), int.Parse(sName), int.Parse(sTag), DSColumnIsKey, nMpgColumnOrder, false);

                                    }
                                }
                            }
                            // Rodape 
                            DSCMapping.DisplayInfoStructure(2, "");
                            // break is reached only after every schema row has been handled and
                            // the footer written. Any exception during that pass, including a
                            // parse failure, goes to the handler below and counts as one failed
                            // try.
                            break;
                        }

                        catch (Exception Ex)
                        {
                            // The fourth failure ends mapping. Its message shows the statement as
                            // configured (Work_LoadStatement), and its detail shows the rewritten
                            // Work_StatementTemp that last failed.
                            iTry++;
                            if (iTry > 3)
                            {
                                RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01052.{3}] The query failed during table mapping. :{0}.\r\n" +
                                   "Invalid syntax or components: {1}\r\n'{2}'", Default.DSinfo_TableName, Ex.Message, stmCurr.Work_LoadStatement,
                                        DSToolkitBase.LineNumber()), false,
                                    "Invalid syntax or components: " + Ex.Message + " '" + stmCurr.Work_StatementTemp + "'");
                                Default.bDSMappedTable = false;
                                return;
                            }
                            Default.DSUtilLog("[DS ERROR : 5818] - " + Ex.Message, "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on);

                            // && binds tighter than ||. This branch therefore runs when the
                            // statement has none of " LIMIT ", " TOP", "[" or a double quote, or
                            // whenever the error text contains "ACCESS". It falls back once to
                            // Work_LoadStatement. If the text already equals it, or equals it with
                            // brackets turned into spaces, nothing is left to try and mapping
                            // fails at once.
                            if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && !stmCurr.Work_StatementTemp.Contains("[") && !stmCurr.Work_StatementTemp.Contains("\"") || Ex.Message.ToUpper().Contains("ACCESS"))
                            {
                                if (stmCurr.Work_StatementTemp.ToString() != stmCurr.Work_LoadStatement.ToString() &&
                                     stmCurr.Work_StatementTemp.ToString() != stmCurr.Work_LoadStatement.Replace("[", " ").Replace("]", " "))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement.ToString();
                                    continue;
                                }
                                else
                                {
                                    RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01052.{3}] The query failed during table mapping. :{0}.\r\n" +
                                           "Invalid syntax or components: {1}\r\n'{2}'", Default.DSinfo_TableName, Ex.Message, stmCurr.Work_LoadStatement,
                                                DSToolkitBase.LineNumber()), false,
                                            "Invalid syntax or components: " + Ex.Message + " '" + stmCurr.Work_StatementTemp + "'");
                                    Default.bDSMappedTable = false;
                                    return;
                                }
                            }
                            else
                            {
                                // Otherwise the statement is loosened step by step: double quotes
                                // become spaces, and brackets do too when no LIMIT or TOP clause
                                // is present. Then the row-limit clause is rewritten. The TOP
                                // checks run in chain order, so each failed try moves only one
                                // stage: "TOP(000)" becomes "TOP 000 ", then "TOP 1 ", then the
                                // TOP is dropped and " LIMIT 1 " appended.
                                if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && stmCurr.Work_StatementTemp.Contains("\""))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("\"", " ").Replace("\"", " ");
                                }
                                if (!stmCurr.Work_StatementTemp.Contains(" LIMIT ") && !stmCurr.Work_StatementTemp.Contains(" TOP") && stmCurr.Work_StatementTemp.Contains("["))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("[", " ").Replace("]", " ");
                                }

                                // A " LIMIT 1 " added by an earlier try is removed again here. For
                                // example, "SELECT a FROM t LIMIT 1 " becomes "SELECT a FROM t ",
                                // with no row limit left.
                                if (stmCurr.Work_StatementTemp.Contains(" LIMIT 1 "))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace(" LIMIT 1 ", " ");
                                }
                                if (stmCurr.Work_StatementTemp.Contains("TOP 1 "))
                                {
                                    // For example, "SELECT TOP 1 a FROM t" becomes "SELECT  a FROM
                                    // t LIMIT 1 ". The next failure then removes the LIMIT through
                                    // the check above.
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("TOP 1 ", " ") + " LIMIT 1 ";
                                }
                                if (stmCurr.Work_StatementTemp.Contains("TOP 000 "))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("TOP 000 ", "TOP 1 ");
                                }
                                if (stmCurr.Work_StatementTemp.Contains("TOP(000)"))
                                {
                                    stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("TOP(000)", "TOP 000 ");
                                }
                                // Spaces left around a dot by the bracket replacement are closed
                                // up. For example, "[dbo].[t]", already turned into " dbo . t ",
                                // becomes " dbo.t ".
                                stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace(" . ", ".");
                            }

                            // Any text gathered in RefreshControl.ComandResult is written to the
                            // log after each failed try, before the loop runs the rewritten
                            // statement.
                            if (RefreshControl.ComandResult != "")
                            {
                                Default.DSUtilLog(RefreshControl.ComandResult, "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on);
                            }
                        }
                    }

                }
            }
            catch
            {
                // The message names the column held in Default.DSColumnName rather than the local
                // DSColumnName, and it leaves bDSMappedTable as it was.
                RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01056,01,{0}] Failed during the table mapping column {1} in table {2}.",
                                                              DSToolkitBase.LineNumber(), Default.DSColumnName, Default.DSinfo_TableName), false, "");
            }
        }

        /// <summary>
        /// Copies the rows of Data_Source_Statement from the ODBC source into the _Temp staging
        /// table, in up to four attempts (iTry 0 to 3). DSBulkCopyConfirm ends as 1 after a
        /// completed WriteToServer and as -1 on failure. LocalComandResult is a value parameter, so
        /// text put into it stays inside this call; results reach the caller through
        /// DSBulkCopyConfirm, MergeMessageResult and shared state.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, 
                    string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {

            /// Process in charge of extracting data from the data source and uploading it to the data warehouse.

            try
            {
                Default.DSUtilLog("ExecuteBulkCopy - ODBC Driver", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                bool bColumnMatch = false;
                string strOdbcDriver = " ODBC Driver : ";
                // Column mappings start switched on for every call. The data source's flag is set
                // to true and copied into the local, and later attempts may turn the local off.
                bool BulkCopyColumnMappings = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = true;
                bool bColumnConsistency = false;
                bool bIsProvideX = false;
                // BulkCopySpecialOpen may have been set by MappingNativeColumns for "pvx" drivers.
                // Either it or a "pvx" driver found below makes the rows be buffered into a
                // DataTable before the copy.
                bool BulkCopySpecialOpen = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopySpecialOpen;
                // Once buffering runs out of memory, this stays true for the rest of the call.
                // Later attempts then copy straight from the reader instead of buffering.
                bool bFallbackStreaming = false;

                // Each attempt opens its own source connection and resets DSBulkCopyConfirm to 0.
                // The steps below go ahead only while it is still 0: 0 means pending, 1 means
                // written and -1 means failed.
                for (int iTry = 0; iTry < 4; iTry++)
                {
                    DSBulkCopyConfirm = 0;
                    try
                    {
                        string connectionString = DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);
                        using (OdbcConnection cnOdbc = new OdbcConnection(connectionString))
                        {
                            OdbcDataReader drOdbc = null;
                            DataTable dtOdbc = null;
                            try
                            {
                                // If the open leaves MetadataSystemBase.SourceError set, the call
                                // ends at once with -1 and no retry. An exception is handled by
                                // the catch below, which may retry.
                                MetadataSystemBase.OpenWithTimeout(cnOdbc, Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout);
                                Default.DSUtilLog("OpenWithTimeout", "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                if (!string.IsNullOrEmpty(MetadataSystemBase.SourceError))
                                {
                                    RefreshControl.MergeMessageResult(
                                        string.Format(@"[DS ERROR: ODBC 0303,{0}] {1}: There was an error communicating with the data source ({2}). Check your credentials and try again. If this error persists, contact your data base administrator.{3}{4}" +
                                            "- {5}",
                                        DSToolkitBase.LineNumber(), Default.DSinfo_TableName,
                                        Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name,
                                        DSConstantArea.gAppCstLineBreak,
                                        DSConstantArea.gAppCstLineBreak,
                                        MetadataSystemBase.SourceError
                                        ),
                                        true,
                                        "");
                                    Default.bDSMappedTable = false;
                                    DSBulkCopyConfirm = -1;
                                    return;
                                }
                                // A successful open marks the data source Connected. This replaces
                                // an Unavailable status that an earlier failed open may have set.
                                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status != DataSourceStatus.Connected)
                                {
                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Connected;
                                }
                                
                            }
                            catch (Exception Ex_ODBC_Connection)
                            {


                                string localComandResult = string.Format("[DS ERROR : 0306.{0}] {1} {2}/{3} - {4}", DSToolkitBase.LineNumber(), strOdbcDriver,
                                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Name, Default.DSinfo_TableName,
                                                    Ex_ODBC_Connection.Message);
                                Default.DSUtilLog(localComandResult, "_", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);

                                // A connection exception is retried in attempts 0 to 2 when the
                                // data source has a non-zero timeout or the message says "Timeout
                                // expired". For example, with a 30-second timeout, attempt 3
                                // reports the error, marks the source Unavailable and returns -1.
                                // With timeout 0 and any other message, the first failure is
                                // final.
                                if (iTry < 3)
                                {
                                    if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout != 0 || Ex_ODBC_Connection.Message.Contains("Timeout expired"))
                                    {
                                        // Maintain connection information, but try again, before terminating
                                        continue;
                                    }
                                }

                                LocalComandResult += localComandResult;
                                MergeMessageResult(localComandResult, true, string.Format("Timeout : {0}",
                                    Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout));
                                Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.Unavailable;
                                DSBulkCopyConfirm = -1;
                                return;
                            }

                                // If bColumnMatch is still true here, the previous attempt ran in
                                // column-match mode. The staging table it created with the extra
                                // CID columns is dropped and rebuilt from Work_LoadTempStructure
                                // alone, so the next copy matches the plain structure.
                                if (bColumnMatch)
                                {
                                    bColumnMatch = false;
                                    MainConnector.DataWarehouse.ExecuteNonQuery(@"
                    " + RefreshControl.IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                        DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                    " + RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                            (" + stmCurr.Work_LoadTempStructure + ");");
                                }



                                // Column-match mode is tried only on the second attempt (iTry 1).
                                // It needs a job type 1 run, a non-empty CID column definition and
                                // a statement that IsQueryComplex rejects. A statement that starts
                                // with SELECT TOP, ignoring spaces and case, never uses it.
                                if (RefreshControl.Work_JobType == 1 && iTry == 1 && !string.IsNullOrEmpty(Load_Definition_ColumnCID) && 
                                        !DSCMapping.IsQueryComplex(Data_Source_Statement, stmCurr))
                                {
                                    bColumnMatch = true;
                                }

                                // The TOP statement only supports evaluation with index, and therefore column mapping is not performed.
                                if (bColumnMatch && Data_Source_Statement.ToUpper().Replace(" ", "").StartsWith("SELECTTOP"))
                                {
                                    bColumnMatch = false;
                                }

                                string UnBracketWork = Data_Source_Statement;
                                if (bColumnMatch && UnBracketWork.ToUpper().StartsWith("SELECT"))
                                {
                                    // The CID content is spliced in after the first six
                                    // characters. With Load_Content_ColumnCID "x, ", the statement
                                    // "SELECT a FROM t" becomes "Select x,  a FROM t". The staging
                                    // table is recreated with Load_Definition_ColumnCID in front
                                    // of the usual structure, so the columns line up.
                                    UnBracketWork = "Select " + Load_Content_ColumnCID + UnBracketWork.Substring(6);
                                    MainConnector.DataWarehouse.ExecuteNonQuery(@"
                     " + RefreshControl.IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                            DROP TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp]
                     " + RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                            CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                (" + Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");");
                                }
                                else
                                {
                                    // Outside column-match mode the staging table is created only
                                    // when it is missing. An existing _Temp table is not dropped
                                    // at this point.
                                    MainConnector.DataWarehouse.ExecuteNonQuery(@"
                    " + RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                            (" + stmCurr.Work_LoadTempStructure + ");");
                                }

                                string StatementTemp = UnBracketWork;

                                try
                                {
                                    // The driver rewrites test substrings of the lowercased driver
                                    // name first, and test the server version only for "mongo". If
                                    // reading the driver throws, UnBracketWork stays as it is and
                                    // messages are labelled as from an unidentified driver.
                                    string driverVersion = cnOdbc.ServerVersion.ToString();
                                    // Variations of related to rights and resources in the data source           
                                    strOdbcDriver = " Driver (" + cnOdbc.Driver.ToLower().Replace(".dll", "") + "/" + driverVersion + "): ";
                                    string localDriverType = cnOdbc.Driver.ToLower();

                                    if (localDriverType != null)
                                    {
                                    
                                        if (localDriverType.Contains("simba"))
                                        {
                                            strOdbcDriver = " Simba Driver (" + cnOdbc.Driver + "): ";
                                            UnBracketWork = UnBracketWork.Replace("[", "`").Replace("]", "`");
                                    }
                                    else if (localDriverType.Contains("pvx"))
                                    {
                                        bIsProvideX = true;
                                        strOdbcDriver = " ProvideX Driver (" + cnOdbc.Driver + "): ";
                                        UnBracketWork = DSToolkitBase.DSUnBracket(UnBracketWork, false);
                                        if (UnBracketWork.ToUpper().Contains("ORDER BY"))
                                        {
                                            // For "pvx" drivers the ORDER BY tail is removed, as
                                            // in MappingNativeColumns. A delta value containing T
                                            // is replaced in the statement by its part before the
                                            // last T, so a date-and-time value keeps only its
                                            // date.
                                            UnBracketWork = UnBracketWork.Substring(0, UnBracketWork.ToUpper().LastIndexOf("ORDER BY"));
                                        }
                                        if (Delta_Conditional_Source_Value.ToString().ToUpper().Contains("T"))
                                        {
                                            UnBracketWork = UnBracketWork.Replace(Delta_Conditional_Source_Value,
                                                Delta_Conditional_Source_Value.Substring(0, Delta_Conditional_Source_Value.ToUpper().LastIndexOf("T")));
                                        }
                                    }
                                    else if (localDriverType.Contains("monday"))
                                    {

                                        strOdbcDriver = " Monday Driver (" + cnOdbc.Driver + "): ";
                                        UnBracketWork = UnBracketWork.Replace("[", "\"").Replace("]", "\"");
                                    }

                                    else if (localDriverType.Contains("odbcci"))
                                    {

                                        strOdbcDriver = " Pervasive Driver (" + cnOdbc.Driver + "): ";
                                        UnBracketWork = UnBracketWork.Replace("[", "\"").Replace("]", "\"");
                                    }
                                    else if (localDriverType.Contains("nqoa"))
                                    {

                                        strOdbcDriver = " NetSuite Driver (" + cnOdbc.Driver + "): ";
                                        // The ODBC date escape {d'value'} written by MountControls
                                        // becomes TO_DATE('value','YYYY-MM-DD HH24:MI:SS').
                                        // Slashes in the value become dashes and a remaining T
                                        // becomes a space, and brackets become double quotes.
                                        UnBracketWork =
                                            UnBracketWork.Replace("[", "\"").Replace("]", "\"")
                                            .Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}",
                                            "TO_DATE('" + Delta_Conditional_Source_Value.Replace("T00:00:00", "").Replace("/", "-").Replace("T", " ") + "','YYYY-MM-DD HH24:MI:SS')");
                                    }
                                    else if (driverVersion.ToLower().Contains("mongo"))
                                    {
                                        strOdbcDriver = " MongoDB Driver (" + driverVersion + "): ";
                                        

                                        // When the server version contains "mongo", brackets
                                        // become backticks and the {d'value'} escape becomes a
                                        // plain quoted literal, with slashes turned into dashes.
                                        UnBracketWork = UnBracketWork.Replace("[", "`").Replace("]", "`")
                                            .Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}",
                                            "'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "").Replace("/", "-") + "'");
                                    }
                                    }
                                    Default.DSUtilLog(strOdbcDriver + " (" + cnOdbc.Driver.ToLower().Replace(".dll", "") + "/" + cnOdbc.ServerVersion + ")", "_", DSConstantArea.ETLExecutableName, 39, DSLog.bDebug_on, DSLog.bDebug_on);

                                }
                                catch
                                {
                                    strOdbcDriver = " Unidentified ODBC driver : ";
                                }

                                // The command carries the data source timeout. Every fallback
                                // below reuses this object and changes only its CommandText.
                                OdbcCommand odbcCommand = new OdbcCommand(UnBracketWork, cnOdbc)
                                {
                                    CommandTimeout = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Timeout
                                };

                                #region odbc_execute
                                try
                                {
                                    Default.DSUtilLog("Command -> " + UnBracketWork.ToString(), "_", DSConstantArea.ETLExecutableName, 39, DSLog.bDebug_on, DSLog.bDebug_on);
                                    // DSConstantArea.CommandBehavior chooses SequentialAccess,
                                    // which makes the reader return each row's columns in order as
                                    // a stream. Every fallback except A follows the same switch.
                                    if (DSConstantArea.CommandBehavior)
                                    {
                                        drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                    }
                                    else
                                    {
                                    drOdbc = odbcCommand.ExecuteReader();
                                    }
                                Default.DSUtilLog("Command successfully!", "Ref. 0001", DSConstantArea.ETLExecutableName, 39, DSLog.bDebug_on, DSLog.bDebug_on);
                                }
                                catch (Exception Ex_odbcCommand)
                                {
                                    Default.DSUtilLog("[DS ERROR: ERL 7848," + DSToolkitBase.LineNumber().ToString() + "] - " + Ex_odbcCommand.Message, Default.GetExceptionInformation(Ex_odbcCommand), DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                    if (drOdbc == null && Ex_odbcCommand.Message.Contains("[") && Ex_odbcCommand.Message.Contains("]") && bIsProvideX)
                                    {
                                        odbcCommand.CommandText = DSToolkitBase.DSUnBracket(odbcCommand.CommandText, false);
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability A-->> " + odbcCommand.CommandText.ToString(), "_",
                                                DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            drOdbc = odbcCommand.ExecuteReader();
                                            Default.DSUtilLog("Command successfully!", "Ref. 0002", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand2)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7854," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand2.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    // B removes "T00:00:00" from the current command text, which
                                    // may already carry A's change.
                                    if (drOdbc == null && odbcCommand.CommandText.Contains("T00:00:00"))
                                    {
                                        odbcCommand.CommandText = odbcCommand.CommandText.Replace("T00:00:00", "");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability B-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0003", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand3)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7870," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand3.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    // C cuts the current text at its last ORDER BY, matched
                                    // case-insensitively, keeping any change B made.
                                    if (drOdbc == null && odbcCommand.CommandText.ToUpper().Contains("ORDER BY"))
                                    {
                                        odbcCommand.CommandText = odbcCommand.CommandText.Substring(0, odbcCommand.CommandText.ToUpper().LastIndexOf("ORDER BY"));
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability C-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0004", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand4)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7895," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand4.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    // D to F run only when a delta value exists and UnBracketWork
                                    // still contains the {d'…'} escape built from it. They rebuild
                                    // the text from UnBracketWork, so the changes made by A to C
                                    // are not carried over. D turns the T separators in the value
                                    // into spaces.
                                    if (drOdbc == null && Delta_Conditional_Source_Value != "" && UnBracketWork
                                        .Contains("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}"))
                                    {
                                        odbcCommand.CommandText = UnBracketWork
                                            .Replace(Delta_Conditional_Source_Value, Delta_Conditional_Source_Value.Replace("T", " "));
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability D-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0005", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand5)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7881," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand5.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    if (drOdbc == null && Delta_Conditional_Source_Value != "" && UnBracketWork
                                        .Contains("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}"))
                                    {
                                        // E replaces the escape with a space and a plain quoted
                                        // literal. For a value V, {d'V'} becomes  'V'.
                                        odbcCommand.CommandText = UnBracketWork
                                            .Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}", " '" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability E-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0006", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand6)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7895," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand6.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    if (drOdbc == null && Delta_Conditional_Source_Value != "" && UnBracketWork
                                        .Contains("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}"))
                                    {
                                        // F builds the same quoted-literal text as E from
                                        // UnBracketWork and runs it once more.
                                        odbcCommand.CommandText = UnBracketWork
                                            .Replace("{d'" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'}", " '" + Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability F-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0007", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand7)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7912," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand7.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }

                                    if (drOdbc == null)
                                    {
                                        odbcCommand.CommandText = UnBracketWork = StatementTemp.Replace("[", "`").Replace("]", "`");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability G-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0008", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand8)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7915," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand8.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                    if (drOdbc == null)
                                    {
                                        odbcCommand.CommandText = UnBracketWork = StatementTemp.Replace("[", "\"").Replace("]", "\"");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability H-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0008", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand9)
                                        {
                                            Default.DSUtilLog(string.Format("[DS ERROR: ERL 7916,{0}] - {1}{2}",
                                                            DSToolkitBase.LineNumber(), strOdbcDriver, Ex_odbcCommand9.Message), @"
                                       " + Ex_odbcCommand9.Message + @" 
                                       " + Data_Source_Statement + @"
                                       " + odbcCommand.CommandText + @"
                                       " + Delta_Script_Value, DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                            // A failure of H becomes a user-facing message only on
                                            // the last attempt (iTry 3). The second argument to
                                            // MergeMessageResult is true only when the error text
                                            // contains ">=", and DSBulkCopyConfirm is set to -1.
                                            if (iTry > 2)
                                            {
                                                MergeMessageResult(string.Format("[DS ERROR: ERL 7916,{0}] - {1}{2}",
                                                                    DSToolkitBase.LineNumber(), strOdbcDriver, Ex_odbcCommand9.Message),
                                                     Ex_odbcCommand9.Message.Contains(">="), Ex_odbcCommand9.Message);
                                                DSBulkCopyConfirm = -1;
                                            }
                                        }
                                    }
                                    if (drOdbc == null)
                                    {
                                        odbcCommand.CommandText = UnBracketWork = StatementTemp.Replace("[", "").Replace("]", "");
                                        try
                                        {
                                            Default.DSUtilLog("Command suitability I-->> " + odbcCommand.CommandText.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            if (DSConstantArea.CommandBehavior)
                                            {
                                                drOdbc = odbcCommand.ExecuteReader(CommandBehavior.SequentialAccess);
                                            }
                                            else
                                            {
                                                drOdbc = odbcCommand.ExecuteReader();
                                            }
                                            Default.DSUtilLog("Command successfully!", "Ref. 0009", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                        }
                                        catch (Exception Ex_odbcCommand10)
                                        {
                                            Default.DSUtilLog("[DS ERROR: ERL 7917," + DSToolkitBase.LineNumber().ToString() + "] - " + strOdbcDriver + Ex_odbcCommand10.Message, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                    }
                                #endregion odbc_execute
                                }

                            // If there is still no reader after all fallbacks, the attempt ends
                            // with error 7945 and -1. The buffering and copy below are skipped
                            // because both require a confirm of 0.
                            if (drOdbc == null)
                            {
                                MergeMessageResult(string.Format("[DS ERROR : 7945] {0} Query no return from server, undetermined failure in syntax or datasource. Please review or consult technical support.", strOdbcDriver), false, "");
                                DSBulkCopyConfirm = -1;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(odbcCommand.CommandText) && UnBracketWork.ToLower() != odbcCommand.CommandText.ToLower())
                                {
                                    Default.DSUtilLog("Changing the command -> " + UnBracketWork + "  ==>  " + odbcCommand.CommandText, "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                }
                            }

                                // ProvideX: persist cursor immediately before BulkCopy (single session, no second connection)
                                if ((bIsProvideX || BulkCopySpecialOpen) && !bFallbackStreaming && drOdbc != null && DSBulkCopyConfirm == 0)
                                {
                                    try
                                    {
                                        Default.DSUtilLog("ProvideX: buffering result set before bulk copy", "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        // Buffering reads the whole result into an
                                        // invariant-culture DataTable with object-typed columns,
                                        // then closes the source before the copy. Blank column
                                        // names become Column plus the index, and duplicates get a
                                        // suffix: two columns named id become id and id_1.
                                        dtOdbc = new DataTable { Locale = System.Globalization.CultureInfo.InvariantCulture };
                                        for (int iCol = 0; iCol < drOdbc.FieldCount; iCol++)
                                        {
                                            string colName = drOdbc.GetName(iCol);
                                            if (string.IsNullOrWhiteSpace(colName))
                                            {
                                                colName = string.Format("Column{0}", iCol);
                                            }
                                            string baseName = colName;
                                            int sufixIdx = 1;
                                            while (dtOdbc.Columns.Contains(colName))
                                            {
                                                colName = string.Format("{0}_{1}", baseName, sufixIdx++);
                                            }
                                            dtOdbc.Columns.Add(colName, typeof(object));
                                        }

                                        // Reading Default.cancelToken.Token is guarded. If it
                                        // throws, buffering goes ahead with CancellationToken.None
                                        // and cannot be cancelled.
                                        CancellationToken ct;
                                        try
                                        {
                                            ct = Default.cancelToken.Token;
                                        }
                                        catch
                                        {
                                            ct = CancellationToken.None;
                                        }
                                        // One object array is reused for each row. Rows.Add builds
                                        // a new row from the array's values, and cancellation is
                                        // checked after each Read.
                                        var row = new object[drOdbc.FieldCount];
                                        bool cancelled = false;
                                        dtOdbc.BeginLoadData();
                                            int rowCount = 0;
                                            while (drOdbc.Read())
                                        {
                                            if (ct.IsCancellationRequested)
                                            {
                                                cancelled = true;
                                                break;
                                            }
                                            drOdbc.GetValues(row);
                                            dtOdbc.Rows.Add(row);
                                                // Every 10,000 rows the count is published to
                                                // DSBulkCopy_RowCount and to the current statement's
                                                // Work_TotalRowCount, and UpdateLineCount is called.
                                                // After 25,000 rows the last published value is
                                                // 20,000, and both are set back to 0 once reading
                                                // ends.
                                                if (++rowCount % 10000 == 0)
                                                {
                                                    RefreshControl.DSBulkCopy_RowCount = (Default.dicStatement[RefreshControl.ObjectId.Value].Work_TotalRowCount = rowCount);
                                                    RefreshControl.UpdateLineCount();
                                                }
                                        }
                                        dtOdbc.EndLoadData();

                                        try
                                        {
                                            // After buffering, the reader, command and source
                                            // connection are released one by one, each ignoring
                                            // its own exception. The copy below then works from
                                            // dtOdbc only.
                                            drOdbc.Dispose();
                                        }
                                        catch { }
                                        try
                                        {
                                            odbcCommand.Dispose();
                                        }
                                        catch { }
                                        try
                                        {
                                            cnOdbc.Close();
                                        }
                                        catch { }
                                        RefreshControl.DSBulkCopy_RowCount = (Default.dicStatement[RefreshControl.ObjectId.Value].Work_TotalRowCount = 0);

                                        // A cancelled read throws away the partial table and sets
                                        // -1, which skips the copy for this attempt.
                                        if (cancelled)
                                        {
                                            try
                                            {
                                                dtOdbc.Dispose();
                                            }
                                            catch { }
                                            dtOdbc = null;
                                            DSBulkCopyConfirm = -1;
                                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);
                                        }
                                        else
                                        {
                                            Default.DSUtilLog(string.Format("ProvideX: {0} rows buffered, source connection closed", dtOdbc.Rows.Count),
                                                "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                        }
                                        }
                                    catch (Exception ex_buffer)
                                    {
                                        try
                                        {
                                            dtOdbc?.Dispose();
                                        }
                                        catch { }
                                        dtOdbc = null;
                                        try
                                        {
                                            drOdbc.Dispose();
                                        }
                                        catch { }

                                        // An OutOfMemoryException switches this call to streaming.
                                        // continue starts the next attempt, which reopens the
                                        // connection and copies straight from the reader; on
                                        // attempt 3 the call ends with -1. Any other buffering
                                        // error is reported as 0312 and skips the copy.
                                        if (ex_buffer is System.OutOfMemoryException)
                                        {
                                            bFallbackStreaming = true;
                                            DSBulkCopyConfirm = -1;
                                            Default.DSUtilLog("ProvideX: buffer excedeu a memoria disponivel, revertendo para streaming - " + Default.DSinfo_TableName,
                                                "_", DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on);
                                            continue;
                                        }
                                        LocalComandResult = string.Format(
                                          "[DS ERROR ODBC {0} 0312.{1}] {2} - ProvideX buffering failure - {3}{4}",
                                          strOdbcDriver.Trim(), DSToolkitBase.LineNumber(), Default.DSinfo_TableName, ex_buffer.Message, DSConstantArea.gAppCstLineSkip);
                                        DSBulkCopyConfirm = -1;
                                        RefreshControl.MergeMessageResult(LocalComandResult, false, ex_buffer.Message);
                                        Default.DSUtilLog(LocalComandResult, Default.GetExceptionInformation(ex_buffer), DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on);
                                    }

                                }

                                if (DSBulkCopyConfirm == 0)
                                {
                                    try
                                    {
                                        // When mappings are on but the statement has no column
                                        // list yet, MappingNativeTable builds one with the remap
                                        // flags set. Any failure is ignored and the copy goes on
                                        // without it.
                                        if (BulkCopyColumnMappings && !(stmCurr.vStamentColumnsList.Count > 0))
                                        {
                                            Default.DSUtilLog("Build column mapping", "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                            stmCurr.Work_Ctrl_Remapping = stmCurr.Work_Ctrl_RemapReset = true;
                                            DSCMapping.MappingNativeTable(stmCurr, true);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                    try
                                    {
                                        // The number of columns compared is the buffered table's
                                        // when rows were buffered, and the reader's field count
                                        // otherwise, against the statement's column list. The
                                        // result decides later whether an
                                        // InvalidOperationException rebuilds the mapping.
                                        bool bConsistencyTest = DSCMapping.ColumnConsistencyTest(dtOdbc != null ? dtOdbc.Columns.Count : drOdbc.FieldCount, stmCurr.vStamentColumnsList.Count());
                                        bColumnConsistency = bConsistencyTest;
                                    }
                                    catch (Exception)
                                    {
                                        bColumnConsistency = false;
                                    }

                                    try
                                    {
                                    try
                                    {
                                        // The warehouse side uses its own SqlConnection built from
                                        // MainConnector's connection string. A failed Open sets
                                        // -1, so the copy is skipped. The 0909 message is merged
                                        // only while ConnectionFailure is false, and that flag is
                                        // not reset here.
                                        using (SqlConnection cnMpg =
                                        new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                                        {
                                            try
                                            {
                                                cnMpg.Open();
                                            }
                                            catch
                                            {

                                                if (!MainConnector.DataWarehouse.ConnectionFailure)
                                                {
                                                    MergeMessageResult("[DS ERROR : 0909] " + strOdbcDriver + "DataWarehouse.gAppCnstMessIPv4DataWarehouse", false, "");
                                                    MainConnector.DataWarehouse.ConnectionFailure = true;
                                                }
                                                DSBulkCopyConfirm = -1;
                                                // Message_Unable_Connect is added to
                                                // LocalComandResult at most once, guarded by a
                                                // Contains check.
                                                if (!LocalComandResult.Contains(MainConnector.DataWarehouse.Message_Unable_Connect))
                                                {
                                                    LocalComandResult += "[DS ERROR : 0909] " + strOdbcDriver + MainConnector.DataWarehouse.Message_Unable_Connect + DSConstantArea.gAppCstLineSkip;
                                                }
                                            }
                                            try
                                            {
                                                // A pending cancellation turns the attempt into a
                                                // failure (-1) and is logged in the finally block,
                                                // and the copy below is then skipped.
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
                                                    Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);

                                                }
                                            }
                                            try
                                            {
                                                // Consistency is measured again just before the
                                                // copy, after the warehouse connection was opened.
                                                bool bConsistencyTest = DSCMapping.ColumnConsistencyTest(dtOdbc != null ? dtOdbc.Columns.Count : drOdbc.FieldCount, stmCurr.vStamentColumnsList.Count());
                                                bColumnConsistency = bConsistencyTest;
                                            }
                                            catch (Exception)
                                            {
                                                bColumnConsistency = false;
                                            }

                                            if (DSBulkCopyConfirm == 0)
                                            {
                                                Default.DSUtilLog("Command -> " + UnBracketWork.ToString(), "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                                DSSocket.LineTracker(@"    Command -> " + UnBracketWork, DSToolkitBase.LineNumber(), false);
                                                // The staging table is created only when it is
                                                // missing, so repeating this on every attempt leaves
                                                // an existing table as it is.
                                                MainConnector.DataWarehouse.ExecuteNonQuery(@"
                                                    " + RefreshControl.IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                                                        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + @"_Temp] 
                                                            (" + stmCurr.Work_LoadTempStructure + ");");
                                                
                                                // TableLock takes a bulk update lock on the
                                                // destination for the copy. The destination is
                                                // RefreshControl.Output_TableName, and a
                                                // BulkCopyTimeout of 0 lets the copy run without a
                                                // time limit. Streaming is enabled only when copying
                                                // directly from the ODBC reader.
                                                using (SqlBulkCopy sqlCopy = new SqlBulkCopy(cnMpg, SqlBulkCopyOptions.TableLock, null))
                                                {
                                                    sqlCopy.DestinationTableName = RefreshControl.Output_TableName;
                                                    sqlCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                                                    sqlCopy.BulkCopyTimeout = 0;
                                                sqlCopy.EnableStreaming = dtOdbc == null;

                                                try
                                                {
                                                    if (BulkCopyColumnMappings)
                                                    {

                                                        DSSocket.LineTracker("   BulkCopyColumnMappings" + stmCurr.Work_CtrlColumnSList, DSToolkitBase.LineNumber(), false);
                                                            List<SqlBulkCopyColumnMapping> bulkCopyColumnList = new List<SqlBulkCopyColumnMapping>();
                                                        // DSColumnMapping fills the list, and its entries
                                                        // are added only when it returns true. The CID
                                                        // content columns are passed only when the final
                                                        // statement still contains them.
                                                        if (RefreshControl.DSColumnMapping(stmCurr, ref bulkCopyColumnList, UnBracketWork, UnBracketWork.Contains(Load_Content_ColumnCID) ? Load_Content_ColumnCID : ""))
                                                        {
                                                            foreach (SqlBulkCopyColumnMapping copyColumn in bulkCopyColumnList)
                                                            {
                                                                DSSocket.LineTracker("    bulkCopyColumnList -> Source '" + copyColumn.SourceColumn + "' --> Destination'" + copyColumn.DestinationColumn + "'", DSToolkitBase.LineNumber(), false);
                                                                sqlCopy.ColumnMappings.Add(copyColumn);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        DSSocket.LineTracker("   UnBulkCopyColumnMappings", DSToolkitBase.LineNumber(), false);
                                                    }

                                                    // A completed WriteToServer is the only step in this
                                                    // method that sets DSBulkCopyConfirm to 1.
                                                    if (dtOdbc != null)
                                                    {
                                                        sqlCopy.WriteToServer(dtOdbc);
                                                    }
                                                    else
                                                    {
                                                        sqlCopy.WriteToServer(drOdbc);
                                                    }
                                                    DSBulkCopyConfirm = 1;

                                                        // In debug mode the row count is read back from the
                                                        // _Temp table with an extra count query, and written
                                                        // to DSBulkCopy_RowCount and the log.
                                                        if (DSLog.bDebug_on)
                                                        {
                                                            int lastCount = 0;
                                                            lastCount = MainConnector.DataWarehouse.DSCount(DSDataWarehouse.TableName_Out + "_Temp", DSDataWarehouse.TableSchemaName_Out ?? "", false);
                                                            RefreshControl.DSBulkCopy_RowCount = lastCount;
                                                        Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.",lastCount), "Ref. 0010", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                                    }

                                                    }
                                                    catch (InvalidOperationException ioe)
                                                    {
                                                        // When the column counts were inconsistent,
                                                        // Rebuild_Remapping runs and the exception is
                                                        // rethrown. Setting iTry to 3 makes this the last
                                                        // attempt, and the 0311.7600 handler reports it.
                                                        // With consistent counts it is reported as 0366
                                                        // instead.
                                                        if (!bColumnConsistency)
                                                        {
                                                            iTry = 3; // ciclo termina
                                                            DSCMapping.Rebuild_Remapping(stmCurr);
                                                            throw;
                                                        }
                                                        LocalComandResult = string.Format("[DS ERROR ODBC {0} 0366.{1}] {2} {3}{4}", strOdbcDriver.Trim(), DSToolkitBase.LineNumber(), Default.DSinfo_TableName, ioe.Message, DSConstantArea.gAppCstLineSkip);
                                                        DSBulkCopyConfirm = -1;
                                                        Default.DSUtilLog(LocalComandResult, ioe.Message, DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                                    }
                                                    catch (Exception Ex_bulkCopyColumnList)
                                                {
                                                    string ErroMessage = Ex_bulkCopyColumnList.Message;

                                                    // A conversion error that mentions timestamp gets an
                                                    // explanatory prefix ending in "||". Once carried
                                                    // into LocalComandResult, this marker makes the
                                                    // error one that the loop does not retry.
                                                    if (ErroMessage.ToLower().Contains("timestamp") && ErroMessage.ToLower().Contains("convert"))
                                                    {
                                                        ErroMessage = "Cannot insert an explicit value into a timestamp column. \r\n" +
                                                                         "Use INSERT with a column list to exclude the timestamp column, \r\nor insert a DEFAULT into the timestamp column.||\r\n" + ErroMessage;
                                                        Default.DSUtilLog(string.Format("[DS ERROR ODBC {0} 0366.{1}] {2} {3}"
                                                                                       , strOdbcDriver.Trim(), DSToolkitBase.LineNumber(),
                                                                                        Default.DSinfo_TableName,
                                                                                        ErroMessage)
                                                                                       , ErroMessage, DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);

                                                    }

                                                    // Errors about a locale id or column mapping toggle
                                                    // the mappings. If they were off, they are turned on
                                                    // for the local and the data source. If they were
                                                    // on, they are turned off locally and a collate
                                                    // mismatch is reported with "Attention:", which the
                                                    // abort check later looks for in
                                                    // RefreshControl.ComandResult.
                                                    if (ErroMessage.ToLower().Contains("o id '") || ErroMessage.ToLower().Contains("the locale id '") || ErroMessage.ToLower().Contains("columnmapping"))
                                                    {
                                                        if (!BulkCopyColumnMappings)
                                                        {
                                                            Default.dicDataSource[stmCurr.vStatement_DataSource_Key].BulkCopyColumnMappings = BulkCopyColumnMappings = true;
                                                        }

                                                        else
                                                        {
                                                            LocalComandResult = string.Format("[DS ERROR ODBC {0} 0311.{1}] {2}(Column Mappings {3}) - Attention: Collate mismatch has occurred, and must be adjusted, this procedure can be explicitly enforced in the SQL Statement, for each field.{4}"
                                                                , strOdbcDriver.Trim(), DSToolkitBase.LineNumber(), Default.DSinfo_TableName, BulkCopyColumnMappings ? "Active" : "Inactive", DSConstantArea.gAppCstLineSkip) + ErroMessage + DSConstantArea.gAppCstLineSkip;
                                                            BulkCopyColumnMappings = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        LocalComandResult = string.Format("[DS ERROR ODBC {0} 0311.{1}] {2}(Column Mappings {3}) - {4}{5}", strOdbcDriver.Trim(), DSToolkitBase.LineNumber(), Default.DSinfo_TableName, BulkCopyColumnMappings ? "Active" : "Inactive"
                                                            , ErroMessage, DSConstantArea.gAppCstLineSkip);
                                                    }
                                                    DSBulkCopyConfirm = -1;
                                                    // "||" marks the error as final and clears
                                                    // column-match mode. It is added when a reader
                                                    // exists and the text lacks "syntax", and also for
                                                    // overflow or 1753 errors.
                                                    if (drOdbc != null && !LocalComandResult.ToLower().Contains("syntax") && !LocalComandResult.Contains("||"))
                                                    {
                                                        LocalComandResult += "||";
                                                        bColumnMatch = false;
                                                    }
                                                    if (LocalComandResult.ToLower().Contains("overflow") || LocalComandResult.ToLower().Contains("1753"))
                                                    {
                                                        if (!LocalComandResult.Contains("||"))
                                                        {
                                                            LocalComandResult += "||";
                                                            bColumnMatch = false;
                                                        }
                                                    }
                                                    Default.DSUtilLog(LocalComandResult, ErroMessage, DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on);
                                                    // continue runs the finally blocks and then starts
                                                    // the next attempt when column-match mode is still
                                                    // on or the error has no "||", for example a syntax
                                                    // error without overflow. Otherwise control goes on
                                                    // to the check for retrying without mappings.
                                                    if (bColumnMatch || !LocalComandResult.Contains("||"))
                                                    {
                                                        continue;
                                                    }
                                                }
                                                    finally
                                                    {
                                                        // This finally releases the reader and closes the
                                                        // bulk copy object on every way out of the copy,
                                                        // including continue and rethrow. It then checks for
                                                        // cancellation and logs the structures when the
                                                        // attempt failed.
                                                        if (drOdbc != null)
                                                        {
                                                            try { drOdbc.Dispose(); } catch { }
                                                        }
                                                        if (sqlCopy != null)
                                                        {
                                                            try { sqlCopy.Close(); } catch { }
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
                                                                Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);

                                                            }
                                                        }
                                                        if (DSBulkCopyConfirm == -1)
                                                        {
                                                            Default.DSUtilLog("[DS ERROR : 4304,ODBC]  " + LocalComandResult + "\r\n" + stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                                            "Statement : " + UnBracketWork + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure +
                                                            ")\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW +
                                                            ") \r\n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations +
                                                            ") ", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);

                                                        }


                                                    }
                                                // The attempt's message is merged into the shared
                                                // result unless the warehouse connection has failed.
                                                if (!MainConnector.DataWarehouse.ConnectionFailure)
                                                {
                                                    MergeMessageResult(LocalComandResult, false, "");
                                                }

                                                // A failed copy with mappings on, in attempts 0 or 1
                                                // and with no abort requested, is retried without
                                                // mappings. The loop's increment after iTry is set
                                                // to 2 makes the retry attempt 3.
                                                if (iTry < 2 && DSBulkCopyConfirm != 1 && BulkCopyColumnMappings && !RefreshControl.IsAbortProcess())
                                                {
                                                    if (BulkCopyColumnMappings)
                                                    {
                                                        BulkCopyColumnMappings = false;
                                                    }
                                                    // The next attempt, the last, copies without the mappings.
                                                    iTry = 2;

                                                    Default.DSUtilLog("Set Inactive nominal column mapping",
                                                        "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                                                    continue;
                                                }
                                                    
                                            }
                                        }
                                    }
                                    }
                                    catch (Exception Ex_bulkCopy)
                                    {
                                        // Exceptions from the warehouse side, including the
                                        // rethrown InvalidOperationException, are reported as
                                        // 0311.7600 with -1. The merge is skipped once
                                        // ConnectionFailure is set.
                                        LocalComandResult = "[DS ERROR : 0311.7600] " + strOdbcDriver + Default.DSinfo_TableName + " - " +
                                            Ex_bulkCopy.Message + DSConstantArea.gAppCstLineSkip;
                                        DSBulkCopyConfirm = -1;
                                        if (!MainConnector.DataWarehouse.ConnectionFailure)
                                        {
                                            MergeMessageResult(LocalComandResult, false, "");
                                        }
                                        Default.DSUtilLog(LocalComandResult, "_", DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on);
                                    }
                                    }
                                finally
                                {
                                    
                                    // The outer finally releases the reader and the buffered table
                                    // whatever path the attempt took, and repeats the cancellation
                                    // check. On any result below 1 it logs the statement, the
                                    // structures and the CREATE TABLE text with the CID
                                    // definition.
                                    if (drOdbc != null)
                                    {
                                        try { drOdbc.Dispose(); } catch { }
                                    }

                                    if (dtOdbc != null)
                                    {
                                        try { dtOdbc.Dispose(); } catch { }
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
                                            Default.DSUtilLog(" Is Cancellation Requested : " + stmCurr.vStatement_Name_Statement + " - Process failed! ", "_", DSConstantArea.ETLExecutableName, 01, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 50000);

                                        }
                                    }
                                    if (DSBulkCopyConfirm < 1)
                                    {
                                        Default.DSUtilLog("[DS ERROR : 4306,ODBC]  " + Default.DSinfo_TableName + "\r\n" + LocalComandResult + "\r\n" + 
                                            stmCurr.Work_LoadTempStructure + "\r\n" + stmCurr.Work_LoadFinalStructureinDW,
                                        "Statement : " + UnBracketWork + "\r\nSql structure: Temporary Table(" + stmCurr.Work_LoadTempStructure +
                                        ")\r\n               Data Warehouse (" + stmCurr.Work_LoadFinalStructureinDW +
                                        ") \r\n               Transformation (" + stmCurr.Work_LoadTMP2FinalTransformations +
                                        ") \r\n\r\n        CREATE TABLE[" + DSDataWarehouse.TableSchemaName_Out + "].[" + DSDataWarehouse.TableName_Out + "_Temp] \r\n                                (" +
                                        Load_Definition_ColumnCID + stmCurr.Work_LoadTempStructure + ");", DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                                    }                                

                                }

                                // "Attention:" or "conver" in the merged result, for example from
                                // a collate mismatch or a conversion error, makes RefreshControl
                                // abort the process.
                                if (!MainConnector.DataWarehouse.ConnectionFailure && !string.IsNullOrEmpty(LocalComandResult))
                                {
                                    MergeMessageResult(LocalComandResult, false, "");
                                    if (RefreshControl.ComandResult.Contains("Attention:")
                                        || RefreshControl.ComandResult.Contains("conver"))
                                    {
                                        RefreshControl.SetAbortProcess();
                                    }
                                }                                

                            // The for loop only goes round again when column-match mode was active
                            // and the load was not confirmed. Otherwise the first attempt that
                            // gets this far ends the loop. Connection retries, the out-of-memory
                            // fallback and the retry without column mappings reach the next
                            // attempt through their own continue statements.
                            if ((!(DSBulkCopyConfirm == 1)) && bColumnMatch)
                            {
                                // The message is cleared so that the column-match retry starts
                                // with an empty LocalComandResult and its "||" check is not
                                // affected by this attempt.
                                LocalComandResult = "";
                                continue;
                            }
                            break;
                                }
                        }
                    }
                    catch (Exception Ex_odbc)
                    {
                        // A general failure of one attempt sets -1 and is logged, and the for loop
                        // then goes on to the next attempt. The call ends with -1 only if the last
                        // attempt also fails.
                        DSBulkCopyConfirm = -1;
                        Default.DSUtilLog("[DS ERROR: ODBC5566] General failure while loading data from table" + Default.DSinfo_TableName + ", check data sources!", Default.GetExceptionInformation(Ex_odbc), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);

                    }
                }
            }
            catch (Exception Ex_ODBC_Connection)
            {

                // Reached only for failures outside the attempt loop body, such as looking up the
                // data source entry before the first attempt.
                LocalComandResult = string.Format("[DS ERROR ODBC 05698.{0}] {1}(An abnormal ODBC initialization failure occurred. Please try again later. If needed, consult technical support.", DSToolkitBase.LineNumber(), Default.DSinfo_TableName);
                DSBulkCopyConfirm = -1;

                Default.DSUtilLog(LocalComandResult, Default.GetExceptionInformation(Ex_ODBC_Connection), DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_on);

            }



        }


        /// <summary>
        /// Appends the delta test "column &gt;= value" and an ORDER BY on that column to
        /// Data_Source_Statement, and chooses the form of the literal from Delta_DataType_Source.
        /// The delta column name is lowercased before it is bracketed, and the statement is changed
        /// in place.
        /// </summary>
        public static void MountControls(ref DSStatement stmCurr)
        {
            /// <summary>
            /// Prepares the delta control mechanisms
            /// </summary>

            string sDSSQLColumnName = stmCurr.Work_DeltaColumnCntrl.ToLower();

            // Without " where " (with spaces, any case), a bare WHERE is appended; for example,
            // "SELECT * FROM t" becomes "SELECT * FROM t WHERE ". A trailing ORDER BY is removed
            // only in the branch where a WHERE exists.
            if (!Data_Source_Statement.ToLower().Contains(" where "))
                Data_Source_Statement += " WHERE ";
            else
            {
                if (Data_Source_Statement.ToLower().Contains(" order by "))
                {
                    Data_Source_Statement = Data_Source_Statement.Substring(0, Data_Source_Statement.ToLower().LastIndexOf(" order by "));
                }
                // The existing condition after the last WHERE is wrapped in parentheses, so the
                // delta test is ANDed with all of it. For example, "SELECT * FROM t WHERE a = 1 OR
                // b = 2 ORDER BY c" becomes "SELECT * FROM t WHERE (a = 1 OR b = 2) AND ".
                string sWhere = Data_Source_Statement.Substring(Data_Source_Statement.ToLower().LastIndexOf(" where ") + 7) + ") AND ";
                Data_Source_Statement = Data_Source_Statement.Substring(0, Data_Source_Statement.ToLower().LastIndexOf(" where ")) + " WHERE (" + sWhere;

            }
            string vAux = Delta_DataType_Source.ToUpper();
            
            // Cases are tested from top to bottom and the first substring match wins, so any type
            // name containing INT, such as BIGINT or SMALLINT, takes the numeric branch.
            switch (vAux)
            {
                case string _ when vAux.Contains("BIT"):
                case string __ when vAux.Contains("FLOAT"):
                case string ___ when vAux.Contains("MONEY"):
                case string ____ when vAux.Contains("DECIMAL"):
                case string _____ when vAux.Contains("INT"):
                    {
                        // An empty numeric delta value defaults to 0 and is written back to
                        // Delta_Conditional_Source_Value itself. The result is, for example, "(" +
                        // bracketed column + " >= 0) ORDER by " + bracketed column.
                        if (string.IsNullOrEmpty(Delta_Conditional_Source_Value))
                        {
                            Delta_Conditional_Source_Value = "0";
                        }
                        Data_Source_Statement += "(" + DSToolkitBase.DSBracket(sDSSQLColumnName) + " >= " + Delta_Conditional_Source_Value + ")"
                            + " ORDER by " + DSToolkitBase.DSBracket(sDSSQLColumnName);
                        break;
                    }
                case string _ when vAux.Contains("DATE"):
                case string __ when vAux.Contains("TIME"):
                    {
                        // Date and time types use the ODBC date escape {d'…'} with any "T00:00:00"
                        // removed. ExecuteBulkCopy's driver rewrites and fallbacks D to F search
                        // for exactly this escape text.
                        Data_Source_Statement += "(" + DSToolkitBase.DSBracket(sDSSQLColumnName) + " >= {d'" +
                            Delta_Conditional_Source_Value.Replace("T00:00:00", "") + "'})"
                            + " ORDER by " + DSToolkitBase.DSBracket(sDSSQLColumnName);
                        break;
                    }
                default:
                    {
                        // Other types compare against a quoted string, with single quotes doubled
                        // and null treated as empty. For example, it's becomes 'it''s'.
                        Data_Source_Statement += "(" + DSToolkitBase.DSBracket(sDSSQLColumnName) + " >= '" +
                            (Delta_Conditional_Source_Value ?? "").Replace("'", "''") + "')"
                             + " ORDER by " + DSToolkitBase.DSBracket(sDSSQLColumnName);
                        break;
                    }
            }

        }

        /// <summary>
        /// Maps a .NET type name from an ODBC schema row to a SQL Server column type, in lowercase.
        /// Size, precision and scale are ref parameters because some branches adjust them for the
        /// caller. sMpgColumnTypeMirrored is set to "C" or "T" by some branches and otherwise left
        /// as the caller passed it. ConvertTimestamptoRowversion chooses varbinary(8) over datetime
        /// for timestamp and rowversion types.
        /// </summary>
        public static string SetOdbcTypeToDW(string DSColumnName, ref int DSColumnSizeNative, ref int DSColumnNumericPrecisionNative, ref int DSColumnNumericScaleNative,
                                                ref string sMpgColumnTypeMirrored, string sMpgColumnNativeType, bool ConvertTimestamptoRowversion)
        {
            string sResultSql;
            // Matching uses the lowercase name without its "system." prefix. For example,
            // System.String becomes string and System.Byte[] becomes byte[].
            string sNativeType = sMpgColumnNativeType.ToLower().Replace("system.", "");
            switch (sNativeType)
            {
                case "string":
                case "text":
                case "char":
                case "ntext":
                case "nchar":
                case "varchar":
                case "nvarchar":
                    {
                        sMpgColumnTypeMirrored = "C";
                        // Text columns become varchar(size) for sizes 1 to 255 and varchar(max)
                        // otherwise. A size of 40 gives varchar(40), and 300 or 0 gives
                        // varchar(max).
                        if (DSColumnSizeNative > 255 || DSColumnSizeNative < 1)  //Avoiding the use of { varchar(max) } without conversion.
                        {
                            sResultSql = "varchar(max)";
                        }
                        else
                        {
                            sResultSql = "varchar(" + DSColumnSizeNative.ToString() + ")";
                        }
                        if (DSColumnSizeNative > 255)
                        {
                            sResultSql = "varchar(max)";
                        }
                        break;
                    }
                // Names that only contain "char", such as char[] from System.Char[], follow the
                // same text rules and mirrored letter.
                case string _ when sNativeType.Contains("char"):
                    {
                        sMpgColumnTypeMirrored = "C";
                        if (DSColumnSizeNative > 255 || DSColumnSizeNative < 1)  //Avoiding the use of { varchar(max) } without conversion.
                        {
                            sResultSql = "varchar(max)";
                        }
                        else
                        {
                            sResultSql = "varchar(" + DSColumnSizeNative.ToString() + ")";
                        }
                        if (DSColumnSizeNative > 255)
                        {
                            sResultSql = "varchar(max)";
                        }
                        break;
                    }
                // A time span is stored as text in a varchar(23), with the mirrored letter T.
                case "timespan":
                    {
                        sMpgColumnTypeMirrored = "T";
                        sResultSql = "varchar(23)";
                        break;
                    }
                // Only the exact names date and datetime land here. datetimeoffset matches no
                // branch and falls through to varchar(max) with a warning.
                case "date":
                case "datetime":
                    {
                        sMpgColumnTypeMirrored = "T";
                        sResultSql = "datetime";
                        break;
                    }
                // Boolean types leave sMpgColumnTypeMirrored untouched, as do the numeric, binary
                // and unknown types below.
                case "bit":
                case "boolean":
                    {
                        sResultSql = "bit";
                        break;
                    }
                default:
                    {
                        // varbinary is tested before the inner switch so that it does not fall
                        // into the generic binary case. It keeps the reported size, for example
                        // varbinary(16).
                        if (sNativeType.Contains("varbinary"))
                        {
                            sResultSql = "varbinary(" + DSColumnSizeNative.ToString() + ")";
                        }
                        else if (sNativeType.Contains("timestamp")
                       || sNativeType.Contains("rowversion"))
                        {
                            sMpgColumnTypeMirrored = "C";
                            // MappingNativeColumns passes false for drivers it flagged through
                            // "ora", "postgres", "odbcci", "nqoa" or cdata with monday. true
                            // stores the value as an 8-byte varbinary, and false stores it as
                            // datetime.
                            if (ConvertTimestamptoRowversion)
                            {
                                sResultSql = "varbinary(8)";
                            }
                            else
                            {
                                sResultSql = "datetime";
                            }
                        }
                        else
                            switch (sNativeType)
                            {
                                // byte[] and other names containing "binary" become image, with
                                // the size reported back as 0.
                                case "image":
                                case string _ when sNativeType.Contains("byte["):
                                case string __ when sNativeType.Contains("binary"):
                                    {
                                        sResultSql = "image";
                                        DSColumnSizeNative = 0;
                                        break;
                                    }
                                case "tinyint":
                                case "byte":
                                    {
                                        sResultSql = "tinyint";
                                        break;
                                    }
                                // All listed integer names up to 32 bits map to int, so
                                // System.Int16 (int16) becomes int, not smallint.
                                case "integer":
                                case "smallint":
                                case "int16":
                                case "int32":
                                case "int identity":
                                case "int":
                                    {
                                        sResultSql = "int";
                                        break;
                                    }
                                case "long":
                                case "int64":
                                case "bigint":
                                    {
                                        sResultSql = "bigint";
                                        break;
                                    }
                                // System.Single arrives as single and maps to real, while
                                // System.Double arrives as double and maps to float.
                                case "real":
                                case "single":
                                    {
                                        sResultSql = "real";
                                        break;
                                    }
                                case "float64":
                                case "float":
                                case "double":
                                    {
                                        sResultSql = "float";
                                        break;
                                    }
                                case "money":
                                    {
                                        sResultSql = "money";
                                        break;
                                    }
                                // Guid columns report a precision of 0 back to the caller.
                                case "guid":
                                case "uniqueidentifier":
                                    {
                                        sResultSql = "uniqueidentifier";
                                        DSColumnNumericPrecisionNative = 0;
                                        break;
                                    }
                                // A scale of 0 is left out: precision 10 with scale 0 gives
                                // numeric(10), while scale 4 gives numeric(10, 4). The size is not
                                // changed here.
                                case "numeric":
                                    {
                                        if (DSColumnNumericScaleNative > 0)
                                        {
                                            sResultSql = "numeric(" + DSColumnNumericPrecisionNative.ToString() + ", " + DSColumnNumericScaleNative.ToString() + ")";
                                        }
                                        else
                                        {
                                            sResultSql = "numeric(" + DSColumnNumericPrecisionNative.ToString() + ")";
                                        }
                                        break;
                                    }
                                case "decimal":
                                    {
                                        if (DSColumnNumericScaleNative > 0)
                                        {
                                            sResultSql = "decimal(" + DSColumnNumericPrecisionNative.ToString() + ", " + DSColumnNumericScaleNative.ToString() + ")";
                                        }
                                        else
                                        {
                                            sResultSql = "decimal(" + DSColumnNumericPrecisionNative.ToString() + ")";
                                        }
                                        // For decimal the size is rewritten as precision plus
                                        // scale plus one. For example, precision 18 and scale 2
                                        // give decimal(18, 2) and size 21.
                                        DSColumnSizeNative = int.Parse(DSColumnNumericPrecisionNative.ToString()) + int.Parse(DSColumnNumericScaleNative.ToString()) + 1;
                                        break;
                                    }

                                // blob and bfile become varbinary(max), and clob becomes
                                // varchar(max), each with a size of -1.
                                case "blob":
                                case "bfile":
                                    {
                                        sResultSql = "varbinary(max)";
                                        DSColumnSizeNative = -1;
                                        break;
                                    }
                                case "clob":
                                    {
                                        DSColumnSizeNative = -1;
                                        sResultSql = "varchar(max)";
                                        break;
                                    }
                                // Any other name, such as sbyte, uint32 or object, becomes
                                // varchar(max) with size -1 and precision 0, and a 01056 warning
                                // naming the column and its native type is logged.
                                default:
                                    {
                                        DSColumnSizeNative = -1;
                                        sResultSql = "varchar(max)";
                                        DSColumnNumericPrecisionNative = 0;
                                        Default.DSUtilLog(string.Format("[DS Warning : 01056,ODBC,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                    DSToolkitBase.LineNumber(), DSColumnName, Default.DSinfo_TableName, sMpgColumnNativeType), "", DSConstantArea.ETLExecutableName, 01, true, DSLog.bDebug_on);
                                        break;
                                    }
                            }

                        break;
                    }
            }

            // The result is lowercase; MappingNativeColumns uppercases it before registering the
            // column.
            return sResultSql;
        }

    }
}
