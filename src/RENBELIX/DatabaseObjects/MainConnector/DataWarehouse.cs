/*
 * Runs SQL against the data warehouse in three ways: on the shared master connection in
 * DSDataWarehouse (Execute), on a new connection per call (ExecuteScalar, ExecuteScalar_Obj,
 * ExecuteNonQuery), or remotely. A remote call stores a work token, and ExecuteRequestCommand
 * later runs it with the local methods and writes the results into DealingProtocol and
 * DealingRequest. Every path splits commands on MarksEndBatchBlocks and usually puts SQLDATEFORMAT
 * in front of each piece. The methods share static state: ConnectionStrings, the ConnectionFailure
 * flag that makes later calls return at once, the WritingDevice pair that ThisDeviceWork fills
 * lazily, and ExceptionMessage, which each call resets and callers read right after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ds.tools.lib;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

namespace EvveRo.RENBELIX.DatabaseObjects.MainConnector
{
    /// <summary>
    /// Static, so every field below is process-wide and shared by all callers and threads. The
    /// extension methods let a SQL string or SqlCommand be run with call syntax such as
    /// sql.ExecuteNonQuery(...).
    /// </summary>
    public static class DataWarehouse
    {
        /// <summary>
        /// Last error text from a scalar, non-query or remote call. Each of those methods clears it
        /// on entry, so it only describes the most recent call. ExecuteRequestCommand treats a
        /// non-empty value after a call as that command's failure and appends it to the error row
        /// it writes.
        /// </summary>
        public static string ExceptionMessage { get; set; } = string.Empty;
        /// <summary>
        /// Informational messages raised on the connection, such as PRINT output, collected by
        /// ExecuteNonQuery. It is cleared together with ExceptionMessage at the start of every
        /// ExecuteNonQuery call.
        /// </summary>
        public static string InfoMessage { get; set; } = string.Empty;
        /// <summary>
        /// Connection string used by every local execution and by OpenMasterConnection. When it is
        /// empty, PreCommand copies DSDataWarehouse.ConnectionStrings into it. ExecuteNonQuery,
        /// ExecuteRemoteNonQuery and ExecuteRemote return false or an empty result if it is still
        /// empty.
        /// </summary>
        public static string ConnectionStrings { get; set; } = string.Empty;
        /// <summary>
        /// Gate for CheckSystamTables: the control tables are only built while this is true, and
        /// that method clears it on the way out, except after its first DDL batch fails.
        /// ExecuteNonQuery also raises it briefly while it rebuilds control tables after a failed
        /// [ZENTITY] statement.
        /// </summary>
        public static bool ControlTableCreate { get; set; } = true;
        /// <summary>
        /// Named constants for the positional bool arguments of ExecuteNonQuery and
        /// ExecuteRemoteNonQuery (logable, Retrytabled, Process_Wait, NewInstace), so call sites
        /// read LogOn or RetryCommand_On instead of a bare true or false. They are mutable public
        /// fields, so assigning one changes every call that passes it.
        /// </summary>
        public static bool LogOn = true;
        public static bool LogOff = false;
        public static bool RetryCommand_On = true;
        public static bool RetryCommand_Off = false;
        public static bool NewInstance_On = true;
        public static bool NewInstance_Off = false;
        public static bool ProcessWait_On = true;
        public static bool ProcessWait_Off = false;
        /// <summary>
        /// Timeout in seconds that the internal calls here pass to ExecuteNonQuery (control tables
        /// and request execution). OpenMasterConnection also uses it as the master command's
        /// timeout.
        /// </summary>
        public static int SQLCommandTimeoutSeconds { get; set; } = 120;
        public static int SQLCommandTimeoutShortSeconds { get; set; } = 30;
        /// <summary>
        /// Name and key of the device that should run commands; an empty name or -1 means
        /// unresolved, and ThisDeviceWork fills both. ExecuteNonQuery runs locally only when
        /// Default.IsDeviceHere accepts WritingDevicePK; otherwise it sends the command as a remote
        /// request.
        /// </summary>
        public static string WritingDeviceName { get; set; } = string.Empty;
        public static int WritingDevicePK { get; set; } = -1;
        /// <summary>
        /// Once true, DSCount, DSCountx, Execute, ExecuteScalar, ExecuteScalar_Obj and
        /// ExecuteNonQuery return at once with 0, false or null, without contacting the server.
        /// ExecuteNonQuery sets it after a failed command when ComandResult holds a DW404 error.
        /// CheckConnection assigns the result of its own test, but only when no master connection
        /// exists.
        /// </summary>
        public static bool ConnectionFailure { get; set; } = false;
        public static string Direct_Command { get; set; } = string.Empty;
        /// <summary>
        /// Shared user-facing text that ExecuteScalar, ExecuteNonQuery and CheckConnection put into
        /// their DW404 log entries.
        /// </summary>
        public static string Message_Unable_Connect = "Unable to connect to the Data Warehouse.Please check the Data Warehouse connection configuration, IP firewall, and anti-malware.";

        /// <summary>
        /// Set ThisExecutor - it is the equipment that will execute the command is this equipment Must be in the device list, 
        /// if not, use the default. 
        /// </summary>
        /// <param name="Agentkey">the device agent key</param>
        /// <param name="sDevice">the agent computer name</param>
        /// <returns>DeviceKey</returns>
        public static int SetDeviceWork(int Agentkey, string sDevice)
        {
            // Resolution order: a positive Agentkey, then DSUtil.MasterDevicePK, then a lookup by
            // sDevice, then MasterDevicePK or WritingDevicePK again. A key of 0 or below counts as
            // unresolved at every step. For example, Agentkey 0 with MasterDevicePK 3 gives 3,
            // subject to the responsiveness check at the end.
            int iResultDeviceKey = -1;
            if (Agentkey > 0)
            {
                iResultDeviceKey = Agentkey;
            }
            if (iResultDeviceKey <= 0)
            {
                iResultDeviceKey = ds.tools.lib.DSUtil.MasterDevicePK;
            }
            // A name lookup is tried only when sDevice is given. With no name the key stays where
            // it was and the next block handles it.
            if (iResultDeviceKey <= 0)
            {
                if (!string.IsNullOrEmpty(sDevice))
                {
                    iResultDeviceKey = ds.tools.lib.DSUtil.DSGetAgentKeybyName(sDevice);
                }
                else iResultDeviceKey = ds.tools.lib.DSUtil.MasterDevicePK;
            }
            // Last fallback: take MasterDevicePK. When that key is still negative, or isDSWSActive
            // reports its device as active, a positive WritingDevicePK is preferred instead.
            if (iResultDeviceKey <= 0)
            {
                iResultDeviceKey = ds.tools.lib.DSUtil.MasterDevicePK;
                if (iResultDeviceKey < 0 || DSUtil.isDSWSActive(iResultDeviceKey))
                {
                    if (WritingDevicePK > 0) iResultDeviceKey = WritingDevicePK;
                }
            }
            // Final responsiveness check: if the chosen device is not active and a different
            // positive WritingDevicePK exists, a warning is logged and WritingDevicePK is used.
            // For example, an inactive key 5 with WritingDevicePK 7 returns 7; with
            // WritingDevicePK -1 the inactive 5 is returned unchanged.
            if ((!DSUtil.isDSWSActive(iResultDeviceKey)) && iResultDeviceKey != WritingDevicePK && WritingDevicePK > 0)
            {
                Default.DSUtilLog($"[DS ERROR: SetDevice,{DSToolkitBase.LineNumber()} ] Warning, default device({iResultDeviceKey}:{sDevice}) not responding, please check network or device status...", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                if (string.IsNullOrEmpty(WritingDeviceName))
                {
                    iResultDeviceKey = WritingDevicePK;
                }
                else iResultDeviceKey = WritingDevicePK;

            }
            return iResultDeviceKey;
        }
        /// <summary>
        /// Fills WritingDevicePK and WritingDeviceName from the master agent. ExecuteNonQuery,
        /// StartProtocol and the remote methods call it whenever WritingDeviceName is empty. It
        /// falls back to SetDeviceWork and to the environment's own name when the master cannot be
        /// resolved.
        /// </summary>
        public static void ThisDeviceWork()
        {
            // Loads the agent device list only while it is still empty; later calls reuse the
            // loaded list.
            if (DSUtil.dicAgentDeviceList.Count == 0)
            {
                Default.GetAgentDevice();
            }
            // Selects the master agent. The flag passed is true only when the interface is active
            // and the entity runs locally.
            DSUtil.DSSetMasterAgentKeyAndName(DSConstantArea.IsActiveInterface && Default.vEntity_LocalExecution);
            WritingDevicePK = DSUtil.MasterDevicePK;
            WritingDeviceName = DSUtil.MasterDeviceName;

            // The master lookup failed (key -1 or no name), so a device is resolved through
            // SetDeviceWork, starting from the environment's full name.
            if (WritingDevicePK == -1 || string.IsNullOrEmpty(WritingDeviceName))
            {
                WritingDeviceName = "";
                string sDevice = DSConstantArea.EnvrmFullNam;
                int iCDeviceKey = SetDeviceWork(DSUtil.MasterDevicePK, sDevice);
                if (iCDeviceKey > 0)
                {
                    sDevice = DSUtil.DSWSFullName(iCDeviceKey);
                }
                // The resolved name is accepted only when it differs from DSUtil.CommandLine and
                // ExistsAnyDSWS finds it. Otherwise this environment itself becomes the writing
                // device and a warning is logged.
                if (sDevice != DSUtil.CommandLine && DSUtil.ExistsAnyDSWS(sDevice))
                {
                    WritingDeviceName = sDevice;
                    WritingDevicePK = DSUtil.DSGetAgentKeybyName(WritingDeviceName);
                }
                else
                {
                    WritingDeviceName = DSConstantArea.EnvrmFullNam;
                    WritingDevicePK = DSUtil.DSGetAgentKeybyName(WritingDeviceName);
                    Default.DSUtilLog($"[DS ERROR: SetDevice,{DSToolkitBase.LineNumber()} ] Warning, default device({iCDeviceKey}:{sDevice}) not responding, please check network or device status...", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                }

                // A second lookup by name runs when the key is still below 1, for example when the
                // first lookup returned 0.
                if (WritingDevicePK < 1)
                {
                    WritingDevicePK = DSUtil.DSGetAgentKeybyName(WritingDeviceName);
                }
            }
        }
        /// <summary>
        /// Returns a table's row count, or 0 when the table is missing, ConnectionFailure is set or
        /// the query fails. It first reads the row total from sys.partitions metadata, taking the
        /// heap or clustered index rows (index_id 0 or 1). When that gives 0 and bRecount is true
        /// it runs an exact COUNT(*) scan, so an empty table always costs a second query.
        /// </summary>
        public static int DSCount(string Counttablename, string CountSchemaname, bool bRecount = true)
        {

            if (DataWarehouse.ConnectionFailure) return 0;

            // Names are stripped of brackets and passed through DSQuotMarks before being placed
            // inside N'...' literals and re-bracketed object names.
            Counttablename = DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(Counttablename, false));
            CountSchemaname = DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(CountSchemaname, false));
            // OBJECT_ID with type N'U' limits the count to user tables. A missing table returns no
            // row, and ExecuteScalar turns that null into 0. A failure also yields 0, because
            // ExecuteScalar returns 0 silently for any text containing sys.partitions or count(*).
            int iReturn = DataWarehouse.ExecuteScalar($@" 
                           IF OBJECT_ID(N'{DSToolkitBase.DSBracket(CountSchemaname)}.{DSToolkitBase.DSBracket(Counttablename)}', N'U') IS NOT NULL
                            BEGIN
                                SELECT SUM(p.rows) 
                                FROM sys.partitions AS p WITH (NOLOCK)
                                INNER JOIN sys.tables AS t WITH (NOLOCK) ON p.[object_id] = t.[object_id]
                                INNER JOIN sys.schemas AS s WITH (NOLOCK) ON s.[schema_id] = t.[schema_id]
                                WHERE t.name = N'{Counttablename}' 
                                  AND s.name = N'{CountSchemaname}' 
                                  AND p.index_id IN (0, 1);
                            END;", 1500);

            // Zero is ambiguous here (empty, missing or failed), so with bRecount the exact count
            // is taken. DefaultCommandTimeoutMinutes is passed as ExecuteScalar's timeout
            // argument.
            if (bRecount && iReturn == 0)
            {
                iReturn = ExecuteScalar(@"
                        IF OBJECT_ID(N'" + $"{DSToolkitBase.DSBracket(CountSchemaname)}.{DSToolkitBase.DSBracket(Counttablename)}" + @"', N'U') IS NOT NULL 
                            Select count(*)  From [" + CountSchemaname + "].[" + Counttablename + "] WITH (NOLOCK) ;", DSConstantArea.DefaultCommandTimeoutMinutes);
            }

            return iReturn;
        }

        /// <summary>
        /// Variant of DSCount whose existence test matches any sys.objects entry by name and
        /// schema, not only user tables. With bRecount it tries COUNT(*) twice more while the
        /// result is 0: once behind the same name test, and once behind an OBJECT_ID test
        /// restricted to type U.
        /// </summary>
        public static int DSCountx(string Counttablename, string CountSchemaname, bool bRecount = true)
        {
            if (DataWarehouse.ConnectionFailure) return 0;

            Counttablename = DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(Counttablename, false));
            CountSchemaname = DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(CountSchemaname, false));
            int iReturn = DataWarehouse.ExecuteScalar($@" 
                           IF EXISTS (
                                SELECT 1 
                                FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'{Counttablename}' 
                                  AND schema_Name(schema_id) = N'{CountSchemaname}'
                            )
                            BEGIN
                                SELECT SUM(p.rows) 
                                FROM sys.partitions AS p WITH (NOLOCK)
                                INNER JOIN sys.tables AS t WITH (NOLOCK) ON p.[object_id] = t.[object_id]
                                INNER JOIN sys.schemas AS s WITH (NOLOCK) ON s.[schema_id] = t.[schema_id]
                                WHERE t.name = N'{Counttablename}' 
                                  AND s.name = N'{CountSchemaname}' 
                                  AND p.index_id IN (0, 1);
                            END;", 1500);

            if (bRecount)
            {
                if (iReturn == 0)
                {
                    iReturn = ExecuteScalar(@"IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'" + Counttablename + "' and schema_Name(schema_id) = N'" + CountSchemaname + "') Select count(*)  From [" + CountSchemaname + "].[" + Counttablename + "] WITH (NOLOCK) ;", DSConstantArea.DefaultCommandTimeoutMinutes);
                }
                // Second fallback, reached only when the previous count also gave 0. It tests the
                // bracketed object id together with the user-table type.
                if (iReturn == 0)
                {
                    iReturn = ExecuteScalar(@"IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[" + CountSchemaname + "].[" + Counttablename + "]') AND type in (N'U')) Select count(*)  From [" + CountSchemaname + "].[" + Counttablename + "] WITH (NOLOCK) ;", DSConstantArea.DefaultCommandTimeoutMinutes);
                }
            }
            return iReturn;
        }

        /// <summary>
        /// Returns the connection string with any password replaced by five asterisks, for use in
        /// logs. A null input is treated as empty. A string the builder cannot parse yields an
        /// empty string, so the raw text never reaches the log.
        /// </summary>
        internal static string HideConnectionSecrets(string connectionString)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString ?? string.Empty);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }
                return builder.ConnectionString;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Anexa uma nova conexão ao SqlCommand para execução
        /// </summary>
        /// <param name="MDS_SqlCommand"></param>
        public static bool Execute(this Microsoft.Data.SqlClient.SqlCommand MDS_SqlCommand, int linereference, int iTimeout = 0, SqlParameter[] sqlParameters = null)
        {
            // Runs a command on the shared DSDataWarehouse.Master_SqlConnection, reopening it as
            // needed, and returns true on success. Execute_Return_Error is cleared first, so after
            // the call it holds only this run's error text for the caller.
            RefreshControl.Execute_Return_Error = string.Empty;

            // An empty command counts as success. ConnectionFailure makes the call fail without
            // contacting the server.
            if (MDS_SqlCommand.CommandText == "") return true;

            if (ConnectionFailure)
            {
                return false;
            }


            // The <@RunIDInstance@> placeholder becomes RunIDInstance_Old wrapped in single
            // quotes, so the command compares against that run id as a string literal.
            if (MDS_SqlCommand.CommandText.Contains("<@RunIDInstance@>"))
            {
                MDS_SqlCommand.CommandText = MDS_SqlCommand.CommandText.Replace("<@RunIDInstance@>", $"'{DSInstanceControl.RunIDInstance_Old}'");
            }


            // CommandTimeoutOld is restored after each successful execution, so the command keeps
            // its original timeout. ComandDebug keeps the decoded text for the error logs.
            bool ReturnValue = false;
            int CommandTimeoutOld = MDS_SqlCommand.CommandTimeout;
            string ComandDebug = MDS_SqlCommand.CommandText;

            // In debug mode, commands that mention [zlog_etl] are not echoed unless they also
            // contain catch. All other commands are logged with their parameters decoded by
            // MetadataSystemBase.DecodeSqlCommand.
            if ((DSLog.gAppFlagDebugO_on) || DSLog.bDebug_Load)
            {
                if (!ComandDebug.ToLower().Contains("[zlog_etl]") || ComandDebug.ToLower().Contains("catch"))
                {
                    ComandDebug = MetadataSystemBase.DecodeSqlCommand(ComandDebug, sqlParameters);
                    string infoReference = "";
                    try
                    {
                        infoReference = string.Format($"     {RefreshControl.ObjectId}, {RefreshControl.ObjectType} {DSDataWarehouse.TableName_Out} ({RefreshControl.ObjectStats_Key})");
                    }
                    catch
                    {
                    }
                    Default.DSUtilLog($"   Debug Mode  ----> {infoReference}", ComandDebug, DSConstantArea.ETLExecutableName, 90, true, DSLog.gAppFlagDebugO_on);
                }
            }

            //Break a command line into several using the Monitor Splitting Batch Marks - EndBatchBlocks
            foreach (string strMDS_SqlCommand in DSToolkitBase.DSSplitKeyword(MDS_SqlCommand.CommandText, DSConstantArea.MarksEndBatchBlocks))
            {
                // Each batch piece runs separately. When a piece lacks SQLDATEFORMAT, the prefix
                // and a line skip are placed before the piece as received. Otherwise doubled
                // semicolons are collapsed and the piece is used as is.
                string sCommand = strMDS_SqlCommand.Replace(";;", ";");
                if (!strMDS_SqlCommand.Contains(DSConstantArea.SQLDATEFORMAT))
                    sCommand = DSConstantArea.SQLDATEFORMAT + DSConstantArea.gAppCstLineSkip + strMDS_SqlCommand;

                MDS_SqlCommand.CommandText = sCommand;
                // Each piece gets up to three attempts, with DefaultTimeThreadSleep waited before
                // every retry. ReturnValue and Execute_Return_Error are reset on each attempt, so
                // after the loop they reflect the last attempt of the last piece.
                for (int RetrytabifOne = 1; RetrytabifOne <= 3; RetrytabifOne++)
                {
                    if (RetrytabifOne > 1)
                    {
                        System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                    }

                    ReturnValue = false;
                    RefreshControl.Execute_Return_Error = string.Empty;

                    // A missing or closed master connection is reopened; if OpenMasterConnection
                    // cannot open it, the attempt is skipped. A disposed SqlConnection also
                    // reports Closed, so a connection disposed by an earlier failure is caught by
                    // this test.
                    if (DSDataWarehouse.Master_SqlConnection == null || DSDataWarehouse.Master_SqlConnection.State == ConnectionState.Closed)
                    {
                        OpenMasterConnection();
                        if (DSDataWarehouse.Master_SqlConnection == null || DSDataWarehouse.Master_SqlConnection.State == ConnectionState.Closed)
                        { continue; }

                        // The command object is bound to the old connection, so it is disposed and
                        // replaced by a new SqlCommand on the reopened connection. The parameter
                        // holds a copy of the reference: the caller's command object is the one
                        // disposed, and the replacement lives only inside this method.
                        if (MDS_SqlCommand != null)
                        {
                            try
                            {
                                MDS_SqlCommand.Dispose();
                                MDS_SqlCommand = null;
                            }
                            catch
                            { }
                        }
                        MDS_SqlCommand = new SqlCommand(sCommand, DSDataWarehouse.Master_SqlConnection) { CommandTimeout = 0 };
                    }

                    try
                    {
                        try
                        {
                            // Together with the sleep at the top of the loop, a retry waits twice
                            // DefaultTimeThreadSleep.
                            if (RetrytabifOne > 1)
                            {
                                System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                            }

                            // iTimeout defaults to 0, which SqlClient treats as no time limit.
                            MDS_SqlCommand.CommandTimeout = iTimeout;

                            // The parameters are cleared before the converted set is added, so a
                            // retry on the same command does not add them twice.
                            if (sqlParameters != null)
                            {
                                SqlParameter[] parameters = SqlParameterHelper.ConvertToSqlParameterArray(sqlParameters);
                                MDS_SqlCommand.Parameters.Clear();
                                MDS_SqlCommand.Parameters.AddRange(parameters);
                            }
                            MDS_SqlCommand.ExecuteNonQuery();

                            // On success the timeout is restored and the text is cleared. The
                            // cleared text also lets the closing log check after the loop pass.
                            MDS_SqlCommand.CommandTimeout = CommandTimeoutOld;
                            MDS_SqlCommand.CommandText = "";
                            ReturnValue = true;

                        }
                        catch (SqlException exp) when (RetrytabifOne < 3 && exp.Number == 51300)
                        {
                            // Error numbers above 50000 are user-defined messages raised by
                            // RAISERROR or THROW. On the first two attempts, 51300 is logged as an
                            // index or key construction failure and the call returns true,
                            // skipping any remaining pieces. On the third attempt it goes to the
                            // general SqlException handler instead.
                            Default.DSUtilLog($"[DS ERROR: DataWarehouse.Execute 51300,{linereference}] Failure in index or key construction.", exp.Message + @"
                                    " + sCommand, DSConstantArea.ETLExecutableName, 40, true);
                            return true;
                        }
                        catch (SqlException exp) when (RetrytabifOne < 3 && exp.Number > 51000 && exp.Number < 51999)
                        {
                            // Other user-defined numbers from 51001 to 51998 end the call with
                            // false on the first two attempts. The message is exposed through
                            // MergeMessageResult and Execute_Return_Error.
                            RefreshControl.MergeMessageResult(exp.Message, true);
                            RefreshControl.Execute_Return_Error = exp.Message;
                            return false;
                        }
                        catch (SqlException exp)
                        {
                            // General SQL errors: the executed piece and the decoded debug text
                            // are combined for logging. From the second attempt on, the error also
                            // goes to the line tracker, and messages mentioning column are merged
                            // into the result message.
                            ReturnValue = false;
                            string ComandInfo = @"--+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++ 
                                  " + sCommand + @" 
                                   --+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++                                           
                                  " + ComandDebug;
                            if (RetrytabifOne > 1)
                            {
                                DSSocket.LineTracker($" DataWarehouse.ExecuteNonQuery :{exp.Number}, {exp.Message}) ");

                                Default.DSUtilLog($"[DS ERROR: DataWarehouse.Execute 9299,{linereference}] {exp.Message}", ComandInfo, DSConstantArea.ETLExecutableName, 50, true);
                                if (exp.Message.ToLower().Contains("column"))
                                {
                                    Default.DSUtilLog($"[DS ERROR: 9299,{linereference}] {exp.Message}", ComandInfo, DSConstantArea.ETLExecutableName, 1, true);
                                    RefreshControl.MergeMessageResult($"[DS ERROR: 9299,{linereference}] {exp.Message}", true);
                                }

                            }


                            // Number -2 is SqlClient's timeout: it leaves ReturnValue false and
                            // ends the retry loop without another attempt. 102 (syntax error) is
                            // logged only in mapping debug and counted as success. 1105 and 9002
                            // return false at once. 51733 returns false with its message. Any
                            // other number is rethrown to the outer handler below.
                            switch (exp.Number)
                            {
                                case -2:
                                    break;
                                case 102:
                                    Default.DSUtilLog($"[DS ERROR: DW SQL 9298,{linereference}] Incorrect syntax near : {exp.Message}", ComandInfo, DSConstantArea.ETLExecutableName, 80, true, DSLog.bDebug_Mapping);
                                    ReturnValue = true;
                                    break;
                                case 1105:
                                    RefreshControl.MergeMessageResult($"[DS ERROR: DW SQL 1105,{linereference}] Database has reached the allowed size limit. {exp.Message}", true);
                                    return false;
                                case 9002:
                                    RefreshControl.MergeMessageResult($"[DS ERROR: DW SQL 9002,{linereference}] Database log file is full. {exp.Message}", true);
                                    return false;
                                case 51733:
                                    RefreshControl.MergeMessageResult(exp.Message, true);
                                    RefreshControl.Execute_Return_Error = exp.Message;
                                    return false;
                                default:
                                    throw;
                            }
                        }
                        catch (System.InvalidOperationException exp)
                        {
                            // SqlClient raises InvalidOperationException for a connection that is
                            // not open or cannot be used. The error is logged with the password
                            // masked, the master connection is reopened, the command is rebuilt on
                            // it, and the attempt is retried.
                            Default.DSUtilLog($"[Warning : InvalidOperationException,{linereference}] Reset DW Master Connection,{exp.Message} : {HideConnectionSecrets(ConnectionStrings)}, {MDS_SqlCommand.CommandText}", "_", DSConstantArea.ETLExecutableName, 50, DSLog.gAppFlagDebugO_on);
                            OpenMasterConnection();

                            if (MDS_SqlCommand != null)
                            {
                                try
                                {
                                    MDS_SqlCommand.Dispose();
                                    MDS_SqlCommand = null;
                                }
                                catch
                                { }
                            }
                            MDS_SqlCommand = new SqlCommand(sCommand, DSDataWarehouse.Master_SqlConnection) { CommandTimeout = 0 };

                            ReturnValue = false;
                            continue;
                        }
                        catch
                        {
                            // Any other exception disposes the master connection, so the next
                            // attempt reopens it through the null-or-Closed test. After the third
                            // attempt the exception is passed on to the outer handler.
                            try
                            {
                                DSDataWarehouse.Master_SqlConnection.Dispose();
                            }
                            catch
                            { }
                            if (RetrytabifOne < 3)
                            {
                                continue;
                            }
                            throw;
                        }


                        // Reached after success, or after a SQL error that was handled with break.
                        // The caller's timeout is restored before the loop exits below.
                        MDS_SqlCommand.CommandTimeout = CommandTimeoutOld;
                    }
                    catch (Exception exp)
                    {
                        // Outer handler: classifies the message text to build a diagnostic in
                        // Execute_Return_Error. Messages that already contain DS ERROR are not
                        // classified; for them the loop ends with ReturnValue false.
                        ReturnValue = false;
                        if (!exp.Message.Contains("DS ERROR"))
                        {
                            // Messages mentioning database, user, pass or logon are treated as a
                            // connection failure. They are logged twice, merged into the result
                            // message, and the call returns false at once.
                            if (exp.Message.ToLower().Contains("database") || exp.Message.ToLower().Contains("user") || exp.Message.ToLower().Contains("pass") || exp.Message.ToLower().Contains("logon"))
                            {
                                string ComandToLog = "||[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " +
                                    "Connection to the data warehouse failed.\r\n" +
                                    "The specified Database name or schema name either does not exist or you do not have permission to use it.";
                                Default.DSUtilLog(ComandToLog, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 1, true);
                                Default.DSUtilLog("||[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "]" + exp, MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                RefreshControl.MergeMessageResult(ComandToLog, true, exp.Message);
                                return false;
                            }
                            else if (Default.DSinfo_TableName != "" && Default.DS_ChangLstColumn.Replace(";", "").Trim() != "")
                            {
                                if (exp.Message.ToUpper().Contains("TRUNC") || exp.Message.ToUpper().Contains("CONVER"))
                                {
                                    RefreshControl.Execute_Return_Error += $"||\r\n[DS ERROR : 10423,{linereference}] ({Default.DSinfo_TableName}) {exp.Message}; " +
                                        $"\r\nCheck the definitions of the following column(s): {Default.DS_ChangLstColumn.Substring(1, Default.DS_ChangLstColumn.Length - 2)}, " +
                                        "\r\nthere may be a handling error as the format or size of any of these fields needs fine tuning.\r\n";
                                    Default.DSUtilLog("[DS ERROR: DW9860," + linereference + "] " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + RefreshControl.Execute_Return_Error, MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                    break;
                                }
                            }
                            // Column errors, and object errors that name DSinfo_TableName, add a
                            // 10363 hint about column definitions. The retry loop then ends,
                            // because this branch does not continue.
                            if (exp.Message.Contains("column") || (exp.Message.Contains("object") && exp.Message.Contains(Default.DSinfo_TableName)))
                            {
                                if (exp.Message.Contains("column"))
                                {
                                    RefreshControl.Execute_Return_Error += $"||[DS ERROR : 10363,{linereference}]({Default.DSinfo_TableName})Check the definitions of the following column(s): {DSConstantArea.gAppCstLineSkip}{exp.Message}{DSConstantArea.gAppCstLineSkip}";
                                }
                                else
                                {
                                    RefreshControl.Execute_Return_Error += $"||[DS ERROR : 10363,{linereference}]({Default.DSinfo_TableName})Check column definitions, could not build the {Default.DSinfo_TableName} data warehouse table, some adjustment is needed:{DSConstantArea.gAppCstLineSkip}{exp.Message}{DSConstantArea.gAppCstLineSkip}";
                                }
                                Default.DSUtilLog($"[DS ERROR: DW9860,{linereference}] {Default.DSinfo_TableName}{DSConstantArea.gAppCstLineSkip}{exp.Message}", MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                            }
                            else if (exp.Message.ToLower().Contains("timeout") || exp.Message.ToLower().Contains("deadlocked") || MDS_SqlCommand.CommandText.Contains(DSConstantArea.gAppCstSlashAsterisk) || MDS_SqlCommand.CommandText.Contains(DSConstantArea.gAppCstAsteriskSlash) || (exp.Message.Contains(DSDataWarehouse.TableName_Out) && exp.Message.Contains("Invalid object name")) || MDS_SqlCommand.CommandText.Contains("IF NOT EXISTS"))
                            {
                                if (MDS_SqlCommand.CommandText.Contains(DSConstantArea.gAppCstSlashAsterisk) || MDS_SqlCommand.CommandText.Contains(DSConstantArea.gAppCstAsteriskSlash))
                                {
                                    MDS_SqlCommand.CommandText = MDS_SqlCommand.CommandText.Replace(DSConstantArea.gAppCstAsteriskSlash, DSConstantArea.gAppCstAsteriskSlashSQL).Replace(DSConstantArea.gAppCstSlashAsterisk, DSConstantArea.gAppCstSlashAsteriskSQL);
                                }
                                if (MDS_SqlCommand.CommandText.Contains("IF NOT EXISTS") && !MDS_SqlCommand.CommandText.Contains("--IF NOT EXISTS"))
                                {
                                    MDS_SqlCommand.CommandText = MDS_SqlCommand.CommandText.Replace("IF NOT EXISTS", "--IF NOT EXISTS");
                                }
                                else if (exp.Message.ToLower().Contains("Invalid column name"))
                                {
                                    Default.DSUtilLog($"[DS ERROR: DW10466,{linereference}]{exp.Message}", Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                    RefreshControl.Execute_Return_Error += $"||[DS ERROR : 10465,{linereference}] ({Default.DSinfo_TableName}) Either fix the invalid column(s), or Refresh All the data.{DSConstantArea.gAppCstLineSkip}See these item(s):{DSConstantArea.gAppCstLineSkip}{exp.Message}";
                                }

                                if (RetrytabifOne < 5)
                                {
                                    continue;
                                }
                                else
                                {
                                    if (MDS_SqlCommand.CommandText.Contains("IF NOT EXISTS") && !exp.Message.ToLower().Contains("timestamp"))
                                    {
                                        if (RefreshControl.Work_JobType == (int)DSConstantArea.WorkJobType.Mapping)
                                        {
                                            RefreshControl.Execute_Return_Error += "||[DS ERROR : 10412," + linereference + "] (" + Default.DSinfo_TableName + ")Check the syntax of the SQL Statement, there may be an error or the datasource does not support the command or function." + DSConstantArea.gAppCstLineSkip;
                                        }
                                        else if (!exp.Message.ToUpper().Contains("TRUNC") && !exp.Message.ToUpper().Contains("CONVER"))
                                        {
                                            RefreshControl.Execute_Return_Error += "||[DS ERROR : 10414," + linereference + "] (" + Default.DSinfo_TableName + ")Either fix the invalid column(s), or Refresh All the data." + DSConstantArea.gAppCstLineSkip;
                                        }
                                    }
                                    else if (exp.Message.ToLower().Contains("timestamp"))
                                    {
                                        RefreshControl.Execute_Return_Error += $"||[DS ERROR : 10050,{linereference}] ({Default.DSinfo_TableName}) MS SQL cannot insert records because of a field with a timestamp format. Remove that field or transform it to another format. {DSConstantArea.gAppCstLineSkip}";
                                    }
                                    else
                                    {
                                        RefreshControl.Execute_Return_Error += $"||[DS ERROR : 10053,{linereference}] ({DSInstanceControl.RunIDInstance_Old}) Two or more ETL+ tried to refresh the {Default.DSinfo_TableName} data warehouse table at the same time. This can cause data consistency issues. Please run a full refresh for this table again. {DSConstantArea.gAppCstLineSkip}";
                                    }

                                    Default.DSUtilLog($"[DS ERROR: DW10424,{linereference}] {exp.Message}", Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                }
                            }
                            else
                            {
                                // Any other error is retried until the third attempt. Then a
                                // 10428, 10136 or 10141 message is appended, depending on whether
                                // the error mentions a column or a table name is known, and logged
                                // with the command text.
                                if (RetrytabifOne < 3)
                                {
                                    continue;
                                }

                                if (exp.Message.Contains("column"))
                                {
                                    RefreshControl.Execute_Return_Error += "||[DS ERROR : 10428," + linereference + "] " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip;
                                    Default.DSUtilLog("[DS ERROR: DW9860," + linereference + "] " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + exp.Message, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                }
                                else if (Default.DSinfo_TableName != "")
                                {
                                    RefreshControl.Execute_Return_Error += "[DS ERROR : 10136," + linereference + "] " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip;
                                    Default.DSUtilLog("[DS ERROR: DW9860," + linereference + "] " + Default.DSinfo_TableName + DSConstantArea.gAppCstLineSkip + exp.Message, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                }
                                else
                                {
                                    RefreshControl.Execute_Return_Error += "[DS ERROR : 10141," + linereference + "] " + exp.Message;
                                    Default.DSUtilLog("[DS ERROR: DW9860," + linereference + "] " + exp.Message, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + MDS_SqlCommand.CommandText, DSConstantArea.ETLExecutableName, 40, true);
                                }
                            }
                        }
                    }
                    // Leaves the retry loop after success or a handled failure; only the continue
                    // statements above lead to another attempt.
                    break;
                }
            }

            // Writes the closing separator to the debug log, using the same [zlog_etl]/catch
            // filter as at entry. After a success the CommandText is empty, so the separator is
            // always written then.
            if (!MDS_SqlCommand.CommandText.ToLower().Contains("[zlog_etl]") || MDS_SqlCommand.CommandText.ToLower().Contains("catch"))
            {
                Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
            }
            // Returns the outcome of the last attempt of the last piece. A failure in an earlier
            // piece that did not return early is not carried forward.
            return ReturnValue;

        }

        /// <summary>
        /// Anexa uma nova conexão ao Sqlcommand para execução
        /// </summary>
        /// <param name="sMDS_SqlCommand"></param>
        public static int ExecuteScalar(this string sMDS_SqlCommand, int iTimeout = 0)
        {

            // Runs the text on a new connection and returns the first column of the first row as
            // an int. No row, or a null object, gives 0 through Convert.ToInt32. A DBNull or
            // non-numeric value throws and is handled as a failure, which also returns 0. Callers
            // can tell 0 from a failure only through ExceptionMessage, which is cleared here.
            ExceptionMessage = string.Empty;

            int retorno = 0;
            try
            {

                // A null command string throws at ToString, and the outer catch returns 0 without
                // setting ExceptionMessage.
                if (ConnectionFailure || sMDS_SqlCommand.ToString().Trim() == "") return 0;

                if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    if (DSLog.gAppFlagDebugO_on)
                    {
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                    }
                }

                // A new connection is used for every call and disposed by using, independent of
                // the master connection used by Execute.
                using (SqlConnection sConnection = new SqlConnection(ConnectionStrings))
                {
                    try
                    {
                        sConnection.Open();
                        // iTimeout 0 means no limit.
                        SqlCommand sqlComm = new SqlCommand(sMDS_SqlCommand, sConnection) { CommandTimeout = iTimeout };
                        retorno = Convert.ToInt32(sqlComm.ExecuteScalar());
                        ExceptionMessage = string.Empty;
                    }
                    catch (Exception exp)
                    {
                        ExceptionMessage = exp.Message;
                        // Row-count queries (count(*) or sys.partitions, as built by DSCount) fail
                        // silently: they return 0 and only set ExceptionMessage, so a missing or
                        // locked table reads as empty.
                        if (sMDS_SqlCommand.ToLower().Contains("count(*)") || sMDS_SqlCommand.ToLower().Contains("sys.partitions"))
                            return 0;

                        // Timeouts and deadlocks are logged as two runs colliding on the same
                        // schedule. Other errors get the unable-to-connect text together with the
                        // masked DSDataWarehouse connection string. Both cases then also write a
                        // DW10473 entry.
                        if (!exp.Message.ToLower().Contains("timeout") && !exp.Message.ToLower().Contains("deadlocked"))
                            Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "]" + Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings) + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand, DSConstantArea.ETLExecutableName, 60, true);
                        else
                            Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] ETL + cloud log conflict. Two or more ETL+are running the same Refresh Schedule at the same time.The data refresh might be ok.", "_", DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);

                        Default.DSUtilLog("[DS ERROR: DW10473]" + exp.Message + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings) + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand, DSConstantArea.ETLExecutableName, 40, true);
                        retorno = 0;
                    }
                }
                if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                }
            }
            catch
            {
            }

            // 0 is also returned for a blank command, for ConnectionFailure, and for any exception
            // thrown outside the inner handler.
            return retorno;
        }

        /// <summary>
        /// Anexa uma nova conexão ao Sqlcommand para execução
        /// </summary>
        /// <param name="sMDS_SqlCommand"></param>
        public static object ExecuteScalar_Obj(this string sMDS_SqlCommand, int iTimeout = 0)
        {
            // Object-returning variant of ExecuteScalar. The result starts as an empty string. A
            // blank command or ConnectionFailure returns null. A failure, including a null command
            // string, returns that empty string, with ExceptionMessage set on query failures.
            // Success returns what SqlCommand.ExecuteScalar gives, which is null when no row comes
            // back.
            ExceptionMessage = string.Empty;
            object retorno = "";
            try
            {

                if (ConnectionFailure || sMDS_SqlCommand.ToString().Trim() == "") return null;
                SqlConnection sConnection = null;
                if (DSLog.gAppFlagDebugO_on)
                {
                    if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                    {
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                    }
                }
                try
                {
                    // using disposes the connection; the finally below also closes it if it is
                    // still open afterwards.
                    using (sConnection = new SqlConnection(ConnectionStrings))
                    {
                        sConnection.Open();
                        SqlCommand sqlComm = new SqlCommand(sMDS_SqlCommand, sConnection) { CommandTimeout = iTimeout };
                        retorno = sqlComm.ExecuteScalar();
                    }
                }
                catch (Exception exp)
                {
                    // Unlike ExecuteScalar, every failure is logged here, including count queries.
                    ExceptionMessage = exp.Message;
                    Default.DSUtilLog("[DS ERROR: DW104744]" + exp.Message + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand, Default.GetExceptionInformation(exp), DSConstantArea.ETLExecutableName, 40, true);
                }
                finally
                {
                    if (sConnection != null && sConnection.State == ConnectionState.Open)
                    {
                        sConnection.Close();
                    }
                }
                if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                }
            }
            catch
            {
            }

            return retorno;
        }


        /// <summary>
        /// Runs a non-query locally, in a separate transaction for each batch piece, or hands it to
        /// another device as a remote request. Returns true when the local run succeeded; every
        /// exception is swallowed and shows as false plus ExceptionMessage. logable controls error
        /// logging, Retrytabled allows one retry per piece, Process_Wait is passed to the remote
        /// path, paramCollection is added to each piece, and bPreCommand applies PreCommand.
        /// </summary>
        public static bool ExecuteNonQuery(this string sNonMDS_SqlCommand, int iTimeout = 0, bool logable = true, bool Retrytabled = true, bool Process_Wait = true, SqlParameter[] paramCollection = null, bool bPreCommand = true)
        {
            string strRetorno = "";
            bool bRetorno = false;
            // Both message fields are cleared, so after the call they describe only this command.
            InfoMessage = ExceptionMessage = string.Empty;

            DateTime DurationUpdateDatetime0 = DateTime.Now;
            // Restore previous device(Agent) if lost in the environment
            if (string.IsNullOrEmpty(WritingDeviceName))
            {
                ThisDeviceWork();
            }
            // The writing device is forced to this environment when this environment is the
            // master, when no writing device was resolved, or when a job or job step is active and
            // the writing device is another machine. In those cases WritingDevicePK becomes
            // EnvrmDeviceKey before the local-or-remote decision below.
            if (DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK || WritingDevicePK == -1 ||
                    (WritingDevicePK != DSConstantArea.EnvrmDeviceKey &&
                        (!string.IsNullOrEmpty(RefreshControl.Job_Key_Active) || !string.IsNullOrEmpty(RefreshControl.Job_ID_Step))
                    )
               )
            {
                WritingDevicePK = DSConstantArea.EnvrmDeviceKey;
                WritingDeviceName = DSConstantArea.EnvrmFullNam;
            }


            // Collects server info messages from every piece and every attempt of this call; it is
            // not cleared between pieces.
            StringBuilder mensagens = new StringBuilder();

            try
            {


                // This check is inside the try, so a null command string is swallowed by the outer
                // catch and returns false.
                if (ConnectionFailure || sNonMDS_SqlCommand.ToString().Trim() == "") return false;

                // PreCommand is applied to the whole text here and again to each piece below,
                // where any piece still lacking SQLDATEFORMAT gets the prefix.
                if (bPreCommand) sNonMDS_SqlCommand = PreCommand(sNonMDS_SqlCommand);

                string strQueryDebug = sNonMDS_SqlCommand;

                if (string.IsNullOrEmpty(ConnectionStrings)) return false;

                bool bRemoteExec = false;


                // Debug echo with parameters decoded; statements that mention [zlog_etl] are left
                // out unless they contain catch.
                if (DSLog.gAppFlagDebugO_on)
                {
                    if (!strQueryDebug.ToLower().Contains("[zlog_etl]") || strQueryDebug.ToLower().Contains("catch"))
                    {
                        Default.DSUtilLog($@"
                            {DSConstantArea.SeparatorLine}
                            {MetadataSystemBase.DecodeSqlCommand(strQueryDebug, paramCollection)}
                            {DSConstantArea.SeparatorLine}", "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                    }
                }

                if (DSLog.gAppFlagDebugO_on || DSLog.bDebug_Load)
                {
                    if (!strQueryDebug.ToLower().Contains("[zlog_etl]") || strQueryDebug.ToLower().Contains("catch"))
                    {
                        strQueryDebug = MetadataSystemBase.DecodeSqlCommand(strQueryDebug, paramCollection);
                        string infoReference = "";
                        try
                        {
                            infoReference = string.Format($"     {RefreshControl.ObjectId}, {RefreshControl.ObjectType} {DSDataWarehouse.TableName_Out} ({RefreshControl.ObjectStats_Key})");
                        }
                        catch
                        {
                        }
                    }
                }

                if (bRemoteExec && DSConstantArea.IsActiveInterface)
                {
                    if (ExecuteRemoteNonQuery(sNonMDS_SqlCommand, iTimeout, NewInstance_Off, logable, Retrytabled, Process_Wait, paramCollection))
                    {
                        Default.DSUtilLog($"Local Agent process Completed Success!({DSToolkitBase.LineNumber()})", "", DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                    }
                    else
                    {
                        Default.DSUtilLog($"Local Agent process General failure!({DSToolkitBase.LineNumber()})", RefreshControl.ComandResult + @" 
                               " + sNonMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                    }
                }
                else
                {

                    //if this is by agent, it will want to create a new request
                    if (!Default.IsDeviceHere(WritingDevicePK, true))
                    {
                        // The writing device is elsewhere, so the command is stored as a new
                        // remote request through ExecuteRemoteNonQuery, and only the outcome is
                        // logged here.
                        if (ExecuteRemoteNonQuery(sNonMDS_SqlCommand, iTimeout, NewInstance_On, logable, Retrytabled, Process_Wait, paramCollection))
                        {
                            Default.DSUtilLog($"Remote process Completed Success!({DSToolkitBase.LineNumber()})", "", DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                        }
                        else
                        {
                            Default.DSUtilLog($"Remote process General failure!({DSToolkitBase.LineNumber()})", RefreshControl.ComandResult + @" 
                               " + sNonMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                        }
                    }
                    else
                    {
                        // Local path: the text is split into pieces on MarksEndBatchBlocks and
                        // empty pieces are dropped. Without a marker, the whole text is one piece.
                        List<string> ListCommand = new List<string>();
                        ListCommand.Clear();
                        //Break a command line into several using the Monitor Splitting Batch Marks - EndBatchBlocks
                        if (sNonMDS_SqlCommand.Contains(DSConstantArea.MarksEndBatchBlocks))
                        {
                            foreach (string strMDS_SqlCommand in DSToolkitBase.DSSplitKeyword(sNonMDS_SqlCommand, DSConstantArea.MarksEndBatchBlocks))
                            {
                                if (!string.IsNullOrEmpty(strMDS_SqlCommand))
                                {
                                    if (bPreCommand)
                                        ListCommand.Add(PreCommand(strMDS_SqlCommand));
                                    else
                                        ListCommand.Add(strMDS_SqlCommand);
                                }
                            }
                        }
                        else
                        {
                            ListCommand.Add(sNonMDS_SqlCommand);
                        }
                        // Pieces run in order, each with its own connection and transaction, so a
                        // later failure does not undo pieces already committed.
                        for (int intNumVezExex = 0; intNumVezExex < ListCommand.Count; intNumVezExex++)
                        {
                            string strMDS_SqlCommand = ListCommand[intNumVezExex];
                            if (bPreCommand)
                            {
                                if (!strMDS_SqlCommand.Contains(DSConstantArea.SQLDATEFORMAT))
                                    strMDS_SqlCommand = PreCommand(strMDS_SqlCommand);
                            }

                            // Each piece gets two attempts. The second comes after
                            // DefaultTimeThreadSleep, either when Retrytabled allows it or when a
                            // handler below continues.
                            for (int nRetrytabif = 1; nRetrytabif < 3; nRetrytabif++)
                            {
                                if (nRetrytabif > 1)
                                {
                                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                                }

                                try
                                {
                                    using (SqlConnection sConnection = new SqlConnection(ConnectionStrings))
                                    {
                                        try
                                        {
                                            sConnection.Open();
                                            // Each new connection gets its own handler, and all of
                                            // them append to the shared mensagens buffer.
                                            sConnection.InfoMessage += (sender, e) =>
                                            {
                                                // Adiciona a mensagem de aviso à lista
                                                mensagens.AppendLine(e.Message);
                                            };

                                            // The piece runs inside a transaction that is
                                            // committed only after ExecuteNonQuery returns.
                                            using (SqlTransaction pTransaction = sConnection.BeginTransaction())
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        using (SqlCommand sqlComm = new SqlCommand(strMDS_SqlCommand, sConnection)
                                                        {
                                                            CommandTimeout = iTimeout,
                                                            Transaction = pTransaction
                                                        })
                                                        {
                                                            // paramCollection goes through
                                                            // SqlParameterHelper.ConvertToSqlParameterArray for
                                                            // each command rather than being added directly.
                                                            if (paramCollection != null)
                                                            {
                                                                SqlParameter[] parameters = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                                                sqlComm.Parameters.AddRange(parameters);
                                                            }
                                                            sqlComm.ExecuteNonQuery();

                                                            // bRetorno is set before the commit, so a commit
                                                            // failure still has to be handled by the catch
                                                            // blocks below.
                                                            bRetorno = true;
                                                            try
                                                            {
                                                                // Any info messages gathered so far are appended to
                                                                // InfoMessage and logged at level 50.
                                                                if (!string.IsNullOrEmpty(mensagens.ToString()))
                                                                {
                                                                    InfoMessage = $"{InfoMessage}     {mensagens}{DSConstantArea.gAppCstLineSkip}";
                                                                    if (InfoMessage != "")
                                                                        Default.DSUtilLog($"{InfoMessage}", "", DSConstantArea.ETLExecutableName, 50, true);
                                                                }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        pTransaction.Commit();
                                                    }
                                                    catch (SqlException iserro)
                                                    {
                                                        // Error 121 is logged as a column-list mismatch and
                                                        // swallowed. The transaction is neither committed
                                                        // nor retried; it is rolled back when the finally
                                                        // closes the connection, and bRetorno keeps its
                                                        // earlier value. Other SqlExceptions are rethrown
                                                        // past the sibling catch below, straight to the
                                                        // outer handler, without an explicit Rollback.
                                                        if (iserro.Number == 121)
                                                        {
                                                            Default.DSUtilLog("There is an inconsistency in the column list of the table; it needs to be remapped according to the source, starting the process...", iserro.Message ?? "", DSConstantArea.ETLExecutableName, 50, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                                                        }
                                                        else
                                                        { throw; }
                                                    }
                                                    catch (Exception ioserro)
                                                    {
                                                        // Only non-SQL exceptions reach here, such as an
                                                        // InvalidOperationException from Commit. After a
                                                        // rollback, a message that mentions both a
                                                        // transaction and a commit triggers one more run of
                                                        // the piece on the same connection without a
                                                        // transaction; anything else is rethrown.
                                                        try { pTransaction.Rollback(); } catch { }

                                                        if (ioserro.ToString().ToLower().Contains("transa") && ioserro.ToString().ToLower().Contains("commit"))
                                                        {
                                                            //vai tentar sem a transacao
                                                            try
                                                            {
                                                                using (SqlCommand sqlComm = new SqlCommand(strMDS_SqlCommand, sConnection)
                                                                {
                                                                    CommandTimeout = iTimeout
                                                                })
                                                                {
                                                                    if (paramCollection != null)
                                                                    {
                                                                        SqlParameter[] parameters = SqlParameterHelper.ConvertToSqlParameterArray(paramCollection);
                                                                        sqlComm.Parameters.AddRange(parameters);
                                                                    }
                                                                    sqlComm.ExecuteNonQuery();
                                                                    bRetorno = true;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                                throw;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            throw ioserro;
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    // The connection is closed and disposed here, inside
                                                    // the transaction's using block, so the transaction
                                                    // is disposed after the connection is already gone.
                                                    try
                                                    {
                                                        sConnection.Close();
                                                        sConnection.Dispose();
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exp)
                                        {
                                            // Failure handling for this attempt: the message is
                                            // stored after DSQuotMarks. The decoded piece, or the
                                            // full original text when there are no parameters, is
                                            // kept for the logs.
                                            ExceptionMessage = DSToolkitBase.DSQuotMarks(exp.Message);

                                            if (paramCollection != null)
                                            {
                                                strQueryDebug = MetadataSystemBase.DecodeSqlCommand(strMDS_SqlCommand, paramCollection);
                                            }
                                            else strQueryDebug = sNonMDS_SqlCommand;
                                            // A failed first attempt with retries enabled goes
                                            // straight to the second attempt without logging.
                                            if (Retrytabled && nRetrytabif < 2)
                                            {
                                                continue;
                                            }

                                            // Final failure of the piece: Statement_Environment is
                                            // cleared, and logging is suppressed when
                                            // RefreshControl reports an abort.
                                            DSConstantArea.Statement_Environment = string.Empty;
                                            if (RefreshControl.IsAbortProcess() && logable) logable = false;
                                            if (logable)
                                            {
                                                // Credential or permission wording: with the
                                                // interactive admin interface and no ArgUICode, the
                                                // CTDataWarehouse dialog is shown, and the loop
                                                // continues, which gives another attempt only if
                                                // this was the first one. Otherwise a DW404 text is
                                                // prepared for ComandResult.
                                                if (exp.Message.ToLower().Contains("database") || exp.Message.ToLower().Contains("user") || exp.Message.ToLower().Contains("pass") || exp.Message.ToLower().Contains("logon") || exp.Message.ToLower().Contains("permis"))
                                                {
                                                    if (DSConstantArea.IsActiveInterface && DSConstantArea.UIADM_on && string.IsNullOrEmpty(Default.ArgUICode))
                                                    {
                                                        Default.DSUtilLog(@"Connection to the data warehouse failed.Please check the credentials."
                                                             + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip + "[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + Message_Unable_Connect, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings), DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, logable);
                                                        CTDataWarehouse ctDataWarehouse = new CTDataWarehouse();
                                                        ctDataWarehouse.ShowDialog();
                                                        if (nRetrytabif < 3)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        string ComandToLog = "||[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " +
                                                            "Connection to the data warehouse failed.\r\n" +
                                                            "The specified Database name or schema name either does not exist or you do not have permission to use it.";

                                                        strRetorno = ComandToLog;
                                                    }

                                                }
                                                else if (sNonMDS_SqlCommand.ToUpper().Contains("zLog_ETL".ToUpper()))
                                                {
                                                    // Failures of statements on zLog_ETL are logged as
                                                    // DW10285, without the connection text.
                                                    DSConstantArea.Statement_Environment = string.Empty;
                                                    if (exp.Message.ToLower().Contains("Invalid column name"))
                                                    {
                                                        DSDataWarehouse.SetDefaultSchemaName_Out();
                                                        ControlTableCreate = false;
                                                        ExecuteNonQuery($@"
                                                                IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                                                WHERE schema_Name(schema_id) = N'{DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim())}' and 
                                                                name = N'zLog_ETL') 
                                                                Drop TABLE[{DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim()}].[zLog_ETL]", SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_Off, null, true);
                                                    }
                                                    if (!string.IsNullOrEmpty(DSConstantArea.Statement_Environment))
                                                    {
                                                        Default.EnvironmentTablesBuilder();
                                                    }

                                                    Default.DSUtilLog("[DS ERROR: DW10285]" + exp.Message, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + strQueryDebug, DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on);
                                                }
                                                else
                                                {
                                                    // A failed [ZENTITY] statement while
                                                    // ControlTableCreate is false triggers a rebuild of
                                                    // the control tables. ControlTableCreate is raised
                                                    // on both classes, EnvironmentTablesBuilder builds
                                                    // Statement_Info, and that text runs through a
                                                    // nested ExecuteNonQuery, which resets
                                                    // ExceptionMessage and InfoMessage. The piece is
                                                    // then tried again if this was the first attempt.
                                                    if (sNonMDS_SqlCommand.ToUpper().Contains(".[ZENTITY]") && !ControlTableCreate)
                                                    {
                                                        Default.DSUtilLog($"[DS ERROR: DW404A,{DSToolkitBase.LineNumber()},{nRetrytabif}]{Message_Unable_Connect}{DSConstantArea.gAppCstLineSkip}{exp.Message}", Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + sNonMDS_SqlCommand, DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on);
                                                        string sNonsql = strMDS_SqlCommand;
                                                        MetaDataSystem.ControlTableCreate = ControlTableCreate = true;
                                                        Default.EnvironmentTablesBuilder();
                                                        ExecuteNonQuery(DSConstantArea.Statement_Info, SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_Off, null, true);
                                                        DSConstantArea.Statement_Info = string.Empty;
                                                        ControlTableCreate = false;
                                                        strMDS_SqlCommand = sNonsql;
                                                        if (nRetrytabif < 3)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else if (exp.Message.Contains("permiss"))
                                                    {
                                                        // Permission errors get their own DW405 entry.
                                                        Default.DSUtilLog("[DS ERROR: DW405," + DSToolkitBase.LineNumber() + "] You cannot perform this procedure because you do not have permission.", Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip + sNonMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + strQueryDebug, DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on);
                                                    }
                                                    else
                                                    {
                                                        // Remaining errors are logged twice: as DW404 with
                                                        // the unable-to-connect text, and as DW10499 with
                                                        // the piece.
                                                        Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "]" + Message_Unable_Connect + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip + sNonMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + strQueryDebug, Default.GetExceptionInformation(exp), DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on);

                                                        Default.DSUtilLog("[DS ERROR: DW10499]" + exp.Message, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + strMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + strQueryDebug, DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on);
                                                    }

                                                }

                                                // The prepared DW404 text is merged into
                                                // ComandResult, on a new line when it already has
                                                // content; the check after the loop reads it to
                                                // decide ConnectionFailure.
                                                if (!string.IsNullOrEmpty(strRetorno))
                                                {
                                                    RefreshControl.MergeMessageResult((string.IsNullOrEmpty(RefreshControl.ComandResult) ? "" : DSConstantArea.gAppCstLineSkip) + strRetorno);
                                                }

                                            }
                                            // The piece is marked as failed whether or not the
                                            // failure was logged.
                                            bRetorno = false;
                                        }
                                    }
                                    // Ends the attempt loop after success or after a handled
                                    // failure; the continue statements above skip it.
                                    break; //sai caso não de erro
                                }
                                catch (Exception exp)
                                {
                                    // Exceptions thrown outside the inner handler, such as a
                                    // malformed connection string rejected by the SqlConnection
                                    // constructor, are recorded in ExceptionMessage and the next
                                    // attempt follows.
                                    ExceptionMessage = exp.Message;
                                    if (nRetrytabif >= 3)
                                    {
                                        Default.DSUtilLog("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "]" + Message_Unable_Connect, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + exp.Message + DSConstantArea.gAppCstLineSkip + strMDS_SqlCommand, DSConstantArea.ETLExecutableName, 40, logable, DSLog.bDebug_on, false, logable);
                                        break;
                                    }
                                }
                            }//For sub comando execute non query local
                        } //For comando execute non query local

                        // A failed piece whose error put DW404 into ComandResult sets
                        // ConnectionFailure, so every later local call returns at once until
                        // CheckConnection assigns the flag again.
                        if (!bRetorno && RefreshControl.ComandResult.Contains("[DS ERROR: DW404")) ConnectionFailure = true;
                    }

                    if (!sNonMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sNonMDS_SqlCommand.ToLower().Contains("catch"))
                    {
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + new string('+', 50), "_", DSConstantArea.ETLExecutableName, 99, false, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                    }
                }

                // Timing and result summary: written to the local log file when that is forced,
                // otherwise to the line tracker, with the decoded command included in detailed
                // tracking mode. A leading * marks a failure.
                if (DSLog.bForceWriteLocalFile)
                {
                    Default.DSUtilLog($"               {(bRetorno ? "" : "*")}Commands in the Data Warehouse {DSDataWarehouse.TableName_Out} ({RefreshControl.ObjectStats_Key}) {DateTime.Now.Subtract(DurationUpdateDatetime0).Milliseconds}ms", MetadataSystemBase.DecodeSqlCommand(strQueryDebug, paramCollection), DSConstantArea.ETLExecutableName, 39, false, DSLog.bForceWriteLocalFile);
                }

                else if (DSLog.TrackerDet)
                {
                    DSSocket.LineTracker($@"    {(bRetorno ? "" : "*")}Commands in the Data Warehouse {DSDataWarehouse.TableName_Out} ({RefreshControl.ObjectStats_Key}) {DateTime.Now.Subtract(DurationUpdateDatetime0).Milliseconds}ms
                                    {MetadataSystemBase.DecodeSqlCommand(strQueryDebug, paramCollection)} {(bRetorno ? "" : @"
                                " + ExceptionMessage)}", DSToolkitBase.LineNumber());
                }
                else
                {
                    DSSocket.LineTracker($@"    {(bRetorno ? "" : "*")}Commands in the Data Warehouse {DSDataWarehouse.TableName_Out} ({RefreshControl.ObjectStats_Key}) {DateTime.Now.Subtract(DurationUpdateDatetime0).Milliseconds}ms{(bRetorno ? "" : @"
                                " + ExceptionMessage)}", DSToolkitBase.LineNumber());
                }

            }
            catch
            {
            }

            // True only when the last local piece succeeded.
            return bRetorno;
        }

        /// <summary>
        /// Prepares a statement for execution and, as a side effect, fills ConnectionStrings from
        /// DSDataWarehouse when it is empty. CREATE VIEW and ALTER VIEW texts are returned
        /// unchanged, because SQL Server requires those to be the only statement in their batch, so
        /// nothing may be put in front of them.
        /// </summary>
        public static string PreCommand(string sNonMDS_SqlCommand)
        {
            if (string.IsNullOrEmpty(ConnectionStrings) && !string.IsNullOrEmpty(DSDataWarehouse.ConnectionStrings))
            {
                ConnectionStrings = DSDataWarehouse.ConnectionStrings;
            }

            if (sNonMDS_SqlCommand.Contains("CREATE VIEW") || sNonMDS_SqlCommand.Contains("ALTER VIEW"))
            {
                return sNonMDS_SqlCommand;
            }

            //Corrige provisoriamente para todos os comandos a normalização do hasmark das colunas
            sNonMDS_SqlCommand = sNonMDS_SqlCommand.Replace(@"'[['", "char(91) + char(91)").Replace(@"']]'", "char(93) + char(93)");
            // The literals '[[' and ']]' are swapped for char(91) + char(91) and char(93) +
            // char(93) while DSDualBracket runs, then restored, so that call leaves them as they
            // were. For example, WHERE x = '[[' comes out unchanged.
            sNonMDS_SqlCommand = DSToolkitBase.DSDualBracket(sNonMDS_SqlCommand, false);
            sNonMDS_SqlCommand = sNonMDS_SqlCommand.Replace("char(91) + char(91)", @"'[['").Replace("char(93) + char(93)", @"']]'");

            // Any text that already contains DATEFORMAT anywhere is not prefixed again.
            if (!sNonMDS_SqlCommand.Contains("DATEFORMAT"))
            {
                sNonMDS_SqlCommand = DSConstantArea.SQLDATEFORMAT + @"
                    " + sNonMDS_SqlCommand;
            }

            return sNonMDS_SqlCommand;
        }

        /// <summary>
        /// Tests the warehouse connection with a throwaway connection, but only when no master
        /// connection exists; with one present the test is skipped and true is assumed.
        /// CheckSystamTables runs only after a true result, and on a successful test the writing
        /// device also becomes this environment.
        /// </summary>
        public static bool CheckConnection()
        {
            bool retorno = true;
            if (DSDataWarehouse.Master_SqlConnection == null)
            {
                DSSocket.LineTracker("Check Connection", DSToolkitBase.LineNumber());
                try
                {
                    using (SqlConnection sConnection = new SqlConnection(DSDataWarehouse.ConnectionStrings))
                    {
                        sConnection.Open();
                    }
                    // After a successful open, the writing device is set to this environment's key
                    // and name.
                    if (DataWarehouse.WritingDevicePK != DSConstantArea.EnvrmDeviceKey)
                    {
                        DataWarehouse.WritingDeviceName = DSConstantArea.EnvrmFullNam;
                        DataWarehouse.WritingDevicePK = DSConstantArea.EnvrmDeviceKey;
                    }
                }
                catch (Exception exp)
                {
                    retorno = false;

                    // Only the master device reports the failure to the user: through the
                    // CTDataWarehouse dialog when the admin interface is active and no ArgUICode
                    // is given, otherwise through SetMessageResult and the log. Other devices log
                    // DW5404 as an unauthorized agent call.
                    if (DSUtil.MasterDevicePK > 0 && DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK)
                    {
                        DSConstantArea.Statement_Environment = string.Empty;
                        if (DSConstantArea.IsActiveInterface && DSConstantArea.UIADM_on && string.IsNullOrEmpty(Default.ArgUICode))
                        {
                            Default.DSUtilLog("Connection to the data warehouse failed.Please check the credentials." + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip +
                                "[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + Message_Unable_Connect, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true);
                            CTDataWarehouse ctDataWarehouse = new CTDataWarehouse();
                            ctDataWarehouse.ShowDialog();
                        }
                        else
                        {
                            RefreshControl.SetMessageResult("[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] Connection to the data warehouse failed.Please check the credentials", true, Default.GetExceptionInformation(exp));
                            Default.DSUtilLog(RefreshControl.ComandResult + DSConstantArea.gAppCstLineSkip + DSConstantArea.gAppCstLineSkip +
                            "[DS ERROR: DW404," + DSToolkitBase.LineNumber() + "] " + Message_Unable_Connect, Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                        }
                    }
                    else
                    {
                        Default.DSUtilLog("[DS ERROR: DW5404," + DSToolkitBase.LineNumber() + "] Inappropriate call to an agent not authorized to perform the requested tasks, check the list of available devices or request support.", Default.GetExceptionInformation(exp) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(DSDataWarehouse.ConnectionStrings), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);

                    }
                }

                // ConnectionFailure is assigned only in this branch, so a failed test blocks later
                // calls and a passed one clears an earlier block.
                ConnectionFailure = !retorno;
            }
            else
            {
                DSSocket.LineTracker("Check Connection Skip", DSToolkitBase.LineNumber());
            }

            if (retorno == true)
            {
                CheckSystamTables();
            }

            return retorno;
        }

        /// <summary>
        /// Creates the control schema and environment tables. Runs only while ControlTableCreate is
        /// true, Statement_Environment holds DDL, and DefaultSchemaName_Out is known, and the DDL
        /// runs only on the master device. Flags and statements are cleared on the way out, so a
        /// second call does nothing until they are set again. After a failed first batch it returns
        /// early and leaves them intact.
        /// </summary>
        public static void CheckSystamTables()
        {

            if (ControlTableCreate && !string.IsNullOrEmpty(DSConstantArea.Statement_Environment) && !string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out))
            {
                if (DSUtil.MasterDevicePK > 0 && DSConstantArea.EnvrmDeviceKey == DSUtil.MasterDevicePK)
                {
                    // The schema is created through EXECUTE because CREATE SCHEMA must be the only
                    // statement in its batch; the batch mark after it makes ExecuteNonQuery run it
                    // as its own piece. No schema is created for dbo. Every zPelvoTor in
                    // Statement_Environment is replaced by the schema name.
                    if (!ExecuteNonQuery($@"
                                    {(DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo") ? "" : $@"
                                    IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'{DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out), false)}')  
                                        EXECUTE('CREATE SCHEMA [{DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false)}] AUTHORIZATION [dbo]'); 
                                    {DSConstantArea.MarksEndBatchBlocks}")}
                                    {DSConstantArea.Statement_Environment.Replace("zPelvoTor", DSDataWarehouse.DefaultSchemaName_Out)}"
                                   , SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_On, null, true))
                    {
                        return;

                    }
                    else
                    {
                        // Statement_Info is built on demand; when the builder leaves it empty, a
                        // default script is assembled inline.
                        if (string.IsNullOrEmpty(DSConstantArea.Statement_Info))
                        {
                            Default.EnvironmentTablesBuilder();
                        }

                        if (string.IsNullOrEmpty(DSConstantArea.Statement_Info))
                        {
                            // The default script contains the stats and log tables, a zEntity row
                            // for this entity inserted only when its Entity_Key is absent, and
                            // Statement_zEntity. The placeholders zPelvoTor, <@EntityID@> and
                            // <@Entity_Key@> are then substituted throughout the whole text.
                            ExecuteNonQuery($@"
                    {DSConstantArea.EndBatchBlocks}
                    {DSDataWarehouse.Statement_TableStats}
                    {DSDataWarehouse.Statement_Log_ETL}
                    {String.Format($@"IF NOT EXISTS(SELECT 1 FROM [{DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false)}].[zEntity] WITH (NOLOCK) WHERE [Entity_Key] = {Default.vEntity_Key})
                            INSERT INTO [{DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false)}].[zEntity]([Entity_Key],[EntityName],[EntityID],[DT_LatestLoadStart],[0_UnionID],
                                    [PnLType] ,[FYrStart_Int2],[CYE_Value]) 
                                VALUES({Default.vEntity_Key},'{DSToolkitBase.DSQuotMarks(Default.vEntity_Name_Entity.ToString().Trim())}' ,'{DSToolkitBase.DSQuotMarks(Default.vEntity_EntityID.ToString().Trim())}',
                                GETDATE(),'{DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out.ToString().Trim())}',
                                '{DSToolkitBase.DSQuotMarks(Default.vEntity_zEntityAttribute.PnLType.ToString())}',{Default.vEntity_zEntityAttribute.FYrStart_Int2},'{DSToolkitBase.DSQuotMarks(Default.vEntity_zEntityAttribute.CYE_Value.ToString())}')")}
                    {DSDataWarehouse.Statement_zEntity}"
                     .Replace("zPelvoTor", DSDataWarehouse.DefaultSchemaName_Out).Replace("<@EntityID@>", Default.vEntity_EntityID.ToString().Trim())
                         .Replace("<@Entity_Key@>", Default.vEntity_Key.ToString()), SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_On, null, true);
                        }
                        else
                        {
                            ExecuteNonQuery(DSConstantArea.Statement_Info.Replace("zPelvoTor", DSDataWarehouse.DefaultSchemaName_Out), SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_On, null, true);
                        }
                    }
                }

                // Both are cleared here even on non-master devices, where the DDL was skipped, so
                // setup counts as done for them too.
                DSConstantArea.Statement_Environment = string.Empty;
                ControlTableCreate = false;

                // When MetaDataSystem also needs its tables, a zEntityAttribute row for the entity
                // is inserted if missing, using typed parameters. An empty vEntity_Key becomes -1;
                // a non-numeric one makes int.Parse throw out of this method.
                if (MetaDataSystem.ControlTableCreate)
                {
                    SqlParameter[] paramCollection =
                    {
                        new SqlParameter($"@EntityID", SqlDbType.NVarChar, 100) {Value = Default.vEntity_EntityID},
                        new SqlParameter($"@Entity_Key", SqlDbType.Int) {Value = String.IsNullOrEmpty(Default.vEntity_Key)? -1 : int.Parse(Default.vEntity_Key)},
                        new SqlParameter($"@PnLType", SqlDbType.Char, 1) {Value = Default.vEntity_zEntityAttribute.PnLType},
                        new SqlParameter($"@FYrStart_Int2", SqlDbType.Int) {Value = Default.vEntity_zEntityAttribute.FYrStart_Int2},
                        new SqlParameter($"@CYE_Value", SqlDbType.NVarChar, 50) {Value = Default.vEntity_zEntityAttribute.CYE_Value},
                        new SqlParameter($"@ReportingDateSelection", SqlDbType.Int) {Value = Default.vEntity_zEntityAttribute.ReportingDateSelection},
                    };
                    MetaDataSystem.ExecuteNonQuery($@"{DSDataWarehouse.Statement_EntityAttribute} 
                                  IF NOT EXISTS(SELECT 1  FROM [zEntityAttribute] where Entity_Key = @Entity_Key)
                                       INSERT INTO [zEntityAttribute] ([EntityID],[Entity_Key],[PnLType],[FYrStart_Int2],[CYE_Value],[ReportingDateSelection])
                                               VALUES
                                                   (@EntityID,@Entity_Key,@PnLType,@FYrStart_Int2,@CYE_Value,@ReportingDateSelection)", MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn,
                           MetaDataSystem.RetryCommand_On, paramCollection, false);
                }
            }
            // Reset on every exit that reaches this point, including when the gating test failed.
            DSConstantArea.Statement_Info = string.Empty;
            ControlTableCreate = false;
        }

        /// <summary>
        /// Replaces the shared Master_SqlConnection and Master_SqlCommand with new open ones, in up
        /// to three tries with DefaultTimeThreadSleep between them. The loop stops as soon as
        /// Master_SqlCommand is non-null. Execute tests the connection's State after calling this
        /// method.
        /// </summary>
        public static void OpenMasterConnection()
        {
            for (int retry = 0; retry < 3; retry++)
            {
                try
                {
                    if (DSDataWarehouse.Master_SqlConnection != null)
                    {
                        // Any existing master command and connection are disposed before the new
                        // ones are assigned.
                        CloseMasterConnection();
                    }
                    DSDataWarehouse.Master_SqlConnection = new SqlConnection(ConnectionStrings);
                    DSDataWarehouse.Master_SqlConnection.Open();
                    DSDataWarehouse.Master_SqlCommand = new SqlCommand("", DSDataWarehouse.Master_SqlConnection) { CommandTimeout = SQLCommandTimeoutSeconds };
                }
                catch (Exception ex)
                {
                    if (retry > 2)
                    {
                        Default.DSUtilLog("OpenMasterConnection  - General failure to Open Master the Connection to the Data Warehouse.", Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(ConnectionStrings), DSConstantArea.ETLExecutableName, 50, true, DSLog.gAppFlagDebugO_on);
                        Default.DSUtilLog("[DS ERROR : DW404] General failure to Open Master the Connection to the Data Warehouse : " + ex.Message, Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(ConnectionStrings), DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                    }
                    CloseMasterConnection();
                }
                if (DSDataWarehouse.Master_SqlCommand != null)
                {
                    break;
                }
                else
                {
                    System.Threading.Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep);
                }
            }
            // Logged once, after all tries, when no master command exists.
            if (DSDataWarehouse.Master_SqlCommand == null)
            {
                Default.DSUtilLog("OpenMasterConnection  - General failure to Open Master the Connection to the Data Warehouse.", HideConnectionSecrets(ConnectionStrings), DSConstantArea.ETLExecutableName, 50, true, DSLog.gAppFlagDebugO_on);
            }
        }

        /// <summary>
        /// Disposes the master command and closes and disposes the master connection, but only when
        /// a master command exists. On success the references stay set; a disposed SqlConnection
        /// reports Closed, which is what Execute tests. On an error the connection is disposed and
        /// set to null, and the failure is logged with the password masked.
        /// </summary>
        public static void CloseMasterConnection()
        {

            if (DSDataWarehouse.Master_SqlCommand != null)
            {

                try
                {
                    DSDataWarehouse.Master_SqlCommand.Dispose();
                    DSDataWarehouse.Master_SqlConnection.Close();
                    DSDataWarehouse.Master_SqlConnection.Dispose();
                }
                catch (Exception ex)
                {
                    try
                    {
                        DSDataWarehouse.Master_SqlConnection.Dispose();
                        DSDataWarehouse.Master_SqlConnection = null;
                    }
                    catch
                    {
                    }
                    Default.DSUtilLog("CloseMasterConnection  - General failure to close the Connection to the Data Warehouse.", Default.GetExceptionInformation(ex) + DSConstantArea.gAppCstLineSkip + HideConnectionSecrets(ConnectionStrings), DSConstantArea.ETLExecutableName, 50, true, DSLog.gAppFlagDebugO_on);
                }

            }
        }

        /// <summary>
        /// Starts the protocol that makes a device run a stored request and returns the key from
        /// DSSocket.StartProtocol. The executing device is WritingDevicePK for local-execution
        /// entities and the master device otherwise. When that device is this machine the start
        /// type is StartLocal, otherwise StartWait. sparameter is passed on, with -e and the entity
        /// id as a further argument.
        /// </summary>
        public static long StartProtocol(int CRequestCode, string sparameter, string _Instance, long iInstance)
        {
            if (string.IsNullOrEmpty(WritingDeviceName))
            {
                ThisDeviceWork();
            }



            int nExacuteDevice = 0;
            if (Default.vEntity_LocalExecution)
            {
                nExacuteDevice = DataWarehouse.WritingDevicePK;
            }
            else
            {
                nExacuteDevice = DSUtil.MasterDevicePK;
            }

            int iWriteFileType = Default.IsDeviceHere(nExacuteDevice, Default.vEntity_LocalExecution) ? (int)DSConstantArea.WriteFileType.StartLocal : (int)DSConstantArea.WriteFileType.StartWait;

            long iReturn = DSSocket.StartProtocol(iInstance, false, iWriteFileType, (int)DSConstantArea.TaskToComplete.task2ok, (int)DSConstantArea.WorkTokenStatus.Pending_Approval, (int)DSConstantArea.Tablenoexists.noexistsok, (int)DSConstantArea.ErrorDescriptor.request_err1,
                (int)DSConstantArea.MaximumTryCount.once, nExacuteDevice, "", sparameter, "-e " + Default.vEntity_EntityID, "");
            return iReturn;
        }

        /// <summary>
        /// Queues a non-query for another process. It stores an ExecuteRemoteNonQuery work token
        /// for the master device, starts a Map protocol whose parameter carries the instance
        /// number, and, when waiting, blocks in SocketProcessWaitatEnd until the request ends.
        /// Returns true at once when it does not wait.
        /// </summary>
        public static bool ExecuteRemoteNonQuery(this string sNonMDS_SqlCommand, int iTimeout = 0, bool NewInstace = true, bool logable = true, bool Retrytabled = true, bool ProcessWaitat = true, SqlParameter[] paramCollection = null)
        {

            if (sNonMDS_SqlCommand.ToString().Trim() == "") return false;

            // Restore previous device(Agent) if lost in the environment
            if (string.IsNullOrEmpty(WritingDeviceName))
            {
                ThisDeviceWork();
            }

            if (string.IsNullOrEmpty(ConnectionStrings)) return false;

            // Waiting is turned off when the master agent's service is offline, in which case the
            // request stays pending, and for local-execution entities.
            if (!Default.vEntity_LocalExecution && !DSWindowsDevice.IsAgentDeviceOnline(DSUtil.MasterDevicePK, MetaDataSystem.ConnectionStrings))
            {
                Default.DSUtilLog("Service on the Master device (" + DSUtil.MasterDeviceName + ") is inactive. Request pending service restoration.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.gAppFlagDebugO_on);
                ProcessWaitat = false;
            }

            if (Default.vEntity_LocalExecution)
            {
                ProcessWaitat = false;
            }

            // The string id is used as the request's run id for the token and the wait; the
            // numeric instance goes into the -dri parameter. NewInstace is passed to both
            // DSInstanceControl calls.
            string _Instance = DSInstanceControl.NewInstance(NewInstace);
            long iInstance = DSInstanceControl.CreateInstance(NewInstace);

            if (DSLog.gAppFlagDebugO_on)
            {
                if (!sNonMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sNonMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sNonMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                }
            }

            bool retorno = true;

            #region ExecuteRemote
            {
                string sInfo = @"Command Execute Remote Non Query";
                // WatchDog_Notify, when set, replaces the default description stored with the
                // token and written to the log.
                if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Notify))
                {
                    sInfo = DSInstanceControl.WatchDog_Notify;
                }

                Default.DSUtilLog(sInfo, sNonMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                Default.DSUtilLog(sNonMDS_SqlCommand, "", DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                WebCommunication web = new WebCommunication();
                if (ProcessWaitat)
                {
                    // The wait's start time is read from the database server with GETDATE, the
                    // same clock ExecuteRequestCommand uses for UpdatedAt.
                    RefreshControl.StartTime = DateTime.Parse(MetaDataSystem.ExecuteScalar_String($"SELECT GETDATE()"));
                }
                string _Parameter = $@"-dri {iInstance}";
                long lInstance = 0L;
                // The token, holding the full command text, is stored before the protocol is
                // started; lInstance is still 0 at this point.
                string returnCommand = web.CreateAndStoreWorkToken(_Instance, iInstance, DSUtil.MasterDevicePK, sInfo, sNonMDS_SqlCommand, (int)DSConstantArea.WorkTokenType.ExecuteRemoteNonQuery, lInstance);

                lInstance = StartProtocol((int)DSConstantArea.WorkTokenType.Map, _Parameter, _Instance, iInstance);
                if (ProcessWaitat) // awaits the return so that whoever called the method can carry out other procedures
                {
                    // SocketProcessWaitatEnd receives the current result (true) and returns the
                    // final outcome of the master device's run.
                    retorno = DSSocket.SocketProcessWaitatEnd(RefreshControl.StartTime, returnCommand, _Instance.Trim(), iInstance, retorno, DSUtil.MasterDevicePK);
                }
            }
            #endregion
            return retorno;
        }

        /// <summary>
        /// Runs a scalar query on the writing device and returns its integer result, or 0 for a
        /// blank command or an unsuccessful wait. Here the Map protocol is started before the
        /// ExecuteRemoteScalar token is stored, and the method always waits. After the wait, the
        /// result is read from DealingRequest.ReturnCommand for this run id once its status is
        /// Finished.
        /// </summary>
        public static int ExecuteRemoteScalar(this string sMDS_SqlCommand, int iTimeout = 0)
        {
            ExceptionMessage = string.Empty;

            if (sMDS_SqlCommand.ToString().Trim() == "") return 0;

            int iResult = 0;

            if (DSLog.gAppFlagDebugO_on)
            {
                if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                }
            }

            string _Instance = DSInstanceControl.NewInstance(false);
            string sInfo = @"Command Execute Scalar Remote";
            long iInstance = DSInstanceControl.CreateInstance(false);
            DateTime Starttime = DateTime.Now;
            string _Parameter = $"-drs {iInstance}";
            long lInstance = 0L;
            lInstance = StartProtocol((int)DSConstantArea.WorkTokenType.Map, _Parameter, _Instance, iInstance);

            Default.DSUtilLog(sInfo, sMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);

            // Restore previous device(Agent) if lost in the environment
            if (string.IsNullOrEmpty(WritingDeviceName))
            {
                ThisDeviceWork();
            }

            WebCommunication web = new WebCommunication();

            string returnCommand = web.CreateAndStoreWorkToken(_Instance, iInstance, WritingDevicePK, sInfo, sMDS_SqlCommand
                , (int)DSConstantArea.WorkTokenType.ExecuteRemoteScalar, lInstance);

            if (DSSocket.SocketProcessWaitatEnd(Starttime, returnCommand, _Instance.Trim(), iInstance, true, WritingDevicePK))
            {
                // ExecuteRequestCommand stores scalar results in ReturnCommand, joined by
                // gAppCstLineSkip when the request had several pieces.
                // MetaDataSystem.ExecuteScalar reads that column back using typed parameters.
                string sqlDealingRequest = $@"Select [ReturnCommand] from [{nameof(Protocols.DealingRequest)}]  WITH (NOLOCK)
                                    WHERE TRIM([{nameof(Protocols.DealingRequest.RequestRunID)}])= @RequestRunID AND 
                                            {nameof(Protocols.DealingRequest.RequestCode)} = @RequestCode and [{nameof(Protocols.DealingRequest.Status)}] = {(int)DSConstantArea.WorkTokenStatus.Finished};";

                SqlParameter[] sqlParameters = new SqlParameter[]{
                    new SqlParameter(@"@RequestCode", SqlDbType.Int) { Value = (int)DSConstantArea.WorkTokenType.ExecuteRemoteScalar },
                    new SqlParameter(@"@RequestRunID", SqlDbType.VarChar) { Value = _Instance.Trim() }
                    };

                iResult = MetaDataSystem.ExecuteScalar(sqlDealingRequest, sqlParameters);
            }
            else
            {
                iResult = 0;
            }
            return iResult;
        }

        /// <summary>
        /// Object variant of ExecuteRemoteScalar, using token type ExecuteRemoteScalarObj and the
        /// -dro parameter. It returns a boxed int 0 for a blank command, an empty string when the
        /// wait fails, and otherwise the ReturnCommand text. Here the run id is placed in the
        /// lookup as a literal rather than passed as a parameter.
        /// </summary>
        public static object ExecuteRemoteScalar_Obj(this string sMDS_SqlCommand, int iTimeout = 0)
        {
            ExceptionMessage = string.Empty;

            if (sMDS_SqlCommand.ToString().Trim() == "") return 0;

            object iResult = null;

            if (DSLog.gAppFlagDebugO_on)
            {
                if (!sMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sMDS_SqlCommand.ToLower().Contains("catch"))
                {
                    if (DSLog.gAppFlagDebugO_on)
                    {
                        Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                    }
                }
            }
            string _Instance = DSInstanceControl.NewInstance(false);
            string sInfo = @"Command Execute Scalar Remote";
            long iInstance = DSInstanceControl.CreateInstance(false);
            DateTime Starttime = DateTime.Now;
            string _Parameter = $@"-dro {iInstance}";
            long lInstance = 0L;
            lInstance = StartProtocol((int)DSConstantArea.WorkTokenType.Map, _Parameter, _Instance, iInstance);

            Default.DSUtilLog(sInfo, sMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);

            // Restore previous device(Agent) if lost in the environment
            if (string.IsNullOrEmpty(WritingDeviceName))
            {
                ThisDeviceWork();
            }

            WebCommunication web = new WebCommunication();

            string returnCommand = web.CreateAndStoreWorkToken(_Instance, iInstance, WritingDevicePK, sInfo, sMDS_SqlCommand
                , (int)DSConstantArea.WorkTokenType.ExecuteRemoteScalarObj, lInstance);

            if (DSSocket.SocketProcessWaitatEnd(Starttime, returnCommand, _Instance.Trim(), iInstance, true, WritingDevicePK))
            {
                // ToString is applied to the lookup result, so a successful call always returns
                // text, whatever type the remote query produced.
                iResult = MetaDataSystem.ExecuteScalar_Obj($@"Select [ReturnCommand] 
                        From [{nameof(Protocols.DealingRequest)}]  WITH (NOLOCK)  
                            WHERE 
                            TRIM([{nameof(Protocols.DealingRequest.RequestRunID)}])= '{_Instance.Trim()}' AND 
                            {nameof(Protocols.DealingRequest.RequestCode)} = {(int)DSConstantArea.WorkTokenType.ExecuteRemoteScalarObj} and 
                            [{nameof(Protocols.DealingRequest.Status)}] = {(int)DSConstantArea.WorkTokenStatus.Finished};").ToString();
            }
            else
            {
                iResult = "";
            }
            return iResult;
        }

        /// <summary>
        /// Executor side of a remote request identified by the run id _Instance. It marks the
        /// protocol rows as started, reads this process's pending DealingRequest rows of type
        /// iWorkTokenType, marks them busy and approved, and runs their commands with the local
        /// methods. It then records the outcome and results in DealingProtocol, DealingRequest and
        /// the agent protocol. Returns true when every command ran without an error message.
        /// </summary>
        public static bool ExecuteRequestCommand(this string _Instance, int iWorkTokenType = 0)
        {
            String cmdExec = "";
            string sRequestCommand = string.Empty;
            int iDealingRequest_Key = 0;
            List<string> ListCommand = new List<string>();

            #region ATUALIZA O STATUS DO PROTOCOLO
            // RequestCommand is matched with LIKE '% <run id>%', so a protocol row matches when
            // its command text contains the run id after a space.
            SqlParameter[] sqlparUpdate = {
                    new SqlParameter($"@{nameof(Protocols.DealingProtocol.RefreshRunID)}", SqlDbType.VarChar) {Value = _Instance},
                    new SqlParameter($"@{nameof(Protocols.DealingRequest.PID)}", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                    new SqlParameter($"@ProcessRunID", SqlDbType.Int) {Value = DSInstanceControl.DSProcessRunID},
                    new SqlParameter($"@Entity_Key", SqlDbType.Int) {Value = String.IsNullOrEmpty(Default.vEntity_Key)? -1 : int.Parse(Default.vEntity_Key)},
                    new SqlParameter($"@{nameof(Protocols.DealingRequest.RequestCommand)}", SqlDbType.VarChar) {Value = "% " + _Instance.Trim() + "%"}
                };

            // With a known DealingProtocolKey only that row is marked Started; otherwise every Map
            // protocol of this entity whose command mentions the run id is. ProcessRunID is kept
            // if it is already set. Matching AgentProtocol rows not yet marked
            // executed_with_success are marked so, with their PID fields cleared.
            MetaDataSystem.ExecuteNonQuery($@"
    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
            SET {nameof(Protocols.DealingProtocol.ReturnCode)} = {(int)DSConstantArea.ReturnCode.Started}, 
                {nameof(Protocols.DealingProtocol.RefreshRunID)} = @{nameof(Protocols.DealingProtocol.RefreshRunID)}, 
                {nameof(Protocols.DealingProtocol.PID)} = @{nameof(Protocols.DealingRequest.PID)} ,
                {nameof(Protocols.DealingProtocol.ProcessRunID)} = COALESCE([{nameof(Protocols.DealingProtocol.ProcessRunID)}],@ProcessRunID),
                [{nameof(Protocols.DealingRequest.End_This_PID)}] = NULL,	
                [{nameof(Protocols.DealingRequest.End_All_PID)}] = NULL
            From [DealingProtocol] where {(RefreshControl.DealingProtocolKey > 0 ? $" DealingProtocol_Key = {RefreshControl.DealingProtocolKey}" : $@" [RequestCode] = {(int)DSConstantArea.WorkTokenType.Map} and 
                [Entity_Key] = @Entity_Key and 
                [RequestCommand] like @RequestCommand")};

    UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
            SET [Status] = {(int)DSConstantArea.ProtocolStatus.executed_with_success}, 
                [Comment] = 'R{DSToolkitBase.LineNumber()}|{RefreshControl.AgentProtocolKey}',
                [PID] = NULL,
                [End_This_PID] = NULL,	
                [End_All_PID] = NULL   
            From [AgentProtocol] WHERE 
                {(RefreshControl.AgentProtocolKey > 0 ? $@" [Status]<>{(int)DSConstantArea.ProtocolStatus.executed_with_success} and 
                   [{nameof(Protocols.DealingProtocol.AgentProtocol_Key)}] = {RefreshControl.AgentProtocolKey} " : $@" [Status]<>{(int)DSConstantArea.ProtocolStatus.executed_with_success} and 
                    [RequestCode] = {(int)DSConstantArea.WorkTokenType.Map} and 
                    [RequestCommand] like @RequestCommand;")};", MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlparUpdate, false);

            #endregion

            #region ATUALIZA O STATUS DA SOLICITACAO

            // Pending requests are rows of this process run and request type whose Status is still
            // NULL, read newest first.
            using (SqlConnection sConnection = new SqlConnection(MetaDataSystem.ConnectionStrings))
            {
                try
                {
                    sConnection.Open();

                    SqlParameter[] paramCollection =
                    {
                      new SqlParameter("@RequestCode", SqlDbType.Int) { Value = iWorkTokenType }
                     ,new SqlParameter("@RequestRunID", SqlDbType.VarChar) { Value = _Instance.Trim() }
                    };

                    SqlCommand sqlComm = new SqlCommand($@"SELECT [RequestCommand],DealingRequest_Key FROM [DealingRequest] 
                                    WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID} AND 
                                            RequestCode = @RequestCode And 
                                            [Status] is null  
                                    Order by 
                                        {nameof(Protocols.DealingRequest.DealingRequest_Key)} Desc;", sConnection)
                    { CommandTimeout = 0 };
                    sqlComm.Parameters.AddRange(paramCollection);

                    // Each row's command is unwrapped by DSUnWithoutHarps and split on batch marks
                    // into ListCommand. iDealingRequest_Key keeps the key of the last row read,
                    // which with descending order is the oldest pending request; the later updates
                    // use only that key.
                    SqlDataReader dR = sqlComm.ExecuteReader();
                    ListCommand.Clear();
                    while (dR.Read())
                    {
                        sRequestCommand = DSToolkitBase.DSUnWithoutHarps(dR.GetValue(0).ToString().Trim());
                        iDealingRequest_Key = int.Parse(dR.GetValue(1).ToString().Trim());
                        //Break a command line into several using the Monitor Splitting Batch Marks - EndBatchBlocks
                        if (sRequestCommand.Contains(DSConstantArea.MarksEndBatchBlocks))
                        {
                            foreach (string strMDS_SqlCommand in DSToolkitBase.DSSplitKeyword(sRequestCommand, DSConstantArea.MarksEndBatchBlocks))
                            {
                                if (strMDS_SqlCommand.Trim() != "") { ListCommand.Add(strMDS_SqlCommand); }
                            }
                        }
                        else
                        {
                            ListCommand.Add(sRequestCommand);
                        }
                    }
                    dR.Close();
                }
                catch
                {
                    // A failure while reading returns false before any status change, leaving the
                    // requests pending.
                    return false;
                }

                try
                {
                    SqlParameter[] sqlparexecut = {
                            new SqlParameter($"@{nameof(Protocols.DealingRequest.RequestRunID)}", SqlDbType.VarChar) {Value = _Instance.Trim()},
                            new SqlParameter($"@{nameof(Protocols.DealingRequest.PID)}", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                            new SqlParameter($"@{nameof(Protocols.DealingRequest.DealingRequest_Key)}", SqlDbType.Int) {Value = iDealingRequest_Key}
                        };
                    // The protocol is set Busy only when its code is below Busy or NULL. Under the
                    // same condition the request is set Busy and Approved, with this PID and
                    // ReturnCommand cleared, so a row already at Busy or beyond is not claimed
                    // again. Errors in this update are ignored.
                    MetaDataSystem.ExecuteNonQuery($@"
                        Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                            SET [ReturnCode] = {(int)DSConstantArea.ReturnCode.Busy}
                             From [DealingProtocol] WHERE {(RefreshControl.DealingProtocolKey > 0 ? $@"
                                {nameof(Protocols.DealingProtocol.DealingProtocol_Key)} = {RefreshControl.DealingProtocolKey}" : $@"
                                TRIM([{nameof(Protocols.DealingProtocol.RefreshRunID)}]) = @{nameof(Protocols.DealingRequest.RequestRunID)} and 
                                (ReturnCode < {(int)DSConstantArea.ReturnCode.Busy} OR ReturnCode IS NULL)")};

                        Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) 
                             SET [ReturnCode] = {(int)DSConstantArea.ReturnCode.Busy},
                                {nameof(Protocols.DealingRequest.Executor_PID)} = @PID,
                                [ReturnCommand] = null,
                                [Status] = {(int)DSConstantArea.WorkTokenStatus.Approved},
                                [UpdatedAt] = Getdate() 
                              From [{nameof(Protocols.DealingRequest)}] 
                                WHERE [{nameof(Protocols.DealingRequest.DealingRequest_Key)}] = @{nameof(Protocols.DealingRequest.DealingRequest_Key)} and 
                                    ({nameof(Protocols.DealingProtocol.ReturnCode)} < {(int)DSConstantArea.ReturnCode.Busy} OR 
                                    {nameof(Protocols.DealingProtocol.ReturnCode)} IS NULL);", MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlparexecut, false);
                }
                catch
                {
                }
            }
            #endregion

            #region EXECUTE REQUEST COMMAND SQL
            //Inicia a execução removendo o retorno para que outro cliente possa consultar sem equivoco o resultado
            bool flagEnd = true;
            // flagEnd starts true and any command error turns it false.
            // flagProcessDealingReturnCode marks the view path, which writes its own final status.
            bool flagProcessDealingReturnCode = false;
            int indexLine = 0;
            string sReturnCommand = "";
            switch (iWorkTokenType)
            {

                #region WorkTokenType.ExecuteRemoteNonQuery
                case (int)DSConstantArea.WorkTokenType.ExecuteRemoteNonQuery:

                    foreach (string strMDS_SqlCommand in ListCommand)
                    {
                        // A command counts as failed only when ExecuteNonQuery returns false and
                        // ExceptionMessage is non-empty; a false result with no message is not
                        // treated as an error. Each error is added to sReturnCommand with the
                        // piece index.
                        if (strMDS_SqlCommand.ToString().Trim() != "" && !ExecuteNonQuery(strMDS_SqlCommand.ToString(), SQLCommandTimeoutSeconds, LogOn, RetryCommand_On, ProcessWait_On, null, bPreCommand: true)
                            && ExceptionMessage != null && ExceptionMessage != "")
                        {
                            Default.DSUtilLog($"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage}", ExceptionMessage + " : " + strMDS_SqlCommand, DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                            flagEnd = false;
                            sReturnCommand += $"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage} : {strMDS_SqlCommand}";
                        }
                        indexLine += 1;
                    }
                    break;

                #endregion

                #region WorkTokenType.ExecuteRemoteScalar
                case (int)DSConstantArea.WorkTokenType.ExecuteRemoteScalar:

                    cmdExec = "";
                    foreach (string strMDS_SqlCommand in ListCommand)
                    {
                        if (strMDS_SqlCommand.ToString().Trim() != "")
                        {
                            // Each result is appended to cmdExec, separated by gAppCstLineSkip;
                            // for example, results 12 and 0 give 12, a line skip, then 0. A
                            // failure returns 0 with ExceptionMessage set and is recorded as an
                            // error. A negative result without a message is neither stored nor
                            // counted as an error.
                            int iReturnValue = ExecuteScalar(strMDS_SqlCommand.ToString(), DSConstantArea.DefaultCommandTimeoutMinutes);
                            if (iReturnValue >= 0 && string.IsNullOrEmpty(ExceptionMessage))
                            {
                                cmdExec += $"{(cmdExec == "" ? "" : DSConstantArea.gAppCstLineSkip)}{iReturnValue}";
                            }
                            else if (ExceptionMessage != null && ExceptionMessage != "")
                            {
                                Default.DSUtilLog($"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage}", ExceptionMessage + " : " + strMDS_SqlCommand, DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                flagEnd = false;
                                sReturnCommand += $"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage} : {strMDS_SqlCommand}";
                            }
                        }
                        indexLine += 1;
                    }
                    break;
                #endregion

                #region WorkTokenType.ExecuteRemoteScalarObj
                case (int)DSConstantArea.WorkTokenType.ExecuteRemoteScalarObj:

                    cmdExec = "";
                    foreach (string strMDS_SqlCommand in ListCommand)
                    {
                        if (strMDS_SqlCommand.ToString().Trim() != "")
                        {
                            // Null results are skipped without an error. A failure returns the
                            // empty string with ExceptionMessage set, which is recorded as an
                            // error rather than stored.
                            object oReturnValue = ExecuteScalar_Obj(strMDS_SqlCommand.ToString(), DSConstantArea.DefaultCommandTimeoutMinutes);
                            if (oReturnValue != null && string.IsNullOrEmpty(ExceptionMessage))
                            {
                                cmdExec += $"{(cmdExec == "" ? "" : DSConstantArea.gAppCstLineSkip)}{oReturnValue.ToString()}";
                            }
                            else if (ExceptionMessage != null && ExceptionMessage != "")
                            {
                                Default.DSUtilLog($"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage}", ExceptionMessage + " : " + strMDS_SqlCommand, DSConstantArea.ETLExecutableName, 50, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                                flagEnd = false;
                                sReturnCommand += $"[DS ERROR: ER404,{DSToolkitBase.LineNumber()},{indexLine}] Remote request failed. try connecting again.{ExceptionMessage} : {strMDS_SqlCommand}";
                            }
                        }
                        indexLine += 1;
                    }
                    break;
                #endregion

                #region WorkTokenType.ExecuteRemoteView
                case (int)DSConstantArea.WorkTokenType.ExecuteRemoteView:

                    // View requests go through DSCViewObject.GetView, which returns JSON text.
                    // flagEnd becomes true if any piece returns text without DS ERROR:, but only
                    // the last piece's JSON is kept. An exception is turned into JSON by
                    // GetJsonError.
                    string sJSonresult = "";
                    flagEnd = false;
                    foreach (string strMDS_SqlCommand in ListCommand)
                    {
                        if (strMDS_SqlCommand.ToString().Trim() != "")
                        {
                            try
                            {
                                sJSonresult = DSCViewObject.GetView(ConnectionStrings, strMDS_SqlCommand.ToString(), DSConstantArea.DefaultCommandTimeoutMinutes);
                                if (sJSonresult != null && !sJSonresult.Contains("DS ERROR:"))
                                {
                                    flagEnd = true;
                                }

                            }
                            catch (Exception iserro)
                            {
                                sJSonresult = DSCViewObject.GetJsonError(iserro);
                            }
                        }
                    }

                    // The final status is Finished on success and -1 on failure. ExecuteRemote
                    // treats a return code of -1 as an error and reports its Return text as
                    // ErrorMsg.
                    int iResultFinalStatus = -1;
                    if (flagEnd)
                    {
                        iResultFinalStatus = (int)DSConstantArea.WorkTokenStatus.Finished;
                    }

                    SqlParameter[] sqlparView = {
                        new SqlParameter("@JsonResult", SqlDbType.NVarChar, -1) {Value = sJSonresult ?? ""}
                    };

                    // Writes the JSON into DealingProtocol.Return and into the Approved
                    // DealingRequest rows of this run and type, with the final status as both
                    // ReturnCode and Status.
                    MetaDataSystem.ExecuteNonQuery($@"
              UPDATE [DealingProtocol] 
                SET ReturnCode = {iResultFinalStatus},
                    [Return] = @JsonResult 
                    From [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                WHERE {(RefreshControl.DealingProtocolKey > 0 ? $@"
                       DealingProtocol_Key = {RefreshControl.DealingProtocolKey}" : $@"
                       [RequestCode] = {(int)DSConstantArea.WorkTokenType.ExecuteRemoteView} and 
                       ProcessRunID = {DSInstanceControl.DSProcessRunID}")};

              Update[DealingRequest]
                    SET[ReturnCode] = {iResultFinalStatus},
                        Executor_PID = {DSConstantArea.EnvrmProcessID},
                        [ReturnCommand] = @JsonResult,
                        [Status] = {iResultFinalStatus},
                        [UpdatedAt] = Getdate()
                    WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID} AND
                        RequestCode = {iWorkTokenType} and [Status] = {(int)DSConstantArea.WorkTokenStatus.Approved};", MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlparView, false);

                    // The view path returns false here whatever its outcome, skipping the closing
                    // updates below; its result is in the rows just written.
                    flagEnd = false;
                    flagProcessDealingReturnCode = true;
                    break;
                    #endregion
            }
            #endregion

            #region ATUALIZA O STATUS DO PROTOCOLO AO TERMINO DA EXECUÇÃO
            if (flagProcessDealingReturnCode) return flagEnd;

            // The agent protocol is closed with Executed or fail_no_retry and the collected error
            // text. The pattern puts the run id inside LIKE wildcards, and an empty Job_Key_Active
            // passes 0.
            DSSocket.ClearAgentProtocol(" % " + _Instance.Trim() + "%", (int)DSConstantArea.WorkTokenType.Map,
                    DSConstantArea.EnvrmDeviceKey, String.IsNullOrEmpty(RefreshControl.Job_Key_Active) ? 0 : int.Parse(RefreshControl.Job_Key_Active),
                        flagEnd ? (int)DSConstantArea.ReturnCode.Executed : (int)DSConstantArea.ReturnCode.fail_no_retry,
                        sReturnCommand);

            //end all command correct
            if (flagEnd && sReturnCommand == "")
            {
                // Success path: every protocol row of this process run and the processed request
                // are closed as Finished. ReturnCommand receives cmdExec when it holds results,
                // otherwise NULL.
                SqlParameter[] sqlparEnd = {
                    new SqlParameter($"@{nameof(Protocols.DealingProtocol.RefreshRunID)}", SqlDbType.VarChar) {Value = _Instance.Trim()},
                    new SqlParameter($"@ProcessRunID", SqlDbType.BigInt) {Value = DSInstanceControl.DSProcessRunID},
                    new SqlParameter($@"@{nameof(Protocols.DealingProtocol.PID)}", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                    new SqlParameter($"@DealingRequest_Key", SqlDbType.Int) {Value = iDealingRequest_Key},
                    new SqlParameter(@"@ReturnCommand", SqlDbType.VarChar) {Value = cmdExec}
                };
                // The CASE turns any return code above fail_no_retry into Executed, keeps codes at
                // or below it, and turns NULL into Executed.
                MetaDataSystem.ExecuteNonQuery($@"-- General Protocol Closing [RequestCode] = {(int)DSConstantArea.WorkTokenType.ExecuteRemoteNonQuery}
                Update [DealingProtocol] 
                                SET [ReturnCode] = CASE WHEN COALESCE(ReturnCode,{(int)DSConstantArea.ReturnCode.None}) > {(int)DSConstantArea.ReturnCode.fail_no_retry} 
                                                    THEN {(int)DSConstantArea.ReturnCode.Executed} 
                                                    else COALESCE(ReturnCode,{(int)DSConstantArea.ReturnCode.Executed})  
                                                    end , 
                                [Status] = {(int)DSConstantArea.WorkTokenStatus.Finished}
                   From [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                        WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID};

                Update [DealingRequest] 
                                SET [ReturnCode] = CASE WHEN COALESCE(ReturnCode,{(int)DSConstantArea.ReturnCode.None}) > {(int)DSConstantArea.ReturnCode.fail_no_retry} 
                                                    THEN {(int)DSConstantArea.ReturnCode.Executed} 
                                                    else 
                                                        COALESCE(ReturnCode,{(int)DSConstantArea.ReturnCode.Executed})  
                                                    end ,
                                [{nameof(Protocols.DealingRequest.Executor_PID)}] = @PID,
                                [ReturnCommand] = {(cmdExec == "" ? "null" : "@ReturnCommand")},
                                [Status] = {(int)DSConstantArea.WorkTokenStatus.Finished},
                                [UpdatedAt] = Getdate() 
                    From [DealingRequest] WITH (ROWLOCK, UPDLOCK) WHERE [{nameof(Protocols.DealingRequest.DealingRequest_Key)}] = @DealingRequest_Key;"
, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlparEnd, false);
            }
            else
            {
                // Failure path: every protocol row of this run gets fail_no_retry and Error
                // status, with the DW404 text plus ExceptionMessage in Return. The Approved
                // requests of this type get the same code and a fixed DW404 ReturnCommand.
                // ExecuteRemote strips that prefix when it reports ErrorMsg.
                SqlParameter[] sqlparErro = {
                    new SqlParameter($"@Return", SqlDbType.VarChar) {Value = $"[DS ERROR: DW404] Remote request failed. try connecting again." + ExceptionMessage},
                    new SqlParameter($"@{nameof(Protocols.DealingProtocol.RefreshRunID)}", SqlDbType.VarChar) {Value = _Instance.Trim()},
                    new SqlParameter($"@{nameof(Protocols.DealingProtocol.PID)}", SqlDbType.Int) {Value = DSConstantArea.EnvrmProcessID},
                    new SqlParameter($"@RequestCode", SqlDbType.Int) {Value = iWorkTokenType},
                    new SqlParameter($"@ReturnCommand", SqlDbType.VarChar) {Value = $"[DS ERROR: DW404,{DSToolkitBase.LineNumber()}] Remote request failed. try connecting again."}
                };
                MetaDataSystem.ExecuteNonQuery($@"
                Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
                    SET {nameof(Protocols.DealingProtocol.ReturnCode)} = {(int)DSConstantArea.ReturnCode.fail_no_retry}, 
                        [{nameof(Protocols.DealingRequest.Status)}] = {(int)DSConstantArea.WorkTokenStatus.Error},
                        [{nameof(Protocols.DealingProtocol.Return)}] = @Return 
                    From [DealingProtocol] 
                        WHERE ProcessRunID = {DSInstanceControl.DSProcessRunID};
                Update [DealingRequest] WITH (ROWLOCK, UPDLOCK) 
                    SET [ReturnCode] = {(int)DSConstantArea.ReturnCode.fail_no_retry},
                        [{nameof(Protocols.DealingRequest.Executor_PID)}] = @PID,
                        [ReturnCommand] = @ReturnCommand,
                        [Status] = {(int)DSConstantArea.WorkTokenStatus.Error},
                        [UpdatedAt] = Getdate()
                    From [DealingRequest] WHERE 
                                {nameof(Protocols.DealingProtocol.ProcessRunID)} = {DSInstanceControl.DSProcessRunID} AND 
                                RequestCode = @RequestCode and 
                                [Status] = {(int)DSConstantArea.WorkTokenStatus.Approved};",
                            MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, sqlparErro, false);

                // The log entry lists this machine's name, the collected errors and the last
                // request text read.
                Default.DSUtilLog($"Execute Remote request ({_Instance.Trim()}) failed. try connecting again!", DSConstantArea.EnvrmFullNam + DSConstantArea.gAppCstLineSkip + sReturnCommand + DSConstantArea.gAppCstLineSkip + sRequestCommand, DSConstantArea.ETLExecutableName, 30, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
            #endregion
            return flagEnd;
        }

        /// <summary>
        /// Result of ExecuteRemote. Status is true only when the protocol reached a return code
        /// above Busy. ErrorMsg holds the remote error text when the code is -1. ProtocolKey is the
        /// DealingProtocol key returned by StartProtocol.
        /// </summary>
        public struct ReturnRemoteRequestObject{
            public bool Status;
            public string ErrorMsg;
            public long ProtocolKey;
        }
        
        /// <summary>
        /// Like ExecuteRemoteNonQuery, but it returns a ReturnRemoteRequestObject and afterwards
        /// polls the protocol row itself for the outcome. Any exception, including one raised while
        /// polling, is swallowed, and the object is returned as filled so far.
        /// </summary>
        public static ReturnRemoteRequestObject ExecuteRemote(this string sNonMDS_SqlCommand, int iTimeout = 0, bool NewInstace = true, bool logable = true, bool Retrytabled = true, bool ProcessWaitat = true, SqlParameter[] paramCollection = null)
        {

            var ReturnObj = new ReturnRemoteRequestObject{ErrorMsg = "", Status = false, ProtocolKey = 0};

            try
            {
                // A blank command or a missing connection string returns Status false, an empty
                // message and key 0.
                if (sNonMDS_SqlCommand.ToString().Trim() == "" || string.IsNullOrEmpty(ConnectionStrings)) return ReturnObj;

                // Restore previous device(Agent) if lost in the environment
                if (string.IsNullOrEmpty(WritingDeviceName))
                {
                    ThisDeviceWork();
                }

                if (!Default.vEntity_LocalExecution && !DSWindowsDevice.IsAgentDeviceOnline(DSUtil.MasterDevicePK, MetaDataSystem.ConnectionStrings))
                {
                    Default.DSUtilLog("Service on the Master device (" + DSUtil.MasterDeviceName + ") is inactive. Request pending service restoration.", "_", DSConstantArea.ETLExecutableName, 1, true, DSLog.gAppFlagDebugO_on);
                    ProcessWaitat = false;
                }

                if (Default.vEntity_LocalExecution)
                {
                    ProcessWaitat = false;
                }

                string _Instance = DSInstanceControl.NewInstance(NewInstace);
                long iInstance = DSInstanceControl.CreateInstance(NewInstace);

                if ( DSLog.gAppFlagDebugO_on && (!sNonMDS_SqlCommand.ToLower().Contains("[zlog_etl]") || sNonMDS_SqlCommand.ToLower().Contains("catch")))
                {
                    Default.DSUtilLog(DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine + DSConstantArea.gAppCstLineSkip + sNonMDS_SqlCommand + DSConstantArea.gAppCstLineSkip + DSConstantArea.SeparatorLine, "_", DSConstantArea.ETLExecutableName, 90, DSLog.gAppFlagDebugO_on, DSLog.gAppFlagDebugO_on);
                }

                bool retorno = true;

                {
                    string sInfo = @"Command Execute Remote Non Query";
                    if (!string.IsNullOrEmpty(DSInstanceControl.WatchDog_Notify))
                    {
                        sInfo = DSInstanceControl.WatchDog_Notify;
                    }

                    Default.DSUtilLog(sInfo, sNonMDS_SqlCommand, DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                    Default.DSUtilLog(sNonMDS_SqlCommand, "", DSConstantArea.ETLExecutableName, 300, DSUL_Debug: DSLog.gAppFlagDebugO_on);
                    WebCommunication web = new WebCommunication();
                    if (ProcessWaitat)
                    {
                        RefreshControl.StartTime = DateTime.Parse(MetaDataSystem.ExecuteScalar_String($"SELECT GETDATE()"));
                    }
                    string _Parameter = $@"-dri {iInstance}";

                    string returnCommand = web.CreateAndStoreWorkToken(_Instance, iInstance, DSUtil.MasterDevicePK, sInfo, sNonMDS_SqlCommand, 
                        (int)DSConstantArea.WorkTokenType.ExecuteRemoteNonQuery, 0L);

                    // The protocol key is kept so the polling below reads that exact
                    // DealingProtocol row.
                    ReturnObj.ProtocolKey = StartProtocol((int)DSConstantArea.WorkTokenType.Map, _Parameter, _Instance, iInstance);
                    if (ProcessWaitat) // awaits the return so that whoever called the method can carry out other procedures
                    {
                        retorno = DSSocket.SocketProcessWaitatEnd(RefreshControl.StartTime, returnCommand, _Instance.Trim(), iInstance, retorno, DSUtil.MasterDevicePK);
                    }
                }

                string[] _Return = null;

                // Up to three polls, one second apart. CONCAT turns a NULL ReturnCode or Return
                // into an empty string, so "5;" splits into code 5 and an empty message. "-1;[DS
                // ERROR: DW404] Remote request failed. try connecting again.Timeout" gives the
                // ErrorMsg Timeout.
                for (int nRetrytabif = 0; nRetrytabif < 3; nRetrytabif++)
                {
                    _Return = MetaDataSystem.ExecuteScalar_String($"SELECT CONCAT([{nameof(Protocols.DealingProtocol.ReturnCode)}], ';', [{nameof(Protocols.DealingProtocol.Return)}]) AS [return_concat] " +
                        $"FROM [{nameof(Protocols.DealingProtocol)}] WHERE {nameof(Protocols.DealingProtocol.DealingProtocol_Key)} = {ReturnObj.ProtocolKey}").ToString().Split(';');

                    if (!string.IsNullOrEmpty(_Return[0]))
                    {
                        // Code -1 marks an error. The text after the first semicolon is kept
                        // without the DW404 prefix, so a message containing its own semicolons is
                        // cut at the first one.
                        if (_Return[0] == "-1")
                        {
                            ReturnObj.ErrorMsg = _Return[1].Replace("[DS ERROR: DW404] Remote request failed. try connecting again.", "");
                            break;
                        }
                        else if (int.Parse(_Return[0]) <= (int)DSConstantArea.ReturnCode.Busy)
                        {
                            // Codes at or below Busy mean the request is still running. A
                            // non-numeric code makes int.Parse throw into the outer catch.
                            System.Threading.Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            // Any code above Busy other than -1 counts as success.
                            ReturnObj.Status = true;
                            break;
                        }
                    }
                    else
                    {
                        // An empty code means the row has no ReturnCode yet, so the method waits
                        // and polls again. After three polls without a final code, Status stays
                        // false.
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch
            {
            }

            return ReturnObj;
        }

    }

}
