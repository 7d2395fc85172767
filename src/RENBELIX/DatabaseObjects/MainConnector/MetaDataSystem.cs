/*
 * Runs SQL text against the database named by the shared ConnectionStrings, with retries, error
 * logging and failure flags all held in static state. Each path prefixes the text with
 * DSConstantArea.SQLDATEFORMAT unless a date format is already present. Each attempt or batch
 * opens its own SqlConnection; the exception is the first attempt of ExecuteScalar2, which reuses
 * one static connection and command. Non-query text is split into batches, and each batch runs in
 * its own transaction, while scalar calls return a default value when they fail. ExceptionMessage
 * is cleared when a call starts, and ConnectionFailure makes the extra connection-failure log fire
 * once until a later Open succeeds.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo.RENBELIX.DatabaseObjects.MainConnector
{
    public static class MetaDataSystem
    {
        /// <summary>
        /// Holds the message of the last failure seen by the Execute methods, and most of them
        /// clear it when they start. A caller therefore has to read it right after the call it
        /// cares about, because any later call, including a log write, can reset it.
        /// </summary>
        public static string ExceptionMessage { get; set; } = string.Empty;
        /// <summary>
        /// Every method here connects with this string. ExecuteNonQuery, ExecuteScalar_String and
        /// ExecuteScalar_Obj pass it through InsertTrustedConnection and store the result back, so
        /// their rewrite also applies to later calls of ExecuteCore, ExecuteScalar and
        /// ExecuteScalar2.
        /// </summary>
        public static string ConnectionStrings = string.Empty;
        public static string ComandResult = string.Empty;
        public static bool ControlTableCreate { get; set; } = true;
        /// <summary>
        /// Set to false after every successful Open and to true in the failure handlers. While it
        /// is true, the second, level-1 MD404/MD10553 log is skipped, so that log fires once for
        /// each run of failures.
        /// </summary>
        public static bool ConnectionFailure { get; set; } = true;
        /// <summary>
        /// Static connection that the first attempt of ExecuteScalar2 reuses across calls.
        /// OpenConnectionScalar replaces it whenever it is null or not open.
        /// </summary>
        public static SqlConnection Scalar_SqlConnection;
        /// <summary>
        /// Static command paired with Scalar_SqlConnection. ExecuteScalar2 points it at each
        /// per-call command, and CloseCommandScalar clears and disposes it after every attempt.
        /// </summary>
        public static SqlCommand Scalar_SqlCommand;

        /// <summary>
        /// Adds a pool-size setting to a connection string, but only when the string mentions
        /// neither trustservercertificate nor max pool size. The checks are case-insensitive
        /// because both sides are lowered. After one call the string contains max pool size, so
        /// calling it again leaves the string unchanged. A null argument throws at ToLower.
        /// </summary>
        private static string InsertTrustedConnection(string ConnectionStrings)
        {
            string Tag_MaxPoolSize = ";Max Pool Size=200;";
            string lowerConnectionStrings = ConnectionStrings.ToLower();
            // Both keywords must be absent before anything is appended, so a string that only sets
            // TrustServerCertificate gets no pool size.
            if (!lowerConnectionStrings.Contains("trustservercertificate") && !lowerConnectionStrings.Contains("max pool size"))
            {
                // Trailing semicolons are stripped first so the tag does not double them. For
                // example, "Server=a;Database=b;" becomes "Server=a;Database=b;Max Pool
                // Size=200;", and an empty string becomes ";Max Pool Size=200;".
                ConnectionStrings = ConnectionStrings.TrimEnd(';') + Tag_MaxPoolSize;
            }
            return ConnectionStrings;
        }

        
        /// <summary>
        /// Runs each batch of the query on a new connection with no transaction and no retry. It
        /// returns false only when something outside the per-batch execute throws, such as the
        /// split or an Open. A failing statement does not make it return false: a SqlException is
        /// dropped silently, and any other exception is logged and skipped, so the remaining
        /// batches still run.
        /// </summary>
        public static bool ExecuteCore(string query)
        {
            try
            {

                // Splits the text on DSConstantArea.MarksEndBatchBlocks so that each piece runs as
                // a separate command.
                string[] queries = DSToolkitBase.DSSplitKeyword(query, DSConstantArea.MarksEndBatchBlocks);
                foreach (string sql in queries)
                {
                    // A new connection per batch means a broken connection affects only the batch
                    // that hit it. An Open failure, however, leaves through the outer catch and
                    // skips every later batch.
                    using (SqlConnection SqlConnection = new SqlConnection(ConnectionStrings))
                    {
                        SqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand())
                        {
                            sqlCommand.Connection = SqlConnection;
                            string sql_ = sql.Trim();
                            // The check looks at the untrimmed piece. When the prefix is added,
                            // the untrimmed piece is what gets appended after
                            // DSConstantArea.gAppCstLineSkip, and the trimmed sql_ is used only
                            // when the piece already holds the format.
                            if (!sql.Contains(DSConstantArea.SQLDATEFORMAT))
                            {
                                sql_ = (DSConstantArea.SQLDATEFORMAT + DSConstantArea.gAppCstLineSkip + sql);
                            }
                            // continue here still disposes the command and connection opened for
                            // this piece, because it leaves their using blocks.
                            if (sql_.Trim().Length == 0) { continue; }
                            try
                            {
                                sqlCommand.CommandText = (sql_);
                                // A SqlException from this call falls into the empty catch below,
                                // leaving no trace in the log or in ExceptionMessage.
                                sqlCommand.ExecuteNonQuery();
                            }
                            catch (SqlException) { }
                            catch (Exception e)
                            {
                                // Non-SQL failures during execution are logged at level 40 under
                                // the ExecCore Inner tag, and the loop moves on to the next batch.
                                Default.DSUtilLog("[DS ERROR: ExecCore Inner]" + DSConstantArea.gAppCstLineSkip + e.Message, Default.GetExceptionInformation(e), Default.gAppCnstETLProdNam, 40, true, false, false, false, 0, 0);
                            }
                        }
                    }
                }

                // Reached even when individual batches failed inside, because those failures are
                // absorbed above.
                return true;
            }
            catch (Exception e)
            {
                // Only failures outside the per-batch execute get here, such as the split,
                // building or opening a connection, or a throw from the inner log call. The
                // remaining batches are then abandoned.
                Default.DSUtilLog("[DS ERROR: ExecCore]" + DSConstantArea.gAppCstLineSkip + e.Message, Default.GetExceptionInformation(e), Default.gAppCnstETLProdNam, 40, true, false, false, false, 0, 0);
                return false;
            }
        }

        /// <summary>
        /// Extension method that runs text, possibly holding several batches, with each batch
        /// committed in its own transaction and tried at most twice. It returns true only when
        /// every batch committed. Before running, the text is rewritten: NULL literals are
        /// normalised, bracket handling goes through DSDualBracket, and a date-format prefix is
        /// added. logable and iTimeout are changed inside the method and keep those changes across
        /// later attempts and batches.
        /// </summary>
        public static bool ExecuteNonQuery(this string SqlComandText, int iTimeout = 0, bool logable = true, bool bIsRetryCommand = true, SqlParameter[] paramCollection = null, bool hasDecode = false)
        {
            // Blank text returns false without touching ExceptionMessage or the database. Null
            // text throws NullReferenceException here, because this line is outside every try.
            if (SqlComandText.ToString().Trim() == "")
            {
                return false;
            }
            ExceptionMessage = string.Empty;
            bool result = false, batchFailed = false;
            // Text that contains [Statement] in any case skips both NULL rewrites.
            // ConvertVersion's script, for example, contains INSERT INTO [Statement] and so goes
            // through unchanged here.
            if (!(SqlComandText.ToLower().Contains("[Statement]".ToLower())))
            {
                // Turns the quoted string 'NULL' into the SQL keyword NULL. Each Replace removes
                // every occurrence it finds, so the loop stops after one pass.
                while (SqlComandText.Contains("'NULL'"))
                {
                    SqlComandText = SqlComandText.Replace("'NULL'", "NULL");
                }
                // The loop is needed because Replace does not see overlapping matches. For
                // example, ",'','',": the first pass gives ",NULL,'',", because the second ",'',",
                // shares its leading comma with the first match, and the second pass gives
                // ",NULL,NULL,".
                while (SqlComandText.Contains(",'',"))
                {
                    SqlComandText = SqlComandText.Replace(",'',", ",NULL,");
                }
            }
            
            // Literal '[[' and ']]' strings are swapped for char(91) + char(91) and char(93) +
            // char(93) before DSDualBracket runs, so it never sees those literals. The next line
            // but one restores them.
            SqlComandText = SqlComandText.Replace("'[['", "char(91) + char(91)").Replace("']]'", "char(93) + char(93)");
            // DSDualBracket receives the text with the doubled-bracket literals hidden. Its second
            // argument is false.
            SqlComandText = DSToolkitBase.DSDualBracket(SqlComandText, false);
            // Restores the literals hidden two lines above. Any char(91) + char(91) text that was
            // already in the caller's SQL is also turned into '[[' at this point.
            SqlComandText = SqlComandText.Replace("char(91) + char(91)", "'[['").Replace("char(93) + char(93)", "']]'");
            // The date-format prefix is added to the whole text. Each split batch below gets it
            // again if it lacks one.
            SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT + @"
                    " + SqlComandText;

            // oComandText is the copy used for logging. With parameters it is replaced by the
            // decoded form from MetadataSystemBase.DecodeSqlCommand, while SqlComandText itself is
            // what gets executed.
            string oComandText = SqlComandText;
            if (DSLog.gAppFlagDebugO_on)
            {
                // In debug mode every command is logged at level 90, except text that mentions
                // [zlog_etl] without also containing catch.
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    if (paramCollection != null)
                    {
                        oComandText = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                    }
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + 
                        DSConstantArea.gAppCstLineSkip + oComandText + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", Default.gAppCnstETLProdNam, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                }
            }
            // The rewritten string is stored back in the shared field, so later calls of the other
            // methods connect with it too.
            ConnectionStrings = InsertTrustedConnection(ConnectionStrings);
            // Splits the prepared text on the batch marker. Each piece gets its own transaction
            // and retries, so a failure in one piece does not roll back pieces that already
            // committed.
            string[] queries = DSToolkitBase.DSSplitKeyword(SqlComandText, DSConstantArea.MarksEndBatchBlocks);
            foreach (string sql in queries)
            {
                string sql_ = sql.Trim();
                // The first batch already carries the prefix added above. Later pieces are
                // checked, untrimmed, and get the prefix when they lack it.
                if (!sql.Contains(DSConstantArea.SQLDATEFORMAT))
                {
                    sql_ = (DSConstantArea.SQLDATEFORMAT + DSConstantArea.gAppCstLineSkip + sql);
                }

                // Each batch starts as failed, so a batch that no attempt commits does not keep the
                // result of the batch before it.
                result = false;
                // retry takes the values 1 and 2, so each batch gets at most two attempts, and
                // every retry < 3 test inside the loop holds.
                for (int retry = 1; retry < 3; retry++)
                {
                    try
                    {
                        // Only the second attempt waits here, for
                        // DSConstantArea.DefaultTimeThreadSleep. Some handlers below also sleep
                        // before continue, so the total wait can be longer.
                        if (retry > 1) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); }
                        try
                        {
                            // Open and BeginTransaction sit outside the try that catches
                            // SqlException, so a login or network SqlException raised here goes to
                            // the general handler. An InvalidOperationException raised here goes
                            // to the handler that sleeps (retry + 1) times the default and tries
                            // again.
                            using (SqlConnection SqlConnection = new SqlConnection(ConnectionStrings))
                            {
                                SqlConnection.Open();
                                // A successful Open clears the failure flag, which lets the
                                // one-time connection-failure log fire again on a later failure.
                                ConnectionFailure = false;
                                // Each attempt of each batch gets a fresh transaction. Leaving the
                                // using without Commit disposes the transaction, and disposing an
                                // uncommitted SqlTransaction rolls it back.
                                using (SqlTransaction sqlTransaction = SqlConnection.BeginTransaction())
                                {
                                    try
                                    {
                                        // iTimeout defaults to 0, and SqlClient treats a
                                        // CommandTimeout of 0 as no time limit. The timeout branch
                                        // below may raise it for later attempts.
                                        using (SqlCommand sqlCommand = new SqlCommand(sql_, SqlConnection)
                                        {
                                            CommandTimeout = iTimeout,
                                            Transaction = sqlTransaction
                                        })
                                        {
                                            if (paramCollection != null)
                                            {
                                                // Parameters are converted anew for each attempt and
                                                // batch, so the same caller array can feed several
                                                // SqlCommand objects.
                                                SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                                sqlCommand.Parameters.AddRange(parameters);
                                            }

                                            sqlCommand.ExecuteNonQuery();
                                            // Commit runs only after ExecuteNonQuery returns
                                            // without throwing. A throw skips it, and the
                                            // transaction is rolled back.
                                            sqlTransaction.Commit();
                                        }
                                        result = true;
                                        // break leaves the retry loop for this batch, which moves
                                        // on to the next batch with result true.
                                        break;

                                    }
                                    catch (SqlException sqlEx)
                                    {
                                        // -2 is the client-side timeout number and 102 is SQL
                                        // Server's syntax error. A SqlException is not logged, but
                                        // it sets ExceptionMessage and clears the result. The loop
                                        // goes on to its second attempt, and disposing the
                                        // uncommitted transaction rolls it back.
                                        ExceptionMessage = sqlEx.Message;
                                        result = false;
                                        switch (sqlEx.Number)
                                        {
                                            case -2:
                                                {
                                                    result = false;
                                                    break;
                                                }
                                            case 102:
                                                {
                                                    result = false;
                                                    break;
                                                }
                                        }

                                        if (sqlEx.Number == -2)
                                        {
                                            result = false;
                                        }
                                    }
                                    catch (Exception ee)
                                    {
                                        try
                                        {
                                            // Explicit rollback for non-SQL failures. The empty
                                            // catch keeps a failing rollback, for example on a
                                            // connection that has already dropped, from hiding the
                                            // original error.
                                            sqlTransaction.Rollback();
                                        }
                                        catch { }
                                        if (paramCollection != null)
                                        {
                                            // Decodes the failing batch, not the whole text, so a
                                            // later log shows the parameter values of this batch.
                                            oComandText = MetadataSystemBase.DecodeSqlCommand(sql_, paramCollection);
                                        }
                                        // With the default flags this continues to the second
                                        // attempt. When logable or bIsRetryCommand is false, the
                                        // exception is rethrown into the handlers of the
                                        // surrounding try, which log it or stop the refresh.
                                        if (logable && bIsRetryCommand && retry < 3) { continue; }
                                        else throw ee;
                                    }
                                }
                            }
                        }
                        catch (InvalidOperationException invEx) { if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; } }
                        catch (Exception e)
                        {
                            // Non-SQL failures and connection-level SqlExceptions record their
                            // message here before the message is classified.
                            ExceptionMessage = e.Message;
                            // The lowered message is matched against words such as database, user,
                            // inst, pass and logon. A match is treated as a failure to reach or
                            // log in to the system database.
                            if (e.Message.ToLower().Contains("database") ||
                            e.Message.ToLower().Contains("ConnectRetry") ||
                            e.Message.ToLower().Contains("user") ||
                            e.Message.ToLower().Contains("inst") ||
                            e.Message.ToLower().Contains("pass") ||
                            e.Message.ToLower().Contains("logon"))
                            {
                                // The user-facing MD404 message is set only if RefreshControl's
                                // result does not already hold the metadata address message.
                                if (!LoadControl.RefreshControl.ComandResult.Contains(Default.gAppCnstMessIPv4Metadata))
                                {
                                    LoadControl.RefreshControl.SetMessageResult("[DS ERROR: MD404," + DSToolkitBase.LineNumber() + "] The connection to the System database failed.Please check the credentials", true);
                                }
                                // Turning logging off persists for the remaining attempts and
                                // batches of this call, so every later failure just sets result to
                                // false.
                                logable = false;
                                // In every branch this leaves ConnectionFailure true. The
                                // statement only assigns when the flag is false or the text does
                                // not name aa_metadata_dw3, and it is already true otherwise.
                                if (!ConnectionFailure || !oComandText.Contains("aa_metadata_dw3")) { ConnectionFailure = true; }
                                // Stops the running refresh through Default.ETLStopRefresh. The
                                // retry loop still goes on to its second attempt afterwards.
                                Default.ETLStopRefresh();
                            }
                            if (logable)
                            {
                                if (e.Message.ToLower().Contains("timeout") || e.Message.ToLower().Contains("deadlocked"))
                                {
                                    // A timeout or deadlock raises a positive timeout for later
                                    // attempts. For example, 30 becomes 3000, 3000 becomes 3001,
                                    // and 5000 becomes 5001. A timeout of 0 stays 0, meaning no
                                    // limit.
                                    if (iTimeout > 0)
                                    {
                                        if (iTimeout < 3000)
                                        {
                                            iTimeout = 3000;
                                        }
                                        else
                                        {
                                            iTimeout = iTimeout + 1;
                                        }
                                    }

                                    // With the default bIsRetryCommand true, this sleeps (retry +
                                    // 1) times the default and tries again. The MD12250 log below
                                    // is written only when retrying is turned off.
                                    if (bIsRetryCommand && retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; }

                                    // Logged at level 60 with the retry number in the tag and the
                                    // decoded command after the exception details.
                                    Default.DSUtilLog("[DS ERROR: MD12250." + retry + "] ETL + can't connect to PelvoTor ETL+ cloud metadata." +
                                        " Please check your internet connection. " + DSConstantArea.gAppCstLineSkip + e.Message, Default.GetExceptionInformation(e) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 60, true);

                                    result = false;
                                }

                                else
                                {
                                    // Other logable errors also retry when bIsRetryCommand is
                                    // true, after one default sleep, so logging here happens only
                                    // with retrying turned off.
                                    if (bIsRetryCommand && retry < 3) { System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue; }
                                    // Commands whose text mentions zentity or zlog_ are not logged
                                    // by this branch, though result is still set to false.
                                    if (!oComandText.ToLower().Contains("zentity") && !oComandText.ToLower().Contains("zlog_"))
                                    {
                                        Default.DSUtilLog("[DS ERROR: MD10552]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + e.Message, Default.GetExceptionInformation(e) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true);
                                        // The level-1 MD10553 log is written and the flag set only
                                        // while ConnectionFailure is false or the text does not
                                        // name aa_metadata_dw3.
                                        if (!ConnectionFailure || !oComandText.Contains("aa_metadata_dw3")) { Default.DSUtilLog("[DS ERROR: MD10553]" + Default.gAppCnstMessIPv4Metadata, Default.GetExceptionInformation(e) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); ConnectionFailure = true; }
                                    }
                                    result = false;
                                }
                            }
                            else { result = false; }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Catches throws from the handlers above, such as a failing log call, a
                        // rethrow from ETLStopRefresh, or the sleep. It logs MD404 with the raw
                        // command text, and the loop then goes on to the next attempt.
                        ExceptionMessage = ee.Message;
                        Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ee.Message + DSConstantArea.gAppCstLineSkip + oComandText, Default.GetExceptionInformation(ee).ToString(), Default.gAppCnstETLProdNam, 40, true);
                        // The second, level-1 MD404 log fires only on the first failure after a
                        // successful Open, and it then sets the flag.
                        if (!ConnectionFailure) { Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); ConnectionFailure = true; }
                    }
                }
                // Records that this batch never committed, so a later batch that succeeds cannot
                // make the whole call report true.
                batchFailed |= !result;
            }
            // Debug mode closes the command's log block with a line of 50 plus signs at level
            // 1000, using the same [zlog_etl] filter as at the start.
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!oComandText.ToLower().Contains("[zlog_etl]") || oComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), oComandText, Default.gAppCnstETLProdNam, 1000, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, 0, 0);
                }
            }
            // With several batches, true means every batch committed.
            return result && !batchFailed;
        }

        
        /// <summary>
        /// Extension method that runs one scalar query, with no batch split and no transaction, and
        /// returns the value as an int. Any failure returns 0, so a 0 result has to be checked
        /// against ExceptionMessage. Unlike ExecuteNonQuery, it uses ConnectionStrings as it
        /// stands, without calling InsertTrustedConnection.
        /// </summary>
        public static int ExecuteScalar(this string SqlComandText, SqlParameter[] paramCollection = null)
        {
            ExceptionMessage = string.Empty;
            // Blank text returns 0. Null text throws NullReferenceException here, outside every
            // try.
            if (SqlComandText.ToString().Trim() == "")
            {
                return 0;
            }
            int result_ = 0;
            // Any text that already contains DATEFORMAT, in this case, is left without the prefix.
            if (!SqlComandText.Contains("DATEFORMAT"))
            {
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT + @"
                    " + SqlComandText;
            }

            string oComandText = SqlComandText;
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!oComandText.ToLower().Contains("[zlog_etl]") || oComandText.ToLower().Contains("catch"))
                {
                    if (paramCollection != null)
                    {
                        oComandText = MetadataSystemBase.DecodeSqlCommand(oComandText, paramCollection);
                    }
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + oComandText + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", Default.gAppCnstETLProdNam, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                }
            }

            // Two attempts. The timeout branch sleeps and continues, while other failures fall
            // through to the second attempt without a wait. Throws from the logging inside the
            // handler reach the outer catch, which logs MD404.
            for (int retry = 1; retry < 3; retry++)
            {
                try
                {
                    try
                    {

                        // Each attempt opens and disposes its own connection, so no state is
                        // carried between attempts.
                        using (var SqlConnection = new SqlConnection(ConnectionStrings))
                        {
                            SqlConnection.Open();
                            ConnectionFailure = false;
                            using (var sqlCommand = new SqlCommand(SqlComandText, SqlConnection))
                            {
                                if (paramCollection != null)
                                {
                                    SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    sqlCommand.Parameters.AddRange(parameters);
                                }

                                // Convert.ToInt32 maps a null result, meaning no rows, to 0 and
                                // converts numeric or numeric-string values, so "42" gives 42. A
                                // DBNull value or non-numeric text throws and is logged as
                                // MD10601.
                                result_ = Convert.ToInt32(sqlCommand.ExecuteScalar());
                            }
                        }
                        // Success leaves the retry loop right away.
                        break;
                    }
                    catch (InvalidOperationException invEx) { if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; } }
                    catch (Exception ee)
                    {
                        ExceptionMessage = ee.Message;
                        result_ = 0;
                        // Messages containing " pool " are logged as MD10608, and the loop then
                        // runs the second attempt without sleeping.
                        if (ee.Message.ToLower().Contains(" pool ")) { Default.DSUtilLog("[DS ERROR: MD10608 - " + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true); }
                        else
                        {
                            if (ee.Message.ToLower().Contains("timeout") || ee.Message.ToLower().Contains("deadlocked"))
                            {
                                try
                                {
                                    // retry is always 1 or 2 here, so this sleeps (retry + 1)
                                    // times the default and continues. On the second attempt,
                                    // continue ends the loop.
                                    if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; }
                                    else throw ee;
                                }
                                catch { Default.DSUtilLog("[DS ERROR: MD10600 - " + SqlComandText, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 60, true); }
                            }
                            else Default.DSUtilLog("[DS ERROR: MD10601 - " + SqlComandText, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true);
                        }
                        // Set again because writing the log above runs ExecuteNonQuery, which
                        // clears ExceptionMessage.
                        ExceptionMessage = ee.Message;
                    }
                }
                catch (Exception ee) { ExceptionMessage = ee.Message; Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true); if (!ConnectionFailure) { Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); ConnectionFailure = true; } }
            }
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), oComandText, Default.gAppCnstETLProdNam, 1000, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, 0, 0);
                }
            }
            // Returns the last value set: the converted scalar on success, otherwise 0.
            return result_;
        }

        /// <summary>
        /// Extension method that runs one scalar query and returns its value as text. On failure it
        /// returns an empty string. logable false suppresses the MD10602 and MD10603 logs, but not
        /// the MD10604 log that every failure writes first.
        /// </summary>
        public static string ExecuteScalar_String(this string SqlComandText, bool logable = true, SqlParameter[] paramCollection = null)
        {
            ExceptionMessage = string.Empty;
            // Blank text returns an empty string. Null text throws NullReferenceException here,
            // before any try.
            if (SqlComandText.ToString().Trim() == "")
            {
                return "";
            }
            string result_ = string.Empty;
            // This rewrite of the shared connection string applies to every later call as well.
            ConnectionStrings = InsertTrustedConnection(ConnectionStrings);
            if (!SqlComandText.Contains("DATEFORMAT"))
            {
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT + @"
                    " + SqlComandText;
            }
            string oComandText = SqlComandText;
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!oComandText.ToLower().Contains("[zlog_etl]") || oComandText.ToLower().Contains("catch"))
                {
                    if (paramCollection != null)
                    {
                        oComandText = MetadataSystemBase.DecodeSqlCommand(oComandText, paramCollection);
                    }
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + oComandText + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", Default.gAppCnstETLProdNam, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                }
            }
            for (int retry = 1; retry < 3; retry++)
            {
                try
                {
                    try
                    {
                        using (var SqlConnection = new SqlConnection(ConnectionStrings))
                        {
                            SqlConnection.Open();
                            ConnectionFailure = false;
                            using (var sqlCommand = new SqlCommand(SqlComandText, SqlConnection))
                            {
                                if (paramCollection != null)
                                {
                                    SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                    sqlCommand.Parameters.AddRange(parameters);
                                }
                                object result = sqlCommand.ExecuteScalar();
                                // A null result, meaning no rows, becomes an empty string. A
                                // DBNull value also gives an empty string, because DBNull.ToString
                                // returns String.Empty, so the caller cannot tell NULL from no
                                // row.
                                result_ = result == null ? "" : result.ToString();
                            }
                        }
                        break;
                    }
                    catch (InvalidOperationException invEx) { if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; } }
                    catch (Exception ee)
                    {
                        ExceptionMessage = ee.Message;
                        // Every exception other than InvalidOperationException is logged at level
                        // 50 before it is classified. The decoded command is appended, and for
                        // parameterised text it is still the undecoded form at this point unless
                        // debug mode decoded it.
                        Default.DSUtilLog("[DS ERROR: MD10604] ExecuteScalar_String - " + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 50, true);
                        if (paramCollection != null)
                        {
                            oComandText = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection);
                        }
                        // A message containing both obje and inst only clears the result. It skips
                        // the timeout retry and any further log, and the loop runs the second
                        // attempt.
                        if (ee.Message.ToLower().Contains("obje") && ee.Message.ToLower().Contains("inst"))
                        {
                            result_ = string.Empty;
                        }
                        else
                        {
                            ExceptionMessage = ee.Message;
                            result_ = string.Empty;
                            // Timeouts and deadlocks sleep (retry + 1) times the default and try
                            // again. On the second attempt, continue ends the loop with an empty
                            // result.
                            if (ee.Message.ToLower().Contains("timeout") || ee.Message.ToLower().Contains("deadlocked"))
                            {
                                try
                                {
                                    if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; }
                                    else throw ee;
                                }
                                catch
                                {
                                    if (logable)
                                    {
                                        Default.DSUtilLog("[DS ERROR: MD10602]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 60, true);
                                    }
                                }
                            }
                            else
                            {
                                if (logable)
                                {
                                    // This condition reduces to logging every failure except a
                                    // login-failed message while DSLog.bDebug_on is off. With
                                    // debug on, login failures are logged too.
                                    if ((ee.Message.ToLower().Contains("login") && ee.Message.ToLower().Contains("failed") && DSLog.bDebug_on) ||
                                        !(ee.Message.ToLower().Contains("login") && ee.Message.ToLower().Contains("failed")) || DSLog.bDebug_on)
                                    {
                                        Default.DSUtilLog("[DS ERROR: MD10603]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true);
                                    }
                                }

                            }
                        }
                        // Set again because writing the log above runs ExecuteNonQuery, which
                        // clears ExceptionMessage.
                        ExceptionMessage = ee.Message;
                    }
                }
                catch (Exception ee) { Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata + DSConstantArea.gAppCstLineSkip + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true); if (!ConnectionFailure) { Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 1, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true); ConnectionFailure = true; } }
            }
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    // The closing debug line carries "_" in place of the command text, unlike the
                    // other scalar methods.
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", Default.gAppCnstETLProdNam, 1000, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, 0, 0);
                }
            }
            // Returns the scalar text, or an empty string if both attempts failed.
            return result_;
        }

        
        /// <summary>
        /// Extension method that returns the raw scalar object. A null result becomes an empty
        /// string, and DBNull is passed through unchanged. If both attempts fail, the method
        /// returns null, because result_ is never set. There is no blank-text check, and null text
        /// throws at the DATEFORMAT test.
        /// </summary>
        public static object ExecuteScalar_Obj(this string SqlComandText, int iTimeout = 0, SqlParameter[] paramCollection = null)
        {
            ExceptionMessage = string.Empty;
            object result_ = null;
            ConnectionStrings = InsertTrustedConnection(ConnectionStrings);
            // Text that already contains DATEFORMAT keeps its own setting and gets no prefix.
            if (!SqlComandText.Contains("DATEFORMAT"))
            {
                SqlComandText = @"
                    " + DSConstantArea.SQLDATEFORMAT + @"
                    " + SqlComandText;
            }
            string oComandText = SqlComandText;
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!oComandText.ToLower().Contains("[zlog_etl]") || oComandText.ToLower().Contains("catch"))
                {
                    if (paramCollection != null) { oComandText = MetadataSystemBase.DecodeSqlCommand(oComandText, paramCollection); }

                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + oComandText + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", Default.gAppCnstETLProdNam, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, false, 0, 0);
                }
            }
            for (int retry = 1; retry < 3; retry++)
            {
                try
                {
                    using (var SqlConnection = new SqlConnection(ConnectionStrings))
                    {
                        SqlConnection.Open();
                        ConnectionFailure = false;
                        // The command always uses DSConstantArea.DefaultCommandTimeout, whatever
                        // value is passed as iTimeout.
                        using (var sqlCommand = new SqlCommand(SqlComandText, SqlConnection) { CommandTimeout = DSConstantArea.DefaultCommandTimeout })
                        {
                            if (paramCollection != null)
                            {
                                SqlParameter[] parameters = EvveRo.RENBELIX.SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                sqlCommand.Parameters.AddRange(parameters);
                            }

                            object result = sqlCommand.ExecuteScalar();
                            // Only a null result, meaning no rows, is replaced, so callers can
                            // tell an empty result ("") from a DBNull column value.
                            if (result == null) { result = ""; }
                            result_ = result;
                        }
                    }
                    // Success leaves the loop. An InvalidOperationException sleeps and retries,
                    // and any other exception is logged as DW104744 and retried at once.
                    break;
                }
                catch (InvalidOperationException invEx) { if (retry < 3) { System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep); continue; } }
                catch (Exception ee) { if (paramCollection != null) { oComandText = MetadataSystemBase.DecodeSqlCommand(SqlComandText, paramCollection); }; ExceptionMessage = ee.Message; Default.DSUtilLog("[DS ERROR: DW104744]" + ee.Message, Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip + oComandText, Default.gAppCnstETLProdNam, 40, true); ExceptionMessage = ee.Message; }
            }
            if (DSLog.gAppFlagDebugO_on)
            {
                if (!SqlComandText.ToLower().Contains("[zlog_etl]") || SqlComandText.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), oComandText, Default.gAppCnstETLProdNam, 1000, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on, false, 0, 0);
                }
            }
            // Returns null only when neither attempt produced a value.
            return result_;
        }

        /// <summary>
        /// Copies one entity and its related rows from the tables of the aa_metadata_dw3 database
        /// into the tables reached by ConnectionStrings, mapping old column names to new ones. The
        /// SQL goes through ExecuteNonQuery with default settings, and its boolean result is
        /// discarded. Because the script contains [Statement], the NULL rewriting in
        /// ExecuteNonQuery leaves it alone.
        /// </summary>
        public static void ConvertVersion(string EtryOld_PK)
        {
            int oldEntityKey;
            // Input that is not an integer returns without running anything. After parsing, only
            // the int form of the key is placed into the script text.
            if (!int.TryParse(EtryOld_PK, out oldEntityKey))
            {
                return;
            }
            // The script uses the old entity's Version to pick which Statement rows to copy. Data
            // source 1 goes to new key 1, and then each enabled old DataSource is inserted and its
            // statements are moved to the new key. When only one source is enabled, statements
            // with PK_DataSource above 1 are copied instead. Jobs, steps, scripts, entity users,
            // the data warehouse, attributes and users follow, some keeping their old keys through
            // IDENTITY_INSERT. SQL Server allows IDENTITY_INSERT on one table per session at a
            // time, so each table is switched off before the next is switched on. The ETL version
            // string is stored with every lowercase v removed.
            ExecuteNonQuery(@"
--                        SET IDENTITY_INSERT[dbo].[Agent] ON
--                        INSERT INTO [dbo].[Agent]([AgentDevice_Key],[Entity_Key],[EntityID],[Activation],[LastBoot] ,[DeviceName] ,[RemoteAccess],[Status] ,[Enabled]) 
--            				SELECT[PK_Agents] ,[PK_Entity] ,[EntityID] ,[Activation]  ,[LastBoot] ,[MachineName] ,[RemoteAccess] ,[Status] ,[Enabled] FROM [aa_metadata_dw3].[dbo].[Agents]
--                        SET IDENTITY_INSERT[dbo].[Agent] OFF

                       Declare @DS_EtryNEW_Key int = 0, @DS_EtryOld_PK int = " + oldEntityKey + @", @DS_DSNEW_PK int = 0, @DS_DSOld_Key int = 0, @DS_DSOld_Count int = 0, @DS_DSOld_Vesion datetime;
                        SELECT @DS_DSOld_Vesion = [Version] FROM [aa_metadata_dw3].[dbo].[Entity] where pk = @DS_EtryOld_PK;

                        INSERT INTO [Entity] ([User_Owner_Key],[Name_Entity],[EntityID],[URL],[SourceSystem],[EntityEmailUsername],[EmailNotificationSubject],[Enabled],[StatementDate],[DataWarehouse_Key],[Phone],[EmailNotification],[RefreshingCpuID],[chargespeed],[DebugLevel],[User_lock_Key],[EditingUser_Key],[User_Key],[0_EntityID],[MetadataETLVersion])
                               SELECT[PK_User_Owner],[Name_Entity] ,[EntityID],[URL],[SourceSystem] ,[EntityEmailUsername],[EmailNotificationSubject],[Enabled],[Version],[PK_DataWarehouse],[Phone],[EmailNotification],[RefreshingCpuID],[chargespeed],[DebugLevel],[PK_User_lock],[PK_EditingUser],[PK_User],[0_EntityID],  '" + Default.gAppCnstETLVersion.Replace("v","")+ @"' FROM [aa_metadata_dw3].[dbo].[Entity] where pk = @DS_EtryOld_PK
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
                       
                        --UPDATE [aa_metadata_dw3].[dbo].[Entity] SET [MetadataETLVersion] = 'Transferred' WHERE PK = @DS_EtryOld_PK");
        }

        public delegate void DoException(string message);

        /// <summary>
        /// Private and never changed in this class, so the first attempt of ExecuteScalar2 always
        /// takes the shared-connection path.
        /// </summary>
        private static bool FastConnection = true;

        /// <summary>
        /// Runs one scalar query and returns an int when ReturnType is 0, a string when it is 1,
        /// and the raw object otherwise. The first attempt uses the static Scalar_SqlConnection,
        /// and a second attempt, reached only after a timeout or deadlock, opens its own
        /// connection. Other failures end the loop after one attempt and return the default for the
        /// chosen type. CloseCommandScalar runs after each attempt.
        /// </summary>
        public static object ExecuteScalar2(int ReturnType, string SqlComandText, int iTimeout = 0, bool logable = true, bool bIsRetryCommand = true, SqlParameter[] paramCollection = null)
        {
            // Initialize variables and clear exception message
            ExceptionMessage = string.Empty;

            // Check for empty or null SQL command text
            if (SqlComandText.ToString().Trim() == "")
            {
                // Blank text returns a boxed int 0 whatever the ReturnType, so a caller asking for
                // a string gets an int here. Null text throws at the Trim call.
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
            // The string default is empty. If the query returns no rows, the (string) cast below
            // sets it to null.
            string result_str = "";
            // The object default is an empty string. A successful run replaces it with whatever
            // ExecuteScalar returned, including null.
            object result_obj = "";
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
                        // Creates a new static connection and placeholder command when there is
                        // none, or when the stored connection is not open, for example after a
                        // server drop. The stored connection is then used on the first attempt.
                        OpenConnectionScalar();
                    }

                    // Clear command parameters if any leftover
                    if (Scalar_SqlCommand.Parameters.Count > 0)
                    {
                        // Leftover parameters from an earlier call would clash with the new ones,
                        // so the stored command is cleared and disposed first.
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
                                // The per-call command is stored in the static field so the
                                // finally block's CloseCommandScalar can clear it. The using still
                                // disposes it when this block ends.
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
                                    // A direct cast, not a conversion: a non-string result such as
                                    // an int, or a DBNull, throws InvalidCastException. That
                                    // exception is logged as MD10601 and leaves result_str empty,
                                    // without a retry.
                                    case 1: result_str = (string)Scalar_SqlCommand.ExecuteScalar(); break;
                                    // Returns the raw value, so null stays null here, unlike
                                    // ExecuteScalar_Obj, which turns it into "".
                                    default: result_obj = Scalar_SqlCommand.ExecuteScalar(); break;
                                }
                            }
                        }
                        else
                        {
                            // Create new connection
                            using (var SqlConnection = new SqlConnection(ConnectionStrings))
                            {
                                // Only the second attempt takes this path, after a timeout or
                                // deadlock on the first. The new connection is disposed when the
                                // attempt ends, and the static connection is left untouched.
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
                            // Every failure resets the chosen result to its default, so a partial
                            // value from the failing attempt is never returned.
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
                            // A pool message is logged as MD10608, and the break below then ends
                            // the loop without a retry.
                            Default.DSUtilLog("[DS ERROR: MD10608 - " + ee.Message,
                                Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip +
                                oComandText, Default.gAppCnstETLProdNam, 40, true);
                        }
                        else if (ee.Message.ToLower().Contains("timeout") || ee.Message.ToLower().Contains("deadlocked"))
                        {
                            // Handle timeout and deadlock errors with retry logic
                            try
                            {
                                if (retry < 3)
                                {
                                    System.Threading.Thread.Sleep((retry + 1) * DSConstantArea.DefaultTimeThreadSleep);
                                    // This continue runs the finally block's cleanup and then the
                                    // second attempt. A timeout on the second attempt also
                                    // continues, which ends the loop, so the catch below that logs
                                    // MD10600 is not reached.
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
                    // Any outcome of the inner block other than a timeout ends the loop, so
                    // ordinary errors are tried only once.
                    break; // Exit retry loop
                }
                catch (InvalidOperationException invEx)
                {
                    // Reopen the shared connection
                    OpenConnectionScalar();
                    // An InvalidOperationException from opening or checking the static connection
                    // leads to one reopen, and the call then ends with the default result without
                    // running the query. If the reopen itself throws, the exception leaves the
                    // method after the finally block runs.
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

                    // The level-1 MD404 log is written only on the first failure after a
                    // successful Open.
                    if (!ConnectionFailure)
                    {
                        Default.DSUtilLog("[DS ERROR: MD404]" + Default.gAppCnstMessIPv4Metadata,
                            Default.GetExceptionInformation(ee) + DSConstantArea.gAppCstLineSkip +
                            oComandText, Default.gAppCnstETLProdNam, 1,
                            DSLog.gAppFlagDebugO_on, DSLog.bDebug_on,
                            DSConstantArea.ComandLineAtive, true);
                        ConnectionFailure = true;
                    }
                    // Failures at the connection level end the loop. The finally block still
                    // clears the stored command.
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
                // Each case returns the value boxed as object, so callers cast by the ReturnType
                // they passed, for example (int) for 0.
                case 0: return result_int; // Integer result
                case 1: return result_str; // String result
                default: return result_obj; // Object result
            }
        }

        /// <summary>
        /// Replaces the static connection and command. The earlier connection object is not closed
        /// here. Open throws if ConnectionStrings cannot be used, and ExecuteScalar2 handles that
        /// in its outer catches.
        /// </summary>
        private static void OpenConnectionScalar()
        {
            Scalar_SqlConnection = new SqlConnection(ConnectionStrings);
            Scalar_SqlConnection.Open();
            // The placeholder command has empty text and a timeout of 0. ExecuteScalar2 replaces
            // it before any query runs, and each real command sets
            // DSConstantArea.DefaultCommandTimeout.
            Scalar_SqlCommand = new SqlCommand("", Scalar_SqlConnection) { CommandTimeout = 0 };
        }

        /// <summary>
        /// Clears and disposes the stored command. Each step has its own empty catch, so a null or
        /// already disposed command cannot stop the next step or throw to the caller. This matters
        /// because the method runs from a finally block.
        /// </summary>
        private static void CloseCommandScalar()
        {
            // Parameters are cleared before disposal so that the next check in ExecuteScalar2 sees
            // a count of 0.
            try { if (Scalar_SqlCommand.Parameters.Count > 0) { Scalar_SqlCommand.Parameters.Clear(); } } catch { }
            try { Scalar_SqlCommand.Dispose(); } catch { }
            try { Scalar_SqlCommand.CommandText = ""; } catch { }
        }

    }
}
