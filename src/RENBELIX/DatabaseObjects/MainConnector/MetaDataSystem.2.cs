/*
 * Runs SQL text against the metadata database named by the static ConnectionStrings and reports
 * failures through the shared ExceptionMessage field, the ConnectionFailure flag and the log.
 * ExecuteNonQuery rewrites the text, splits it into batches and runs each batch in its own
 * transaction inside nested retry loops, while ExecuteCore runs batches with no transaction and no
 * retry. ExecuteScalar, ExecuteScalar_String and ExecuteScalar_Obj return the first column of the
 * first row as int, string or object, each opening a fresh connection for each of at most two
 * attempts. ExecuteScalar2 instead reuses a static connection kept by OpenConnectionScalar and
 * CloseCommandScalar. ConvertVersion sends one long copy script through ExecuteNonQuery. Most
 * execute methods clear ExceptionMessage near their start, so it must be read right after the call
 * it belongs to.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Data.Common;
using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects.MainConnector
{
    /// <summary>
    /// Static state here is shared by the whole process. ConnectionStrings is read by every execute
    /// method and written back by three of them through InsertTrustedConnection. ConnectionFailure
    /// starts true and is set false after a successful open in ExecuteNonQuery and in the scalar
    /// methods that open their own connection. The Scalar_ fields are used only by ExecuteScalar2
    /// and its two helpers. Several methods are extension methods on string, so a call reads as
    /// sql.ExecuteNonQuery().
    /// </summary>
    public static class MetaDataSystem
    {
        #region Variables
        /// <summary>
        /// Shared connection used only by ExecuteScalar2 on its first attempt. OpenConnectionScalar
        /// replaces it whenever it is null or its State is not Open. Nothing in this class closes
        /// it, so it stays open between calls and is reused.
        /// </summary>
        public static SqlConnection Scalar_SqlConnection;

        /// <summary>
        /// The command ExecuteScalar2 is working with: either the placeholder created by
        /// OpenConnectionScalar or the command built for the current attempt. CloseCommandScalar
        /// clears its parameters and disposes it after every attempt, so between calls it refers to
        /// a disposed command.
        /// </summary>
        public static SqlCommand Scalar_SqlCommand;

        /// <summary>
        /// Gets or sets the most recent exception message from database operations.
        /// The execute methods of this class clear it on entry and set it when an operation fails.
        /// </summary>
        public static string ExceptionMessage { get; set; } = string.Empty;

        /// <summary>
        /// The connection string used to connect to the PelvoTor metadata database.
        /// This is required for all database operations in the PelvoTor ETL+ system.
        /// </summary>
        public static string ConnectionStrings = string.Empty;

        /// <summary>
        /// Holds the result message of a database command.
        /// </summary>
        public static string ComandResult = string.Empty;

        /// <summary>
        /// Flag value meaning logging is enabled.
        /// </summary>
        public static bool LogOn = true;

        /// <summary>
        /// Flag value meaning logging is disabled.
        /// </summary>
        public static bool LogOff = false;

        /// <summary>
        /// Flag value meaning command retries are enabled.
        /// </summary>
        public static bool RetryCommand_On = true;

        /// <summary>
        /// Flag value meaning command retries are disabled.
        /// </summary>
        public static bool RetryCommand_Off = false;

        /// <summary>
        /// Gets or sets the SQL command timeout in seconds for database operations.
        /// Default value is 120 seconds (2 minutes).
        /// </summary>
        public static int SQLCommandTimeoutSeconds { get; set; } = 120;

        /// <summary>
        /// Gets or sets a shorter SQL command timeout in seconds.
        /// Default value is 30 seconds.
        /// </summary>
        public static int SQLCommandTimeoutShortSeconds { get; set; } = 30;

        /// <summary>
        /// Controls whether control tables should be created when they don't exist.
        /// Set to true to enable automatic creation of control tables, which is the default behavior.
        /// </summary>
        public static bool ControlTableCreate { get; set; } = true;

        /// <summary>
        /// Indicates whether a connection failure has occurred.
        /// This is used to track connection issues and prevent repeated error logging.
        /// </summary>
        public static bool ConnectionFailure { get; set; } = true;

        /// <summary>
        /// Standard error message displayed when a connection to the metadata database fails.
        /// Used throughout the system for consistent error reporting.
        /// </summary>
        public static string Message_Unable_Connect = "Unable to connect to the metadata. Please check the metadata connection configuration, IP firewall, and anti-malware.";

        /// <summary>
        /// Standard message displayed when deleted rows exceed inserted rows.
        /// </summary>
        public static string Message_DeleteMoreInserted = "Deleted rows exceeded inserted rows. Fix the Upsert''s Unique Key configuration.";

        #endregion


        #region Functions
        /// <summary>
        /// Adds Max Pool Size=200 to the connection string when Max Pool Size is not already present.
        /// Encryption and certificate settings are left as configured in the connection string.
        /// </summary>
        /// <param name="ConnectionStrings">The original connection string</param>
        /// <returns>Connection string with the settings added if needed</returns>
        internal static string InsertTrustedConnection(string ConnectionStrings)
        {
            // The leading semicolon joins the setting to the trimmed string. Example:
            // "Server=a;Database=b;" loses its trailing ';' and becomes "Server=a;Database=b;Max
            // Pool Size=200;".
            string strTrusted = ";Max Pool Size=200;";
            // The test ignores case, so a string that already holds "Max Pool Size" in any casing
            // is returned as is, and repeated calls add the setting only once. A null or empty
            // string is also returned unchanged.
            if (!string.IsNullOrEmpty(ConnectionStrings) && !ConnectionStrings.ToLower().Contains("max pool size"))
                ConnectionStrings = ConnectionStrings.TrimEnd(';') + strTrusted;
            // Callers assign the result back to the static ConnectionStrings. After the first call
            // from ExecuteNonQuery, ExecuteScalar_String or ExecuteScalar_Obj, the setting is part
            // of the string that every method uses.
            return ConnectionStrings;
        }

        /// <summary>
        /// Runs each batch of the query on its own new connection, with no transaction and no
        /// retry. A SqlException from a batch is ignored, and any other error from a batch is
        /// logged; in both cases the next batch still runs. It returns false only when an error
        /// escapes the batch loop, as from the split or from connection.Open. So true does not mean
        /// every batch succeeded, and ExceptionMessage is neither cleared nor set.
        /// </summary>
        public static bool ExecuteCore(string query)
        {
            try
            {
                // DSSplitKeyword cuts the text at the batch-end marks in MarksEndBatchBlocks, and
                // each resulting piece becomes one command on one connection.
                foreach (string sqlCommand in DSToolkitBase.DSSplitKeyword(query, DSConstantArea.MarksEndBatchBlocks))
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionStrings))
                    {
                        // The connection opens before the empty-text test below, so every piece,
                        // empty or not, costs one open. A failed open ends the whole method with
                        // false.
                        connection.Open();
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.Connection = connection;
                            string strCommand = sqlCommand.Trim();
                            
                            // The date-format statement is prefixed to each piece that lacks it.
                            // The test looks at the untrimmed piece, and only a piece that already
                            // contains the statement is sent in its trimmed form.
                            if (!sqlCommand.Contains(DSConstantArea.SQLDATEFORMAT))
                                strCommand = (DSConstantArea.SQLDATEFORMAT + DSConstantArea.gAppCstLineSkip + sqlCommand);
                            if (strCommand.Trim().Length == 0)
                                continue;
                            try
                            {
                                command.CommandText = strCommand;
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException) { }
                            catch (Exception erro1D)
                            {
                                // Errors other than SqlException are logged under the inner tag.
                                // They do not stop later batches and do not change the return
                                // value.
                                Default.DSUtilLog("[DS ERROR: ExecCore Inner]" + DSConstantArea.gAppCstLineSkip + erro1D.Message, Default.GetExceptionInformation(erro1D), DSConstantArea.ETLExecutableName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-batch try, such as the split or
                // connection.Open. The remaining batches are skipped.
                Default.DSUtilLog("[DS ERROR: ExecCore]" + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes a non-query SQL command against the metadata database.
        /// This function is used for INSERT, UPDATE, and DELETE operations (not for SELECT queries).
        /// The function automatically handles connection management, transaction support, error handling,
        /// and logging. It supports batch operations when SQL contains GO statements, automatically
        /// adds SQLDATEFORMAT formatting, and includes parameterized query support for security.
        /// </summary>
        /// <param name="SqlComandText">The SQL command text to execute</param>
        /// <param name="iTimeoutSeconds">Command timeout in seconds (0 = no limit)</param>
        /// <param name="logable">Whether to log errors if execution fails (default: true)</param>
        /// <param name="bIsRetryCommand">Whether to retry the command after an error (default: true)</param>
        /// <param name="paramCollection">Optional array of parameters for parameterized queries (default: null)</param>
        /// <param name="hasDecode">Not used by this method (default: false)</param>
        /// <returns>
        /// True if the command executed successfully, false otherwise.
        /// Returns false if the command is empty, execution fails, or database connection is unavailable.
        /// </returns>
        public static bool ExecuteNonQuery(this string SqlComandText, int iTimeoutSeconds = 0, bool logable = true, bool bIsRetryCommand = true, SqlParameter[] paramCollection = null, bool hasDecode = false)
        {
            // A blank command returns false before ExceptionMessage is cleared, so a message from
            // an earlier call can still be read after this early return.
            if (SqlComandText.ToString().Trim() == "") return false;
            
            ExceptionMessage = string.Empty;

            string strComandResult = string.Empty, sqlCommand;
            // result records whether the current batch committed. batchFailed collects any batch
            // that did not, and both feed the final return.
            bool result = false, batchFailed = false;

            try
            {
                // Text that mentions [Statement] in any casing, as ConvertVersion's script does,
                // skips the two rewrites below and keeps its quoted 'NULL' and empty strings as
                // written.
                if (!SqlComandText.ToLower().Contains("[Statement]".ToLower()))
                {
                    // The rewrite repeats until no quoted NULL is left. For example, "''NULL''"
                    // first becomes "'NULL'" and then NULL, so every quoted NULL literal ends up
                    // as SQL NULL.
                    while (SqlComandText.Contains("'NULL'"))
                        SqlComandText = SqlComandText.Replace("'NULL'", "NULL");
                    // The loop is needed because Replace does not overlap matches: ",'','',"
                    // becomes ",NULL,''," on the first pass and ",NULL,NULL," on the second. Only
                    // empty strings with a comma on both sides change, so one at the start or end
                    // of a list stays ''.
                    while (SqlComandText.Contains(",'',"))
                        SqlComandText = SqlComandText.Replace(",'',", ",NULL,");
                }

                //Normalize [[2023]].[]
                while (SqlComandText.Contains("[].")) SqlComandText = SqlComandText.Replace("[].", "");
                while (SqlComandText.Contains(".[]")) SqlComandText = SqlComandText.Replace(".[]", "");
                // Quoted '[[' and ']]' literals are swapped for char(91) + char(91) and char(93) +
                // char(93) so that DSDualBracket does not touch them, and the next step but one
                // swaps them back. Any text already written as char(91) + char(91) is also turned
                // into '[[' by that restore.
                SqlComandText = SqlComandText.Replace("'[['", "char(91) + char(91)").Replace("']]'", "char(93) + char(93)");
                SqlComandText = DSToolkitBase.DSDualBracket(SqlComandText, false);
                SqlComandText = SqlComandText.Replace("char(91) + char(91)", "'[['").Replace("char(93) + char(93)", "']]'");

                // The date-format statement is prefixed to the whole text without checking for it,
                // so the first batch after splitting always carries it. The per-batch test below
                // adds it to later batches that lack it.
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT +
                "\r\n                    " + SqlComandText;
                #region Log
                
                // strComandResult is the text shown in logs. It is replaced by the
                // parameter-decoded form in debug mode, and again when a SqlException occurs with
                // tracking on, so later log entries show the decoded text.
                strComandResult = SqlComandText;
                if (DSLog.gAppFlagDebugO_on)
                {
                    if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                    {
                        if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + strComandResult + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                    }
                }
                #endregion

                // Ensure the pool size setting is included
                ConnectionStrings = InsertTrustedConnection(ConnectionStrings);

                // The batches are split once, before any connection opens, so every recovery
                // attempt runs the same list from its first batch. If an error escapes the batch
                // loop after some batches committed, the next recovery attempt runs those batches
                // again.
                string[] commands = DSToolkitBase.DSSplitKeyword(SqlComandText, DSConstantArea.MarksEndBatchBlocks);
                // Recovery loop: up to three attempts, each on a new connection. A normal pass
                // through all batches ends it with break. Only errors that escape the batch loop,
                // such as a failed connection.Open, lead to another attempt.
                for (int iRecov = 1; iRecov <= 3; iRecov++)
                {
                    try
                    {
                        // The first attempt starts at once. Attempts two and three wait
                        // DefaultTimeThreadSleep here, on top of any sleep already done by the
                        // handler that sent control back.
                        if (iRecov > 1) System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);

                        using (SqlConnection connection = new SqlConnection(ConnectionStrings))
                        {
                            connection.Open();
                            // A successful open re-arms the messages that are written only while
                            // ConnectionFailure is false, in the failure paths below.
                            ConnectionFailure = false;

                            foreach (string sqlCommand1 in commands)
                            {
                                // Empty pieces from the split are skipped and leave result and
                                // batchFailed unchanged.
                                if (string.IsNullOrEmpty(sqlCommand1)) continue;
                                sqlCommand = sqlCommand1.Replace(";;", ";").Trim();
                                if (!sqlCommand1.Contains(DSConstantArea.SQLDATEFORMAT))
                                    sqlCommand = (DSConstantArea.SQLDATEFORMAT + DSConstantArea.gAppCstLineSkip + sqlCommand1);

                                #region Log
                                // Add PID into the SQL command to display in the SQL Server Management Studio.
                                sqlCommand = "/****** DORTAVIK+ Dsktp " + Default.gAppCnstETLVersion + " DV: '" + DSConstantArea.EnvrmFullNam + "', PID[" + DSConstantArea.EnvrmProcessID + "]  ******/" + "\r\n" + sqlCommand;
                                #endregion

                                // Each batch starts as failed, so a batch that no attempt commits
                                // does not keep the result of the batch before it.
                                result = false;
                                // Per-batch retry loop: up to three attempts, each in a new
                                // transaction on the same connection. Inside the transaction body,
                                // only two cases start another attempt: a deadlock (1205) with
                                // bIsRetryCommand true, and a non-SQL error with logable and
                                // bIsRetryCommand both true. The handlers after the transaction
                                // add cases for errors raised outside the body.
                                for (int iRetry = 1; iRetry <= 3; iRetry++)
                                {
                                    // Attempts two and three wait DefaultTimeThreadSleep first,
                                    // added to any sleep the handler that sent control back has
                                    // already done.
                                    if (iRetry > 1) System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                    try
                                    {
                                        // Each attempt has its own transaction. A failed attempt
                                        // is rolled back as a whole before the next one, and a
                                        // committed batch is not undone when a later batch fails.
                                        using (SqlTransaction transaction = connection.BeginTransaction())
                                        {
                                            try
                                            {
                                                #region ORIGINAL CODE
                                                // Execute with transaction
                                                using (SqlCommand command = new SqlCommand(sqlCommand, connection) { CommandTimeout = iTimeoutSeconds, Transaction = transaction })
                                                {
                                                    #region Add Parameter
                                                    // The full parameter set is added to every batch's
                                                    // command, so each piece of a split text can use any
                                                    // of the parameters.
                                                    if (paramCollection != null)
                                                    {
                                                        var parametersArray = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                                        command.Parameters.AddRange(parametersArray);
                                                    }
                                                    #endregion

                                                    // With iTimeoutSeconds at 0, the default, the
                                                    // command has no time limit. The keyword handler
                                                    // below can raise a positive limit, and the raised
                                                    // value then applies to later attempts and later
                                                    // batches of this call.
                                                    command.ExecuteNonQuery();
                                                    #endregion
                                                }
                                                // The commit runs only after ExecuteNonQuery returns
                                                // without error. The break leaves the per-batch loop
                                                // so the next batch starts.
                                                transaction.Commit();
                                                result = true;
                                                

                                                break; // Success, exit retry loop
                                            }
                                            catch (SqlException ex)
                                            {
                                                // Rollback can itself fail when the server has
                                                // already ended the transaction, so its errors are
                                                // dropped and the original SqlException is the one
                                                // recorded.
                                                try { transaction.Rollback(); } catch { }
                                                ExceptionMessage = ex.Message;
                                                result = false;

                                                #region Log
                                                // Decode
                                                if (DSLog.Tracker && paramCollection != null)
                                                {
                                                    var parametersArray = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                                    strComandResult = MetadataSystemBase.DecodeSqlCommand(sqlCommand, parametersArray);
                                                }

                                                // MD407 appears only on the third attempt, which is
                                                // reached only after two deadlocks with retries on.
                                                // A single syntax or constraint error ends the batch
                                                // on its first attempt and is reported only through
                                                // LineTracker and ExceptionMessage. Example: error
                                                // 102 on attempt one leaves iRetry at 1, so no MD407
                                                // is shown, and the break after this block ends the
                                                // batch.
                                                if (iRetry > 2)
                                                    LoadControl.RefreshControl.SetMessageResult(string.Format("[DS ERROR: MD407,{0}] General command error in SQL Metadata", DSToolkitBase.LineNumber()), true, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult);

                                                // LineTracker receives every SqlException of every
                                                // attempt, with the error number, the logged text
                                                // and the full rewritten command.
                                                DSSocket.LineTracker(string.Format(" MetaDataSystem.ExecuteNonQuery :{0}, {1})\r\n{2}\r\n/******                                                            ******/\r\n{3}", ex.Number, ex.Message, strComandResult, SqlComandText));
                                                #endregion
                                                switch (ex.Number)
                                                {
                                                    case -2: result = false; break;//Timeout
                                                    case 102: result = false; break;//Syntax error in a FK constraint.
                                                    default: break;
                                                }
                                                // A deadlock rolls the batch back whole, so it runs
                                                // again while attempts remain.
                                                if (ex.Number == 1205 && bIsRetryCommand && iRetry < 3) continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                try { transaction.Rollback(); } catch { }

                                                // A non-SQL error from the transaction body is
                                                // retried while logable and bIsRetryCommand are true
                                                // and attempts remain. Otherwise it is reported as
                                                // MD406 and rethrown.
                                                if (logable & bIsRetryCommand && iRetry < 3) continue;
                                                LoadControl.RefreshControl.SetMessageResult(string.Format("[DS ERROR: MD406,{0}] General command error in SQL Metadata", DSToolkitBase.LineNumber()), true, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult);
                                                // The rethrow goes to the handlers after this try.
                                                // An InvalidOperationException there still retries
                                                // while attempts remain, even with bIsRetryCommand
                                                // false; errors of other types reach the keyword
                                                // handler.
                                                throw ex;
                                            }
                                        }
                                        // Reached after a SqlException from the batch was handled
                                        // above. That batch is not retried, unless it was a
                                        // deadlock, and the next batch runs. The deadlock and
                                        // timeout clauses below see only errors thrown outside
                                        // that inner handler, such as from BeginTransaction or the
                                        // rethrow.
                                        break; // Exit retry loop
                                    }
                                    #region catch
                                    catch (SqlException ex) when (ex.Number == 1205 && iRetry < 3)
                                    {
                                        // Deadlock - retry after delay
                                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                                    }
                                    catch (SqlException ex) when (ex.Number == -2 && iRetry < 3)
                                    {
                                        // Timeout - retry with delay
                                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                                    }
                                    catch (SqlException)
                                    {
                                        // Other SQL exceptions - retry with delay, exit on last attempt
                                        if (iRetry < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                                        else break;
                                    }
                                    catch (InvalidOperationException)
                                    {
                                        // Connection state errors - retry with delay, exit on last attempt
                                        if (iRetry < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                                        else break;
                                    }
                                    catch (Exception ex)
                                    {
                                        #region Log
                                        // Errors reaching this handler come from outside the
                                        // transaction body or from the rethrow above. The message
                                        // text is sorted by keywords: connection and credential
                                        // words first, then timeout or deadlock, then everything
                                        // else.
                                        ExceptionMessage = ex.Message;

                                        // Words such as database, user, inst, pass or logon mark a
                                        // connection or login problem. MD404 is shown unless
                                        // RefreshControl already holds the unable-to-connect text,
                                        // and ETLStopRefresh is called. ConnectionFailure ends
                                        // true in every case. logable turns false for the rest of
                                        // this call, so later errors in any batch are neither
                                        // logged here nor retried through the logable tests.
                                        if (ex.Message.ToLower().Contains("database") || ex.Message.ToLower().Contains("ConnectRetry") || ex.Message.ToLower().Contains("user") || ex.Message.ToLower().Contains("inst") || ex.Message.ToLower().Contains("pass") || ex.Message.ToLower().Contains("logon"))
                                        {
                                            if(!LoadControl.RefreshControl.ComandResult.Contains(Message_Unable_Connect)) LoadControl.RefreshControl.SetMessageResult(string.Format("[DS ERROR: MD404,{0}] The connection to the System database failed.Please check the credentials", DSToolkitBase.LineNumber()) , true, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult);
                                            logable = false;
                                            if (!ConnectionFailure || !strComandResult.Contains("aa_metadata_dw3"))
                                            {
                                                ConnectionFailure = true;
                                            }
                                            Default.ETLStopRefresh();
                                        }

                                        // With logable false, whether from the caller or from the
                                        // connection branch above, the error only sets result to
                                        // false, with no retry and no log.
                                        if (logable)
                                        {
                                            if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                                            {
                                                // The timeout grows for later attempts: a limit
                                                // under 30 seconds is raised to 30, and a limit of
                                                // 30 or more gains one second. Example: 10 becomes
                                                // 30 and then 31; 120 becomes 121. Zero, meaning no
                                                // limit, is kept.
                                                if (iTimeoutSeconds > 0)
                                                {
                                                    if (iTimeoutSeconds < 30)
                                                        iTimeoutSeconds = 30;
                                                    else
                                                        iTimeoutSeconds = iTimeoutSeconds + 1;
                                                }
                                                if (bIsRetryCommand && iRetry < 3)//retry command
                                                {
                                                    // The wait grows with the attempt: twice
                                                    // DefaultTimeThreadSleep after attempt one, three
                                                    // times after attempt two.
                                                    System.Threading.Thread.Sleep((iRetry + 1) * DSConstantArea.DefaultTimeThreadSleep);
                                                    continue;
                                                }

                                                // Reached on the third attempt, or on the first when
                                                // retries are off; the batch is marked failed.
                                                Default.DSUtilLog(string.Format("[DS ERROR: MD12250.{0}] ETL + can't connect to PelvoTor ETL+ cloud metadata. Please check your internet connection. {1}{2}", iRetry, DSConstantArea.gAppCstLineSkip, ex.Message), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 60, true, false, false, false);
                                                result = false;
                                            }
                                            else
                                            {
                                                // Other errors retry after one
                                                // DefaultTimeThreadSleep while attempts remain and
                                                // retries are on.
                                                if (bIsRetryCommand && iRetry < 3)//retry command
                                                {
                                                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                                    continue;
                                                }
                                                // Commands whose text mentions zentity or zlog_ fail
                                                // without these log entries. The second entry is
                                                // written only while ConnectionFailure is false or
                                                // the command does not mention aa_metadata_dw3, and
                                                // writing it sets ConnectionFailure.
                                                if (!strComandResult.ToLower().Contains("zentity") && !strComandResult.ToLower().Contains("zlog_"))
                                                {
                                                    Default.DSUtilLog("[DS ERROR: MD10552]" + Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                                                    if (!ConnectionFailure || !strComandResult.Contains("aa_metadata_dw3"))
                                                    {
                                                        Default.DSUtilLog("[DS ERROR: MD10553]" + Message_Unable_Connect, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                                                        ConnectionFailure = true;
                                                    }
                                                }
                                                result = false;

                                            }
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                        #endregion
                                        // Every path through this handler that does not continue
                                        // ends the per-batch loop with result false for this
                                        // batch.
                                        break; // Exit retry loop
                                    }
                                    #endregion
                                }
                                // Example: batches A, B and C where only B fails end with result
                                // true from C but batchFailed true, so the method returns false.
                                batchFailed |= !result;
                            }
                        }
                        // Reached once all batches have run, whatever their outcome. A failed
                        // batch does not start another recovery attempt.
                        break; // Exit recovery loop
                    }
                    #region catch
                    catch (SqlException ex) when (ex.Number == 1205 && iRecov < 3)
                    {
                        // Deadlock - retry after delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    }
                    catch (SqlException ex) when (ex.Number == -2 && iRecov < 3)
                    {
                        // Timeout - retry with delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    }
                    catch (SqlException)
                    {
                        // Other SQL errors - retry with delay, exit on last attempt
                        if (iRecov < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                        else break;
                    }
                    catch (InvalidOperationException)
                    {
                        // Connection state errors - retry with delay, exit on last attempt
                        if (iRecov < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                        else break;
                    }
                    catch (Exception ex)
                    {
                        // General Exception - retry if we haven't exceeded max retries
                        if (iRecov < 3)
                        {
                            // Errors of types other than SqlException and
                            // InvalidOperationException that escape the batch loop retry after
                            // (iRecov + 1) × DefaultTimeThreadSleep, plus the sleep at the top of
                            // the loop. A SqlException from three failed opens ends in the
                            // handlers above, which return false without setting ExceptionMessage.
                            Thread.Sleep((iRecov + 1) * DSConstantArea.DefaultTimeThreadSleep);
                            continue;
                        }
                        // Only the third failure of this kind gets here. ExceptionMessage is set
                        // and the error is logged as MD404 with the command text.
                        ExceptionMessage = ex.Message;
                        Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}] {1} {2}{3}{4}", DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip, ex.Message, DSConstantArea.gAppCstLineSkip, strComandResult), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                        // The second, flagged entry is written only while ConnectionFailure is
                        // false, and then the flag is set. Repeated failures therefore produce it
                        // once, until a later open succeeds.
                        if (!ConnectionFailure)
                        {
                            Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}] {1}", DSToolkitBase.LineNumber(), Message_Unable_Connect), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            ConnectionFailure = true;
                        }
                        break;
                    }
                    #endregion
                }

                #region Log
                // The closing debug entry uses strComandResult, which may hold the decoded text
                // set by a failed batch.
                if (DSLog.gAppFlagDebugO_on)
                {
                    if (!strComandResult.ToLower().Contains("[zlog_etl]") || strComandResult.ToLower().Contains("catch"))
                    {
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), strComandResult, DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false);
                    }
                }
                #endregion
            }
            #region catch
            catch (Exception ex)
            {
                // Catches errors from the rewriting, splitting or logging steps outside both
                // loops. result keeps whatever value the loops had reached, which is false if the
                // error came before them.
                ExceptionMessage = ex.Message;
                Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}] {1} {2}{3}{4}", DSToolkitBase.LineNumber(), DSConstantArea.gAppCstLineSkip, ex.Message, DSConstantArea.gAppCstLineSkip, strComandResult), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                if (!ConnectionFailure)
                {
                    Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}] {1}", DSToolkitBase.LineNumber(), Message_Unable_Connect), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    ConnectionFailure = true;
                }
            }
            #endregion

            // With several batches, true means every batch committed.
            return result && !batchFailed;
        }

        /// <summary>
        /// Executes a scalar SQL query and returns the first column of the first row as an integer.
        /// This function is used for queries that return a single integer value, such as counting records
        /// or getting the maximum ID. The function handles connection management, error handling,
        /// and logging automatically.
        /// </summary>
        /// <param name="SqlComandText">The SQL query text to execute</param>
        /// <param name="paramCollection">Optional array of parameters for parameterized queries</param>
        /// <returns>
        /// The integer value returned by the query, or 0 if the query is empty, fails, or returns no rows.
        /// </returns>
        public static int ExecuteScalar(this string SqlComandText, SqlParameter[] paramCollection = null)
        {
            // ExceptionMessage is cleared before the blank test here, so even a blank call wipes a
            // message from an earlier call.
            ExceptionMessage = string.Empty;
            if (SqlComandText.ToString().Trim() == "") return 0;
            
            int iRetValue = 0;
            // The test is a case-sensitive search for DATEFORMAT anywhere in the text, so a text
            // that already sets its own date format is sent without the prefix.
            if (!SqlComandText.Contains("DATEFORMAT"))
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT +
                    "\r\n                    " + SqlComandText;
            
            // strComandResult is the text shown in logs. In debug mode with parameters it becomes
            // the decoded form.
            string strComandResult = SqlComandText;

            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!strComandResult.ToLower().Contains("[zlog_etl]") || strComandResult.ToLower().Contains("catch"))
                {
                    if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(strComandResult, paramCollection);
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + strComandResult + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                }
            }
            #endregion

            // At most two attempts: iRecov takes 1 and 2, so every "iRecov < 3" test below is
            // true. A failure on the second attempt ends the loop through continue, except a SQL
            // error, which the general handler records.
            for (int iRecov = 1; iRecov < 3; iRecov++)
            {
                try
                {
                    try
                    {
                        // This method uses ConnectionStrings as it stands and does not call
                        // InsertTrustedConnection, so the pool setting is present only if an
                        // earlier call added it. No CommandTimeout is set, so the SqlCommand
                        // default of 30 seconds applies.
                        using (SqlConnection connection = new SqlConnection(ConnectionStrings))
                        {
                            connection.Open();
                            ConnectionFailure = false;
                            using (SqlCommand command = new SqlCommand(SqlComandText, connection))
                            {
                                #region Add Parameter
                                if (paramCollection != null)
                                {
                                    var parametersArray = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    command.Parameters.AddRange(parametersArray);
                                }
                                #endregion

                                // Convert.ToInt32 turns a missing row (null) into 0. A DBNull or
                                // non-numeric result throws, and the general handler below logs it
                                // as MD10601 and leaves 0.
                                iRetValue = Convert.ToInt32(command.ExecuteScalar());
                            }
                        }
                        break; // Success, exit retry loop
                    }
                    catch (SqlException ex) when (ex.Number == 1205 && iRecov < 2)
                    {
                        // Deadlock - retry after delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                        continue;
                    }
                    catch (SqlException ex) when (ex.Number == -2 && iRecov < 2)
                    {
                        // Timeout - retry with delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                        continue;
                    }
                    catch (SqlException) when (iRecov < 2)
                    {
                        // Other SQL errors - retry with delay. On the last attempt every SQL error
                        // goes to the general handler below, which records it.
                        if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                    }
                    catch (InvalidOperationException)
                    {
                        // Connection state errors - retry with delay
                        if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                    }
                    catch (Exception ex)
                    {
                        #region Log
                        ExceptionMessage = ex.Message;

                        // Every failure path returns 0, which looks the same as a real 0. Only
                        // ExceptionMessage tells the two apart.
                        iRetValue = 0;

                        // Messages containing " pool " with its spaces are logged as MD10608 and
                        // end the loop without another attempt.
                        if (ex.Message.ToLower().Contains(" pool "))
                        {
                            Default.DSUtilLog("[DS ERROR: MD10608 - " + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                        }
                        else
                        {
                            // A timeout or deadlock named in the message retries after (iRecov +
                            // 1) × DefaultTimeThreadSleep. On the second attempt the continue ends
                            // the loop, so such a failure returns 0 with ExceptionMessage set but
                            // no log entry.
                            if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                            {
                                try { if (iRecov < 3) { System.Threading.Thread.Sleep((iRecov + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; } }
                                catch { Default.DSUtilLog("[DS ERROR: MD10600 - " + SqlComandText, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 60, true, false, false, false); }
                            }
                            else { Default.DSUtilLog("[DS ERROR: MD10601 - " + SqlComandText, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName); }
                        }
                        // Set again because writing the log above runs ExecuteNonQuery, which
                        // clears ExceptionMessage.
                        ExceptionMessage = ex.Message;
                        #endregion
                    }
                }
                #region catch
                catch (SqlException ex) when (ex.Number == 1205 && iRecov < 3)
                {
                    // Deadlock error - only retry if we haven't exceeded max retries
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    continue;
                }
                catch (SqlException ex) when (ex.Number == -2 && iRecov < 3)
                {
                    //Timeout - only retry if we haven't exceeded max retries
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                    continue;
                }
                catch (SqlException)
                {
                    // Other SQL errors - retry if we haven't exceeded max retries
                    if (iRecov < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                }
                catch (InvalidOperationException)
                {
                    if (iRecov < 3) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                }
                catch (Exception ex)
                {
                    // General Exception - retry if we haven't exceeded max retries
                    if (iRecov < 3)
                    {
                        Thread.Sleep((iRecov + 1) * DSConstantArea.DefaultTimeThreadSleep);
                        continue;
                    }
                    ExceptionMessage = ex.Message;
                    Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}] {1}{2} {3}", DSToolkitBase.LineNumber(), Message_Unable_Connect, DSConstantArea.gAppCstLineSkip, ex.Message), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                    if (!ConnectionFailure)
                    {
                        Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}]{1}", DSToolkitBase.LineNumber(), Message_Unable_Connect), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        ConnectionFailure = true;
                    }
                }
                #endregion
                // Reached only after the general handler has run without continuing, so no further
                // attempt is made.
                break;
            }

            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), strComandResult, DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false);
                }
            }
            #endregion
            
            // The result is 0 for blank text, for any failure and for a missing row.
            return iRetValue;
        }
        /// <summary>
        /// Executes a scalar SQL query and returns the first column of the first row as a string.
        /// This function is used for queries that return a single string value, such as retrieving
        /// error messages or status information.
        /// </summary>
        /// <param name="SqlComandText">The SQL query to execute</param>
        /// <param name="logable">Whether to log errors if execution fails (default: true)</param>
        /// <param name="paramCollection">Optional array of parameters for parameterized queries (default: null)</param>
        /// <returns>
        /// The string value returned by the query, or an empty string if the query is empty, fails, or returns no rows.
        /// </returns>
        public static string ExecuteScalar_String(this string SqlComandText, bool logable = true, SqlParameter[] paramCollection = null)
        {
            // An empty connection string returns "" before ExceptionMessage is cleared, so a
            // message from an earlier call survives this return.
            if (string.IsNullOrEmpty(ConnectionStrings)) return "";
            ExceptionMessage = string.Empty;
            if (SqlComandText.ToString().Trim() == "") return "";

            string strRetValue = string.Empty;

            // Ensure the pool size setting is included
            ConnectionStrings = InsertTrustedConnection(ConnectionStrings);

            if (!SqlComandText.Contains("DATEFORMAT"))
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT +
                    "\r\n                    " + SqlComandText;

            string strComandResult = SqlComandText;


            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!strComandResult.ToLower().Contains("[zlog_etl]") || strComandResult.ToLower().Contains("catch"))
                {
                    if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(strComandResult, paramCollection);
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + strComandResult + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                }
            }
            #endregion

            // At most two attempts, so every "iRecov < 3" test inside the loop is true. A SQL error
            // on the second attempt goes to the general handler, which records it.
            for (int iRecov = 1; iRecov < 3; iRecov++)
            {
                try
                {
                    try
                    {
                        #region ORIGINAL CODE
                        using (SqlConnection connection = new SqlConnection(ConnectionStrings))
                        {
                            connection.Open();
                            // Each successful open clears ConnectionFailure, which re-arms the
                            // flagged MD404 entry in the outer handler.
                            ConnectionFailure = false;

                            using (SqlCommand command = new SqlCommand(SqlComandText, connection))
                            {
                                // This method uses SQLCommandTimeoutSeconds, 120 by default. The
                                // other scalar methods use the SqlCommand default, the caller's
                                // value or DefaultCommandTimeout.
                                command.CommandTimeout = SQLCommandTimeoutSeconds;

                                #region Add Parameter
                                if (paramCollection != null)
                                {
                                    var parametersArray = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    command.Parameters.AddRange(parametersArray);
                                }
                                #endregion

                                object obj = command.ExecuteScalar();
                                // A missing row gives null and becomes "". A DBNull value also
                                // becomes "" through ToString, so a NULL column and no row look
                                // the same to the caller.
                                strRetValue = obj == null ? "" : obj.ToString();
                            }
                        }
                        break; // Success, exit retry loop
                        #endregion
                    }
                    catch (SqlException ex) when (ex.Number == 1205 && iRecov < 2)
                    {
                        // Deadlock - retry after delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                        continue;
                    }
                    catch (SqlException ex) when (ex.Number == -2 && iRecov < 2)
                    {
                        // Timeout - retry with delay
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                        continue;
                    }
                    catch (SqlException) when (iRecov < 2)
                    {
                        // Other SQL errors - retry with delay. On the last attempt every SQL error
                        // goes to the general handler below, which records it.
                        if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                    }
                    catch (InvalidOperationException)
                    {
                        // Connection state errors - retry with delay
                        if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                    }
                    catch (Exception ex)
                    {
                        #region Log
                        ExceptionMessage = ex.Message;

                        // Every failure reaching this handler is first logged as MD10604 with the
                        // timeout in use, whatever logable says. The later entries depend on
                        // logable.
                        Default.DSUtilLog(string.Format("[DS ERROR: MD10604] ExecuteScalar_String (Timeout : {0})- {1}", SQLCommandTimeoutSeconds, ex.Message), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 50, true, false, false, false);
                        if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                        // Messages containing both "obje" and "inst" return "" with only the
                        // MD10604 entry.
                        if (ex.Message.ToLower().Contains("obje") && ex.Message.ToLower().Contains("inst"))
                        {
                            strRetValue = string.Empty;
                        }
                        else
                        {
                            ExceptionMessage = ex.Message;
                            strRetValue = string.Empty;
                            // Timeout or deadlock messages retry after DefaultTimeThreadSleepLong.
                            // A second such failure ends the loop through the continue and returns
                            // "" with only the MD10604 entry.
                            if (ex.Message.ToLower().Contains("timeout") || ex.Message.ToLower().Contains("deadlocked"))
                            {
                                try
                                {
                                    // Retry on first timeout attempt
                                    if (iRecov < 3)
                                    {
                                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                                        continue;
                                    }
                                    throw ex;
                                }
                                catch
                                {
                                    if (logable) Default.DSUtilLog("[DS ERROR: MD10602]" + Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 60, true, false, false, false);
                                }
                            }
                            else
                            {
                                // Other errors log MD10603 when logable is true. Login-failed
                                // messages are the exception: they are logged only when bDebug_on
                                // is set.
                                if (logable && (!(ex.Message.ToLower().Contains("login") && ex.Message.ToLower().Contains("failed")) || DSLog.bDebug_on)) Default.DSUtilLog("[DS ERROR: MD10603]" + Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                            }
                        }
                        // Set again because writing the log above runs ExecuteNonQuery, which
                        // clears ExceptionMessage.
                        ExceptionMessage = ex.Message;
                        #endregion
                    }
                }
                #region catch
                catch (Exception ex)
                {
                    // General Exception - retry if we haven't exceeded max retries
                    if (iRecov < 3)
                    {
                        // Errors that escape the inner handlers retry after
                        // DefaultTimeThreadSleepLong. On the second attempt the continue ends the
                        // loop.
                        Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                        continue;
                    }
                    Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}]{1}{2} {3}", DSToolkitBase.LineNumber(), Message_Unable_Connect, DSConstantArea.gAppCstLineSkip, ex.Message), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                    if (!ConnectionFailure)
                    {
                        Default.DSUtilLog(string.Format("[DS ERROR: MD404,{0}]{1}", DSToolkitBase.LineNumber(), Message_Unable_Connect), Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                        ConnectionFailure = true;
                    }
                }
                #endregion
                // Reached only after the inner general handler has run without continuing, so no
                // further attempt is made.
                break;
            }



            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    // Unlike the other methods, this closing entry carries "_" instead of the
                    // command text.
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false);
                }
            }
            #endregion
            // Returns "" for an empty connection string, blank text, any failure, a missing row or
            // a NULL column.
            return strRetValue;
        }

        /// <summary>
        /// Returns the first column of the first row as an object, with up to two attempts on fresh
        /// connections. An iTimeoutSeconds of 0, the default, lets the command run with no time
        /// limit, and null is returned when every attempt fails.
        /// </summary>
        public static object ExecuteScalar_Obj(this string SqlComandText, int iTimeoutSeconds = 0, SqlParameter[] paramCollection = null)
        {
            ExceptionMessage = string.Empty;

            object obj = null;

            // Ensure the pool size setting is included
            ConnectionStrings = InsertTrustedConnection(ConnectionStrings);

            // No blank-text check comes before this, so a blank command is still sent, carrying
            // only the date-format prefix.
            if (!SqlComandText.Contains("DATEFORMAT"))
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT +
                    "\r\n                    " + SqlComandText;
            string strComandResult = SqlComandText;

            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!strComandResult.ToLower().Contains("[zlog_etl]") || strComandResult.ToLower().Contains("catch"))
                {
                    if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(strComandResult, paramCollection);
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + strComandResult + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false);
                }
            }
            #endregion

            try
            {


                for (int iRecov = 1; iRecov < 3; iRecov++)
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionStrings))
                    {

                        // connection.Open sits outside the inner try, so an open failure is not
                        // retried. It goes straight to the outer handler, which logs MD405 and
                        // returns null.
                        connection.Open();
                        ConnectionFailure = false;
                        try
                        {
                            using (SqlCommand command = new SqlCommand(SqlComandText, connection) { CommandTimeout = iTimeoutSeconds })
                            {
                                #region Add Parameter
                                if (paramCollection != null)
                                {
                                    var parametersArray = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    command.Parameters.AddRange(parametersArray);
                                }
                                #endregion

                                obj = command.ExecuteScalar();
                                // Only null, from a missing row, is turned into "". DBNull.Value
                                // from a NULL column is returned as is, so callers must test for
                                // both.
                                if (obj == null) obj = "";
                            }

                            break; // Success, exit retry loop
                        }
                        catch (SqlException ex) when (ex.Number == 1205 && iRecov < 2)
                        {
                            // Deadlock - retry after delay
                            System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                            continue;
                        }
                        catch (SqlException ex) when (ex.Number == -2 && iRecov < 2)
                        {
                            // Timeout - retry with delay
                            System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong);
                            continue;
                        }
                        catch (SqlException) when (iRecov < 2)
                        {
                            // Other SQL errors - retry with delay. On the last attempt every SQL
                            // error goes to the general handler below, which records it.
                            if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                        }
                        catch (InvalidOperationException)
                        {
                            // Connection state errors - retry with delay
                            if (iRecov < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleepLong); continue; }
                        }
                        catch (Exception ex)
                        {
                            // Errors that reach this handler, including any SQL error on the
                            // second attempt, are logged once as DW104744 and end the loop through
                            // the break below, leaving obj null.
                            if (paramCollection != null) strComandResult = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                            ExceptionMessage = ex.Message;
                            Default.DSUtilLog("[DS ERROR: DW104744]" + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                            // Set again because writing the log above runs ExecuteNonQuery, which
                            // clears ExceptionMessage.
                            ExceptionMessage = ex.Message;
                        }
                        break;
                    }
                }
            }
            #region catch
            catch (Exception ex)
            {
                ExceptionMessage = ex.Message;
                Default.DSUtilLog("[DS ERROR: MD405]" + Message_Unable_Connect, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName);
                // The flagged entry is written only while ConnectionFailure is false, and then the
                // flag is set, so repeated open failures produce it once.
                if (!ConnectionFailure)
                {
                    Default.DSUtilLog("[DS ERROR: MD405]" + Message_Unable_Connect, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + strComandResult, DSConstantArea.ETLExecutableName, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                    ConnectionFailure = true;
                }
            }
            #endregion



            #region Log
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), strComandResult, DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false);
                }
            }
            #endregion
            return obj;
        }

        /// <summary>
        /// Converts an older version of PelvoTor ETL+ metadata to the newer version format.
        /// This function handles migration from older metadata structures to the current version.
        /// </summary>
        /// <param name="EtryOld_PK">Primary key of the old entity to convert</param>
        public static void ConvertVersion(string EtryOld_PK)
        {
            // Sends the whole copy script as one ExecuteNonQuery call and ignores its result, so a
            // failure shows only in ExceptionMessage and the log. Old rows are read from
            // [aa_metadata_dw3] and written to same-named tables in the connection's own database:
            // the entity under a new key from SCOPE_IDENTITY, its statements, data sources, jobs,
            // job steps, scripts, users and attributes. Because the text contains [Statement],
            // ExecuteNonQuery keeps its quoted NULLs and empty strings. IDENTITY_INSERT is
            // switched off for each table before the next is switched on, since SQL Server allows
            // it on one table per session.
            ExecuteNonQuery(@"
               Declare @DS_EtryNEW_Key int = 0, @DS_EtryOld_PK int = @EtryOld_PK, @DS_DSNEW_PK int = 0, @DS_DSOld_Key int = 0, @DS_DSOld_Count int = 0, @DS_DSOld_Vesion datetime;
               SELECT @DS_DSOld_Vesion = [Version] FROM [aa_metadata_dw3].[dbo].[Entity] where pk = @DS_EtryOld_PK;

               INSERT INTO [Entity] ([User_Owner_Key],[Name_Entity],[EntityID],[URL],[SourceSystem],[EntityEmailUsername],[EmailNotificationSubject],[Enabled],[StatementDate],[DataWarehouse_Key],[Phone],[EmailNotification],[RefreshingCpuID],[chargespeed],[DebugLevel],[User_lock_Key],[EditingUser_Key],[User_Key],[0_EntityID],[MetadataETLVersion])
                      SELECT[PK_User_Owner],[Name_Entity] ,[EntityID],[URL],[SourceSystem] ,[EntityEmailUsername],[EmailNotificationSubject],[Enabled],[Version],[PK_DataWarehouse],[Phone],[EmailNotification],[RefreshingCpuID],[chargespeed],[DebugLevel],[PK_User_lock],[PK_EditingUser],[PK_User],[0_EntityID],  '" + Default.gAppCnstETLVersion.Replace("v", "") + @"' FROM [aa_metadata_dw3].[dbo].[Entity] where pk = @DS_EtryOld_PK
               SELECT @DS_EtryNEW_Key = SCOPE_IDENTITY()
               SELECT @DS_DSOld_Count = count(*) FROM [aa_metadata_dw3].[dbo].[DataSource] WITH (NOLOCK) where PK_Entity = @DS_EtryOld_PK and[Enabled] = 1
               INSERT INTO [Statement]([Entity_Key],[DataSource_Key],[StructuralModification],[Enabled],[Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[StatementDate],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[User_lock_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName])
                         SELECT @DS_EtryNEW_Key as [PK_Entity],1 as [PK_DataSource], 0 as [StructuralModification],[Enabled],0 as [Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[Version],[LoadCtrlColumn],[LoadCtrlColumn],[LoadCtrlColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[PK_User_Lock],[PK_EditingUser],[PK_User],[SourceTargetColumns],[SourceTableName],[SourceSchemaName]FROM [aa_metadata_dw3].[dbo].[Statement] where PK_Entity = @DS_EtryOld_PK and[PK_DataSource] = 1  and[version] = @DS_DSOld_Vesion order by StatementID
             DECLARE DSDWExcute CURSOR FOR SELECT[PK] FROM [aa_metadata_dw3].[dbo].[DataSource]  where PK_Entity = @DS_EtryOld_PK  and[Enabled] = 1
               OPEN DSDWExcute
               FETCH NEXT FROM DSDWExcute INTO @DS_DSOld_Key
               WHILE @@FETCH_STATUS = 0
               BEGIN
                  INSERT INTO [DataSource] ([Entity_Key],[TypeDesc],[TypeID],[ServerName],[DBName],[DNS],[ExcelFilePath],[ExcelFileVersion],[OURL],[OSchema],[ORead],[OPause],[Username],[Password],[Enabled],[FileHeader],[CsvFilePath],[CsvFileHeader],[CsvFileType],[CsvFileDelimiter],[Name],[Schema])            
                         SELECT @DS_EtryNEW_Key,[TypeDesc],[TypeID],[ServerName],[DBName],[DNS],[ExcelFilePath],[ExcelFileVersion],[OURL],[OSchema],[ORead],[OPause],[Username],[Password],[Enabled],[FileHeader],[CsvFilePath],[CsvFileHeader],[CsvFileType],[CsvFileDelimiter],[Name],[Schema] FROM [aa_metadata_dw3].[dbo].[DataSource] where PK_Entity = @DS_EtryOld_PK and[PK] = @DS_DSOld_Key
                  SELECT @DS_DSNEW_PK = SCOPE_IDENTITY()
                  IF @DS_DSOld_Count > 1
                  Begin
                      INSERT INTO [Statement]([Entity_Key],[DataSource_Key],[StructuralModification],[Enabled],[Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[StatementDate],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[User_lock_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName])            
                        SELECT @DS_EtryNEW_Key as [PK_Entity],@DS_DSNEW_PK as [PK_DataSource], 0 as [StructuralModification],[Enabled],0 as [Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[Version],[LoadCtrlColumn],[LoadCtrlColumn],[LoadCtrlColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[PK_User_Lock],[PK_EditingUser],[PK_User],[SourceTargetColumns],[SourceTableName],[SourceSchemaName]FROM [aa_metadata_dw3].[dbo].[Statement] where PK_Entity = @DS_EtryOld_PK and[PK_DataSource] = @DS_DSOld_Key  and[version] = @DS_DSOld_Vesion order by StatementID
                End
                  Else
                  Begin
                      INSERT INTO [Statement]([Entity_Key],[DataSource_Key],[StructuralModification],[Enabled],[Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[StatementDate],[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[User_lock_Key],[EditingUser_Key],[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName])
                         SELECT @DS_EtryNEW_Key as [PK_Entity],@DS_DSNEW_PK as [PK_DataSource], 0 as [StructuralModification],[Enabled],0 as [Status],[StatementID],[Name_Statement],[SQLStatement],[LoadPKColumns],[Version],[LoadCtrlColumn],[LoadCtrlColumn],[LoadCtrlColumn],[LoadFunction],[LoadOperator],[LoadConstant],[LoadType],[SourceName],[SourceName_ID],[StatementType],[PK_User_Lock],[PK_EditingUser],[PK_User],[SourceTargetColumns],[SourceTableName],[SourceSchemaName]FROM [aa_metadata_dw3].[dbo].[Statement] where PK_Entity = @DS_EtryOld_PK and[PK_DataSource] > 1 and[version] = @DS_DSOld_Vesion order by StatementID
                End
                  FETCH NEXT FROM DSDWExcute INTO @DS_DSOld_Key
               END
               CLOSE DSDWExcute
               DEALLOCATE DSDWExcute
               INSERT INTO [Job]([Job_Key],[Entity_Key],[Name_Job],[EntityID],[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[LatestDateTimeStart],[LatestDateTimeEnd],[NowDateTimeUpdate],[NextDateTimeStart],[AllTables],[Status],[Enabled],[Loadtype],DS_Agent)            
                        SELECT[PK_RefreshSch], @DS_EtryNEW_Key,[Name_RefreshBatch],[EntityID],[RefreshType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],[Frequency_Repeat_Every],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running], [Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[LatestDateTimeStart],[LatestDateTimeEnd],[NowDateTimeUpdate], [NextDateTimeStart],[AllTables],[Status],[Enabled],[Loadtype],BAgent FROM [aa_metadata_dw3].[dbo].[RefreshBatch] Where PK_Entity = @DS_EtryOld_PK;
               INSERT INTO [JobStep] ([Entity_Key],[Job_Key],[Statement_ID],[Script_Key],[LineID],[Type],[Enabled],[Status])
                        SELECT @DS_EtryNEW_Key,[PK_RefreshBatch],[PK_Statement],[PK_Script],[LineID],[Type],[Enabled],0  FROM [aa_metadata_dw3].[dbo].[RefreshBatchItems] Where PK_Entity = @DS_EtryOld_PK;
               INSERT INTO [Script]([Entity_Key],[Script_Key],[Type],[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status])
                     Select @DS_EtryNEW_Key as PK_Entity, [PK_Script],[Type] ,[ScriptName],[SPName],[Desc],[SPParameters],[Enabled],[Status] FROM [aa_metadata_dw3].[dbo].[Script] Where PK_Entity = @DS_EtryOld_PK and Status = 0 ORDER BY Entity_Key,Type,Script_Key
                     Select @DS_EtryNEW_Key as Entity_Key

               UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [Load_ReplaceColumn] = LoadCtrlColumn From [Statement]  WHERE [Load_ReplaceColumn] is null and [Entity_Key] = @DS_EtryNEW_Key;
               UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) SET [Load_UpsertColumn] = LoadCtrlColumn From [Statement] WHERE [Load_UpsertColumn] is null and [Entity_Key] = @DS_EtryNEW_Key;

               SET IDENTITY_INSERT[dbo].[EntityUser] ON
               Delete[EntityUser] WITH (ROWLOCK) Where[Entity_Key] = @DS_EtryNEW_Key;
               INSERT INTO [EntityUser] ([EntityUser_Key],[Entity_Key],[EntityID],[User_Key])
                      SELECT[PK],@DS_EtryNEW_Key ,[EntityID],[PK_User]  
                       FROM [aa_metadata_dw3].[dbo].[EntityUser] 
                       Where PK_Entity = @DS_EtryOld_PK and PK NOT IN (Select [EntityUser_Key] FROM [EntityUser]);
               SET IDENTITY_INSERT[dbo].[EntityUser] OFF
               
               SET IDENTITY_INSERT[dbo].[DataWarehouse] ON
               INSERT INTO [DataWarehouse] ([DataWarehouse_Key],[ServerName],[DBName],[Schema],[Username],[Password],[Enabled],[MultiTenant])
                    SELECT [DataWarehouse].[PK],[ServerName],[DBName],[Schema] ,[Username],[Password] ,1 ,[MultiTenant]  
                           FROM [aa_metadata_dw3].[dbo].[DataWarehouse] INNER JOIN 
                                [aa_metadata_dw3].[dbo].Entity ON DataWarehouse.PK = Entity.PK_DataWarehouse 
                           WHERE Entity.PK = @DS_EtryOld_PK AND [DataWarehouse].[PK] NOT IN (Select [DataWarehouse_Key] FROM [DataWarehouse]);
               SET IDENTITY_INSERT[dbo].[DataWarehouse] OFF

               Insert into [zEntityAttribute] ([EntityID],[Entity_Key],[PnLType] ,[FYrStart_Int2],[CYE_Value],[ReportingDateSelection])
                         SELECT [EntityID],@DS_EtryNEW_Key,[PnLType] ,[FYrStart_Int2] ,[CYE_Value] ,[ReportingDateSelection]
                           FROM [aa_metadata_dw3].[zPelvoTor].[zEntityAttribute] WHERE PK_Entity = @DS_EtryOld_PK
             
               SET IDENTITY_INSERT[dbo].[User] ON
               DECLARE DSUserExecute CURSOR FOR SELECT[PK_User] FROM [aa_metadata_dw3].[dbo].[EntityUser]  Where PK_Entity = @DS_EtryOld_PK
               OPEN DSUserExecute
               FETCH NEXT FROM DSUserExecute INTO @DS_DSOld_Key
               WHILE @@FETCH_STATUS = 0
               BEGIN
                   Delete[User] WITH (ROWLOCK) Where[User_Key] = @DS_DSOld_Key;
               INSERT INTO [User] ([User_Key],[UserToken],[UserName],[UserPassword],[ResaleName],[UserType],[Enabled],[DataWarehouse_Key],[Entity_Default])
                      SELECT[PK] ,[UserToken] ,[UserName],[UserPassword],[ResaleName],[UserType] ,[Enabled],[PK_DataWarehouse] ,[Entity_Default] 
                           FROM [aa_metadata_dw3].[dbo].[User] where [UserType] <> 99 AND  PK = @DS_DSOld_Key
                   FETCH NEXT FROM DSUserExecute INTO @DS_DSOld_Key
               END
               CLOSE DSUserExecute
               DEALLOCATE DSUserExecute
              -- INSERT INTO [User] ([User_Key],[UserToken],[UserName],[UserPassword],[ResaleName],[UserType],[Enabled],[DataWarehouse_Key],[Entity_Default])
              --        SELECT[PK] ,[UserToken] ,[UserName],[UserPassword],[ResaleName],[UserType] ,[Enabled],[PK_DataWarehouse] ,[Entity_Default] 
              --             FROM [aa_metadata_dw3].[dbo].[User]  
              --             Where [UserType] = 99 AND PK NOT IN (Select [User_Key] FROM [User]);
               SET IDENTITY_INSERT[dbo].[User] OFF
               
               --UPDATE [aa_metadata_dw3].[dbo].[Entity] SET [MetadataETLVersion] = 'Transferred' WHERE PK = @DS_EtryOld_PK", paramCollection: new SqlParameter[] { new SqlParameter("@EtryOld_PK", (object)EtryOld_PK ?? DBNull.Value) });
        }
        #endregion
        // carried over from MetaDataSystem.cs
        public delegate void DoException(string message);

        /// <summary>
        /// Nothing in this class assigns it, so ExecuteScalar2 always makes its first attempt on
        /// the shared Scalar_SqlConnection and any second attempt on a new connection.
        /// </summary>
        private static bool FastConnection = true;

        /// <summary>
        /// ReturnType picks the result: 0 gives the first column as int, 1 as string, and any other
        /// value as object. There are at most two attempts, and only a timeout or deadlock named in
        /// the message leads to the second. On failure the result is 0 or "" by type, and blank
        /// text returns 0 boxed whatever ReturnType asks for.
        /// </summary>
        public static object ExecuteScalar2(int ReturnType, string SqlComandText, int iTimeout = 0, bool logable = true, bool bIsRetryCommand = true, SqlParameter[] paramCollection = null)
        {
            // Initialize variables and clear exception message
            ExceptionMessage = string.Empty;

            // Check for empty or null SQL command text
            if (SqlComandText.ToString().Trim() == "")
            {
                return 0;
            }

            // Ensure SQL date format is included in the SQL command
            if (!SqlComandText.Contains("DATEFORMAT"))
            {
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT + @"
                    " + SqlComandText;
            }

            // Variables to hold results
            int result_int = 0;
            string result_str = "";
            object result_obj = "";
            // oComandText is the text for logs. It becomes the parameter-decoded form in debug
            // mode or after an error.
            string oComandText = SqlComandText;

            // Debug logging if enabled
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!oComandText.ToLower().Contains("[zlog_etl]") || oComandText.ToLower().Contains("catch"))
                {
                    // Decode command with parameters if provided
                    if (paramCollection != null)
                    {
                        oComandText = MetadataSystemBase.DecodeSqlCommand(oComandText, paramCollection);
                    }

                    // Log the SQL command
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine +
                        DSConstantArea.gAppCstLineSkip + oComandText + DSConstantArea.gAppCstLineSkip +
                        DSConstantArea.SeparatorLine, "_", Default.gAppCnstETLProdNam, 90,
                        DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                }
            }

            // Retry logic for executing the command
            for (int retry = 1; retry < 3; retry++)
            {
                try
                {
                    // Initialize connection if not already open
                    if (Scalar_SqlConnection == null || Scalar_SqlConnection.State != ConnectionState.Open)
                    {
                        // The shared connection is opened on demand when it is missing or not
                        // Open. OpenConnectionScalar also replaces Scalar_SqlCommand with a
                        // placeholder, so the Parameters test below has a command to inspect.
                        OpenConnectionScalar();
                    }

                    // Clear command parameters if any leftover
                    if (Scalar_SqlCommand.Parameters.Count > 0)
                    {
                        // Leftover parameters from an earlier call are cleared and the old command
                        // is disposed before this call builds its own.
                        CloseCommandScalar();
                    }

                    try
                    {
                        // Choose connection and command based on FastConnection flag
                        if (retry == 1 && FastConnection)
                        {
                            // Use existing connection if available and FastConnection is enabled
                            using (SqlCommand CommandSA = new SqlCommand(SqlComandText, Scalar_SqlConnection)
                            { CommandTimeout = DSConstantArea.DefaultCommandTimeout })
                            {
                                // The field points at this attempt's command so that
                                // CloseCommandScalar in the finally block can clear its
                                // parameters. By then the using block has already disposed the
                                // command.
                                Scalar_SqlCommand = CommandSA;

                                // Add parameters to command if provided
                                if (paramCollection != null)
                                {
                                    SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    Scalar_SqlCommand.Parameters.AddRange(parameters);
                                }

                                // Execute command and get results based on return type
                                switch (ReturnType)
                                {
                                    // Convert.ToInt32 maps a missing row to 0. A DBNull or
                                    // non-numeric value throws, is handled as an error below and
                                    // gives 0.
                                    case 0: result_int = Convert.ToInt32(Scalar_SqlCommand.ExecuteScalar()); break;
                                    // The cast passes null through, so a missing row returns null
                                    // for ReturnType 1. A DBNull or non-string value throws
                                    // InvalidCastException and gives "".
                                    case 1: result_str = (string)Scalar_SqlCommand.ExecuteScalar(); break;
                                    // Here a missing row gives null and a NULL column gives
                                    // DBNull.Value. Only a failed attempt leaves the initial "".
                                    default: result_obj = Scalar_SqlCommand.ExecuteScalar(); break;
                                }
                            }
                        }
                        else
                        {
                            // Create new connection
                            using (var SqlConnection = new SqlConnection(ConnectionStrings))
                            {
                                // The second attempt opens its own connection, which is disposed
                                // at the end of the using block, and leaves the shared connection
                                // as it was.
                                SqlConnection.Open();
                                ConnectionFailure = false;

                                using (SqlCommand CommandSA = new SqlCommand(SqlComandText, SqlConnection)
                                {
                                    CommandTimeout = DSConstantArea.DefaultCommandTimeout
                                })
                                {
                                    Scalar_SqlCommand = CommandSA;

                                    // Add parameters to command if provided
                                    if (paramCollection != null)
                                    {
                                        SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                        Scalar_SqlCommand.Parameters.AddRange(parameters);
                                    }

                                    // Execute command and get results based on return type
                                    switch (ReturnType)
                                    {
                                        case 0: result_int = Convert.ToInt32(Scalar_SqlCommand.ExecuteScalar()); break;
                                        case 1: result_str = (string)Scalar_SqlCommand.ExecuteScalar(); break;
                                        default: result_obj = Scalar_SqlCommand.ExecuteScalar(); break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Set default values on exception based on return type
                        switch (ReturnType)
                        {
                            case 0: result_int = 0; break;
                            case 1: result_str = ""; break;
                            default: result_obj = ""; break;
                        }

                        // Get command with parameters if available
                        if (paramCollection != null)
                        {
                            oComandText = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                        }

                        ExceptionMessage = ee.Message;

                        // Log the exception with appropriate error code
                        if (ee.Message.ToLower().Contains(" pool "))
                        {
                            // Messages containing " pool " are logged as MD10608 and end the
                            // attempts.
                            Default.DSUtilLog("[DS ERROR: MD10608 - " + ee.Message,
                                Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip +
                                oComandText, Default.gAppCnstETLProdNam, 40, true);
                        }
                        else if (ee.Message.ToLower().Contains("timeout") || ee.Message.ToLower().Contains("deadlocked"))
                        {
                            // Handle timeout and deadlock errors with retry logic
                            try
                            {
                                // Timeout or deadlock messages wait (retry + 1) ×
                                // DefaultTimeThreadSleep and try again on a new connection. After
                                // the second attempt the continue ends the loop, so the caller
                                // gets the default value with ExceptionMessage set but no log
                                // entry.
                                if (retry < 3)
                                {
                                    System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep);
                                    continue;
                                }
                                else
                                {
                                    throw ee;
                                }
                            }
                            catch
                            {
                                Default.DSUtilLog("[DS ERROR: MD10600 - " + SqlComandText,
                                    Default.GetExceptionInformation(ee) +
                                    DSConstantArea.gAppCstLineSkip + oComandText,
                                    Default.gAppCnstETLProdNam, 60, true);
                            }
                        }
                        else
                        {
                            // Log other exceptions
                            Default.DSUtilLog("[DS ERROR: MD10601 - " + SqlComandText,
                                Default.GetExceptionInformation(ee) +
                                DSConstantArea.gAppCstLineSkip + oComandText,
                                Default.gAppCnstETLProdNam, 40, true);
                        }
                    }
                    // Success, and every error handled above apart from the timeout retry, end the
                    // attempts here.
                    break; // Exit retry loop
                }
                catch (InvalidOperationException invEx)
                {
                    // Reopen the shared connection
                    OpenConnectionScalar();
                    // An InvalidOperationException from outside the inner try reopens the shared
                    // connection and ends the call. The command is not run again and
                    // ExceptionMessage is not set.
                    break;
                }
                catch (Exception ee)
                {
                    // Handle other exceptions
                    ExceptionMessage = ee.Message;

                    // Set default values based on return type
                    switch (ReturnType)
                    {
                        case 0: result_int = 0; break;
                        case 1: result_str = ""; break;
                        default: result_obj = ""; break;
                    }

                    // Log the exception
                    Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata +
                        DSConstantArea.gAppCstLineSkip + ee.Message,
                        Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip +
                        oComandText, Default.gAppCnstETLProdNam, 40, true);

                    // The flagged entry is written only while ConnectionFailure is false, and then
                    // the flag is set. This method never clears the flag on the shared connection,
                    // only after opening its own connection on a second attempt.
                    if (!ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata,
                            Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip +
                            oComandText, Default.gAppCnstETLProdNam, 1,
                            DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
                            DSConstantArea.ComandLineAtive, true);
                        ConnectionFailure = true;
                    }
                    break; // Exit retry loop on failure
                }
                finally
                {
                    // Clean up command regardless of success or failure
                    CloseCommandScalar();
                }
            }

            // Additional debug logging
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50),
                        oComandText, Default.gAppCnstETLProdNam, 1000, false,
                        DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, 0, 0);
                }
            }

            // Return result based on specified return type
            switch (ReturnType)
            {
                // Each return is boxed, so callers cast the object to int or string to match the
                // ReturnType they passed.
                case 0: return result_int; // Integer result
                case 1: return result_str; // String result
                default: return result_obj; // Object result
            }
        }

        /// <summary>
        /// Opens a new shared connection and creates a placeholder command with no time limit. An
        /// open failure at the start of an attempt reaches ExecuteScalar2's general handler, which
        /// logs MD404; one raised from the InvalidOperationException handler leaves the method.
        /// </summary>
        private static void OpenConnectionScalar()
        {
            // Any previous connection object is replaced rather than reopened.
            Scalar_SqlConnection = new SqlConnection(ConnectionStrings);
            Scalar_SqlConnection.Open();
            Scalar_SqlCommand = new SqlCommand("", Scalar_SqlConnection) { CommandTimeout = 0 };
        }

        /// <summary>
        /// Each step has its own try, so a failure in one does not skip the others. Clearing the
        /// parameters first removes them from this command before it is disposed, and the empty
        /// text leaves no query on the field.
        /// </summary>
        private static void CloseCommandScalar()
        {
            try { if (Scalar_SqlCommand.Parameters.Count > 0) { Scalar_SqlCommand.Parameters.Clear(); } } catch { }
            try { Scalar_SqlCommand.Dispose(); } catch { }
            try { Scalar_SqlCommand.CommandText = ""; } catch { }
        }
    }
}
