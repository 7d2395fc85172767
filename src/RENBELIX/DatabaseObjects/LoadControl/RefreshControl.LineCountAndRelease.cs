/*
 * Reports refresh progress and releases statement locks for the load-control part of
 * RefreshControl. UpdateLineCount reads the current statement's refresh step and picks a row
 * count, either from the statement record or by counting the _Temp, _Temp2 or _TempClone staging
 * tables. It then writes a caption to RefreshUIDisplay and, on step 1 with a stats key, sends it
 * through DSSocket.Updtline; the static Count field holds the last count shown, so an unchanged
 * count is not sent again. ReleaseAccess_Allowed nulls the lock columns of Statement rows, chosen
 * either by statement keys or by the current run. When no statement lock is held, it also frees
 * rows whose locking process has gone or whose lock is older than ShortCommandTimeout seconds.
 * Both methods wrap each database and UI step in its own empty catch, so a failing step does not
 * stop the later ones.
 */
using System;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        /// <summary>
        /// Stops the refresh counter timer on entry and calls DSTimers.LinesClockStart at the end.
        /// It reads Work_StatementID, ObjectId, ObjectType and the staging table names set by the
        /// running refresh. It updates the shared Count so the next call can tell whether the row
        /// count changed.
        /// </summary>
        public static void UpdateLineCount()
        {
            DSTimers.RefreshUpdatedLineCounter.Stop();

            // Stays 0 when the statement lookup below fails, which sends the call down the
            // Connecting/Opening display path.
            int Work_Step = 0;
            string Caption = "loaded";

            try
            {
                // A missing Work_StatementID key throws here and is swallowed, leaving Work_Step
                // at 0.
                Work_Step = Default.dicStatement[Work_StatementID].Work_RefreshStep;
            }
            catch
            {
            }

            // The name building through the ObjectId block sits outside any try, so a failed
            // dictionary lookup there propagates to the caller.
            string TableName = DSToolkitBase.DSUnBracket(DSDataWarehouse.TableName_Out);

            if (Default.dicStatement.ContainsKey(ObjectId.Value))
            {
                string dataSourceName = Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_Name;
                // Single quotes are doubled, so a statement named Q'X is shown as Q''X in the
                // title and in the Updtline text.
                string outName = Default.dicStatement[ObjectId.Value].vStatement_Name_Statement.Replace("'", "''");
                // Example: data source Sales and statement Orders give the display name
                // Sales.Orders.
                TableName = dataSourceName + '.' + outName;
            }

            // 0 means no count was found; a count query that throws is swallowed and leaves
            // whatever value this had before it.
            int IntCount = 0;
            try
            {
                switch (Work_Step)
                {
                    case 0:
                        // Step 0 leaves IntCount at 0, so the display block below replaces this
                        // Connecting title with the Opening text.
                        RefreshUIDisplay.DSTskTitleInf =
                           string.Format("\r\n{0}\r\nConnecting...",
                                               DSToolkitBase.DSUnBracket(
                                                   DSDataWarehouse.TableName_Out));
                        break;
                    case 1:
                        // Only ObjectType 1 reads a count tied to the statement; other types go
                        // straight to counting the _Temp table.
                        if (ObjectType == 1)
                        {
                            // For OData sources the bulk-copy counter is used, and the _Temp2
                            // staging table is counted only while that counter is still 0.
                            if (IsOdata((DataSource_Type)Default.dicDataSource[Default.dicStatement[ObjectId.Value].vStatement_DataSource_Key].vDataSource_TypeID))
                            {
                                if (DSBulkCopy_RowCount == 0)
                                    IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                                       DSDataWarehouse.TableName_Out) +
                                                                     "_Temp2",
                                                                   DSDataWarehouse.TableSchemaName_Out
                                                                                 .ToString().Trim());
                                else
                                {
                                    IntCount = DSBulkCopy_RowCount;
                                    // Resetting Count makes the Count != IntCount test below true
                                    // for any positive bulk-copy count, so this path re-sends the
                                    // title and stats line on every call.
                                    Count = 0;
                                }
                            }
                            else
                                IntCount = Default.dicStatement[ObjectId.Value].Work_TotalRowCount;
                        }

                        // Fallback for every ObjectType: when the earlier source gave 0, including
                        // a Work_TotalRowCount of 0, the _Temp staging table is counted.
                        if (IntCount == 0)
                            IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                                   DSDataWarehouse.TableName_Out) + "_Temp",
                                                               DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                        Caption = "loaded";
                        break;
                    case 2:
                        // Step 2 prefers _Temp2 and falls back to _Temp; if _Temp2 counts 0 and
                        // _Temp counts 5000, the title reads 5,000 rows Adjusting.
                        IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                               DSDataWarehouse.TableName_Out) + "_Temp2",
                                                           DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                        if (IntCount == 0)
                            IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                                   DSDataWarehouse.TableName_Out) + "_Temp",
                                                               DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                        Caption = "Adjusting";
                        break;
                    case 3:
                        // Step 3 counts _TempClone with the same _Temp fallback; any step value
                        // outside 0 to 3 matches no case and leaves IntCount at 0.
                        IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                               DSDataWarehouse.TableName_Out) + "_TempClone",
                                                           DSDataWarehouse.TableSchemaName_Out
                                                               .ToString().Trim());
                        if (IntCount == 0)
                            IntCount = DataWarehouse.DSCount(DSToolkitBase.DSUnBracket(
                                                                   DSDataWarehouse.TableName_Out) + "_Temp",
                                                               DSDataWarehouse.TableSchemaName_Out.ToString().Trim());
                        Caption = "Transforming";
                        break;
                }
            }
            catch
            {
            }

            try
            {
                // With no positive count, steps below 2 show Opening and later steps show only the
                // table name.
                if (IntCount > 0)
                {
                    // Count holds the last value shown, so an unchanged count causes no UI or
                    // socket update.
                    if (Count != IntCount)
                    {
                        // Example: TableName Sales.Orders, IntCount 1234567 and step 1 give
                        // Sales.Orders, a line break, then 1,234,567 rows loaded.
                        RefreshUIDisplay.DSTskTitleInf = string.Format("{0}\r\n{1:#,##0} rows {2}",
                                                             TableName, IntCount, Caption);

                        // The stats line is sent only during step 1 and only when a stats record
                        // key exists.
                        if (ObjectStats_Key > 0 && Work_Step == 1)
                        {
                            try
                            {
                                // DSFSpace receives ObjectSpace minus the name length and its
                                // result sits between the name and the count; a failed send is
                                // swallowed and Count is still updated.
                                DSSocket.Updtline(ObjectStats_Key,
                                   IntCount,
                                   string.Format("{0}{1}{2:#,##0} rows {3}",
                                   TableName, DSVariableArea.DSFSpace(ObjectSpace - TableName.Length), IntCount, Caption));
                            }
                            catch
                            {
                            }
                        }
                        // Set only after a changed positive count, so a zero count never
                        // overwrites the last value shown.
                        Count = IntCount;
                    }
                }
                else if (Work_Step < 2)
                {
                    RefreshUIDisplay.DSTskTitleInf = TableName + "\r\nOpening...";
                }
                else
                {
                    RefreshUIDisplay.DSTskTitleInf = TableName + "";
                }
            }
            catch
            {
            }

            // Only steps 1 to 9 run the access check; step 0 and steps of 10 or more skip it.
            try
            {
                // check for unauthorized termination access.
                if (Work_Step > 0 && Work_Step < 10)
                    CheckAllowed_access(Default.dicStatement[Work_StatementID].vStatement_Key, Default.dicStatement[Work_StatementID].vStatement_Name_Statement, "", " Update Line (Thread)");
            }
            catch
            {
            }

            // Logs the shared Count, which keeps the previous value when this call found no
            // positive count.
            DSSocket.LineTracker("    Update Line Count " + TableName + @", Rows(" + Count + ")", DSToolkitBase.LineNumber());
            // Reached even when every count above failed, since each step swallows its own
            // exceptions.
            DSTimers.LinesClockStart();
        }

        /// <summary>
        /// A positive Statement_Key, plus any keys in TablesAssociates separated by ';' or ',',
        /// selects those rows. Otherwise it selects the run given by Instance, or RunIDInstance_Old
        /// when Instance is not positive. Logging, the LockStatement_Key reset and the ping-timer
        /// stop at the end run on every call, even when the database work is skipped or fails.
        /// </summary>
        public static void ReleaseAccess_Allowed(int Statement_Key = 0,
                                                 long Instance = 0,
                                                 string TablesAssociates = "")
        {
            /// <summary>
            /// ReleaseAccess_Allowed - executing the release of the locked table.
            /// </summary>
            string SQLCmd;

            // 0 means the current process run; after this, Instance is non-positive only when
            // DSProcessRunID is.
            if (Instance == 0)
                Instance = DSInstanceControl.DSProcessRunID;

            // Database work is skipped only when there is no entity key and the metadata
            // connection is flagged as failed.
            if (!string.IsNullOrEmpty(Default.vEntity_Key) ||
                !MetaDataSystem.ConnectionFailure)
            {
                /*-----------------------------------------------------------------------------------*/
                try
                {
                    SQLCmd = string.Empty;
                    
                    // Keyed release: the WHERE text built here is placed into the batch below at
                    // {1}, while {0} only labels the SQL comment.
                    if (Statement_Key > 0)
					{
                        // Example: Statement_Key 12 with TablesAssociates 40;41,,42 splits
                        // 12;40;41,,42, drops the empty entry and yields Statement_Key IN
                        // (12,40,41,42).
                        if (string.IsNullOrEmpty(TablesAssociates))
                            SQLCmd += string.Format(@"
                                        Statement_key = {0}", Statement_Key);
                        else
                            SQLCmd += string.Format(@"
                                        Statement_Key IN ({0})",
                                        string.Join(",", (Statement_Key + ";" + TablesAssociates).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)));
                        // With a device key, rows held by no agent or by this device and process
                        // match; without one, only rows with no AgentDevice_Key and no Lock_PID
                        // match, so agent-held rows are left alone.
                        if (DSConstantArea.EnvrmDeviceKey > 0)
                            SQLCmd += string.Format(@"
                                            AND ((AgentDevice_Key is null AND Lock_PID is null) OR 
                                                 (AgentDevice_Key = {0} AND 
                                                  Lock_PID = {1}))",
                                                  DSConstantArea.EnvrmDeviceKey,
                                                  DSConstantArea.EnvrmProcessID);
                        else
                            SQLCmd += @"
                                            AND AgentDevice_Key is null AND 
                                                Lock_PID is null";
					    // Keys are collected with READPAST, UPDLOCK, ROWLOCK, so rows locked by
					    // other sessions are skipped rather than waited on, and the UPDATE then
					    // nulls five lock columns on the collected rows. XACT_ABORT makes a
					    // runtime error roll back the transaction, and low deadlock priority makes
					    // this session the preferred deadlock victim.
					    SQLCmd = string.Format(@"
                                    -- Table Statement_key({0}) Unlocked
                                    SET XACT_ABORT ON;
                                    SET DEADLOCK_PRIORITY LOW;

                                    DECLARE @Now datetime = GETDATE();

                                    DECLARE @Keys TABLE(Statement_Key bigint PRIMARY KEY);

                                    INSERT INTO @Keys (Statement_Key)
                                        SELECT S.Statement_Key 
                                            FROM [Statement] S WITH
                                            (
                                                READPAST,
                                                UPDLOCK,
                                                ROWLOCK
                                            )
                                            WHERE
                                                {1};

                                    UPDATE S WITH (ROWLOCK)
                                        SET
                                            LastRefreshBg   = NULL,
                                            RefreshRunID    = NULL,
                                            AgentDevice_Key = NULL,
                                            Lock_PID        = NULL,
                                            ProcessRunID    = NULL
                                        FROM dbo.[Statement] S
                                        INNER JOIN @Keys K
                                            ON K.Statement_Key = S.Statement_Key;",
                                                                         Statement_Key, SQLCmd);

                        // Runs with the short command timeout; any exception is swallowed by the
                        // catch below.
                        MetaDataSystem.ExecuteNonQuery(SQLCmd,
                                                       iTimeoutSeconds: MetaDataSystem.SQLCommandTimeoutShortSeconds,
                                                       logable: MetaDataSystem.LogOn);
                    }
					else
					{
						// Run release: rows match on ProcessRunID, or on the older RefreshRunID
						// string with quotes doubled when Instance is not positive, and
						// VersionSequential = 0 limits both.
						if (Instance > 0)
                            SQLCmd = string.Format(@"ProcessRunID = {0} AND VersionSequential = 0  ",
															Instance);
						else
							SQLCmd = @"RefreshRunID = '" + DSInstanceControl.RunIDInstance_Old.Trim().Replace("'", "''") +
									  "' AND VersionSequential = 0";
						// With a device key, only rows that have a LastRefreshBg and are held by
						// this device and process, or by no agent, match; without one, any row
						// with at least one lock column set matches.
						if (DSConstantArea.EnvrmDeviceKey > 0)
							SQLCmd += string.Format(@"
                                        AND [LastRefreshBg] IS NOT NULL AND 
                                            ((AgentDevice_Key = {0} AND 
                                              Lock_PID = {1}) 
                                              OR 
                                             (AgentDevice_Key is null AND 
                                              Lock_PID is null))", DSConstantArea.EnvrmDeviceKey,
                                                                   DSConstantArea.EnvrmProcessID);
						else
							SQLCmd += @"
	                                    AND ([LastRefreshBg] IS NOT NULL OR 
                                            RefreshRunID  IS NOT NULL OR  
                                            AgentDevice_Key  IS NOT NULL OR  
                                            Lock_PID  IS NOT NULL OR  
                                            ProcessRunID  IS NOT NULL)";

						// Same collect-then-update batch as the keyed path. When an entity key is
						// set, {2} adds a second INSERT for that entity's VersionSequential 0 rows
						// whose LastRefreshBg is more than ShortCommandTimeout seconds before
						// @Now; with a timeout of 30, a row started 45 seconds ago qualifies.
						SQLCmd = string.Format(@"
                                    -- Table Statement_key({0}) Unlocked
                                    SET XACT_ABORT ON;
                                    SET DEADLOCK_PRIORITY LOW;

                                    DECLARE @Now datetime = GETDATE();

                                    DECLARE @Keys TABLE(Statement_Key bigint PRIMARY KEY);

                                    INSERT INTO @Keys (Statement_Key)
                                        SELECT S.Statement_Key 
                                            FROM [Statement] S WITH
                                            (
                                                READPAST,
                                                UPDLOCK,
                                                ROWLOCK
                                            )
                                            WHERE
                                                {1};
                                            {2}

                                    UPDATE S WITH (ROWLOCK)
                                        SET
                                            LastRefreshBg   = NULL,
                                            RefreshRunID    = NULL,
                                            AgentDevice_Key = NULL,
                                            Lock_PID        = NULL,
                                            ProcessRunID    = NULL
                                        FROM dbo.[Statement] S
                                        INNER JOIN @Keys K
                                            ON K.Statement_Key = S.Statement_Key;",
                                                             Statement_Key, SQLCmd,
                                  (string.IsNullOrEmpty(Default.vEntity_Key) ? "" :
                                    string.Format(@"
                                    INSERT INTO @Keys (Statement_Key)    
                                        SELECT S.Statement_Key 
                                            FROM [Statement] S WITH
                                            (
                                                READPAST,
                                                UPDLOCK,
                                                ROWLOCK
                                            )
                                            WHERE Entity_Key = {0} AND 
                                                    [VersionSequential] = 0 AND 
                                                    [LastRefreshBg] is not null AND 
                                                    DateAdd(ss, {1}, LastRefreshBg) < @Now;",
                                                    Default.vEntity_Key.Trim(),
                                                    DSConstantArea.ShortCommandTimeout)));

                        MetaDataSystem.ExecuteNonQuery(SQLCmd,
                                                       iTimeoutSeconds: MetaDataSystem.SQLCommandTimeoutShortSeconds,
                                                       logable: MetaDataSystem.LogOn);
                    }
                }
                catch
                {
                }
                /*-----------------------------------------------------------------------------------*/
                // Halt Processing detecting a dropped locked table.
                // If any statement Lock_PID processID is no longer running
                try
                {
                   // Together the two LockStatement_Key tests mean this pass runs only when an
                   // entity key is set and both LockStatement_Key and Statement_Key are 0.
                   if (!string.IsNullOrEmpty(Default.vEntity_Key) &&
                        LockStatement_Key == 0 &&
                        LockStatement_Key == Statement_Key)
                    {
                        // The reader runs on its own connection built from
                        // MetaDataSystem.ConnectionStrings; the unlocks inside the loop go through
                        // MetaDataSystem.ExecuteNonQuery while this reader is still open.
                        using (SqlConnection sqlCon = new
                                            SqlConnection(MetaDataSystem.ConnectionStrings))
                        {
                            sqlCon.Open();
                            // NOLOCK reads this device's current-version rows that have a refresh
                            // start without waiting on other sessions' locks, so it may also see
                            // uncommitted changes.
                            SqlCommand readCmd = new SqlCommand(@"
                            SELECT Lock_PID,Statement_key  FROM[Statement] WITH(NOLOCK) 
                                WHERE Entity_Key = @Entity_Key and 
                                        [AgentDevice_Key] = @AgentDevice_Key AND 
                                        VersionSequential = 0 AND 
                                        [LastRefreshBg] IS NOT NULL",
                                                    sqlCon)
                            {
                                CommandTimeout = MetaDataSystem.SQLCommandTimeoutShortSeconds
                            };
                            readCmd.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                            readCmd.Parameters.AddWithValue("@AgentDevice_Key", DSConstantArea.EnvrmDeviceKey);
                            SqlDataReader readCmdReader = readCmd.ExecuteReader();
                            while (readCmdReader.Read())
                            {
                                // A null Lock_PID has no process to check, so the row is left to
                                // the stale-row pass below.
                                if (readCmdReader["Lock_PID"] is DBNull)
                                    continue;
                                // A Lock_PID that does not fit Int32 throws to the outer catch,
                                // which skips the remaining rows and the stale-row update.
                                int ProcessID = Convert.ToInt32(readCmdReader["Lock_PID"].ToString());

                                // A row is freed only when its process is neither in
                                // DependentControl nor reported running by DSSocket.IsRunProcess.
                                if (!DependentControl.ContainsKey((ProcessID)) &&
                                                                 !DSSocket.IsRunProcess(ProcessID))
                                {
                                    // The key is taken from the row just read, so this clears the
                                    // five lock columns of that one row.
                                    MetaDataSystem.ExecuteNonQuery(@"
                                    -- Table Unlock All 
                                        UPDATE [Statement] WITH (ROWLOCK, READPAST, UPDLOCK)
                                            SET [LastRefreshBg] = null, RefreshRunID = null ,
                                                ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null 
                                               from [Statement]  WHERE Statement_key = " +
                                    readCmdReader["Statement_key"].ToString() + " ;",
                                                                   iTimeoutSeconds: MetaDataSystem.SQLCommandTimeoutShortSeconds,
                                                                   logable: MetaDataSystem.LogOn);
                                }
                            }
                            sqlCon.Close();
                        }
                        // Entity-wide pass with no device filter: each call clears at most 100
                        // current-version rows whose LastRefreshBg is older than
                        // ShortCommandTimeout seconds.
                        MetaDataSystem.ExecuteNonQuery(
                            string.Format(@"-- Table Unlock All  
                                UPDATE TOP (100) [Statement]  WITH (ROWLOCK, READPAST, UPDLOCK)
                                    SET [LastRefreshBg] = null, RefreshRunID = null ,
                                        ProcessRunID = null, AgentDevice_Key = null, Lock_PID = null 
                                       from [Statement] WHERE Entity_Key = {0} AND 
                                            [VersionSequential] = 0 AND
                                            [LastRefreshBg] is not null AND 
                                            DateAdd(ss, {1}, LastRefreshBg) < getdate();",
                                                           Default.vEntity_Key,
                                                           DSConstantArea.ShortCommandTimeout),
                                           iTimeoutSeconds: MetaDataSystem.SQLCommandTimeoutShortSeconds,
                                           logable: MetaDataSystem.LogOn);
                    }
                }
                catch
                {
                }
            }
            // Runs whether or not the database work above happened; an empty Output_TableName is
            // logged as All.
            DSSocket.LineTracker("UnLock Table (" + (string.IsNullOrEmpty(Output_TableName) ? "All" : Output_TableName) + ")", DSToolkitBase.LineNumber());
            // With this back at 0, a later call with Statement_Key 0 and an entity key can run the
            // dead-process pass.
            LockStatement_Key = 0;

            // The ping timer is stopped only if it is running, after the lock release has been
            // attempted.
            if (DSTimers.LoadCntrlPingTableClock.Enabled)
                DSTimers.LoadCntrlPingTableClock.Stop();
        }
    }
}
