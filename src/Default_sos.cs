/*
 * Coordinates exclusive access to statement rows among processes, writes local text logs, finishes
 * an upgrade, rebuilds column-mapping lists and reports exceptions. CheckAllowed_access loops on
 * one SQL batch until this process holds the lock columns of the Statement rows. The lock columns
 * are LastRefreshBg, RefreshRunID, ProcessRunID, AgentDevice_Key and Lock_PID. While it waits it
 * logs who holds the rows and updates the UI line. Afterwards it clears locks of the same entity
 * that have gone stale. It reads shared state from DatabaseObjects.LoadControl.RefreshControl,
 * dicStatement, DSInstanceControl and DSConstantArea. DSDebugMode and DSlogNow append to log files
 * and retry on failure. DSPopulateColumnList drives the DSCMapping steps for each statement of a
 * data source.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.UI;
using System.Windows.Forms;
using Label = System.Windows.Forms.Label;

namespace EvveRo
{
    public static partial class Default
    {
        /// <summary>
        /// Refresh API code is checking for possible active Refresh
        /// RefreshRunID will be set, when active.
        /// </summary>
        public static void CheckAllowed_access(int Statement_Key = 0, string CAATableName = "", string TablesAssociates = "")
        {
            string SQLCommand = "";
            string ObjectStatsFilter = "";
            // The same run ID is bound twice: trimmed for comparisons against Trim(RefreshRunID),
            // and untrimmed as the value written into RefreshRunID when a lock is taken.
            SqlParameter[] parameters = { new SqlParameter("@RefreshRunID", SqlDbType.VarChar) { Value = DSInstanceControl.RunIDInstance_Old.Trim() },
                                          new SqlParameter("@FRefreshRunID", SqlDbType.VarChar) { Value = DSInstanceControl.RunIDInstance_Old } };
            // With a key of zero or less nothing happens at all, so callers get no lock, no wait
            // and no stale-lock cleanup.
            if (Statement_Key > 0 )
            {
                // Records the key being locked in the shared refresh control, so other code can
                // see which statement this process is waiting on or holds.
                DatabaseObjects.LoadControl.RefreshControl.LockStatement_Key = Statement_Key;
                // Line breaks are replaced because the name is embedded in single-line "--" SQL
                // comments, where a newline would end the comment and leave the rest as live SQL.
                string SafeTableName = (CAATableName ?? "").Replace("\r", " ").Replace("\n", " ");
                // SQLCommand2 selects the rows to lock; SQLCommand1 is its complement, used later
                // to release stale locks on every other statement of the entity.
                string SQLCommand1 = $"Statement_Key <> {Statement_Key} ";
                string SQLCommand2 = $"Statement_Key = {Statement_Key} ";
                if (!string.IsNullOrEmpty(TablesAssociates))
                {
                    // Keeps only digits, ';' and ',', turns ';' into ',', and drops empty entries.
                    // For example "12; 34,,x5" becomes "12,34,5", so the filter becomes
                    // "Statement_Key IN (7,12,34,5)" for key 7. A list that reduces to nothing
                    // leaves the single-key filters in place.
                    string AssociatesList = string.Join(",", Regex.Replace(TablesAssociates, "[^0-9;,]", "").Replace(";", ",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    if (AssociatesList.Length > 0)
                    {
                        SQLCommand1 = $"Statement_Key NOT IN ({Statement_Key},{AssociatesList}) ";
                        SQLCommand2 = $"Statement_Key IN ({Statement_Key},{AssociatesList}) ";
                    }
                }

                // SomethingStrange stays true while the rows are not ours. showlog makes the
                // "Access Denied" line appear only on the first failed pass. whoIs holds the last
                // reported holder.
                bool SomethingStrange = true;
                bool FirstPass = false;
                bool showlog = true;
                string whoIs = "";
                // The retry delay starts at the default and shrinks on each failed pass; see the
                // adjustment after the sleep.
                int TimeThreadSleep = DSConstantArea.DefaultTimeThreadSleep;
                // Each pass rebuilds and runs the whole batch, so the ping, acquire and takeover
                // checks are re-evaluated against the current row state every time.
                while (SomethingStrange)
                {
                    // @RightNow gives every update in the batch the same timestamp. The
                    // transaction groups the stats update with the lock updates.
                    SQLCommand = $@"-- Table {SafeTableName} Locked  
                        Declare @RightNow DATETIME = GETDATE();
                        BEGIN TRANSACTION;";

                    if (!string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active) && Statement_Key == 0)
                    {
                        SQLCommand += $@"
                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [LastRefreshBg] = @RightNow, [ReturnCode] = {1} , [Comment] = null
                             From [AgentProtocol] WHERE {(DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey > 0 ? $" [AgentProtocol_Key] = {DatabaseObjects.LoadControl.RefreshControl.AgentProtocolKey}" : "Entity_Key = " + vEntity_Key + @" and End_This_PID is null 
                            " + (string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active) ? "" : "and Job_Key = " + DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active))}";
                    }
                    // Progress stats are only touched for object type 1 with a positive object ID.
                    if (DatabaseObjects.LoadControl.RefreshControl.ObjectType == 1 && DatabaseObjects.LoadControl.RefreshControl.ObjectId is int ObjectId && ObjectId > 0)
                    {
                        // The default filter matches on run ID, object ID and type.
                        ObjectStatsFilter = $@"Trim(RefreshRunID) = @RefreshRunID  And 
                            [ObjectID] = {DatabaseObjects.LoadControl.RefreshControl.ObjectId} And 
                            [ObjectType] = {DatabaseObjects.LoadControl.RefreshControl.ObjectType}";
                        // A missing dictionary entry throws here. The empty catch keeps the
                        // run/object filter in that case.
                        try
                        {
                            // When the statement already knows its stats row key, that key is used
                            // as a narrower filter instead.
                            if (dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].ObjectStats_Key > 0)
                            {
                                ObjectStatsFilter = $"[zLog_ObjectStats_Key] = {dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].ObjectStats_Key}";
                            }
                        }
                        catch {}

                        // Step is raised to at least 2 and never lowered. The "Awaiting access
                        // release..." name is shown only when Step is already above 3. Timestamps
                        // are set only if still null. Only open rows (Status < 2) of this device
                        // are changed.
                        SQLCommand += $@"
                       -- DSSocket.Update ObjectStats Step({SafeTableName}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Step] = CASE WHEN COALESCE([Step],0) > 2
                                                THEN COALESCE([Step],0) 
                                                Else 2
                                                End , 
                                                [ObjectName] = CASE WHEN COALESCE([Step],0) > 3
                                                THEN {(dicStatement.ContainsKey(ObjectId) ? $"'{DSQuotMarks(dicStatement[ObjectId].vStatement_Name_Statement.Trim())}, Awaiting access release...'" : "[ObjectName]")} 
                                                Else [ObjectName]
                                                End , 
                                                [DTSPrepare] = COALESCE([DTSPrepare],@RightNow) ,
                                                [DTBegin] = COALESCE([DTBegin],@RightNow) ,
                                                [UpdatedAt] = COALESCE([UpdatedAt],@RightNow), 
                                                Status = 1
                                 From [zLog_ObjectStats]  WHERE {ObjectStatsFilter} and Status < 2 and [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} ;";
                    }
                    // This is the lock protocol, and the first matching branch wins. (1) If any
                    // target row is already held by this PID and run, it only refreshes
                    // LastRefreshBg as a heartbeat. (2) Otherwise, if some row is unowned or has
                    // no timestamp, it claims unowned rows; ProcessRunID is also taken where the
                    // timestamp is null. (3) Otherwise, rows whose heartbeat is older than
                    // ShortCommandTimeout seconds are taken over outright. The final SELECT
                    // returns 1 if any target row is now held by this PID and run.
                    SQLCommand += $@"
                        
                       -- Table {SafeTableName} Locked 

                         IF EXISTS( SELECT top(1) 1  FROM [Statement] WITH (NOLOCK)  WHERE {SQLCommand2} AND Lock_PID = {DSConstantArea.EnvrmProcessID} AND ProcessRunID = {DSInstanceControl.DSProcessRunID} ) 
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Just Pinging
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                    THEN @RightNow ELSE LastRefreshBg end
                                    From [Statement]  WHERE {SQLCommand2};
                        Else
                         IF EXISTS( SELECT top(1)  1  FROM [Statement] WITH (NOLOCK)  WHERE {SQLCommand2} AND (ProcessRunID IS NULL OR LastRefreshBg IS NULL))
                            UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Activating the Lock (object available)
                                SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                                THEN @RightNow ELSE COALESCE([LastRefreshBg],@RightNow) end, 
                                    RefreshRunID = CASE WHEN ProcessRunID IS NULL
                                                THEN @FRefreshRunID ELSE RefreshRunID end, 
                                    ProcessRunID = CASE WHEN ProcessRunID IS NULL or LastRefreshBg IS NULL
                                                THEN {DSInstanceControl.DSProcessRunID} ELSE ProcessRunID end ,
                                    AgentDevice_Key = CASE WHEN ProcessRunID IS NULL
                                                THEN {DSConstantArea.EnvrmDeviceKey} ELSE AgentDevice_Key end ,
                                    Lock_PID = CASE WHEN ProcessRunID IS NULL
                                                THEN {DSConstantArea.EnvrmProcessID} ELSE Lock_PID end 
                            From [Statement] WHERE {SQLCommand2}
                        Else
                         IF EXISTS( SELECT 1  FROM [Statement] WITH (NOLOCK) WHERE {SQLCommand2} AND [LastRefreshBg] is not null 
                                    AND DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate()) 
                             UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Stealing for Yourself (obsolete use)
                                    SET [LastRefreshBg] = @RightNow , RefreshRunID = @FRefreshRunID , ProcessRunID = {DSInstanceControl.DSProcessRunID} ,
                                            AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} , Lock_PID = {DSConstantArea.EnvrmProcessID} 
                                       from [Statement] WHERE {SQLCommand2} AND
                                            [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate();
                        COMMIT TRANSACTION;

                        -- Use a CASE expression to directly return locked/unlocked status

                        SELECT CASE 
                                 WHEN EXISTS(
                                       SELECT 1  FROM [Statement] WITH (NOLOCK) 
                                            WHERE {SQLCommand2}
                                                AND Lock_PID = {DSConstantArea.EnvrmProcessID} AND ProcessRunID = {DSInstanceControl.DSProcessRunID} 
                                       )
                                   THEN 1 -- Locked
                                 ELSE 0  -- Unlocked
                               END AS LockStatus;";

                    // A result of 0 means the rows are still held by someone else, so the loop
                    // repeats; 1 ends the wait.
                    SomethingStrange = (DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(SQLCommand, parameters) == 0);
                    if (SomethingStrange)
                    {
                        DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = $"         {CAATableName} - Another ETL+ is loading this table. Waiting for table release...";
                        // Only the first denial is logged. Clearing showlog also marks that a wait
                        // happened, which later triggers the "Access Granted" line.
                        if (showlog)
                        {
                            DSUtilLog($"          Access Denied {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                        }
                        showlog = false;
                        // The delay drops by 50 after each sleep and resets once it falls under
                        // 100. With a default of 300, the sleeps would be 300, 250, 200, 150, 100,
                        // then 300 again.
                        Thread.Sleep(TimeThreadSleep); // give try the table for release...
                        DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = $"         {CAATableName} - Checking table release...";
                        TimeThreadSleep -= 50;
                        if (TimeThreadSleep < 100)
                        {
                            TimeThreadSleep = DSConstantArea.DefaultTimeThreadSleep;
                        }

                        // Finds a description of the current holder: the user name plus job key,
                        // taken from the zLog_ETL row with the same entity and run ID. The result
                        // is joined only to the log text, and "JOB # 0" is shown as "UI".
                        SQLCommand = $@"
                                    SELECT TOP 1
                                            [DeviceUserName] + ', JOB # ' + CAST(COALESCE([Job_Key], 0) AS NVARCHAR(30))
                                    FROM Statement WITH (NOLOCK) 
                                    INNER JOIN zLog_ETL WITH (NOLOCK) 
                                        ON Statement.Entity_Key = zLog_ETL.Entity_Key
                                        AND Statement.RefreshRunID = zLog_ETL.RefreshRunID
                                    WHERE Statement.{SQLCommand2}
                                        AND Statement.RefreshRunID IS NOT NULL
                                    ORDER BY 1 DESC";
                        whoIs = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar_String(SQLCommand);
                        if (FirstPass)
                        {
                            FirstPass = false;
                            DSUtilLog($"          *Load marker, (Sleep) {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                        }

                        // If no holder can be identified through zLog_ETL, waiting stops and the
                        // method proceeds as if access were granted, without holding the lock.
                        if (string.IsNullOrEmpty(whoIs))
                        {
                            SomethingStrange = false;
                        }
                    }

                    // On a lost connection the method returns immediately, skipping the ping timer
                    // and the stale-lock release below.
                    if (DatabaseObjects.MainConnector.MetaDataSystem.ConnectionFailure) { return; }
                }
                // Logged only if at least one denial occurred, pairing with the single "Access
                // Denied" line.
                if (!showlog)
                {// Loging when Access is Denied
                    DSUtilLog($"          Access Granted {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(string.IsNullOrEmpty(whoIs) ? "" : ", Another service in '" + whoIs.Trim().Replace("JOB # 0", "UI") + "'")}", "_", gAppCnstETLProdNam, 39, true, DSLog.bDebug_on, false);
                }
                // Turns on the periodic ping, which keeps LastRefreshBg fresh while work
                // continues.
                if (SomethingStrange || !string.IsNullOrEmpty(DatabaseObjects.LoadControl.RefreshControl.Job_Key_Active))
                {
                    DSTimers.LoadPingTableON();
                }

                try
                {
                    // Clears lock columns on other statements of the same entity whose heartbeat
                    // exceeded ShortCommandTimeout, so abandoned locks do not block later runs.
                    // When stats were updated, it also restores the plain statement name in place
                    // of the "awaiting" text.
                    SQLCommand = $@"
                                -- Table {SafeTableName}, releasing other tables (Timeout)... 
                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK)
                                    SET [LastRefreshBg] = null, RefreshRunID = null ,
                                        ProcessRunID = null,AgentDevice_Key = null,Lock_PID = null 
                                        from [Statement]  
                                            WHERE Entity_Key = {vEntity_Key.Trim()} AND [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate() AND
                                            {SQLCommand1};
                                    {(string.IsNullOrEmpty(ObjectStatsFilter) ? "" : $@"
                                -- DSSocket.Update ObjectStats Step({SafeTableName}) 
                                UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                    SET [ObjectName] = 
                                                '{DSQuotMarks(dicStatement[DatabaseObjects.LoadControl.RefreshControl.ObjectId.Value].vStatement_Name_Statement.Trim())}' 
                                    From [zLog_ObjectStats]  WHERE {ObjectStatsFilter} and Status < 2 and [AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey};")}
                                ";

                    // Any failure here, including a missing dicStatement entry while building the
                    // text, is swallowed and the release is skipped.
                    _ = DatabaseObjects.MainConnector.MetaDataSystem.ExecuteNonQuery(SQLCommand, parameters: parameters);
                }
                catch { }
            }
        }

        /// <summary>
        /// Completes an upgrade. It saves parameters, removes the upgrade executable, logs, makes
        /// sure the agent service runs, and then exits the application.
        /// </summary>
        public static void SRV_Update_Confirm()
        {
            DSCParameters.SaveParameters();
            // The upgrade program's path is derived by replacing "<process name>.exe" in this
            // executable's path with "ETL+ upgrade.exe".
            string Confirmed = Application.ExecutablePath.Replace(Process.GetCurrentProcess().ProcessName.ToString() + ".exe", "ETL+ upgrade.exe");
            // Waits one and a half default sleep periods before deleting, giving the upgrade
            // program time to release its file.
            Thread.Sleep((int)((1.5 * DSConstantArea.DefaultTimeThreadSleep)));
            try
            {
                // A failed delete is logged as an error, but the flow continues.
                SafeFileDelete(Confirmed);
            }
            catch (Exception ex)
            {
                DSUtilLog("[DS ERROR : UPG 0010] " + gAppEnv_DeviceUserName + ": upgrade failed! (" + gAppCnstETLVersion + ")", GetExceptionInformation(ex).ToString(), gAppCnstETLProdNam, 1, true, false, true);
            }
            // The success line is written even when the delete above failed.
            DSUtilLog(gAppEnv_DeviceUserName + ": ETL+ upgraded successfully completed.", "", gAppCnstETLProdNam, 39, true, false, true);
            if (!DSAgentServiceControl.CheckIfAgentServiceIsRunning())
            {
                DSAgentServiceControl.StartWindowsService();
            }
            // The process ends here, so nothing after this call runs.
            ETLExit();
        }

        /// <summary>
        /// Appends a line to the debug log file and returns true once written. It also returns true
        /// when there is nothing to do: local text logging is off or the text is blank. After 50
        /// failed attempts it returns false.
        /// </summary>
        public static bool DSDebugMode(this string stringCommand)
        {
            if (!DSLog.bWriteLocalTXT || string.IsNullOrEmpty(stringCommand.ToString().Trim()))
            {
                return true;
            }
            int passe = 0;
            bool FgPrinter = false;
            // Derives the debug file from the main log name; for example "ETL .txt" becomes
            // "ETL.txt" and then "ETL_Debug.txt".
            string LoggingFile = FileNmAttLOG.Replace(" .txt", ".txt").Replace(".txt", "_Debug.txt");
            // At most 50 attempts are made. Each success breaks out of the loop at once.
            for (int Index1 = 0; Index1 < 50; Index1++)
            {
                try
                {
                    passe++;
                    using (FileStream fileStream = new FileStream(GetSafePath(LoggingFile), FileMode.Append))
                    using (StreamWriter Flog = new StreamWriter(fileStream))
                    {
                        // The timestamp is added only if the text does not already start with
                        // today's date. Because the prefixed text is kept, a retry does not add a
                        // second timestamp.
                        if (!stringCommand.StartsWith(DateTime.Now.ToString("yyyy-MM-dd ")))
                        {
                            stringCommand = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "   " + stringCommand;
                        }
                        Flog.WriteLine(stringCommand);
                        FgPrinter = true;
                    }
                }
                catch (ThreadAbortException) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue; }
                catch (Exception ex)
                {
                    // Access-related errors are spotted by text: the words "acesso" or "access",
                    // or the log file's name, in the exception details.
                    string textEx = GetExceptionInformation(ex).ToString();
                    if (textEx.ToLower().Contains("acesso") || textEx.ToLower().Contains("access") || textEx.ToLower().Contains(LoggingFile.ToLower()))
                    {
                        // If the file is missing, the working directory setup is redone before
                        // retrying.
                        if (!File.Exists(LoggingFile))
                        {
                            SetPathDirectoryWork();
                        }
                        // passe is reset on every access error, so these errors keep being retried
                        // within the 50-attempt limit.
                        if (passe < 3)
                        {
                            passe = 0;
                            continue;
                        }
                        return FgPrinter;
                    }
                    // Any other error waits one default sleep period and tries again.
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue;
                }
                if (FgPrinter)
                {
                    break;
                }
                Thread.Sleep((int)((1.5 * DSConstantArea.DefaultTimeThreadSleep)));
            }
            return FgPrinter;
        }

        /// <summary>
        /// Appends a line to the main log file. FgPrinter acts as an on/off switch on entry and as
        /// the success flag on return. Passing false, or blank text, returns true without writing.
        /// </summary>
        public static bool DSlogNow(this string stringCommand, bool FgPrinter)
        {
            if (!FgPrinter || string.IsNullOrEmpty(stringCommand.ToString().Trim()))
            {
                return true;
            }
            // FgPrinter is reused from here on to record whether the write succeeded.
            FgPrinter = false;
            int passe = 0;
            for (int Index1 = 0; Index1 < 50; Index1++)
            {
                try
                {
                    passe++;
                    using (FileStream fileStream = new FileStream(GetSafePath(FileNmAttLOG), FileMode.Append))
                    using (StreamWriter Flog = new StreamWriter(fileStream))
                    {
                        // Unlike DSDebugMode, the text is written as given, with no timestamp
                        // added.
                        Flog.WriteLine(stringCommand);
                        FgPrinter = true;
                    }
                }
                catch (OverflowException) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue; }
                catch (ThreadAbortException) { Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue; }
                catch (Exception ex)
                {
                    string textEx = GetExceptionInformation(ex).ToString();
                    // The same text-based test for access errors, here matching "acess", "access"
                    // or the main log file's name.
                    if (textEx.ToLower().Contains("acess") || textEx.ToLower().Contains("access") || textEx.ToLower().Contains(FileNmAttLOG.ToLower()))
                    {
                        // The working directory setup is redone on every access error, whether or
                        // not the file exists.
                        SetPathDirectoryWork();
                        if (passe < 3)
                        {
                            passe = 0;
                            continue;
                        }
                        return FgPrinter;
                    }
                    Thread.Sleep(DSConstantArea.DefaultTimeThreadSleep); continue;
                }
                if (FgPrinter)
                {
                    break;
                }
                Thread.Sleep((int)((1.5 * DSConstantArea.DefaultTimeThreadSleep)));
            }
            return FgPrinter;
        }

        /// <summary>
        /// Dictionary Process (Mapping) List Columns
        /// </summary>
        /// <param name="DataSource_Key"></param>
        public static void DSPopulateColumnList(int DataSource_Key)
        {
            // Column lists are rebuilt only for data sources that have dictionary metadata;
            // otherwise the method does nothing.
            if (!string.IsNullOrEmpty(dicDataSource[DataSource_Key].vDataSource_DictionaryMetadada))
            {
                // Iterates a snapshot of the data source's statements taken by ToList, so the
                // dictionary can change during mapping without breaking the loop.
                foreach (DSStatement Item in dicStatement.Values.Where(s => s.vStatement_DataSource_Key == DataSource_Key).ToList())
                {
                    DSStatement Statement = Item;
                    if (Statement.vStatement_DataSource_Key == DataSource_Key)
                    {
                        // Shows the statement being processed on the UI progress line.
                        DatabaseObjects.LoadControl.RefreshUIDisplay.DSTskEvCpLine = Statement.vStatement_Name_Statement;
                        // Statements that already have a control column list are left untouched.
                        if (string.IsNullOrEmpty(Statement.Work_CtrlColumnSList))
                        {
                            // The remap-reset flag is set so the mapping steps below rebuild
                            // rather than reuse the mapping.
                            Statement.Work_Ctrl_RemapReset = true; // Force remapping in a moment...
                            if (string.IsNullOrEmpty(Statement.Work_CtrlColumnSList))
                            {
                                // The light form of the SQL is computed from the full statement
                                // only when not cached. It then becomes the load statement and the
                                // temporary statement as well.
                                Statement.Work_StatementTemp = Statement.Work_LoadStatement = Statement.vStatement_SQLStatement_Light = string.IsNullOrEmpty(Statement.vStatement_SQLStatement_Light) ? DSCMapping.Light_Statement(Statement.vStatement_SQLStatement) : Statement.vStatement_SQLStatement_Light;
                            }
                            // The backup stays empty unless the list is built in the branch below.
                            // It is the fallback if polishing and validation empty the list.
                            string Backup_Work_CtrlColumnSList = string.Empty;
                            // An empty column list means the statement's columns were never
                            // loaded, so they are derived from the load statement and the mapping
                            // is persisted.
                            if (Statement.vStamentColumnsList.Count == 0)
                            {// it was not loaded - maybe the table is new - so there is no such list avaliable...
                                DSUtilLog("              *1  Dictionary statement Column (ColumnsList)is null.", "_", Default.gAppCnstETLProdNam, 39, false, DSLog.bDebug_Mapping, false);
                                Statement.Work_CtrlColumnSList = DSCMapping.GetColumnList_byStatement(Statement.Work_LoadStatement, Statement);
                                Backup_Work_CtrlColumnSList = Statement.Work_CtrlColumnSList;
                                // Both flags are set so NMappingTable forces a full remap and
                                // writes it to the dictionary. They are cleared right after, so
                                // later code does not remap again.
                                Statement.Work_Ctrl_Remapping = Statement.Work_Ctrl_RemapReset = true; // Persist it all! (Force Dictionary Remapping)
                                // Passed by ref, so NMappingTable may replace the local Statement.
                                // The calls after it then work on whatever object it left there.
                                DSCMapping.NMappingTable(ref Statement, true); // Reload Dictionary Mapping (Persist in Dictionary)
                                Statement.Work_Ctrl_Remapping = Statement.Work_Ctrl_RemapReset = false;
                            }

                            // Polishes the control column list. Validation against the load
                            // statement runs only when the statement has known columns.
                            DSCMapping.PolishingCtrlColumn(Statement, false);
                            if (Statement.vStamentColumnsList.Count > 0)
                            {
                                ValidCtrColumnLst(Statement, Statement.Work_LoadStatement);
                            }

                            // If the list ended up empty, the backup is restored, which may itself
                            // be empty, and the control columns are cleared.
                            if (string.IsNullOrEmpty(Statement.Work_CtrlColumnSList))
                            {
                                Statement.Work_CtrlColumnSList = Backup_Work_CtrlColumnSList;
                                DSCMapping.ClearCtrlColumn(Statement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs an exception at level 1. showMessage is passed through to DSUtilLog.
        /// </summary>
        public static void DSUtilError(this Exception error, bool showMessage = true)
        {
            DSUtilLog("DS Error [ 104," + error.StackTrace.Substring(error.StackTrace.LastIndexOf(' ')) + "]" + error.Message + "\n" + error.Source + "\n" + error.StackTrace, "_", gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, true, showMessage);
        }
    }
}
