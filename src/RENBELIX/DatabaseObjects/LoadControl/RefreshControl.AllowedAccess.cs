/*
 * Serialises loads across processes through ownership columns on [Statement] rows in the metadata
 * database, and builds supporting SQL and bulk-copy mappings for a load. CheckAllowed_access first
 * tries to renew a lock this process run already holds. If that fails, it stamps progress into
 * AgentProtocol and zLog_ObjectStats, then loops on a transactional script that refreshes, claims
 * or takes over a stale lock, sleeping between attempts and looking up the current holder.
 * Ownership is Lock_PID plus ProcessRunID, with a LastRefreshBg heartbeat that counts as stale
 * after ShortCommandTimeout seconds. CheckColumns builds ALTER TABLE batches for missing warehouse
 * columns, AssociatedStatementKeys cleans the key lists used in the lock filters, and
 * DSColumnMapping fills a SqlBulkCopy mapping list.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Blocks until this process owns the [Statement] rows for Statement_Key and the keys in
        /// TablesAssociates, or until it returns early. With the default Statement_Key of 0 the
        /// body does nothing, so the call only stops and restarts the line timers. Debug is only
        /// echoed into log and trace text. Every exception is swallowed, so the caller gets no
        /// signal of whether access was granted.
        /// </summary>
        public static void CheckAllowed_access(int Statement_Key = 0, string CAATableName = "", string TablesAssociates = "",string Debug ="")
        {
            try
            {
                // Paired with LinesClockStart in the finally block, so waiting time is kept out of
                // the line counter on every exit path, early returns included.
                DSTimers.RefreshUpdatedLineCounter.Stop();
                bool bControlVerifyAccess = true;
                string AssociatesDeviceRun = "";
                bool bControlAccess = true;
                bool firsttime = false;
                // Stays true only until the first denial. After that, no further "Access Denied"
                // lines are logged, and the "Access Granted" messages are suppressed as well.
                bool GrantDisplayDebug = true;
                string Load_PID_Concurrency = "";
                // Every statement appended to this batch reads the same @RightNow, so the protocol
                // and stats rows get one shared timestamp.
                string AddOnSQL = "Declare @RightNow DATETIME = GETDATE();";
                // Pause in milliseconds between acquisition attempts in the wait loop.
                int Access_Cycle_Delay_ms = DSConstantArea.DefaultTimeThreadSleep;                                 // try to gain access every XX milliseconds
                // Defaults to the caller's table name. For data-source objects it is replaced by
                // the data source name and the statement name joined with a dot.
                string DataSourceObjectLocked = CAATableName;

                if (Statement_Key > 0)
                {
                    bControlVerifyAccess = false;

                    // Stored in class state before any SQL runs, so it is already set when one of
                    // the fast renewals returns early.
                    LockStatement_Key = Statement_Key;

                    // Reduces the associate list to clean integers. For example, "12; 15,x"
                    // becomes "12,15".
                    string associateKeys = AssociatedStatementKeys(TablesAssociates);

                    // Selects every other statement's rows. With key 7 and associates "12,15" it
                    // gives "Statement_Key NOT IN (7,12,15)". It is used only by the stale-lock
                    // release near the end of the loop.
                    string lockVerification = string.IsNullOrEmpty(associateKeys)
                                                    ? string.Format("Statement_Key <> {0} ", Statement_Key)
                                                    : string.Format("Statement_Key NOT IN ({0},{1}) ", Statement_Key, associateKeys);

                    // Selects this load's own rows. With the same example it gives "Statement_Key
                    // IN (7,12,15)".
                    string lockVerificationUpdate = string.IsNullOrEmpty(associateKeys)
                                                    ? string.Format("Statement_Key = {0} ", Statement_Key)
                                                    : string.Format("Statement_Key IN ({0},{1}) ", Statement_Key, associateKeys);

                    // Fast renewal: if this PID and run already own the rows and the heartbeat is
                    // younger than ShortCommandTimeout/3 seconds, the heartbeat is refreshed and 1
                    // is selected. With a 30-second timeout the window is 10 s, and the integer
                    // division truncates.
                    var controlQuery = string.Format(" -- Access lock verification within the cycle." +
                    @"
                        IF EXISTS
                        (
                            SELECT 1
                            FROM [Statement] WITH (NOLOCK)
                             WHERE {0}  AND
                                          Lock_PID = {1} AND
                                          ProcessRunID = {2} AND 
                                          LastRefreshBg > DATEADD(SECOND, -{3}, GETDATE())
                        )
                        BEGIN
                            UPDATE [Statement]
                                SET LastRefreshBg = GETDATE()
                                WHERE {4};
                            Select 1
                        END" ,
                                    lockVerificationUpdate, DSConstantArea.EnvrmProcessID, DSInstanceControl.DSProcessRunID, (DSConstantArea.ShortCommandTimeout / 3), lockVerificationUpdate);

                    // A renewed lock skips the protocol and stats updates and the whole wait loop.
                    // The finally block still restarts the clock.
                    if (MainConnector.MetaDataSystem.ExecuteScalar(controlQuery) == 1) return;

                    // Same renewal with a wider window of ShortCommandTimeout/2 (15 s for 30).
                    // Both windows are shorter than the full timeout that lets another process
                    // take the rows over, so renewal gets a chance before the lock goes stale.
                    controlQuery = string.Format(" -- Access lock verification within the cycle." +
                    @"
                            IF EXISTS
                            (
                                SELECT 1
                                FROM [Statement] WITH (NOLOCK)
                                 WHERE {0}  AND
                                              Lock_PID = {1} AND
                                              ProcessRunID = {2} AND 
                                              LastRefreshBg > DATEADD(SECOND, -{3}, GETDATE())
                            )
                            BEGIN
                                UPDATE [Statement]
                                    SET LastRefreshBg = GETDATE()
                                    WHERE {4};
                                Select 1
                            END",
                                        lockVerificationUpdate, DSConstantArea.EnvrmProcessID, DSInstanceControl.DSProcessRunID, (DSConstantArea.ShortCommandTimeout / 2), lockVerificationUpdate);

                    if (MainConnector.MetaDataSystem.ExecuteScalar(controlQuery) == 1) return;

                    // Appends a progress heartbeat for AgentProtocol. It targets the single row
                    // AgentProtocolKey when that is positive, and otherwise all open rows of the
                    // entity (End_This_PID null), narrowed to Job_Key_Active.
                    if (!string.IsNullOrEmpty(Job_Key_Active) && Statement_Key == 0)
                        AddOnSQL = $@"{AddOnSQL}
                        UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                        SET [LastRefreshBg] = @RightNow, 
                                        [ReturnCode] = {(int)DSEnum.DSProcessStatus.Progress} , 
                                        [Comment] = null
                             From [AgentProtocol] WHERE {(AgentProtocolKey > 0
                                                            ? $@" [AgentProtocol_Key] = {AgentProtocolKey}"
                                                            : $@"Entity_Key = {Default.vEntity_Key} and End_This_PID is null 
                            {(string.IsNullOrEmpty(Job_Key_Active) ? "" : "and Job_Key = " + Job_Key_Active)}")}";

                    // Stats stamping applies only to data-source objects with a positive ObjectId.
                    // The statement and its data source are looked up in the Default dictionaries
                    // by that id.
                    if (ObjectType == (int)DSEnum.LogObjectsType.DataSource && ObjectId > 0)
                    {
                        DataSourceObjectLocked = string.Format("{0}.{1}",
                                                                        DSToolkitBase.DSQuotMarks(Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_Name),
                                                                        DSToolkitBase.DSQuotMarks(Default.dicStatement[ObjectId.Value].vStatement_Name_Statement));

                        // Default filter for the stats rows: the current process run plus object
                        // id and type.
                        AssociatesDeviceRun = $@"ProcessRunID = {DSInstanceControl.DSProcessRunID}  And
                            [ObjectID] = {ObjectId} And
                            [ObjectType] = {ObjectType}";

                        // When the statement carries a known zLog_ObjectStats key, the filter is
                        // narrowed to that single row. Any failure while reading it is ignored and
                        // leaves the run/object filter in place.
                        try
                        {
                            if (Default.dicStatement[ObjectId.Value].ObjectStats_Key > 0)
                            {
                                AssociatesDeviceRun = $@"[zLog_ObjectStats_Key] = {Default.dicStatement[ObjectId.Value].ObjectStats_Key}";
                            }
                        }
                        catch
                        {
                        }

                        DSSocket.LineTracker($"Lock Table ({Debug}) ({LockStatement_Key}){DataSourceObjectLocked}", DSToolkitBase.LineNumber(), DSLog.Lockup);

                        // Raises Step to at least ProcessAvailable without lowering a higher step.
                        // When Step is beyond ProcessLock, ObjectName shows the awaiting-release
                        // message. The DTSPrepare, DTBegin and UpdatedAt dates are set only where
                        // they are still null. Only rows whose Status is below Complete are
                        // touched.
                        AddOnSQL = $@"{AddOnSQL}    
                       -- DSSocket.Update ObjectStats Step({CAATableName}) 
                        UPDATE [zLog_ObjectStats] WITH (ROWLOCK, UPDLOCK)
                                SET [Step] = {KeepErrorStep($"CASE WHEN ISNULL([Step],{(int)DSEnum.LogStepStatus.Initialize}) > {(int)DSEnum.LogStepStatus.ProcessAvailable}" +
                                                            $"\r\n                                                             THEN ISNULL([Step],{(int)DSEnum.LogStepStatus.Initialize})" +
                                                            $"\r\n                                                             ELSE {(int)DSEnum.LogStepStatus.ProcessAvailable} END")} ,
                                     [ObjectName] = CASE WHEN ISNULL([Step],{(int)DSEnum.LogStepStatus.Initialize}) > {(int)DSEnum.LogStepStatus.ProcessLock}
                                                THEN '{DataSourceObjectLocked}, Awaiting access release...' 
                                                Else [ObjectName]
                                                End , 
                                    [DTSPrepare] = ISNULL([DTSPrepare],@RightNow) ,
                                    [DTBegin] = ISNULL([DTBegin],@RightNow) ,
                                    [UpdatedAt] = ISNULL([UpdatedAt],@RightNow), 
                                    [Status] = {KeepErrorStatus($"{(int)DSEnum.DSProcessStatus.Progress}")}
                                 From [zLog_ObjectStats]
                                    WHERE {AssociatesDeviceRun} and
                                            Status < {(int)DSEnum.DSProcessStatus.Complete};";
                    }

                    // Sends the @RightNow declaration together with whatever protocol and stats
                    // updates were appended, as one batch.
                    if (!string.IsNullOrEmpty(AddOnSQL)) MainConnector.MetaDataSystem.ExecuteNonQuery(AddOnSQL);

                    // Starts as the locked object's name and gains a row-count suffix once Count
                    // is positive.
                    string DescendantUpdaterTableName = DataSourceObjectLocked;
                    // Repeats while the acquisition script reports no ownership and a holder could
                    // still be identified.
                    while (bControlAccess)
                    {
                        // Each pass rebuilds the batch with a fresh @RightNow and its own
                        // transaction.
                        AddOnSQL = "-- Table " + CAATableName + @" Locked  
                        Declare @RightNow DATETIME = GETDATE();
                        BEGIN TRANSACTION;";

                        // The acquisition script runs only for statement-group objects with a
                        // positive id; any other object (a view) has nothing to wait for.
                        if (Default.IsStatementGroupType(ObjectType)
                            && ObjectId > 0)
                        {
                            // The script has three exclusive branches. If this PID and run already
                            // own the rows, only the heartbeat is refreshed. If they are free
                            // (ProcessRunID or LastRefreshBg null), they are claimed, and owner
                            // columns are set only where ProcessRunID is null. If the heartbeat is
                            // stale, they are taken over, with READPAST skipping rows locked by
                            // others. For example, with a 30 s timeout a heartbeat of 12:00:00 is
                            // stale at 12:00:31. EXISTS means one matching row among several keys
                            // is enough, both for a branch and for the returned 1.
                            AddOnSQL += $@"
                        
                       -- Table {CAATableName} Locked 

                             IF EXISTS( SELECT top(1) 1  FROM [Statement] -- WITH (NOLOCK)  
                                    WHERE {lockVerificationUpdate} AND 
                                            Lock_PID = {DSConstantArea.EnvrmProcessID} AND 
                                            ProcessRunID = {DSInstanceControl.DSProcessRunID} ) 
                                UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Just Pinging
                                    SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or 
                                                                    ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                        THEN @RightNow ELSE LastRefreshBg end
                                        From [Statement]  WHERE {lockVerificationUpdate};
                            Else

                                IF EXISTS( SELECT top(1)  1  FROM [Statement] -- WITH (NOLOCK)  
                                                    WHERE {lockVerificationUpdate} AND 
                                                          (ProcessRunID IS NULL OR LastRefreshBg IS NULL))
                                    UPDATE [Statement] WITH (ROWLOCK, UPDLOCK) -- Activating the Lock (object available)
                                        SET [LastRefreshBg] = CASE WHEN ProcessRunID IS NULL or ProcessRunID = {DSInstanceControl.DSProcessRunID}
                                                        THEN @RightNow ELSE ISNULL([LastRefreshBg],@RightNow) end, 
                                            RefreshRunID = CASE WHEN ProcessRunID IS NULL
                                                        THEN '{DSInstanceControl.RunIDInstance_Old}' ELSE RefreshRunID end, 
                                            ProcessRunID = CASE WHEN ProcessRunID IS NULL or LastRefreshBg IS NULL
                                                        THEN {DSInstanceControl.DSProcessRunID} ELSE ProcessRunID end ,
                                            AgentDevice_Key = CASE WHEN ProcessRunID IS NULL
                                                        THEN {DSConstantArea.EnvrmDeviceKey} ELSE AgentDevice_Key end ,
                                            Lock_PID = CASE WHEN ProcessRunID IS NULL
                                                        THEN {DSConstantArea.EnvrmProcessID} ELSE Lock_PID end 
                                    From [Statement]
                                            WHERE {lockVerificationUpdate}

                                Else

                                    IF EXISTS( SELECT 1  FROM [Statement] -- WITH (NOLOCK) 
                                            WHERE {lockVerificationUpdate} 
                                                    AND [LastRefreshBg] is not null 
                                                    AND DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate()) 
                                         UPDATE [Statement]  WITH (ROWLOCK, READPAST, UPDLOCK) -- Stealing for Yourself (obsolete use)
                                            SET [LastRefreshBg] = @RightNow , 
                                                    RefreshRunID = '{DSInstanceControl.RunIDInstance_Old}', 
                                                    [ProcessRunID] = {DSInstanceControl.DSProcessRunID} ,
                                                    AgentDevice_Key = {DSConstantArea.EnvrmDeviceKey} , 
                                                    Lock_PID = {DSConstantArea.EnvrmProcessID} 
                                               From [Statement] 
                                                WHERE {lockVerificationUpdate} 
                                                        AND [LastRefreshBg] is not null 
                                                        AND DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate();
                        COMMIT TRANSACTION;

                        -- Use a CASE expression to directly return locked/unlocked status

                        SELECT CASE 
                                 WHEN EXISTS(
                                       SELECT 1  FROM [Statement] -- WITH (NOLOCK) 
                                            WHERE {lockVerificationUpdate} AND 
                                                    Lock_PID = {DSConstantArea.EnvrmProcessID} AND 
                                                    ProcessRunID = {DSInstanceControl.DSProcessRunID} 
                                       )
                                   THEN 1 -- Locked
                                 ELSE 0  -- Unlocked
                               END AS LockStatus;";

                            // A result of 0 means not owned, which keeps the loop going. A result
                            // of 1 ends it with the lock held.
                            bControlAccess = MainConnector.MetaDataSystem.ExecuteScalar(AddOnSQL) == 0;

                            if (bControlAccess)
                            {
                                // Status text for the UI while the table is held by another
                                // process.
                                RefreshUIDisplay.DSTskEvCpLine = @"         " + CAATableName + " - Another ETL+ is loading this table. Waiting for table release...";

                                // Load_PID_Concurrency still holds the previous pass's lookup, so
                                // the first denial is logged without a holder description. "JOB #
                                // 0", produced when Job_Key is null, is shown as "UI".
                                if (GrantDisplayDebug)
                                    Default.DSUtilLog($@"          Access Denied {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.DSProcessRunID}/{DSConstantArea.EnvrmProcessID}  ({Debug}) {(
                                    string.IsNullOrEmpty(Load_PID_Concurrency) ? "" : ", Another service in '" + Load_PID_Concurrency.Trim().Replace("JOB # 0", "UI") + "'")}",
                                        "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);

                                DSSocket.LineTracker($@"          Access Denied {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.DSProcessRunID}/{DSConstantArea.EnvrmProcessID}  ({Debug}) {(
                                    string.IsNullOrEmpty(Load_PID_Concurrency) ? "" : ", Another service in '" + Load_PID_Concurrency.Trim().Replace("JOB # 0", "UI") + "'")}", DSToolkitBase.LineNumber(), DSLog.Lockup);

                                GrantDisplayDebug = false;

                                // Waits before asking who holds the table and retrying.
                                System.Threading.Thread.Sleep(Access_Cycle_Delay_ms);

                                RefreshUIDisplay.DSTskEvCpLine = @"         " + CAATableName + " - Checking table release...";

                                // Describes the current holder by joining the locked rows to
                                // zLog_ETL on entity and RefreshRunID. The result reads like
                                // "user, JOB # 5  PRID(..) LPID(..) Dev_Key(..).", and the highest
                                // string by descending sort is taken.
                                AddOnSQL = $@"

                                    SELECT TOP 1
                                            [DeviceUserName] + ', JOB # ' + CAST(ISNULL([Job_Key], 0) AS NVARCHAR(30)) +'  PRID('+
                                                        CAST(ISNULL(Statement.[ProcessRunID], 0) AS NVARCHAR(30)) +') LPID('+
                                                        CAST(ISNULL([Lock_PID], 0) AS NVARCHAR(10)) +') Dev_Key('+ 
                                                        CAST(ISNULL([AgentDevice_Key], 0) AS NVARCHAR(10)) +').'
                                    FROM Statement WITH (NOLOCK) 
                                    INNER JOIN zLog_ETL WITH (NOLOCK) 
                                        ON Statement.Entity_Key = zLog_ETL.Entity_Key
                                        AND Statement.RefreshRunID = zLog_ETL.RefreshRunID
                                    WHERE Statement.{lockVerificationUpdate}
                                        AND Statement.RefreshRunID IS NOT NULL
                                    ORDER BY 1 DESC";

                                Load_PID_Concurrency = MainConnector.MetaDataSystem.ExecuteScalar_String(AddOnSQL);

                                if (firsttime)
                                {
                                    firsttime = false;
                                    Default.DSUtilLog($@"          *Load marker, (Sleep) {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.RunIDInstance_Old.Trim()}{(
                                        string.IsNullOrEmpty(Load_PID_Concurrency) ? "" : ", Another service in '" + Load_PID_Concurrency.Trim().Replace("JOB # 0", "UI") + "'")}",
                                        "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);
                                }


                                // If no holder can be found (no RefreshRunID, or no matching
                                // zLog_ETL row), the loop stops even though the last attempt
                                // returned 0.
                                if (string.IsNullOrEmpty(Load_PID_Concurrency)) bControlAccess = false;
                            }

                            // On a lost metadata connection the method returns at once. The
                            // finally block still runs.
                            if (MainConnector.MetaDataSystem.ConnectionFailure) return;

                        }
                        else bControlAccess = false;

                        // Grant messages are written only if no denial was logged earlier in this
                        // call.
                        if (GrantDisplayDebug)
                        {
                            if (bControlVerifyAccess) Default.DSUtilLog($@"          Access Granted {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.DSProcessRunID}/{DSConstantArea.EnvrmProcessID}  ({Debug}) {(
                                string.IsNullOrEmpty(Load_PID_Concurrency) ? "" : ", Another service in '" + Load_PID_Concurrency.Trim().Replace("JOB # 0", "UI") + "'")}",
                                "_", DSConstantArea.ETLExecutableName, 39, true, DSLog.bDebug_on);

                            DSSocket.LineTracker($@"          Access Granted {CAATableName.Trim()},{Statement_Key}, Instance {DSInstanceControl.DSProcessRunID}/{DSConstantArea.EnvrmProcessID}  ({Debug}) {(
                                string.IsNullOrEmpty(Load_PID_Concurrency) ? "" : ", Another service in '" + Load_PID_Concurrency.Trim().Replace("JOB # 0", "UI") + "'")}", DSToolkitBase.LineNumber(), DSLog.Lockup);
                        }

                        // Starts the ping timer while still waiting, or whenever a job key is
                        // active.
                        if (bControlAccess || !string.IsNullOrEmpty(Job_Key_Active)) DSTimers.LoadPingTableON();


                        // Every pass also clears up to 100 stale locks on other statements of the
                        // same entity, skipping rows locked by others via READPAST. For
                        // data-source objects it also writes the progress name into the stats
                        // rows. Failures here are ignored so that they cannot stop the wait loop.
                        try
                        {
                            if (Count > 0)
                            {
                                // Pads the name with DSFSpace(ObjectSpace minus the name length)
                                // and appends the count. For example, Count 12345 shows as "12,345
                                // rows loaded" under a culture with comma grouping.
                                DescendantUpdaterTableName = $"{DataSourceObjectLocked}{DSVariableArea.DSFSpace(ObjectSpace - DataSourceObjectLocked.Length)}{Count:#,##0} rows loaded";
                            }

                            // The zLog_ObjectStats part is added only when AssociatesDeviceRun was
                            // set, that is, only for data-source objects.
                            MainConnector.MetaDataSystem.ExecuteNonQuery($@"
                                -- Table {CAATableName}, releasing other tables (Timeout)... 
                                UPDATE TOP (100) [Statement] WITH  (ROWLOCK, READPAST, UPDLOCK)
                                    SET [LastRefreshBg] = null, RefreshRunID = null ,
                                        ProcessRunID = null,AgentDevice_Key = null,Lock_PID = null 
                                        from [Statement] 
                                            WHERE Entity_Key = {Default.vEntity_Key.Trim()} AND [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {DSConstantArea.ShortCommandTimeout}, LastRefreshBg) < getdate() AND
                                            {lockVerification};GO;
                                    {(string.IsNullOrEmpty(AssociatesDeviceRun) ? "" : $@"
                                -- DSSocket.Update ObjectStats Step({CAATableName}) 
                                UPDATE TOP (100) [zLog_ObjectStats] WITH (ROWLOCK, READPAST, UPDLOCK)
                                    SET [ObjectName] = 
                                                '{DescendantUpdaterTableName}' 
                                    From [zLog_ObjectStats]  
                                    WHERE {AssociatesDeviceRun} and 
                                        Status < {(int)DSEnum.DSProcessStatus.Complete};")}");

                            // Trace line mirroring the progress name written to the stats rows.
                            DSSocket.LineTracker($"          DSSocket.Update ObjectStats Step({CAATableName}) - {DescendantUpdaterTableName}", DSToolkitBase.LineNumber(), DSLog.Lockup);
                        }
                        catch
                        {
                        }
                    }
                }
                return;
            }
            catch

            {
                // Any exception ends the wait silently, so lookup or SQL errors look to the caller
                // like a normal return.
                return;
            }
            finally
            {
                // Restarts the line clock stopped at entry, on every path.
                DSTimers.LinesClockStart();
            }
        }

        /// <summary>
        /// Returns a script that adds missing target columns to the warehouse table, or an empty
        /// string when the table does not exist or no column qualifies. The schema comes from
        /// TargetSchemaName, then the data source's out schema, and finally "dbo".
        /// </summary>
        private static string CheckColumns(DSStatement stmCurr)
        {
            string AlterTableIfObjectExists = string.Empty;

            string Target_Table = DSToolkitBase.DSUnBracket(stmCurr.vStatement_Name_Statement, false);
            string Target_Schema = stmCurr.TargetSchemaName;

            // Fallback to datasource schema if no TargetSchemaName
            Target_Schema = string.IsNullOrEmpty(stmCurr.TargetSchemaName)
                                    ? Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Out_Schema
                                    : stmCurr.TargetSchemaName;

            // Final fallback to 'dbo' 
            if (string.IsNullOrEmpty(Target_Schema))
            {
                Target_Schema = "dbo"; // Default SQL Server schema
            }

            // Names are unbracketed and then re-quoted with QuoteName. For example, schema sales
            // and table Ord]ers give "[sales].[Ord]]ers]".
            string QualifiedTarget = $"{QuoteName(DSToolkitBase.DSUnBracket(Target_Schema, false))}.{QuoteName(Target_Table)}";
            // This literal form is what goes inside the N'...' strings passed to OBJECT_ID.
            string QualifiedTargetLiteral = DSToolkitBase.DSQuotMarks(QualifiedTarget);

            // The probe selects 1 only when a user table ('U') with that name exists in the data
            // warehouse.
            string SourceIDTables = ($@"IF OBJECT_ID(N'{QualifiedTargetLiteral}', N'U') IS NOT NULL Select 1");

            // Use dynamic SQL to check and add the column to the table
            if (MainConnector.DataWarehouse.ExecuteScalar(SourceIDTables) == 1)
            {
                // A column qualifies only if it has both a TargetType and a
                // TargetTypeConvertToAlterTBL and has Ctrl_Exist set.
                foreach (DSStatementColumns jColumn in stmCurr.vStamentColumnsList)
                {
                    if (!string.IsNullOrEmpty(jColumn.TargetType) && !string.IsNullOrEmpty(jColumn.TargetTypeConvertToAlterTBL) && jColumn.Ctrl_Exist)
                    {
                        if (string.IsNullOrEmpty(jColumn.TargetTypeConvertToAlterTBL)) jColumn.TargetTypeConvertToAlterTBL = jColumn.TargetType;

                        string TargetColumn = DSToolkitBase.DSUnBracket(jColumn.TargetColumnName, false);
                       
                        // Each batch re-checks the table and adds the column, typed by TargetType,
                        // only when sys.columns has no column of that name. Each batch ends with
                        // MarksEndBatchBlocks, so the script can be split into separate batches.
                        AlterTableIfObjectExists += $@"
                    IF OBJECT_ID(N'{QualifiedTargetLiteral}', N'U') IS NOT NULL
                    BEGIN
                        IF NOT EXISTS
                        (
                            SELECT 1
                            FROM sys.columns
                            WHERE object_id = OBJECT_ID(N'{QualifiedTargetLiteral}')
                                AND name = N'{DSToolkitBase.DSQuotMarks(TargetColumn)}'
                        )
                        BEGIN
                            ALTER TABLE {QualifiedTarget} 
                                ADD {QuoteName(TargetColumn)} {jColumn.TargetType};
                        END
                    END;{DSConstantArea.MarksEndBatchBlocks}";
                    }
                }
            }
            return AlterTableIfObjectExists;
        }

        /// <summary>
        /// Brackets an identifier and doubles any closing bracket. "a]b" becomes "[a]]b]" and null
        /// becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Splits on ';' and ',', trims, keeps entries that parse as int and rejoins them with
        /// commas. For example, " 4 ;abc, 9" gives "4,9". Duplicates are kept, and null or empty
        /// input gives an empty string.
        /// </summary>
        private static string AssociatedStatementKeys(string tablesAssociates)
        {
            if (string.IsNullOrEmpty(tablesAssociates)) return string.Empty;

            return string.Join(",", tablesAssociates
                .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(k => k.Trim())
                .Where(k => int.TryParse(k, out _))
                .Select(k => int.Parse(k)));
        }
        /// <summary>
        /// Looks up the stats row of this process run for the given object id and type. With no
        /// ORDER BY, the server decides which row is returned when several match.
        /// </summary>
        private static int GetStatementObjectStats_Key(int ObjId, int ObjTp)
        {
            DSSocket.LineTracker($@"Get Statement Object Stats Key ({ObjTp}.{ObjId})", DSToolkitBase.LineNumber(), false);

            return MainConnector.MetaDataSystem.ExecuteScalar($@"-- Get Statement Key Anchor (ObjectStats)
                    SELECT top 1 [zLog_ObjectStats_Key] FROM [zLog_ObjectStats] WITH (NOLOCK)
                            WHERE
                                ProcessRunID = {DSInstanceControl.DSProcessRunID} And 
                                [ObjectID] = {ObjId} And 
                                [ObjectType] = {ObjTp};");
        }

        /// <summary>
        /// Returns false, leaving the list unchanged, only when the statement has no columns.
        /// Otherwise it adds mappings and returns true even if nothing was added. Nominal mappings
        /// come first, then the key columns named in the control text.
        /// </summary>
        public static bool DSColumnMapping(DSStatement stmCurr, ref List<SqlBulkCopyColumnMapping> bulkCopyColumnList,
                                            string Statement_Command, string Statement_Control)
        {
            if (stmCurr.vStamentColumnsList.Count > 0)
            {
                Default.DSUtilLog(@"Active nominal column mapping",
                    "_",
                    DSConstantArea.ETLExecutableName, 50,
                    false, DSLog.bDebug_Mapping);

                // Nominal Bulk copy Link
                foreach (DSStatementColumns stmCol in stmCurr.vStamentColumnsList)
                {
                    if (stmCol.Ctrl_Exist)
                    {
                        // Maps the bracketed source name to the bracketed target name.
                        SqlBulkCopyColumnMapping ColMapping = new SqlBulkCopyColumnMapping(@DSToolkitBase.DSBracket(stmCol.SourceColumnName),
                                                                                @DSToolkitBase.DSBracket(stmCol.TargetColumnName));

                        // Skips a source column already mapped. The comparison is made on
                        // bracketed names with case-sensitive Equals.
                        if (!bulkCopyColumnList.Any(f => DSToolkitBase.DSBracket(f.SourceColumn).Equals(DSToolkitBase.DSBracket(stmCol.SourceColumnName))))
                        {
                            bulkCopyColumnList.Add(ColMapping);
                        }
                    }
                }

                //Key columns
                try
                {
                    // Key columns are added only when the command text contains the control text.
                    // A null command or control text throws here, the exception is ignored, and
                    // only the nominal mappings remain.
                    if (Statement_Command.Contains(Statement_Control))
                    {
                        try
                        {
                            // The union id column maps to itself when its name appears in the
                            // control text. These key additions are not checked for duplicates.
                            if (!string.IsNullOrEmpty(Load_Name_Column_UnionID)
                                && Statement_Control.Contains(Load_Name_Column_UnionID))
                            {
                                SqlBulkCopyColumnMapping ColMapping = new SqlBulkCopyColumnMapping(
                                    @DSToolkitBase.DSBracket(Load_Name_Column_UnionID),
                                    @DSToolkitBase.DSBracket(Load_Name_Column_UnionID));

                                bulkCopyColumnList.Add(ColMapping);
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            // Same rule as above for the entity id column. Each key column has its
                            // own try block, so one failure does not prevent the others.
                            if (!string.IsNullOrEmpty(Load_Name_Column_EntityID)
                                && Statement_Control.Contains(Load_Name_Column_EntityID))
                            {
                                SqlBulkCopyColumnMapping ColMapping = new SqlBulkCopyColumnMapping(
                                    @DSToolkitBase.DSBracket(Load_Name_Column_EntityID),
                                    @DSToolkitBase.DSBracket(Load_Name_Column_EntityID));

                                bulkCopyColumnList.Add(ColMapping);
                            }
                        }
                        catch
                        {
                        }
                        //Key columns
                        try
                        {
                            // Same rule again for the transformed id column.
                            if (!string.IsNullOrEmpty(Load_Name_Column_TransformedID)
                                && Statement_Control.Contains(Load_Name_Column_TransformedID))
                            {
                                SqlBulkCopyColumnMapping ColMapping = new SqlBulkCopyColumnMapping(
                                    @DSToolkitBase.DSBracket(Load_Name_Column_TransformedID),
                                    @DSToolkitBase.DSBracket(Load_Name_Column_TransformedID));
                                bulkCopyColumnList.Add(ColMapping);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }

                // True means the statement had columns, not that any mapping was added.
                return true;
            }
            return false;
        }
    }
}
